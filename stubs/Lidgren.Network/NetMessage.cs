// Stand-in for Lidgren.Network (not served by any package registry here): the message part.
// A message is a plain byte buffer, written and read in order; LengthBits and Position count bits.
using System;
using System.Collections.Generic;
using System.Text;

namespace Lidgren.Network
{
    public enum NetDeliveryMethod
    {
        Unreliable,
        ReliableUnordered
    }

    public class NetException : Exception
    {
        public NetException(string message) : base(message) {}
    }

    public class NetOutgoingMessage
    {
        internal readonly List<byte> m_Data = new List<byte>();

        public long LengthBits { get { return m_Data.Count * 8L; } }

        public void Write(byte source) { m_Data.Add(source); }
        /// <summary>
        /// A bool takes a whole byte here and every value is byte-aligned, whereas Lidgren packs a
        /// bool into a single bit.
        /// </summary>
        public void Write(bool source) { m_Data.Add(source ? (byte)1 : (byte)0); }
        public void Write(int source) { m_Data.AddRange(BitConverter.GetBytes(source)); }
        public void Write(float source) { m_Data.AddRange(BitConverter.GetBytes(source)); }

        /// <summary>
        /// The length prefix is a fixed four-byte int, whereas Lidgren writes the byte count as a
        /// variable-length 7-bit integer.
        /// </summary>
        public void Write(string source)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(source ?? "");
            Write(bytes.Length);
            m_Data.AddRange(bytes);
        }

        public void Write(byte[] source, int offsetInBytes, int numberOfBytes)
        {
            for (int i = 0; i < numberOfBytes; i++)
                m_Data.Add(source[offsetInBytes + i]);
        }

        public byte[] ToArray() { return m_Data.ToArray(); }
    }

    public class NetIncomingMessage
    {
        readonly byte[] m_Data;
        int m_Read;

        public NetIncomingMessage(byte[] data) { m_Data = data; }

        public NetIncomingMessageType MessageType { get; internal set; }
        public NetConnection SenderConnection { get; internal set; }

        public long LengthBits { get { return m_Data.Length * 8L; } }
        public long Position { get { return m_Read * 8L; } }

        byte[] Take(int count)
        {
            if (count < 0 || m_Read + count > m_Data.Length)
                throw new NetException("Reading " + count + " bytes past the end of the message");
            byte[] result = new byte[count];
            Array.Copy(m_Data, m_Read, result, 0, count);
            m_Read += count;
            return result;
        }

        public byte ReadByte() { return Take(1)[0]; }
        public bool ReadBoolean() { return Take(1)[0] != 0; }
        public int ReadInt32() { return BitConverter.ToInt32(Take(4), 0); }
        public float ReadFloat() { return BitConverter.ToSingle(Take(4), 0); }
        public byte[] ReadBytes(int numberOfBytes) { return Take(numberOfBytes); }
        public string ReadString() { return Encoding.UTF8.GetString(Take(ReadInt32())); }
    }
}
