/*
 * A GameBase subclass that adds only an Image, body, reachable within the assembly.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using dataCon;

namespace gamekz
{
    public class StaticObject : GameBase
    {
        internal Image body = new Image();

        public StaticObject()
        {
        }
    }
}
