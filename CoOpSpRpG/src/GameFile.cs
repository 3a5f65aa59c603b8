/*
 * Holds the per-save game state that sits beside the world data and drives it each frame: the
 * quest lists, the agent tracker, the story phase, a furnace that turns deposited value into
 * credits, and queued crew deaths. A GameFile is built fresh through makeNewGame, from a byte
 * blob, or from the working save folder, whose game.sav starts with the header value 42 followed
 * by a type tag that selects readData5 or readData6. init then rebuilds the crew team and, when no
 * active quest is named tutorial1, initializes the factions. update tests quests first, then runs
 * agents, crew and the furnace, and performs any quest save requested by completeQuest or
 * removeQuest only after all of those. writeData emits the header and writeData1, and readData6
 * reads the same fields in the same order that writeData1 writes them after its type tag, so the
 * two must change together.
 */
using System;
namespace CoOpSpRpG
{
    using System.IO;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using System.IO.Compression;


    public class GameFile
    {
        public String defaultFileName = "default save";
        /// <summary>
        /// Quests tested each frame by update. It stays null until makeNewGame's caller, a loader
        /// or readQuests3 assigns it, and update checks for null before looping.
        /// </summary>
        public List<TriggerEvent> activeQuests;
        /// <summary>
        /// A superset of activeQuests that also keeps finished quests still carrying reward lists.
        /// writeQuests serializes this whole list and records for each entry whether it is active.
        /// </summary>
        public List<TriggerEvent> allQuests;
        public TriggerEvent rewarding;
        /// <summary>
        /// Active quest count last seen in debug mode. When it differs from the current count,
        /// update forces a quest log refresh.
        /// </summary>
        private int qcount;
        /// <summary>
        /// Set when a quest throws during update, and cleared again on the next frame that finishes
        /// the quest loop without an exception.
        /// </summary>
        private bool recentOffender;
        public CrewTeamWidget team;
        public AgentTracker agentTracker;
        /// <summary>
        /// Story phase. setPhase runs each phase's one-time setup only when the value really
        /// changes, and getShopLoot reads it to pick shop tables.
        /// </summary>
        public int phase = 0;

        /// <summary>
        /// Crew deaths can be queued from any thread. updateCrew drains both queues on the update
        /// thread, sending teamDeaths to the team widget and reporting otherDeaths as events.
        /// </summary>
        public ConcurrentQueue<Crew> teamDeaths = new ConcurrentQueue<Crew>();
        public ConcurrentQueue<Crew> otherDeaths = new ConcurrentQueue<Crew>();

        /// <summary>
        /// Saved and loaded as two floats; nothing else in this class reads or writes it.
        /// </summary>
        public Vector2 position;
        /// <summary>
        /// Ship id of the home base. Permanent agents are placed there, and getShopLoot gives a
        /// fixed stock when the player's current ship has this id.
        /// </summary>
        public ulong homeBaseId = 0;

        /// <summary>
        /// Seconds accumulated toward the next furnace payout. updateFurnace resets it to zero
        /// whenever the furnace is empty.
        /// </summary>
        public float furnaceTimer = 0f;
        /// <summary>
        /// Multiplier in the per-cycle payout formula of updateFurnace; saved and loaded with the
        /// game.
        /// </summary>
        public uint furnaceCount = 20;
        /// <summary>
        /// Deposits from any thread land here. updateFurnace moves at most one per frame into
        /// furnaceContent, and writeData1 drains all of them before saving, so no queued deposit is
        /// lost.
        /// </summary>
        public ConcurrentQueue<uint> furnaceQueue = new ConcurrentQueue<uint>();
        public ulong furnaceContent = 0;


        /// <summary>
        /// Seconds per furnace payout. A frame longer than this pays several cycles, e.g. an
        /// elapsed time of 0.5 pays two cycles and leaves 0.1 in furnaceTimer.
        /// </summary>
        private const float cycleDuration = 0.2f;

        public bool gateFoundDialogue = false;

        public bool farming = false;

        /// <summary>
        /// Names of completed quests in completion order. Both completeQuest overloads append
        /// without checking, so a name can appear more than once. fixupEveretts and ensureArtifact
        /// search it by name.
        /// </summary>
        public List<String> completedQuests = new List<string>();

        /// <summary>
        /// Set by completeQuest and removeQuest. update saves the quests at the end of the frame
        /// and clears the flag, so several completions in one frame produce a single save.
        /// </summary>
        bool saveQuestsRequested = false;

        /// <summary>
        /// Leaves activeQuests and agentTracker null; makeNewGame or a loader has to fill them
        /// before update runs.
        /// </summary>
        public GameFile()
        {
            allQuests = new List<TriggerEvent>();
        }

        /// <summary>
        /// Reads a blob in the layout writeData produces. When the first uint is not 42, the object
        /// keeps only its empty allQuests and its field defaults.
        /// </summary>
        public GameFile(byte[] blobdata)
        {
            allQuests = new List<TriggerEvent>();
            using (MemoryStream ms = new MemoryStream(blobdata))
            using (BinaryReader r = new BinaryReader(ms))
            {
                uint checkType = r.ReadUInt32();
                if (checkType != 42u)
                {
                    return;
                }
                loadGame2(r);
            }
        }

        /// <summary>
        /// Initialize or reinitialize the game after loading a file
        /// </summary>
        public void init(ConcurrentQueue<String> messages = null)
        {
            // The team widget is recreated at the current maxCrew, so any crew it held are gone
            // until findTeam reattaches them.
            this.team = new CrewTeamWidget(CHARACTER_DATA.maxCrew);
            PLAYER.genome = CHARACTER_DATA.getGenome();
            //set factions
            bool tutorialRun = true;
            // tutorialRun becomes false as soon as any active quest is named tutorial1; in that
            // case no faction is initialized here.
            foreach (TriggerEvent e in activeQuests)
            {
                if (e.name == "tutorial1")
                    tutorialRun = false;
            }
            // Null entries are removed first, because the loop below calls init on each faction in
            // the list.
            PLAYER.currentWorld.factions.RemoveAll(f => f == null);
            if (tutorialRun)
            {
                foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                {
                    fc.init(messages);
                }
            }
            // Runs last so that living player-faction crew on loaded puppets point to
            // PLAYER.currentTeam again.
            findTeam();
        }

