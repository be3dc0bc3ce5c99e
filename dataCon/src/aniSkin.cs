/*
 * Names four values, and donwUp is 0, so it is the default.
 */
namespace dataCon 
{
    public enum aniSkin 
    {
        donwUp, slowUp, slowDown, stop
    }
}
