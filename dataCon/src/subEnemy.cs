/*
 * Carries an enemyId with an integer power and an x and y position as doubles.
 */
namespace dataCon 
{
    public struct subEnemy 
    {
        string _enemyId;
        /// <summary>
        /// power is zero in a default instance.
        /// </summary>
        int _power;
        double _x, _y;
        public string enemyId { get => _enemyId; set => _enemyId = value; }
        public int power { get => _power; set => _power = value; }
        public double x { get => _x; set => _x = value; }
        public double y { get => _y; set => _y = value; }
    }
}
