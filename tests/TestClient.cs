/*
 * Test helper that connects to a local server over TCP, sends length-prefixed frames and collects
 * incoming ones on a background thread. Receive splits the byte stream into frames and queues
 * them. Next takes frames from that queue by their leading opcode and parks the others in unread
 * for later calls. Join uses Next to read the addSelf reply after login, and Fields turns a
 * missing frame or field into a failed assertion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using dataCon;
using DYCom_Net4;
using Xunit;

namespace DYComServerTests
{
    /// <summary>
    /// A player on the wire: sends frames to the server on 4510 and keeps every frame it receives.
    /// </summary>
    public class TestClient : IDisposable
    {
        readonly TcpClient tcp = new TcpClient();
        readonly NetworkStream stream;
        readonly BlockingCollection<byte[]> arrived = new BlockingCollection<byte[]>();
        /// <summary>
        /// Touched only by Next on the caller's thread, while arrived is filled by the receive
        /// thread.
        /// </summary>
        readonly List<byte[]> unread = new List<byte[]>();
        public string Id;
        public int Slot, Map;

        public TestClient()
        {
            tcp.Connect("127.0.0.1", 4510);
            stream = tcp.GetStream();
            // Started after stream is assigned because Receive reads from it; the background flag
            // keeps it from holding the test process open.
            new Thread(Receive) { IsBackground = true }.Start();
        }

        /// <summary>Connects and logs in; reads its addSelf.</summary>
        public static TestClient Join()
        {
            TestClient c = new TestClient();
            c.Send(op.login);
            DYReader r = c.Next(op.addSelf);
            int skin;
            // Fields are read in order id, skin (discarded), slot, map; a timeout in Next also
            // lands here as null.
            if (r == null || !r.ReadString(out c.Id, Encoding.UTF8) || !r.ReadInt32(out skin) || !r.ReadInt32(out c.Slot) || !r.ReadInt32(out c.Map))
            {
                throw new InvalidOperationException("no addSelf");
            }
            return c;
        }

        public bool Closed { get; private set; }

        void Receive()
        {
            byte[] head = new byte[4];
            int length;
            // Each frame is a 4-byte length followed by that many bytes; the loop ends on end of
            // stream, a read error or an unreadable length.
            while (ReadFull(head) && new DYReader(head).ReadInt32(out length))
            {
                byte[] data = new byte[length];
                if (!ReadFull(data)) break;
                arrived.Add(data);
            }
            Closed = true;
        }

        bool ReadFull(byte[] buffer)
        {
            try
            {
                // Read may return fewer bytes than asked, so this loops until the buffer is full;
                // a zero read means the peer closed.
                for (int read = 0, n; read < buffer.Length; read += n)
                {
                    if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        public void Send(op code, params byte[][] fields)
        {
            SendPayload(DYWriter.Merge(DYWriter.GetDYBytes((int)code), DYWriter.Merge(fields)));
        }

        public void SendPayload(byte[] payload)
        {
            stream.Write(DYWriter.Merge(DYWriter.GetDYBytes(payload.Length), payload));
        }

        public byte[] IdBytes => DYWriter.GetDYBytes(Id, Encoding.UTF8);

        /// <summary>
        /// The first frame with this opcode, received already or within the time, positioned after
        /// the opcode; null if none came. Frames of other opcodes stay for later calls.
        /// </summary>
        public DYReader Next(op code, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Parked frames are checked first, oldest first, so one skipped by an earlier call
            // returns at once.
            int i = unread.FindIndex(f => Code(f) == (int)code);
            if (i >= 0)
            {
                byte[] found = unread[i];
                unread.RemoveAt(i);
                return Reader(found);
            }
            byte[] f;
            // The wait is recomputed from the deadline: with 3000 ms and an unrelated frame after
            // 1000 ms, the next wait is about 2000 ms.
            while (arrived.TryTake(out f, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (Code(f) == (int)code) return Reader(f);
                unread.Add(f);
            }
            return null;
        }

        static int Code(byte[] frame)
        {
            int code;
            // Gives -1 when the frame is too short to hold an opcode.
            return new DYReader(frame).ReadInt32(out code) ? code : -1;
        }

        static DYReader Reader(byte[] frame)
        {
            DYReader r = new DYReader(frame);
            int code;
            // Skips the opcode so the caller's first read is the first field.
            r.ReadInt32(out code);
            return r;
        }

        public void Dispose()
        {
            // Closing ends the receive loop through a zero read or ReadFull's catch.
            tcp.Close();
        }
    }

    /// <summary>Reads a received frame's next field; a missing frame or field fails the test.</summary>
    public static class Fields
    {
        public static int Int(this DYReader r)
        {
            int v = 0;
            // A null reader from a timed-out Next fails the assertion instead of throwing.
            Assert.True(r != null && r.ReadInt32(out v));
            return v;
        }

        public static bool Bool(this DYReader r)
        {
            bool v = false;
            Assert.True(r != null && r.ReadBool(out v));
            return v;
        }

        public static string Str(this DYReader r)
        {
            string v = null;
            Assert.True(r != null && r.ReadString(out v, Encoding.UTF8));
            return v;
        }
    }
}
