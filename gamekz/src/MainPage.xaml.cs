/*
 * Runs the lobby and play screen of a multiplayer shooter. An 800x600 gameWin holds the scene,
 * while this page handles map selection, five player slots spc1 to spc5 (picked by a player's
 * offer, 0 to 4), the begin button and keyboard input. Slot 0 is treated as host: checkBegin shows
 * the begin button only to it, and ReStart re-enables map paging only for it. Its choices go to
 * the server as an op code merged with its arguments through DYWriter. Once gw_initFinish starts
 * Scene.Looper and sets running, key presses spawn bullets locally and report them to the server,
 * and each loop tick regenerates energy; ReStart stops the loop and resets slots, scene objects
 * and overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using dataCon;
using gamekz.netWork;
using DYComSLClient;
using gamekz.UI;
using System.Windows.Browser;

namespace gamekz
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// 表示游戏正在进行状态
        /// </summary>
        internal bool running = false;

        /// <summary>
        /// Maps a map id to its preview image. The ids 1 to 3 have no gaps, because the paging
        /// handlers step the id by one between 1 and Keys.Max(); a new map needs the next id.
        /// </summary>
        Dictionary<int, string> mapDisplays = new Dictionary<int, string>();

        /// <summary>
        /// Game window that owns gameScene, which holds the local player (myBody), the other
        /// players (sps), fire, enemies, awards and the network sender nmg.
        /// </summary>
        internal gameWin gw;

        /// <summary>
        /// Builds the page, picks map 1, wires the hover and click handlers, and creates the game
        /// window and key manager; the game loop is not started here.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // This adds the Silverlight fame rate counter that was not
            // available in XNA.  By enabling this the developer can see what
            // the actual frame rate being shown actually is, without using an
            // external library.
            Application.Current.Host.Settings.EnableFrameRateCounter = true;
            Application.Current.Host.Settings.MaxFrameRate = 30;

            mapDisplays.Add(1, "images/map/1.png");
            mapDisplays.Add(2, "images/map/2.png");
            mapDisplays.Add(3, "images/map/3.png");

            img_map.Source = GameBase.GetImage(mapDisplays[1]);
            // Tag holds the selected map id as a boxed int; every reader unboxes it with (int), so
            // it must only ever be given an int.
            img_map.Tag = 1;

            bt_pview.MouseLeftButtonDown += new MouseButtonEventHandler(bt_pview_MouseLeftButtonDown);
            bt_pview.MouseEnter += new MouseEventHandler(bt_pview_MouseEnter);
            bt_pview.MouseLeave += new MouseEventHandler(bt_pview_MouseLeave);

            bt_nview.MouseLeftButtonDown += new MouseButtonEventHandler(bt_nview_MouseLeftButtonDown);
            bt_nview.MouseEnter += new MouseEventHandler(bt_nview_MouseEnter);
            bt_nview.MouseLeave += new MouseEventHandler(bt_nview_MouseLeave);

            gw = new gameWin(800, 600);
            LayoutRoot.Children.Add(gw);

            // Inside the browser the plugin must take focus, or key events never reach the page
            // and keyManager sees nothing.
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                HtmlPage.Plugin.Focus();
                Focus();
            }

            // keyManager samples keys on Scene.Looper (its Heart) and reports key states through
            // keyEvent to km_keyEvent.
            km = new keyManager(this);
            km.Heart = Scene.Looper;
            km.keyEvent += new keyManager.keyDelegate(km_keyEvent);

            // Subscribed for the page's whole lifetime; the handler itself does nothing unless
            // running is true.
            Scene.Looper.Tick += new EventHandler(CollitionTimer_Tick);

            bt_Begin.MouseEnter += new MouseEventHandler(bt_Begin_MouseEnter);
            bt_Begin.MouseLeave += new MouseEventHandler(bt_Begin_MouseLeave);
            bt_Begin.MouseLeftButtonDown += new MouseButtonEventHandler(bt_Begin_MouseLeftButtonDown);
        }

        /// <summary>
        /// Shows the begin button to the host (offer 0) once every occupied slot shows ready, and
        /// hides it otherwise; setReady calls it after every change, and nothing happens before
        /// myBody exists.
        /// </summary>
        internal void checkBegin()
        {
            if (gw.gameScene.myBody != null)
            {
                if (gw.gameScene.myBody.offer == 0)
                {
                    int i = 0;
                    // Every child of spcs is cast to spContainer, so the panel must hold nothing
                    // else.
                    foreach (spContainer sc in spcs.Children)
                    {
                        if(sc.img_ready.Visibility==Visibility.Visible)
                        {
                            i++;
                        }
                    }

                    // Other players plus the host itself: with 2 entries in sps, all 3 ready
                    // images must be visible before the button shows.
                    if (i == gw.gameScene.sps.Count()+1)
                    {
                        bt_Begin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        bt_Begin.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void bt_nview_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Effect = null;
        }

        private void bt_nview_MouseEnter(object sender, MouseEventArgs e)
        {
            setEff((Image)sender);
        }

        private void bt_pview_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Effect = null;
        }

        private void bt_pview_MouseEnter(object sender, MouseEventArgs e)
        {
            setEff((Image)sender);
        }

        private void setEff(Image img)
        {
            DropShadowEffect dsf = new DropShadowEffect();
            dsf.ShadowDepth = 0;
            dsf.Color = Colors.White;
            img.Effect = dsf;
        }

        /// <summary>
        /// Moves to the next map, stopping at the highest id with no wrap-around, and tells the
        /// server the new id.
        /// </summary>
        private void bt_nview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int tag = (int)img_map.Tag;
            if (tag < mapDisplays.Keys.Max())
            {
                img_map.Tag = tag + 1;
                img_map.Source = GameBase.GetImage(mapDisplays[tag + 1]);
                // Message layout is the op code followed by the map id; mapChange applies such an
                // id on the receiving side.
                gw.gameScene.nmg.sendToServer(DYWriter.Merge
                    (DYWriter.GetDYBytes((int)op.mapChange), DYWriter.GetDYBytes(tag + 1)));
            }
        }

        /// <summary>
        /// Moves to the previous map, stopping at id 1, and sends the same mapChange message.
        /// </summary>
        private void bt_pview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int tag = (int)img_map.Tag;
            if (tag > 1)
            {
                img_map.Tag = tag - 1;
                img_map.Source = GameBase.GetImage(mapDisplays[tag - 1]);
                gw.gameScene.nmg.sendToServer(DYWriter.Merge
                    (DYWriter.GetDYBytes((int)op.mapChange), DYWriter.GetDYBytes(tag - 1)));
            }
        }

        /// <summary>
        /// Host starts the game: swaps the image back to its idle state, locks map paging, hides
        /// the button and the host's own ready toggle, then sends op.begin with the selected map
        /// id.
        /// </summary>
        private void bt_Begin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = (Image)sender;
            img.Source = GameBase.GetImage("images/ui/begin1.png");
            // These stay locked until setButton(0, true) or ReStart turns them back on.
            bt_nview.IsHitTestVisible = bt_pview.IsHitTestVisible = false;
            bt_Begin.Visibility = Visibility.Collapsed;
            spc1.bt_spReady.IsHitTestVisible = false;

            gw.gameScene.nmg.sendToServer(DYWriter.Merge
                (DYWriter.GetDYBytes((int)op.begin), 
                DYWriter.GetDYBytes((int)img_map.Tag)));
        }

        private void bt_Begin_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            img.Source = GameBase.GetImage("images/ui/begin1.png");
        }

        private void bt_Begin_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            img.Source = GameBase.GetImage("images/ui/begin2.png");
        }

        /// <summary>
        /// 显示倒数
        /// </summary>
        internal void showCounter(string state)
        {
            // Clearing running first stops new fire input and energy regeneration while a
            // countdown or other overlay state plays.
            running = false;
            VisualStateManager.GoToState(this, state, true);
        }

        /// <summary>
        /// Returns to the pre-game lobby. It stops the loop, puts every player back in its slot
        /// unready, clears all scene objects and overlays, and finally clears running through
        /// showCounter.
        /// </summary>
        internal void ReStart()
        {
            Scene.Looper.Stop();

            foreach (var sp in gw.gameScene.sps)
            {
                setPosition(sp.Value.offer, sp.Value);
                setReady(sp.Value.offer, false);
                setCanBegin(sp.Value.offer, false);
            }

            // The local player is handled apart from sps; setButton(…, true) gives back its ready
            // toggle and, for the host, the map buttons.
            setPosition(gw.gameScene.myBody.offer, gw.gameScene.myBody);
            setReady(gw.gameScene.myBody.offer, false);
            setCanBegin(gw.gameScene.myBody.offer, false);
            setButton(gw.gameScene.myBody.offer, true);

            // Each dictionary is copied with ToList first, so the Dispose calls never run while
            // the live collection is being enumerated.
            foreach (var b in gw.gameScene.spFire.ToList())
            {
                gw.gameScene.DisposeSpFire(b.Key);
            }

            foreach (var b in gw.gameScene.emFire.ToList())
            {
                gw.gameScene.DisposeEmFire(b.Key);
            }

            foreach (var em in gw.gameScene.ems.ToList())
            {
                gw.gameScene.DisposeEnemy(em.Key);
            }

            foreach (var aw in gw.gameScene.awards.ToList())
            {
                gw.gameScene.DisposeAward(aw.Key);
            }            

            bossICon.Visibility = Visibility.Collapsed;            
            // Width 100 is the boss health bar at full.
            bossICon.rt_hp.Width = 100;

            foreach (UIElement ele in spcs.Children)
            {
                spContainer sp = ele as spContainer;
                // Clearing Tag and setting the ready1 image puts every ready toggle back to its
                // unpressed look.
                sp.bt_spReady.Tag = null;                
                sp.bt_spReady.Source = GameBase.GetImage("/gamekz;component/images/ui/ready1.png");
                
            }

            img_count.Source = null;
            textBlock2.Text = textBlock3.Text = textBlock4.Text = textBlock5.Text = string.Empty;
            bt_Begin.Visibility = Visibility.Collapsed;
            // Map paging is given back only to the host; other players keep it off.
            if (gw.gameScene.myBody.offer == 0)
            {
                bt_nview.IsHitTestVisible = bt_pview.IsHitTestVisible = true;
            }

            // Removes the mapUI, which gw_initFinish reads again as child 0 on the next start.
            gw.mapContainer.Children.Clear();
            VisualStateManager.GoToState(this, "nothing", true);
            // Also sets running to false, so keys and ticks stay idle until the next start.
            showCounter("noCounter");
        }

        /// <summary>
        /// Applies a map id chosen elsewhere (sent by the server); an id that is not a key of
        /// mapDisplays throws KeyNotFoundException.
        /// </summary>
        internal void mapChange(int id)
        {
            img_map.Tag = id;
            img_map.Source = GameBase.GetImage(mapDisplays[id]);
        }

        /// <summary>
        /// Called once the game window has loaded a round. It shows the player's HUD, switches to
        /// the started state, starts the loop and map animation, and only then sets running.
        /// </summary>
        internal void gw_initFinish()
        {
            gw.gameScene.myBody.displayHup();
            VisualStateManager.GoToState(this, "started", true);

            Scene.Looper.Start();
            // Assumes a mapUI has been added as the first child of mapContainer before this call.
            mapUI mui = (mapUI)gw.mapContainer.Children[0];
            mui.doAni();
            running = true;
        }
        
        keyManager km;
        /// <summary>
        /// Handles every key state. Movement is applied whenever myId is set, even in the lobby;
        /// attacks also need running and a living myBody.
        /// </summary>
        private void km_keyEvent(keyStateEnum state)
        {
            if (gw.gameScene.myId!=string.Empty)
            {
                if (state == keyStateEnum.up || state == keyStateEnum.down 
                    || state == keyStateEnum.left || state == keyStateEnum.right
                    || state == keyStateEnum.leftUp || state == keyStateEnum.leftDown
                    || state == keyStateEnum.rightUp || state == keyStateEnum.rightDown
                    || state == keyStateEnum.stop)
                {
                    // Only a change of movement state is stored; a repeated report of the same
                    // direction is dropped.
                    if (!km.isKeyRepeat1(state))
                    {
                        km.setG1(state);
                        gw.gameScene.myBody.keyState = state;                        
                    }                    
                }
                if (running)
                {
                    if (gw.gameScene.myBody.live)
                    {
                        if (state == keyStateEnum.fire || state == keyStateEnum.boom || state == keyStateEnum.tab
                            || state == keyStateEnum.fireBoomStop)
                        {
                            // Filters repeats of attack keys; fire charging and tab below still
                            // run for every event, repeats included.
                            if (!km.isKeyRepeat2(state))
                            {
                                km.setG2(state);
                                if (state == keyStateEnum.fire)
                                {
                                    bullet b = new bullet("images/boom/1.png", 60, Scene.Looper,
                                        presonSkin.spFire, 1);
                                    b.IsCurrentFire = true;
                                    // The bullet id is the first 5 characters of a new GUID; it is
                                    // the id sent to the server for this bullet.
                                    b.Id = Guid.NewGuid().ToString().Substring(0, 5);
                                    // Starts at the body's right edge, 15 px below its vertical
                                    // middle, and moves right.
                                    b.X = gw.gameScene.myBody.X + gw.gameScene.myBody.body.ActualWidth;
                                    b.Y = gw.gameScene.myBody.Y + gw.gameScene.myBody.body.ActualHeight / 2 + 15;
                                    b.keyState = keyStateEnum.right;
                                    gw.gameScene.AddSpFire(b);

                                    // Layout: op.fire, player id, bullet id, speed, then X and Y
                                    // truncated to int.
                                    gw.gameScene.nmg.sendToServer(DYWriter.Merge
                                        (DYWriter.GetDYBytes((int)op.fire),
                                        DYWriter.GetDYBytes(gw.gameScene.myId, Encoding.UTF8),
                                        DYWriter.GetDYBytes(b.Id, Encoding.UTF8), DYWriter.GetDYBytes(b.speed),
                                        DYWriter.GetDYBytes((int)b.X), DYWriter.GetDYBytes((int)b.Y)));
                                }
                                else if (state == keyStateEnum.boom)
                                {
                                    // The boom attack (K) costs 50 energy. With less than 50, the press
                                    // does nothing and sends nothing.
                                    if (gw.gameScene.myBody.TotalMp >= 50)
                                    {
                                        gw.gameScene.myBody.TotalMp -= 50;

                                        boomEff be = BoomCreater.createEff();
                                        be.userId = gw.gameScene.myId;
                                        be.subMp = 50;
                                        // One falling bullet per entry of effs; the ids in effs
                                        // and the columns in x share an index.
                                        for (int i = 0; i < be.effs.Count; i++)
                                        {
                                            bullet b = new bullet("images/boom/mo.png", 10, Scene.Looper,
                                       presonSkin.spFire, 10);
                                            b.IsCurrentFire = true;
                                            b.Id = be.effs[i];
                                            b.X = be.x[i];
                                            // Starts with only its bottom pixel visible above the
                                            // top edge, then travels down.
                                            b.Y = -b.ActualHeight + 1;
                                            b.keyState = keyStateEnum.down;
                                            gw.gameScene.AddSpFire(b);
                                        }

                                        // Only the player id and the 50 energy spent are sent; the
                                        // bullet ids and positions stay local.
                                        gw.gameScene.nmg.sendToServer(DYWriter.Merge
                                        (DYWriter.GetDYBytes((int)op.boomEff),
                                        DYWriter.GetDYBytes(gw.gameScene.myId, Encoding.UTF8),
                                        DYWriter.GetDYBytes(be.subMp)));
                                    }
                                }
                            }
                        }
                        if (state == keyStateEnum.fire)
                        {
                            // Every fire event charges power, including repeats that the check above
                            // filters out. Starting from 0, the values run 2, 4, … 100 and are
                            // reported at 20, 40, 60, 80 and 100. At 100 the next press resets
                            // power to 0.
                            if (gw.gameScene.myBody.TotalPp == 100)
                            {
                                gw.gameScene.myBody.TotalPp = 0;
                            }
                            else
                            {
                                gw.gameScene.myBody.TotalPp += 2;
                                decimal pp = gw.gameScene.myBody.TotalPp;
                                if (pp % 20 == 0)
                                {
                                    gw.gameScene.nmg.sendToServer(DYWriter.Merge
                                        (DYWriter.GetDYBytes((int)op.spUdPp),
                                        DYWriter.GetDYBytes(gw.gameScene.myId, Encoding.UTF8),
                                        DYWriter.GetDYBytes((int)pp)));
                                }
                            }
                        }
                        if (state == keyStateEnum.tab)
                        {
                            // tab (L) fires the special shot only at 80 power or more. Pressing L below
                            // that still clears the charge to 0.
                            if (gw.gameScene.myBody.TotalPp >= 80)
                            {
                                gw.gameScene.myBody.TotalPp = 0;

                            // Placed 15 px above the body's middle, where the normal shot sits 15
                            // px below it.
                            bullet b = new bullet("images/boom/has.png", 20, Scene.Looper,
                                        presonSkin.spFire, 10);
                                b.IsCurrentFire = true;
                                b.Id = Guid.NewGuid().ToString().Substring(0, 5);
                                b.X = gw.gameScene.myBody.X + gw.gameScene.myBody.body.ActualWidth;
                                b.Y = gw.gameScene.myBody.Y + gw.gameScene.myBody.body.ActualHeight / 2 - 15;
                                b.keyState = keyStateEnum.right;
                                gw.gameScene.AddSpFire(b);

                                // Same layout as the fire message, under op.boomHas.
                                gw.gameScene.nmg.sendToServer(DYWriter.Merge
                                    (DYWriter.GetDYBytes((int)op.boomHas),
                                    DYWriter.GetDYBytes(gw.gameScene.myId, Encoding.UTF8),
                                    DYWriter.GetDYBytes(b.Id, Encoding.UTF8), DYWriter.GetDYBytes(b.speed),
                                    DYWriter.GetDYBytes((int)b.X), DYWriter.GetDYBytes((int)b.Y)));
                            }
                            else
                            {
                                gw.gameScene.myBody.TotalPp = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Regenerates energy by 0.01 per loop tick, up to 100, while a round is running.
        /// </summary>
        private void CollitionTimer_Tick(object sender, EventArgs e)
        {
            if (running)
            {
                if (gw.gameScene.myBody != null)
                {
                    if (gw.gameScene.myBody.TotalMp < 100)
                    {
                        // Decimal keeps each 0.01 step exact, so the total lands exactly on
                        // multiples of 10.
                        gw.gameScene.myBody.TotalMp += (decimal)0.01;

                        decimal mp = gw.gameScene.myBody.TotalMp;
                        // From 0, after 1000 ticks mp is 10.00 and 10 is sent; a 50 spent on boom
                        // keeps the value on the same 0.01 grid.
                        if (mp % 10 == 0)
                        {
                            gw.gameScene.nmg.sendToServer(DYWriter.Merge
                                (DYWriter.GetDYBytes((int)op.spUdMp),
                                DYWriter.GetDYBytes(gw.gameScene.myId, Encoding.UTF8),
                                DYWriter.GetDYBytes((int)mp)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets whether the T images on slots 2 to 5 (offer 1 to 4) respond to the mouse. It acts
        /// only after setButton(0, …) has made those images visible, which happens on the host's
        /// page.
        /// </summary>
        internal void setT(int offer, bool state)
        {
            if (spc2.img_T.Visibility == Visibility.Visible)
            {
                if (offer == 1)
                {                    
                    spc2.img_T.IsHitTestVisible = state;
                }
                else if (offer == 2)
                {                    
                    spc3.img_T.IsHitTestVisible = state;
                }
                else if (offer == 3)
                {                    
                    spc4.img_T.IsHitTestVisible = state;
                }
                else if (offer == 4)
                {                    
                    spc5.img_T.IsHitTestVisible = state;
                }
            }
        }

        /// <summary>
        /// Enables or disables the ready toggle of the given slot. Offer 0 also covers map paging
        /// and makes the T images of slots 2 to 5 visible. Offers 1 to 3 pick slots 2 to 4, and any
        /// other value falls to slot 5.
        /// </summary>
        internal void setButton(int offer, bool state)
        {
            if (offer == 0)
            {
                spc1.bt_spReady.IsHitTestVisible = bt_pview.IsHitTestVisible
                    = bt_nview.IsHitTestVisible = state;
                spc5.img_T.Visibility = spc4.img_T.Visibility
                    = spc3.img_T.Visibility = spc2.img_T.Visibility
                    = Visibility.Visible;
            }
            else if (offer == 1)
            {
                spc2.bt_spReady.IsHitTestVisible = state;
            }
            else if (offer == 2)
            {
                spc3.bt_spReady.IsHitTestVisible = state;
            }
            else if (offer == 3)
            {
                spc4.bt_spReady.IsHitTestVisible = state;
            }
            else
            {
                spc5.bt_spReady.IsHitTestVisible = state;
            }
        }

        /// <summary>
        /// Shows or hides the ready mark of slot offer+1; an offer outside 0 to 4 changes nothing,
        /// but the begin check still runs.
        /// </summary>
        internal void setReady(int offer, bool ready)
        {
            switch (offer)
            {
                case 0: spc1.img_ready.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 1: spc2.img_ready.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 2: spc3.img_ready.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 3: spc4.img_ready.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 4: spc5.img_ready.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                default: break;
            }
            checkBegin();
        }

        /// <summary>
        /// Puts the sprite at its slot's start point, X = 0 and Y = offer × 104 (offer 3 gives Y
        /// 312).
        /// </summary>
        internal void setPosition(int offer, sprite sp)
        {
            switch (offer)
            {
                case 0: sp.X = 0; sp.Y = 0; break;
                case 1: sp.X = 0; sp.Y = 104; break;
                case 2: sp.X = 0; sp.Y = 208; break;
                case 3: sp.X = 0; sp.Y = 312; break;
                case 4: sp.X = 0; sp.Y = 416; break;
                default: break;
            }
            // endpoint is reset to the current position, so the sprite does not go on toward an
            // old target; with an unknown offer, X and Y stay as they were.
            sp.endpoint = new Point(sp.X, sp.Y);
        }

        /// <summary>
        /// Shows or hides the begin mark of slot offer+1; an offer outside 0 to 4 changes nothing.
        /// </summary>
        internal void setCanBegin(int offer, bool ready)
        {
            switch (offer)
            {
                case 0: spc1.img_begin.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 1: spc2.img_begin.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 2: spc3.img_begin.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 3: spc4.img_begin.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                case 4: spc5.img_begin.Visibility = ready ? Visibility.Visible : Visibility.Collapsed; break;
                default: break;
            }
        }
    }
}
