/*
 * Holds the same spId, awardId and awardSkin fields as colAward, but as a distinct type. Unset
 * strings are null.
 */
namespace dataCon 
{
    public struct delAward 
    {
        string _spId, _awardId;
        awardSkin _skin;
        public string spId { get => _spId; set => _spId = value; }
        public string awardId { get => _awardId; set => _awardId = value; }
        public awardSkin skin { get => _skin; set => _skin = value; }
    }
}
