using System.IO;
using System.Net;

namespace asunshine_vs2008
{
    /// <summary>
    /// 读取服务器返回的大端序（big-endian）二进制数据，流不够长时抛出 EndOfStreamException
    /// </summary>
    class BinaryReaderBigEndian : BinaryReader
    {
        public BinaryReaderBigEndian(Stream stream) : base(stream) { }

        public override int ReadInt32()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt32());
        }

        public override double ReadDouble()
        {
            // Swap the 8 bytes as an Int64, then reinterpret the bits; swapping the converted
            // double would corrupt it.
            return System.BitConverter.Int64BitsToDouble(IPAddress.NetworkToHostOrder(base.ReadInt64()));
        }
    }
}
