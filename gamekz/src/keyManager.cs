using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using dataCon;

namespace gamekz
{
    /// <summary>
    /// Polls KeyHandler on every timer tick and raises keyEvent twice per tick: once for movement
    /// (W, A, S, D) and once for fire (J, K, L).
    /// </summary>
    public class keyManager
    {
        private KeyHandler kh = new KeyHandler();
        /// <summary>
        /// 按键代理
        /// </summary>
        /// <param name="state"></param>
        public delegate void keyDelegate(keyStateEnum state);

        private keyDelegate keyDogs;

        /// <summary>
        /// 用于注册按键事件的event
        /// </summary>
        public event keyDelegate keyEvent
        {
            add { this.keyDogs += value; }
            remove { this.keyDogs -= value; }
        }
        /// <summary>
        /// 用于驱动按键检测的计时器
        /// </summary>
        internal DispatcherTimer Heart
        {
            // Each assignment adds another Tick subscription, so assigning two timers polls the
            // keys on both.
            set
            {
                value.Tick += new EventHandler(keyLoop_Tick);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="target"></param>
        public keyManager(UserControl target)
        {
            kh.Attach(target);
        }

        /// <summary>
        /// keyloop的tick方法，每次检测当前按键并调用事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void keyLoop_Tick(object sender, EventArgs e)
        {

            // The movement group raises exactly one state every tick, and stop when no movement
            // key is down.
            if (kh.IsKeyPressed(Key.W) || kh.IsKeyPressed(Key.S) || kh.IsKeyPressed(Key.D) || kh.IsKeyPressed(Key.A))
            {
                // Diagonals are tested first, and A beats D. For example, A+W+D gives leftUp, A+D
                // gives left, and W+S with no A or D gives down.
                if (kh.IsKeyPressed(Key.A) & kh.IsKeyPressed(Key.W))
                {
                    doKeys(keyStateEnum.leftUp);
                }
                else if (kh.IsKeyPressed(Key.A) & kh.IsKeyPressed(Key.S))
                {
                    doKeys(keyStateEnum.leftDown);
                }
                else if (kh.IsKeyPressed(Key.D) & kh.IsKeyPressed(Key.W))
                {
                    doKeys(keyStateEnum.rightUp);
                }
                else if (kh.IsKeyPressed(Key.D) & kh.IsKeyPressed(Key.S))
                {
                    doKeys(keyStateEnum.rightDown);
                }
                else if (kh.IsKeyPressed(Key.A))
                {
                    doKeys(keyStateEnum.left);
                }
                else if (kh.IsKeyPressed(Key.D))
                {
                    doKeys(keyStateEnum.right);
                }
                else if (kh.IsKeyPressed(Key.S))
                {
                    doKeys(keyStateEnum.down);
                }
                else if (kh.IsKeyPressed(Key.W))
                {
                    doKeys(keyStateEnum.up);
                }
            }
            else
            {
                doKeys(keyStateEnum.stop);
            }
            // The fire group also raises one state every tick, and fireBoomStop when idle. When several
            // keys are held, J wins over K, and K wins over L.
            if (kh.IsKeyPressed(Key.J) || kh.IsKeyPressed(Key.K) || kh.IsKeyPressed(Key.L))
            {
                if (kh.IsKeyPressed(Key.J))
                {
                    doKeys(keyStateEnum.fire);
                }
                else if (kh.IsKeyPressed(Key.K))
                {
                    doKeys(keyStateEnum.boom);
                }
                else if (kh.IsKeyPressed(Key.L))
                {
                    doKeys(keyStateEnum.tab);
                }
            }
            else
            {
                doKeys(keyStateEnum.fireBoomStop);
            }
        }
        /// <summary>
        /// The last state seen per group starts at the idle values stop and fireBoomStop, so the idle state
        /// counts as a repeat until a key is pressed.
        /// </summary>
        internal keyStateEnum keyG1 = keyStateEnum.stop;
        internal keyStateEnum keyG2 = keyStateEnum.fireBoomStop;
        internal void setG1(keyStateEnum key)
        {
            keyG1 = key;
        }
        internal void setG2(keyStateEnum key)
        {
            keyG2 = key;
        }
        internal bool isKeyRepeat1(keyStateEnum key)
        {
            if (keyG1 == key)
            {
                return true;
            }
            return false;
        }
        internal bool isKeyRepeat2(keyStateEnum key)
        {
            if (keyG2 == key)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// keyDogs stays null until a handler is added to keyEvent, so one must be registered
        /// before the timer ticks.
        /// </summary>
        private void doKeys(keyStateEnum state)
        {
            this.keyDogs(state);
        }
    }
}
