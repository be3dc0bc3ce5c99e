/*
 * Names four values numbered 0 to 3, and one is the default.
 */
namespace dataCon 
{
    public enum emFireSkin 
    {
        one, two, tree, bossBoom
    }
}
