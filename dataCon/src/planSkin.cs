/*
 * Names four values, from st1 as 0 to st4 as 3.
 */
namespace dataCon 
{
    public enum planSkin 
    {
        st1, st2, st3, st4
    }
}
