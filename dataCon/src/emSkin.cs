/*
 * Lists four kinds from smart to boss, and enemy stores one as enemySkin.
 */
namespace dataCon 
{
    public enum emSkin 
    {
        smart, big, biger, boss
    }    
}
