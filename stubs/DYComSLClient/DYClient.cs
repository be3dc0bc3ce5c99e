// Stand-in for the DYCom socket library's Silverlight client half (DYComSLClient), which can't be had
// here: a socket client whose frames are a 4-byte little-endian length, then that many payload bytes.
// DYWriter and DYReader come from the very same files as the server stand-in (stubs/DYCom_Net4).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace DYComSLClient
{
    public class DYClient
    {
        /// <summary>Called once the connection stands.</summary>
        public Action onConnet;
        /// <summary>Called with each whole frame's payload, on a socket thread.</summary>
        public Action<byte[]> onData;

        Socket socket;
        readonly List<byte> received = new List<byte>();

        /// <summary>Connects asking the host's HTTP socket policy (clientaccesspolicy.xml on port 80) first.</summary>
        public void Connect(string host, int port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = new DnsEndPoint(host, port);
            e.SocketClientAccessPolicyProtocol = SocketClientAccessPolicyProtocol.Http;
            e.Completed += connected;
            if (!socket.ConnectAsync(e))
            {
                connected(socket, e);
            }
        }

        void connected(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                return;
            }
            if (onConnet != null)
            {
                onConnet();
            }
            SocketAsyncEventArgs r = new SocketAsyncEventArgs();
            r.SetBuffer(new byte[4096], 0, 4096);
            r.Completed += receive;
            if (!socket.ReceiveAsync(r))
            {
                receive(socket, r);
            }
        }

        void receive(object sender, SocketAsyncEventArgs e)
        {
            do
            {
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0 || !socket.Connected)
                {
                    Close();
                    return;
                }
                for (int i = 0; i < e.BytesTransferred; i++)
                {
                    received.Add(e.Buffer[i]);
                }
                int length;
                while (received.Count >= 4 && new DYReader(received.GetRange(0, 4).ToArray()).ReadInt32(out length) && received.Count - 4 >= length)
                {
                    byte[] data = received.GetRange(4, length).ToArray();
                    received.RemoveRange(0, 4 + length);
                    onData(data);
                }
            }
            while (!socket.ReceiveAsync(e));
        }

        public void Send(byte[] data)
        {
            if (socket == null || !socket.Connected)
            {
                return;
            }
            byte[] frame = DYWriter.Merge(DYWriter.GetDYBytes(data.Length), data);
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.SetBuffer(frame, 0, frame.Length);
            socket.SendAsync(e);
        }

        public void Close()
        {
            if (socket != null)
            {
                socket.Close();
            }
        }
    }
}
