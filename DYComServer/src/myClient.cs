/*
 * Server-side record of one player: the UserInfo connection plus its userId, offer, Skin and ready
 * and canBegin flags.
 */
using DYCom_Net4;

namespace DYComServer游戏服务端
{
    /// <summary>
    /// 服务端记录的一个玩家
    /// </summary>
    public class myClient : UserInfo
    {
        public string userId { get; set; }
        public int offer { get; set; }
        public int Skin { get; set; }
        public bool ready { get; set; }
        public bool canBegin { get; set; }
    }
}
