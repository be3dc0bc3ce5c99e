using System;
using System.Windows;
using System.Windows.Threading;
using dataCon;
using gamekz.UI;

namespace gamekz
{
    /// <summary>
    /// 玩家的飞机: the body picture by planSkin, the id (and the own HP/MP/PP bars) above it. On each
    /// tick the own ship moves by its keyState, another player's toward its endpoint.
    /// </summary>
    public class sprite : DynamicObject
    {
        internal person person = new person();
        internal int offer;
        internal Point endpoint;
        internal bool live = true;
        private bool isSelf;

        private decimal totalHp = 100, totalMp = 0, totalPp = 0;
        internal decimal TotalHp
        {
            get { return totalHp; }
            set { totalHp = value; person.setBar(person.rt_hp, value); }
        }
        internal decimal TotalMp
        {
            get { return totalMp; }
            set { totalMp = value; person.setBar(person.rt_mp, value); }
        }
        internal decimal TotalPp
        {
            get { return totalPp; }
            set { totalPp = value; person.setBar(person.rt_pp, value); }
        }

        public sprite(bool IsSelf, planSkin skin, DispatcherTimer Heart)
        {
            isSelf = IsSelf;
            speed = 4;
            keyState = keyStateEnum.stop;
            heart = Heart;
            heart.Tick += new EventHandler(heart_Tick);
            body.Stretch = System.Windows.Media.Stretch.None;
            body.Source = GetImage("images/plan/" + ((int)skin + 1) + ".png");
            this.Children.Add(body);
            SetTop(person, -25);
            this.Children.Add(person);
            this.Children.Add(sound);
        }

        /// <summary>
        /// 显示自己的血条
        /// </summary>
        internal void displayHup()
        {
            person.sp_hup.Visibility = Visibility.Visible;
        }

        void heart_Tick(object sender, EventArgs e)
        {
            // Size follows the body picture, as the scene's near-tests read Width and Height.
            if (Height != body.ActualHeight || Width != body.ActualWidth)
            {
                Height = body.ActualHeight;
                Width = body.ActualWidth;
            }
            if (isSelf)
            {
                update();
            }
            else
            {
                X += Math.Max(-speed, Math.Min(speed, endpoint.X - X));
                Y += Math.Max(-speed, Math.Min(speed, endpoint.Y - Y));
            }
        }

        public void Dispose()
        {
            heart.Tick -= new EventHandler(heart_Tick);
        }
    }
}
