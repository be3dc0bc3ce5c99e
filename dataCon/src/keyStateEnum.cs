/*
 * Numbers thirteen states explicitly from 0 to 12.
 */
namespace dataCon 
{
    public enum keyStateEnum 
    { 
        /// <summary>
        /// Leading zeros are decimal in C#, so 08 and 09 are valid and mean eight and nine.
        /// </summary>
        up = 00, down = 01, left = 02, right = 03,
        fire = 04, leftUp = 05, leftDown = 06,
        rightUp = 07, rightDown = 08, boom = 09, tab = 10,
        stop = 11, fireBoomStop = 12
    };
}
