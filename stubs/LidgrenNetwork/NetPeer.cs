// Stand-in for the peer of the Lidgren.Network library, which has no package here.
// Sends real UDP datagrams from a background thread: a connect handshake (with the application
// identifier, and approval when enabled), acknowledged and resent reliable messages, sequence
// numbers per delivery method and channel, messages split into pieces that fit a datagram,
// keep-alives and a time-out, and a goodbye on Shutdown. Received messages wait in a queue for
// ReadMessage; connection changes arrive as StatusChanged messages (status byte, then reason).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Lidgren.Network
{
    public class NetPeer
    {
        const byte kindConnect = 1, kindConnectResponse = 2, kindDisconnect = 3, kindData = 4, kindAck = 5, kindKeepAlive = 6;
        const int pieceSize = 1200;
        const int maxHandshakeAttempts = 5;
        const double resendDelay = 0.2;
        const double keepAliveInterval = 1;
        /// <summary>
        /// Fixed at 20 seconds in this stub, whereas Lidgren reads the time-out from
        /// NetPeerConfiguration.ConnectionTimeout.
        /// </summary>
        const double timeout = 20;

        readonly NetPeerConfiguration config;
        readonly object sync = new object();
        readonly Dictionary<IPEndPoint, NetConnection> connections = new Dictionary<IPEndPoint, NetConnection>();
        readonly ConcurrentQueue<NetIncomingMessage> incoming = new ConcurrentQueue<NetIncomingMessage>();
        Socket socket;
        Thread thread;
        volatile bool running;

        public NetPeer(NetPeerConfiguration config)
        {
            this.config = config;
        }

        /// <summary>Binds the UDP socket to the configured port and starts the network thread.</summary>
        public void Start()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(IPAddress.Any, config.Port));
            running = true;
            thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = "network";
            thread.Start();
        }

        /// <summary>
        /// A second Connect to the same endpoint silently replaces the existing entry in this stub,
        /// whereas Lidgren throws a NetException.
        /// </summary>
        public NetConnection Connect(IPEndPoint remoteEndPoint)
        {
            lock (sync)
            {
                NetConnection c = new NetConnection(this, remoteEndPoint);
                c.outgoing = true;
                connections[remoteEndPoint] = c;
                sendHandshake(c);
                return c;
            }
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage msg;
            return incoming.TryDequeue(out msg) ? msg : null;
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            SendMessage(msg, recipient, method, 0);
        }

        /// <summary>Messages on different channels of one delivery method are sequenced apart. Nothing is sent to a connection that is not connected.</summary>
        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
        {
            byte[] payload = msg.data.ToArray();
            bool reliable = method >= NetDeliveryMethod.ReliableUnordered;
            lock (sync)
            {
                if (recipient == null || !recipient.connected || !running)
                {
                    return;
                }
                int key = channelKey(method, sequenceChannel);
                NetConnection.SendChannel channel;
                if (!recipient.sendChannels.TryGetValue(key, out channel))
                {
                    channel = new NetConnection.SendChannel();
                    recipient.sendChannels[key] = channel;
                }
                int count = Math.Max(1, (payload.Length + pieceSize - 1) / pieceSize);
                if (count > ushort.MaxValue)
                {
                    throw new ArgumentException("Message too large");
                }
                uint first = channel.nextSeq;
                channel.nextSeq += (uint)count;
                for (int i = 0; i < count; i++)
                {
                    int at = i * pieceSize;
                    int length = Math.Min(pieceSize, payload.Length - at);
                    MemoryStream s = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(s);
                    w.Write(kindData);
                    w.Write((byte)method);
                    w.Write((byte)sequenceChannel);
                    w.Write(first + (uint)i);
                    w.Write((ushort)i);
                    w.Write((ushort)count);
                    w.Write(payload, at, length);
                    byte[] datagram = s.ToArray();
                    if (reliable)
                    {
                        channel.unacked[first + (uint)i] = new NetConnection.Unacked { datagram = datagram, sent = NetTime.Now };
                    }
                    send(datagram, recipient.endPoint);
                }
            }
        }

        /// <summary>Tells every connected peer goodbye with this reason, then closes the socket.</summary>
        public void Shutdown(string bye)
        {
            lock (sync)
            {
                foreach (NetConnection c in connections.Values)
                {
                    sendDisconnect(c.endPoint, bye);
                }
                connections.Clear();
                running = false;
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            if (socket != null)
            {
                socket.Close();
            }
        }

        internal void approve(NetConnection c)
        {
            lock (sync)
            {
                if (c.connected || !connections.ContainsKey(c.endPoint))
                {
                    return;
                }
                c.connected = true;
                c.lastHeard = NetTime.Now;
                sendConnectResponse(c);
                status(c, NetConnectionStatus.Connected, "");
            }
        }

        static int channelKey(NetDeliveryMethod method, int channel)
        {
            return (int)method * 256 + (channel & 255);
        }

        void run()
        {
            byte[] buffer = new byte[65536];
            while (running)
            {
                try
                {
                    if (socket.Poll(2000, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int length = socket.ReceiveFrom(buffer, ref from);
                        byte[] datagram = new byte[length];
                        Buffer.BlockCopy(buffer, 0, datagram, 0, length);
                        lock (sync)
                        {
                            if (running)
                            {
                                receive(datagram, (IPEndPoint)from);
                            }
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { return; }
                catch (EndOfStreamException) { }

                lock (sync)
                {
                    if (running)
                    {
                        heartbeat();
                    }
                }
            }
        }

        void heartbeat()
        {
            double now = NetTime.Now;
            List<NetConnection> lost = null;
            foreach (NetConnection c in connections.Values)
            {
                if (!c.connected)
                {
                    if (c.outgoing && now - c.lastHandshake >= config.ResendHandshakeInterval)
                    {
                        if (c.handshakeAttempts >= maxHandshakeAttempts)
                        {
                            (lost = lost ?? new List<NetConnection>()).Add(c);
                            status(c, NetConnectionStatus.Disconnected, "No answer from " + c.endPoint);
                        }
                        else
                        {
                            sendHandshake(c);
                        }
                    }
                    continue;
                }
                if (now - c.lastHeard > timeout)
                {
                    (lost = lost ?? new List<NetConnection>()).Add(c);
                    status(c, NetConnectionStatus.Disconnected, "Connection timed out");
                    continue;
                }
                if (now - c.lastKeepAlive >= keepAliveInterval)
                {
                    c.lastKeepAlive = now;
                    send(new byte[] { kindKeepAlive }, c.endPoint);
                }
                foreach (NetConnection.SendChannel channel in c.sendChannels.Values)
                {
                    foreach (NetConnection.Unacked u in channel.unacked.Values)
                    {
                        if (now - u.sent >= resendDelay)
                        {
                            u.sent = now;
                            send(u.datagram, c.endPoint);
                        }
                    }
                }
            }
            if (lost != null)
            {
                foreach (NetConnection c in lost)
                {
                    connections.Remove(c.endPoint);
                }
            }
        }

        void receive(byte[] datagram, IPEndPoint from)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(datagram), Encoding.UTF8);
            byte kind = r.ReadByte();
            NetConnection c;
            connections.TryGetValue(from, out c);
            if (c != null)
            {
                c.lastHeard = NetTime.Now;
            }

            switch (kind)
            {
                case kindConnect:
                    {
                        string app = r.ReadString();
                        double remoteNow = r.ReadDouble();
                        if (c != null)
                        {
                            if (c.connected && !c.outgoing)
                            {
                                sendConnectResponse(c);
                            }
                            break;
                        }
                        if (!config.AcceptIncomingConnections)
                        {
                            sendDisconnect(from, "Not accepting connections");
                            break;
                        }
                        if (app != config.appIdentifier)
                        {
                            sendDisconnect(from, "Wrong application identifier");
                            break;
                        }
                        c = new NetConnection(this, from);
                        c.remoteTimeOffset = remoteNow - NetTime.Now;
                        connections[from] = c;
                        if (config.approvalEnabled)
                        {
                            incoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.ConnectionApproval, c, new byte[0]));
                        }
                        else
                        {
                            approve(c);
                        }
                    }
                    break;
                case kindConnectResponse:
                    if (c != null && c.outgoing && !c.connected)
                    {
                        c.remoteTimeOffset = r.ReadDouble() - NetTime.Now;
                        c.connected = true;
                        status(c, NetConnectionStatus.Connected, "");
                    }
                    break;
                case kindDisconnect:
                    if (c != null)
                    {
                        connections.Remove(from);
                        c.connected = false;
                        status(c, NetConnectionStatus.Disconnected, r.ReadString());
                    }
                    break;
                case kindAck:
                    if (c != null)
                    {
                        int key = channelKey((NetDeliveryMethod)r.ReadByte(), r.ReadByte());
                        uint seq = r.ReadUInt32();
                        NetConnection.SendChannel channel;
                        if (c.sendChannels.TryGetValue(key, out channel))
                        {
                            channel.unacked.Remove(seq);
                        }
                    }
                    break;
                case kindData:
                    if (c != null && c.connected)
                    {
                        receiveData(c, r, datagram);
                    }
                    break;
            }
        }

        void receiveData(NetConnection c, BinaryReader r, byte[] datagram)
        {
            NetDeliveryMethod method = (NetDeliveryMethod)r.ReadByte();
            byte channelIndex = r.ReadByte();
            uint seq = r.ReadUInt32();
            ushort index = r.ReadUInt16();
            ushort count = r.ReadUInt16();
            int at = (int)r.BaseStream.Position;
            byte[] data = new byte[datagram.Length - at];
            Buffer.BlockCopy(datagram, at, data, 0, data.Length);

            int key = channelKey(method, channelIndex);
            NetConnection.ReceiveChannel channel;
            if (!c.receiveChannels.TryGetValue(key, out channel))
            {
                channel = new NetConnection.ReceiveChannel();
                c.receiveChannels[key] = channel;
            }

            bool reliable = method >= NetDeliveryMethod.ReliableUnordered;
            if (reliable)
            {
                MemoryStream s = new MemoryStream();
                BinaryWriter w = new BinaryWriter(s);
                w.Write(kindAck);
                w.Write((byte)method);
                w.Write(channelIndex);
                w.Write(seq);
                send(s.ToArray(), c.endPoint);
                if (!channel.firstArrival(seq))
                {
                    return;
                }
            }
            else if (channel.pieces.Count > 4096)
            {
                // pieces of unreliable messages that lost a piece are never completed
                channel.pieces.Clear();
            }
            channel.pieces[seq] = new NetConnection.Piece { index = index, count = count, data = data };
            uint first = seq - index;
            uint taken;

            switch (method)
            {
                case NetDeliveryMethod.ReliableOrdered:
                    {
                        byte[] message;
                        while ((message = channel.take(channel.nextDeliver, out taken)) != null)
                        {
                            channel.nextDeliver += taken;
                            deliver(c, message);
                        }
                    }
                    break;
                case NetDeliveryMethod.ReliableUnordered:
                case NetDeliveryMethod.Unreliable:
                    {
                        byte[] message = channel.take(first, out taken);
                        if (message != null)
                        {
                            deliver(c, message);
                        }
                    }
                    break;
                case NetDeliveryMethod.ReliableSequenced:
                case NetDeliveryMethod.UnreliableSequenced:
                    {
                        byte[] message = channel.take(first, out taken);
                        if (message != null && first > channel.lastDelivered)
                        {
                            channel.lastDelivered = first;
                            deliver(c, message);
                        }
                    }
                    break;
            }
        }

        void deliver(NetConnection c, byte[] message)
        {
            incoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, c, message));
        }

        /// <summary>
        /// This stub only ever reports Connected and Disconnected; Lidgren also raises intermediate
        /// statuses such as InitiatedConnect and Disconnecting.
        /// </summary>
        void status(NetConnection c, NetConnectionStatus value, string reason)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.UTF8);
            w.Write((byte)value);
            w.Write(reason);
            incoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, c, s.ToArray()));
        }

        void sendHandshake(NetConnection c)
        {
            c.handshakeAttempts++;
            c.lastHandshake = NetTime.Now;
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.UTF8);
            w.Write(kindConnect);
            w.Write(config.appIdentifier ?? "");
            w.Write(NetTime.Now);
            send(s.ToArray(), c.endPoint);
        }

        void sendConnectResponse(NetConnection c)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);
            w.Write(kindConnectResponse);
            w.Write(NetTime.Now);
            send(s.ToArray(), c.endPoint);
        }

        void sendDisconnect(IPEndPoint to, string reason)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.UTF8);
            w.Write(kindDisconnect);
            w.Write(reason ?? "");
            send(s.ToArray(), to);
        }

        void send(byte[] datagram, IPEndPoint to)
        {
            try
            {
                socket.SendTo(datagram, to);
            }
            catch (SocketException) { }
        }
    }
}
