/*
 * A moving game object that holds an image, a timer, an id, a speed and a key state. Each call to
 * update shifts X and Y by speed in the direction of the current key state, then sets Z from the
 * new Y. The key state and speed must be set before update for it to move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using dataCon;

namespace gamekz
{
    public class DynamicObject : GameBase
    {
        internal Image body;
        internal DispatcherTimer heart;

        public DynamicObject()
        { 
            // Only the image is created here; heart stays null until something assigns it.
            body = new Image();
           
        }

        private string Id_;
        internal string Id
        {
            get { return Id_; }
            set { Id_ = value; }}

        private int speed_;
        internal int speed
        {
            get { return speed_; }
            set { speed_ = value; }
        }

        private keyStateEnum ks;
        internal keyStateEnum keyState
        {
            get { return ks; }
            set { ks = value; }
        }

        internal void update()
        {
            // Screen Y grows downward, so up lowers Y. Any unlisted state leaves position
            // unchanged.
            if (keyState == keyStateEnum.up)
            {
                Y -= speed;
            }
            if (keyState == keyStateEnum.down)
            {
                Y += speed;
            }
            if (keyState == keyStateEnum.left)
            {
                X -= speed;
            }
            if (keyState == keyStateEnum.right)
            {
                X += speed;
            }

            // Diagonal states move the full speed on both axes, so speed 4 moves about 5.66 units
            // in total rather than 4.
            if (keyState == keyStateEnum.leftUp)
            {
                X -= speed;
                Y -= speed;
            }
            if (keyState == keyStateEnum.leftDown)
            {
                X -= speed;
                Y += speed;
            }
            if (keyState == keyStateEnum.rightUp)
            {    
                X += speed;
                Y -= speed;
            }
            if (keyState == keyStateEnum.rightDown)
            {
                X += speed;
                Y += speed;
            }

            // The cast truncates, so a Y of 12.7 gives a Z of 12.
            Z = (int)Y;
        }
    }

}
