/*
 * Maps enum values to relative image paths, one method for an enemy skin's fire image and one for
 * an award's image; neither keeps any state.
 */
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Media.Animation;


namespace gamekz
{
    public class EmDisplay
    {
        /// <summary>
        /// 敌人火力
        /// </summary>
        /// <param name="es"></param>
        /// <returns></returns>
        public static string getEmFirePath(dataCon.emSkin es)
        {
            // Only smart, big and biger have their own paths; every other emSkin value falls
            // through to images/boom/5.png.
            if (es == dataCon.emSkin.smart)
            {
                return "images/boom/2.png";
            }
            else if (es == dataCon.emSkin.big)
            {
                return "images/boom/3.png";
            }
            else if (es == dataCon.emSkin.biger)
            {
                return "images/boom/4.png";
            }
            else
            {
                return "images/boom/5.png";
            }
        }
        public static string getAwardPath(dataCon.awardSkin aws)
        {
            // Any award skin other than hp gets images/add/2.png.
            if (aws == dataCon.awardSkin.hp)
            {
                return "images/add/1.png";
            }
            else
            {
                return "images/add/2.png";
            }
        }
        
    }
}
