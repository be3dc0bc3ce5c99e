// Stand-in for DYCom's DYWriter (the real library can't be had here). The very same file is
// compiled into the server stand-in (DYCom_Net4) and the Silverlight client's (DYComSLClient).
using System.Text;

#if SILVERLIGHT
namespace DYComSLClient
#else
namespace DYCom_Net4
#endif
{
    /// <summary>
    /// Writes the fields of a frame: Int32 little-endian, bool as one byte, string as its Int32 byte count then its bytes.
    /// </summary>
    public static class DYWriter
    {
        public static byte[] GetDYBytes(int value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        public static byte[] GetDYBytes(bool value)
        {
            return new byte[] { (byte)(value ? 1 : 0) };
        }

        public static byte[] GetDYBytes(string value, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(value);
            return Merge(GetDYBytes(bytes.Length), bytes);
        }

        public static byte[] Merge(params byte[][] parts)
        {
            int length = 0;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }
            byte[] all = new byte[length];
            int at = 0;
            foreach (byte[] part in parts)
            {
                part.CopyTo(all, at);
                at += part.Length;
            }
            return all;
        }
    }
}
