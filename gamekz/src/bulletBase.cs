using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace gamekz
{
    /// <summary>
    /// 动态 显示对象  人， 飞机， 子弹
    /// </summary>
    public class bulletBase:DynamicObject
    {
        //*************火力点
        internal int power;//火力点
        //*************对象外观
        internal dataCon.aniSkin ani;
        //便于状态控制
        private int stepCount=0;//便于几次循环触发动作
        //播放动作
        internal void playAni()
        {
            // stepCount rises by 10 per call and resets at 150, so the walk frame flips between down
            // and up every 15th call; other key states are left alone.
            stepCount += 10;
            if (stepCount == 150)
            {
                stepCount = 0;
                //触发切换动作
                //动作切换
                if (ani == dataCon.aniSkin.donwUp)
                {
                    if (this.keyState == dataCon.keyStateEnum.down)
                    {
                        this.keyState = dataCon.keyStateEnum.up;
                    }
                    else if (this.keyState == dataCon.keyStateEnum.up)
                    {
                        this.keyState = dataCon.keyStateEnum.down;
                    }
                }
            }
        }
        /// <summary>
        /// Bounces vertically: turns down at the top (Y &lt;= 0) and up once Y reaches scene height
        /// minus own height. Parent is cast to Scene.
        /// </summary>
        internal void bossAni()
        {
            Scene sc = (Scene)Parent;
            if (Y <= 0)
            {
                keyState = dataCon.keyStateEnum.down;
            }
            else if (Y >= sc.Height - Height)
            {
                keyState = dataCon.keyStateEnum.up;
            }
        }
        internal bool active = true;

    }
}
