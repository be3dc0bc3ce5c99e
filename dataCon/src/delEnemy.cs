/*
 * Carries only an enemyId string, which is null until it is set.
 */
namespace dataCon 
{
    public struct delEnemy 
    {
        string _enemyId;
        public string enemyId { get => _enemyId; set => _enemyId = value; }
    }
}
