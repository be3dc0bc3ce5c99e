using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Resources;
using DYComSLClient;

namespace gamekz
{
    /// <summary>
    /// 游戏区域: the scrolling map (mapContainer) behind, the Scene in front.
    /// </summary>
    public class gameWin : Canvas
    {
        internal Canvas mapContainer = new Canvas();
        internal Scene gameScene;

        public gameWin(double width, double height)
        {
            this.Width = width;
            this.Height = height;
            gameScene = new Scene(width, height);
            this.Children.Add(mapContainer);
            this.Children.Add(gameScene);
        }

        List<StreamResourceInfo> maps, ems;

        /// <summary>
        /// 下载地图和敌人: res/map/{mapId}.zip holds the map's pictures 1.png, 2.png, …, res/em/{emId}.zip one
        /// picture per emSkin value. Once both are in, the map is laid out and the server is told
        /// that this player can begin.
        /// </summary>
        internal void loadMap(int mapId, int emId)
        {
            maps = ems = null;
            Loader mapLoader = new Loader();
            mapLoader.loadComplate += (res) =>
            {
                this.Dispatcher.BeginInvoke(() => { maps = res; loaded(); });
            };
            mapLoader.loadPng("res/map/" + mapId + ".zip");
            Loader emLoader = new Loader();
            emLoader.loadComplate += (res) =>
            {
                this.Dispatcher.BeginInvoke(() => { ems = res; loaded(); });
            };
            emLoader.loadPng("res/em/" + emId + ".zip");
        }

        private void loaded()
        {
            if (maps != null && ems != null)
            {
                cacheRes.ems = ems;
                // 3 pictures of 800 at speed 40 scroll for about 96 s, the length of the enemy waves.
                mapContainer.Children.Add(new mapUI(maps, 40, (int)this.Width));
                gameScene.nmg.sendToServer(DYWriter.Merge(DYWriter.GetDYBytes((int)dataCon.op.canBegin),
                    DYWriter.GetDYBytes(gameScene.myId, Encoding.UTF8)));
            }
        }
    }
}
