/*
 * A moving sprite whose constructors set it up as a shot, an enemy, the boss or a frame-animated
 * award. Each instance adds its own handler to a shared DispatcherTimer. On every tick it matches
 * its size to its image; unless it was built with a target point, it also updates its position,
 * runs the boss and walk animations, steps the award frames and checks whether it has left the
 * scene. Target-point instances instead move in a straight line through the storyboard from doAni.
 * A spFire, EmFire or Em object that leaves the scene or finishes its storyboard is handed back to
 * its parent Scene for disposal.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace gamekz
{
    public class bullet : bulletBase, IDisposable
    {
        //标志 - 子弹是否发射
        internal bool IsCurrentFire = false;
        /// <summary>
        /// True only for the two target-point constructors. It makes heart_Tick skip all per-tick
        /// movement and edge checks, because the storyboard moves the object instead.
        /// </summary>
        bool isAnimation=false;
        internal dataCon.presonSkin preson;//谁发的子弹
        internal dataCon.awardSkin award;//奖品类型
        //变量 - 子弹累加器
        private int fireConter;
        /// <summary>
        /// Each read returns the current count and then increments it, so after a constructor sets
        /// 0 the first read gives 0, the next gives 1, and so on.
        /// </summary>
        internal int FireConter { get { fireConter++; return fireConter - 1; } set { fireConter = value; } }
        internal dataCon.emSkin emskin { get; set; }
        //子弹动画终点
        private Point targetPoint;
        //军人子弹构造函数
        public bullet(string BodyImage, int Speed, DispatcherTimer Heart,  dataCon.presonSkin Preson, int Power)
        {
            CacheMode = new BitmapCache { RenderAtScale = 1 };
            FireConter = 0;
            power = Power;
            preson = Preson;//谁的子弹？
            ani = dataCon.aniSkin.stop;//子弹状态 - 飞
            heart = Heart;//时间控件
            // Every instance subscribes to the shared timer, so Dispose has to run to stop ticks
            // from reaching this object.
            heart.Tick += new EventHandler(heart_Tick);//时间控件事件
            speed = Speed;//速度
            keyState = dataCon.keyStateEnum.stop;
            body.Stretch = System.Windows.Media.Stretch.None;
            Children.Add(body);
            body.Source = GetImage(BodyImage);//子弹图像
           
            this.Children.Add(sound);//声音
        }
        //敌人子弹构造函数
        public bullet(dataCon.emSkin es, int Speed, DispatcherTimer Heart,  dataCon.presonSkin Preson, int Power)
        {
            CacheMode = new BitmapCache { RenderAtScale = 1 };
            FireConter = 0;
            power = Power;
            preson = Preson;
            ani = dataCon.aniSkin.stop;
            heart = Heart;
            heart.Tick += new EventHandler(heart_Tick);
            speed = Speed;
            keyState = dataCon.keyStateEnum.stop;
            body.Stretch = System.Windows.Media.Stretch.None;
            this.Children.Add(body);
            // The image is decoded from the cached stream indexed by the skin's integer value;
            // because GetImageFromStream rewinds the stream, many bullets can share one cache
            // entry.
            body.Source = GetImageFromStream(gamekz.cacheRes.ems[(int)es]);

            this.Children.Add(sound);//声音
        }

        ///*********************************动画
        List<string> frames = new List<string>();
        int currentFrame = 0;
        int frameCount = 0;
        //奖品构造函数
        public bullet(List<string> fms, DispatcherTimer Heart)
        {
            CacheMode = new BitmapCache { RenderAtScale = 1 };
            // No image is set here, so the body stays empty until frameAni shows the first frame;
            // preson, power and speed keep their defaults.
            frames = fms;
            ani = dataCon.aniSkin.stop;
            keyState = dataCon.keyStateEnum.stop;
            heart = Heart;
            heart.Tick += new EventHandler(heart_Tick);
            body.Stretch = System.Windows.Media.Stretch.None;
            this.Children.Add(body);//子弹图像
            this.Children.Add(sound);//声音
            
        }

        //女人子弹构造函数
        public bullet(string BodyImage, Point TargetPoint, DispatcherTimer Heart, dataCon.presonSkin Preson, int Power, int Speed)
        {
            CacheMode = new BitmapCache { RenderAtScale = 1 };
            // Setting isAnimation here means doAni must be called to move this object, since ticks
            // only resize it.
            isAnimation = true;
            FireConter = 0;
            power = Power;
            preson = Preson;
            speed = Speed;
            targetPoint = TargetPoint;
            heart = Heart;
            heart.Tick += new EventHandler(heart_Tick);
            body.Stretch = System.Windows.Media.Stretch.None;
            Children.Add(body);
            body.Source = GetImage(BodyImage);//子弹图像
            
            this.Children.Add(sound);//声音
            
            
        }
        //boss子弹构造函数
        public bullet(dataCon.emSkin es, Point TargetPoint, DispatcherTimer Heart, dataCon.presonSkin Preson, int Power, int Speed)
        {
            CacheMode = new BitmapCache { RenderAtScale = 1 };
            isAnimation = true;
            FireConter = 0;
            power = Power;
            preson = Preson;
            speed = Speed;
            targetPoint = TargetPoint;
            heart = Heart;
            heart.Tick += new EventHandler(heart_Tick);
            body.Stretch = System.Windows.Media.Stretch.None;
            Children.Add(body);
            body.Source = GetImageFromStream(gamekz.cacheRes.ems[(int)es]);
            
            this.Children.Add(sound);//声音
            
        }
        #region //第一种 直线运动
        internal void doAni()
        {
            // Duration is the X distance to the target times speed ms (speed is ms per pixel),
            // e.g. X 200 to -120 at speed 5 gives 1600 ms.
            double len = Math.Abs(targetPoint.X - this.X);
            //先移动X   匀速时间= 路程/速度 = linetime
            len *= speed; //最终动画时间
            Storyboard st = new Storyboard();
            // Both axis animations sit in one storyboard, so this handler runs once, when the
            // target point is reached.
            st.Completed += new EventHandler(storyboard_Completed);

            DoubleAnimation DA = new DoubleAnimation();
            DA.From = Canvas.GetLeft(this);
            DA.To = targetPoint.X;//倍速时长
            DA.Duration = new Duration(TimeSpan.FromMilliseconds(len));
            Storyboard.SetTarget(DA, this);
            Storyboard.SetTargetProperty(DA, new PropertyPath(XProperty));

            st.Children.Add(DA);

            //接着找到Y方向最终速度一样
            DA = new DoubleAnimation();
            DA.From = Canvas.GetTop(this);
            DA.To = targetPoint.Y;//倍速时长
            DA.Duration = new Duration(TimeSpan.FromMilliseconds(len));
            Storyboard.SetTarget(DA, this);
            Storyboard.SetTargetProperty(DA, new PropertyPath(YProperty));

            st.Children.Add(DA);
            st.Begin();
        }
        //移动结束 释放对象
        void storyboard_Completed(object sender, EventArgs e)
        {
            Storyboard st = (Storyboard)sender;
            // Detaching the handler stops the finished storyboard from calling back into this
            // bullet.
            st.Completed -= new EventHandler(storyboard_Completed);

            // The explicit cast throws if the parent is anything other than a Scene. A null parent
            // skips disposal, and only spFire, EmFire and Em objects are handed back.
            Scene scene = (Scene)this.Parent;
            if (scene != null)
            {
                if (preson == dataCon.presonSkin.spFire)
                {
                    scene.DisposeSpFire(this);
                }
                else if(preson == dataCon.presonSkin.EmFire)
                {
                    scene.DisposeEmFire(this);
                }
                else if (preson == dataCon.presonSkin.Em)
                {
                    scene.DisposeEnemy(this);
                }
            }
        }
        #endregion
        void heart_Tick(object sender, EventArgs e)
        {
            // Keeping Width and Height equal to the image's rendered size gives checkEnd and
            // bossAni correct bounds even after the image changes.
            if (Height != body.ActualHeight || Width != body.ActualWidth)
            {
                Height = body.ActualHeight;
                Width = body.ActualWidth;
            }
            if (!isAnimation)
            {
                update();//对象更新位置
                if (preson == dataCon.presonSkin.Boss)
                {
                    // bossAni sets keyState to down at the scene's top edge and to up at its
                    // bottom edge, so the boss moves back and forth vertically.
                    bossAni();
                }

                if (ani != dataCon.aniSkin.stop)
                {
                    playAni();
                }
                // Only award objects have frames, so other kinds skip frame stepping.
                if (frames.Count > 0)
                {
                    frameAni();
                }
                checkEnd();//检查是否超出场景
            }
        }
        internal void frameAni()
        {
            if (frames.Count > 0)
            {
                // frameCount rises by 20 and resets at 60, so a new frame is shown every third
                // tick. With 4 frames the last one appears on tick 12; currentFrame then equals
                // the count, and the object disposes itself.
                frameCount += 20;
                if (frameCount == 60)
                {
                    frameCount = 0;
                    //触发切换动作
                    body.Source = GetImage(frames[currentFrame]);
                    currentFrame++;
                    if (currentFrame == frames.Count)
                    {
                        this.Dispose();
                    }
                }
            }
        }

        //检查结束
        private void checkEnd()
        {
            Scene scene = (Scene)Parent;
            if (scene != null)
            {
                // An object counts as gone only once it is fully past an edge. For a scene 800
                // wide and a bullet 20 wide, it is removed when X ≤ -20 or X ≥ 820.
                if (X <= -ActualWidth || X >= ActualWidth + scene.ActualWidth || Y <= -ActualHeight || Y >= ActualHeight + scene.ActualHeight)
                {
                    if (preson == dataCon.presonSkin.spFire)
                    {
                        scene.DisposeSpFire(this);
                    }
                    else if (preson == dataCon.presonSkin.EmFire)
                    {
                        scene.DisposeEmFire(this);
                    }
                    else if (preson == dataCon.presonSkin.Em)
                    {
                        scene.DisposeEnemy(this);
                    }
                }
            }
        }
        //destory
        public void Dispose()
        {
            // A new delegate for the same method and target compares equal to the subscribed one,
            // so this removes the handler; the object itself stays in its parent.
            heart.Tick -= new EventHandler(heart_Tick);
            body.Source = null;
            GC.SuppressFinalize(this);
        }
        
    }
}
