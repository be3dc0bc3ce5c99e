/*
 * Builds a horizontal strip of background images from cached resource streams and scrolls the
 * whole canvas left with a single storyboard. The constructor lays the images out, and doAni
 * starts the scroll, which needs the fields the constructor set.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using gamekz;

namespace gamekz
{
    public class mapUI : Canvas
    {
        private List<StreamResourceInfo> mapImgs;//地图的集合
        private int singleMapWidth;//一张地图的长度
        private int speed;//速度
        //构造函数
        public mapUI(List<StreamResourceInfo> maps, int Speed, int mapWidth)
        {
            // At least three images are needed; otherwise only a message box appears and no field
            // or image is set.
            if (maps.Count > 2)
            {
                speed = Speed;
                singleMapWidth = mapWidth;
                mapImgs = maps;

                for (int i = 0; i < maps.Count; i++)
                {
                    addMap(i);
                }
            }
            else
            {
                MessageBox.Show("地图少于3");
            }
        }
        //添加地图
        private void addMap(int mapid)
        {
            Image im = new Image { CacheMode = new BitmapCache { RenderAtScale = 1 } };
            im.Source = GameBase.GetImageFromStream(mapImgs[mapid]);
            this.Children.Add(im);
            //根据图片大小偏移
            if (mapid == 0)
            {
                Canvas.SetLeft(im, mapid * singleMapWidth);
            }
            else
            {
                // Each image after the first moves 4 px further left, so neighbours overlap. With
                // a width of 1000, image 2 sits at 2000 - 8 = 1992. Both branches give 0 for the
                // first image.
                Canvas.SetLeft(im, mapid * singleMapWidth-mapid*4);//4 图片偏移量
            }
        }

        //背景飞入动画
        internal void doAni()
        {
            int len = mapImgs.Count * singleMapWidth;
            //先移动X   匀速时间= 路程/速度 = linetime
            len *= speed; //最终动画时间
            Storyboard st = new Storyboard();

            DoubleAnimation DA = new DoubleAnimation();
            DA.From = 0;
            // The scroll ends where the last image's left edge reaches 0; for 3 maps 1000 wide
            // that is -(2000 - 8) = -1992.
            DA.To = -((mapImgs.Count - 1) * singleMapWidth - (mapImgs.Count - 1) * 4);//倍速时长
            DA.Duration = new Duration(TimeSpan.FromMilliseconds(len));
            Storyboard.SetTarget(DA, this);
            // This animates the attached Canvas.Left of the map canvas itself, because mapUI has
            // no X property.
            Storyboard.SetTargetProperty(DA, new PropertyPath("(Canvas.Left)"));

            st.Children.Add(DA);


            st.Begin();
        }
    }
}
