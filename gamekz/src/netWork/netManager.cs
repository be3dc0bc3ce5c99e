using System.Windows;
using DYComSLClient;

namespace gamekz.netWork
{
    /// <summary>
    /// 客户端网络: connects to the game server on port 4510 of the host that served the page, logs in
    /// once connected and hands each message to onNetData on the UI thread.
    /// </summary>
    public class netManager
    {
        public delegate void netDataDelegate(byte[] data);
        internal netDataDelegate onNetData;

        DYClient client = new DYClient();

        public netManager()
        {
            client.onConnet = () => sendToServer(DYWriter.GetDYBytes((int)dataCon.op.login));
            client.onData = (data) => Deployment.Current.Dispatcher.BeginInvoke(() => onNetData(data));
            client.Connect(Application.Current.Host.Source.Host, 4510);
        }

        internal void sendToServer(byte[] data)
        {
            client.Send(data);
        }

        internal void disConnet()
        {
            client.Close();
        }
    }
}