        /// <summary>
        /// Sets up a fresh game: a new team and agent tracker, one unlocked hull, a new list of
        /// five faction controllers with fixed ids, and two permanent agents at homeBaseId. The
        /// factions are not initialized here; setPhase(1) calls init on each of them.
        /// </summary>
        public void makeNewGame(WorldRev3 world)
        {
            team = new CrewTeamWidget(CHARACTER_DATA.maxCrew);
            agentTracker = new AgentTracker();
            CHARACTER_DATA.unlockHull(47);
            PLAYER.currentWorld.factions = new List<FactionControllerRev2>();
            PLAYER.currentWorld.factions.Add(new SSCFactionRev2(world, 3));
            PLAYER.currentWorld.factions.Add(new PirateFactionRev2(world, 4));
            PLAYER.currentWorld.factions.Add(new FreelancerFactionRev2(world, 5));
            PLAYER.currentWorld.factions.Add(new DerelictFactionRev2(world, 7));
            PLAYER.currentWorld.factions.Add(new FriendlyPirateFaction(world, 8));

            RobotBarkeep roboGossipGuy = new RobotBarkeep();
            agentTracker.placePerminantAgent(homeBaseId, roboGossipGuy);

            OneAgent robot = new OneAgent();
            agentTracker.placePerminantAgent(homeBaseId, robot);
            return;
        }

        /// <summary>
        /// Loads the game from the working defaultSave folder: it optionally discards that folder,
        /// loads the world, reads game.sav, rebuilds the team and makes sure a
        /// FriendlyPirateFaction exists.
        /// </summary>
        public GameFile(int saveType)
        {
            allQuests = new List<TriggerEvent>();
            #region Clear the working save when a backup exists
            String path = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", "defaultSave");
            String gamefilePath;
            bool found_faction;
            // Values 1 and 2 delete the working folder when the matching backup or quick-save
            // folder exists; any other value keeps it. An exception while deleting is swallowed,
            // and loading then continues with whatever folder is present.
            switch (saveType)
            {
                case 1:
                    try
                    {
                        String backup = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", "defaultSavebackup");
                        if (Directory.Exists(path) && Directory.Exists(backup))
                            Directory.Delete(path, true);
                    }
                    catch { }
                    break;
                case 2:
                    try
                    {
                        String backup = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", "defaultSavequick");
                        if (Directory.Exists(path) && Directory.Exists(backup))
                            Directory.Delete(path, true);
                    }
                    catch { }
                    break;
            }
            #endregion
            gamefilePath = Path.Combine(path, "game.sav");
            #region World Files
            // World data loads before game.sav, so a missing game.sav throws FileNotFoundException
            // only after the world has already been loaded.
            PLAYER.currentWorld.loadGame();
            #endregion
            #region Game Save
            if (File.Exists(gamefilePath))
            {
                using (FileStream fs = new FileStream(gamefilePath, FileMode.Open))
                using (BinaryReader r = new BinaryReader(fs))
                {
                    uint checkType = r.ReadUInt32();
                    // With any other header value nothing more is read, and fields such as
                    // activeQuests and agentTracker keep their defaults.
                    if (checkType == 42u)
                    {
                        // init the game file here
                        loadGame2(r);
                    }
                }
            }
            else
            {
                throw new FileNotFoundException("Save file is missing");
            }
            #endregion

            // The team is recreated after loading, at the current maxCrew.
            this.team = new CrewTeamWidget(CHARACTER_DATA.maxCrew);
            //check for friendly pirate page
            found_faction = true;

            // found_faction stays true only when no faction's exact type is FriendlyPirateFaction,
            // since GetType equality would not match a subclass. In that case one is created with
            // id 8 and initialized.
            foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
            {
                if (fc.GetType() == typeof(FriendlyPirateFaction))
                {
                    found_faction = false;
                    break;
                }
            }
            if (found_faction)
            {
                FriendlyPirateFaction fpf = new FriendlyPirateFaction(PLAYER.currentWorld as WorldRev3, 8);
                PLAYER.currentWorld.factions.Add(fpf);
                fpf.init();
            }
        }

        /// <summary>
        /// Packs the working defaultSave folder into worldsaves/&lt;saveName&gt;.wsav. An existing
        /// archive is deleted first because ZipFile.CreateFromDirectory throws when the destination
        /// file already exists.
        /// </summary>
        private void createWorldZip(String saveName)
        {
            String filepath = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", "defaultSave");
            String outputpath = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", saveName + ".wsav");
            if (File.Exists(outputpath))
                File.Delete(outputpath);
            ZipFile.CreateFromDirectory(filepath, outputpath);
        }

        /// <summary>
        /// Replaces the working defaultSave folder with the contents of a .wsav archive. The folder
        /// is deleted first because ExtractToDirectory throws on files that already exist. The
        /// extension is added only when the name lacks .wsav anywhere, e.g. "slot1" becomes
        /// "slot1.wsav" while "slot1.wsav" is used as given.
        /// </summary>
        public static void openWorldZip(String saveName)
        {
            String dest = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", "defaultSave") + Path.DirectorySeparatorChar);
            if (Directory.Exists(dest))
                Directory.Delete(dest, true);
            String src = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves", saveName);
            if (!src.Contains(".wsav"))
                src += ".wsav";
            src = Path.GetFullPath(src);
            ZipFile.ExtractToDirectory(src, dest);
        }

