// Stand-in for the connection of the Lidgren.Network library, which has no package here.
// Holds one remote peer's state: handshake, sequence numbers per delivery method and channel,
// reliable datagrams waiting for their acknowledgement, and received pieces waiting for delivery.
using System;
using System.Collections.Generic;
using System.Net;

namespace Lidgren.Network
{
    public class NetConnection
    {
        internal readonly NetPeer peer;
        internal readonly IPEndPoint endPoint;
        internal bool connected;
        internal bool outgoing;
        internal int handshakeAttempts;
        internal double lastHandshake;
        internal double lastHeard;
        internal double lastKeepAlive;
        /// <summary>Remote NetTime.Now minus local NetTime.Now, taken at the handshake.</summary>
        internal double remoteTimeOffset;

        internal readonly Dictionary<int, SendChannel> sendChannels = new Dictionary<int, SendChannel>();
        internal readonly Dictionary<int, ReceiveChannel> receiveChannels = new Dictionary<int, ReceiveChannel>();

        internal NetConnection(NetPeer peer, IPEndPoint endPoint)
        {
            this.peer = peer;
            this.endPoint = endPoint;
            lastHeard = NetTime.Now;
        }

        /// <summary>Accepts a connection that waits for approval; the remote is told it is connected.</summary>
        public void Approve()
        {
            peer.approve(this);
        }

        internal class SendChannel
        {
            public uint nextSeq;
            public readonly Dictionary<uint, Unacked> unacked = new Dictionary<uint, Unacked>();
        }

        internal class Unacked
        {
            public byte[] datagram;
            public double sent;
        }

        internal class Piece
        {
            public ushort index, count;
            public byte[] data;
        }

        internal class ReceiveChannel
        {
            /// <summary>Reliable: every sequence number below floor has arrived; above holds those at or over it.</summary>
            public uint floor;
            public readonly HashSet<uint> above = new HashSet<uint>();
            /// <summary>Ordered: the next message to hand on. Sequenced: the newest handed on, or -1.</summary>
            public uint nextDeliver;
            public long lastDelivered = -1;
            public readonly Dictionary<uint, Piece> pieces = new Dictionary<uint, Piece>();

            /// <summary>False for a reliable piece that already arrived once.</summary>
            public bool firstArrival(uint seq)
            {
                if (seq < floor || !above.Add(seq))
                {
                    return false;
                }
                while (above.Remove(floor))
                {
                    floor++;
                }
                return true;
            }

            /// <summary>The whole message that starts at first, when all its pieces are here; they are taken out.</summary>
            public byte[] take(uint first, out uint count)
            {
                Piece head;
                count = 0;
                if (!pieces.TryGetValue(first, out head) || head.index != 0)
                {
                    return null;
                }
                int length = 0;
                for (uint i = 0; i < head.count; i++)
                {
                    Piece p;
                    if (!pieces.TryGetValue(first + i, out p))
                    {
                        return null;
                    }
                    length += p.data.Length;
                }
                byte[] result = new byte[length];
                int at = 0;
                for (uint i = 0; i < head.count; i++)
                {
                    Piece p = pieces[first + i];
                    Buffer.BlockCopy(p.data, 0, result, at, p.data.Length);
                    at += p.data.Length;
                    pieces.Remove(first + i);
                }
                count = head.count;
                return result;
            }
        }
    }
}
