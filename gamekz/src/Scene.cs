/*
 * Runs the client side of a networked multiplayer shooter on one Canvas. Server messages arrive
 * through netManager, are decoded by nmg_netEvent into an op code plus fields, and create, update
 * or remove sprites and bullets. These objects sit in five id-keyed dictionaries, each mirrored in
 * Children by its Add and Dispose methods. The static 20 ms DispatcherTimer Looper, handed to the
 * sprites and bullets built here, drives the local collision checks and the position report. Hits
 * found locally are sent to the server, and the server's replies then remove objects or set HP, MP
 * and PP. myId and myBody are set only by the addSelf message, and several handlers rely on that
 * having happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using gamekz.netWork;
using DYComSLClient;
using System.Windows.Resources;

namespace gamekz
{
    /// <summary>
    /// Each object lives both in one of the dictionaries below and in Children. The paired Add and
    /// Dispose methods update both together, and they ignore ids already present or already gone.
    /// </summary>
    public class Scene : Canvas
    {
        //客服端数据处理
        internal netManager nmg;

        /// <summary>
        /// Sizes the canvas, wires the network callback, builds both timers and the empty
        /// dictionaries, and then starts loading the sound archive.
        /// </summary>
        public Scene( double ContainerWidth, double ContainerHeigh) 
        {

            this.Height = ContainerHeigh;
            this.Width = ContainerWidth;

            //客户端网络监听
            nmg = new netManager();
            // This is a plain assignment, not +=, so any handler set on this manager earlier is
            // replaced.
            nmg.onNetData = nmg_netEvent;

            //准备时间检测
            readyChecker = new DispatcherTimer();
            // Started on addSelf and stopped when a userCanBegin message arrives for this player's
            // slot. Until then it fires every 30 s.
            readyChecker.Interval = TimeSpan.FromSeconds(30);
            readyChecker.Tick += new EventHandler(readyChecker_Tick);

            // Looper is static, so every new Scene replaces the timer that the class shares.
            // Objects created before that were given the earlier instance.
            Looper = new DispatcherTimer();
            Looper.Interval = TimeSpan.FromMilliseconds(20);
            // Both handlers run on each tick in subscription order: the collision checks first,
            // then the move report.
            Looper.Tick += new EventHandler(CollitionTimer_Tick);
            Looper.Tick += new EventHandler(moveTimer_Tick);

            // sps holds sprites added through AddSprite. addSelf puts the local sprite only in
            // Children and myBody, not in sps, so lookups in sps do not find the local player.
            sps = new Dictionary<string, sprite>();
            emFire = new Dictionary<string, bullet>();
            spFire = new Dictionary<string, bullet>();
            ems = new Dictionary<string, bullet>();
            awards = new Dictionary<string, bullet>();

            //初始化音乐播放器
            Loader loader = new Loader();
            // The sound list and the player element are changed inside Dispatcher.BeginInvoke, so
            // they change on the UI thread whichever thread raises loadComplate.
            loader.loadComplate += (sounds) =>
            {
                this.Dispatcher.BeginInvoke(()=> 
                {
                sound = sounds;
                // The player element joins the visual tree before anything is played. sound[0] is
                // then played with the flag set to true, while the pickup sound at sound[1] is
                // played with false.
                this.Children.Add(soundPlayer.sound);
                if (sound.Count > 0)
                {
                    this.soundPlayer.MakeSound(sound[0].Stream, true);
                }
                });
               
            };
            // Writes the percentage ps into textBlock4 of the root MainPage after the label, so a
            // value of 40 ends the text with "40%".
            loader.loadProgressCheanged +=(ps) => {

                MainPage page = (MainPage)Application.Current.RootVisual;
                page.textBlock4.Text = "声音下载" + ps.ToString() + "%";
            };
            // Both loader handlers are attached before loading starts.
            loader.loadWma(@"res/sound.zip");
        }

        /// <summary>
        /// Empty until addSelf; the move report checks it to stay silent before joining.
        /// </summary>
        internal string myId = string.Empty;
        sounder soundPlayer = new sounder();
        /// <summary>
        /// Starts empty and is replaced by the loaded list. Every use below checks Count before
        /// indexing 0 or 1.
        /// </summary>
        List<StreamResourceInfo> sound  = new List<StreamResourceInfo>();

        DispatcherTimer readyChecker;
        /// <summary>
        /// Runs every 30 s from addSelf until a userCanBegin for this player's slot stops it.
        /// Because it starts only after myBody is set, it can read myBody.offer.
        /// </summary>
        private void readyChecker_Tick(object sender, EventArgs e)
        {
            MainPage page = (MainPage)Application.Current.RootVisual;

            // offer is used directly as an index into page.spcs.Children, so the slot number must
            // fall within that collection.
            gamekz.UI.spContainer spc = page.spcs.Children[myBody.offer] as gamekz.UI.spContainer;
            if (spc.img_ready.Visibility != Visibility.Visible)
            {
                spc.ReadyOperation();
            }

            // Only the player in slot 0 sends op.tuser with its own id, and only while the begin
            // button is visible.
            if (myBody.offer == 0)
            {
                if (page.bt_Begin.Visibility == Visibility.Visible)
                {
                    // Message layout is the int op code followed by the UTF-8 myId. The tuser
                    // handler reads the same layout back as the id of the player to remove.
                    page.gw.gameScene.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.tuser), DYWriter.GetDYBytes(myId, Encoding.UTF8)));
                }
            }

        }

        /// <summary>
        /// FrameRate counts collision ticks within the current wall-clock second. LastTime holds
        /// the millisecond part of the time of the previous tick.
        /// </summary>
        int FrameRate = 0;
        int LastTime = 0;

        #region 接收网络监听

        /// <summary>
        /// Every message starts with an int op code. A case acts only when all of its reads
        /// succeed, and because &amp;&amp; short-circuits, the first failed read skips the rest. A
        /// failed op read or an unlisted code does nothing.
        /// </summary>
        private void nmg_netEvent(byte[] data)
        {

            DYReader dyReader = new DYReader(data);

            int op;
            if (dyReader.ReadInt32(out op))
            {
                MainPage page;
                bool Ready;
                // These locals are declared once because all the switch cases share one scope, and
                // each case reuses them.
                int mapId, innerOP, innerOP1, offerX, offerY, hpNumber;
                string trueEmId, toId, eaterId;
                switch ((dataCon.op)op)
                {
                    #region 别人进入游戏
                    // Fields are userId, skinId and offer (the slot). The sprite is created as
                    // remote (false), placed in its slot, given its T control, and then checkBegin
                    // re-evaluates whether the game can start.
                    case dataCon.op.newUser:
                        string userId;
                        int skinId;
                        int offer;
                        if (dyReader.ReadString(out userId, Encoding.UTF8) && dyReader.ReadInt32(out skinId) && dyReader.ReadInt32(out offer))
                        {
                           // AddSprite keeps the first sprite for a given id. The page calls below
                           // still run with this new object.
                           sprite sp = new sprite(false, (dataCon.planSkin)skinId, Looper);
                            sp.person.tb_userId.Text = sp.Id = userId;
                            sp.offer = offer;
                            AddSprite(sp);
                            page = Application.Current.RootVisual as MainPage;
                            page.setPosition(offer, sp);
                            page.setT(offer, true);
                            page.checkBegin();
                        }
                        break;
                    #endregion
                    #region 已经在游戏里的人
                    // Used for players already in the room. The layout is the same as newUser plus
                    // a ready flag, and only a true flag is applied, so false leaves that slot's
                    // ready mark untouched.
                    case dataCon.op.addOldUser:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                           dyReader.ReadInt32(out skinId) &&
                           dyReader.ReadInt32(out offer)&&
                           dyReader.ReadBool(out Ready))
                        {
                            sprite sp = new sprite(false, (dataCon.planSkin)skinId, Looper);
                            sp.person.tb_userId.Text = sp.Id = userId;
                            sp.offer = offer;
                            AddSprite(sp);
                            page = Application.Current.RootVisual as MainPage;
                            page.setPosition(offer, sp);
                            if (Ready)
                            {
                                page.setReady(offer, Ready);
                            }
                            page.setT(sp.offer, true);
                            page.checkBegin();
                        }
                        break;
                    #endregion
                    #region 进入游戏成功
                    // Reply to this client joining. It has the same fields as newUser plus mapId.
                    // The sprite is created as local (true) and becomes myBody. After this myId is
                    // no longer empty, so moveTimer_Tick starts reporting positions.
                    case dataCon.op.addSelf:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out skinId) &&
                            dyReader.ReadInt32(out offer) &&
                            dyReader.ReadInt32(out mapId))
                        {
                            sprite mySprite = new sprite(true, (dataCon.planSkin)skinId, Looper);
                            // The chained assignment gives the label, myId and the sprite's Id the
                            // same userId.
                            mySprite.person.tb_userId.Text = myId = mySprite.Id = userId;
                            mySprite.offer = offer;
                            myBody = mySprite;
                            // Added to Children only, not to sps. Later cases that look players up
                            // in sps therefore skip the local player, and the ready case goes
                            // through myBody instead.
                            this.Children.Add(mySprite);
                            page = Application.Current.RootVisual as MainPage;
                            page.setPosition(offer, mySprite);
                            page.setButton(offer, true);
                            page.mapChange(mapId);
                           //启动T定时器
                            readyChecker.Start();
                           
                        }
                        break;
                    #endregion
                    #region 别人退出游戏了
                    // For another player, the ready, can-begin and T marks of its slot are cleared
                    // and its sprite is removed. An unknown id is ignored through the null check.
                    // The player's own id only disconnects.
                    case dataCon.op.userExit:
                        if (dyReader.ReadString(out userId, Encoding.UTF8))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            if (myId != userId)
                            {

                                sprite pr = getSprite(userId);
                                if (pr != null)
                                {
                                    page.setReady(pr.offer, false);
                                    page.setCanBegin(pr.offer, false);
                                    page.setT(pr.offer, false);
                                    DisposeSprite(userId);
                                }
                            }
                            else
                            {
                                page.gw.gameScene.nmg.disConnet();
                            }
                        }
                        break;
                    #endregion
                    #region 被T使用
                    // Like userExit, but for another player the T mark is left as it is. If the id
                    // is this player's, the client disconnects, disables the whole page and shows
                    // a dialog.
                    case dataCon.op.tuser:

                        if (dyReader.ReadString(out userId, Encoding.UTF8))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            if (myId != userId)
                            {
                                sprite pr = getSprite(userId);
                                if (pr != null)
                                {
                                    page.setReady(pr.offer, false);
                                    page.setCanBegin(pr.offer, false);
                                    DisposeSprite(userId);
                                }
                            }
                            else
                            {
                                page.gw.gameScene.nmg.disConnet();
                                page.IsEnabled = false;
                                ChildWindow1 c = new ChildWindow1();
                                c.textBlock1.Text = "你已经被T了";
                                c.Show();
                            }
                        }
                        break;
                    #endregion
                    #region 准备时被T
                    // Carries no fields. The client disconnects and shows a message, with no state
                    // changed here.
                    case dataCon.op.running:
                        page = Application.Current.RootVisual as MainPage;
                        page.gw.gameScene.nmg.disConnet();
                        ChildWindow1 c2 = new ChildWindow1();
                        c2.textBlock1.Text = "游戏已经开始，请销后再试!";
                        c2.Show();
                        break;
                    #endregion
                    #region 准备消息
                    // Fields are the id of the player who now sits in slot 0 and that player's
                    // ready flag.
                    case dataCon.op.mainUserExit:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) && dyReader.ReadBool(out Ready))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            if (page.gw.gameScene.myId == userId)
                            {
                                // Becoming host moves the player from its current slot to slot 0. The
                                // mark at the old slot is cleared first, because offer is
                                // overwritten next.
                                page.setReady(page.gw.gameScene.myBody.offer, false);
                                page.gw.gameScene.myBody.offer = 0;
                                // While a round is running only offer changes. The slot widgets
                                // are redrawn later, not here.
                                if (!page.running)
                                {
                                    page.setPosition(page.gw.gameScene.myBody.offer, page.gw.gameScene.myBody);
                                    page.setButton(page.gw.gameScene.myBody.offer, true);
                                    page.setReady(page.gw.gameScene.myBody.offer, Ready);
                                    if (Ready)
                                    {
                                        // Tag "ready" and the cancel image put the host's ready
                                        // button in spc1 into its ready state, which checkBegin
                                        // can then take into account.
                                        page.spc1.bt_spReady.Tag = "ready";
                                        page.spc1.bt_spReady.Source = GameBase.GetImage("/gamekz;component/images/ui/canel1.png");
                                        page.checkBegin();
                                    }
                                    // As the new host, this player gets setT true on the slot of
                                    // each remote sprite in sps.
                                    foreach (KeyValuePair<string, sprite> v in page.gw.gameScene.sps)
                                    {
                                        page.setT(v.Value.offer, true);
                                    }
                                }
                            }
                            else
                            {
                                // Another player became host. Its sprite makes the same move to
                                // slot 0, without the button or T updates that only the host's own
                                // screen needs.
                                sprite pr = getSprite(userId);
                                page.setReady(pr.offer, false);
                                pr.offer = 0;
                                if (!page.running)
                                {
                                    page.setPosition(pr.offer, pr);
                                    page.setReady(pr.offer, Ready);
                                }
                            }
                        }
                        break;
                    #endregion
                    #region 地图改变了
                    // Fields: mapId, passed straight to the page.
                    case dataCon.op.mapChange:
                        if (dyReader.ReadInt32(out mapId))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            page.mapChange(mapId);

                        }
                        break;
                    #endregion
                    #region 准备状态改变
                    case dataCon.op.ready:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) && dyReader.ReadBool(out Ready))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            // The local player is not in sps, so its own ready change is applied
                            // through myBody.offer.
                            if (myId.Equals(userId))
                            {
                                page.setReady(myBody.offer, Ready);
                            }
                            else
                            {
                                page.setReady(getSprite(userId).offer, Ready);
                            }
                        }
                        break;
                    #endregion
                    #region boss进入
                    // Field mapId is passed as both arguments of loadMap. Parent must be a
                    // gameWin, otherwise the cast throws, and the begin button of this player's
                    // slot is then hidden.
                    case dataCon.op.begin:

                        if (dyReader.ReadInt32(out mapId))
                        {
                            gameWin gw = (gameWin)(this.Parent);
                            gw.loadMap(mapId, mapId);
                            page = Application.Current.RootVisual as MainPage;
                            page.setButton(gw.gameScene.myBody.offer, false);
                        }
                        break;
                    #endregion
                    #region 准备完成
                    // Field offer is the slot that may now begin.
                    case dataCon.op.userCanBegin:
                        if (dyReader.ReadInt32(out offer))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            page.setCanBegin(offer, true);
                            // A userCanBegin message for another slot only enables that slot. For this
                            // player's own slot it also ends the 30 s checker.
                            if (offer == myBody.offer)
                            {
                                readyChecker.Stop();
                            }
                        }
                        break;
                    #endregion
                    #region 计数器显示
                    // innerOP picks the image file, so 3 shows images/ui/3.png.
                    case dataCon.op.counting:
                        if (dyReader.ReadInt32(out innerOP))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            page.img_count.Source = GameBase.GetImage("images/ui/" + innerOP.ToString() + ".png");
                        }
                        break;
                    #endregion
                    #region 游戏开始
                    // Carries no fields. The page finishes initialising the game view.
                    case dataCon.op.start:
                        page = Application.Current.RootVisual as MainPage;
                        page.gw_initFinish();
                        break;
                    #endregion
                    #region 倒计时开始
                    // Carries no fields. The page shows its counter in the "counting" mode.
                    case dataCon.op.endCounting:
                        page = Application.Current.RootVisual as MainPage;
                        page.showCounter("counting");
                        break;
                    #endregion
                    #region 重启下载地图
                    // Carries no fields. The page restarts its round.
                    case dataCon.op.end:
                        page = Application.Current.RootVisual as MainPage;
                        page.ReStart();
                        break;
                    #endregion
                    #region 精灵移动
                    // Fields are userId and the integer X and Y. Only the sprite's endpoint is
                    // set, and the sprite moves itself toward it. Ids missing from sps, such as
                    // the local player's, are ignored.
                    case dataCon.op.move:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP) &&
                            dyReader.ReadInt32(out innerOP1))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                sps[userId].endpoint = new Point(innerOP, innerOP1);

                            }
                        }
                        break;
                    #endregion
                    #region 剩余EM攻击暴破
                    // Field innerOP is passed to EmBoomSkin for every enemy now in ems, and each
                    // of them may emit several fire objects.
                    case dataCon.op.addBoom:
                        if (dyReader.ReadInt32(out innerOP))
                        {
                            foreach (KeyValuePair<string, bullet> v in ems)
                            {
                                var fires = EmFireCreater.EmBoomSkin(v.Value, innerOP, Looper);
                                foreach (var em in fires)
                                {
                                    // Fire at X 50 or less is dropped and never added: one at X 40
                                    // is discarded, one at X 60 is kept. AddEmFire also skips ids
                                    // it already holds.
                                    if (em.X > 50)
                                    {
                                        AddEmFire(em);
                                    }
                                }
                            }
                        }
                        break;
                    #endregion
                    #region Em进入
                    // Fields are the enemy id, skin number, start X and Y, and HP. hpNumber is
                    // used only for the boss bar.
                    case dataCon.op.addEm:
                        if (dyReader.ReadString(out trueEmId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP) &&
                            dyReader.ReadInt32(out offerX) &&
                            dyReader.ReadInt32(out offerY) &&
                            dyReader.ReadInt32(out hpNumber))
                        {
                            // cb is set only on the boss path.
                            WaitCallback cb=null;
                            dataCon.emSkin es = (dataCon.emSkin)innerOP;
                               // The boss takes a separate path. The screen flashes red twice, and only
                               // after that is the enemy added and the boss HP bar shown.
                               if (es != dataCon.emSkin.boss)
                            {
                            // It flies from (offerX, offerY) to the target point (-120, offerY).
                            bullet sf = new bullet(es, new Point(-120, offerY), Looper, dataCon.presonSkin.Em, 1, 15);
                            // The non-boss constructor takes the target point plus the values 1
                            // and 15, which are passed on as given.
                            sf.emskin = es;
                            sf.X = offerX;
                            sf.Y = offerY;
                            sf.Id = trueEmId;
                            //添加到Em队列
                            AddEnemy(sf);
                            // Animation starts only after the enemy is in ems and Children.
                            sf.doAni();
                            }
                            else
                            {
                                // Runs on a pool thread, so sleeping here does not hold up the UI
                                // thread. Every visual change is sent back through BeginInvoke.
                                // Timeline: red at opacity 0.5 at 0.5 s, transparent at 1.0 s, red
                                // at 1.5 s, transparent at 2.0 s, then at 2.5 s opacity returns to
                                // 1 and the boss is added.
                                cb = (obj) =>
                                {
                                    Thread.Sleep(500);
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Opacity = 0.5;
                                        this.Background = new SolidColorBrush(Colors.Red);
                                    });
                                    Thread.Sleep(500);
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Background = new SolidColorBrush(Colors.Transparent);
                                    });
                                    Thread.Sleep(500);
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Opacity = 0.5;
                                        this.Background = new SolidColorBrush(Colors.Red);
                                    });
                                    Thread.Sleep(500);
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Background = new SolidColorBrush(Colors.Transparent);
                                    });
                                    Thread.Sleep(500);
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        this.Opacity = 1;
                                        this.Background = new SolidColorBrush(Colors.Transparent);
                                    });

                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        // The boss uses the other bullet constructor with the
                                        // value 2 and starts moving down. Its id, skin and
                                        // position come from the captured message fields.
                                        bullet sf = new bullet(es, 2, Looper, dataCon.presonSkin.Boss,1);
                                        sf.emskin = es;
                                        sf.X = offerX;
                                        sf.Y = offerY;
                                        sf.Id = trueEmId;
                                        sf.keyState = dataCon.keyStateEnum.down;
                                        AddEnemy(sf);

                                        MainPage p = Application.Current.RootVisual as MainPage;
                                            p.bossICon.Visibility = Visibility.Visible;
                                            // The icon comes from cacheRes.ems indexed by the same
                                            // skin number. maxhp is set so that later subEmHp
                                            // values can be shown against it.
                                            p.bossICon.img_icon.Source = GameBase.GetImageFromStream(cacheRes.ems[innerOP]);
                                            p.bossICon.maxhp = hpNumber;
                                    });
                                }
                                ;
                                // Queues the callback built above. The boss appears about 2.5 s
                                // after the message.
                                ThreadPool.QueueUserWorkItem(cb);
                            }
                        }
                        break;
                    #endregion
                    #region boom血量发生变化
                    // Field innerOP is the new boss HP, handed to the bar.
                    case dataCon.op.subEmHp:
                        if (dyReader.ReadInt32(out innerOP))
                        {
                            page = Application.Current.RootVisual as MainPage;
                            page.bossICon.setHp(innerOP);
                        }
                        break;
                    #endregion
                    #region boom攻击被摧毁
                    // Removes enemy fire by id. This client sends the same op from
                    // spCollstionEmFire after it has already disposed the fire locally, so when
                    // the message comes back the ContainsKey check makes it do nothing.
                    case dataCon.op.spBoomEmf:
                        if (dyReader.ReadString(out trueEmId, Encoding.UTF8))
                        {
                            DisposeEmFire(trueEmId);
                        }
                        break;
                    #endregion
                    #region boom被摧毁
                    // getEmPoint returns (0,0) for an unknown id, so the explosion is shown only
                    // when both coordinates are non-zero. An enemy sitting exactly at X 0 or Y 0
                    // also gets none.
                    case dataCon.op.delEm:
                        if (dyReader.ReadString(out trueEmId, Encoding.UTF8))
                        {
                            var t=getEmPoint(trueEmId);
                            if (t.X != 0 && t.Y != 0)
                            {
                                var b =new List<string>();
                                b.Add("images/eff/0.png");
                                b.Add("images/eff/1.png");
                                b.Add("images/eff/2.png");
                                // A three-frame effect created from the listed images. It goes
                                // into Children only, in no dictionary, so none of the collision
                                // loops see it.
                                bullet bt = new bullet(b, Looper);
                                // A short random id taken from the first 6 characters of a new
                                // Guid.
                                bt.Id = Guid.NewGuid().ToString().Substring(0, 6);
                                // Offset by 20 up and left of the enemy's position, so an enemy at
                                // (300, 120) shows the effect at (280, 100).
                                bt.X = t.X-20;
                                bt.Y = t.Y-20;
                                this.Children.Add(bt);
                            }
                            // Runs after getEmPoint, which needs the entry that this call removes.
                            DisposeEnemy(trueEmId);
                        }
                        break;
                    #endregion
                    #region 地图奖励出现
                    // Fields are the award id, skin, X and Y. The award is placed 5 px right and
                    // down, so (100, 200) becomes (105, 205). It stays still (stop), and its skin
                    // is kept for the colWar report.
                    case dataCon.op.addWar:
                        if (dyReader.ReadString(out trueEmId, Encoding.UTF8)&&
                            dyReader.ReadInt32(out innerOP) &&
                            dyReader.ReadInt32(out offerX) &&
                            dyReader.ReadInt32(out offerY))
                        {
                            dataCon.awardSkin skin = (dataCon.awardSkin)innerOP;
                            //添加到奖励队列
                            bullet bt = new bullet(EmDisplay.getAwardPath(skin), 2,Looper,dataCon.presonSkin.award,1);
                            bt.Id = trueEmId;
                            bt.X = offerX + 5;
                            bt.Y = offerY + 5;
                            bt.award =skin;
                            bt.keyState = dataCon.keyStateEnum.stop;
                            addAward(bt);
                        }
                        break;
                    #endregion
                    #region 吃到奖励
                    // Fields are the award id, the eater's id and the skin. The award is removed
                    // first, and then only hp or mp skins add 10 to the eater, capped at 100.
                    case dataCon.op.delWar:
                        if (dyReader.ReadString(out trueEmId, Encoding.UTF8) &&
                            dyReader.ReadString(out eaterId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP))
                        {
                            dataCon.awardSkin skin = (dataCon.awardSkin)innerOP;
                            DisposeAward(trueEmId);
                            if (skin == dataCon.awardSkin.hp)
                            {
                                addHp(eaterId);
                            }
                            else if (skin == dataCon.awardSkin.mp)
                            {
                                addMp(eaterId);
                            }
                            // sound[1] is the pickup sound. sound stays empty until the loader
                            // completes, and an award eaten before then plays nothing.
                            if (sound.Count > 1)
                            {
                                // Played through myBody whoever ate the award.
                                myBody.MakeSound(sound[1].Stream, false);
                            }
                        }
                        break;
                    #endregion
                    #region 主角攻击
                    // Another player's shot. Fields are the shooter, the shot id, a value passed
                    // as the bullet's second constructor argument, and X and Y. IsCurrentFire
                    // false means a hit on an enemy removes the shot without reporting it.
                    case dataCon.op.fire:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadString(out toId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP1) && dyReader.ReadInt32(out offerX) && dyReader.ReadInt32(out offerY))
                        {
                            //后添加到SpFire队列
                            bullet sf = new bullet("images/boom/1.png", innerOP1, Looper, dataCon.presonSkin.spFire, 1);
                            sf.IsCurrentFire = false;
                            sf.Id = toId;
                            // Starts 5 px right of the given X and moves right.
                            sf.X = offerX+5;
                            sf.Y = offerY;
                            sf.keyState = dataCon.keyStateEnum.right;
                            AddSpFire(sf);
                        }
                        break;
                    #endregion
                    #region 爆弹发射
                    // Fields are the user and the MP cost. A set of effects is built from
                    // BoomCreater.createEff, whose lists effs (ids) and x (positions) are read in
                    // parallel.
                    case dataCon.op.boomEff:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                // Only sprites in sps are charged here, so the local sprite's MP
                                // is not changed by this line.
                                sps[userId].TotalMp -= innerOP;
                            }
                            var f = BoomCreater.createEff();
                            for (int i = 0; i < f.effs.Count; i++)
                            {
                                bullet sf = new bullet("images/boom/mo.png", 10, Looper, dataCon.presonSkin.spFire, 1);
                                // Flagged as this client's fire, so any hit on an enemy sends
                                // subEm.
                                sf.IsCurrentFire = true;
                                sf.Id = f.effs[i];
                                sf.X = f.x[i];
                                // Y = 1 - ActualHeight puts the bottom edge 1 px below the top:
                                // with height 30, Y is -29. Then it falls.
                                sf.Y = -sf.ActualHeight + 1;
                                sf.keyState = dataCon.keyStateEnum.down;
                                AddSpFire(sf);
                            }
                        }
                        break;
                    #endregion
                    #region hp发生变化
                    // Sets HP absolutely for sprites in sps.
                    case dataCon.op.spHurt:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                sps[userId].TotalHp = innerOP;
                            }
                        }
                        break;
                    #endregion
                    #region mp发生变化
                    // Sets MP absolutely for sprites in sps.
                    case dataCon.op.spUdMp:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                sps[userId].TotalMp = innerOP;
                            }
                        }
                        break;
                    #endregion
                    #region 必杀技准备完成
                    // Same fields and shot as fire but with the has.png image. It also empties the
                    // shooter's PP, since the special move was used.
                    case dataCon.op.boomHas:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                              dyReader.ReadString(out toId, Encoding.UTF8) &&
                            dyReader.ReadInt32(out innerOP1) && dyReader.ReadInt32(out offerX) && dyReader.ReadInt32(out offerY))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                sps[userId].TotalPp = 0;
                            }
                            //后添加到SpFire队列
                            bullet sf = new bullet("images/boom/has.png", innerOP1, Looper, dataCon.presonSkin.spFire, 1);
                            sf.IsCurrentFire = false;
                            sf.Id = toId;
                            sf.X = offerX+5;
                            sf.Y = offerY;
                            sf.keyState = dataCon.keyStateEnum.right;
                            AddSpFire(sf);
                        }
                        break;
                    #endregion
                    #region pp发生变化
                    // Sets PP absolutely for sprites in sps.
                    case dataCon.op.spUdPp:
                        if (dyReader.ReadString(out userId, Encoding.UTF8) &&
                           dyReader.ReadInt32(out innerOP))
                        {
                            if (sps.ContainsKey(userId))
                            {
                                sps[userId].TotalPp = innerOP;
                            }
                        }
                        break;
                    #endregion
                    #region 有人死亡
                    // A dead remote sprite is only blurred, not removed.
                    case dataCon.op.userDie:
                        if (dyReader.ReadString(out userId, Encoding.UTF8))
                        {
                            sprite tr=getSprite(userId);
                            if (tr != null)
                            {
                                tr.body.Effect = new System.Windows.Media.Effects.BlurEffect();
                            }
                        }
                        break;
                    #endregion


                }
            }
        }
        #endregion

        #region 增加加血
        /// <summary>
        /// Adds 10 MP capped at 100, so 95 becomes 105 and is then clamped to 100. The local
        /// player's id goes through myBody because that sprite is not in sps.
        /// </summary>
        private void addMp(string spId)
        {
            if (spId.Equals(myId))
            {
                myBody.TotalMp += 10;
                if (myBody.TotalMp > 100) myBody.TotalMp = 100;
            }
            else
            {
                if (sps.ContainsKey(spId))
                {
                    sps[spId].TotalMp += 10;
                    if (sps[spId].TotalMp > 100) sps[spId].TotalMp = 100;
                }
            }
        }
        /// <summary>
        /// Same rule as addMp but for HP: +10 capped at 100, with myBody used for the local id.
        /// </summary>
        private void addHp(string spId)
        {
            if (spId.Equals(myId))
            {
                myBody.TotalHp += 10;
                if (myBody.TotalHp > 100) myBody.TotalHp = 100;
            }
            else
            {
                if (sps.ContainsKey(spId))
                {
                    sps[spId].TotalHp += 10;
                    if (sps[spId].TotalHp > 100) sps[spId].TotalHp = 100;
                }
            }
        }
        #endregion

        #region 系统碰撞检测

        /// <summary>
        /// largCount counts seconds that had fewer than 20 ticks. largCounter counts elapsed
        /// seconds and clears both counters after 20 of them.
        /// </summary>
        int largCount = 0;
        int largCounter = 0;

        /// <summary>
        /// Measures ticks per second with DateTime.Now.Millisecond, which falls back from 999
        /// toward 0 at each new second. When LastTime is larger than the current millisecond a
        /// second has ended, and FrameRate holds the ticks of that second. At 20 ms a full second
        /// gives about 50 ticks. A second with fewer than 20 raises largCount, and when largCount
        /// reaches exactly 10 before the reset, the client disconnects and shows the message once.
        /// </summary>
        private void CollitionTimer_Tick(object sender, EventArgs e)
        {
            if (LastTime > DateTime.Now.Millisecond)
            {
                largCounter++;
                if (largCounter > 20)
                {
                    largCounter = 0;
                    largCount = 0;
                }
                if (FrameRate < 20)
                {
                    largCount++;
                    if (largCount == 10)
                    {
                        nmg.disConnet();
                        MessageBox.Show("你的帧速太慢。被服务禁止连接");
                    }
                }
                FrameRate = 0;
                LastTime = DateTime.Now.Millisecond;
            }
            else
            {
                LastTime = DateTime.Now.Millisecond;
                FrameRate++;
            }

            // Nothing runs before addSelf has set myBody. The local player's own collisions stop
            // once live is false, while the shot-against-enemy check continues.
            if (myBody != null){
                if (myBody.live)
                {
                    spCollstionAward();
                    spCollstionEm();
                    spCollstionEmFire();
                }

                spfcollstionEmf();
            
            }
            
        }
        /// <summary>
        /// Margin in pixels for the cheap box check that comes before the exact CheckCollision.
        /// </summary>
        int size = 50;

        /// <summary>
        /// 主角和Em的碰撞
        /// </summary>
        private void spCollstionEm()
        {
            foreach (KeyValuePair<string, bullet> spv in ems)
            {
                // Cheap reject. The enemy's X must lie in [myBody.X - 50, myBody.X + Height + 50],
                // so X 100 and Height 40 give 50..190. The Y range adds Width in the same way.
                if (!(spv.Value.X < myBody.X - size || spv.Value.X > myBody.Height + myBody.X + size || spv.Value.Y < myBody.Y - size || spv.Value.Y > myBody.Width + myBody.Y + size))
                {
                    if (collTest.CheckCollision(myBody, myBody.body, spv.Value, spv.Value.body))
                    {
                        // Costs 0.1 HP on each tick the two overlap, which is 10 HP per 100 ticks,
                        // about 2 s at 20 ms.
                        subSpHp(myBody, 0.1M);
                    }
                }
            }
        }
        /// <summary>
        /// 主角和奖励的碰撞
        /// </summary>
        private void spCollstionAward()
        {
            foreach (KeyValuePair<string, bullet> spv in awards)
            {
                if (spv.Value.active)
                {
                    // This filter is tighter: X and Y must each be within 50 of myBody's origin,
                    // with no extent added. An award at X 160 against myBody.X 100 is rejected.
                    if (!(spv.Value.X < myBody.X - size || spv.Value.X > myBody.X + size || spv.Value.Y < myBody.Y - size || spv.Value.Y > myBody.Y + size))
                    {
                        if (collTest.CheckCollision(myBody, myBody.body, spv.Value, spv.Value.body))
                        {
                            // Marked inactive so the pickup is reported only once. The award stays
                            // on screen until the server's delWar disposes it.
                            spv.Value.active = false;
                            nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.colWar), DYWriter.GetDYBytes(myId, Encoding.UTF8), DYWriter.GetDYBytes((int)spv.Value.award), DYWriter.GetDYBytes(spv.Value.Id, Encoding.UTF8)));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 主角和爆弹的碰撞
        /// </summary>
        private void spCollstionEmFire()
        {
            // Iterates over a snapshot because DisposeEmFire removes from emFire inside the loop,
            // and changing a Dictionary while it is being enumerated throws.
            foreach (KeyValuePair<string, bullet> spv in emFire.ToList())
            {
                if (!(spv.Value.X < myBody.X - size || spv.Value.X > myBody.Height + myBody.X + size || spv.Value.Y < myBody.Y - size || spv.Value.Y > myBody.Width + myBody.Y + size))
                {
                    if (collTest.CheckCollision(myBody, myBody.body, spv.Value, spv.Value.body))
                    {
                        // A hit empties PP, reports the fire id so the other clients remove it,
                        // applies the bullet's power as damage, and removes the fire here at once.
                        myBody.TotalPp = 0;
                        nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.spBoomEmf), DYWriter.GetDYBytes(spv.Key, Encoding.UTF8)));
                        subSpHp(myBody, spv.Value.power);
                        DisposeEmFire(spv.Key);
                    }
                }
            }
 
        }

        /// <summary>
        /// 攻击爆弹和Em的碰撞
        /// </summary>
        private void spfcollstionEmf() { 
            // Both are snapshots for the same reason: DisposeSpFire removes from spFire during the
            // nested loop. A shot already taken off by an earlier enemy is skipped, so one shot
            // reports one hit.
            List<KeyValuePair<string, bullet>> m = ems.ToList<KeyValuePair<string, bullet>>();
            List<KeyValuePair<string, bullet>> n = spFire.ToList<KeyValuePair<string, bullet>>();
            foreach (KeyValuePair<string, bullet> em in m)
            {
                foreach (KeyValuePair<string, bullet> sp in n)
                {
                    if (!spFire.ContainsKey(sp.Key)) continue;
                    if (!(em.Value.X < sp.Value.X - size || em.Value.X > sp.Value.Height + sp.Value.X + size || em.Value.Y < sp.Value.Y - size || em.Value.Y > sp.Value.Width + sp.Value.Y + size))
                    {
                        if (collTest.CheckCollision(em.Value, em.Value.body, sp.Value, sp.Value.body))
                        {
                            //此处判定爆弹玩家碰撞
                            DisposeSpFire(sp.Key);//发送消息爆弹消失
                            // Only shots flagged IsCurrentFire report subEm. Shots copied from
                            // other players' attacks are removed locally without a report.
                            if (sp.Value.IsCurrentFire)
                            {
                                // The enemy's position goes out with the hit, together with its id
                                // and the shot's power.
                                var pt = em.Value.GetPosition();
                                nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.subEm),
                                    DYWriter.GetDYBytes(em.Key, Encoding.UTF8), DYWriter.GetDYBytes(sp.Value.power), 
                                    DYWriter.GetDYBytes((int)pt.X), DYWriter.GetDYBytes((int)pt.Y)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deducts pw when HP covers it. With decimal values, 20.1 - 0.1 gives 20.0, and 20.0 % 10
        /// == 0 reports 20. A hit of 15 taking 37 to 22 is not reported. When pw is larger than HP,
        /// HP is left as it is, myBody is blurred and marked not live, and userDie is sent with
        /// myId.
        /// </summary>
        private void subSpHp(sprite st, decimal pw)
        {
            if (st.TotalHp >= pw) {
                st.TotalHp -= pw;
                if (st.TotalHp % 10 == 0)
                {
                    nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.spHurt),
                                DYWriter.GetDYBytes(st.Id, Encoding.UTF8), DYWriter.GetDYBytes((int)st.TotalHp)));
                }
            }
            else
            {
                myBody.body.Effect = new System.Windows.Media.Effects.BlurEffect();
                myBody.live = false;
                nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.userDie),
                                            DYWriter.GetDYBytes(myId, Encoding.UTF8)));
            }
        }
       #endregion

        #region 发送消息
        /// <summary>
        /// 发送信息
        /// </summary>
        private void moveTimer_Tick(object sender, EventArgs e)
        {
            // Does nothing until addSelf has set myId. moveCounter gains 20 per tick and resets at
            // 40, so a position is sent on every second tick (about every 40 ms), and only if it
            // changed.
            if (myId != string.Empty)
            {
                moveCounter += 20;
                if (moveCounter == 40)
                {
                    moveCounter = 0;
                    // oldPoint starts at (0,0), so a player that stays exactly at the origin sends
                    // nothing until it moves.
                    if (oldPoint.X != myBody.X || oldPoint.Y != myBody.Y)
                    {
                        this.oldPoint = new Point(myBody.X, myBody.Y);
                        // Layout: op, UTF-8 id, then X and Y cast to int, which truncates (12.7 is
                        // sent as 12). The move handler reads the same order.
                        this.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.move),
                                                DYWriter.GetDYBytes(myId, Encoding.UTF8),
                                                DYWriter.GetDYBytes((int)myBody.X),
                                                DYWriter.GetDYBytes((int)myBody.Y)));
                    }
                }
            }
        }
        int moveCounter = 0;
        /// <summary>
        /// The last position sent. It is compared on each report tick.
        /// </summary>
        internal Point oldPoint = new Point();

        #endregion

        collistioner collTest = new collistioner();

        #region 精灵组
        /// <summary>
        /// 增加精灵
        /// </summary>
        public void AddSprite(sprite sprite)
        {
            // A duplicate id is ignored, and the sprite already registered stays.
            if (!sps.ContainsKey(sprite.Id))
            {
                sps.Add(sprite.Id, sprite);
                this.Children.Add(sprite);
            }
        }

        /// <summary>
        /// Returns null for an unknown id. Callers that read offer from the result must check for
        /// that.
        /// </summary>
        public sprite getSprite(string id)
        {
            if (sps.ContainsKey(id))
            {
                return sps[id];
            }
            return null;
        }

        /// <summary>
        /// 删除精灵
        /// </summary>
        public void DisposeSprite(sprite sp)
        {
            // Works by the object's own Id. Nothing happens if that id is not registered, even
            // when the object is on the canvas.
            if (sps.ContainsKey(sp.Id))
            {
                sps.Remove(sp.Id);
                this.Children.Remove(sp);
                sp.Dispose();
            }
        }
        /// <summary>
        /// 删除精灵
        /// </summary>
        public void DisposeSprite(string  sp)
        {
            // Works by id. The entry is still read from sps for the removal and Dispose, so the
            // key is removed last.
            if (sps.ContainsKey(sp))
            {
                this.Children.Remove(sps[sp]);
                sps[sp].Dispose();
                sps.Remove(sp);
            }
        }
        #endregion
         /// <summary>
         /// Award counterpart of AddSprite, with the same rule for duplicate ids.
         /// </summary>
         public void addAward(bullet bt)
        {
            if (!awards.ContainsKey(bt.Id)) {
                awards.Add(bt.Id, bt);
                this.Children.Add(bt);
            }
        }
        public void DisposeAward(bullet bt)
        {
            if (awards.ContainsKey(bt.Id))
            {
                awards.Remove(bt.Id);
                this.Children.Remove(bt);
                bt.Dispose();
            }
        }
        /// <summary>
        /// Called by delWar. An award that spCollstionAward marked inactive stays visible until
        /// this runs.
        /// </summary>
        public void DisposeAward(string bt)
        {
            if (awards.ContainsKey(bt))
            {
                this.Children.Remove(awards[bt]);
                awards[bt].Dispose();
                awards.Remove(bt);
            }
        }

        #region EM组
        /// <summary>
        /// Null until addSelf. CollitionTimer_Tick checks it, while readyChecker_Tick and several
        /// message cases use it directly.
        /// </summary>
        internal sprite myBody;
        /// <summary>
        /// 增加EM
        /// </summary>
        public void AddEnemy(bullet bt)
        {
            if (!ems.ContainsKey(bt.Id))
            {
                ems.Add(bt.Id, bt);
                this.Children.Add(bt);
            }
        }
        /// <summary>
        /// Returns the enemy's position, or (0,0) when the id is unknown. delEm treats that value
        /// as "no enemy".
        /// </summary>
        public Point getEmPoint(string emId) {
            if(ems.ContainsKey(emId))
            {
                return ems[emId].GetPosition();
            }
            return new Point(0,0);
        }
        /// <summary>
        /// 删除EM
        /// </summary>
        public void DisposeEnemy(bullet bt)
        {
            if (ems.ContainsKey(bt.Id))
            {
                ems.Remove(bt.Id);
                this.Children.Remove(bt);
                bt.Dispose();
            }
        }
        /// <summary>
        /// 删除EM
        /// </summary>
        public void DisposeEnemy(string bt)
        {
            // Same by-id removal order as DisposeSprite: remove from Children, dispose, then
            // remove the key.
            if (ems.ContainsKey(bt))
            {
                this.Children.Remove(ems[bt]);
                ems[bt].Dispose();
                ems.Remove(bt);
            }
        }
        #endregion

        #region 主角爆弹组
        /// <summary>
        /// 增加主角爆弹
        /// </summary>
        public void AddSpFire(bullet bt)
        {
            // Both player shots and remote shots go here. IsCurrentFire tells them apart.
            if (!spFire.ContainsKey(bt.Id))
            {
                spFire.Add(bt.Id, bt);
                this.Children.Add(bt);
            }
        }
        /// <summary>
        /// 删除主角爆弹
        /// </summary>
        public void DisposeSpFire(bullet bt)
        {
            if (spFire.ContainsKey(bt.Id))
            {
                spFire.Remove(bt.Id);
                this.Children.Remove(bt);
                bt.Dispose();
            }
        }
        /// <summary>
        /// 删除主角爆弹
        /// </summary>
        public void DisposeSpFire(string bt)
        {
            // spfcollstionEmf calls this inside its nested loop, so the outer code works on
            // snapshots and checks ContainsKey again.
            if (spFire.ContainsKey(bt))
            {
                this.Children.Remove(spFire[bt]);
                spFire[bt].Dispose();
                spFire.Remove(bt);
            }
        }
        #endregion

        #region Em攻击组
        /// <summary>
        /// 增加Em攻击
        /// </summary>
        public void AddEmFire(bullet bt)
        {
            if (!emFire.ContainsKey(bt.Id))
            {
                emFire.Add(bt.Id, bt);
                this.Children.Add(bt);
                // Enemy fire starts its animation as soon as it is added. Enemies from addEm
                // start theirs after AddEnemy.
                bt.doAni();
            }
        }
        /// <summary>
        /// 删除Em攻击
        /// </summary>
        public void DisposeEmFire(bullet bt)
        {
            if (emFire.ContainsKey(bt.Id))
            {
                emFire.Remove(bt.Id);
                this.Children.Remove(bt);
                bt.Dispose();
            }
        }
        /// <summary>
        /// 删除Em攻击
        /// </summary>
        public void DisposeEmFire(string bt)
        {
            // Used both for locally detected hits and for spBoomEmf messages. A second call for
            // the same id does nothing.
            if (emFire.ContainsKey(bt))
            {
                this.Children.Remove(emFire[bt]);
                emFire[bt].Dispose();
                emFire.Remove(bt);
            }
        }
        #endregion


        /// <summary>
        /// Remote players by id, filled from newUser and addOldUser.
        /// </summary>
        internal Dictionary<string, sprite> sps;
        /// <summary>
        /// Enemy shots, filled by addBoom and checked against myBody.
        /// </summary>
        internal Dictionary<string, bullet> emFire;
        /// <summary>
        /// Shots from every player, checked against enemies.
        /// </summary>
        internal Dictionary<string, bullet> spFire;
        /// <summary>
        /// Enemies, including the boss, by server id.
        /// </summary>
        internal Dictionary<string, bullet> ems;
        /// <summary>
        /// Awards by id. They are dropped only on delWar.
        /// </summary>
        internal Dictionary<string, bullet> awards;

        /// <summary>
        /// Shared by all Scene instances. Its ticks drive collisions and move reports, and it is
        /// passed into each sprite and bullet constructor here.
        /// </summary>
        internal static DispatcherTimer Looper;
        }
    }
