/*
 * Lists six kinds numbered 0 to 5. Null is a member name here, not the null reference.
 */
namespace dataCon 
{
    public enum presonSkin 
    {
        spFire, EmFire, Em, Boss, award, Null
    }
}
