/*
 * Drives one player slot with a ready toggle, bt_spReady, and a remove button, img_T. Hovering
 * swaps between a normal (…1.png) and a highlighted (…2.png) image. Clicking ready flips the
 * slot's state and sends op.ready to the server. Clicking img_T sends op.tuser with the Id of the
 * sps entry matching this control's Tag. The Tag of bt_spReady holds the ready state, and the
 * hover handlers read it to pick the right art.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using dataCon;
using DYComSLClient;
using System.Text;

namespace gamekz.UI
{
    public partial class spContainer : UserControl
    {
        public spContainer()
        {
            InitializeComponent();
            bt_spReady.MouseLeftButtonDown += new MouseButtonEventHandler(bt_spReady_MouseLeftButtonDown);
            bt_spReady.MouseEnter += new MouseEventHandler(bt_spReady_MouseEnter);
            bt_spReady.MouseLeave += new MouseEventHandler(bt_spReady_MouseLeave);
            img_T.MouseEnter += new MouseEventHandler(img_T_MouseEnter);
            img_T.MouseLeave += new MouseEventHandler(img_T_MouseLeave);
            img_T.MouseLeftButtonDown += new MouseButtonEventHandler(img_T_MouseLeftButtonDown);

        }
        private void img_T_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainPage mp = Application.Current.RootVisual as MainPage;
            // Hit testing is switched off before the message is sent, which blocks repeated
            // clicks. Nothing here turns it back on.
            img_T.IsHitTestVisible = false;
            mp.checkBegin();
            // This control's Tag must parse as an int, and First throws when no sps entry has a
            // matching offer. For example, Tag "2" picks the entry whose offer is 2.
            string teamid = mp.gw.gameScene.sps.First(u => u.Value.offer == int.Parse(this.Tag.ToString())).Value.Id;
            // The message is op.tuser followed by the team id in UTF-8.
            mp.gw.gameScene.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)op.tuser), DYWriter.GetDYBytes(teamid, Encoding.UTF8)));
        }
        private void img_T_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            img.Source=GameBase.GetImage("/gamekz;component/images/ui/getout1.png");
        }

        private void img_T_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            img.Source = GameBase.GetImage("/gamekz;component/images/ui/getout2.png");
        }

        /// <summary>
        /// A null Tag means not ready, so the ready art returns. Otherwise the cancel art does. For
        /// example, after one ready click, leaving shows canel1.png.
        /// </summary>
        private void bt_spReady_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            if (img.Tag == null)
            {
                img.Source = GameBase.GetImage("/gamekz;component/images/ui/ready1.png");
            }
            else
            {
                img.Source = GameBase.GetImage("/gamekz;component/images/ui/canel1.png");
            }
        }

        /// <summary>
        /// Same Tag test as on leave, but with the highlighted "2" images.
        /// </summary>
        private void bt_spReady_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            if (img.Tag == null)
            {
                img.Source = GameBase.GetImage("/gamekz;component/images/ui/ready2.png");
            }
            else
            {
                img.Source = GameBase.GetImage("/gamekz;component/images/ui/canel2.png");
            }
        }

        private void bt_spReady_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReadyOperation();
        }

        /// <summary>
        /// The Tag of bt_spReady is the only record of the ready state. Each call flips it and
        /// sends op.ready with this player's id and the new state, so two calls return to the start.
        /// </summary>
        internal void ReadyOperation()
        {
            MainPage mp = Application.Current.RootVisual as MainPage;
            if (bt_spReady.Tag == null)
            {

                // Any non-null value marks the slot as ready. The hover handlers only check for
                // null.
                bt_spReady.Tag = "ready";
                bt_spReady.Source = GameBase.GetImage("/gamekz;component/images/ui/canel1.png");
                // The message is op.ready, then myId in UTF-8, then true.
                mp.gw.gameScene.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)op.ready)
                    , DYWriter.GetDYBytes(mp.gw.gameScene.myId, Encoding.UTF8), DYWriter.GetDYBytes(true)));
            }
            else
            {
                bt_spReady.Tag = null;
                bt_spReady.Source = GameBase.GetImage("/gamekz;component/images/ui/ready1.png");
                mp.gw.gameScene.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)op.ready)
                      , DYWriter.GetDYBytes(mp.gw.gameScene.myId, Encoding.UTF8), DYWriter.GetDYBytes(false)));
            }
        }
    }
}
