using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using dataCon;

namespace gamekz
{
    public class EmFireCreater
    {
        /// <summary>
        /// 敌人的一轮火力: three shots leave the enemy where it is now and fly to the left edge of the
        /// screen, one straight, one up and one down. Scene adds them, and AddEmFire starts them.
        /// </summary>
        public static List<bullet> EmBoomSkin(bullet em, int speed, DispatcherTimer heart)
        {
            List<bullet> fires = new List<bullet>();
            Point p = em.GetPosition();
            for (int i = -1; i <= 1; i++)
            {
                bullet b = new bullet(EmDisplay.getEmFirePath(em.emskin), new Point(-120, p.Y + i * 150), heart, presonSkin.EmFire, 10, speed);
                b.Id = Guid.NewGuid().ToString().Substring(0, 6);
                b.X = p.X;
                b.Y = p.Y;
                fires.Add(b);
            }
            return fires;
        }
    }
}
