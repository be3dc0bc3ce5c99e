// Stand-in for the DYCom socket library's server half (DYCom_Net4), which can't be had here.
// Only the members DYComServer calls: a TCP listener whose frames are a 4-byte little-endian
// length, then that many payload bytes. Callbacks run one at a time.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace DYCom_Net4
{
    public delegate void OnConnet(DYSocket e, bool IsConneted);
    public delegate void OnData(byte[] data, UserInfo user);
    public delegate void OnDisConnet(DYSocket e);

    /// <summary>
    /// One accepted connection: SocketArgs.AcceptSocket is the socket, SocketArgs.UserToken is the server's.
    /// </summary>
    public class DYSocket
    {
        public SocketAsyncEventArgs SocketArgs { get; } = new SocketAsyncEventArgs();
    }

    public class UserInfo
    {
        public DYSocket Sock { get; set; }

        public void SocketClose()
        {
            Sock.SocketArgs.AcceptSocket.Close();
        }
    }

    public class DYComer
    {
        public OnConnet onConnet;
        public OnData onData;
        public OnDisConnet onDisconnet;

        Socket listener;
        int maxConnections, bufferSize, connections;
        string key;
        readonly object callbacks = new object();

        public void Start(int port, int maxConnections, int bufferSize, string key)
        {
            this.maxConnections = maxConnections;
            this.bufferSize = bufferSize;
            this.key = key;
            listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) { DualMode = true };
            listener.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
            listener.Listen(maxConnections);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string TargetFramework()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        public string Version()
        {
            return typeof(DYComer).Assembly.GetName().Version + " (stand-in)";
        }

        void Accept()
        {
            while (true)
            {
                Socket s = listener.Accept();
                if (Interlocked.Increment(ref connections) > maxConnections)
                {
                    Interlocked.Decrement(ref connections);
                    s.Close();
                    continue;
                }
                s.ReceiveBufferSize = bufferSize;
                DYSocket e = new DYSocket();
                e.SocketArgs.AcceptSocket = s;
                lock (callbacks) onConnet(e, true);
                new Thread(() => Receive(e)) { IsBackground = true }.Start();
            }
        }

        void Receive(DYSocket e)
        {
            Socket s = e.SocketArgs.AcceptSocket;
            byte[] head = new byte[4];
            try
            {
                int length;
                while (ReadFull(s, head) && new DYReader(head).ReadInt32(out length) && length >= 0)
                {
                    byte[] data = new byte[length];
                    if (!ReadFull(s, data))
                    {
                        break;
                    }
                    lock (callbacks) onData(data, e.SocketArgs.UserToken as UserInfo);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
            s.Close();
            Interlocked.Decrement(ref connections);
            lock (callbacks) onDisconnet(e);
        }

        static bool ReadFull(Socket s, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = s.Receive(buffer, read, buffer.Length - read, SocketFlags.None)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void SendToAll<T>(List<T> clients, byte[] data) where T : UserInfo
        {
            SendWithOut(clients, null, data);
        }

        public void SendWithOut<T>(List<T> clients, UserInfo without, byte[] data) where T : UserInfo
        {
            foreach (T c in clients.ToArray())
            {
                if (c != null && c != without)
                {
                    SendToSingle(c, data);
                }
            }
        }

        public void SendToSingle<T>(T user, byte[] data) where T : UserInfo
        {
            Socket s = user.Sock.SocketArgs.AcceptSocket;
            try
            {
                lock (s) s.Send(DYWriter.Merge(DYWriter.GetDYBytes(data.Length), data));
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        public void DisConnet(DYSocket e)
        {
            try
            {
                e.SocketArgs.AcceptSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
            e.SocketArgs.AcceptSocket.Close();
        }
    }
}
