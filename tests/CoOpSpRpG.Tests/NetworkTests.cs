using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Lidgren.Network;
using ServerStandIn;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // Loopback only, each wait bounded. The game's client is a BattleSessionSC made and joined the way
    // the menu's Connect does, reading through its own readMessages; the server stand-in answers it on
    // CONFIG's server address and port. The client sets the game's static state, so no other test runs beside these.
    [CollectionDefinition("network", DisableParallelization = true)]
    public class NetworkCollection { }

    /// <summary>
    /// Every fact in this class belongs to the one non-parallel collection, so they run one at a
    /// time.
    /// </summary>
    [Collection("network")]
    public class NetworkTests
    {
        /// <summary>
        /// A bare client under the game's application id. A caller passes a short resend interval
        /// when nothing will answer, so the handshake's attempts run out well inside the ten-second
        /// waits.
        /// </summary>
        static NetPeer Client(float resendHandshakeInterval = 5)
        {
            NetPeerConfiguration config = new NetPeerConfiguration(CONFIG.appuid);
            config.ResendHandshakeInterval = resendHandshakeInterval;
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
            NetPeer peer = new NetPeer(config);
            peer.Start();
            return peer;
        }

        /// <summary>
        /// Listens under the game's application id. ConnectionApproval is not enabled here, so
        /// Lidgren approves incoming connects by itself and they show up as StatusChanged messages.
        /// </summary>
        static NetPeer Host(int port)
        {
            NetPeerConfiguration config = new NetPeerConfiguration(CONFIG.appuid);
            config.Port = port;
            config.AcceptIncomingConnections = true;
            NetPeer peer = new NetPeer(config);
            peer.Start();
            return peer;
        }

        /// <summary>
        /// Polls until a message of the asked type arrives. Messages of other types read on the way
        /// are dropped, so a caller waiting for Data skips status and debug messages.
        /// </summary>
        static NetIncomingMessage Next(NetPeer peer, NetIncomingMessageType type = NetIncomingMessageType.Data)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 10)
            {
                NetIncomingMessage msg = peer.ReadMessage();
                if (msg != null && msg.MessageType == type)
                {
                    return msg;
                }
                // Sleeps only when the queue was empty, so a backlog drains without pauses.
                if (msg == null)
                {
                    Thread.Sleep(2);
                }
            }
            // Ten seconds without a match throws, so the fact fails instead of hanging.
            throw new TimeoutException("no " + type + " message");
        }

        /// <summary>
        /// The session's private reading step, looked up once and called by Until in place of the
        /// game loop.
        /// </summary>
        static readonly MethodInfo readMessages = typeof(BattleSessionSC).GetMethod("readMessages", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Static, so CHARACTER_DATA.init runs once per test process however many facts join.
        /// </summary>
        static bool profileOpen;

        // The menu's Connect in open multiplayer: the selected profile's avatar, then the session and its netInit.
        static BattleSessionSC Join()
        {
            CONFIG.openMP = true;
            // Cleared so that Alerted only sees alerts raised after this join.
            SCREEN_MANAGER.alerts.Clear();
            if (!profileOpen)
            {
                // the multiplayer profile database and art cache, in the game's folder
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                CHARACTER_DATA.init();
                profileOpen = true;
            }
            // The first fact expects this pilot's name back as the avatar's name and as the single
            // entry in playerNames.
            CHARACTER_DATA.select("Ada");
            CONFIG.rendering = false; // no art is loaded here
            // A fresh avatar on each join; the first fact waits for its isPlayer to see the
            // connection finish.
            PLAYER.avatar = new Crew();
            BattleSessionSC session = new BattleSessionSC();
            // Starts connecting to CONFIG's server address and port; nothing is read until Until
            // calls readMessages.
            session.netInit();
            return session;
        }

        static void Leave(BattleSessionSC session)
        {
            session.shutDown();
            PLAYER.avatar = null;
            CONFIG.openMP = false;
            // the client's goto_screen("menu") is left pending: a later game in this process starts clean
            typeof(SCREEN_MANAGER).GetField("goToScreen", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Join switched rendering off, so it is switched back on for the facts that run later.
            CONFIG.rendering = true;
        }

        // Runs the session's own message reading (and the server's) until done, at most ten seconds.
        static void Until(Func<bool> done, BattleSessionSC session, StandInServer server)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // The check comes before any reading, so a condition that is already true returns
                // at once, and ten seconds of not done fails with "timed out".
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                // A null server means nothing is pumped: either the server is gone, or the caller
                // reads a bare peer itself.
                if (server != null)
                {
                    server.Pump();
                }
                readMessages.Invoke(session, null);
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Exact string match against the alerts raised since Join cleared them.
        /// </summary>
        static bool Alerted(string alert)
        {
            return SCREEN_MANAGER.alerts.Contains(alert);
        }

        [Fact]
        public void TheGamesClientJoinsTheServerStandInAndHearsItsShutdown()
        {
            // Started before Join so the client's connect gets an answer.
            StandInServer server = new StandInServer(CONFIG.appuid, CONFIG.serverPort);
            server.Start();
            BattleSessionSC session = Join();
            try
            {
                // connected: the client sends its name, the server introduces it and sends its crew
                Until(() => PLAYER.avatar.isPlayer, session, server);
                // Name and faction come from the server's introduction: the name exactly as the
                // client sent it, the faction CONFIG.playerFaction.
                Assert.Equal("Ada", PLAYER.avatar.name);
                Assert.Equal(CONFIG.playerFaction, PLAYER.avatar.faction);
                Assert.Equal("Ada", Assert.Single(session.playerNames).Value);

                server.Shutdown();
                server = null;
                Until(() => Alerted("Disconnected: server shutdown"), session, null);
            }
            finally
            {
                // Runs even when an assertion fails, so later facts start from reset static state.
                Leave(session);
                if (server != null)
                {
                    server.Shutdown();
                }
            }
        }

        [Fact]
        public void EachDeliveryMethodArrivesDecoded()
        {
            NetPeer host = Host(12346);
            NetPeer client = Client();
            try
            {
                // The connection is kept for the large upload at the end.
                NetConnection connection = client.Connect(new IPEndPoint(IPAddress.Loopback, 12346));
                // Takes the first status change on each side; the host's message gives the
                // connection that leads back to the client.
                Next(client, NetIncomingMessageType.StatusChanged);
                NetConnection toClient = Next(host, NetIncomingMessageType.StatusChanged).SenderConnection;

                // Every method carries the same payload with its own id in the first byte, so
                // arrivals can be told apart in any order.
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
                    // A null string is written; below it reads back as an empty string.
                    m.Write((string)null);
                    m.Write(new byte[] { 1, 2, 3 });
                    m.WriteTime(false);
                    // All five go out on sequence channel 2.
                    host.SendMessage(m, toClient, method, 2);
                }
                // Arrival order across the methods is not fixed, so the check is that each
                // method's message arrives exactly once.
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
                    // The send time read back must lie between one second before now and 10 ms
                    // after it.
                    Assert.InRange(sent, NetTime.Now - 1, NetTime.Now + 0.01);
                    // Reading one more byte throws, so nothing beyond the written fields was sent.
                    Assert.Throws<System.IO.EndOfStreamException>(() => msg.ReadByte());
                }

                // a ship upload (request_spawn) is larger than one datagram: it arrives whole
                byte[] design = new byte[200000];
                // Seed 1 gives the same bytes on every run.
                new Random(1).NextBytes(design);
                NetOutgoingMessage big = client.CreateMessage();
                big.Write(design.Length);
                big.Write(design);
                client.SendMessage(big, connection, NetDeliveryMethod.ReliableUnordered);
                NetIncomingMessage got = Next(host);
                // The ReadInt32 argument is read first (200000), then that many bytes; all of them
                // must match the design.
                Assert.Equal(design, got.ReadBytes(got.ReadInt32()));
            }
            finally
            {
                // Both peers are shut down even on failure, so port 12346 is free again.
                client.Shutdown("test end");
                host.Shutdown("test end");
            }
        }

        [Fact]
        public void RefusedConnectionIsReportedAsDisconnectedWithAReason()
        {
            StandInServer other = new StandInServer("another game", CONFIG.serverPort);
            other.Start();
            BattleSessionSC session = Join();
            try
            {
                // the client shows the reason it reads after the status byte, and goes back to the menu
                Until(() => Alerted("Disconnected: Wrong application identifier"), session, other);
                // The client has queued a switch to the menu; Leave clears the pending flag
                // afterwards.
                Assert.Equal("menu", SCREEN_MANAGER.nextScreen);
                // No player was introduced before the refusal.
                Assert.Empty(session.playerNames);
            }
            finally
            {
                Leave(session);
                // Frees the port, so the connect below finds no listener.
                other.Shutdown();
            }

            // no server at all: the handshake is given up after its attempts
            NetPeer client = Client(0.1f);
            try
            {
                client.Connect(new IPEndPoint(IPAddress.Loopback, CONFIG.serverPort));
                NetIncomingMessage status = Next(client, NetIncomingMessageType.StatusChanged);
                // The status message holds the status byte followed by a reason string, here
                // starting "No answer".
                Assert.Equal((byte)NetConnectionStatus.Disconnected, status.ReadByte());
                Assert.StartsWith("No answer", status.ReadString());
            }
            finally
            {
                client.Shutdown("test end");
            }
        }

        // Runs the client's message reading until the server has a data message from it.
        static NetIncomingMessage FromClient(NetPeer server, BattleSessionSC session)
        {
            // Assigned inside the lambda, so the message that ended the wait is the one returned;
            // non-data messages read meanwhile are dropped.
            NetIncomingMessage msg = null;
            Until(() => (msg = server.ReadMessage()) != null && msg.MessageType == NetIncomingMessageType.Data, session, null);
            return msg;
        }

        [Fact]
        public void TheStationPanelsTeleportButtonSendsHomeAndItsDeployButtonDeploys()
        {
            // A bare host on the game's port plays the server, and its messages are read raw.
            NetPeer server = Host(CONFIG.serverPort);
            BattleSessionSC session = Join();
            // Saved so the finally block restores whatever session earlier facts left.
            BattleSession oldSession = PLAYER.currentSession;
            try
            {
                // connected once the server has the client's name
                Assert.Equal((byte)ClientMessageType.name_request, FromClient(server, session).ReadByte());
                // Set only once connected, so the panel's handlers send through this session.
                PLAYER.currentSession = session;
                // The panel's button handlers (the teleport one is UseHearth, the deploy one UseDeploy)
                // read only the session; the panel's art is not built here.
                object panel = RuntimeHelpers.GetUninitializedObject(typeof(WidgetResources));
                // Each pair holds a handler name and the command word it must send.
                foreach (string[] button in new[] { new[] { "UseHearth", "home" }, new[] { "UseDeploy", "pos" } })
                {
                    // The handlers take one parameter, passed as null.
                    typeof(WidgetResources).GetMethod(button[0], BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null });
                    NetIncomingMessage command = FromClient(server, session);
                    // Layout: message type chat_message, target ServerCommand, one byte left
                    // unchecked, then the command string.
                    Assert.Equal((byte)ClientMessageType.chat_message, command.ReadByte());
                    Assert.Equal((byte)MessageTarget.ServerCommand, command.ReadByte());
                    command.ReadByte();
                    Assert.Equal(button[1], command.ReadString());
                }
            }
            finally
            {
                PLAYER.currentSession = oldSession;
                Leave(session);
                server.Shutdown("test end");
            }
        }

        [Fact]
        public void ShipStatsArrivingWhileThePlayerHasNoShipAreRead()
        {
            NetPeer server = Host(CONFIG.serverPort);
            BattleSessionSC session = Join();
            // Saved so the finally block restores the static ship.
            Ship oldShip = PLAYER.currentShip;
            try
            {
                // The client's first data message gives the connection the stats are sent back on.
                NetConnection client = FromClient(server, session).SenderConnection;
                // No ship while the stats arrive.
                PLAYER.currentShip = null;
                // accelerations, no warp drive, drive inactive, strafe, no advanced lead, three
                // ready launchers, then energy for the first emitter group only
                NetOutgoingMessage stats = server.CreateMessage();
                stats.Write((byte)ClientMessageType.ship_stats);
                stats.Write(50f);
                stats.Write(2f);
                stats.Write(false);
                stats.Write(TravelDriveStage.inactive);
                stats.Write(10f);
                stats.Write(false);
                stats.Write((ushort)3);
                stats.Write(true);
                stats.Write(40f);
                // Groups 1 to 7 get false, so eight groups in all, with only group 0 carrying
                // energy.
                for (int i = 1; i < 8; i++)
                {
                    stats.Write(false);
                }
                server.SendMessage(stats, client, NetDeliveryMethod.ReliableOrdered);
                // readyLaunchers reaches 3 only if the session read the message up to its launcher
                // count with no ship present.
                Until(() => session.readyLaunchers == 3, session, null);
            }
            finally
            {
                PLAYER.currentShip = oldShip;
                Leave(session);
                server.Shutdown("test end");
            }
        }

        [Fact]
        public void AWhisperWithoutANameIsAnsweredPlayerNotFound()
        {
            WidgetChat oldChat = SCREEN_MANAGER.widgetChat;
            // The chat's message queues; its panel is not built here.
            WidgetChat chat = (WidgetChat)RuntimeHelpers.GetUninitializedObject(typeof(WidgetChat));
            // Only the Local queue exists, so the reply has to land there.
            chat.messageQueues = new Dictionary<MessageTarget, System.Collections.Concurrent.ConcurrentQueue<string>>();
            chat.messageQueues.Add(MessageTarget.Local, new System.Collections.Concurrent.ConcurrentQueue<string>());
            SCREEN_MANAGER.widgetChat = chat;
            try
            {
                // "/w" typed alone, as the chat splits it
                new BattleSessionSC().commandSubmitted("w".Split(' '), MessageTarget.Global);
                // The session was never connected; its answer is the single line queued on Local.
                Assert.Equal("Player not found", Assert.Single(chat.messageQueues[MessageTarget.Local]));
            }
            finally
            {
                SCREEN_MANAGER.widgetChat = oldChat;
            }
        }

        // Forwards datagrams between one client and a server, losing every fourth and holding every
        // fifth back until the next one has gone, so datagrams are lost and reordered.
        sealed class LossyRelay : IDisposable
        {
            /// <summary>
            /// One UDP socket carries both directions.
            /// </summary>
            readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            readonly IPEndPoint server;
            readonly Thread thread;
            /// <summary>
            /// Volatile, so the relay thread sees the false written by Dispose.
            /// </summary>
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
                // 65536 bytes hold any UDP datagram.
                byte[] buffer = new byte[65536];
                // The last sender that was not the server; the server's datagrams are forwarded
                // there.
                IPEndPoint client = null;
                byte[] held = null;
                EndPoint heldTo = null;
                int count = 0;
                while (running)
                {
                    // Waits at most 2000 microseconds, so running is rechecked about every 2 ms
                    // and Dispose's Join returns soon.
                    if (!socket.Poll(2000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    // Copied because the receive buffer is reused for the next datagram.
                    byte[] datagram = new byte[length];
                    Buffer.BlockCopy(buffer, 0, datagram, 0, length);
                    EndPoint to = server;
                    // Datagrams from the server go to the recorded client; any other sender's go
                    // to the server and make that sender the client.
                    if (from.Equals(server))
                    {
                        to = client;
                    }
                    else
                    {
                        client = (IPEndPoint)from;
                    }
                    // One count covers both directions.
                    count++;
                    // Datagrams 4, 8, 12 and so on are lost; one that is a multiple of both 4 and
                    // 5, such as 20, is lost rather than held.
                    if (count % 4 == 0)
                    {
                        continue;
                    }
                    // Datagram 5 is held and 6 is sent, then 5 follows it, so the two swap. A
                    // multiple of 5 that arrives while another is held is forwarded normally.
                    if (count % 5 == 0 && held == null)
                    {
                        held = datagram;
                        heldTo = to;
                        continue;
                    }
                    socket.SendTo(datagram, to);
                    // The held datagram goes to its own destination, which may lie in the other
                    // direction.
                    if (held != null)
                    {
                        socket.SendTo(held, heldTo);
                        held = null;
                    }
                }
            }

            public void Dispose()
            {
                // Stop the loop, wait for the thread, and only then close the socket it uses.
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
                    // Connects to the relay's port, so the handshake also passes through the
                    // losses.
                    NetConnection connection = client.Connect(new IPEndPoint(IPAddress.Loopback, 12349));
                    Next(client, NetIncomingMessageType.StatusChanged);
                    for (int i = 0; i < 200; i++)
                    {
                        NetOutgoingMessage ordered = client.CreateMessage();
                        ordered.Write((byte)NetDeliveryMethod.ReliableOrdered);
                        ordered.Write(i);
                        // The ordered messages use sequence channel 1.
                        client.SendMessage(ordered, connection, NetDeliveryMethod.ReliableOrdered, 1);
                        NetOutgoingMessage unordered = client.CreateMessage();
                        unordered.Write((byte)NetDeliveryMethod.ReliableUnordered);
                        unordered.Write(i);
                        client.SendMessage(unordered, connection, NetDeliveryMethod.ReliableUnordered);
                    }
                    List<int> orderedSeen = new List<int>();
                    HashSet<int> unorderedSeen = new HashSet<int>();
                    // Runs until 200 distinct messages of each kind have arrived; a stall of ten
                    // seconds fails in Next.
                    while (orderedSeen.Count < 200 || unorderedSeen.Count < 200)
                    {
                        NetIncomingMessage msg = Next(host);
                        if (msg.ReadByte() == (byte)NetDeliveryMethod.ReliableOrdered)
                        {
                            // Each ordered message must carry the next index (0, 1, 2 …), so any
                            // gap or swap fails at once.
                            Assert.Equal(orderedSeen.Count, msg.ReadInt32());
                            orderedSeen.Add(orderedSeen.Count);
                        }
                        else
                        {
                            // A false from Add would mean a duplicate.
                            Assert.True(unorderedSeen.Add(msg.ReadInt32()));
                        }
                    }
                    // After half a second nothing more is queued, so no late duplicate arrived.
                    Thread.Sleep(500);
                    Assert.Null(host.ReadMessage());
                }
                finally
                {
                    // The peers shut down inside the using block, before the relay is disposed.
                    client.Shutdown("test end");
                    host.Shutdown("test end");
                }
            }
        }
    }
}
