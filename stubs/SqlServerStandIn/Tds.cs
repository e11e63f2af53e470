// Stand-in for SQL Server (which these machines cannot run): the TDS framing and tokens that
// Microsoft.Data.SqlClient needs, written from the protocol's packet and token layouts.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads and writes TDS messages: an 8-byte header per packet, the last packet marked EOM.
    /// </summary>
    public static class TdsPackets
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const int MaxPacket = 4096;

        public static (byte Type, byte[] Data)? ReadMessage(Stream stream)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            byte type;
            while (true)
            {
                if (!ReadExactly(stream, header))
                {
                    return null;
                }
                type = header[0];
                var length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
                var body = new byte[length - 8];
                if (!ReadExactly(stream, body))
                {
                    return null;
                }
                data.Write(body);
                if ((header[1] & 0x01) != 0)
                {
                    return (type, data.ToArray());
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        public static void WriteMessage(Stream stream, byte type, byte[] data)
        {
            byte packetId = 1;
            var offset = 0;
            do
            {
                var chunk = Math.Min(MaxPacket - 8, data.Length - offset);
                var header = new byte[8];
                header[0] = type;
                header[1] = (byte)(offset + chunk >= data.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(chunk + 8));
                header[6] = packetId++;
                stream.Write(header);
                stream.Write(data, offset, chunk);
                offset += chunk;
            }
            while (offset < data.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// Builds the token stream of a server response.
    /// </summary>
    public class TdsWriter
    {
        private readonly MemoryStream buffer = new();
        private readonly BinaryWriter w;

        public TdsWriter() => w = new BinaryWriter(buffer, Encoding.Unicode);

        public byte[] ToArray() => buffer.ToArray();

        public void Byte(byte value) => w.Write(value);
        public void UShort(ushort value) => w.Write(value);
        public void Int(int value) => w.Write(value);
        public void Long(long value) => w.Write(value);
        public void Bytes(byte[] value) => w.Write(value);

        public void BVarChar(string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            w.Write((ushort)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// A token with a 2-byte length before its body.
        /// </summary>
        public void Token(byte token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            var bytes = inner.ToArray();
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        public void Done(byte token, ushort status, long rowCount)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rowCount);
        }

        /// <summary>
        /// Every error carries the fixed state 1, the server name "SqlServerStandIn" and line
        /// number 1. SQL Server reports its own server name and the actual state and line of the
        /// error.
        /// </summary>
        public void Error(int number, byte severity, string message, string procedure)
        {
            Token(0xAA, t =>
            {
                t.Int(number);
                t.Byte(1);
                t.Byte(severity);
                t.UsVarChar(message);
                t.BVarChar("SqlServerStandIn");
                t.BVarChar(procedure ?? "");
                t.Int(1);
            });
        }
    }

    /// <summary>
    /// Reads the parts of client messages.
    /// </summary>
    public class TdsReader
    {
        private readonly byte[] data;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public int Position { get; set; }
        public bool End => Position >= data.Length;

        public byte Byte() => data[Position++];

        public ushort UShort()
        {
            var value = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position));
            Position += 2;
            return value;
        }

        public int Int()
        {
            var value = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
            Position += 4;
            return value;
        }

        public long Long()
        {
            var value = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Position));
            Position += 8;
            return value;
        }

        public byte[] Bytes(int count)
        {
            var value = data.AsSpan(Position, count).ToArray();
            Position += count;
            return value;
        }

        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        public void SkipAllHeaders() => Position += BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));

        /// <summary>
        /// A parameter value after its TYPE_INFO, as a .NET value (null for NULL).
        /// </summary>
        public object Value()
        {
            var type = Byte();
            switch (type)
            {
                case 0x26: // INTN (int parameters)
                {
                    Byte();
                    // Four bytes are read whenever the length byte is not zero, whatever that
                    // length is. SQL Server reads as many bytes as the length gives (1, 2, 4 or
                    // 8).
                    return Byte() == 0 ? null : (long)Int();
                }
                case 0xE7: // NVARCHAR
                {
                    var maxLength = UShort();
                    Bytes(5);
                    byte[] bytes;
                    if (maxLength == 0xFFFF)
                    {
                        bytes = Plp();
                    }
                    else
                    {
                        var length = UShort();
                        bytes = length == 0xFFFF ? null : Bytes(length);
                    }
                    return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                }
                // A parameter of any type other than INTN or NVARCHAR throws NotSupportedException
                // here, while SQL Server accepts the other parameter types as well.
                default:
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
            }
        }

        private byte[] Plp()
        {
            var total = (ulong)Long();
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var result = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
            {
                result.Write(Bytes(chunk));
            }
            return result.ToArray();
        }
    }
}