        /// <summary>
        /// Rebuilds the quest log tips from the active quests and brings allQuests in line: active
        /// quests are added, then inactive ones without reward lists are dropped. Adding before
        /// pruning keeps every active quest in allQuests.
        /// </summary>
        private void updateQuestLog()
        {
            if (SCREEN_MANAGER.questLog != null)
                SCREEN_MANAGER.questLog.clearTips();
            if (activeQuests != null)
            {
                foreach (TriggerEvent e in activeQuests)
                {
                    if (e.tip != null)
                    {
                        SCREEN_MANAGER.questLog.tips.Add(e.tip);
                    }
                    if (!allQuests.Contains(e))
                        allQuests.Add(e);
                }
            }
            // Entries are collected first and removed afterwards, because removing from allQuests
            // inside its own foreach would invalidate the enumerator.
            List<TriggerEvent> removeList = new List<TriggerEvent>();
            foreach (TriggerEvent e in allQuests)
            {
                // An inactive quest stays in allQuests while it has an alwaysRewards or pickOne
                // list, so its rewards are still written by writeQuests.
                if (!activeQuests.Contains(e) && e.alwaysRewards == null && e.pickOne == null)
                    removeList.Add(e);
            }
            foreach (TriggerEvent e in removeList)
            {
                allQuests.Remove(e);
            }
        }

