/*
 * Runs the client side of a networked battle session: it connects a Lidgren peer to the configured
 * server, turns local input and simulation events into typed messages, and applies the server's
 * messages to ships, stations, crew, missiles, chat and inventory. Each frame, update first
 * settles any mode change the server asked for, then drains incoming traffic through readMessages
 * and readData. It then sends periodic position and state reports and advances local prediction
 * for ships, bullets, animations, crew and missiles, and it calls the base session update last.
 * Game-event handlers are subscribed when the connection reports Connected and removed again in
 * shutDown. Ship art arrives in chunks that are buffered in shared fields until applyAsset decodes
 * them and writes them into the matching ship or station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;

using WaywardExtensions;
using CoOpSpRpG.Static;
using CoOpSpRpG.Actors;
using CoOpSpRpG.Actors.Misc;

namespace CoOpSpRpG
{
    /// <summary>
    /// Client half of the session protocol. Every outgoing message begins with a ClientMessageType
    /// byte followed by fields in a fixed order. readData consumes the fields of each incoming
    /// message in the order they were written, so a read added or removed inside a case shifts
    /// every later field of that message.
    /// </summary>
    public class BattleSessionSC : BattleSession
    {
        List<Ship> hiddenShips = new List<Ship>();
        /// <summary>
        /// Ships whose asset with texID 3 has been applied by applyAsset. Each frame that has a
        /// connection, update calls parseUpdates on every ship in this list. applyAsset checks
        /// Contains first, so a ship appears here at most once.
        /// </summary>
        List<Ship> pixelReady = new List<Ship>();
        /// <summary>
        /// IDs of entities that have received their texID 3 asset. assign_ship and change_turrets
        /// check this list before building a MicroCosm, so an interior is only built for a ship
        /// whose layer data has arrived.
        /// </summary>
        List<ulong> botsReceived = new List<ulong>();

        /// <summary>
        /// Maps a server chat ID to a player name. chatroom_data introduction fills it, and
        /// logged_out removes entries. Whispers, party commands and incoming chat all look names up
        /// here, and they fall back to "not found" or "Unknown" text when an ID is missing.
        /// </summary>
        public Dictionary<ushort, string> playerNames = new Dictionary<ushort, string>();
        /// <summary>
        /// Lidgren peer used for every send and receive. shutDown sets it to null, and update only
        /// reads messages while it is non-null.
        /// </summary>
        NetPeer controlServer;
        /// <summary>
        /// Server connection, assigned when a StatusChanged message reports Connected. Until then
        /// it is null, and update skips every send and every local simulation step that is guarded
        /// by it.
        /// </summary>
        NetConnection connection;
        /// <summary>
        /// Terrain list of the sector currently loaded. It is kept so that, on the next
        /// session_grid, its art sources can be released after the new sector's sources are loaded.
        /// </summary>
        SectorTerrainList terrainSource;
        /// <summary>
        /// Console key chosen by a gunner client_mode message. update uses it to look up and enter
        /// that console when the gunner mode change is applied.
        /// </summary>
        byte consoleIndex;

        //station screen members
        Storage openStorage;

        //logistics info
        public TurretDrop[] logisticsTurretInventory;
        /// <summary>
        /// Turret types the installation offers, rebuilt from the logistics client_mode message
        /// each time it arrives.
        /// </summary>
        public List<TurretType> baseTurrets;

        //station captaining members
        public float hearthCD;
        /// <summary>
        /// goHome and deployPOS only send their server command while the matching cooldown is at or
        /// below zero.
        /// </summary>
        public float deployCD;

        /// <summary>
        /// Mode the client is showing right now. update moves it to syncMode once the screen or
        /// console for the new mode can actually be entered.
        /// </summary>
        ClientMode mode;
        /// <summary>
        /// Mode the server last asked for. update compares it with mode every frame and keeps
        /// retrying the switch until the two match.
        /// </summary>
        ClientMode syncMode = ClientMode.interior;
        /// <summary>
        /// World actor waiting to be uploaded. requestSpawn stores it, an approve_spawn message
        /// with true sends it through sendSpawnData, and sendSpawnData clears it afterwards.
        /// </summary>
        WorldActor spawnDesired;
        /// <summary>
        /// Guards requestSpawn so only one start_spawn request is in flight. spawn_results and
        /// sendSpawnData clear it again.
        /// </summary>
        bool assetSyncRequested;

        /// <summary>
        /// Sensor blips, kept index-aligned with signaturesTimers. ParsePings clears and refills
        /// both lists together, so entry i of one list always belongs to entry i of the other.
        /// </summary>
        public List<Signature> signatures = new List<Signature>();
        public List<float> signaturesTimers = new List<float>();
        public float signatureDuration = 1;

        /// <summary>
        /// Time since the last position report. Interior and navigation modes share it, and each
        /// resets it to zero when it sends, giving about ten reports a second at the 0.1 second
        /// threshold.
        /// </summary>
        float interiorPositionTimer;
        /// <summary>
        /// Time since the last monster count query. A query is sent once it exceeds 0.45 seconds,
        /// so roughly two queries go out per second while inside a ship.
        /// </summary>
        float monsterCountSyncTimer;

        /// <summary>
        /// Docking-active state last reported to the server. update sends agent_turned only when
        /// the ship's value differs from this, so the message goes out once per change rather than
        /// every frame.
        /// </summary>
        bool dockMode;
        /// <summary>
        /// Seconds left to show the dock-available marker after a failed dock attempt.
        /// dock_performed sets it, and update counts it down.
        /// </summary>
        float showDockTimer;
        /// <summary>
        /// Round-robin index into allShips. Each frame exactly one ship at this position gets
        /// massRefresh set.
        /// </summary>
        int oneToRefresh;
        /// <summary>
        /// Round-robin position in the interior module list. It carries over between frames so the
        /// health check resumes where it stopped.
        /// </summary>
        int moduleCheckIndex;
        /// <summary>
        /// IDs listed in the most recent name_info message. Crew entries whose ID is not in it are
        /// removed from the interior.
        /// </summary>
        List<byte> validCrew = new List<byte>();
        /// <summary>
        /// Hashes of ship art already stored on this machine, loaded in netInit. asset_hash uses it
        /// to apply art locally, and applyAsset adds newly decoded hashes.
        /// </summary>
        List<string> hasArt;
        /// <summary>
        /// Art hashes the server announced but this client does not have yet. applyAsset stores
        /// decoded art and removes its hash when the decoded hash matches an entry here.
        /// </summary>
        List<string> waitingArt = new List<string>();
        /// <summary>
        /// Dialogue menu opened by dialogue_popup. When the menu flags removeMe, update sends the
        /// chosen opcode and clears this field.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Key received with the dialogue tree and sent back with the chosen opcode so the server
        /// can match the answer to its conversation.
        /// </summary>
        string dialogueResponseKey;
        /// <summary>
        /// Beam effects currently shown for remote emitters, keyed by the emit-type byte of
        /// beam_data messages.
        /// </summary>
        Dictionary<byte, BeamParticleRev3> visibleBeams = new Dictionary<byte, BeamParticleRev3>();

        /// <summary>
        /// Engine and capacitor readout. gui_data overwrites every field and sets changed so the
        /// display can refresh.
        /// </summary>
        public EngineEnergyReader engineReader = new EngineEnergyReader();
        /// <summary>
        /// Target positions from missile_spots keyed by ID. Entries are overwritten but never
        /// removed here.
        /// </summary>
        public Dictionary<ulong, Vector2> missileTargets = new Dictionary<ulong, Vector2>();

        /// <summary>
        /// Last ID passed to detectTargetLock. status_effects messages that are not about the
        /// player's ship apply to the ship with this ID.
        /// </summary>
        ulong targetID = 0;

        /// <summary>
        /// Storage slot whose price is being set. price_requested sets it, and shopSetPrice reads
        /// it after the player types a value.
        /// </summary>
        int priceSetIndex;

        /// <summary>
        /// Launcher count reported in the latest ship_stats message.
        /// </summary>
        public int readyLaunchers;

        /// <summary>
        /// At most one annotation per grid. map_annotation replaces an older entry for the same
        /// grid before adding the new one.
        /// </summary>
        public List<MapAnnotation> mapAnnotations = new List<MapAnnotation>();

        //server status
        public ulong capacity,
                credits,
                glory,
                gloryMax;
        /// <summary>
        /// progress_info overwrites capacity, credits, glory, gloryMax, pvpRank, lootProgress and
        /// lootGoal together in a single message.
        /// </summary>
        public int pvpRank;
        /// <summary>
        /// Shown divided by ten, with integer division, on the progress bar of the annotation at
        /// the current sector's star position.
        /// </summary>
        public int lootProgress, lootGoal;
        public ulong multiDiscount = 36500;
        /// <summary>
        /// Set true on every progress_info so whatever displays the affixes knows the list was
        /// rebuilt.
        /// </summary>
        public bool newAffixes;
        /// <summary>
        /// Rebuilt from scratch on every progress_info.
        /// </summary>
        public List<EnemyAffix> affixes = new List<EnemyAffix>();
        /// <summary>
        /// Affix names joined with a newline after each name, rebuilt with the list.
        /// </summary>
        public string affixExplainer;

        //dialogue and trade
        public List<NPCAgent> agents;

        /// <summary>
        /// When true, the next crew_spots message snaps other crew straight to their positions
        /// instead of setting interpolation targets. It is set on entering interior mode and
        /// cleared after one crew_spots message is applied.
        /// </summary>
        bool dirtyCrewSpots = true;

        //logistics software
        public Queue<InventoryItem> grabbed = new Queue<InventoryItem>();
        /// <summary>
        /// Item in the delete slot, which inventory_data addresses as the player's inventory length
        /// plus three.
        /// </summary>
        public InventoryItem deleteItem;
        /// <summary>
        /// Faction per transceiver ID, filled by transceiver_info and read when sensors_data builds
        /// its pings.
        /// </summary>
        public Dictionary<ulong, ulong> factionMap = new Dictionary<ulong, ulong>();
        /// <summary>
        /// Chat IDs aboard each transceiver. An entry is removed when transceiver_info reports zero
        /// occupants.
        /// </summary>
        public Dictionary<ulong, List<ushort>> occupancyMap = new Dictionary<ulong, List<ushort>>();

        /// <summary>
        /// Held slot last reported to the server; syncHeld compares against it so the held_item
        /// message is sent only on change.
        /// </summary>
        int heldSlot;
        /// <summary>
        /// Beam hits on other ships by the player's ship, queued by reportBeamHit and sent by
        /// update at most five per frame.
        /// </summary>
        private Queue<CoOpSpRpG.Actors.Misc.BeamHitRecord> BeamHits = new Queue<CoOpSpRpG.Actors.Misc.BeamHitRecord>();

        //asset sync
        ulong syncID;
        /// <summary>
        /// syncID and texID identify the ship or station and the layer of the asset being received.
        /// They are set by start_asset and read by applyAsset.
        /// </summary>
        byte texID;
        /// <summary>
        /// Reassembly buffer for a chunked asset, allocated at its full size by start_asset and
        /// filled by continue_asset. It is set to null for an empty asset or a rejected header.
        /// </summary>
        byte[] pngDat;

        /// <summary>
        /// Clears the inherited paused flag, so a pause request leaves the networked session
        /// running.
        /// </summary>
        public override void pause()
        {
            paused = false;
        }

        #region network stuff

        /// <summary>
        /// Creates the Lidgren peer and starts an asynchronous connect. The connection field stays
        /// null until readMessages sees the Connected status.
        /// </summary>
        public void netInit()
        {
            // Loaded before connecting because asset_hash handling checks this list as soon as
            // ship data starts arriving.
            hasArt = CHARACTER_DATA.artInventory();
            NetPeerConfiguration config = new NetPeerConfiguration(CONFIG.appuid);
            config.Port = 5566; // set to 0 to have the os select a port for us.
            // Lidgren resends an unanswered connection handshake every 5 seconds.
            config.ResendHandshakeInterval = 5;
            // Approval messages are enabled on the peer, but readMessages has no case for that
            // type, so they are read and dropped.
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
            controlServer = new NetPeer(config);
            controlServer.Start();

            // IPAddress.Parse only accepts a literal address and throws on a host name, so
            // CONFIG.serverAddress must be an IP string.
            System.Net.IPEndPoint server = new System.Net.IPEndPoint(IPAddress.Parse(CONFIG.serverAddress), CONFIG.serverPort);
            controlServer.Connect(server);
        }

        /// <summary>
        /// Tears down networking after the base session cleanup. The peer is shut down with a
        /// reason string and the four event handlers added on connect are removed.
        /// </summary>
        public override void shutDown()
        {
            base.shutDown();
            // After this the peer is null, so update stops reading messages and any later send
            // from this class would fail.
            controlServer.Shutdown("session shutdown");
            controlServer = null;
            // Mirrors the four subscriptions made on Connected, so a later session does not
            // receive this session's game events.
            EVENTS.bulletFired -= bulletDetection;
            EVENTS.bulletCreated -= bulletCreated;
            EVENTS.beamFired -= beamDetect;
            EVENTS.targetLocked -= detectTargetLock;
        }

        /// <summary>
        /// Rebuilds the sensor blip lists from a fresh set of pings, choosing a colour from each
        /// ping's type.
        /// </summary>
        public void ParsePings(List<Ping> pings)
        {
            // Both lists are cleared together, so every timer restarts at zero even for a contact
            // that was already showing.
            if (signatures != null)
            {
                signatures.Clear();
                signaturesTimers.Clear();

                // The colour carries over between iterations: a ping whose type is not 0, 1 or 2
                // keeps the previous ping's colour, or red when it is the first ping.
                Color clr = CONFIG.iconRed;

                for (int i = 0; i < pings.Count; i++)
                {
                    switch (pings[i].type)
                    {
                        // Type 0 is cyan when the ping's faction equals the player avatar's
                        // faction and the multiplayer-player colour otherwise, including when
                        // there is no avatar.
                        case 0:
                            if (PLAYER.avatar != null && pings[i].faction == PLAYER.avatar.faction)
                            {
                                clr = CONFIG.iconCyan;
                            }
                            else
                            {
                                clr = CONFIG.iconMpPlayer;
                            }
                            break;
                        case 1:
                            clr = CONFIG.iconRed;
                            break;
                        case 2:
                            clr = CONFIG.iconGrey;
                            break;
                    }

                    // Signature and timer are appended at the same index, which keeps the two
                    // lists aligned.
                    signatures.Add(new Signature(pings[i].grid, pings[i].spot, clr));
                    signaturesTimers.Add(0);
                }
            }
        }

        /// <summary>
        /// Ages every blip by the frame time. Entries are not removed here; ParsePings replaces the
        /// whole list.
        /// </summary>
        public void UpdateSignatures(float elapsed)
        {
            for (int i = 0; i < signaturesTimers.Count; i++)
            {
                signaturesTimers[i] += elapsed;
            }
        }

        /// <summary>
        /// Sends a server invite for the named player. An unknown chat ID does nothing.
        /// </summary>
        public void partyInvite(ushort chatID)
        {
            if (playerNames.ContainsKey(chatID))
            {
                // "invite" is not one of the local chat commands, so commandSubmitted passes it to
                // processServerCommand unchanged.
                commandSubmitted(new string[] { "invite", playerNames[chatID] }, MessageTarget.Global);
            }
        }

        /// <summary>
        /// Kicks a party member by name through the same server-command path. An unknown ID is
        /// ignored.
        /// </summary>
        public void partyKick(ushort chatID)
        {
            if (playerNames.ContainsKey(chatID))
            {
                commandSubmitted(new string[] { "pkick", playerNames[chatID] }, MessageTarget.Global);
            }
        }

        /// <summary>
        /// The second array element is null; processServerCommand still writes two entries and
        /// sends whatever Lidgren writes for a null string.
        /// </summary>
        public void partyLeave()
        {
            commandSubmitted(new string[] { "leave", null }, MessageTarget.Global);
        }

        /// <summary>
        /// Sends the "home" command only while the hearth cooldown is at or below zero.
        /// </summary>
        public void goHome()
        {
            if (hearthCD <= 0)
            {
                commandSubmitted(new string[] { "home", null }, MessageTarget.Global);
            }
        }

        /// <summary>
        /// Sends "pos deploy" only while the deploy cooldown is at or below zero.
        /// </summary>
        public void deployPOS()
        {
            if (deployCD <= 0)
            {
                commandSubmitted(new string[] { "pos", "deploy" }, MessageTarget.Global);
            }
        }

        /// <summary>
        /// Whispers to a known chat ID and echoes the text into local chat, or reports "Player not
        /// found".
        /// </summary>
        public void WhisperById(string message, ushort id)
        {
            if (playerNames.ContainsKey(id))
            {
                chatSubmitted(message, MessageTarget.Whisper, id);
                // The echo is local only; the server copy goes out through chatSubmitted on the
                // line before.
                SCREEN_MANAGER.widgetChat.AddMessage("", "To " + playerNames[id] + ": " + message, MessageTarget.Local);
            }
            else
            {
                SCREEN_MANAGER.widgetChat.AddMessage("Player not found", MessageTarget.Local);
            }
        }

        /// <summary>
        /// Handles slash commands. command[0] picks a case without regard to case, so it must
        /// exist. Chat commands are handled locally and any other word goes to the server as a
        /// command.
        /// </summary>
        public void commandSubmitted(string[] command, MessageTarget target)
        {
            switch (command[0].ToLower())
            {
                case "played":
                    // Formats seconds as days, hours, minutes and seconds. For example 90061
                    // seconds gives 90061/86400 = 1 day, 90061/3600 % 24 = 1 hour, 90061/60 % 60 =
                    // 1 minute and 90061 % 60 = 1 second.
                    SCREEN_MANAGER.widgetChat.AddMessage(string.Format("{0:00}d {1:00}h {2:00}m {3:00}s ",
                        CHARACTER_DATA.playTime / 86400,
                        CHARACTER_DATA.playTime / 3600 % 24,
                        CHARACTER_DATA.playTime / 60 % 60,
                        CHARACTER_DATA.playTime % 60),
                        MessageTarget.System);
                    break;
                case "w":
                case "whisper":
                    // The name after /w is resolved through the party widget. A missing name gives
                    // -1 and falls to the "not found" message.
                    int id = command.Length > 1 ? SCREEN_MANAGER.widgetParty.GetPlayerId(command[1], this) : -1;
                    if (id >= 0)
                    {
                        string message = "";
                        // Words from index 2 are joined with a space before each one, so "/w Bob
                        // hi there" sends " hi there" with a leading space.
                        for (int i = 2; i < command.Length; i++)
                        {
                            message += " " + command[i];
                        }
                        // The whisper is sent first, then the chat widget is pointed at that ID so
                        // later plain input keeps whispering to it, and finally the text is echoed
                        // locally.
                        chatSubmitted(message, MessageTarget.Whisper, (ushort)id);
                        SCREEN_MANAGER.widgetChat.EstabilishWhisper((ushort)id);
                        SCREEN_MANAGER.widgetChat.AddMessage("", "To " + command[1] + ":" + message, MessageTarget.Local);
                    }
                    else
                    {
                        SCREEN_MANAGER.widgetChat.AddMessage("Player not found", MessageTarget.Local);
                    }
                    break;
                case "g":
                case "global":
                    // The channel switches even when no text follows, so "/g" alone only changes
                    // the default channel.
                    SCREEN_MANAGER.widgetChat.SwitchByCommand(MessageTarget.Global);
                    if (command.Length > 1)
                    {
                        string message = "";
                        for (int i = 1; i < command.Length; i++)
                        {
                            message += " " + command[i];
                        }

                        // channelTarget has just been switched, so the message goes to the channel
                        // this command named.
                        chatSubmitted(message, SCREEN_MANAGER.widgetChat.channelTarget);
                    }
                    break;
                case "l":
                case "local":
                    SCREEN_MANAGER.widgetChat.SwitchByCommand(MessageTarget.Local);
                    if (command.Length > 1)
                    {
                        string message = "";
                        for (int i = 1; i < command.Length; i++)
                        {
                            message += " " + command[i];
                        }

                        chatSubmitted(message, SCREEN_MANAGER.widgetChat.channelTarget);
                    }
                    break;
                case "p":
                case "party":
                    SCREEN_MANAGER.widgetChat.SwitchByCommand(MessageTarget.Party);
                    if (command.Length > 1)
                    {
                        string message = "";
                        for (int i = 1; i < command.Length; i++)
                        {
                            message += " " + command[i];
                        }

                        chatSubmitted(message, SCREEN_MANAGER.widgetChat.channelTarget);
                    }
                    break;
                case "r":
                case "reply":
                    // Reply needs a previous whisper ID of zero or more and at least one word.
                    // With no words nothing happens, not even an error message.
                    if (SCREEN_MANAGER.widgetChat.lastWhispId >= 0 && command.Length > 1)
                    {
                        // The last whisperer may have logged out since; logged_out removes their
                        // name, which leads to the "not found" branch.
                        if (playerNames.ContainsKey((ushort)SCREEN_MANAGER.widgetChat.lastWhispId))
                        {
                            string message = "";
                            for (int i = 1; i < command.Length; i++)
                            {
                                message += " " + command[i];
                            }
                            chatSubmitted(message, MessageTarget.Whisper, (ushort)SCREEN_MANAGER.widgetChat.lastWhispId);
                            SCREEN_MANAGER.widgetChat.EstabilishWhisper((ushort)SCREEN_MANAGER.widgetChat.lastWhispId);
                            SCREEN_MANAGER.widgetChat.AddMessage("", "To " + playerNames[(ushort)SCREEN_MANAGER.widgetChat.lastWhispId] + ":" + message, MessageTarget.Local);
                        }
                        else
                        {
                            SCREEN_MANAGER.widgetChat.AddMessage("Player not found", MessageTarget.Local);
                        }
                    }
                    break;
                case "help":
                    SCREEN_MANAGER.widgetChat.AddMessage("/played - played time", MessageTarget.System);
                    SCREEN_MANAGER.widgetChat.AddMessage("/w /whisper name - direct message to [name]", MessageTarget.System);
                    SCREEN_MANAGER.widgetChat.AddMessage("/g - message to global", MessageTarget.System);
                    SCREEN_MANAGER.widgetChat.AddMessage("/l - message to local", MessageTarget.System);
                    SCREEN_MANAGER.widgetChat.AddMessage("/p - message to party", MessageTarget.System);
                    SCREEN_MANAGER.widgetChat.AddMessage("/r - reply to last direct message", MessageTarget.System);
                    break;
                default:
                    // Any word not handled above goes to the server unchanged, including the party
                    // and station commands built elsewhere in this class.
                    processServerCommand(command);
                    break;
            }
        }

        /// <summary>
        /// Sends a server command as a chat_message with target ServerCommand, followed by a word
        /// count and each word as a string.
        /// </summary>
        private void processServerCommand(string[] command)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.chat_message);

            c.Write((byte)MessageTarget.ServerCommand);
            // The word count is written as a byte, so more than 255 words would wrap the count.
            c.Write((byte)command.Length);
            for (int i = 0; i < command.Length; i++)
            {
                c.Write(command[i]);
            }

            // All chat and command traffic shares CONFIG.chatChannel with reliable ordered
            // delivery, so commands arrive in the order they were typed.
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
        }

        /// <summary>
        /// Sends chat text. Whispers add the target chat ID between the channel byte and the text;
        /// every other channel writes the text right after the channel byte.
        /// </summary>
        public void chatSubmitted(string text, MessageTarget target, ushort targetID = 0)
        {
            if (target == MessageTarget.Whisper)
            {
                NetOutgoingMessage c = controlServer.CreateMessage();
                c.Write((byte)ClientMessageType.chat_message);
                c.Write((byte)target);
                c.Write(targetID);
                c.Write(text);
                controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
            }
            else
            {
                NetOutgoingMessage c = controlServer.CreateMessage();
                c.Write((byte)ClientMessageType.chat_message);
                c.Write((byte)target);
                c.Write(text);
                controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
            }
        }
        /// <summary>
        /// First step of a two-step confirmation: accepting the capture prompt opens a second
        /// warning prompt, and only accepting that one sends the request.
        /// </summary>
        private void acceptCapture(object sender)
        {
            SCREEN_MANAGER.widgetPrompt.OpenPrompt("Warning - This will replace your current station. Are you sure?", acceptCapture2, declineCapture);
        }
        /// <summary>
        /// Sends the bare station_capture request after the second confirmation.
        /// </summary>
        private void acceptCapture2(object sender)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.station_capture);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
        }
        /// <summary>
        /// Declining either capture prompt sends nothing.
        /// </summary>
        private void declineCapture(object sender)
        {
        }

        /// <summary>
        /// Answers a party invite with true. The server is not told which invite; the reply applies
        /// to whichever it last sent.
        /// </summary>
        private void acceptParty(object sender)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.party_invite);
            c.Write(true);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
        }

        /// <summary>
        /// Answers a party invite with false. It is also called directly for invites from unknown
        /// chat IDs.
        /// </summary>
        private void declinetParty(object sender)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.party_invite);
            c.Write(false);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);
        }

        public void shopBuy(int slot)
        {
            //handled by overlay
        }

        /// <summary>
        /// Prompt callback that turns typed text into a price. The text is scaled by the credit
        /// divider, sent as set_price, and mirrored into the open storage's price table for slot
        /// priceSetIndex.
        /// </summary>
        private void shopSetPrice(object val)
        {
            try
            {
                // Before parsing, the slot's local price is set to int.MaxValue. If the input is
                // rejected, the slot keeps that value locally.
                if (PLAYER.currentStorage != null && PLAYER.currentStorage.slotCount > priceSetIndex)
                {
                    if (PLAYER.currentStorage.prices == null)
                    {
                        PLAYER.currentStorage.prices = new int[PLAYER.currentStorage.slotCount];
                    }
                    PLAYER.currentStorage.prices[priceSetIndex] = int.MaxValue;
                }

                //convert value to ushort
                string t = val as string;
                float value = 0;
                if (float.TryParse(t, out value))
                {
                    // The text is parsed as a float and multiplied by the credit divider; for
                    // example "2.5" with a divider of 100 gives 250.
                    value *= (float)SCREEN_MANAGER.creditDividor;
                    // The cast truncates toward zero, so 2.499 with a divider of 100 becomes 249.
                    int total = (int)value;
                    //send request
                    NetOutgoingMessage I = controlServer.CreateMessage();
                    I.Write((byte)ClientMessageType.set_price);
                    I.Write(total);
                    controlServer.SendMessage(I, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.chatChannel);

                    if (PLAYER.currentStorage != null && PLAYER.currentStorage.slotCount > priceSetIndex)
                    {
                        if (PLAYER.currentStorage.prices == null)
                        {
                            PLAYER.currentStorage.prices = new int[PLAYER.currentStorage.slotCount];
                        }
                        PLAYER.currentStorage.prices[priceSetIndex] = total;
                    }
                }
                else
                {
                    // Non-numeric input sends nothing.
                    SCREEN_MANAGER.alerts.Enqueue("Invalid input");
                }
            }
            catch
            {
                // Any exception while updating the price table or sending also ends in the same
                // "Invalid input" alert.
                SCREEN_MANAGER.alerts.Enqueue("Invalid input");
            }
        }

        /// <summary>
        /// Moves a single slot. The layout is: normal-transfer flag true, transfer-all flag false,
        /// the slot as an int, then the direction flag.
        /// </summary>
        public void inventoryTransfer(bool fromStorage, int slot)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.inventory_transfer);
            c.Write(true); //normal transfer
            c.Write(false); //not toInventory
            c.Write(slot);
            c.Write(fromStorage);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
        }

        /// <summary>
        /// Same message as inventoryTransfer, but the second flag is true and is followed only by
        /// the direction flag instead of a slot.
        /// </summary>
        public void inventoryTransferAll(bool toInventory)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.inventory_transfer);
            c.Write(true); //normal transfer
            c.Write(true); //is transferall
            c.Write(toInventory);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
        }

        /// <summary>
        /// Asks the server to open cargo. The reply arrives as open_cargo, so the open storage is
        /// cleared until then.
        /// </summary>
        public void inventoryOpened()
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.cargo_request);
            c.Write(true);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
            openStorage = null;
        }

        /// <summary>
        /// Tells the server cargo is closed and forgets the open storage and any queued grabbed
        /// items.
        /// </summary>
        public void inventoryClosed()
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.cargo_request);
            c.Write(false);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
            openStorage = null;
            grabbed.Clear();
        }

        /// <summary>
        /// Interactive pickup: the first flag false marks an interact request, then the split flag,
        /// true for pickup, the storage flag and the slot as a byte.
        /// </summary>
        public void inventoryPickup(bool storage, bool splitModifier, int slot)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.inventory_transfer);
            c.Write(false); //interact request
            c.Write(splitModifier);
            c.Write(true); //pickup operation
            c.Write(storage);
            // The slot is cast to a byte, so slots above 255 wrap around.
            c.Write((byte)slot);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
        }

        /// <summary>
        /// Identical layout to inventoryPickup, with the third flag false for a drop.
        /// </summary>
        public void inventoryDrop(bool storage, bool splitModifier, int slot)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.inventory_transfer);
            c.Write(false); //interact request
            c.Write(splitModifier);
            c.Write(false); //drop operation
            c.Write(storage);
            c.Write((byte)slot);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered, CONFIG.itemChannel);
        }

        /// <summary>
        /// Sent unreliably; the ammo reset arrives from the server as a reload_guns message.
        /// </summary>
        public void reloadGuns()
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.reload_guns);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Subtracts credits locally, clamping at zero, but reports the full requested amount to
        /// the server; for example spending 500 with 300 credits leaves 0 locally and sends 500.
        /// </summary>
        public void spendCredits(ulong amount)
        {
            if (amount > credits)
            {
                credits = 0;
            }
            else
            {
                credits -= amount;
            }

            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.credits_used);
            c.Write(amount);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Reports a bullet impact: hit ID, turret type as a ushort, position and both rotations,
        /// sent reliably but unordered.
        /// </summary>
        public void bulletHitReport(TurretType type, ulong hit, Vector2 bulletLoc, float rotation, float shipRotation)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.bullet_hit);
            c.Write(hit);
            c.Write((ushort)type);
            c.Write(bulletLoc.X);
            c.Write(bulletLoc.Y);
            c.Write(rotation);
            c.Write(shipRotation);

            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Takes no action; beam hits are queued by reportBeamHit and sent from update through
        /// sendBeamHit.
        /// </summary>
        public void beamHitReport(TurretType type, ulong hit, Vector2 bulletLoc, float rotation)
        {
        }

        /// <summary>
        /// Event handler for a shot fired by a local turret. It sends the turret's slot, then
        /// either the beam aim or the full bullet state, and then moves the bullet into the
        /// networked bullet list.
        /// </summary>
        private void bulletDetection(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.shot_spawned);

            ushort index;
            // Finds the turret's slot index by reference in the firing ship's turret array and
            // writes it as a ushort.
            for (index = 0; index < ship.turrets.Length; index++)
            {
                if (ship.turrets[index] == turret)
                {
                    c.Write(index);
                    break;
                }
            }
            // Beams send only the aim point; bullets send turret angle, position, velocity and
            // aim.
            c.Write(isBeam);
            if (isBeam)
            {
                c.Write(aim.X);
                c.Write(aim.Y);
            }
            else
            {
                c.Write(turret.rotationAngle);
                c.Write(bullet.position.X);
                c.Write(bullet.position.Y);
                c.Write(bullet.velocity.X);
                c.Write(bullet.velocity.Y);
                c.Write(bullet.aim.X);
                c.Write(bullet.aim.Y);
            }

            controlServer.SendMessage(c, connection, NetDeliveryMethod.Unreliable);

            // Moving the bullet to netBullets means updateBullets collides it with doCollision
            // instead of the local testCollision and weapon-effect path.
            myBullets.Remove(bullet);
            netBullets.Add(bullet);
        }
        /// <summary>
        /// Event handler for a bullet that was created without a turret shot. It sends type, source
        /// faction, position and velocity, and moves the bullet into the networked list in the same
        /// way.
        /// </summary>
        public void bulletCreated(Bullet bullet)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.bullet_created);

            c.Write((ushort)bullet.type);
            c.Write(bullet.sourceFaction);
            c.Write(bullet.position.X);
            c.Write(bullet.position.Y);
            c.Write(bullet.velocity.X);
            c.Write(bullet.velocity.Y);

            controlServer.SendMessage(c, connection, NetDeliveryMethod.Unreliable);

            myBullets.Remove(bullet);
            netBullets.Add(bullet);
        }

        /// <summary>
        /// Event handler for beam geometry: direction, emitter index, end point, and a hit flag
        /// followed by the hit ship's ID only when a ship was hit.
        /// </summary>
        private void beamDetect(byte direction, byte index, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.beam_data);

            c.Write(direction);
            c.Write(index);
            c.Write(end.X);
            c.Write(end.Y);
            c.Write(hit != null);
            if (hit != null)
            {
                c.Write(hit.id);
            }

            controlServer.SendMessage(c, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Queues a beam hit for sending. Nothing is queued if any of hit, origin or particle is
        /// null, or if the origin is not the player's current ship.
        /// </summary>
        public void reportBeamHit(byte direction, byte emitterIndex, int startIndex, int hitIndex, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
            if (hit == null || origin == null || particle == null) { return; }

            if (origin != PLAYER.currentShip) { return; }
            BeamHits.Enqueue(new CoOpSpRpG.Actors.Misc.BeamHitRecord(direction, emitterIndex, startIndex, hitIndex, origin, hit, particle));
        }

        /// <summary>
        /// Writes one queued hit record. The record is passed by ref to avoid copying it; its
        /// fields are only read.
        /// </summary>
        void sendBeamHit(ref CoOpSpRpG.Actors.Misc.BeamHitRecord hitRecord)
        {
            NetOutgoingMessage e = controlServer.CreateMessage();
            e.Write((byte)ClientMessageType.beam_hit);

            e.Write(hitRecord.direction);
            e.Write(hitRecord.emitterIndex);
            e.Write(hitRecord.instigatorID);
            e.Write(hitRecord.hitID);
            e.Write(hitRecord.startIndex);
            e.Write(hitRecord.hitIndex);

            controlServer.SendMessage(e, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Sends the avatar's held slot when it differs from the last value sent. Without an avatar
        /// nothing is sent.
        /// </summary>
        void syncHeld()
        {
            if (PLAYER.avatar != null && PLAYER.avatar.heldSlot != heldSlot)
            {
                heldSlot = PLAYER.avatar.heldSlot;

                NetOutgoingMessage m = controlServer.CreateMessage();
                m.Write((byte)ClientMessageType.held_item);
                m.Write(PLAYER.avatar.heldSlot);
                controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// Event handler for a target lock. It remembers the ID for status effects and sends it
        /// with sequenced delivery, so an older lock that arrives late is dropped.
        /// </summary>
        public void detectTargetLock(ulong id)
        {
            targetID = id;

            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.target_locked);
            c.Write(id);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableSequenced);
        }

        /// <summary>
        /// Reports one turret for a slot. The trailing false tells the reader no inventory index
        /// follows.
        /// </summary>
        public void sendTurret(ulong id, TurretType type, int index)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.agent_spawning);

            c.Write(id);
            c.Write(index);
            c.Write((ushort)type);
            c.Write(false);//not an inventory index

            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Same as sendTurret, but the true flag is followed by the inventory index the turret
        /// comes from.
        /// </summary>
        public void sendTurret(ulong id, TurretType type, int index, int inventoryIndex)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.agent_spawning);
            c.Write(id);
            c.Write(index);
            c.Write((ushort)type);
            c.Write(true); //inventory index to be used
            c.Write(inventoryIndex);

            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Reports a whole turret list: ship ID, count as an int, then each type as a ushort. It
        /// uses the same message type as the single-turret overloads.
        /// </summary>
        public void sendTurrets(ulong id, TurretType[] turrets)
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.agent_spawning);
            c.Write(id);
            c.Write(turrets.Length);
            for (int i = 0; i < turrets.Length; i++)
            {
                c.Write((ushort)turrets[i]);
            }

            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Remembers the design to upload and asks the server to start a spawn. Only the first call
        /// before a reply sends start_spawn; later calls just replace the stored design.
        /// </summary>
        public void requestSpawn(WorldActor w)
        {
            spawnDesired = w;
            //send request
            if (!assetSyncRequested)
            {
                assetSyncRequested = true;
                NetOutgoingMessage m = controlServer.CreateMessage();
                m.Write((byte)ClientMessageType.start_spawn);
                controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// Cost query with request kind 0 for scrapping.
        /// </summary>
        public void requestScrap(ulong id)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.cost_query);
            //scrap is 0
            m.Write((byte)0);
            m.Write(id);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Cost query with request kind 1 for repair; the ID layout is the same as requestScrap.
        /// </summary>
        public void requestRepair(ulong id)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.cost_query);
            //repair is 1
            m.Write((byte)1);
            m.Write(id);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Asks the server to restock the entity with this ID.
        /// </summary>
        public void requestRestock(ulong id)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.request_restock);
            m.Write(id);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Activates the held skill item at a target. PLAYER.avatar and its heldItem must both be
        /// set.
        /// </summary>
        public void itemActivation(Vector2 target, byte[] payload = null)
        {
            // The held slot is synced first, so the server has the current slot before the
            // activation that depends on it.
            syncHeld();

            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.item_activation);
            m.Write(true); //is skill-based item
            m.Write(PLAYER.avatar.heldItem.skillID);
            m.Write(PLAYER.avatar.position.X);
            m.Write(PLAYER.avatar.position.Y);
            m.Write(target.X);
            m.Write(target.Y);
            // An optional payload follows as a flag, an int length and then one byte per entry;
            // with no payload only the false flag is written.
            m.Write(payload != null);
            if (payload != null)
            {
                m.Write(payload.Length);
                for (int i = 0; i < payload.Length; i++)
                {
                    m.Write(payload[i]);
                }
            }

            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Activates an item by inventory slot; the first flag false tells the reader a slot
        /// follows instead of a skill.
        /// </summary>
        public void itemActivation(int slot)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.item_activation);
            m.Write(false); //is in slot
            m.Write(slot);

            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Sends a system spell activation from the player's own ship. It locates the spell by
        /// console key and system index and sends those two bytes with the data.
        /// </summary>
        public override void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell)
        {
            if (ship == null) { return; }
            if (ship != PLAYER.currentShip) { return; }

            // Consoles are searched in dictionary key order and systems in array order; the first
            // slot holding this exact spell object is used.
            foreach (byte key in ship.consoles.Keys)
            {
                Console c = ship.consoles[key];
                if (c.systems != null)
                {
                    for (byte i = 0; i < c.systems.Length; i++)
                    {
                        if (c.systems[i] == spell)
                        {
                            NetOutgoingMessage m = controlServer.CreateMessage();
                            m.Write((byte)ClientMessageType.system_activation);
                            m.Write(key);
                            m.Write(i);
                            // The length is written as an int before the bytes, so the reader can
                            // size the payload.
                            m.Write(data.Length);
                            m.Write(data);

                            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);

                            // Returning here sends at most one message even if the same spell sits
                            // in several slots; a spell that is not found sends nothing.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sent unreliably, so a lost start or stop is corrected only by later ship_stats boost
        /// stages.
        /// </summary>
        public void sendTravelDrive(bool starting)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.travel_drive);
            m.Write(starting);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Sends the docking mode toggle through agent_turned, with true as the first flag marking
        /// dock mode.
        /// </summary>
        public void sendDockMode(bool mode)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.agent_turned);
            m.Write(true); //dock mode
            m.Write(mode); //mode
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// First flag false selects a dock or undock attempt, and the second flag true asks to
        /// dock; the outcome comes back as dock_performed.
        /// </summary>
        public void sendDockAttempt()
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.agent_turned);
            m.Write(false); //undock
            m.Write(true); //dock
            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Same layout as sendDockAttempt with the second flag false, which asks to undock.
        /// </summary>
        public void sendUndockAttempt()
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.agent_turned);
            m.Write(false); //undock
            m.Write(false); //dock
            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Sends the missile launch request through the agent_struck message type.
        /// </summary>
        public void sendMissileLaunch(ulong targetID, bool launchAll)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.agent_struck);
            m.Write(targetID); //target
            m.Write(launchAll); //launches oll missiles
            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// Sends the requested grid coordinates as two ints, unreliably.
        /// </summary>
        public void requestTeleport(Point dest)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.warp_request);
            m.Write(dest.X);
            m.Write(dest.Y);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
        }

        /// <summary>
        /// state_toggle kind 0 carries the interior lighting mode as a byte; the server's answer
        /// comes back through the same kind in readData.
        /// </summary>
        public void sendInteriorLightMode(InteriorLightType mode)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.state_toggle);
            m.Write((byte)0); //interrior mode toggle
            m.Write((byte)mode);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Opens a conversation by agent name; the false flag marks a request rather than an
        /// answer, which update sends with true.
        /// </summary>
        public void requestConversation(string agentName)
        {
            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.dialogue_select);
            m.Write(false);
            m.Write(agentName);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
        }


        #endregion

        /// <summary>
        /// Per-frame driver. The order is: answer a closed dialogue, apply a pending mode change,
        /// read network messages, send periodic reports, predict ships and bullets, apply
        /// mode-specific logic, and finally run the base update.
        /// </summary>
        public override void update(float elapsed)
        {
            //make sure console art always shows, on client this will go away if it ever gets this far
            PLAYER.debugMode = false;
            CONFIG.debugGuns = false;
            CONFIG.debugDesign = false;

            // The dialogue menu sets removeMe when it closes. The answer key and chosen opcode are
            // then sent once and the menu reference is dropped.
            if (dialogue != null && dialogue.removeMe)
            {
                NetOutgoingMessage m = controlServer.CreateMessage();
                m.Write((byte)ClientMessageType.dialogue_select);
                m.Write(true);
                m.Write(dialogueResponseKey);
                m.Write(dialogue.opcode);
                controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
                dialogue = null;
            }

            // Mode changes are driven by syncMode from client_mode messages. Most branches set
            // mode only after the screen or console is entered, so a change that cannot happen yet
            // is retried next frame.
            if (mode != syncMode)
            {
                switch (syncMode)
                {
                    // Entering interior waits until the interior cosm and the avatar both exist,
                    // which can take several frames after the mode message.
                    case ClientMode.interior:
                        if (PROCESS_REGISTER.multi_cosm != null && PLAYER.avatar != null)
                        {
                            dirtyCrewSpots = true; //this means the bodies of other crew should be set to their replicated values
                            SCREEN_MANAGER.goto_screen("Ship Navigation");
                            // Marks the mode as applied only after the screen change, so until
                            // then this branch runs again every frame.
                            mode = syncMode;
                        }
                        break;
                    // Every ship is flagged so its next ship_position snaps straight to the server
                    // position instead of rubber-banding from a stale one.
                    case ClientMode.navigation:
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        if (PLAYER.currentShip != null && PLAYER.currentShip.consoles != null && PLAYER.currentShip.consoles.ContainsKey(0))
                        {
                            PLAYER.goInside = false;
                            // Console 0 is used for piloting. Its view range is raised to 20000
                            // before it is used, and the switch waits until the ship has that
                            // console.
                            PLAYER.currentShip.consoles[0].viewRange = 20000;
                            PLAYER.currentShip.consoles[0].tryUse(PLAYER.avatar);
                            mode = syncMode;
                        }
                        break;
                    // Gunner mode enters the console chosen by consoleIndex from the client_mode
                    // message, with the same rubber reset and view range as navigation.
                    case ClientMode.gunner:
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        if (PLAYER.currentShip != null && PLAYER.currentShip.consoles != null && PLAYER.currentShip.consoles.ContainsKey(consoleIndex))
                        {
                            PLAYER.goInside = false;
                            PLAYER.currentShip.consoles[consoleIndex].viewRange = 20000;
                            PLAYER.currentShip.consoles[consoleIndex].tryUse(PLAYER.avatar);
                            mode = syncMode;
                        }
                        break;
                    // Logistics switches screens without waiting for any ship or console.
                    case ClientMode.logistics:
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        PLAYER.goInside = false;
                        SCREEN_MANAGER.goto_screen("logistics");
                        mode = syncMode;
                        break;
                    // Inventory is opened as an overlay on top of interior rather than as a mode
                    // of its own: syncMode goes back to interior and mode is not changed.
                    case ClientMode.inventory:
                        if (SCREEN_MANAGER.popupOverlay == null)
                        {
                            SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, StorageAuthority.full);
                        }
                        // If mode was already interior, the two now match and no further change
                        // runs next frame.
                        syncMode = ClientMode.interior;
                        break;
                    // Any other mode, including eva once set, goes to the multiplayer view screen.
                    default:
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        SCREEN_MANAGER.goto_screen("mpview");
                        mode = syncMode;
                        break;
                }
            }


            // Messages are read before any sends so that replies and state changes from this
            // frame's traffic are used below.
            if (controlServer != null)
            {
                readMessages();
            }
            // Everything below needs a live connection; before Connected the client only reads
            // messages and runs the base update.
            if (connection != null)
            {
                // While inside a ship, the avatar's position, rotation and pointing are sent about
                // ten times a second, tagged with the ship ID.
                if (mode == ClientMode.interior)
                {
                    if (PLAYER.avatar != null && PLAYER.currentShip != null && PROCESS_REGISTER.multi_cosm != null)
                    {
                        interiorPositionTimer += elapsed;
                        if (interiorPositionTimer >= 0.1)
                        {
                            interiorPositionTimer = 0;
                            NetOutgoingMessage c = controlServer.CreateMessage();
                            c.Write((byte)ClientMessageType.crew_interior);
                            c.Write(PLAYER.avatar.position.X);
                            c.Write(PLAYER.avatar.position.Y);
                            c.Write(PLAYER.avatar.rotation);
                            c.Write(PLAYER.avatar.bodyPointing);
                            c.Write(PLAYER.currentShip.id);
                            // UnreliableSequenced drops a report that arrives after a newer one,
                            // so only the latest position is applied.
                            controlServer.SendMessage(c, connection, NetDeliveryMethod.UnreliableSequenced);
                        }
                        if (PROCESS_REGISTER.multi_cosm != null)
                        {
                            // The local monster count is sent every 0.45 seconds; the server can
                            // answer with monster_types when its list differs.
                            monsterCountSyncTimer += elapsed;
                            if (monsterCountSyncTimer > 0.45f)
                            {
                                monsterCountSyncTimer = 0;
                                NetOutgoingMessage m = controlServer.CreateMessage();
                                m.Write((byte)ClientMessageType.monster_count_query);
                                m.Write(PROCESS_REGISTER.multi_cosm.monsters.Count);
                                controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
                            }
                        }
                    }
                }
                // While piloting, the ship's position, velocity, rotation and an engines-on flag
                // are sent about ten times a second, sharing the interior timer.
                if (mode == ClientMode.navigation)
                {
                    if (PLAYER.currentShip != null)
                    {
                        interiorPositionTimer += elapsed;
                        if (interiorPositionTimer >= 0.1)
                        {
                            interiorPositionTimer = 0;
                            NetOutgoingMessage c = controlServer.CreateMessage();
                            c.Write((byte)ClientMessageType.ship_position);
                            c.Write(PLAYER.currentShip.position.X);
                            c.Write(PLAYER.currentShip.position.Y);
                            c.Write(PLAYER.currentShip.velocity.X);
                            c.Write(PLAYER.currentShip.velocity.Y);
                            c.Write(PLAYER.currentShip.rotationAngle);
                            c.Write(PLAYER.currentShip.rotationVelocity);
                            // Engines count as on when the ship has an engine animation and the
                            // first one has spooled above zero.
                            c.Write(PLAYER.currentShip.engineAnims.Count > 0 && PLAYER.currentShip.engineAnims.First().spooled > 0);
                            controlServer.SendMessage(c, connection, NetDeliveryMethod.UnreliableSequenced);
                        }
                        // The docking toggle is compared against the last value sent, so the
                        // message goes out once per change.
                        if (dockMode != PLAYER.currentShip.dockingActive)
                        {
                            dockMode = PLAYER.currentShip.dockingActive;
                            //send update
                            NetOutgoingMessage c = controlServer.CreateMessage();
                            c.Write((byte)ClientMessageType.agent_turned);
                            c.Write(true); //dock mode
                            c.Write(PLAYER.currentShip.dockingActive);
                            controlServer.SendMessage(c, connection, NetDeliveryMethod.Unreliable);
                        }
                    }
                }

                //send out shot reports
                int beamSyncBSs = 0;
                // Records beyond five stay queued for later frames in arrival order; at 60 frames
                // a second this caps beam-hit messages at 300 per second.
                while (BeamHits.Count > 0 && beamSyncBSs < 5) //at most replicate finishing many beams per frame
                {
                    CoOpSpRpG.Actors.Misc.BeamHitRecord b = BeamHits.Dequeue();
                    sendBeamHit(ref b);
                    beamSyncBSs++;
                }

                //mod activation updates (syncing spell animation)
                if (PROCESS_REGISTER.multi_cosm != null && PLAYER.avatar != null)
                {
                    // All queued module activations are drained every frame, but only the player's
                    // own are sent; activations by other crew are discarded.
                    ModuleActivationUpdate a;
                    while (PROCESS_REGISTER.multi_cosm.publisher.activations.TryDequeue(out a))
                    {
                        // The message carries the avatar's current position and the activation's
                        // target; the false flag marks it as not a shot.
                        if (a.crew == PLAYER.avatar)
                        {
                            NetOutgoingMessage m = controlServer.CreateMessage();
                            m.Write((byte)ClientMessageType.crew_spell);
                            m.Write(false); //not shot
                            m.Write(PLAYER.avatar.position.X);
                            m.Write(PLAYER.avatar.position.Y);
                            m.Write(a.target.X);
                            m.Write(a.target.Y);
                            controlServer.SendMessage(m, connection, NetDeliveryMethod.Unreliable);
                        }
                    }
                }

                // Advances the round-robin index and wraps it; with three ships the refreshed ship
                // goes 1, 2, 0, 1 and so on. With no ships it stays 0.
                oneToRefresh++;
                if (oneToRefresh >= allShips.Values.Count)
                {
                    oneToRefresh = 0;
                }
                int s = 0;
                // Every ship runs this loop, but the player's ship in navigation mode skips the
                // prediction block because its own physics runs later.
                foreach (Ship ship in allShips.Values)
                {
                    if (s == oneToRefresh)
                    {
                        ship.massRefresh = true;
                    }
                    s++;
                    // Ships that are not driven locally are moved from server data by prediction
                    // here.
                    if (mode != ClientMode.navigation || ship != PLAYER.currentShip)
                    {
                        // A docked ship follows its parent instead of its own velocity.
                        if (ship.dockedAt != null)
                        {
                            // Only an exact Station parent zeroes the child's velocity; a ship
                            // docked to another ship keeps its velocity values while its position
                            // is overwritten below.
                            if (ship.dockedAt.GetType() == typeof(Station))
                            {
                                ship.velocity = Vector2.Zero;
                                ship.rotationVelocity = 0;
                            }
                            // The stored dock offset is rotated by the parent's angle around the
                            // parent's art origin; for example, an offset of (50,0) with origin
                            // (10,0) and parent rotation π/2 puts the child 40 units along the
                            // parent's rotated x axis from its position.
                            ship.rotationAngle = ship.dockedAt.rotationAngle + ship.dockRot;
                            Matrix rotor = Matrix.CreateRotationZ(ship.dockedAt.rotationAngle);
                            ship.position = Vector2.Transform(ship.dockOffset - ship.dockedAt.artOrigin, rotor) + ship.dockedAt.position;
                        }
                        else
                        {
                            // After a ship_position message, the ship moves at rubberVelocity for
                            // rubberDuration seconds to reach the predicted point, and then falls
                            // back to plain velocity.
                            if (ship.rubberDuration > 0)
                            {
                                // When less rubber time is left than this frame, only the
                                // remainder is applied, so the ship lands exactly on the predicted
                                // point instead of overshooting.
                                if (ship.rubberDuration < elapsed)
                                {
                                    ship.position += ship.rubberVelocity * ship.rubberDuration;
                                    ship.rubberDuration = 0;
                                }
                                else
                                {
                                    ship.position += ship.rubberVelocity * elapsed;
                                    ship.rubberDuration -= elapsed;
                                }
                            }
                            else
                            {
                                // Without a rubber band pending, the ship dead-reckons on its last
                                // known velocity.
                                ship.position += ship.velocity * elapsed;
                            }
                            // The heading turns toward the server's rotation the short way round,
                            // because the difference is wrapped first.
                            float rotationDif = ship.rotationOnServer - ship.rotationAngle;
                            rotationDif = UTILITIES.wrapRotationDelta(rotationDif);

                            // Each frame takes a fraction 3×elapsed of the remaining difference;
                            // at 60 frames a second that is 0.05, so a 0.4 radian gap first closes
                            // by 0.02.
                            rotationDif = MathHelper.Lerp(0, rotationDif, MathHelper.Clamp(3f * elapsed, 0f, 1f));

                            // The step is also capped at CONFIG.maxRotation×elapsed, so large gaps
                            // turn at no more than the configured rate; the sign keeps the
                            // direction.
                            rotationDif = Math.Sign(rotationDif) * Math.Min(CONFIG.maxRotation * elapsed, Math.Abs(rotationDif));

                            ship.rotationAngle += rotationDif;

                            // The angle is wrapped back into the range −π to π after the step.
                            ship.rotationAngle = MathHelper.WrapAngle(ship.rotationAngle);
                        }

                        // The hitbox is recomputed after moving, because bullet and missile tests
                        // later this frame use bBox.
                        ship.findHitbox();
                        ship.updateIcon(elapsed);

                        // Turret translations are refreshed so shots and drawing use the moved
                        // hull; turrets without a ship are skipped.
                        if (ship.turrets != null)
                        {
                            foreach (Turret turret in ship.turrets)
                            {
                                if (turret != null && turret.ship != null)
                                {
                                    turret.findTranslation();
                                }
                            }
                        }

                        ship.stepAnims(elapsed, this);
                    }
                    // Pixel changes the ship produced locally are forwarded to the server as
                    // tile_update messages. The queue is drained for every ship, including the
                    // player's ship in navigation mode.
                    SpriteUpdate upd;
                    while (ship.publisher.toMicroCosm.TryDequeue(out upd))
                    {
                        NetOutgoingMessage c = controlServer.CreateMessage();
                        c.Write((byte)ClientMessageType.tile_update);
                        c.Write(ship.id);
                        // The update count is written as a ushort, so a single SpriteUpdate
                        // carries at most 65535 pixel changes on the wire.
                        c.Write((ushort)upd.updates.Count);
                        foreach (PixelUpdate i in upd.updates)
                        {
                            c.Write(i.startIndex);
                            c.Write(i.isTop);
                            c.Write(i.isDamage);
                            c.Write(i.val);
                        }
                        controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableOrdered);
                    }
                }
                // Ships whose layer data has arrived apply any pending pixel updates each frame.
                foreach (Ship ship in pixelReady)
                {
                    ship.parseUpdates(this);
                }

                // The player's own ship is simulated locally only while a console is in use, which
                // is when the server expects it to send positions.
                if (mode == ClientMode.navigation)
                {
                    if (PLAYER.currentShip != null && PLAYER.currentConsole != null)
                    {
                        PLAYER.currentShip.mandatoryUpdate(elapsed, this);

                        // Rocks are only bounced off while the boost stage is below 3; rocks found
                        // near the ship's box are each given a bounce check.
                        if (PLAYER.currentShip.boostStage < 3)
                        {
                            //do rock bouncing
                            terrain.GetItems(PLAYER.currentShip.bBox, ref rocks);

                            for (int j = 0; j < rocks.Count; j++)
                            {
                                rocks[j].doPainlessBounce(PLAYER.currentShip);
                            }
                        }

                        // Energy spent by each turret this frame is summed from its queue and
                        // reported once per turret, with the slot written as a ushort.
                        if (PLAYER.currentShip.turrets != null)
                        {
                            for (ushort i = 0; i < PLAYER.currentShip.turrets.Length; i++)
                            {
                                if (PLAYER.currentShip.turrets[i] != null)
                                {
                                    float spent = 0;
                                    float localS;
                                    while (PLAYER.currentShip.turrets[i].energyUsed.TryDequeue(out localS))
                                    {
                                        spent += localS;
                                    }
                                    // Turrets that spent nothing send no message.
                                    if (spent > 0)
                                    {
                                        NetOutgoingMessage c = controlServer.CreateMessage();
                                        c.Write((byte)ClientMessageType.turret_energy);
                                        c.Write(i);
                                        c.Write(spent);
                                        controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
                                    }
                                }
                            }
                        }
                        // After a failed dock, both dock-available slots show the ship's first
                        // docking spot for 0.6 seconds and are then cleared.
                        if (showDockTimer > 0)
                        {
                            PLAYER.currentShip.dockAvailable[0] = PLAYER.currentShip.docking.First();
                            PLAYER.currentShip.dockAvailable[1] = PLAYER.currentShip.docking.First();

                            showDockTimer -= elapsed;
                        }
                        else
                        {
                            PLAYER.currentShip.dockAvailable[0] = null;
                            PLAYER.currentShip.dockAvailable[1] = null;
                        }
                    }
                }
                else if (mode == ClientMode.gunner)
                {
                    // Gunners do not run ship physics; they reset temporary values, check the cosm
                    // and update only the console and floating text.
                    if (PLAYER.currentShip != null && PLAYER.currentConsole != null)
                    {
                        PLAYER.currentShip.resetTempValues();
                        PLAYER.currentShip.checkCosm();

                        PLAYER.currentConsole.update(elapsed, this);
                        PLAYER.currentShip.updateFloatyText();

                        // Turret energy is reported the same way as in navigation mode.
                        if (PLAYER.currentShip.turrets != null)
                        {
                            for (ushort i = 0; i < PLAYER.currentShip.turrets.Length; i++)
                            {
                                if (PLAYER.currentShip.turrets[i] != null)
                                {
                                    float spent = 0;
                                    float localS;
                                    while (PLAYER.currentShip.turrets[i].energyUsed.TryDequeue(out localS))
                                    {
                                        spent += localS;
                                    }
                                    if (spent > 0)
                                    {
                                        NetOutgoingMessage c = controlServer.CreateMessage();
                                        c.Write((byte)ClientMessageType.turret_energy);
                                        c.Write(i);
                                        c.Write(spent);
                                        controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (mode == ClientMode.interior)
                {
                    //sync crew
                    if (PROCESS_REGISTER.multi_cosm != null)
                    {
                        // Other crew move toward their replicated positions, while the player's
                        // avatar only advances its art.
                        foreach (Crew c in PROCESS_REGISTER.multi_cosm.crew.Values)
                        {
                            if (c != PLAYER.avatar)
                            {
                                c.interpolate(elapsed);
                            }
                            else
                            {
                                c.updateArt(elapsed);
                            }
                        }
                        // The held item is updated with the avatar and the value 32.
                        if (PLAYER.avatar != null)
                        {
                            if (PLAYER.avatar.heldItem != null)
                            {
                                PLAYER.avatar.heldItem.update(elapsed, PLAYER.avatar, 32);
                            }
                        }
                        // Called every interior frame, so a held-slot change is sent within one
                        // frame.
                        syncHeld();
                        if (PROCESS_REGISTER.multi_cosm.ship != null)
                        {
                            //do module functionality check
                            int range = Math.Min(32, PROCESS_REGISTER.multi_cosm.modules.Count);
                            // At most 32 modules are checked per frame; with 100 modules the whole
                            // ship is covered in four frames.
                            for (int i = 0; i < range; i++)
                            {
                                // The index wraps before use, so it also stays valid when the
                                // module list shrinks.
                                if (moduleCheckIndex >= PROCESS_REGISTER.multi_cosm.modules.Count)
                                {
                                    moduleCheckIndex = 0;
                                }
                                Module m = PROCESS_REGISTER.multi_cosm.modules[moduleCheckIndex];
                                // Health is rebuilt from scratch: each tile's alpha is copied from
                                // the bottom layer and summed.
                                m.hitpoints = 0;
                                for (int j = 0; j < m.tiles.Count(); j++)
                                {
                                    int index = m.tiles[j].X;
                                    // Tiles whose index lies past the bottom layer are skipped and
                                    // add no health.
                                    if (index < PROCESS_REGISTER.multi_cosm.ship.botD.Length)
                                    {
                                        m.tiles[j].A = PROCESS_REGISTER.multi_cosm.ship.botD[index].A;
                                        m.hitpoints += (uint)m.tiles[j].A;
                                    }
                                }
                                // The module works while health divided by maximum health is at
                                // least functionalPercent; for example 400 of 1000 against 0.5
                                // gives 0.4, so it stops functioning.
                                if ((float)m.hitpoints / (float)m.hitpointsMax < m.functionalPercent)
                                {
                                    m.functioning = false;
                                }
                                else
                                {
                                    m.functioning = true;
                                }

                                moduleCheckIndex++;
                            }
                        }
                    }
                }

                // Shared simulation runs after the mode-specific work: blip timers, bullets,
                // animations, corpses, then missiles.
                UpdateSignatures(elapsed);
                updateBullets(elapsed);
                updateAnimations(elapsed);
                updateCrew(elapsed);
                updateMissiles(elapsed);
            }

            base.update(elapsed);   //HAS TO BE DONE LAST BECAUSE THE BATTLESESSION UPDATE USES MULTITHREADING TO DESTROY BULLETS
        }

        /// <summary>
        /// Asks the server to go inside, unless the client is already in interior mode or a switch
        /// to interior is pending. From logistics the switch happens locally as well.
        /// </summary>
        public void goInside()
        {
            if (mode != ClientMode.interior && syncMode != ClientMode.interior)
            {
                NetOutgoingMessage m = controlServer.CreateMessage();
                m.Write((byte)ClientMessageType.enter_cosm);
                m.Write(true);
                controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableOrdered);
            }

            if (mode == ClientMode.logistics)
            {
                // Leaving logistics does not wait for the server: the next update switches to
                // interior by itself.
                syncMode = ClientMode.interior;
            }
        }

        /// <summary>
        /// Moves newly queued corpses into the corpse list, steps them all, and removes at most one
        /// dead corpse per call.
        /// </summary>
        private void updateCrew(float elapsed)
        {
            Crew fresh;
            // The queue feeds in corpses created by crew_ejected; the Contains check keeps one
            // entry per crew object.
            while (newcorpses.TryDequeue(out fresh))
            {
                if (!corpses.Contains(fresh))
                {
                    corpses.Add(fresh);
                }
            }
            foreach (Crew c in corpses)
            {
                c.updateExternal(elapsed);
            }
            // Returning right after Remove ends the foreach before the list change is seen;
            // further dead corpses are removed on later frames.
            foreach (Crew c in corpses)
            {
                if (c.state == CrewState.dead)
                {
                    corpses.Remove(c);
                    return;
                }
            }
        }

        /// <summary>
        /// Moves queued animations into the live list, steps each one, and removes the ones that
        /// became invisible.
        /// </summary>
        private void updateAnimations(float elapsed)
        {
            while (newAnims.Count > 0)
            {
                animations.Add(newAnims.Dequeue());
            }
            foreach (Animation a in animations)
            {
                a.step(elapsed, this);
                // Invisible animations are collected first and removed after the loop, because the
                // live list cannot change while it is enumerated.
                if (!a.visible)
                {
                    particleTrash.Add(a);
                }
            }
            foreach (Animation a in particleTrash)
            {
                animations.Remove(a);
            }
            particleTrash.Clear();
        }

        /// <summary>
        /// Advances local and networked bullets and tests them against ships, rocks and, for local
        /// bullets, stations. Finished bullets go back to the bullet pool.
        /// </summary>
        private void updateBullets(float elapsed)
        {
            foreach (Bullet b in myBullets)
            {
                // update returns true when the bullet expires, and the bullet is removed without a
                // hit effect.
                if (b.update(elapsed, this))
                {
                    myRemove.Add(b);
                    b.clearAnim(false);
                }
                else
                {
                    bool hit = false;
                    float travelled = Vector2.Distance(b.position, b.lastPos);
                    // Bullets that moved 10 units or less this frame are tested once at their
                    // current box.
                    if (travelled <= 10f)
                    {
                        foreach (Ship s in allShips.Values)
                        {
                            // Ships of the bullet's own faction are skipped. A hit applies the
                            // bullet's effect, if any, and ends the search.
                            if (s.faction != b.sourceFaction && s.bBox.Intersects(b.bBox) && s.testCollision(b, this))
                            {
                                if (b.effect != 0)
                                {
                                    WEAPON_EFFECT.apply(b.effect, b, s, 0, this);
                                }
                                myRemove.Add(b);
                                b.clearAnim(b.position, true);
                                hit = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //sweep the path in small steps so fast bullets don't skip ships
                        int steps = (int)(travelled / 10f);
                        Vector2 step = (b.position - b.lastPos) / steps;
                        Rectangle probe = new Rectangle(0, 0, 1, 1);
                        Vector2 spot = b.lastPos;
                        bool searching = true;
                        // The sweep walks from the last position toward the current one with a
                        // one-pixel probe.
                        for (int i = 0; searching && i < steps; i++)
                        {
                            spot += step;
                            probe.X = (int)spot.X;
                            probe.Y = (int)spot.Y;
                            foreach (Ship s in allShips.Values)
                            {
                                // Once any enemy box contains the probe, the sweep stops after
                                // this step whether or not the exact test hits, so ships reached
                                // only by later steps are not tested.
                                if (s.faction != b.sourceFaction && s.bBox.Intersects(probe))
                                {
                                    searching = false;
                                    if (s.testCollision(b, this))
                                    {
                                        if (b.effect != 0)
                                        {
                                            WEAPON_EFFECT.apply(b.effect, b, s, 0, this);
                                        }
                                        myRemove.Add(b);
                                        b.clearAnim(b.position, true);
                                        hit = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Bullets that missed every ship are then tested against the terrain items
                    // near their box.
                    if (!hit)
                    {
                        terrain.GetItems(b.bBox, ref rocks);
                        foreach (SpaceTerrain rock in rocks)
                        {
                            if (rock.testCollision(b, this))
                            {
                                if (b.effect != 0)
                                {
                                    WEAPON_EFFECT.apply(b.effect, b, rock, 0, this);
                                }
                                myRemove.Add(b);
                                b.clearAnim(true);
                                hit = true;
                                break;
                            }
                        }
                    }
                    // Local bullets that missed ships and rocks are finally tested against enemy
                    // stations.
                    if (!hit)
                    {
                        foreach (Station station in stations)
                        {
                            if (station.faction != b.sourceFaction && station.testCollision(b, this))
                            {
                                if (b.effect != 0)
                                {
                                    WEAPON_EFFECT.apply(b.effect, b, station, 0, this);
                                }
                                myRemove.Add(b);
                                b.clearAnim(true);
                                break;
                            }
                        }
                    }
                }
            }
            // Removed bullets go back to BULLETBAG for reuse after the loop, so the list is not
            // changed while it is enumerated.
            foreach (Bullet b in myRemove)
            {
                myBullets.Remove(b);
                BULLETBAG.storage.Enqueue(b);
            }
            myRemove.Clear();

            // Networked bullets use the same tests but call doCollision, which also gives the
            // impact point used for the hit animation. No weapon effects are applied and stations
            // are not tested.
            foreach (Bullet b in netBullets)
            {
                if (b.update(elapsed, this))
                {
                    netRemove.Add(b);
                    b.clearAnim(false);
                }
                else
                {
                    bool hit = false;
                    float travelled = Vector2.Distance(b.position, b.lastPos);
                    if (travelled <= 10f)
                    {
                        foreach (Ship s in allShips.Values)
                        {
                            Vector2 impact;
                            if (s.faction != b.sourceFaction && s.bBox.Intersects(b.bBox) && s.doCollision(b, out impact, this))
                            {
                                netRemove.Add(b);
                                b.clearAnim(impact, true);
                                hit = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        int steps = (int)(travelled / 10f);
                        Vector2 step = (b.position - b.lastPos) / steps;
                        Rectangle probe = new Rectangle(0, 0, 1, 1);
                        Vector2 spot = b.lastPos;
                        bool searching = true;
                        for (int i = 0; searching && i < steps; i++)
                        {
                            spot += step;
                            probe.X = (int)spot.X;
                            probe.Y = (int)spot.Y;
                            foreach (Ship s in allShips.Values)
                            {
                                if (s.faction != b.sourceFaction && s.bBox.Intersects(probe))
                                {
                                    searching = false;
                                    Vector2 impact;
                                    if (s.doCollision(b, out impact, this))
                                    {
                                        netRemove.Add(b);
                                        b.clearAnim(impact, true);
                                        hit = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (!hit)
                    {
                        terrain.GetItems(b.bBox, ref rocks);
                        foreach (SpaceTerrain rock in rocks)
                        {
                            if (rock.testCollision(b, this))
                            {
                                netRemove.Add(b);
                                b.clearAnim(true);
                                hit = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Networked bullets are returned to the same pool.
            foreach (Bullet b in netRemove)
            {
                netBullets.Remove(b);
                BULLETBAG.storage.Enqueue(b);
            }
            netRemove.Clear();
        }

        /// <summary>
        /// Advances every missile with prediction and handles collisions for missiles with no
        /// controller. Removed missiles spawn their explosion and are finalized.
        /// </summary>
        private void updateMissiles(float elapsed)
        {
            foreach (Missile m in allMissiles)
            {
                // A missile whose prediction reports it finished is queued for removal; it can be
                // queued again by a collision below.
                if (m.predictedUpdate(elapsed, this))
                {
                    missileRemove.Add(m);
                }
                // Only uncontrolled missiles are collision-tested here.
                if (m.controller == null)
                {
                    if (m.target != null)
                    {
                        if (m.bBox.Intersects(m.target.bBox))
                        {
                            // The target's exact type decides the test: a Ship is tested at the
                            // missile's position and a SpaceTerrain against the missile; other
                            // target types are never tested.
                            if (m.target.GetType() == typeof(Ship))
                            {
                                if ((m.target as Ship).testCollision(m.position, this))
                                {
                                    missileRemove.Add(m);
                                }
                            }
                            else if (m.target.GetType() == typeof(SpaceTerrain) && (m.target as SpaceTerrain).testCollision(m, this))
                            {
                                missileRemove.Add(m);
                            }
                        }
                    }
                    else
                    {
                        // A missile with no target can hit any ship of another faction; the first
                        // hit ends its search.
                        foreach (Ship s in allShips.Values)
                        {
                            if (m.bBox.Intersects(s.bBox) && m.sourceFaction != s.faction && s.missileCollision(m, this))
                            {
                                missileRemove.Add(m);
                                break;
                            }
                        }
                    }
                }
            }
            foreach (Missile m in missileRemove)
            {
                if (m.explosion != ExplosionType.none)
                {
                    // The explosion starts at the missile's position with half its velocity.
                    ExplosionRev3 boom = new ExplosionRev3(m.explosion, m.position, m.velocity / 2f, grid);
                    animations.Add(boom);
                }
                m.finalize();
                allMissiles.Remove(m);
            }
            missileRemove.Clear();
        }

        /// <summary>
        /// Drains every message Lidgren has received. Connection status changes set up or tear down
        /// the session; data messages go to readData.
        /// </summary>
        private void readMessages()
        {
            NetIncomingMessage msg;
            while ((msg = controlServer.ReadMessage()) != null)
            {
                switch (msg.MessageType)
                {
                    case NetIncomingMessageType.StatusChanged:
                        // The first byte of a StatusChanged message is the new connection status.
                        switch (msg.ReadByte())
                        {
                            case (byte)NetConnectionStatus.Connected:
                                // The sender connection becomes the target of every later send,
                                // and game events start being forwarded from this point.
                                connection = msg.SenderConnection;
                                //subscribe to spell use events
                                EVENTS.bulletFired += bulletDetection;
                                EVENTS.beamFired += beamDetect;
                                EVENTS.bulletCreated += bulletCreated;
                                EVENTS.targetLocked += detectTargetLock;

                                // The name request is the first data the client sends after
                                // connecting.
                                sendName();
                                break;
                            case (byte)NetConnectionStatus.Disconnected:

                                // The reason string is optional in practice, so a failed read
                                // falls back to "no reason".
                                try
                                {
                                    string reason = msg.ReadString();
                                    SCREEN_MANAGER.alerts.Enqueue("Disconnected: " + reason);
                                }
                                catch
                                {
                                    SCREEN_MANAGER.alerts.Enqueue("Disconnected: no reason");
                                }

                                SCREEN_MANAGER.goto_screen("menu");
                                break;
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        readData(msg);
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches one data message on its first byte. Each case reads its fields in wire order
        /// and then updates the matching part of the session.
        /// </summary>
        private void readData(NetIncomingMessage msg)
        {
            ClientMessageType messageType = (ClientMessageType)msg.ReadByte();
            switch (messageType)
            {
                // The input prompt's callback runs only after the player types, so priceSetIndex
                // is set by then even though it is read after the prompt opens.
                case ClientMessageType.price_requested:
                    //obsolete - trades happen in storage
                    SCREEN_MANAGER.widgetPrompt.OpenInputPrompt("Set your price", shopSetPrice);
                    priceSetIndex = msg.ReadInt32();

                    break;
                // Any spawn result clears the pending flag, so requestSpawn can send a new
                // start_spawn.
                case ClientMessageType.spawn_results:
                    assetSyncRequested = false;
                    if (msg.ReadBoolean())
                    {
                        SCREEN_MANAGER.alerts.Enqueue("Ship spawned");
                    }
                    else
                    {
                        SCREEN_MANAGER.alerts.Enqueue("Spawn failed");
                    }
                    break;
                // Sets a door animation's open state on the interior tile with this ID. A bad
                // index or a non-door owner is swallowed by the catch.
                case ClientMessageType.interior_activation:
                    {
                        int id = msg.ReadInt32();
                        bool open = msg.ReadBoolean();
                        try
                        {
                            ((ModDoorAnim)PROCESS_REGISTER.multi_cosm.tiles[id].owner.animation).toggle = open;
                        }
                        catch { }
                        break;
                    }
                // Shows or hides a portal by key; a missing interior or portal list skips the
                // message.
                case ClientMessageType.dock_spots:
                    //dock activation states
                    {
                        int key = msg.ReadInt32();
                        bool activated = msg.ReadBoolean();

                        // The key and flag have already been read, so skipping here leaves nothing
                        // of this message unread.
                        if (PROCESS_REGISTER.multi_cosm == null || PROCESS_REGISTER.multi_cosm.portals == null) { break; }

                        try
                        {
                            PROCESS_REGISTER.multi_cosm.portals[key].visible = activated;
                        }
                        catch { }
                    }
                    break;
                // Sets blocking and burning for one interior tile; out-of-range or empty tiles are
                // skipped.
                case ClientMessageType.tile_update:
                    {
                        int index = msg.ReadInt32();
                        bool blocking = msg.ReadBoolean();
                        byte burning = msg.ReadByte();

                        if (PROCESS_REGISTER.multi_cosm == null || PROCESS_REGISTER.multi_cosm.tiles.Length <= index || PROCESS_REGISTER.multi_cosm.tiles[index] == null) { break; }
                        PROCESS_REGISTER.multi_cosm.tiles[index].blocking = blocking;
                        PROCESS_REGISTER.multi_cosm.tiles[index].burning = burning;
                    }
                    break;
                // Same as tile_update, with an extra air byte.
                case ClientMessageType.tile_update_2:
                    {
                        int index = msg.ReadInt32();
                        bool blocking = msg.ReadBoolean();
                        byte burning = msg.ReadByte();
                        byte air = msg.ReadByte();

                        if (PROCESS_REGISTER.multi_cosm == null || PROCESS_REGISTER.multi_cosm.tiles.Length <= index || PROCESS_REGISTER.multi_cosm.tiles[index] == null) { break; }
                        PROCESS_REGISTER.multi_cosm.tiles[index].blocking = blocking;
                        PROCESS_REGISTER.multi_cosm.tiles[index].burning = burning;
                        PROCESS_REGISTER.multi_cosm.tiles[index].air = air;
                    }
                    break;
                // Fills air values for the next 100 non-blank tiles, starting at an index and
                // wrapping past the end of the tile array to index 0.
                case ClientMessageType.air_update:
                    {
                        int start = msg.ReadInt32();
                        int updated = 0; //count each time we actually edit the index

                        // Exactly 100 values are always sent, one per non-blank tile visited.
                        byte[] values = msg.ReadBytes(100);
                        try
                        {
                            // Blank tiles are skipped and do not use up a value; for example,
                            // start 10 with tile 11 blank writes values 0 and 1 into tiles 10 and
                            // 12.
                            while (updated < 100)
                            {
                                if (PROCESS_REGISTER.multi_cosm.tiles[start] != PROCESS_REGISTER.multi_cosm.blank)//don't update blanks
                                {
                                    PROCESS_REGISTER.multi_cosm.tiles[start].air = values[updated];
                                    updated++;
                                }
                                start++;

                                if (start >= PROCESS_REGISTER.multi_cosm.tiles.Length)
                                {
                                    start = 0;
                                }
                            }
                        }
                        catch { }
                    }
                    break;
                // Replays another crew member's skill animation: crew byte, skill ID, target and
                // an optional payload.
                case ClientMessageType.item_activation:
                    {
                        byte id = msg.ReadByte();
                        // The skill ID is read as a ushort and widened to uint for the SKILLBAG
                        // lookup.
                        uint sid = msg.ReadUInt16();
                        Vector2 target = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        byte[] payload = null;

                        // The payload is read byte by byte after an int length, matching the
                        // layout itemActivation writes.
                        if (msg.ReadBoolean()) //payload included
                        {
                            int len = msg.ReadInt32();
                            payload = new byte[len];
                            for (int i = 0; i < len; i++)
                            {
                                payload[i] = msg.ReadByte();
                            }
                        }

                        // All fields are read before checking, so a crew member who is unknown
                        // here only skips the animation.
                        if (PROCESS_REGISTER.multi_cosm == null || !PROCESS_REGISTER.multi_cosm.crew.ContainsKey(id)) { break; }

                        Crew caster = PROCESS_REGISTER.multi_cosm.crew[id];
                        try
                        {
                            SKILLBAG.skills[sid].animate(caster, PROCESS_REGISTER.multi_cosm, target, payload);
                        }
                        catch { }
                    }
                    break;
                // Opens a storage sent by the server, or closes the current one when the flag is
                // false.
                case ClientMessageType.open_cargo:
                    if (msg.ReadBoolean())
                    {
                        int size = msg.ReadInt32();
                        byte[] storageDat = new byte[size];
                        for (int i = 0; i < size; i++)
                        {
                            storageDat[i] = msg.ReadByte();
                        }

                        // The storage is rebuilt from its serialized bytes and becomes
                        // PLAYER.currentStorage whatever the mode.
                        Storage opened = new Storage(new BinaryReader(new MemoryStream(storageDat)));
                        PLAYER.currentStorage = opened;
                        // The inventory overlay opens only inside a ship; in any other mode the
                        // client tells the server straight away that cargo is closed.
                        if (mode == ClientMode.interior)
                        {
                            SCREEN_MANAGER.popupOverlay = new CharacterInventory(PLAYER.avatar, opened, StorageAuthority.full);
                            openStorage = opened;
                            openStorage.looking = true;
                        }
                        else
                        {
                            NetOutgoingMessage c = controlServer.CreateMessage();
                            c.Write((byte)ClientMessageType.cargo_request);
                            c.Write(false);
                            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
                        }
                    }
                    else
                    {
                        // A close from the server kicks the current overlay and forgets the open
                        // storage and grabbed items.
                        ScreenOverlay.kick = true;
                        openStorage = null;
                        grabbed.Clear();
                    }
                    break;
                // Shop contents replace the current storage; the trade overlay opens only in
                // interior mode.
                case ClientMessageType.open_shop:
                    {
                        int size = msg.ReadInt32();
                        byte[] storageDat = new byte[size];
                        for (int i = 0; i < size; i++)
                        {
                            storageDat[i] = msg.ReadByte();
                        }

                        Storage opened = new Storage(new BinaryReader(new MemoryStream(storageDat)));
                        PLAYER.currentStorage = opened;

                        if (mode != ClientMode.interior) { break; }

                        SCREEN_MANAGER.popupOverlay = new TradeOverlay(opened, null);
                    }
                    break;
                // Adds reported energy to one turret of the player's ship, capping it at the
                // turret's maximum.
                case ClientMessageType.turret_energy:
                    {
                        ushort index = msg.ReadUInt16();
                        float rs = msg.ReadSingle();

                        if (PLAYER.currentShip == null || PLAYER.currentShip.turrets == null || PLAYER.currentShip.turrets[index] == null) { break; }
                        PLAYER.currentShip.turrets[index].energy += rs;

                        // On reaching the cap, turrets whose type name contains "b_" play their
                        // reload sound when sound is enabled.
                        if (PLAYER.currentShip.turrets[index].energy >= PLAYER.currentShip.turrets[index].maxEnergy)
                        {
                            PLAYER.currentShip.turrets[index].energy = PLAYER.currentShip.turrets[index].maxEnergy;
                            if (PLAYER.currentShip.turrets[index].type.ToString().Contains("b_") && CONFIG.sound)
                            {
                                SCREEN_MANAGER.GameSounds[PLAYER.currentShip.turrets[index].reloadSound].playAt(PLAYER.currentShip.turrets[index].position);
                            }
                        }
                    }
                    break;
                // Empties every ammo-using turret on the player's ship; turrets that do not use
                // ammo keep their energy.
                case ClientMessageType.reload_guns:
                    if (PLAYER.currentShip == null || PLAYER.currentShip.turrets == null) { break; }
                    for (int i = 0; i < PLAYER.currentShip.turrets.Length; i++)
                    {
                        if (PLAYER.currentShip.turrets[i] != null)
                        {
                            if (PLAYER.currentShip.turrets[i].useAmmo)
                            {
                                PLAYER.currentShip.turrets[i].energy = 0;
                            }
                        }
                    }
                    break;
                // Applies ship performance, boost stage, launcher count and emitter energy from
                // the server.
                case ClientMessageType.ship_stats:
                    {
                        float forwardAccel = msg.ReadSingle();
                        float clockWiseAccel = msg.ReadSingle();
                        bool warpDrive = msg.ReadBoolean();

                        byte boostStage = msg.ReadByte();
                        float stored = 0;
                        // The stored boost value is only on the wire while the stage is charging,
                        // so this read is conditional.
                        if (boostStage == TravelDriveStage.charging)
                        {
                            stored = msg.ReadSingle();
                        }

                        // Warp rate and scan range default to 1 and are read only when the flag
                        // that follows straffAccel is set.
                        float scanRange = 1;
                        float warpRate = 1;

                        float straffAccel = msg.ReadSingle();

                        bool advLead = msg.ReadBoolean();
                        if (advLead)
                        {
                            warpRate = msg.ReadSingle();
                            scanRange = msg.ReadSingle();
                        }

                        // The launcher count is kept even when the player has no ship.
                        ushort callCount = msg.ReadUInt16();
                        readyLaunchers = callCount;
                        // Eight emitter groups are always listed, each with a present flag and
                        // then an amount.
                        for (int i = 0; i < 8; i++)
                        {
                            if (msg.ReadBoolean())
                            {
                                float amount = msg.ReadSingle();
                                if (PLAYER.currentShip != null && PLAYER.currentShip.emitters != null && PLAYER.currentShip.emitters[i] != null)
                                {
                                    foreach (EmitPoint e in PLAYER.currentShip.emitters[i])
                                    {
                                        // The amount fills the group's emit points in order, each
                                        // up to its capacity; for example 150 over capacities 100
                                        // and 100 gives 100 and 50, and a third point would get 0.
                                        float addition = Math.Min(e.capacity, amount);
                                        e.energy = addition;
                                        amount -= addition;
                                    }
                                }
                            }
                        }

                        // Interior values and the boost stage are applied only when the player has
                        // a ship; the interior cosm must then exist.
                        if (PLAYER.currentShip != null)
                        {
                            PROCESS_REGISTER.multi_cosm.forwardAccel.data = forwardAccel;
                            PROCESS_REGISTER.multi_cosm.clockWiseAccel.data = clockWiseAccel;
                            PROCESS_REGISTER.multi_cosm.straffAccel.data = straffAccel;
                            PROCESS_REGISTER.multi_cosm.warpCapable = warpDrive;
                            if (advLead)
                            {
                                PROCESS_REGISTER.multi_cosm.warpRate.data = warpRate;
                                PROCESS_REGISTER.multi_cosm.scanRange.data = scanRange;
                            }

                            // Transition effects depend on the previous stage: the charge sound
                            // starts only from inactive, and the start effect plays only when the
                            // ship was not already active.
                            switch (boostStage)
                            {
                                case TravelDriveStage.inactive:
                                    PLAYER.currentShip.endBoost();
                                    break;
                                case TravelDriveStage.charging:
                                    if (PLAYER.currentShip.boostStage == TravelDriveStage.inactive)
                                    {
                                        PLAYER.currentShip.playTravelCharge();
                                    }
                                    break;
                                case TravelDriveStage.active:
                                    if (PLAYER.currentShip.boostStage != TravelDriveStage.active)
                                    {
                                        PLAYER.currentShip.playTravelStart();
                                    }
                                    break;
                            }

                            // The stage is stored after the switch, because the cases compare
                            // against the old value.
                            PLAYER.currentShip.boostStage = boostStage;

                            if (boostStage == TravelDriveStage.charging)
                            {
                                PLAYER.currentShip.boostStorage = stored;
                            }

                            // A mass refresh is requested because performance values changed.
                            PLAYER.currentShip.massRefresh = true;
                        }
                    }
                    break;
                // Stores the mode the server wants. Depending on the mode, state for that mode
                // follows and is applied here; update then performs the screen change.
                case ClientMessageType.client_mode:
                    syncMode = (ClientMode)msg.ReadByte();
                    // Navigation carries the ship's full motion state, the docking flag, optional
                    // turret energies and the eight emitter groups. The player's ship must already
                    // be assigned.
                    if (syncMode == ClientMode.navigation)
                    {
                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        float rotV = msg.ReadSingle();

                        PLAYER.currentShip.position = pos;
                        PLAYER.currentShip.velocity = vel;
                        PLAYER.currentShip.rotationAngle = rot;
                        PLAYER.currentShip.rotationVelocity = rotV;
                        PLAYER.currentShip.toggleDocking(msg.ReadBoolean());

                        //turret size
                        if (msg.ReadBoolean())
                        {
                            // Turret energies are read in slot order; each present turret is
                            // marked as not using ammo.
                            int size = msg.ReadInt32();
                            for (int i = 0; i < size; i++)
                            {
                                float rs = msg.ReadSingle();
                                if (PLAYER.currentShip != null && PLAYER.currentShip.turrets != null && PLAYER.currentShip.turrets[i] != null)
                                {
                                    PLAYER.currentShip.turrets[i].energy = rs;
                                    PLAYER.currentShip.turrets[i].useAmmo = false;
                                }
                            }
                        }

                        // The emitters are filled the same way as in ship_stats.
                        for (int i = 0; i < 8; i++)
                        {
                            if (msg.ReadBoolean())
                            {
                                float amount = msg.ReadSingle();
                                if (PLAYER.currentShip.emitters != null && PLAYER.currentShip.emitters[i] != null)
                                {
                                    foreach (EmitPoint e in PLAYER.currentShip.emitters[i])
                                    {
                                        float addition = Math.Min(e.capacity, amount);
                                        e.energy = addition;
                                        amount -= addition;
                                    }
                                }
                            }
                        }
                    }
                    else if (syncMode == ClientMode.gunner)
                    {
                        // Gunner mode sends the console key first, then the same motion, turret
                        // and emitter data without the docking flag.
                        consoleIndex = msg.ReadByte();

                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        float rotV = msg.ReadSingle();

                        PLAYER.currentShip.position = pos;
                        PLAYER.currentShip.velocity = vel;
                        PLAYER.currentShip.rotationAngle = rot;
                        PLAYER.currentShip.rotationVelocity = rotV;

                        if (msg.ReadBoolean())
                        {
                            int size = msg.ReadInt32();
                            for (int i = 0; i < size; i++)
                            {
                                float rs = msg.ReadSingle();
                                if (PLAYER.currentShip != null && PLAYER.currentShip.turrets != null && PLAYER.currentShip.turrets[i] != null)
                                {
                                    PLAYER.currentShip.turrets[i].energy = rs;
                                    PLAYER.currentShip.turrets[i].useAmmo = false;
                                }
                            }
                        }

                        for (int i = 0; i < 8; i++)
                        {
                            if (msg.ReadBoolean())
                            {
                                float amount = msg.ReadSingle();
                                if (PLAYER.currentShip.emitters != null && PLAYER.currentShip.emitters[i] != null)
                                {
                                    foreach (EmitPoint e in PLAYER.currentShip.emitters[i])
                                    {
                                        float addition = Math.Min(e.capacity, amount);
                                        e.energy = addition;
                                        amount -= addition;
                                    }
                                }
                            }
                        }
                    }
                    else if (syncMode == ClientMode.eva)
                    {
                        // EVA is applied at once rather than in update: the avatar leaves the
                        // interior, becomes a corpse-list entry at the given position and
                        // velocity, and the EVA screen opens.
                        mode = syncMode;
                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 lastV = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        if (PLAYER.avatar != null)
                        {
                            // The avatar's current goal is failed before it is moved outside.
                            PLAYER.avatar.goalFailed();
                            PLAYER.avatar.position = pos;
                            PLAYER.avatar.velocity = lastV;
                            // The avatar is added to the corpse list directly, so updateCrew steps
                            // it with the other crew outside ships.
                            PLAYER.currentSession.corpses.Add(PLAYER.avatar);
                            //enqueue as corpse here
                            if (PLAYER.avatar.currentCosm != null)
                            {
                                Crew jettisoned;
                                PLAYER.avatar.currentCosm.crew.TryRemove(PLAYER.avatar.id, out jettisoned); //hopefully we didnt call TryRemove TWICE
                            }
                            PLAYER.avatar.currentCosm = null;
                        }
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        // Every ship snaps to its next server position, as it does on the other
                        // outside-mode switches.
                        SCREEN_MANAGER.goto_screen("EVA");
                    }
                    else if (syncMode == ClientMode.tavern)
                    {
                        // The tavern is shown as a screen while the mode stays interior; the agent
                        // list is rebuilt from names and art strings.
                        syncMode = ClientMode.interior;
                        int count = msg.ReadInt32();
                        agents = new List<NPCAgent>();
                        for (int i = 0; i < count; i++)
                        {
                            string localName = msg.ReadString();
                            string localArt = msg.ReadString();
                            MultiplayerGenericAgent agent = new MultiplayerGenericAgent(localName, localArt);
                            agents.Add(agent);
                        }
                        SCREEN_MANAGER.goto_screen("bar");
                    }
                    else if (syncMode == ClientMode.logistics)
                    {
                        //doing two things here
                        //receiving list of avaliable logistics components for shopping at the installation
                        int baseCount = msg.ReadInt32();

                        // The installation's turret offer is replaced with the listed types.
                        baseTurrets = new List<TurretType>(baseCount);
                        for (int i = 0; i < baseCount; i++)
                        {
                            baseTurrets.Add((TurretType)msg.ReadUInt16());
                        }

                        //receiving logistics inventory - this should really just be a storage device, but for now its a list of logistics turrets
                        int size = msg.ReadInt32();
                        // The logistics inventory arrives as serialized bytes: an int count and
                        // then that many items.
                        byte[] storageDat = new byte[size];
                        for (int i = 0; i < size; i++)
                        {
                            storageDat[i] = msg.ReadByte();
                        }

                        BinaryReader r = new BinaryReader(new MemoryStream(storageDat));
                        int len = r.ReadInt32();
                        logisticsTurretInventory = new TurretDrop[len];
                        for (int i = 0; i < len; i++)
                        {
                            // Items that are not TurretDrop become null entries through the as
                            // cast.
                            logisticsTurretInventory[i] = ITEMBAG.readItem(r) as TurretDrop;
                        }
                    }
                    break;
                // Syncs the interior monster list by index. Existing monsters whose type is
                // unchanged are kept, and new ones are appended.
                case ClientMessageType.monster_types:
                    {
                        int count = msg.ReadInt32();
                        List<Monster> queens;
                        // The current list is reused only when it has no more entries than the
                        // server sent; otherwise a fresh list is built.
                        if (PROCESS_REGISTER.multi_cosm != null && PROCESS_REGISTER.multi_cosm.monsters.Count <= count)
                        {
                            queens = PROCESS_REGISTER.multi_cosm.monsters;
                        }
                        else
                        {
                            queens = new List<Monster>(count);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            int type = msg.ReadInt32();
                            // An index past the end is appended, and an entry whose type changed
                            // is replaced with a new monster.
                            if (queens.Count == i)
                            {
                                queens.Add(new Monster(type));
                            }
                            else if (queens[i] == null || queens[i].type != type)
                            {
                                queens[i] = new Monster(type);
                            }
                            // A position follows only when its flag is set.
                            if (msg.ReadBoolean())
                            {
                                Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                                queens[i].position = pos;
                            }
                        }
                        // The result goes to PROCESS_REGISTER.currentCosm.
                        PROCESS_REGISTER.currentCosm.monsters = queens;
                    }
                    break;
                // Updates monster positions by index without changing the list.
                case ClientMessageType.monster_positions:
                    {
                        int count = msg.ReadInt32();
                        if (PROCESS_REGISTER.multi_cosm == null) { break; }

                        for (int i = 0; i < count; i++)
                        {
                            if (i < PROCESS_REGISTER.multi_cosm.monsters.Count)
                            {
                                if (msg.ReadBoolean())
                                {
                                    Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                                    PROCESS_REGISTER.multi_cosm.monsters[i].position = pos;
                                }
                            }
                        }
                    }
                    break;
                // Applies the crew roster: state, position, faction and name for each crew ID,
                // with the client's own ID marking the avatar. Crew missing from the roster are
                // then removed from the interior.
                case ClientMessageType.name_info:
                    {
                        validCrew.Clear();
                        // The count and the client's own crew ID come first; each entry then has
                        // an ID, state, position, faction and name.
                        byte count = msg.ReadByte();
                        byte clientId = msg.ReadByte();
                        for (int i = 0; i < count; i++)
                        {
                            byte id = msg.ReadByte();
                            validCrew.Add(id);

                            CrewState state = (CrewState)msg.ReadByte();
                            Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            ulong faction = msg.ReadUInt64();
                            string name = msg.ReadString();

                            // The avatar is created from character data if needed and overwritten
                            // with the server's values for the client's own ID.
                            if (id == clientId)//PLAYER
                            {
                                //create a new avatar if it doesnt exist
                                if (PLAYER.avatar == null)
                                {
                                    PLAYER.avatar = CHARACTER_DATA.getCrew();
                                }

                                PLAYER.avatar.state = state;
                                PLAYER.avatar.id = id;
                                PLAYER.avatar.position = position;
                                PLAYER.avatar.isPlayer = true;
                                PLAYER.avatar.faction = faction;
                                PLAYER.avatar.name = name;
                            }

                            // Crew are only placed in the interior when one exists; the avatar is
                            // always stored under its ID and linked to that cosm.
                            if (PROCESS_REGISTER.multi_cosm != null && PROCESS_REGISTER.multi_cosm.crew != null)
                            {
                                if (id == clientId)
                                {
                                    PROCESS_REGISTER.multi_cosm.crew[id] = PLAYER.avatar;
                                    PLAYER.avatar.currentCosm = PROCESS_REGISTER.multi_cosm;
                                }
                                else if (PROCESS_REGISTER.multi_cosm.crew.ContainsKey(id))
                                {
                                    Crew c = PROCESS_REGISTER.multi_cosm.crew[id];
                                    c.id = id;
                                    c.state = state;
                                    c.position = position;
                                    c.faction = faction;
                                    c.name = name;
                                }
                                else
                                {
                                    // Unknown crew are created as non-player crew that draw their
                                    // name.
                                    Crew c = new Crew();
                                    c.drawPlayerName = true;
                                    c.state = state;
                                    c.id = id;
                                    c.position = position;
                                    c.isPlayer = false;
                                    c.faction = faction;
                                    c.name = name;
                                    PROCESS_REGISTER.multi_cosm.crew[id] = c;
                                    c.currentCosm = PROCESS_REGISTER.multi_cosm;
                                }
                            }
                        }

                        // Any crew ID not listed in this roster is removed from the interior,
                        // including crew that left since the previous roster.
                        if (PROCESS_REGISTER.multi_cosm != null && PROCESS_REGISTER.multi_cosm.crew != null)
                        {
                            foreach (byte id in PROCESS_REGISTER.multi_cosm.crew.Keys)
                            {
                                if (!validCrew.Contains(id))
                                {
                                    Crew localOut;
                                    PROCESS_REGISTER.multi_cosm.crew.TryRemove(id, out localOut);
                                }
                            }
                        }
                    }
                    break;
                // Applies the avatar's health and the positions of all other crew, read in the
                // order the interior's crew dictionary enumerates.
                case ClientMessageType.crew_spots:
                    {
                        if (PLAYER.avatar == null || PROCESS_REGISTER.multi_cosm == null || PROCESS_REGISTER.multi_cosm.crew == null) { break; }
                        // The avatar's health comes first, and then one record per other crew
                        // member.
                        PLAYER.avatar.health = msg.ReadByte();
                        try
                        {
                            foreach (Crew c in PROCESS_REGISTER.multi_cosm.crew.Values)
                            {
                                if (c != PLAYER.avatar)
                                {
                                    // Right after entering the interior, crew snap to their
                                    // positions; afterwards the positions become interpolation
                                    // targets for interpolate in update.
                                    if (dirtyCrewSpots)
                                    {
                                        c.position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                                    }
                                    else
                                    {
                                        c.interpPosition = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                                    }
                                    c.rotation = msg.ReadSingle();
                                    c.health = msg.ReadByte();
                                    c.bodyPointing = msg.ReadBoolean();
                                }
                            }
                            // Cleared only after the whole list was read without an exception, so
                            // a failed read snaps positions again on the next message.
                            dirtyCrewSpots = false;
                        }
                        catch { }
                    }
                    break;
                case ClientMessageType.assign_ship:
                    //null ship means exit current ship
                    if (!msg.ReadBoolean())
                    {
                        // Makes the ship with this ID the player's ship, searching stations when
                        // it is not in allShips.
                        ulong id = msg.ReadUInt64();
                        if (allShips.ContainsKey(id))
                        {
                            PLAYER.currentShip = allShips[id];

                            // The interior is rebuilt only for entities whose texID 3 asset
                            // already arrived; otherwise applyAsset builds it when that asset is
                            // received.
                            if (botsReceived.Contains(id))
                            {
                                PLAYER.currentShip.cosm = new MicroCosm(PLAYER.currentShip);
                                PROCESS_REGISTER.multi_cosm = PLAYER.currentShip.cosm;
                            }
                        }
                        else
                        {
                            // Station IDs are not in allShips, so the station list is searched as
                            // well.
                            foreach (Station s in stations)
                            {
                                if (s.id == id)
                                {
                                    PLAYER.currentShip = s;
                                    //stations would have arrived with unique ID's and thus already have the cosm
                                    if (botsReceived.Contains(id))
                                    {
                                        PLAYER.currentShip.cosm = new MicroCosm(PLAYER.currentShip);
                                        PROCESS_REGISTER.multi_cosm = PLAYER.currentShip.cosm;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With the flag set, the player leaves the ship: every ship snaps to its
                        // next server position and the EVA screen opens.
                        foreach (Ship s in allShips.Values)
                        {
                            s.rubberOverried = true;
                        }
                        SCREEN_MANAGER.goto_screen("EVA");
                    }
                    break;
                // Moves the session to a new sector: it sets the grid and star position, moves the
                // player's ship, updates every entity's grid, then loads lighting, icons, terrain
                // and cloud data.
                case ClientMessageType.session_grid:
                    // Cargo pods belong to the old sector and are cleared before anything else is
                    // read.
                    cargo.Clear();
                    {
                        // The previous grid is kept so the navigation screen can react to the
                        // change.
                        Point prev = grid;
                        grid = new Point(msg.ReadInt32(), msg.ReadInt32());

                        findDBGate(2);
                        // The nearby star position is recomputed from the new grid.
                        Point starPosition = GridRegion.starPosition(grid, 0.5f);
                        nearStarX = starPosition.X;
                        nearStarY = starPosition.Y;

                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                        if (PLAYER.currentShip != null)
                        {
                            // The navigation screen is told only when it is the active screen.
                            VNavigationRev3 newNav = SCREEN_MANAGER.ActiveScreen as VNavigationRev3;
                            if (newNav != null)
                            {
                                newNav.sectorChange(prev, grid);
                            }
                            PLAYER.currentShip.position = pos;
                        }

                        foreach (Station station in stations)
                        {
                            station.grid = grid;
                        }

                        foreach (Ship s in allShips.Values)
                        {
                            s.grid = grid;
                        }

                        SectorTerrainList sList = null;
                        // Terrain is optional; without it the new sector has no terrain items and
                        // the old sector's art is still released.
                        if (msg.ReadBoolean()) //is terrain included
                        {
                            int length = msg.ReadInt32();
                            byte[] terrainDat = new byte[length];
                            for (int i = 0; i < length; i++)
                            {
                                terrainDat[i] = msg.ReadByte();
                            }

                            sList = new SectorTerrainList(new BinaryReader(new MemoryStream(terrainDat)));
                        }

                        // Light, ambient and fog colours arrive as four bytes each in R, G, B, A
                        // order, followed by a float intensity.
                        lightColor = new Color(msg.ReadByte(), msg.ReadByte(), msg.ReadByte(), msg.ReadByte());
                        ambLightColor = new Color(msg.ReadByte(), msg.ReadByte(), msg.ReadByte(), msg.ReadByte());
                        fogColor = new Color(msg.ReadByte(), msg.ReadByte(), msg.ReadByte(), msg.ReadByte());
                        lightIntensity = msg.ReadSingle();

                        // Icons stay null unless the server sends a new set, which replaces the
                        // stored icons for this grid.
                        icons = null;
                        if (msg.ReadBoolean()) //icons are new
                        {
                            CHARACTER_DATA.purgeIcons(grid);
                            icons = new List<POEIcon>();
                            int iconL = msg.ReadInt32();
                            for (int i = 0; i < iconL; i++)
                            {
                                POEIcon icon = new POEIcon();
                                icon.position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                                // Each icon's art rectangle comes from two ints and has a fixed
                                // size of 64 by 64.
                                icon.artSource = new Rectangle(msg.ReadInt32(), msg.ReadInt32(), 64, 64);
                                icon.seen = true;
                                icons.Add(icon);
                                CHARACTER_DATA.storeIcon(grid, icon.position, icon.artSource);
                            }
                        }
                        //unload current art and stop syncing unchanged art

                        if (sList != null)
                        {
                            // New sector art is loaded before the previous sector's art is
                            // released, so a source listed in both gets load and then release.
                            foreach (string s in sList.uniqueSources)
                            {
                                if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                                {
                                    BACKDROP.sectorArt[s].load();
                                }
                            }
                        }

                        if (terrainSource != null)
                        {
                            foreach (string s in terrainSource.uniqueSources)
                            {
                                if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                                {
                                    BACKDROP.sectorArt[s].release();
                                }
                            }
                        }

                        // The new list replaces the old one, so the next sector change releases
                        // this sector's sources.
                        terrainSource = sList;
                        // A fresh spatial tree is built for each sector, covering a 200000 by
                        // 200000 square centred on the origin.
                        terrain = new RectangleTree<SpaceTerrain>(b => b.bBox, new Rectangle(-100000, -100000, 200000, 200000));

                        //update terrain
                        if (terrainSource != null)
                        {
                            // One terrain batch is counted per texture entry in the list.
                            terrainBatches = terrainSource.textureIndex.Length;
                            for (int i = 0; i < terrainSource.textureIndex.Length; i++)
                            {
                                TextureBatch thisSource = BACKDROP.sectorArt[terrainSource.textureSources[i]];
                                Texture2D localDif = null;
                                Texture2D localBum = null;
                                Texture2D localSpe = null;
                                Texture2D localEmi = null;

                                // The diffuse texture is required; bump, specular and emissive
                                // textures are taken only when the source has them.
                                localDif = thisSource.assetDifs[terrainSource.textureIndex[i]];
                                if (thisSource.assetBumps != null)
                                {
                                    localBum = thisSource.assetBumps[terrainSource.textureIndex[i]];
                                }
                                if (thisSource.assetSpecs != null)
                                {
                                    localSpe = thisSource.assetSpecs[terrainSource.textureIndex[i]];
                                }
                                if (thisSource.assetEmits != null)
                                {
                                    localEmi = thisSource.assetEmits[terrainSource.textureIndex[i]];
                                }

                                bool[] localCollision = thisSource.assetCollides[terrainSource.textureIndex[i]];
                                float localRadius = thisSource.assetRadius[terrainSource.textureIndex[i]];
                                bool localDiggable = thisSource.assetDiggable[terrainSource.textureIndex[i]];
                                WaywardExtensions.TerrainChunk[] localChunks = thisSource.assetChunks[terrainSource.textureIndex[i]];

                                // One SpaceTerrain is added per placed item, sharing its entry's
                                // textures and collision data and tagged with the batch index.
                                foreach (WaywardExtensions.TerrainItemTeplate terrainItemTeplate in terrainSource.items[i])
                                {
                                    terrain.Add(new SpaceTerrain(thisSource.diffNames[terrainSource.textureIndex[i]], localDif, localBum, localSpe, localEmi, localCollision, terrainItemTeplate.position, terrainItemTeplate.rotation, localRadius, localDiggable, localChunks, i));
                                }
                            }
                            // Cloud geometry is built only when the sector has interest points.
                            pointsOfInterest = terrainSource.interestPoints;
                            valuesOfInterest = terrainSource.interestValues;

                            if (pointsOfInterest != null)
                            {
                                buildCloudGeometry();
                            }
                        }
                    }
                    break;
                // Replays a remote turret shot. The flag picks a beam-style aim-only shot or a
                // full bullet with rotation, position, aim and stable aim.
                case ClientMessageType.turret_shot:
                    {
                        ulong sid = msg.ReadUInt64();
                        ushort tid = msg.ReadUInt16();

                        //in gunner mode
                        if (msg.ReadBoolean())
                        {
                            // Aim-only shots call netFire with rotation 0 and create no tracked
                            // bullet.
                            Vector2 aim = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            if (!allShips.ContainsKey(sid)) { break; }
                            Ship s = allShips[sid];
                            if (s.turrets == null) { break; }
                            Turret t = s.turrets[tid];
                            if (t == null) { break; }
                            t.netFire(0, aim);
                        }
                        else
                        {
                            // All fields are read before the lookups, and unknown ships or turrets
                            // skip the shot.
                            float rot = msg.ReadSingle();
                            Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            Vector2 aim = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            Vector2 stable = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                            if (!allShips.ContainsKey(sid)) { break; }
                            Ship s = allShips[sid];
                            if (s.turrets == null) { break; }
                            Turret t = s.turrets[tid];
                            if (t == null) { break; }
                            // The returned bullet gets the sent position and stable aim and the
                            // firing ship's faction.
                            Bullet b = t.netFire(rot, aim);
                            b.position = position;
                            b.aim = stable;
                            b.sourceFaction = s.faction;
                            // Remote bullets go into the local bullet list, so updateBullets
                            // applies their hit effects and collisions here.
                            myBullets.Add(b);
                            // Every console on that ship that owns this turret is turned to the
                            // stable aim.
                            if (s.consoles != null)
                            {
                                foreach (Console c in s.consoles.Values)
                                {
                                    if (c != null && c.turrets != null)
                                    {
                                        if (c.turrets.Contains(t))
                                        {
                                            c.setAim(stable);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Spawns a bullet from the pool with the sent type, faction, position and
                // velocity; its rotation comes from the velocity direction.
                case ClientMessageType.spawn_bullet:
                    {
                        ushort type = msg.ReadUInt16();
                        ulong faction = msg.ReadUInt64();
                        Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 velocity = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                        float rotation = SCREEN_MANAGER.VectorToAngle(velocity);

                        Bullet b = BULLETBAG.makeBullet((TurretType)type);
                        b.position = position;
                        b.rotationAngle = rotation;
                        b.grid = grid;
                        b.velocity = velocity;
                        b.sourceFaction = faction;
                        myBullets.Add(b);
                    }
                    break;
                // Applies a movement update to one existing missile; an unknown missile ID skips
                // the update.
                case ClientMessageType.missile_update:
                    //despawn timing!
                    {
                        double time = msg.ReadTime(false); //time since server
                        ulong id = msg.ReadUInt64();
                        byte index = msg.ReadByte();
                        // The missile is found by ID with a linear search of allMissiles.
                        Missile mar = allMissiles.Find(x => x.id == id);
                        if (mar == null)
                        {
                            break;
                        }
                        //target present vs absent
                        if (msg.ReadBoolean())
                        {
                            ulong destID = msg.ReadUInt64();
                            Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            // The heading is a 16-bit value over −π to π, a step of about 0.0001
                            // radians.
                            float heading = UTILITIES.REPLICATION.DequantizeFloat16(msg.ReadUInt16(), -(float)Math.PI, (float)Math.PI);
                            float speed = msg.ReadSingle();
                            Vector2 velocity = SCREEN_MANAGER.AngleToVector(heading) * speed;
                            // The previous offset uses 8 bits per axis over −1024 to 1024, so each
                            // step is about 8 units.
                            float prevX = UTILITIES.REPLICATION.DequantizeFloat8(msg.ReadByte(), -1024, 1024);
                            float prevY = UTILITIES.REPLICATION.DequantizeFloat8(msg.ReadByte(), -1024, 1024);
                            Vector2 prev = new Vector2(prevX, prevY);

                            // With a target, the destination ID and previous offset are passed as
                            // well; without one only position, velocity and heading are passed.
                            mar.receiveNetUpdate_Target(time, this, index, destID, position, velocity, heading, prev);
                        }
                        else
                        {
                            Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            float heading = UTILITIES.REPLICATION.DequantizeFloat16(msg.ReadUInt16(), -(float)Math.PI, (float)Math.PI);
                            float speed = msg.ReadSingle();
                            Vector2 velocity = SCREEN_MANAGER.AngleToVector(heading) * speed;

                            mar.receiveNetUpdate_NoTarget(time, this, index, position, velocity, heading);
                        }
                    }
                    break;
                // Stores each target position by ID, replacing older values.
                case ClientMessageType.missile_spots:
                    {
                        int count = msg.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ulong id = msg.ReadUInt64();
                            Vector2 spot = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            missileTargets[id] = spot;
                        }
                    }
                    break;
                // Creates a missile from the pool with the sent state and fires it; a target is
                // attached only when the ID is flagged and belongs to a known ship.
                case ClientMessageType.missile_launch:
                    {
                        //set up missile
                        MissileType type = (MissileType)msg.ReadUInt16();
                        ulong id = msg.ReadUInt64();
                        // The rotation is a 16-bit quantized angle, and it is also used as the
                        // desired heading.
                        float rotation = UTILITIES.REPLICATION.DequantizeFloat16(msg.ReadUInt16(), -(float)Math.PI, (float)Math.PI);
                        Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 velocity = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float maxSpeed = msg.ReadSingle();

                        bool exists = msg.ReadBoolean();
                        ulong Target = 0;
                        if (exists)
                        {
                            Target = msg.ReadUInt64();
                        }

                        Missile m = MISSILEBAG.createMissile(type);
                        m.id = id;
                        m.position = position;
                        m.velocity = velocity;
                        m.topSpeed = maxSpeed;
                        m.rotationAngle = rotation;
                        m.desiredHeading = rotation;
                        m.grid = grid;

                        if (exists && allShips.ContainsKey(Target))
                        {
                            m.target = allShips[Target];
                        }

                        // The missile joins the list that updateMissiles steps every frame.
                        allMissiles.Add(m);
                        m.fire(this);

                        //add to battle session
                    }
                    break;
                // Finalizes and removes one missile by ID; the break right after Remove stops the
                // foreach before the list change is seen.
                case ClientMessageType.missile_end:
                    {
                        ulong id = msg.ReadUInt64();
                        foreach (Missile m in allMissiles)
                        {
                            if (m.id == id)
                            {
                                m.finalize();
                                allMissiles.Remove(m);
                                break;
                            }
                        }
                    }
                    break;
                // Passes an explosion at a packed location to the ship's publisher; unknown ships
                // are skipped.
                case ClientMessageType.explosion:
                    {
                        ulong id = msg.ReadUInt64();
                        uint loc = msg.ReadUInt32();
                        ExplosionType type = (ExplosionType)msg.ReadByte();

                        if (!allShips.ContainsKey(id)) { break; }

                        ExplosionMessage m = new ExplosionMessage();
                        m.location = loc;
                        m.type = type;

                        allShips[id].publisher.cosmExplosion(m);
                    }
                    break;
                // Applies a batch of per-ship sprite changes. Each entry is either an explosive
                // impact to replay or a list of pixel updates.
                case ClientMessageType.sprite_update:
                    {
                        int count = msg.ReadInt32();

                        for (int i = 0; i < count; i++)
                        {
                            ulong sid = msg.ReadUInt64();
                            //impact type
                            if (msg.ReadBoolean())
                            {
                                // The impact fields are read in this order: type, direction,
                                // position, rotation, then three values stored as hardness and a
                                // packed int.
                                TurretType t = (TurretType)msg.ReadUInt16();
                                Vector2 pos = new Vector2();
                                // All impact fields are read before the ship lookup, so an unknown
                                // ship only skips the replay.
                                float dir = msg.ReadSingle();
                                pos.X = msg.ReadSingle();
                                pos.Y = msg.ReadSingle();
                                float rot = msg.ReadSingle();
                                float rotv = msg.ReadSingle();
                                float gridRot = msg.ReadSingle();
                                float force = msg.ReadSingle();
                                int ip = msg.ReadInt32();

                                Ship local = null;
                                if (allShips.ContainsKey(sid))
                                {
                                    local = allShips[sid];
                                }
                                if (local != null)
                                {
                                    //relevant hardness values
                                    local.tempArmorHardness = rotv;
                                    // The values read as rotv, gridRot and force are used as
                                    // armor, shield and general hardness for the replay.
                                    local.tempShieldHardness = gridRot;
                                    local.tempHardness = force;
                                    //draw explosion and find pixel updates
                                    local.explosiveCollisionNetReplayClient(t, dir, pos, rot, this, ip);
                                }
                            }
                            else
                            {
                                // Pixel updates use a compact index: a true flag means the
                                // previous index plus one, and false means an explicit uint
                                // follows.
                                int mCount = msg.ReadInt32();

                                Ship local = null;
                                int width = 1;
                                if (allShips.ContainsKey(sid))
                                {
                                    local = allShips[sid];
                                    width = local.Width;
                                }
                                // Toggles on every update, so damage particles are drawn for every
                                // other update only.
                                bool localCount = true;
                                SpriteUpdate mole = SpriteUpdate.newPooled();
                                uint localIndex = 0;
                                for (int j = 0; j < mCount; j++)
                                {
                                    // For example, flags false(40), true, true give indices 40, 41
                                    // and 42.
                                    if (msg.ReadBoolean())
                                    {
                                        localIndex++;
                                    }
                                    else
                                    {
                                        localIndex = msg.ReadUInt32();
                                    }
                                    PixelUpdate update = new PixelUpdate();
                                    update.startIndex = localIndex;
                                    update.isTop = msg.ReadBoolean();
                                    update.isDamage = msg.ReadBoolean();
                                    update.val = msg.ReadByte();

                                    mole.add(update);
                                    if (local == PLAYER.currentShip && update.isDamage && localCount)
                                    {
                                        //draw damage on ship overlay
                                        Vector3 damDisplay = new Vector3(2 * (j % width), 2 * (j / width), 0);
                                        // Damage on the player's own ship adds an overlay particle
                                        // at a grid position taken from the update's place in the
                                        // list, laid out by ship width.
                                        PARTICLE.sigSystems[0].addParticle(damDisplay, new Vector3(0.1f, 0.1f, 0), 0.12f, 0.4f);
                                    }
                                    localCount = !localCount;
                                }
                                if (local != null)
                                {
                                    // Updates are published to the ship's cosm only when the ship
                                    // is known; for an unknown ship they are read and dropped.
                                    local.publisher.publishCosm(mole);
                                }
                            }
                        }
                    }
                    break;
                // Removes a rectangle of tiles from a ship. When the flag is set, the tiles become
                // a new ship split off from it.
                case ClientMessageType.break_update:
                    {
                        ulong id = msg.ReadUInt64();
                        ulong offShootId = msg.ReadUInt64();
                        ushort w = msg.ReadUInt16();
                        ushort h = msg.ReadUInt16();
                        int start = msg.ReadInt32();
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        // The tile mask is w×h flags in row order.
                        bool[] whichTiles = new bool[w * h];
                        for (int i = 0; i < whichTiles.Length; i++)
                        {
                            whichTiles[i] = msg.ReadBoolean();
                        }
                        if (msg.ReadBoolean())//local is new
                        {
                            ulong sid = msg.ReadUInt64();
                            ulong faction = msg.ReadUInt64();
                            if (!allShips.ContainsKey(id)) { break; }
                            // The split is described to the publisher, which splits it off; the
                            // new ship takes the sent faction when it already exists.
                            ShipBreakUpdate sbu = new ShipBreakUpdate(w, h);
                            sbu.startIndex = start;
                            sbu.addVelocity = vel;
                            sbu.addRotation = rot;
                            sbu.whichTiles = whichTiles;
                            sbu.sid = sid;
                            // The split carries no crew.
                            sbu.crew = new Crew[0];
                            
                            Ship s = allShips[id];
                            s.publisher.publishShardFromServer(sbu);
                            s.parseBreakUpdates(this);
                            s.dataChangedT = true;
                            s.dataChangedB = true;

                            if (allShips.ContainsKey(sid))
                            {
                                allShips[sid].faction = faction;
                            }

                            // The new ship's ID is shown as an alert.
                            SCREEN_MANAGER.alerts.Enqueue(sbu.sid.ToString());
                        }
                        else
                        {
                            // Without a split, the masked tiles are cleared in place in both
                            // layers of the ship.
                            if (!allShips.ContainsKey(id)) { break; }
                            Ship s = allShips[id];
                            // The loops cover h rows and w columns; the +2 and the start at 1
                            // cancel out.
                            int localH = h + 2;
                            int localW = w + 2;
                            uint spotOffset = 0;
                            int sample = start;
                            for (int a = 1; a < localH - 1; a++)
                            {
                                for (int b = 1; b < localW - 1; b++)
                                {

                                    if (whichTiles[spotOffset])
                                    {
                                        s.topD[sample].A = 0;
                                        s.botD[sample].A = 0;
                                    }

                                    spotOffset++;
                                    // At the end of a row the sample index jumps by Width−(w−1);
                                    // for example w=3 and Width=10 from start 5 visits 5, 6, 7 and
                                    // then 15, 16, 17.
                                    if (spotOffset % w == 0)
                                    {
                                        sample -= w;
                                        sample += s.Width;
                                        sample++;
                                    }
                                    else
                                    {
                                        sample++;
                                    }
                                }
                            }

                            // Both layers are marked changed so the ship is redrawn.
                            s.dataChangedT = true;
                            s.dataChangedB = true;
                        }
                    }
                    break;
                // Creates a ship, station or asteroid with blank art of the given size. Real art
                // arrives later through asset_hash and the asset messages.
                case ClientMessageType.new_ship:
                    {
                        ulong id = msg.ReadUInt64();
                        int wid = msg.ReadInt32();
                        int hei = msg.ReadInt32();
                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 art = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        float rotv = msg.ReadSingle();
                        float maxShield = msg.ReadSingle();
                        int Tc = msg.ReadInt32();
                        TurretType[] ts = new TurretType[Tc];
                        for (int i = 0; i < Tc; i++)
                        {
                            ts[i] = (TurretType)msg.ReadUInt16();
                        }
                        ulong faction = msg.ReadUInt64();
                        bool isStation = msg.ReadBoolean();
                        bool isAsteroid = msg.ReadBoolean();
                        bool isDockable = msg.ReadBoolean();
                        // The buffers are width×height pixels; for example 64 by 32 gives 2048
                        // entries in each layer.
                        int length = hei * wid;
                        Color[] mdif = new Color[length];
                        Color[] mdifBot = new Color[length];
                        Color[] mBumpBot = new Color[length];
                        Color[] malphaTop = new Color[length];
                        Color[] mEmitBot = new Color[length];
                        Color blk = new Color(0, 0, 0, 0);
                        // Defaults: transparent diffuse layers, black bump, white top alpha and a
                        // flat emissive colour, until the real layers arrive.
                        for (int i = 0; i < length; i++)
                        {
                            mdif[i] = blk;
                            mdifBot[i] = blk;
                            mBumpBot[i] = Color.Black;
                            malphaTop[i] = Color.White;
                            mEmitBot[i] = new Color(127,127,254);
                        }

                        // Stations go only into the stations list, never allShips, which is why
                        // several handlers search stations separately.
                        if (isStation)
                        {
                            Station s = new Station(mdif, mdifBot, mEmitBot, malphaTop, mBumpBot, wid, hei, null);//temp station for state changing client modes
                            s.turrets = TURRET_BAG.makeTurrets(ts);
                            foreach (Turret t in s.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = s;
                                }
                            }
                            s.dataChangedE = true; //using a max size array, so engine will unset itself once it finds a mismatch
                            s.id = id;
                            s.position = pos;
                            s.velocity = vel;
                            s.rotationAngle = rot;
                            s.rotationVelocity = rotv;
                            s.shieldCap = maxShield;
                            s.grid = grid;
                            s.artOrigin = art;
                            s.faction = faction;

                            // The docking flag is applied before the hitbox is computed and the
                            // station is stored.
                            s.toggleDocking(isDockable);

                            s.findHitbox();
                            stations.Add(s);
                        }
                        else if (isAsteroid)
                        {
                            // Asteroids are stored both in allShips and in the ore list.
                            OreRock o = new OreRock(mdif, mdifBot, mBumpBot, malphaTop, mEmitBot, wid, hei);//temp station for state changing client modes
                            o.dataChangedE = true; //using a max size array, so engine will unset itself once it finds a mismatch
                            o.id = id;
                            o.position = pos;
                            o.velocity = vel;
                            o.rotationAngle = rot;
                            o.rotationVelocity = rotv;
                            o.shieldCap = maxShield;
                            o.grid = grid;
                            o.artOrigin = art;
                            o.faction = faction;
                            allShips[id] = o;
                            ore.Add(o);
                            o.resetTempValues();
                        }
                        else
                        {
                            // Ordinary ships get their turrets built from the sent types, each
                            // linked back to the ship.
                            Ship s = new Ship(mdif, mdifBot, mBumpBot, malphaTop, mEmitBot, wid, hei);
                            s.turrets = TURRET_BAG.makeTurrets(ts);
                            foreach (Turret t in s.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = s;
                                }
                            }
                            s.dataChangedE = true; //using a max size array, so engine will unset itself once it finds a mismatch
                            s.id = id;
                            s.position = pos;
                            s.velocity = vel;
                            s.rotationAngle = rot;
                            s.rotationVelocity = rotv;
                            s.shieldCap = maxShield;
                            s.grid = grid;
                            s.artOrigin = art;
                            s.faction = faction;

                            s.toggleDocking(isDockable);
                            // Assigning by key replaces any ship that already had this ID.
                            allShips[id] = s;
                            s.resetTempValues();
                        }
                    }
                    break;
                // Despawns a ship by ID, or removes a station with that ID.
                case ClientMessageType.remove_ship:
                    {
                        ulong id = msg.ReadUInt64();
                        if (allShips.ContainsKey(id))
                        {
                            Ship s = allShips[id];
                            despawnShip(s);
                        }
                        else
                        {
                            foreach (Station s in stations)
                            {
                                if (s.id == id)
                                {
                                    stations.Remove(s);
                                    // Returning right after Remove ends readData for this message
                                    // before the station list is enumerated again.
                                    return;
                                }
                            }
                        }
                    }
                    break;
                // Applies a server position update. The ship either snaps to it or rubber-bands
                // toward a predicted point over half a second.
                case ClientMessageType.ship_position:
                    {
                        ulong id = msg.ReadUInt64();
                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        float rotv = msg.ReadSingle();
                        float shield = msg.ReadSingle();
                        byte crew = msg.ReadByte();
                        ulong aggro = msg.ReadUInt64();
                        bool anims = msg.ReadBoolean();
                        if (allShips.ContainsKey(id))
                        {
                            Ship s = allShips[id];
                            // After a mode change or a dock, the ship snaps once and later updates
                            // rubber-band again.
                            if (s.rubberOverried)
                            {
                                s.position = pos;
                                s.rubberOverried = false;
                            }
                            else
                            {
                                // The target is where the server ship will be in 0.5 seconds. For
                                // example, server position (100,0), velocity (20,0) and local
                                // position (90,0) give target (110,0) and rubber velocity (40,0),
                                // covering 20 units in 0.5 s.
                                Vector2 predict = pos + vel * 0.5f;
                                s.rubberDuration = 0.5f;
                                s.rubberVelocity = (predict - s.position) / 0.5f;
                            }

                            // The server heading goes to rotationOnServer, so update turns the
                            // ship toward it smoothly instead of snapping.
                            s.velocity = vel;
                            s.rotationOnServer = rot;
                            s.crewCount = crew;
                            s.rotationVelocity = rotv;
                            s.animateEnginesOverride = anims;
                            s.shieldReserve = shield;
                            s.aggroTarget = aggro;
                        }
                    }
                    break;
                // Starts a chunked asset transfer for an entity and layer. Either the transfer is
                // flagged empty or a total size and first chunk follow.
                case ClientMessageType.start_asset:
                    syncID = msg.ReadUInt64();
                    texID = msg.ReadByte();
                    // An empty asset calls applyAsset with no data.
                    if (msg.ReadBoolean())//is last
                    {
                        pngDat = null;
                        applyAsset();
                    }
                    else
                    {
                        int size = msg.ReadInt32();
                        ushort length = msg.ReadUInt16();

                        // A negative size or a first chunk longer than the total is rejected, and
                        // any buffer from an earlier transfer is dropped.
                        if (size < 0 || length > size)
                        {
                            pngDat = null;
                            break;
                        }

                        pngDat = new byte[size];
                        //parse the first set
                        for (int i = 0; i < length; i++)
                        {
                            pngDat[i] = msg.ReadByte();
                        }
                        // When the first chunk already fills the buffer, the asset is applied at
                        // once; otherwise continue_asset messages fill the rest.
                        if (length != pngDat.Length)
                        {
                            //more parts follow
                            break;
                        }
                        applyAsset();
                    }
                    break;
                // Adds a chunk at a byte offset and applies the asset once the last byte is
                // filled.
                case ClientMessageType.continue_asset:
                    {
                        //parse the next set
                        ushort length = msg.ReadUInt16();
                        int previous = msg.ReadInt32();
                        // The chunk must fit inside the buffer; for example a 5000-byte asset
                        // accepts 1400 bytes at offset 3600 but not at 3601.
                        if (pngDat == null || previous < 0 || previous > pngDat.Length - length)
                        {
                            break;
                        }
                        int stop = previous + length;

                        for (int i = previous; i < stop; i++)
                        {
                            pngDat[i] = msg.ReadByte();
                        }

                        // The asset is applied only when this chunk ends exactly at the buffer's
                        // end, so chunks must arrive with the final one last.
                        if (stop != pngDat.Length)
                        {
                            //more parts follow
                            break;
                        }
                        applyAsset();
                    }
                    break;
                // Applies a dock result: failure shows the dock marker briefly, success docks a
                // child to a parent or undocks a ship.
                case ClientMessageType.dock_performed:
                    //true for success, false for failure
                    if (!msg.ReadBoolean())
                    {
                        // 0.6 seconds of marker time, counted down in update.
                        showDockTimer = 0.6f;
                    }
                    else
                    {
                        //false for undocking, true for docking
                        if (msg.ReadBoolean())
                        {
                            // The fields read as jump and drot are read to keep the layout but are
                            // not applied.
                            ulong parent = msg.ReadUInt64();
                            ulong child = msg.ReadUInt64();
                            Vector2 jump = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            float drot = msg.ReadSingle();
                            Vector2 doff = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            float drota = msg.ReadSingle();
                            Ship dockPrim = null;
                            Ship dockPort = null;
                            // Parent and child are looked up in allShips first, then among
                            // stations; ships found in allShips snap to their next server
                            // position.
                            if (allShips.ContainsKey(parent))
                            {
                                dockPrim = allShips[parent];
                                dockPrim.rubberOverried = true;
                            }
                            if (dockPrim == null)
                            {
                                foreach (Station s in stations)
                                {
                                    if (s.id == parent)
                                    {
                                        dockPrim = s;
                                    }
                                }
                            }
                            if (allShips.ContainsKey(child))
                            {
                                dockPort = allShips[child];
                                dockPort.rubberOverried = true;
                            }
                            if (dockPort == null)
                            {
                                foreach (Station s in stations)
                                {
                                    if (s.id == child)
                                    {
                                        dockPort = s;
                                    }
                                }
                            }

                            // Both ends must be found; the child records its parent, offset and
                            // rotation, and update then places it from these.
                            if (dockPrim != null && dockPort != null)
                            {
                                dockPort.dockedAt = dockPrim;
                                dockPort.dockOffset = doff;
                                dockPort.dockRot = drota;
                                dockPrim.docked.Add(dockPort);
                            }
                        }
                        else
                        {
                            // Undock takes only the ship ID, and only ships in allShips are
                            // undocked here.
                            ulong id = msg.ReadUInt64();
                            if (allShips.ContainsKey(id))
                            {
                                allShips[id].performUndock(true, this);
                            }
                        }
                    }
                    break;
                // Sets animation states by index on a ship's publisher; missing ships or
                // publishers are reported in local chat.
                case ClientMessageType.anim_state:
                    {
                        ulong sid = msg.ReadUInt64();
                        ushort length = msg.ReadUInt16();
                        if (allShips.ContainsKey(sid))
                        {
                            Ship s = allShips[sid];
                            if (s.publisher != null)
                            {
                                for (int i = 0; i < length; i++)
                                {
                                    int index = msg.ReadInt32();
                                    bool state = msg.ReadBoolean();
                                    // When the ship or publisher is missing, the index and state
                                    // pairs are not read.
                                    s.publisher.animStates[index] = state;
                                }
                            }
                            else
                            {
                                SCREEN_MANAGER.widgetChat.AddMessage("animation state ignored because ship publisher is null", MessageTarget.Local);
                            }
                        }
                        else
                        {
                            SCREEN_MANAGER.widgetChat.AddMessage("animation state ignored due to missing ship", MessageTarget.Local);
                        }
                    }
                    break;
                // Sets a ship's faction when the ship is known.
                case ClientMessageType.set_faction:
                    {
                        ulong sid = msg.ReadUInt64();
                        ulong faction = msg.ReadUInt64();
                        if (allShips.ContainsKey(sid))
                        {
                            allShips[sid].faction = faction;
                        }
                    }
                    break;
                // A true approval sends the stored design; with nothing stored, the approval does
                // nothing.
                case ClientMessageType.approve_spawn:
                    if (msg.ReadBoolean() && spawnDesired != null)
                    {
                        sendSpawnData();
                    }
                    break;
                // Receives the art hashes for up to five layers of an entity. Locally stored art
                // is applied at once, and the server is told which layers were handled.
                case ClientMessageType.asset_hash:
                    {
                        ulong sid = msg.ReadUInt64();
                        string top = null;
                        string bot = null;
                        string db = null;
                        string ds = null;
                        string de = null;
                        if (msg.ReadBoolean())
                        {
                            top = msg.ReadString();
                        }
                        if (msg.ReadBoolean())
                        {
                            bot = msg.ReadString();
                        }
                        if (msg.ReadBoolean())
                        {
                            db = msg.ReadString();
                        }
                        // Wire order is top, bottom, bump, emissive, then specular: de is read
                        // before ds.
                        if (msg.ReadBoolean())
                        {
                            de = msg.ReadString();
                        }
                        if (msg.ReadBoolean())
                        {
                            ds = msg.ReadString();
                        }
                        Ship s = null;
                        if (allShips.ContainsKey(sid))
                        {
                            s = allShips[sid];
                        }
                        else
                        {
                            foreach (Station c in stations)
                            {
                                if (c.id == sid)
                                {
                                    s = c;
                                    break;
                                }
                            }
                        }

                        // For an unknown entity all five flags are sent as false.
                        if (s == null)
                        {
                            NetOutgoingMessage m = controlServer.CreateMessage();
                            m.Write((byte)ClientMessageType.request_art);
                            m.Write(sid);
                            m.Write(false);
                            m.Write(false);
                            m.Write(false);
                            m.Write(false);
                            m.Write(false);
                            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
                        }
                        else
                        {
                            bool needsTop = false;
                            bool needsBot = false;
                            bool needsDb = false;
                            bool needsDe = false;
                            bool needsDs = false;
                            // A hash present in hasArt is loaded from local storage; an unknown
                            // hash is added once to waitingArt, so the decoded asset can be stored
                            // under it later.
                            if (top != null)
                            {
                                if (hasArt.Contains(top))
                                {
                                    // Applying a stored top layer also sets its flag and requests
                                    // a mass refresh.
                                    s.topD = CHARACTER_DATA.getArt(top);
                                    needsTop = true;
                                    s.massRefresh = true;
                                }
                                else if (!waitingArt.Contains(top))
                                {
                                    waitingArt.Add(top);
                                }
                            }
                            if (bot != null)
                            {
                                if (hasArt.Contains(bot))
                                {
                                    s.botD = CHARACTER_DATA.getArt(bot);
                                    // Asteroids recount their ore after a new bottom layer.
                                    if (s.GetType() == typeof(OreRock))
                                    {
                                        ((OreRock)s).countOre();
                                    }
                                }
                                else if (!waitingArt.Contains(bot))
                                {
                                    waitingArt.Add(bot);
                                }
                            }
                            if (db != null)
                            {
                                if (hasArt.Contains(db))
                                {
                                    s.bumpD = CHARACTER_DATA.getArt(db);
                                    needsDb = true;
                                }
                                else if (!waitingArt.Contains(db))
                                {
                                    waitingArt.Add(db);
                                }
                            }
                            if (de != null)
                            {
                                if (hasArt.Contains(de))
                                {
                                    s.emitD = CHARACTER_DATA.getArt(de);
                                    needsDe = true;
                                }
                                else if (!waitingArt.Contains(de))
                                {
                                    waitingArt.Add(de);
                                }
                            }
                            if (ds != null)
                            {
                                if (hasArt.Contains(ds))
                                {
                                    s.specD = CHARACTER_DATA.getArt(ds);
                                    needsDs = true;
                                }
                                else if (!waitingArt.Contains(ds))
                                {
                                    waitingArt.Add(ds);
                                }
                            }
                            // All three change flags are set even when no layer was applied.
                            s.dataChangedT = true;
                            s.dataChangedB = true;
                            s.dataChangedE = true;

                            // The five flags are written in the same layer order as the hashes
                            // were read.
                            NetOutgoingMessage m = controlServer.CreateMessage();
                            m.Write((byte)ClientMessageType.request_art);
                            m.Write(sid);
                            m.Write(needsTop);
                            m.Write(needsBot);
                            m.Write(needsDb);
                            m.Write(needsDe);
                            m.Write(needsDs);
                            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);
                        }
                    }
                    break;
                // Rebuilds a ship's turrets from an optional list; a missing list removes all
                // turrets.
                case ClientMessageType.change_turrets:
                    {
                        ulong sid = msg.ReadUInt64();
                        TurretType[] ts = null;
                        if (msg.ReadBoolean())
                        {
                            int TC = msg.ReadInt32();
                            ts = new TurretType[TC];
                            for (int i = 0; i < TC; i++)
                            {
                                // Each slot has a presence flag; empty slots become
                                // TurretType.none.
                                if (msg.ReadBoolean())
                                {
                                    ts[i] = (TurretType)msg.ReadUInt16();
                                }
                                else
                                {
                                    ts[i] = TurretType.none;
                                }
                            }
                        }
                        if (!allShips.ContainsKey(sid)) { break; }
                        Ship s = allShips[sid];
                        if (ts != null)
                        {
                            s.turrets = TURRET_BAG.makeTurrets(ts);
                            foreach (Turret t in s.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = s;
                                }
                            }
                        }
                        else
                        {
                            s.turrets = null;
                        }

                        //it is possible that this will come after the bots, while the entity is a station
                        if (botsReceived.Contains(s.id) && s != PLAYER.currentShip)
                        {
                            // When the texID 3 asset already arrived for a ship other than the
                            // player's, its interior is rebuilt: the cosm is cleared and the
                            // docking spots are stepped.
                            MicroCosm cosm = new MicroCosm(s, s.topD, s.botD, 0);
                            s.cosm = null;
                            foreach (DockSpot d in s.docking)
                            {
                                d.step(1f, this);
                            }

                            // For an exact Station, toggling docking on triggers the interior
                            // rebuild.
                            if (s.GetType() == typeof(Station))
                            {
                                s.toggleDocking(true); //will trigger a cosm check which will create the new cosm
                            }
                        }
                    }
                    break;
                // Syncs cargo pod positions by index: updates existing pods, adds missing ones and
                // trims extras.
                case ClientMessageType.cargo_pods:
                    {
                        int length = msg.ReadInt32();

                        for (int i = 0; i < length; i++)
                        {
                            Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                            //add cargo here
                            if (cargo.Count <= i)
                            {
                                cargo.Add(new CargoPod(pos));
                            }
                            else
                            {
                                cargo[i].position = pos;
                            }
                        }
                        // Pods beyond the new count are removed from the end.
                        while (cargo.Count > length)
                        {
                            cargo.RemoveAt(cargo.Count - 1);
                        }
                    }
                    break;
                // Adds a pod at a location, or removes the pod nearest to it.
                case ClientMessageType.cargo_ejected:

                    {
                        Vector2 loc = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        if (msg.ReadBoolean())
                        {
                            cargo.Add(new CargoPod(loc));
                        }
                        else
                        {
                            // The nearest pod within 1000 units is removed; for example pods at
                            // 300 and 1200 units remove the first one, and if every pod is farther
                            // than 1000 units nothing is removed.
                            float shortest = 2e6f;
                            CargoPod shortp = null;
                            foreach (CargoPod c in cargo)
                            {
                                float short2 = Vector2.Distance(loc, c.position);
                                if (short2 < shortest)
                                {
                                    shortest = short2;
                                    shortp = c;
                                }
                            }
                            if (shortp != null && shortest < 1000)
                            {
                                cargo.Remove(shortp);
                            }
                        }
                    }
                    break;
                // Either rewards with capacity and credits, or a finished research item.
                case ClientMessageType.rewards:
                    if (msg.ReadBoolean())//rewards
                    {
                        uint cap = msg.ReadUInt32();
                        uint cred = msg.ReadUInt32();
                        // Floating reward text is shown only outside interior mode and only for
                        // non-zero amounts.
                        if (cap > 0 && PLAYER.currentShip != null && mode != ClientMode.interior)
                        {
                            PLAYER.currentShip.floatyText.Enqueue("Capacity +" + SCREEN_MANAGER.formatCreditString(cap));
                        }
                        if (cred > 0)
                        {
                            // Received credits are added to the character's credits.
                            CHARACTER_DATA.credits += cred;

                            if (PLAYER.currentShip != null && mode != ClientMode.interior)
                            {
                                PLAYER.currentShip.floatyText.Enqueue("Credits +" + SCREEN_MANAGER.formatCreditString(cred));
                            }
                        }
                    }
                    else //research
                    {
                        // The research item is created from its ID and finished immediately.
                        ResearchProgress res = new ResearchProgress(msg.ReadUInt32());

                        res.finish();
                    }
                    break;
                // Queues an ejected crew member as a corpse; updateCrew moves it into the corpse
                // list.
                case ClientMessageType.crew_ejected:
                    {
                        string name = msg.ReadString();
                        Vector2 position = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 velocity = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                        Crew c = new Crew();
                        c.position = position;
                        c.velocity = velocity;
                        c.name = name;
                        newcorpses.Enqueue(c);
                    }
                    break;
                // Builds a map annotation for a grid. Kind 0 adds a blueprint tooltip, tier art
                // and a progress bar; any other kind adds a bare annotation.
                case ClientMessageType.map_annotation:
                    {
                        MapAnnotation ma = new MapAnnotation();
                        ma.grid = new Point(msg.ReadInt32(), msg.ReadInt32());
                        ma.position = Vector2.Zero;

                        // The position is always zero; the annotation is located by grid only.
                        if (msg.ReadByte() == 0) //actual annotation
                        {
                            uint blueprint = msg.ReadUInt32();
                            ToolTip t = new ToolTip();
                            // Module blueprints get a module preview and description; other
                            // blueprints use the stored description when there is one.
                            if (LOOTBAG.modules.ContainsKey(blueprint))
                            {
                                Module m = TILEBAG.getModule(LOOTBAG.modules[blueprint]);
                                t.setModulePreview(LOOTBAG.modules[blueprint]);
                                if (m != null && m.tip != null)
                                {
                                    t.description = "Module blueprints: " + m.tip.tip;
                                }
                                else
                                {
                                    t.description = "Module blueprints";
                                }
                            }
                            else if (LOOTBAG.description.ContainsKey(blueprint))
                            {
                                t.description = LOOTBAG.description[blueprint];
                            }
                            // Ship blueprints also show the matching ship art.
                            if (LOOTBAG.ships.ContainsKey(blueprint))
                            {
                                t.image = SHIPBAG.aiBots[LOOTBAG.ships[blueprint]];
                            }
                            // Blueprints already excluded from research are marked "Already
                            // known".
                            if (PLAYER.currentGame != null && CHARACTER_DATA.hasResearchExclusion(blueprint))
                            {
                                t.addStat("Already known", "", true);
                            }
                            ma.tip = t;

                            ma.artSource = new Rectangle(128, 0, 64, 64); // loot crate
                            // The default art stays in use when the blueprint has no tier entry.
                            int tier = 3;
                            if (LOOTBAG.tier.ContainsKey(blueprint))
                            {
                                tier = LOOTBAG.tier[blueprint];
                                // Tiers 1 to 4 pick one of three 256 by 256 art rectangles and an
                                // icon tier; any other tier uses the tier-4 art.
                                switch (tier)
                                {
                                    case 1: //npc X
                                        ma.artSource = new Rectangle(0, 0, 256, 256);
                                        ma.tip.tierIcontype = TierIcon.tier1;
                                        break;
                                    case 2: //crate _
                                        ma.artSource = new Rectangle(256, 0, 256, 256);
                                        ma.tip.tierIcontype = TierIcon.tier2;
                                        break;
                                    case 3: //crate _

                                        ma.artSource = new Rectangle(256, 0, 256, 256);
                                        ma.tip.tierIcontype = TierIcon.tier25;
                                        break;
                                    case 4: //mainframe 
                                        ma.artSource = new Rectangle(512, 0, 256, 256);
                                        ma.tip.tierIcontype = TierIcon.tier3;
                                        break;
                                    default: //tier5 - unknonw X
                                        ma.artSource = new Rectangle(512, 0, 256, 256);
                                        ma.tip.tierIcontype = TierIcon.tier3;
                                        break;
                                }
                            }

                            // The find progress is always read for kind 0 and shown on a dynamic
                            // progress stat.
                            int currentFind = msg.ReadInt32();
                            int maybe = msg.ReadInt32();

                            ma.progress = t.addDynamic("Progress:", StatProgressType.energy);
                            ma.progress.updateStat(Convert.ToInt32(currentFind), Convert.ToInt32(maybe));
                            ma.tip.tip = t.tip;
                        }

                        // An older annotation for the same grid is removed first; the break right
                        // after Remove stops the foreach.
                        foreach (MapAnnotation maNew in mapAnnotations)
                        {
                            if (maNew.grid == ma.grid)
                            {
                                mapAnnotations.Remove(maNew);
                                break;
                            }
                        }

                        mapAnnotations.Add(ma);
                    }
                    break;
                // Starts or removes a fire on a ship through its publisher; unknown ships are
                // skipped.
                case ClientMessageType.fire_started:
                    {
                        ulong id = msg.ReadUInt64();
                        uint eid = msg.ReadUInt32();
                        bool alive = msg.ReadBoolean();

                        if (!allShips.ContainsKey(id)) { break; }

                        if (alive)
                        {
                            allShips[id].publisher.igniteRemote(eid);
                        }
                        else
                        {
                            allShips[id].publisher.igniteRemovedRemote(eid);
                        }
                    }
                    break;
                // Unlocks a hull from five art hashes. The art must already be stored locally, and
                // the layers are cleaned up before being handed to character data.
                case ClientMessageType.ship_unlock:
                    {
                        string top = msg.ReadString();
                        string bottom = msg.ReadString();
                        string bump = msg.ReadString();
                        string emit = msg.ReadString();
                        string spec = msg.ReadString();
                        int colors = msg.ReadInt32();
                        int radius = msg.ReadInt32();
                        bool upgrade = msg.ReadBoolean();
                        float timeSecs = msg.ReadSingle();
                        float cost = msg.ReadSingle();

                        bool hasTop = (hasArt.Contains(top));
                        bool hasBottom = (hasArt.Contains(bottom));
                        bool hasBump = (hasArt.Contains(bump));
                        bool hasEmit = (hasArt.Contains(emit));
                        bool hasSpec = (hasArt.Contains(spec));

                        // If any of the five layers is missing locally, the unlock fails with an
                        // alert and nothing is stored.
                        if (hasTop && hasBottom && hasBump && hasEmit && hasSpec)
                        {
                            Color[] topD = CHARACTER_DATA.getArt(top);
                            Color[] botD = CHARACTER_DATA.getArt(bottom);
                            Color[] bumpD = CHARACTER_DATA.getArt(bump);
                            Color[] emitD = CHARACTER_DATA.getArt(emit);
                            Color[] specD = CHARACTER_DATA.getArt(spec);
                            Color cl = new Color(0, 0, 0, 0);
                            // Cleans each pixel: a white bottom becomes transparent, then a black
                            // bottom or a shield tile colour clears the top pixel, and any other
                            // colour makes the top opaque.
                            for (int i = 0; i < topD.Length; i++)
                            {
                                if (botD[i].R == 255 && botD[i].G == 255 && botD[i].B == 255)
                                {
                                    botD[i] = cl;
                                }
                                if (botD[i].R == 0 && botD[i].G == 0 && botD[i].B == 0)
                                {
                                    topD[i] = cl;
                                }
                                else if (TILEBAG.isShieldTileColor(ref botD[i]))
                                {
                                    topD[i] = cl;
                                }
                                else
                                {
                                    topD[i].A = 255;
                                }
                                // Bottom alpha follows colour: black pixels become transparent and
                                // all others opaque.
                                if (botD[i].R == 0 && botD[i].G == 0 && botD[i].B == 0)
                                {
                                    botD[i].A = 0;
                                }
                                else
                                {
                                    botD[i].A = 255;
                                }
                            }

                            // The upgrade flag chooses between unlocking the hull now and starting
                            // or discounting its research with the sent time and cost.
                            if (upgrade)
                            {
                                CHARACTER_DATA.unlockHull(topD, botD, bumpD, emitD, specD, colors, radius);
                            }
                            else
                            {
                                CHARACTER_DATA.startOrDiscountShipResearch(top, bottom, bump, emit, spec, topD, botD, bumpD, emitD, specD, colors, radius, timeSecs, cost);
                            }
                        }
                        else
                        {
                            SCREEN_MANAGER.alerts.Enqueue("asset hash invalid for unlock");
                        }
                    }
                    break;
                // Shows server text as an alert.
                case ClientMessageType.player_alert:
                    {
                        string text = msg.ReadString();
                        SCREEN_MANAGER.alerts.Enqueue(text);
                    }
                    break;
                // Shows, updates or ends a remote beam effect, keyed by emit type.
                case ClientMessageType.beam_data:
                    {
                        byte emitType = msg.ReadByte();
                        // Terminating hides the beam and forgets it; an unknown emit type does
                        // nothing.
                        if (msg.ReadBoolean()) //terminate
                        {
                            if (visibleBeams.ContainsKey(emitType))
                            {
                                visibleBeams[emitType].visible = false;
                                visibleBeams.Remove(emitType);
                            }
                        }
                        else
                        {
                            ulong instigatorID = msg.ReadUInt64();
                            // An init message replaces any existing beam of this emit type with a
                            // new, animation-only particle built from the sent fire types.
                            if (msg.ReadBoolean())//init issue
                            {
                                if (visibleBeams.ContainsKey(emitType))
                                {
                                    visibleBeams[emitType].visible = false;
                                }
                                List<FireType> localTypes = new List<FireType>();
                                byte count = msg.ReadByte();
                                for (int i = 0; i < count; i++)
                                {
                                    localTypes.Add((FireType)msg.ReadByte());
                                }
                                BeamParticleRev3 p = new BeamParticleRev3(localTypes);
                                p.animateOnly = true;
                                this.visibleBeams[emitType] = p;

                                p.visible = true;
                                animations.Add(p);
                            }
                            // Every update gives the beam 0.4 seconds of net timer.
                            if (visibleBeams.ContainsKey(emitType))
                            {
                                BeamParticleRev3 localParticle = visibleBeams[emitType];
                                localParticle.netTimer = 0.4f;
                                // A beam that had been hidden is added back to the animation list
                                // when it is not already in it.
                                if(!localParticle.visible && !animations.Contains(localParticle))
                                {
                                    animations.Add(localParticle);
                                }
                                localParticle.visible = true;
                                byte emitterIndex = msg.ReadByte();
                                byte emitterSubIndex = msg.ReadByte();
                                localParticle.destination = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                                // A hit ID that is not a known ship leaves the previous hit in
                                // place; no hit flag clears the hit.
                                if (msg.ReadBoolean()) //hit present
                                {
                                    ulong hitKey = msg.ReadUInt64();
                                    if (allShips.ContainsKey(hitKey))
                                    {
                                        Ship hit = allShips[hitKey];
                                        localParticle.hit = hit;
                                    }
                                }
                                else
                                {
                                    localParticle.hit = null;
                                }
                                EmitPoint p = null;
                                if (allShips.ContainsKey(instigatorID))
                                {
                                    Ship origin = allShips[instigatorID];
                                    // The emitter is resolved from the instigator's emitter group
                                    // and sub-index; a missing ship or emitter leaves the
                                    // particle's emitter unchanged.
                                    if (origin.emitters != null && origin.emitters[emitterIndex] != null && origin.emitters[emitterIndex].Count > emitterSubIndex)
                                    {
                                        p = origin.emitters[emitterIndex][emitterSubIndex];
                                    }
                                    localParticle.origin = origin;
                                }

                                if (p == null) { break; }
                                localParticle.emitter = p;
                            }
                        }
                    }
                    break;
                // Sets the active beam's energy need to the negated award; without an active
                // console beam the message is ignored.
                case ClientMessageType.beam_energy:
                    {
                        float awarded = msg.ReadSingle();
                        if (PLAYER.currentConsole == null || PLAYER.currentConsole.activeBeam == null) { break; }
                        PLAYER.currentConsole.activeBeam.energyNeeded = -awarded;
                    }
                    break;
                // Adds or removes a status effect on the player's ship or on the last locked
                // target.
                case ClientMessageType.status_effects:
                    {
                        bool ship = msg.ReadBoolean();
                        bool addStatus = msg.ReadBoolean();

                        bool isDebuff = msg.ReadBoolean();
                        int iconX = msg.ReadInt32();
                        int iconY = msg.ReadInt32();

                        // New effects get a 32 by 32 icon, a timer of 300 and a tooltip with
                        // optional stats.
                        if (addStatus)
                        {
                            StatusEffect se = new StatusEffect();
                            se.icon = new Rectangle(iconX, iconY, 32, 32);
                            se.isDebuff = isDebuff;
                            se.timer = 300;

                            se.tip = new ToolTip();
                            se.tip.tip = msg.ReadString();
                            se.tip.description = msg.ReadString();

                            if (msg.ReadBoolean()) //stats included
                            {
                                int statLength = msg.ReadByte();
                                for (int i = 0; i < statLength; i++)
                                {
                                    // Each stat has a strikethrough flag; struck stats read one
                                    // more bool after name and value.
                                    if (msg.ReadBoolean()) //strikethrough
                                    {
                                        se.tip.addStat(msg.ReadString(), msg.ReadString(), true, msg.ReadBoolean());
                                    }
                                    else
                                    {
                                        se.tip.addStat(msg.ReadString(), msg.ReadString(), false);
                                    }
                                }
                            }
                            // With no player ship, or a locked target that is not in allShips, the
                            // effect is dropped.
                            if (ship)
                            {
                                if (PLAYER.currentShip == null) { break; }
                                PLAYER.currentShip.status.Add(se);
                            }
                            else
                            {
                                if (!PLAYER.currentSession.allShips.ContainsKey(targetID)) { break; }
                                PLAYER.currentSession.allShips[targetID].status.Add(se);
                            }
                        }
                        else
                        {
                            // Removal matches the first effect with the same icon position and
                            // debuff flag, and stops after it.
                            if (ship)
                            {
                                //remove from ship
                                if (PLAYER.currentShip == null) { break; }
                                foreach (StatusEffect e in PLAYER.currentShip.status)
                                {
                                    if (e.icon.X == iconX && e.icon.Y == iconY && e.isDebuff == isDebuff)
                                    {
                                        PLAYER.currentShip.status.Remove(e);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (!PLAYER.currentSession.allShips.ContainsKey(targetID)) { break; }
                                Ship unamed = PLAYER.currentSession.allShips[targetID];
                                //remove from target
                                foreach (StatusEffect e in unamed.status)
                                {
                                    if (e.icon.X == iconX && e.icon.Y == iconY && e.isDebuff == isDebuff)
                                    {
                                        unamed.status.Remove(e);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Stores server progress values, updates the current sector's loot bar and
                // rebuilds the affix list.
                case ClientMessageType.progress_info:
                    {
                        capacity = msg.ReadUInt64();
                        credits = msg.ReadUInt64();
                        glory = msg.ReadUInt64();
                        gloryMax = msg.ReadUInt64();
                        pvpRank = msg.ReadInt32();
                        lootProgress = msg.ReadInt32();
                        lootGoal = msg.ReadInt32();

                        // The loot bar is updated on annotations whose grid equals the current
                        // sector's star position.
                        Point starLoc = GridRegion.starPosition(grid, 0.5f);
                        foreach (MapAnnotation a in mapAnnotations)
                        {
                            if (a.grid == starLoc && a.progress != null)
                            {
                                a.progress.updateStat(Convert.ToInt32(lootProgress / 10), Convert.ToInt32(lootGoal / 10));
                            }
                        }

                        // The affix count is a byte, followed by that many ushort affix values.
                        byte localAffixCount = msg.ReadByte();
                        affixes.Clear();
                        for (int i = 0; i < localAffixCount; i++)
                        {
                            EnemyAffix a = (EnemyAffix)msg.ReadUInt16();
                            affixes.Add(a);
                        }
                        affixExplainer = "";
                        foreach (EnemyAffix a in affixes)
                        {
                            affixExplainer += a.ToString() + "\n";
                        }
                        newAffixes = true;
                    }
                    break;
                // Stores a warp gate location for any grid, and marks the gate as present when it
                // is in the current grid.
                case ClientMessageType.warp_gate:
                    {
                        Point p = new Point(msg.ReadInt32(), msg.ReadInt32());
                        Vector2 v = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                        if (p == grid)
                        {
                            dbGateExists = true;
                            dbGateSpot = v;
                        }
                        CHARACTER_DATA.storeGate(p, v, 2);
                    }
                    break;
                // Keeps the chat roster: logouts remove names, local leaves and joins update the
                // widget, and introductions record names.
                case ClientMessageType.chatroom_data:
                    {
                        ChatMessageType t = (ChatMessageType)msg.ReadByte();
                        switch (t)
                        {
                            case ChatMessageType.logged_out:
                                {
                                    ushort id = msg.ReadUInt16();
                                    if (playerNames.ContainsKey(id))
                                    {
                                        SCREEN_MANAGER.widgetChat.RemovePlayer(playerNames[id]);
                                        playerNames.Remove(id);
                                    }
                                }
                                break;
                            // Leaving local chat removes the player from the widget but keeps the
                            // name for whispers.
                            case ChatMessageType.left_local:
                                {
                                    ushort id = msg.ReadUInt16();
                                    if (playerNames.ContainsKey(id))
                                    {
                                        SCREEN_MANAGER.widgetChat.RemovePlayer(playerNames[id]);
                                    }
                                }
                                break;
                            // An introduction adds or replaces the name for this ID.
                            case ChatMessageType.introduction:
                                {
                                    ushort id = msg.ReadUInt16();
                                    string name = msg.ReadString();

                                    playerNames[id] = name;
                                }
                                break;
                            // Joining local chat shows the player only when the name is already
                            // known.
                            case ChatMessageType.joined_local:
                                {
                                    ushort id = msg.ReadUInt16();
                                    if (playerNames.ContainsKey(id))
                                    {
                                        SCREEN_MANAGER.widgetChat.AddPlayer(playerNames[id], playerNames[id]);
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // Shows an incoming chat line. ID 0 is labelled "0:", a known ID uses its name,
                // and any other ID shows as "Unknown".
                case ClientMessageType.chat_message:
                    {
                        ushort id = msg.ReadUInt16();
                        MessageTarget channel = (MessageTarget)msg.ReadByte();
                        string message = msg.ReadString();

                        if (id == 0)
                        {
                            SCREEN_MANAGER.widgetChat.AddMessage("0:", message, channel);
                        }
                        else if (playerNames.ContainsKey(id))
                        {
                            SCREEN_MANAGER.widgetChat.AddMessage(playerNames[id], message, channel);
                            // Incoming whispers from known players are passed to the widget so a
                            // reply can target them.
                            if (channel == MessageTarget.Whisper)
                            {
                                SCREEN_MANAGER.widgetChat.ResolveNewWhisper(id);
                            }
                        }
                        else
                        {
                            SCREEN_MANAGER.widgetChat.AddMessage("Unknown", message, channel);
                        }
                    }
                    break;
                // Copies equipment, inventory and held slot from a serialized crew onto the
                // avatar. A read failure leaves the avatar unchanged.
                case ClientMessageType.avatar_data:
                    {
                        int length = msg.ReadInt32();

                        using (MemoryStream b = new MemoryStream(msg.ReadBytes(length)))
                        {
                            using (BinaryReader r = new BinaryReader(b))
                            {
                                try
                                {
                                    Crew extra = new Crew(r);
                                    PLAYER.avatar.heldArmor = extra.heldArmor;
                                    PLAYER.avatar.heldUtility = extra.heldUtility;
                                    PLAYER.avatar.vanityItem = extra.vanityItem;
                                    PLAYER.avatar.inventory = extra.inventory;
                                    PLAYER.avatar.heldSlot = extra.heldSlot;
                                }
                                catch { }
                            }
                        }
                    }
                    break;
                // Updates one inventory slot. The first flag picks the open storage or the avatar;
                // for the avatar, indexes past the inventory address special slots.
                case ClientMessageType.inventory_data:
                    if (msg.ReadBoolean()) //all data
                    {
                        int index = msg.ReadInt32();
                        if (msg.ReadBoolean())//item included
                        {
                            // A storage slot is replaced with a deserialized item, or cleared when
                            // the second flag is false; without an open storage the message is
                            // ignored.
                            if (msg.ReadBoolean()) //storage für real
                            {
                                if (PLAYER.currentStorage == null) { break; }

                                try
                                {
                                    int length2 = msg.ReadInt32();
                                    byte[] dat = new byte[length2];
                                    for (int i = 0; i < length2; i++)
                                    {
                                        dat[i] = msg.ReadByte();
                                    }
                                    InventoryItem bakeSale = ITEMBAG.readItem(new BinaryReader(new MemoryStream(dat)));
                                    PLAYER.currentStorage.inventory[index] = bakeSale;
                                }
                                catch { }
                            }
                            else //storage for shop price ;)
                            {
                                if (PLAYER.currentStorage == null) { break; }

                                PLAYER.currentStorage.inventory[index] = null;
                            }
                        }
                        else
                        {
                            // Without an item, the storage entry carries a price, and the price
                            // table is created at slot-count size when it is missing.
                            int price = msg.ReadInt32();

                            if (PLAYER.currentStorage == null) { break; }

                            if (PLAYER.currentStorage.prices == null)
                            {
                                PLAYER.currentStorage.prices = new int[PLAYER.currentStorage.slotCount];
                            }

                            PLAYER.currentStorage.prices[index] = price;
                        }
                    }
                    else
                    {
                        // Avatar slots: indexes below the inventory length are normal slots; the
                        // next five are utility, armor, vanity, the delete slot and the grabbed
                        // queue.
                        int index = msg.ReadInt32();
                        if (msg.ReadBoolean())//item included
                        {
                            try
                            {
                                int length2 = msg.ReadInt32();
                                byte[] dat = new byte[length2];
                                for (int i = 0; i < length2; i++)
                                {
                                    dat[i] = msg.ReadByte();
                                }
                                InventoryItem bakeSale = ITEMBAG.readItem(new BinaryReader(new MemoryStream(dat)));
                                // For example, with 20 inventory slots index 20 is utility, 21
                                // armor, 22 vanity, 23 delete and 24 grabbed.
                                if (index == PLAYER.avatar.inventory.Length)
                                {
                                    PLAYER.avatar.heldUtility = bakeSale;
                                }
                                else if (index == PLAYER.avatar.inventory.Length + 1)
                                {
                                    PLAYER.avatar.heldArmor = bakeSale as CrewArmor;
                                }
                                else if (index == PLAYER.avatar.inventory.Length + 2)
                                {
                                    PLAYER.avatar.vanityItem = bakeSale as Shirt;
                                }
                                else if (index == PLAYER.avatar.inventory.Length + 3)
                                {
                                    // The delete slot is held in deleteItem so the interface can
                                    // show what is about to be deleted.
                                    deleteItem = bakeSale;
                                }
                                else if (index == PLAYER.avatar.inventory.Length + 4)
                                {
                                    // Grabbed items are queued in arrival order; an empty grab
                                    // queues null.
                                    grabbed.Enqueue(bakeSale);
                                }
                                else
                                {
                                    PLAYER.avatar.inventory[index] = bakeSale;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            if (index == PLAYER.avatar.inventory.Length)
                            {
                                PLAYER.avatar.heldUtility = null;
                            }
                            else if (index == PLAYER.avatar.inventory.Length + 1)
                            {
                                PLAYER.avatar.heldArmor = null;
                            }
                            else if (index == PLAYER.avatar.inventory.Length + 2)
                            {
                                PLAYER.avatar.vanityItem = null;
                            }
                            else if (index == PLAYER.avatar.inventory.Length + 3)
                            {
                                deleteItem = null;
                            }
                            else if (index == PLAYER.avatar.inventory.Length + 4)
                            {
                                grabbed.Enqueue(null);
                            }
                            else
                            {
                                PLAYER.avatar.inventory[index] = null;
                            }
                        }
                    }
                    break;
                // Plays a sound by index when sound is enabled; a bad index is swallowed by the
                // catch.
                case ClientMessageType.play_sound:
                    {
                        try
                        {
                            int snd = msg.ReadInt32();
                            if (CONFIG.sound)
                            {
                                SCREEN_MANAGER.GameSounds[snd].play();
                            }
                        }
                        catch { }
                    }
                    break;
                // Adds floating combat text to a known ship.
                case ClientMessageType.combat_text:
                    {
                        ulong id = msg.ReadUInt64();
                        string message = msg.ReadString();

                        if (!allShips.ContainsKey(id)) { break; }
                        allShips[id].floatyText.Enqueue(message);
                    }
                    break;
                // Prompts for a party invite from a known player; an invite from an unknown ID is
                // declined automatically.
                case ClientMessageType.party_invite:
                    {
                        ushort id = msg.ReadUInt16();
                        if (playerNames.ContainsKey(id))
                        {
                            SCREEN_MANAGER.widgetPrompt.OpenPrompt("Party invitation from " + playerNames[id], acceptParty, declinetParty);
                        }
                        else
                        {
                            declinetParty(null);
                        }
                    }
                    break;
                // Replaces the party widget's entries with the listed chat IDs.
                case ClientMessageType.party_data:
                    {
                        List<ushort> sync = new List<ushort>();
                        int len = msg.ReadInt32();
                        for (int i = 0; i < len; i++)
                        {
                            sync.Add(msg.ReadUInt16());
                        }

                        SCREEN_MANAGER.widgetParty.SetEntries(sync, this);
                    }
                    break;
                // All three fields are read, and no state in this class changes.
                case ClientMessageType.ship_value_update:
                    //progress master will apply this
                    {
                        ulong id = msg.ReadUInt64();
                        byte type = msg.ReadByte();
                        float val = msg.ReadSingle();
                    }
                    break;
                // Builds pings from sensor contacts, adding faction and occupants from the
                // transceiver maps, and passes them to ParsePings.
                case ClientMessageType.sensors_data:
                    {
                        int count = msg.ReadInt32();
                        List<Ping> newPings = new List<Ping>(count);
                        for (int i = 0; i < count; i++)
                        {
                            byte type = msg.ReadByte();
                            ulong id = msg.ReadUInt64();
                            // This grid is a local read here and is stored in the ping; the
                            // session's grid field is not changed.
                            Point grid = new Point(msg.ReadInt32(), msg.ReadInt32());
                            Vector2 spot = new Vector2(msg.ReadSingle(), msg.ReadSingle());

                            Ping p = new Ping();
                            p.type = type;
                            p.id = id;
                            p.grid = grid;
                            p.spot = spot;
                            // Contacts without transceiver info keep the ping's default faction
                            // and occupants.
                            if (factionMap.ContainsKey(id))
                            {
                                p.faction = factionMap[id];
                            }
                            if (occupancyMap.ContainsKey(id))
                            {
                                p.chatIDs = occupancyMap[id];
                            }

                            newPings.Add(p);
                        }

                        ParsePings(newPings);
                    }
                    break;
                // Records a transceiver's faction and its occupants' chat IDs.
                case ClientMessageType.transceiver_info:
                    {
                        ulong id = msg.ReadUInt64();
                        ulong fac = msg.ReadUInt64();
                        byte len = msg.ReadByte();

                        List<ushort> ids = new List<ushort>(len);
                        for (int i = 0; i < len; i++)
                        {
                            ids.Add(msg.ReadUInt16());
                        }

                        factionMap[id] = fac;
                        // An empty occupant list removes the entry instead of storing an empty
                        // list.
                        if (len != 0)
                        {
                            occupancyMap[id] = ids;
                        }
                        else
                        {
                            occupancyMap.Remove(id);
                        }
                    }
                    break;
                // Moves a ship directly by server command. With the flag set, the values are added
                // as offsets; otherwise they replace position, velocity, rotation and spin.
                case ClientMessageType.server_shipmove:
                    {
                        ulong id = msg.ReadUInt64();
                        bool rubber = msg.ReadBoolean();

                        Vector2 pos = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        Vector2 vel = new Vector2(msg.ReadSingle(), msg.ReadSingle());
                        float rot = msg.ReadSingle();
                        float rotV = msg.ReadSingle();

                        if (!PLAYER.currentSession.allShips.ContainsKey(id)) { break; }

                        Ship s = PLAYER.currentSession.allShips[id];

                        // For example, a rubber move of (10,0) on a ship at (100,50) puts it at
                        // (110,50), and its velocity and rotation are shifted the same way.
                        if (rubber)
                        {
                            s.position += pos;
                            s.velocity += vel;
                            s.rotationAngle += rot;
                            s.rotationVelocity += rotV;
                        }
                        else
                        {
                            s.position = pos;
                            s.velocity = vel;
                            s.rotationAngle = rot;
                            s.rotationVelocity = rotV;
                        }
                    }
                    break;
                // Asks whether to capture the station; accepting leads to the second warning
                // prompt.
                case ClientMessageType.station_capture:
                    SCREEN_MANAGER.widgetPrompt.OpenPrompt("Capture this station?", acceptCapture, declineCapture);
                    break;
                // Queues a system activation payload for a ship's console system to process.
                case ClientMessageType.system_activation:
                    {
                        ulong shipId = msg.ReadUInt64();
                        byte consoleId = msg.ReadByte();
                        byte systemId = msg.ReadByte();
                        int len = msg.ReadInt32();
                        byte[] payload = msg.ReadBytes(len);

                        if (!allShips.ContainsKey(shipId)) { break; }
                        Ship s = allShips[shipId];
                        if (s.consoles == null) { break; }
                        if (!s.consoles.ContainsKey(consoleId)) { break; }
                        Console c = s.consoles[consoleId];
                        // The console must exist and the system index must be inside its system
                        // array and refer to a system.
                        if (c.systems == null || c.systems.Length <= systemId) { break; }
                        if (c.systems[systemId] == null) { break; }

                        //enqueue bytes for processing
                        c.systems[systemId].toExterior.Enqueue(payload);
                    }
                    break;
                // Copies engine heat, capacitor and reactor figures into the reader and marks it
                // changed.
                case ClientMessageType.gui_data:
                    engineReader.overheatingCount = msg.ReadUInt16();
                    engineReader.hotCount = msg.ReadUInt16();
                    engineReader.warmCount = msg.ReadUInt16();
                    engineReader.coldCount = msg.ReadUInt16();
                    engineReader.heatCatValue = new Vector4(msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle());
                    engineReader.emptyCount = msg.ReadUInt16();
                    engineReader.mostlyEmptyCount = msg.ReadUInt16();
                    engineReader.mostlyFullCount = msg.ReadUInt16();
                    engineReader.fullCount = msg.ReadUInt16();
                    engineReader.capacitorsCatValue = new Vector4(msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle());
                    engineReader.capacitorCurrent = msg.ReadSingle();
                    engineReader.energyPercent = msg.ReadSingle();
                    engineReader.numReactors = msg.ReadUInt16();
                    engineReader.changed = true;
                    break;
                // Reads animation flags for modules around an interior point. The client walks a
                // 200 by 200 window centred on it in the same row and column order, reading one
                // flag per tile of each listed module type.
                case ClientMessageType.module_animations:
                    try
                    {
                        ushort x = msg.ReadUInt16();
                        ushort y = msg.ReadUInt16();
                        // The window runs from 100 before to 99 after the point on each axis and
                        // is clipped to the interior; for example x=30 scans columns 0 to 129.
                        int margin = 100;
                        int maxDim = margin * 2;
                        for (int a = 0; a < maxDim; a++)
                        {
                            int sy = a + y - margin;
                            if (sy >= 0 && sy < PROCESS_REGISTER.multi_cosm.height)
                            {
                                for (int b = 0; b < maxDim; b++)
                                {
                                    int sx = b + x - margin;
                                    if (sx >= 0 && sx < PROCESS_REGISTER.multi_cosm.width)
                                    {
                                        int index = sx + sy * PROCESS_REGISTER.multi_cosm.width;
                                        Color localB = PROCESS_REGISTER.multi_cosm.bot[index];
                                        // Tiles whose bottom colour is exactly (100,100,100) are
                                        // skipped and read no flag.
                                        if (localB.R != 100 || localB.G != 100 || localB.B != 100)
                                        {
                                            if (PROCESS_REGISTER.multi_cosm.tiles[index] != null && PROCESS_REGISTER.multi_cosm.tiles[index].owner != null)
                                            {
                                                Module m = PROCESS_REGISTER.multi_cosm.tiles[index].owner;
                                                // Conduits set glow to 1 or 0, magazines and
                                                // launchers set their loaded state, and airlocks set
                                                // their door state; other module types read nothing.
                                                switch (m.type)
                                                {
                                                    case ModuleType.conduit:
                                                        bool active = msg.ReadBoolean();
                                                        Conduit c = m as Conduit;
                                                        if (active)
                                                        {
                                                            c.glow = 1;
                                                        }
                                                        else
                                                        {
                                                            c.glow = 0;
                                                        }
                                                        break;
                                                    case ModuleType.missile_magazine:
                                                        bool loaded = msg.ReadBoolean();
                                                        ((m as MissileMagazine).animation as MissileMagazineAnim).loaded = loaded;
                                                        break;
                                                    case ModuleType.launcher:
                                                        bool loaded_ = msg.ReadBoolean();
                                                        ((m as Launcher).animation as MissileTubeAnim).loaded = loaded_;
                                                        break;
                                                    case ModuleType.airlock:
                                                        bool open = msg.ReadBoolean();
                                                        ((m as Airlock).animation as ModDoorAnim).toggle = open;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    // Any failure ends the scan quietly, and the remaining flags of the message
                    // are not read.
                    break;
                // State toggles carry a kind byte; kind 0 sets the interior lighting type when an
                // interior is loaded.
                case ClientMessageType.state_toggle:
                    {
                        byte localType = msg.ReadByte();
                        switch (localType)
                        {
                            case 0: //sector lighting
                                if (PROCESS_REGISTER.currentCosm != null)
                                {
                                    PROCESS_REGISTER.currentCosm.interiorLightType = (InteriorLightType)msg.ReadByte();
                                }
                                break;
                        }
                    }
                    break;
                // Opens a dialogue menu from a serialized tree. Nodes are created first so options
                // can point to any node by index, including later ones.
                case ClientMessageType.dialogue_popup:
                    {
                        string name = msg.ReadString();
                        string art = msg.ReadString();
                        dialogueResponseKey = msg.ReadString();

                        //parse dialogue tree
                        DialogueTree[] dialogues;
                        int treeCount = msg.ReadInt32();
                        // All nodes are allocated before any are read, so an option can reference
                        // a node that is filled in later in the loop.
                        dialogues = new DialogueTree[treeCount];
                        for (int i = 0; i < treeCount; i++)
                        {
                            dialogues[i] = new DialogueTree();
                        }
                        for (int i = 0; i < treeCount; i++)
                        {
                            DialogueTree thisOne = dialogues[i];
                            thisOne.text = msg.ReadString();
                            thisOne.opcode = msg.ReadInt32();
                            int optionCount = msg.ReadInt32();

                            for (int j = 0; j < optionCount; j++)
                            {
                                string localKey = msg.ReadString();
                                int localIndex = msg.ReadInt32();
                                // An option with index −1 is read but not added.
                                if (localIndex != -1) //is including the children (this means all of the children)
                                {
                                    thisOne.addOption(localKey, dialogues[localIndex]);
                                }
                            }
                        }

                        //spawn dialogue menu
                        MultiplayerGenericAgent mul = new MultiplayerGenericAgent(name, art);
                        // Node 0 is the root shown first; the menu is stored so update can send
                        // the answer when it closes.
                        dialogue = new DialogueSelectRev2(mul, dialogues[0]);
                        SCREEN_MANAGER.dialogue = dialogue;
                    }
                    break;
                // Marks listed ships visible, then a second list hidden; each list has a byte
                // count, and unknown IDs are skipped.
                case ClientMessageType.visibility_states:
                    byte count2 = msg.ReadByte();
                    for (int i = 0; i < count2; i++)
                    {
                        ulong key = msg.ReadUInt64();
                        if (allShips.ContainsKey(key))
                        {
                            allShips[key].visibility = VisibilityState.visible;
                        }
                    }

                    count2 = msg.ReadByte();
                    for (int i = 0; i < count2; i++)
                    {
                        ulong key = msg.ReadUInt64();
                        if (allShips.ContainsKey(key))
                        {
                            allShips[key].visibility = VisibilityState.hidden;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Uploads the stored design once the server approves, then clears the pending spawn state.
        /// A design without top or bottom art sends nothing and stays pending.
        /// </summary>
        private void sendSpawnData()
        {
            if (spawnDesired == null || spawnDesired.top == null || spawnDesired.bot == null)
            {
                return;
            }

            MemoryStream b = new MemoryStream();
            // Disposing the writer closes the stream, and ToArray still returns the written bytes
            // afterwards.
            using (BinaryWriter w = new BinaryWriter(b))
            {
                spawnDesired.writeData(w);
            }

            byte[] data = b.ToArray();

            NetOutgoingMessage m = controlServer.CreateMessage();
            m.Write((byte)ClientMessageType.request_spawn);
            // The length is written as an int before the data so the reader can size the buffer.
            m.Write(data.Length);
            m.Write(data);
            controlServer.SendMessage(m, connection, NetDeliveryMethod.ReliableUnordered);

            b.Dispose();
            spawnDesired = null;

            // Cleared here as well as on spawn_results, so a new spawn can be requested while the
            // upload is processed.
            assetSyncRequested = false;

            SCREEN_MANAGER.alerts.Enqueue("Uploading design. Please wait.");
        }

        /// <summary>
        /// Decodes the buffered asset and writes it into the entity named by syncID, choosing the
        /// layer by texID. Ships in allShips are checked first, then stations; an unknown ID leaves
        /// everything unchanged.
        /// </summary>
        private void applyAsset()
        {
            // The ship path returns at the end, so the station search runs only for IDs not in
            // allShips.
            if (allShips.ContainsKey(syncID))
            {
                Ship s = allShips[syncID];
                Color[] pngTop = null;
                byte[] blueHold = null;
                if (pngDat != null)
                {
                    // texIDs 2 and 3 decode only an alpha channel into bytes; the others decode
                    // full colour.
                    if (texID == 2 || texID == 3)
                    {
                        blueHold = SCREEN_MANAGER.pngDecompressAlphaOnly(pngDat);
                    }
                    else
                    {
                        // texID 6 uses the full decoder and the rest use pngDecompress3.
                        if (texID == 6)
                        {
                            pngTop = SCREEN_MANAGER.pngDecompress(pngDat); //full version
                        }
                        else
                        {
                            pngTop = SCREEN_MANAGER.pngDecompress3(pngDat);
                        }

                        // Decoded colour art is hashed. If the hash was awaited from asset_hash,
                        // the art is stored locally once and the wait is cleared.
                        string hash = CRYPTO.makeHash(pngTop);
                        if (waitingArt.Contains(hash))
                        {
                            if (!hasArt.Contains(hash))
                            {
                                hasArt.Add(hash);
                                CHARACTER_DATA.storeArt(hash, pngTop);
                            }
                            waitingArt.Remove(hash);
                        }
                    }
                }

                switch (texID)
                {
                    // texID 0 replaces the top layer and makes bottom pixels transparent wherever
                    // the top is transparent. The bottom layer must be at least as long as the
                    // top.
                    case 0:
                        s.topD = pngTop;

                        for (int i = 0; i < s.topD.Length; i++)
                        {
                            if (s.topD[i].A == 0)
                            {
                                s.botD[i].A = 0;
                            }
                        }

                        s.dataChangedT = true;
                        s.dataChangedB = true;
                        s.massRefresh = true;
                        break;
                    // texID 1 replaces the bottom layer; asteroids recount their ore.
                    case 1:
                        s.botD = pngTop;

                        if (s.GetType() == typeof(OreRock))
                        {
                            ((OreRock)s).countOre();
                        }

                        s.dataChangedB = true;
                        s.massRefresh = true;
                        break;
                    // texID 2 first cleans the layers from bottom colours as the ship_unlock
                    // handler does, then overwrites top alpha with the decoded bytes when there
                    // are any.
                    case 2:
                        Color clear = new Color(0, 0, 0, 0);
                        for (int i = 0; i < s.botD.Length; i++)
                        {
                            if (s.botD[i].R == 255 && s.botD[i].G == 255 && s.botD[i].B == 255)
                            {
                                s.botD[i] = clear;
                            }
                            // Top pixels become opaque over coloured non-shield bottom pixels and
                            // are cleared everywhere else.
                            if ((s.botD[i].R != 0 || s.botD[i].G != 0 || s.botD[i].B != 0) && !TILEBAG.isShieldTileColor(ref s.botD[i]))
                            {
                                s.topD[i].A = 255;
                            }
                            else
                            {
                                s.topD[i] = clear;
                            }
                            if (s.botD[i].R != 0 || s.botD[i].G != 0 || s.botD[i].B != 0)
                            {
                                s.botD[i].A = 255;
                            }
                            else
                            {
                                s.botD[i].A = 0;
                            }
                        }
                        // The decoded alpha must have at least as many bytes as top pixels.
                        if (blueHold != null)
                        {
                            for (int i = 0; i < s.topD.Length; i++)
                            {
                                s.topD[i].A = blueHold[i];
                            }
                        }

                        s.dataChangedT = true;
                        s.massRefresh = true;
                        break;
                    // texID 3 sets bottom alpha from the decoded bytes, records the entity in
                    // botsReceived and builds its interior.
                    case 3:
                        if (blueHold != null)
                        {
                            for (int i = 0; i < s.botD.Length; i++)
                            {
                                s.botD[i].A = blueHold[i];
                            }
                        }

                        s.dataChangedB = true;
                        s.massRefresh = true;

                        botsReceived.Add(s.id);
                        // A MicroCosm is built in every case, but it is kept only for the player's
                        // current ship, where it also becomes the active interior; other ships get
                        // a null cosm.
                        MicroCosm cosm = new MicroCosm(s, s.topD, s.botD, 0);
                        if (s != PLAYER.currentShip)
                        {
                            s.cosm = null;
                        }
                        else
                        {
                            PROCESS_REGISTER.multi_cosm = cosm;
                            s.cosm = cosm;
                        }

                        // Each docking spot is stepped once with one second of time.
                        foreach (DockSpot d in s.docking)
                        {
                            d.step(1f, this);
                        }

                        if (s.GetType() == typeof(Station))
                        {
                            s.toggleDocking(true); //will trigger a cosm check which will create the new cosm
                        }

                        // The ship joins pixelReady once, so update starts applying its pixel
                        // updates every frame.
                        if (!pixelReady.Contains(s))
                        {
                            pixelReady.Add(s);
                        }
                        break;
                    // texIDs 4, 5 and 6 replace the bump, emissive and specular layers and mark
                    // the engine data as changed.
                    case 4:
                        s.bumpD = pngTop;
                        s.dataChangedE = true;
                        break;
                    case 5:
                        s.emitD = pngTop;
                        s.dataChangedE = true;
                        break;
                    case 6:
                        s.specD = pngTop;
                        s.dataChangedE = true;
                        break;
                }
                return;
            }


            // Stations repeat the same per-layer handling; texID 1 does not recount ore here.
            foreach (Station s in stations)
            {
                if (s.id == syncID)
                {
                    Color[] pngTop = null;
                    byte[] blueHold = null;
                    if (pngDat != null)
                    {
                        if (texID == 2 || texID == 3)
                        {
                            blueHold = SCREEN_MANAGER.pngDecompressAlphaOnly(pngDat);
                        }
                        else
                        {
                            if (texID == 6)
                            {
                                pngTop = SCREEN_MANAGER.pngDecompress(pngDat); //full version
                            }
                            else
                            {
                                pngTop = SCREEN_MANAGER.pngDecompress3(pngDat);
                            }

                            string hash = CRYPTO.makeHash(pngTop);
                            if (waitingArt.Contains(hash))
                            {
                                if (!hasArt.Contains(hash))
                                {
                                    hasArt.Add(hash);
                                    CHARACTER_DATA.storeArt(hash, pngTop);
                                }
                                waitingArt.Remove(hash);
                            }
                        }
                    }

                    switch (texID)
                    {
                        case 0:
                            s.topD = pngTop;

                            for (int i = 0; i < s.topD.Length; i++)
                            {
                                if (s.topD[i].A == 0)
                                {
                                    s.botD[i].A = 0;
                                }
                            }

                            s.dataChangedT = true;
                            s.dataChangedB = true;
                            s.massRefresh = true;
                            break;
                        case 1:
                            s.botD = pngTop;
                            s.dataChangedB = true;
                            s.massRefresh = true;
                            break;
                        case 2:
                            Color clear = new Color(0, 0, 0, 0);
                            for (int i = 0; i < s.botD.Length; i++)
                            {
                                if (s.botD[i].R == 255 && s.botD[i].G == 255 && s.botD[i].B == 255)
                                {
                                    s.botD[i] = clear;
                                }
                                if ((s.botD[i].R != 0 || s.botD[i].G != 0 || s.botD[i].B != 0) && !TILEBAG.isShieldTileColor(ref s.botD[i]))
                                {
                                    s.topD[i].A = 255;
                                }
                                else
                                {
                                    s.topD[i] = clear;
                                }
                                if (s.botD[i].R != 0 || s.botD[i].G != 0 || s.botD[i].B != 0)
                                {
                                    s.botD[i].A = 255;
                                }
                                else
                                {
                                    s.botD[i].A = 0;
                                }
                            }
                            if (blueHold != null)
                            {
                                for (int i = 0; i < s.topD.Length; i++)
                                {
                                    s.topD[i].A = blueHold[i];
                                }
                            }

                            s.dataChangedT = true;
                            s.massRefresh = true;
                            break;
                        case 3:
                            if (blueHold != null)
                            {
                                for (int i = 0; i < s.botD.Length; i++)
                                {
                                    s.botD[i].A = blueHold[i];
                                }
                            }

                            s.dataChangedB = true;
                            s.massRefresh = true;

                            botsReceived.Add(s.id);
                            MicroCosm cosm = new MicroCosm(s, s.topD, s.botD, 0);
                            if (s != PLAYER.currentShip)
                            {
                                s.cosm = null;
                            }
                            else
                            {
                                PROCESS_REGISTER.multi_cosm = cosm;
                                s.cosm = cosm;
                            }

                            foreach (DockSpot d in s.docking)
                            {
                                d.step(1f, this);
                            }

                            if (s.GetType() == typeof(Station))
                            {
                                s.toggleDocking(true); //will trigger a cosm check which will create the new cosm
                            }

                            if (!pixelReady.Contains(s))
                            {
                                pixelReady.Add(s);
                            }
                            break;
                        case 4:
                            s.bumpD = pngTop;
                            s.dataChangedE = true;
                            break;
                        case 5:
                            s.emitD = pngTop;
                            s.dataChangedE = true;
                            break;
                        case 6:
                            s.specD = pngTop;
                            s.dataChangedE = true;
                            break;
                    }
                    // Stations also call setData after any layer is applied.
                    s.setData();
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the selected character and its guid right after connecting.
        /// </summary>
        private void sendName()
        {
            NetOutgoingMessage c = controlServer.CreateMessage();
            c.Write((byte)ClientMessageType.name_request);
            c.Write(CHARACTER_DATA.selected);
            c.Write(CHARACTER_DATA.guid);
            controlServer.SendMessage(c, connection, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Always true, marking this session as the remote client.
        /// </summary>
        public override bool isRemoteClient()
        {
            return true;
        }
    }
}
