/*
 * Lists two kinds, hp as 0 and mp as 1, so hp is the default.
 */
namespace dataCon 
{
    public enum awardSkin 
    {
        hp, mp
    } 
}
