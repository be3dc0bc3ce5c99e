// Stand-in for DYCom's DYReader (the real library can't be had here). The very same file is
// compiled into the server stand-in (DYCom_Net4) and the Silverlight client's (DYComSLClient).
using System.Text;

#if SILVERLIGHT
namespace DYComSLClient
#else
namespace DYCom_Net4
#endif
{
    /// <summary>
    /// Reads a frame's fields in the order DYWriter wrote them. Each Read returns false, and moves
    /// nothing, when too few bytes are left.
    /// </summary>
    public class DYReader
    {
        byte[] data;
        int position;

        public DYReader(byte[] data)
        {
            this.data = data;
        }

        public bool ReadInt32(out int value)
        {
            value = 0;
            if (data.Length - position < 4)
            {
                return false;
            }
            value = data[position] | data[position + 1] << 8 | data[position + 2] << 16 | data[position + 3] << 24;
            position += 4;
            return true;
        }

        public bool ReadBool(out bool value)
        {
            value = false;
            if (data.Length - position < 1)
            {
                return false;
            }
            value = data[position] != 0;
            position += 1;
            return true;
        }

        public bool ReadString(out string value, Encoding encoding)
        {
            value = null;
            int start = position, length;
            if (!ReadInt32(out length))
            {
                return false;
            }
            if (length < 0 || data.Length - position < length)
            {
                position = start;
                return false;
            }
            value = encoding.GetString(data, position, length);
            position += length;
            return true;
        }
    }
}
