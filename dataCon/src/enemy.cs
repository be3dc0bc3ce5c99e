/*
 * Describes an enemy by a string id, integer bx and by, and an emSkin.
 */
namespace dataCon 
{
    public struct enemy 
    {
        string _enemyId;
        /// <summary>
        /// bx and by are int, unlike the double x and y in award and subEnemy.
        /// </summary>
        int _bx, _by;
        emSkin _enemySkin;
        public string enemyId { get => _enemyId; set => _enemyId = value; }
        public int bx { get => _bx; set => _bx = value; }
        public int by { get => _by; set => _by = value; }
        public emSkin enemySkin { get => _enemySkin; set => _enemySkin = value; }
    }
}
