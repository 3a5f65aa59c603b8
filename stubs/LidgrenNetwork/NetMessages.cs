// Stand-in for the message types of the Lidgren.Network library, which has no package here.
// Written from the game's calls: a message is a plain byte buffer (bools take a byte, strings are
// UTF-8 with a length prefix), read back in the order it was written.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        ConnectionApproval,
        StatusChanged,
        Data,
    }

    public enum NetConnectionStatus : byte
    {
        Connected,
        Disconnected,
    }

    public enum NetDeliveryMethod : byte
    {
        Unreliable,
        UnreliableSequenced,
        ReliableUnordered,
        ReliableSequenced,
        ReliableOrdered,
    }

    /// <summary>Seconds since this process started; each peer has its own clock.</summary>
    public static class NetTime
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static double Now { get { return clock.Elapsed.TotalSeconds; } }
    }

    public class NetPeerConfiguration
    {
        internal readonly string appIdentifier;
        internal bool approvalEnabled;

        public NetPeerConfiguration(string appIdentifier)
        {
            this.appIdentifier = appIdentifier;
            ResendHandshakeInterval = 3;
        }

        /// <summary>Local UDP port; 0 lets the system choose one.</summary>
        public int Port { get; set; }

        /// <summary>Seconds between connect attempts; after five unanswered attempts the connection fails.</summary>
        public float ResendHandshakeInterval { get; set; }

        /// <summary>A peer answers connect requests only when this is set.</summary>
        public bool AcceptIncomingConnections { get; set; }

        /// <summary>With ConnectionApproval enabled, each incoming connection waits for Approve or Deny.</summary>
        public void EnableMessageType(NetIncomingMessageType type)
        {
            if (type == NetIncomingMessageType.ConnectionApproval)
            {
                approvalEnabled = true;
            }
        }
    }

    public class NetOutgoingMessage
    {
        internal readonly MemoryStream data = new MemoryStream();
        readonly BinaryWriter writer;

        internal NetOutgoingMessage()
        {
            writer = new BinaryWriter(data, Encoding.UTF8);
        }

        public void Write(bool value) { writer.Write(value); }
        public void Write(byte value) { writer.Write(value); }
        public void Write(ushort value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(uint value) { writer.Write(value); }
        public void Write(ulong value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(string value) { writer.Write(value ?? ""); }
        public void Write(byte[] value) { writer.Write(value); }

        /// <summary>Writes this peer's NetTime.Now; the receiver's ReadTime turns it into its own clock.</summary>
        public void WriteTime(bool highPrecision)
        {
            if (highPrecision)
            {
                writer.Write(NetTime.Now);
            }
            else
            {
                writer.Write((float)NetTime.Now);
            }
        }
    }

    public class NetIncomingMessage
    {
        readonly BinaryReader reader;

        internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data)
        {
            MessageType = type;
            SenderConnection = sender;
            reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
        }

        public NetIncomingMessageType MessageType { get; private set; }

        public NetConnection SenderConnection { get; private set; }

        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public byte ReadByte() { return reader.ReadByte(); }
        public ushort ReadUInt16() { return reader.ReadUInt16(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public uint ReadUInt32() { return reader.ReadUInt32(); }
        public ulong ReadUInt64() { return reader.ReadUInt64(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }

        public byte[] ReadBytes(int count)
        {
            byte[] result = reader.ReadBytes(count);
            if (result.Length != count)
            {
                throw new EndOfStreamException("Tried to read past the end of the message");
            }
            return result;
        }

        /// <summary>Reads a time the sender wrote with WriteTime, as a local NetTime.Now value.</summary>
        public double ReadTime(bool highPrecision)
        {
            double remote = highPrecision ? reader.ReadDouble() : reader.ReadSingle();
            return remote - SenderConnection.remoteTimeOffset;
        }
    }
}
