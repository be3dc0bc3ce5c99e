/*
 * Struct of four properties over private fields; copies are by value, but a copy shares the same
 * effs and x lists.
 */
using System.Collections.Generic;
namespace dataCon 
{
    public struct boomEff 
    {
        string _userId;
        int _subMp;
        List<string> _effs;
        List<int> _x;
        public string userId { get => _userId; set => _userId = value; }
        public int subMp { get => _subMp; set => _subMp = value; }
        public List<string> effs { get => _effs; set => _effs = value; }
        public List<int> x { get => _x; set => _x = value; }
    }
}
