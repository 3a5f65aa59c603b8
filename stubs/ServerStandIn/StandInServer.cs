// Plain stand-in for the game's online server, which is not part of the project and is not rebuilt.
// It lets the game's client (BattleSessionSC) connect and run: it approves connections, answers the
// client's name request with its crew id and the names of the players present, relays chat on the
// chat channel (to everyone, or to one player for a whisper), answers server commands with a
// system message, and tells the others when a player leaves. It runs no world: no ships, sectors,
// items or combat.
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace ServerStandIn
{
    public class StandInServer
    {
        // Wire codes of the game: a byte each, the position of the member in the game's enums
        // ClientMessageType, MessageTarget and ChatMessageType.
        const byte nameInfo = 38, chatMessage = 55, chatroomData = 56, nameRequest = 81;
        const byte targetWhisper = 0, targetServerCommand = 7, targetSystem = 6;
        const byte chatIntroduction = 0, chatLoggedOut = 1;
        const int chatChannel = 1;
        // every player is in the game's player faction: the game is co-operative
        const ulong playerFaction = 2;

        class Player
        {
            public NetConnection connection;
            public ushort chatID;
            public byte crewID;
            public string name;
        }

        readonly NetPeer peer;
        readonly List<Player> players = new List<Player>();
        ushort nextChatID = 1;
        byte nextCrewID = 1;

        public StandInServer(string appIdentifier, int port)
        {
            NetPeerConfiguration config = new NetPeerConfiguration(appIdentifier);
            config.Port = port;
            config.AcceptIncomingConnections = true;
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
            peer = new NetPeer(config);
        }

        public void Start()
        {
            peer.Start();
        }

        public void Shutdown()
        {
            peer.Shutdown("server shutdown");
        }

        /// <summary>Handles every message that has arrived.</summary>
        public void Pump()
        {
            NetIncomingMessage msg;
            while ((msg = peer.ReadMessage()) != null)
            {
                switch (msg.MessageType)
                {
                    case NetIncomingMessageType.ConnectionApproval:
                        msg.SenderConnection.Approve();
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        if (msg.ReadByte() == (byte)NetConnectionStatus.Disconnected)
                        {
                            playerLeft(msg.SenderConnection);
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        readData(msg);
                        break;
                }
            }
        }

        void readData(NetIncomingMessage msg)
        {
            Player from = players.Find(p => p.connection == msg.SenderConnection);
            byte type = msg.ReadByte();
            if (type == nameRequest)
            {
                string name = msg.ReadString();
                msg.ReadString(); // guid
                if (from == null)
                {
                    from = new Player { connection = msg.SenderConnection, chatID = nextChatID++, crewID = nextCrewID++ };
                    players.Add(from);
                }
                from.name = name;
                foreach (Player p in players)
                {
                    send(introduction(from), p);
                    if (p != from)
                    {
                        send(introduction(p), from);
                    }
                }
                NetOutgoingMessage info = peer.CreateMessage();
                info.Write(nameInfo);
                info.Write((byte)1);
                info.Write(from.crewID);
                info.Write(from.crewID);
                info.Write((byte)0); // idle
                info.Write(0f);
                info.Write(0f);
                info.Write(playerFaction);
                info.Write(name);
                peer.SendMessage(info, from.connection, NetDeliveryMethod.ReliableOrdered);
            }
            else if (type == chatMessage && from != null)
            {
                byte target = msg.ReadByte();
                if (target == targetServerCommand)
                {
                    int count = msg.ReadByte();
                    string command = count > 0 ? msg.ReadString() : "";
                    send(chat(0, targetSystem, "The command \"" + command + "\" is not available on this server."), from);
                }
                else if (target == targetWhisper)
                {
                    ushort to = msg.ReadUInt16();
                    string text = msg.ReadString();
                    Player p = players.Find(x => x.chatID == to);
                    if (p != null)
                    {
                        send(chat(from.chatID, target, text), p);
                    }
                }
                else
                {
                    string text = msg.ReadString();
                    foreach (Player p in players)
                    {
                        send(chat(from.chatID, target, text), p);
                    }
                }
            }
        }

        void playerLeft(NetConnection connection)
        {
            Player gone = players.Find(p => p.connection == connection);
            if (gone == null)
            {
                return;
            }
            players.Remove(gone);
            foreach (Player p in players)
            {
                NetOutgoingMessage m = peer.CreateMessage();
                m.Write(chatroomData);
                m.Write(chatLoggedOut);
                m.Write(gone.chatID);
                peer.SendMessage(m, p.connection, NetDeliveryMethod.ReliableOrdered, chatChannel);
            }
        }

        NetOutgoingMessage introduction(Player p)
        {
            NetOutgoingMessage m = peer.CreateMessage();
            m.Write(chatroomData);
            m.Write(chatIntroduction);
            m.Write(p.chatID);
            m.Write(p.name);
            return m;
        }

        NetOutgoingMessage chat(ushort source, byte target, string text)
        {
            NetOutgoingMessage m = peer.CreateMessage();
            m.Write(chatMessage);
            m.Write(source);
            m.Write(target);
            m.Write(text);
            return m;
        }

        void send(NetOutgoingMessage m, Player to)
        {
            peer.SendMessage(m, to.connection, NetDeliveryMethod.ReliableOrdered, chatChannel);
        }
    }
}
