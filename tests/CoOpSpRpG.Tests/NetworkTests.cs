using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using ServerStandIn;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // Loopback only, each wait bounded. The game's client (BattleSessionSC) is not in the build yet,
    // so the client side here is a NetPeer set up and read the way its netInit and readMessages do.
    public class NetworkTests
    {
        const string app = "00000000-0000-0000-0000-000000000000";
        // wire codes: positions in the game's ClientMessageType and ChatMessageType
        const byte nameInfo = 38, chatMessage = 55, chatroomData = 56, nameRequest = 81;
        // CONFIG.serverPort's default
        const int serverPort = 12345;

        static NetPeer Client(float resendHandshakeInterval = 5)
        {
            NetPeerConfiguration config = new NetPeerConfiguration(app);
            config.ResendHandshakeInterval = resendHandshakeInterval;
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
            NetPeer peer = new NetPeer(config);
            peer.Start();
            return peer;
        }

        static NetPeer Host(int port)
        {
            NetPeerConfiguration config = new NetPeerConfiguration(app);
            config.Port = port;
            config.AcceptIncomingConnections = true;
            NetPeer peer = new NetPeer(config);
            peer.Start();
            return peer;
        }

        static NetIncomingMessage Next(NetPeer peer, Action pump = null, NetIncomingMessageType type = NetIncomingMessageType.Data)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 10)
            {
                if (pump != null)
                {
                    pump();
                }
                NetIncomingMessage msg = peer.ReadMessage();
                if (msg != null && msg.MessageType == type)
                {
                    return msg;
                }
                if (msg == null)
                {
                    Thread.Sleep(2);
                }
            }
            throw new TimeoutException("no " + type + " message");
        }

        [Fact]
        public void ClientJoinsTheServerStandInChatsAndHearsTheShutdown()
        {
            StandInServer server = new StandInServer(app, serverPort);
            server.Start();
            NetPeer client = Client();
            try
            {
                client.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), serverPort));
                NetIncomingMessage status = Next(client, server.Pump, NetIncomingMessageType.StatusChanged);
                Assert.Equal((byte)NetConnectionStatus.Connected, status.ReadByte());
                NetConnection connection = status.SenderConnection;

                NetOutgoingMessage c = client.CreateMessage();
                c.Write(nameRequest);
                c.Write("Ada");
                c.Write("guid");
                client.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);

                NetIncomingMessage intro = Next(client, server.Pump);
                Assert.Equal(chatroomData, intro.ReadByte());
                Assert.Equal(0, intro.ReadByte()); // introduction
                ushort chatID = intro.ReadUInt16();
                Assert.Equal("Ada", intro.ReadString());

                NetIncomingMessage info = Next(client, server.Pump);
                Assert.Equal(nameInfo, info.ReadByte());
                Assert.Equal(1, info.ReadByte());
                byte crewID = info.ReadByte();
                Assert.Equal(crewID, info.ReadByte());
                info.ReadByte();
                info.ReadSingle();
                info.ReadSingle();
                info.ReadUInt64();
                Assert.Equal("Ada", info.ReadString());

                // chat as chatSubmitted sends it: relayed back once each, in order
                for (int i = 0; i < 30; i++)
                {
                    NetOutgoingMessage m = client.CreateMessage();
                    m.Write(chatMessage);
                    m.Write((byte)MessageTarget.Global);
                    m.Write("line " + i);
                    client.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered, 1);
                }
                for (int i = 0; i < 30; i++)
                {
                    NetIncomingMessage m = Next(client, server.Pump);
                    Assert.Equal(chatMessage, m.ReadByte());
                    Assert.Equal(chatID, m.ReadUInt16());
                    Assert.Equal((byte)MessageTarget.Global, m.ReadByte());
                    Assert.Equal("line " + i, m.ReadString());
                }

                server.Shutdown();
                NetIncomingMessage bye = Next(client, null, NetIncomingMessageType.StatusChanged);
                Assert.Equal((byte)NetConnectionStatus.Disconnected, bye.ReadByte());
                Assert.Equal("server shutdown", bye.ReadString());
                Thread.Sleep(50);
                Assert.Null(client.ReadMessage());
            }
            finally
            {
                client.Shutdown("test end");
            }
        }

        [Fact]
        public void EachDeliveryMethodArrivesDecoded()
        {
            NetPeer host = Host(12346);
            NetPeer client = Client();
            try
            {
                NetConnection connection = client.Connect(new IPEndPoint(IPAddress.Loopback, 12346));
                Next(client, null, NetIncomingMessageType.StatusChanged);
                NetConnection toClient = Next(host, null, NetIncomingMessageType.StatusChanged).SenderConnection;

                NetDeliveryMethod[] methods = { NetDeliveryMethod.Unreliable, NetDeliveryMethod.UnreliableSequenced,
                    NetDeliveryMethod.ReliableUnordered, NetDeliveryMethod.ReliableSequenced, NetDeliveryMethod.ReliableOrdered };
                foreach (NetDeliveryMethod method in methods)
                {
                    NetOutgoingMessage m = host.CreateMessage();
                    m.Write((byte)method);
                    m.Write(true);
                    m.Write((ushort)65000);
                    m.Write(-7);
                    m.Write(4000000000u);
                    m.Write(ulong.MaxValue - 1);
                    m.Write(1.5f);
                    m.Write("näme");
                    m.Write((string)null);
                    m.Write(new byte[] { 1, 2, 3 });
                    m.WriteTime(false);
                    host.SendMessage(m, toClient, method, 2);
                }
                HashSet<NetDeliveryMethod> seen = new HashSet<NetDeliveryMethod>();
                foreach (NetDeliveryMethod unused in methods)
                {
                    NetIncomingMessage msg = Next(client);
                    Assert.True(seen.Add((NetDeliveryMethod)msg.ReadByte()));
                    Assert.True(msg.ReadBoolean());
                    Assert.Equal(65000, msg.ReadUInt16());
                    Assert.Equal(-7, msg.ReadInt32());
                    Assert.Equal(4000000000u, msg.ReadUInt32());
                    Assert.Equal(ulong.MaxValue - 1, msg.ReadUInt64());
                    Assert.Equal(1.5f, msg.ReadSingle());
                    Assert.Equal("näme", msg.ReadString());
                    Assert.Equal("", msg.ReadString());
                    Assert.Equal(new byte[] { 1, 2, 3 }, msg.ReadBytes(3));
                    double sent = msg.ReadTime(false);
                    Assert.InRange(sent, NetTime.Now - 1, NetTime.Now + 0.01);
                    Assert.Throws<System.IO.EndOfStreamException>(() => msg.ReadByte());
                }

                // a ship upload (request_spawn) is larger than one datagram: it arrives whole
                byte[] design = new byte[200000];
                new Random(1).NextBytes(design);
                NetOutgoingMessage big = client.CreateMessage();
                big.Write(design.Length);
                big.Write(design);
                client.SendMessage(big, connection, NetDeliveryMethod.ReliableUnordered);
                NetIncomingMessage got = Next(host);
                Assert.Equal(design, got.ReadBytes(got.ReadInt32()));
            }
            finally
            {
                client.Shutdown("test end");
                host.Shutdown("test end");
            }
        }

        [Fact]
        public void RefusedConnectionIsReportedAsDisconnectedWithAReason()
        {
            StandInServer other = new StandInServer("another game", 12347);
            other.Start();
            NetPeer client = Client(0.1f);
            try
            {
                client.Connect(new IPEndPoint(IPAddress.Loopback, 12347));
                // as readMessages reads it: the status byte, then the reason
                NetIncomingMessage status = Next(client, other.Pump, NetIncomingMessageType.StatusChanged);
                Assert.Equal((byte)NetConnectionStatus.Disconnected, status.ReadByte());
                Assert.False(string.IsNullOrEmpty(status.ReadString()));

                // no server at all: the handshake is given up after its attempts
                other.Shutdown();
                other = null;
                client.Connect(new IPEndPoint(IPAddress.Loopback, 12347));
                status = Next(client, null, NetIncomingMessageType.StatusChanged);
                Assert.Equal((byte)NetConnectionStatus.Disconnected, status.ReadByte());
                Assert.False(string.IsNullOrEmpty(status.ReadString()));
            }
            finally
            {
                client.Shutdown("test end");
                if (other != null)
                {
                    other.Shutdown();
                }
            }
        }
   
        // Forwards datagrams between one client and a server, losing every fourth and holding every
        // fifth back until the next one has gone, so datagrams are lost and reordered.
        sealed class LossyRelay : IDisposable
        {
            readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            readonly IPEndPoint server;
            readonly Thread thread;
            volatile bool running = true;

            public LossyRelay(int port, int serverPort)
            {
                server = new IPEndPoint(IPAddress.Loopback, serverPort);
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                thread = new Thread(run);
                thread.Start();
            }

            void run()
            {
                byte[] buffer = new byte[65536];
                IPEndPoint client = null;
                byte[] held = null;
                EndPoint heldTo = null;
                int count = 0;
                while (running)
                {
                    if (!socket.Poll(2000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    byte[] datagram = new byte[length];
                    Buffer.BlockCopy(buffer, 0, datagram, 0, length);
                    EndPoint to = server;
                    if (from.Equals(server))
                    {
                        to = client;
                    }
                    else
                    {
                        client = (IPEndPoint)from;
                    }
                    count++;
                    if (count % 4 == 0)
                    {
                        continue;
                    }
                    if (count % 5 == 0 && held == null)
                    {
                        held = datagram;
                        heldTo = to;
                        continue;
                    }
                    socket.SendTo(datagram, to);
                    if (held != null)
                    {
                        socket.SendTo(held, heldTo);
                        held = null;
                    }
                }
            }

            public void Dispose()
            {
                running = false;
                thread.Join();
                socket.Close();
            }
        }

        [Fact]
        public void ReliableMessagesArriveOnceAndOrderedMessagesInOrderDespiteLoss()
        {
            NetPeer host = Host(12348);
            NetPeer client = Client();
            using (new LossyRelay(12349, 12348))
            {
                try
                {
                    NetConnection connection = client.Connect(new IPEndPoint(IPAddress.Loopback, 12349));
                    Next(client, null, NetIncomingMessageType.StatusChanged);
                    for (int i = 0; i < 200; i++)
                    {
                        NetOutgoingMessage ordered = client.CreateMessage();
                        ordered.Write((byte)NetDeliveryMethod.ReliableOrdered);
                        ordered.Write(i);
                        client.SendMessage(ordered, connection, NetDeliveryMethod.ReliableOrdered, 1);
                        NetOutgoingMessage unordered = client.CreateMessage();
                        unordered.Write((byte)NetDeliveryMethod.ReliableUnordered);
                        unordered.Write(i);
                        client.SendMessage(unordered, connection, NetDeliveryMethod.ReliableUnordered);
                    }
                    List<int> orderedSeen = new List<int>();
                    HashSet<int> unorderedSeen = new HashSet<int>();
                    while (orderedSeen.Count < 200 || unorderedSeen.Count < 200)
                    {
                        NetIncomingMessage msg = Next(host);
                        if (msg.ReadByte() == (byte)NetDeliveryMethod.ReliableOrdered)
                        {
                            Assert.Equal(orderedSeen.Count, msg.ReadInt32());
                            orderedSeen.Add(orderedSeen.Count);
                        }
                        else
                        {
                            Assert.True(unorderedSeen.Add(msg.ReadInt32()));
                        }
                    }
                    Thread.Sleep(500);
                    Assert.Null(host.ReadMessage());
                }
                finally
                {
                    client.Shutdown("test end");
                    host.Shutdown("test end");
                }
            }
        }
    }
}