        /// <summary>
        /// Per-frame driver. It tests quests, refreshes the quest UI when one changed, then updates
        /// agents, crew and furnace, and finally performs any deferred quest save.
        /// </summary>
        public void update(float elapsed)
        {
            #region update quests and agents
            // While the session is paused, quests, agents and the furnace receive zero elapsed
            // time, so timers do not advance, but their update methods still run.
            float net = elapsed;
            if (PLAYER.currentSession != null && PLAYER.currentSession.paused)
                net = 0;
            bool go = true;
            bool quest_updated = false;
            if (activeQuests != null)
            {
                // The loop stops at the first quest that reports a change, so later quests wait
                // for the next frame. Stopping also leaves the foreach before any change that test
                // made to activeQuests could break the enumerator.
                foreach (TriggerEvent e in activeQuests)
                {
                    // In debug mode, quest exceptions are not caught and propagate out of update.
                    if (CONFIG.debugQuests)
                    {

                        if (e.test(net))
                        {
                            quest_updated = true;
                            break;
                        }
                        else if (qcount != activeQuests.Count)
                        {
                            qcount = activeQuests.Count;
                            quest_updated = true;
                            break;
                        }
                    }
                    else
                    {
                        // Outside debug mode, a quest that throws is removed, the session is
                        // unpaused if needed, the player is told the quest's name, and the
                        // exception is logged.
                        try
                        {
                            if (e.test(net))
                            {
                                quest_updated = true;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            go = false;
                            recentOffender = true;
                            if (recentOffender == true)
                            {
                                // Removing from activeQuests invalidates the foreach, which is why
                                // the catch block ends with break.
                                activeQuests.Remove(e);
                                if (PLAYER.currentSession.paused)
                                    PLAYER.currentSession.unpause();
                                SCREEN_MANAGER.alerts.Enqueue("An error with a quest forced that quest to be removed. Name: " + e.name);
                                SCREEN_MANAGER.widgetChat.AddMessage("An error with a quest forced that quest to be removed. Name: " + e.name, MessageTarget.local);
                            }
                            Game1.logException(ex, "Quest update unhandled exception");
                            break;
                        }
                    }

                }
            }
            // go stays true only if no quest threw this frame.
            if (go == true)
                recentOffender = false;
            if (quest_updated)
            {
                // UI refresh failures are swallowed so that a quest log problem cannot stop the
                // rest of the frame.
                try
                {
                    updateQuestLog();
                    if (SCREEN_MANAGER.questJournal != null)
                        SCREEN_MANAGER.questJournal.LoadQuests();
                }
                catch { }
            }
            // Agents get the pause-adjusted time, the same as quests.
            agentTracker.update(net);
            #endregion
            updateCrew();
            // Passing net means a paused game pays no furnace credits.
            updateFurnace(net);
            // this section is a hack to make quest saving sequence properly.
            if (saveQuestsRequested)
            {
                saveQuestsRequested = false;
                saveQuestProgress();
            }
        }

        /// <summary>
        /// Applies the one-time setup for a new story phase. Setting the same phase again does
        /// nothing, and phases 5 to 7 only post an alert because their new shop stock comes from
        /// getShopLoot.
        /// </summary>
        public void setPhase(int p)
        {
            if (this.phase != p)
            {
                phase = p;
                switch (phase)
                {
                    case 1: // Main Game Here
                        // Phase 1 grants 2000 credits, initializes every faction, unlocks a hull,
                        // places agents and adds the main quest set.
                        CHARACTER_DATA.credits += 2000;
                        foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                        {
                            // With debugFactions set, a faction's init exception propagates;
                            // otherwise it is swallowed and the loop moves on to the next faction.
                            if (CONFIG.debugFactions)
                                fc.init();
                            else
                            {
                                try
                                {
                                    fc.init();
                                }
                                catch { }
                            }
                        }
                        CHARACTER_DATA.unlockHull(51);
                        MarvAgent marv = new MarvAgent();
                        String yzonestr = Path.Combine(Directory.GetCurrentDirectory(), "Data", "yellowzone2.dat");
                        // The region is given as the path of a data file under Data.
                        agentTracker.guaranteeInRegion(yzonestr,marv); // guarantee Marv
                        OneAgent one = (OneAgent)(agentTracker.getAgent("One"));
                        one.tutorialStatus = 0;
                        ZoeyAgent zoey = new ZoeyAgent();
                        // Zoey is hidden at a station of the listed economic type within the same
                        // region.
                        agentTracker.placeHiddenAgent(zoey,yzonestr,new List<EconomicStationType> { EconomicStationType.farm });
                        // present new quests
                        activeQuests.Add(new RespawnTracker());
                        activeQuests.Add(new StationIconTrackerQuest());
                        activeQuests.Add(new ComeTalkToMe());
                        activeQuests.Add(new ExploreForVat());
                        activeQuests.Add(new TimeToGoShopping());
                        activeQuests.Add(new FirstTradeQuest());
                        activeQuests.Add(new HiggsResearchQuest());
                        activeQuests.Add(new FirstFlightQuest());
                        activeQuests.Add(new CartographyRoomsQuest());
                        activeQuests.Add(new DestroyBlockadeQuest());
                        activeQuests.Add(new PirateCoveEntry());
                        activeQuests.Add(new EverettsCoherenceQuestRev2());
                        activeQuests.Add(new ArtifactIntroQuest());
                        break;

                    // Phase 2 only forwards the phase change to every faction, with the same debug
                    // rule for exceptions as in phase 1.
                    case 2:
                        foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
                        {
                            if (CONFIG.debugFactions)
                                fc.changePhase(phase);
                            else
                            {
                                try
                                {
                                    fc.changePhase(phase);
                                }
                                catch { }
                            }
                        }
                        break;
                    case 3:
                        // Phase 3 adds the post-pirate quests, two agents and, for each
                        // FriendlyPirateFaction found, agents placed permanently at its home.
                        activeQuests.Add(new PostPirateOneGuidance());
                        
                        // Phase3EndQuest is added only when allQuests holds no quest named
                        // phase_3_end, so entering phase 3 twice does not create a second one.
                        bool found = false;
                        foreach (TriggerEvent e in allQuests)
                        {
                            if (e.name == "phase_3_end")
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            activeQuests.Add(new Phase3EndQuest());
                        activeQuests.Add(new KillLargePirates());
                        activeQuests.Add(new KillStationPirates());
                        activeQuests.Add(new GaryVsGregQuest());
                        activeQuests.Add(new PirateCoveShopping());
                        activeQuests.Add(new TormentQuest());
                        agentTracker.addAgent(new BuddAgent());
                        agentTracker.addAgent(new GaryAgent());
                        FriendlyPirateFaction fpf = null;
                        // The agents named Anna, Mick and Kyle are placed at the friendly pirate
                        // home; this placement runs once for each faction of that exact type.
                        foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                        {
                            if (f.GetType() == typeof(FriendlyPirateFaction))
                            {
                                fpf = f as FriendlyPirateFaction;
                                agentTracker.addAgent(new MickAgent());
                                agentTracker.addAgent(new KyleAgent());
                                agentTracker.placePerminantAgent(fpf.homeID, agentTracker.getAgent("Anna"));
                                agentTracker.placePerminantAgent(fpf.homeID, agentTracker.getAgent("Mick"));
                                agentTracker.placePerminantAgent(fpf.homeID, agentTracker.getAgent("Kyle"));
                            }
                        }
                        break;
                    case 4:
                        // Phase 4 adds one more agent at each FriendlyPirateFaction home, as in
                        // phase 3.
                        SCREEN_MANAGER.alerts.Enqueue("Pirate cove shops have new inventory");
                        FriendlyPirateFaction fpf4 = null;
                        foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                        {
                            if (f.GetType() == typeof(FriendlyPirateFaction))
                            {
                                fpf4 = f as FriendlyPirateFaction;
                                agentTracker.addAgent(new ValAgent());
                                agentTracker.placePerminantAgent(fpf4.homeID, agentTracker.getAgent("Vaal"));
                            }
                        }
                        break;
                    case 5:
                        SCREEN_MANAGER.alerts.Enqueue("Pirate cove shops have new inventory");
                        break;
                    case 6:
                        SCREEN_MANAGER.alerts.Enqueue("Pirate cove shops have new inventory");
                        break;
                    case 7:
                        SCREEN_MANAGER.alerts.Enqueue("Pirate cove shops have new inventory");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a shop container based on where the player is and the story phase. The home base
        /// always gets a fixed stock and ends the call. Otherwise, phases 3 to 6 use pirate tables
        /// only when the session holds port_pc and fall back to the phase 2 tables elsewhere, phase
        /// 7 and above choose between pirate and normal tables, and phase 0 or below adds nothing.
        /// </summary>
        public void getShopLoot(int quantity, LootContainer data, LootTableType type)
        {
            InventoryItem item;
            // A fixed home base stock: repair tool, extinguisher, two consumables, two stacks of
            // 100 grey goo and a gun.
            if (PLAYER.currentShip.id == homeBaseId)
            {
                data.addLoot(new RepairGun());
                data.addLoot(new Extinguisher());
                data.addLoot(new Consumable());
                data.addLoot(new Consumable());
                item = new InventoryItem(InventoryItemType.grey_goo);
                item.stackSize = 100;
                data.addLoot(item);
                item = new InventoryItem(InventoryItemType.grey_goo);
                item.stackSize = 100;
                data.addLoot(item);
                data.addLoot(new Gun(10, GunSpawnFlags.no_oneshot));
                return;
            }
            switch (phase)
            {
                case 1:
                    switch (type)
                    {
                        case LootTableType.research_store:
                            LOOTBAG.getLoot(1, data, LOOTBAG.phase1Ships);
                            // Counts are a fixed base plus a random extra, e.g. 4 + RANDOM.Next(3)
                            // research items.
                            LOOTBAG.getLoot(4 + RANDOM.Next(3), data, LOOTBAG.phase1Research);
                            break;
                        case LootTableType.item_store:
                            LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.crewItemShop0);
                            break;
                        default:
                            break;
                    }
                    // Opening a phase 1 shop moves quest progress: go_shopping advances on every
                    // call, while phase_1_end advances only from stage 0 to 1.
                    foreach (TriggerEvent e in activeQuests)
                    {
                        if (e.name == "go_shopping")
                            e.stage++;
                        if (e.name == "phase_1_end" && e.stage == 0)
                            e.stage++;
                    }
                    break;
                case 2:
                    // In phase 2, shops at port_pc give nothing; everywhere else they use the
                    // phase 2 tables.
                    if (!PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(3+RANDOM.Next(2), data, LOOTBAG.phase2Research);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.crewItemShop1);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case 3:
                    if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        // Shopping at port_pc in phase 3 moves gary_v_greg from stage 0 to 1;
                        // later visits leave its stage unchanged.
                        foreach (TriggerEvent e in activeQuests)
                        {
                            if (e.name == "gary_v_greg" && e.stage == 0)
                                e.stage++;
                        }
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(2, data, LOOTBAG.phase2pirateResearch);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(1, data, LOOTBAG.phase3pirateItems);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    else
                        goto case 2;
                case 4:
                    if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(1, data, LOOTBAG.phase3pirateResearch);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(1, data, LOOTBAG.phase3pirateItems);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    else
                        goto case 2;
                case 5:
                    if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(2, data, LOOTBAG.phase3pirateResearch);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(2, data, LOOTBAG.phase3pirateItems);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    else
                        goto case 2;
                case 6:
                    if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(2+RANDOM.Next(2), data, LOOTBAG.phase3pirateResearch);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(2 + RANDOM.Next(3), data, LOOTBAG.phase3pirateItems);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    else
                        goto case 2;
                case 7:
                    // Phase 7 writes its fallback out in full rather than using goto, with the
                    // same tables and counts as case 2.
                    if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(3 + RANDOM.Next(2), data, LOOTBAG.phase8pirateResearch);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.phase3pirateItems);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    else
                    {
                        switch (type)
                        {
                            case LootTableType.research_store:
                                LOOTBAG.getLoot(3 + RANDOM.Next(2), data, LOOTBAG.phase2Research);
                                break;
                            case LootTableType.item_store:
                                LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.crewItemShop1);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                default:
                    // Phases above 7 repeat phase 7's tables. For phase 0 or negative values this
                    // test fails, and the container is left as it was.
                    if (phase > 7)
                    {
                        if (PLAYER.currentSession.valuesOfInterest.Contains("port_pc"))
                        {
                            switch (type)
                            {
                                case LootTableType.research_store:
                                    LOOTBAG.getLoot(3 + RANDOM.Next(2), data, LOOTBAG.phase8pirateResearch);
                                    break;
                                case LootTableType.item_store:
                                    LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.phase3pirateItems);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                        else
                        {
                            switch (type)
                            {
                                case LootTableType.research_store:
                                    LOOTBAG.getLoot(3 + RANDOM.Next(2), data, LOOTBAG.phase2Research);
                                    break;
                                case LootTableType.item_store:
                                    LOOTBAG.getLoot(6 + RANDOM.Next(3), data, LOOTBAG.crewItemShop1);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Pays furnace credits in fixed time cycles. Each frame adds at most one queued deposit,
        /// and each cycle pays an amount that grows with the log of the content until the content
        /// runs out.
        /// </summary>
        private void updateFurnace(float elapsed)
        {
            uint result;
            if (furnaceQueue.TryDequeue(out result))
                furnaceContent += result;
            if (furnaceContent > 0)
            {
                furnaceTimer += elapsed;
                while (furnaceTimer >= cycleDuration)
                {
                    furnaceTimer -= cycleDuration;

                    //set cycle credit value
                    uint furnaceValue = (uint)(furnaceCount * (2 * Math.Log(furnaceContent, 2)));

                    // When the computed value exceeds what is left, e.g. content 2 gives 40, the
                    // remainder is paid and the furnace becomes empty.
                    if (furnaceContent >= furnaceValue)
                    {
                        furnaceContent -= furnaceValue;
                        CHARACTER_DATA.credits += furnaceValue;
                    }
                    else
                    {
                        CHARACTER_DATA.credits += furnaceContent;
                        furnaceContent = 0;
                    }
                }
            }
            else
                furnaceTimer = 0f;
        }

        /// <summary>
        /// Syncs the player avatar with the current team and ship, processes queued deaths, resizes
        /// the crew array after a capacity change, and pushes team events to the UI.
        /// </summary>
        public void updateCrew()
        {
            // The team's home follows whichever ship the player is on; with no ship, the previous
            // home id is kept.
            if (PLAYER.currentShip != null)
                PLAYER.currentTeam.homeid = PLAYER.currentShip.id;
            PLAYER.avatar.faction = CONFIG.playerFaction;
            PLAYER.avatar.team = PLAYER.currentTeam;
            PLAYER.avatar.isPlayer = true;

            #region dispatch crew deaths
            //several classes could detect crew deaths, which needs to be handled
            //by the widget(s).
            Crew c = null;
            while (teamDeaths.TryDequeue(out c))
            {
                team.handleDeath(c);
            }
            while (otherDeaths.TryDequeue(out c))
            {
                //only report real crew about to bite it
                if (c.name != null && c.name != "")
                {
                    //remove crew from the game
                    c.currentCosm = null;
                    c.conThoughts = null;
                    c.team = null;
                    //report the death
                    EVENTS.reportCrewDeath(c);
                }
            }
            #endregion

            //check crew array sizes after upgrade
            if (team.crew.Length != CHARACTER_DATA.maxCrew)
            {
                PLAYER.currentGame.team.upgradeSize(CHARACTER_DATA.maxCrew);
            }

            //dispatch team events to the UI
            team.update();
        }

        #region team management

        /// <summary>
        /// Assigns crew without team affiliations back into a team.
        /// </summary>
        private void findTeam()
        {
            // Scans every puppet in the world's update list; a non-WorldRev3 world makes the cast
            // null.
            foreach (Puppet p in (PLAYER.currentWorld as WorldRev3).puppetUpdateList)
            {
                if (p.data != null && p.data.crew != null)
                    foreach (Crew c in p.data.crew)
                    {
                        // Dead crew are skipped, so they stay without a team.
                        if (c.faction == CONFIG.playerFaction && c.state != CrewState.dead)
                        {
                            c.team = PLAYER.currentTeam;
                        }
                    }
            }
        }

        #endregion

        #region external data functions

        /// <summary>
        /// Turret and route preferences are keyed by a hash of the design's colors, so two designs
        /// with the same color data share one stored preference.
        /// </summary>
        public void storeLastTurrets(Color[] botd, TurretType[] turrets)
        {
            String hash = Hull.makeDesignHash(botd);
            CHARACTER_DATA.storeTurretPreference(hash, turrets);
        }

        public TurretType[] getLastTurrets(Color[] botd)
        {
            String hash = Hull.makeDesignHash(botd);
            return CHARACTER_DATA.getTurretPreference(hash);
        }

        public void storeLastRoutes(Color[] botd, List<List<Point>[]> routes)
        {
            String hash = Hull.makeDesignHash(botd);
            CHARACTER_DATA.storeRoutePreference(hash, routes);
        }

        public List<List<Point>[]> getLastRoutes(Color[] botd)
        {
            String hash = Hull.makeDesignHash(botd);
            return CHARACTER_DATA.getRoutePreference(hash);

        }

        /// <summary>
        /// Clears both route and turret preferences for the design; the string overload does the
        /// same for a hash computed earlier.
        /// </summary>
        public void purgeStoredData(Color[] botd)
        {
            String hash = Hull.makeDesignHash(botd);
            CHARACTER_DATA.clearRoutePreference(hash);
            CHARACTER_DATA.clearTurretPreference(hash);
        }

        public void purgeStoredData(String hash)
        {
            CHARACTER_DATA.clearRoutePreference(hash);
            CHARACTER_DATA.clearTurretPreference(hash);
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Dispatches on the stored type tag. An unknown tag reads nothing more and leaves the
        /// fields at their defaults.
        /// </summary>
        private void loadGame2(BinaryReader r)
        {
            BinarySaveDataType savedType = (BinarySaveDataType)r.ReadUInt32();
            switch (savedType)
            {
                case BinarySaveDataType.gamefile_5:
                    readData5(r);
                    break;
                case BinarySaveDataType.gamefile_6:
                    readData6(r);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Complete the quest defined by TriggerEvent, applying any rewards
        /// </summary>
        /// <param name="t">Trigger event representing the quest to complete</param>
        public void completeQuest(TriggerEvent t)
        {
            // Clearing subscriptions first stops a completed quest from reacting to events; a
            // failure there does not prevent completion.
            try { t.clearEventSubscriptions(); }
            catch { }
            activeQuests.Remove(t);
            completedQuests.Add(t.name);
            PLAYER.removeGreenArrow(t.name);
            if (t.tip != null)
            {
                SCREEN_MANAGER.alerts.Enqueue("Quest completed: " + t.tip.tip);
            }
            // The save is deferred to the end of update rather than written inside a quest's own
            // test.
            saveQuestsRequested = true;
        }

        /// <summary>
        /// Complete the quest defined by TriggerEvent, applying any rewards silently
        /// </summary>
        /// <param name="t">Trigger event representing the quest to complete</param>
        public void completeQuest(TriggerEvent t, bool silent)
        {
            activeQuests.Remove(t);
            completedQuests.Add(t.name);
            PLAYER.removeGreenArrow(t.name);
            if (!silent)
                SCREEN_MANAGER.alerts.Enqueue("Quest completed");
            saveQuestsRequested = true;
        }

        /// <summary>
        /// Drops a quest without recording completion. It stays in allQuests until updateQuestLog
        /// prunes it, and is kept there if it has reward lists.
        /// </summary>
        public void removeQuest(TriggerEvent t)
        {
            activeQuests.Remove(t);
            PLAYER.removeGreenArrow(t.name);
            saveQuestsRequested = true;
        }

        /// <summary>
        /// Request a manual save. This is a binary flag that is cleared by the game.
        /// </summary>
        public void save(String name)
        {
            this.defaultFileName = name;
            PROCESS_REGISTER.quickSaveSuggested = true;
        }

        /// <summary>
        /// Saves just the quests and agents.
        /// </summary>
        public void saveQuestProgress()
        {
            if (PLAYER.currentWorld != null && PLAYER.currentWorld.GetType() == typeof(WorldRev3))
            {
                (PLAYER.currentWorld as WorldRev3).saveGamedata(writeData());
            }
        }

        /// <summary>
        /// Serialize the game data into a byte array using version-tolerant language.
        /// </summary>
        public byte[] writeData()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(42u);

                writeData1(w);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Quests can "leak" their event subscription if the program crashes, resulting in
        /// miserable unsubscribe errors. This function unsubscribes all quests from all
        /// events to clean up potentially error-causing subscriptions.
        /// </summary>
        public void cleanUpQuests()
        {
            if (allQuests != null)
                foreach (TriggerEvent t in allQuests)
                {
                    if (t != null)
                        t.clearEventSubscriptions();
                }
        }

        /// <summary>
        /// Write the quests into the save file. Serializes all the quests into a separate
        /// memory stream first and then writes the whole thing out in-place, followed by
        /// the offset of each quest.
        /// </summary>
        private void writeQuests(BinaryWriter w0)
        {
            // Active quests are merged in first, so every active quest is written, with its active
            // flag set.
            foreach (TriggerEvent e in activeQuests)
            {
                if (!allQuests.Contains(e))
                    allQuests.Add(e);
            }
            w0.Write(allQuests.Count);
            //write quests data
            MemoryStream ms1 = new MemoryStream();
            BinaryWriter w1 = new BinaryWriter(ms1);
            long[] offsets = new long[allQuests.Count];
            int i = 0;
            foreach (TriggerEvent e in allQuests)
            {
                // Offsets are measured from the start of the blob, e.g. the first quest is always
                // at 0 and the second starts right after the first quest's record.
                offsets[i] = ms1.Position;
                i++;
                w1.Write(e.name);
                e.writeData(w1);
                #region quest status
                w1.Write(activeQuests.Contains(e));
                #endregion
                #region alwaysRewards
                if (e.alwaysRewards == null)
                    w1.Write(0);
                else
                {
                    w1.Write(e.alwaysRewards.Count);
                    foreach (QuestReward qr in e.alwaysRewards)
                    {
                        qr.writeData(w1);
                    }
                }
                #endregion
                #region pickOne lists
                if (e.pickOne == null)
                    w1.Write(0);
                else
                {
                    w1.Write(e.pickOne.Count);
                    foreach (QuestReward qr in e.pickOne)
                    {
                        qr.writeData(w1);
                    }
                }
                #endregion
            }
            // Write
            ms1.Position = 0;
            // The blob is copied byte by byte through a reader on the same stream, which is why
            // the position is reset to 0 before this step.
            w0.Write(ms1.Length);
            BinaryReader r = new BinaryReader(ms1);
            for (long l = 0; l < ms1.Length; l++)
                w0.Write(r.ReadByte());
            for (long i1 = 0; i1 < allQuests.Count; i1++)
                w0.Write(offsets[i1]);
        }

        /// <summary>
        /// Reads the quests from a file. Resets the quest containers.
        /// </summary>
        /// <param name="r">The stream to read from</param>
        private void readQuests3(BinaryReader r)
        {
            #region Clear any lingering quests
            if (allQuests != null)
                foreach (TriggerEvent e in allQuests)
                {
                    if (e != null)
                        e.clearEventSubscriptions();
                }
            #endregion
            activeQuests = new List<TriggerEvent>();
            allQuests = new List<TriggerEvent>();
            int cnt = r.ReadInt32();
            long dataLen = r.ReadInt64();
            MemoryStream ms1 = new MemoryStream();
            BinaryWriter w1 = new BinaryWriter(ms1);
            // The blob is copied into its own stream, so each quest can be read by seeking to its
            // offset.
            for (long i1 = 0; i1 < dataLen; i1++)
                w1.Write(r.ReadByte());
            BinaryReader r1 = new BinaryReader(ms1);
            long[] offsets = new long[cnt];
            // The offsets follow the blob in the outer stream, so they can be read only after
            // every blob byte has been consumed.
            for (int i = 0; i < cnt; i++)
                offsets[i] = r.ReadInt64();
            for (int i = 0; i < cnt; i++)
            {
                try
                {
                    // Seeking to each record's offset means a record that fails partway through
                    // does not shift where the next quest is read from.
                    ms1.Position = offsets[i];
                    TriggerEvent e = TriggerEvent.readEvent(r1);
                    allQuests.Add(e);
                    // A quest appears in allQuests whether or not it was active; only the stored
                    // flag decides whether it goes into activeQuests.
                    if (r1.ReadBoolean())
                        activeQuests.Add(e);
                    int count = r1.ReadInt32();
                    if (count > 0)
                    {
                        e.alwaysRewards = new List<QuestReward>();
                        for (int j = 0; j < count; j++)
                            e.alwaysRewards.Add(new QuestReward(r1));
                    }
                    count = r1.ReadInt32();
                    if (count > 0)
                    {
                        e.pickOne = new List<QuestReward>();
                        for (int j = 0; j < count; j++)
                            e.pickOne.Add(new QuestReward(r1));
                    }
                }
                catch
                {
                    // A failed quest is reported but not fatal; if the failure comes after
                    // allQuests.Add, the quest stays in allQuests with partial reward data.
                    SCREEN_MANAGER.alerts.Enqueue("A quest failed to load and was removed");
                }
            }
        }

        /// <summary>
        /// Autosave function without synchronous disc writes.
        /// </summary>
        public void autoSaveCommit()
        {
            if (PLAYER.currentWorld != null && PLAYER.currentWorld.GetType() == typeof(WorldRev3))
                (PLAYER.currentWorld as WorldRev3).saveGamedata(writeData());
        }

        /// <summary>
        /// Read version 5 of the game file.
        /// </summary>
        /// <param name="r">handle to the stream to read from</param>
        private void readData5(BinaryReader r)
        {
            r.ReadBoolean();
            #region More stuff to clean up
            Point p = new Point(r.ReadInt32(), r.ReadInt32());
            UInt64 shipid = r.ReadUInt64();
            byte shiplevel = r.ReadByte();
            #endregion
            PLAYER.currentTeam.readData(r);
            defaultFileName = r.ReadString();
            r.ReadInt32();
            r.ReadInt32();
            position.X = r.ReadSingle();
            position.Y = r.ReadSingle();
            homeBaseId = r.ReadUInt64();
            furnaceCount = r.ReadUInt32();
            furnaceTimer = r.ReadSingle();
            furnaceContent = r.ReadUInt64();
            phase = r.ReadInt32();
            this.completedQuests.Clear();
            PLAYER.talents.readData(r);
            readQuests3(r);
            // With debugSaves set, an agent tracker read failure propagates. Otherwise a default
            // tracker is built with the barkeep and One at the home base and Marv adopted, and the
            // reading goes on.
            if (CONFIG.debugSaves)
                this.agentTracker = new AgentTracker(r);
            else
            {
                try
                {
                    this.agentTracker = new AgentTracker(r);
                }
                catch (Exception e)
                {
                    Game1.logException(e, "Crash when loading binary data for agent tracker");
                    this.agentTracker = new AgentTracker();
                    RobotBarkeep roboGossipGuy = new RobotBarkeep();
                    agentTracker.placePerminantAgent(homeBaseId, roboGossipGuy);

                    OneAgent robot = new OneAgent();
                    agentTracker.placePerminantAgent(homeBaseId, robot);
                    robot.tutorialStatus = 0;
                    robot.nextConversation = 1;
                    MarvAgent marv = new MarvAgent();
                    agentTracker.addAgent(marv);
                    agentTracker.adoptAgent(marv.name);
                }
            }
            gateFoundDialogue = r.ReadBoolean();
            int compQuestCount = r.ReadInt32();
            for (int i = 0; i < compQuestCount; i++)
                this.completedQuests.Add(r.ReadString());
            // Must come last, because fixupEveretts needs completedQuests, which is read just
            // above.
            postLoadQuests();
        }
        /// <summary>
        /// Reads fields in exactly the order writeData1 writes them after its type tag, with the
        /// same agent tracker fallback as readData5.
        /// </summary>
        private void readData6(BinaryReader r)
        {
            PLAYER.currentTeam.readData(r);
            defaultFileName = r.ReadString();
            position.X = r.ReadSingle();
            position.Y = r.ReadSingle();
            homeBaseId = r.ReadUInt64();
            furnaceCount = r.ReadUInt32();
            furnaceTimer = r.ReadSingle();
            furnaceContent = r.ReadUInt64();
            phase = r.ReadInt32();
            this.completedQuests.Clear();
            PLAYER.talents.readData(r);
            readQuests3(r);
            if (CONFIG.debugSaves)
                this.agentTracker = new AgentTracker(r);
            else
            {
                try
                {
                    this.agentTracker = new AgentTracker(r);
                }
                catch (Exception e)
                {
                    Game1.logException(e, "Crash when loading binary data for agent tracker");
                    this.agentTracker = new AgentTracker();
                    RobotBarkeep roboGossipGuy = new RobotBarkeep();
                    agentTracker.placePerminantAgent(homeBaseId, roboGossipGuy);

                    OneAgent robot = new OneAgent();
                    agentTracker.placePerminantAgent(homeBaseId, robot);
                    robot.tutorialStatus = 0;
                    robot.nextConversation = 1;
                    MarvAgent marv = new MarvAgent();
                    agentTracker.addAgent(marv);
                    agentTracker.adoptAgent(marv.name);
                }
            }
            gateFoundDialogue = r.ReadBoolean();
            int compQuestCount = r.ReadInt32();
            for (int i = 0; i < compQuestCount; i++)
                this.completedQuests.Add(r.ReadString());
            postLoadQuests();
        }

        /// <summary>
        /// Fixes up quests after a load; it runs once the quest lists and completedQuests are both
        /// filled.
        /// </summary>
        void postLoadQuests()
        {
            fixupEveretts();
        }

        /// <summary>
        /// Write the current version of the game file.
        /// It also serves as the catch-all for any data that may not be stored elsewhere.
        /// </summary>
        /// <param name="w">handle to the stream that should be written to</param>
        private void writeData1(BinaryWriter w)
        {
            w.Write(91u);
            if (PLAYER.currentShip != null)
                PLAYER.currentShip.spawnIndex = -1;
            PLAYER.currentTeam.writeData(w);
            w.Write(this.defaultFileName);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(homeBaseId);
            w.Write(furnaceCount);
            w.Write(furnaceTimer);
            UInt32 result;
            // Queued furnace deposits are drained into the content before it is written, so they
            // survive the save.
            while (furnaceQueue.TryDequeue(out result))
                furnaceContent += result;
            w.Write(furnaceContent);
            w.Write(phase);
            PLAYER.talents.writeData(w);
            this.writeQuests(w);
            this.agentTracker.writeData(w);
            w.Write(gateFoundDialogue);
            w.Write(completedQuests.Count);
            foreach (String s in completedQuests)
                w.Write(s);
        }

        /// <summary>
        /// Adds an ArtifactIntroQuest to activeQuests when no completed quest is named
        /// artifact_intro.
        /// </summary>
        void ensureArtifact()
        {
            if (!completedQuests.Contains("artifact_intro"))
            {
                activeQuests.Add(new ArtifactIntroQuest());
            }
        }

        /// <summary>
        /// Replaces the first EverettsCoherenceQuest in allQuests with the Rev2 quest. Old present
        /// and no Rev2: the old one is removed and a Rev2 is added. Old present and Rev2 present:
        /// the old one is only removed. Neither present: a Rev2 is added unless either name appears
        /// in completedQuests.
        /// </summary>
        void fixupEveretts()
        {
            EverettsCoherenceQuest everett_old = null;
            EverettsCoherenceQuestRev2 everett_new = null;
            // Each variable keeps the first match of its type; later instances are left in the
            // lists.
            foreach (TriggerEvent e in allQuests)
            {
                if (everett_old == null)
                {
                    everett_old = e as EverettsCoherenceQuest;
                }
                if (everett_new == null)
                {
                    everett_new = e as EverettsCoherenceQuestRev2;
                }
            }

            bool everettCompleted = false;
            // A completion under either the old or the new static name counts as finished.
            foreach (String s in completedQuests)
            {
                if (s == EverettsCoherenceQuest.staticName)
                {
                    everettCompleted = true;
                    break;
                }
                if (s == EverettsCoherenceQuestRev2.staticName)
                {
                    everettCompleted = true;
                    break;
                }
            }
            if (everett_old != null)
            {
                // old exists, new doesn't clear old, add new. The old quest is unsubscribed too,
                // or its scan handler would still spawn its own derelict.
                everett_old.clearEventSubscriptions();
                activeQuests.Remove(everett_old);
                allQuests.Remove(everett_old);
                PLAYER.removeGreenArrow(EverettsCoherenceQuest.staticName);
                if (everett_new == null)
                {
                    activeQuests.Add(new EverettsCoherenceQuestRev2());
                }
            }
            else
            {
                // This completion check applies only when no old quest was found.
                if (everett_new == null && ! everettCompleted)
                {
                    activeQuests.Add(new EverettsCoherenceQuestRev2());
                }
            }
        }
        #endregion
    }
}
