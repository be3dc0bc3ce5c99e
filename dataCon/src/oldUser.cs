/*
 * Value struct of a player's userId, skin, offer and ready, each property reading and writing its
 * own private field.
 */
namespace dataCon 
{
    public struct oldUser 
    {
        string _userId;
        int _skin, _offer;
        bool _ready;
        public string userId { get => _userId; set => _userId = value; }
        public int skin { get => _skin; set => _skin = value; }
        public int offer { get => _offer; set => _offer = value; }
        public bool ready { get => _ready; set => _ready = value; }
    }
}
