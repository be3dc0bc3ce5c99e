using System.Windows;
using System.Windows.Controls;

namespace gamekz
{
    /// <summary>
    /// 碰撞检测: whether two bodies' boxes, at their objects' positions on the scene, overlap.
    /// </summary>
    public class collistioner
    {
        public bool CheckCollision(GameBase a, Image aBody, GameBase b, Image bBody)
        {
            // GetPosition reads Canvas.Left/Top, which follow X/Y, also while doAni animates them.
            Point pa = a.GetPosition();
            Point pb = b.GetPosition();
            return pa.X < pb.X + bBody.ActualWidth && pb.X < pa.X + aBody.ActualWidth
                && pa.Y < pb.Y + bBody.ActualHeight && pb.Y < pa.Y + aBody.ActualHeight;
        }
    }
}
