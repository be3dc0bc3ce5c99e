/*
 * Carries an award's string id, its x and y position as doubles, and its awardSkin kind.
 */
namespace dataCon 
{
    public struct award 
    {
        string _awardId;
        double _x, _y;
        /// <summary>
        /// When unset, this is awardSkin.hp, the zero member.
        /// </summary>
        awardSkin _skin;
        public string awardId { get => _awardId; set => _awardId = value; }
        public double x { get => _x; set => _x = value; }
        public double y { get => _y; set => _y = value; }
        public awardSkin skin { get => _skin; set => _skin = value; }
    }
}
