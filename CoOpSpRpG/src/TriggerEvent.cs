/*
 * Abstract base for quests driven by a chain of QuestStage objects. doStageLogic is called with
 * the frame time. It tests the current stage, mirrors the stage's number, tooltip and green arrow
 * onto the quest, and then moves on to the next stage. Once no stage remains, it reports the quest
 * complete to the current game. readEvent rebuilds a saved quest by reading a type string and
 * constructing the matching subclass from the same reader. The virtual hooks for saving, dialogue,
 * event cleanup and debug completion do nothing here and are left to subclasses.
 */
using System.Collections.Generic;
using System.IO;

namespace CoOpSpRpG
{
    public abstract class TriggerEvent
    {
        public ToolTip tip;
        /// <summary>
        /// Every new quest starts as tracked.
        /// </summary>
        public bool tracked = true;
        /// <summary>
        /// Holds the last nonzero stage number a stage reported; a stage number of 0 leaves it
        /// unchanged.
        /// </summary>
        public uint stage;
        public string name;
        public bool hasArrow;
        public List<QuestReward> alwaysRewards;
        public List<QuestReward> pickOne;
        public List<ulong> targets;
        /// <summary>
        /// Holds the stages in order, and is used to find what follows a stage whose nextStage is
        /// null.
        /// </summary>
        public QuestStage[] allStages;
        public QuestStage currentStage;
        protected TriggerEvent()
        {
        }
        /// <summary>
        /// Each subclass supplies its own per-frame check.
        /// </summary>
        public abstract bool test(float elapsed);
        /// <summary>
        /// Does nothing unless overridden.
        /// </summary>
        public virtual void debugForceComplete()
        {
        }
        public bool doStageLogic(float elapsed)
        {
            // Completion is reported on the call after the last stage has been moved past, not on
            // the call that moved past it.
            if(currentStage == null)
            {
                //all done
                PLAYER.currentGame.completeQuest(this);
                return true;
            }
            bool anythingChanged = currentStage.test(elapsed);
            if (currentStage.stage != 0)
                stage = currentStage.stage;
            if(currentStage.tip != tip)
            {
                //tip changed
                tip = currentStage.tip;
                // An empty tip title is filled with the quest name; because the quest holds the
                // same tooltip object as the stage, the stage's tooltip changes too.
                if (tip != null && tip.tip == "")
                    tip.tip = name;
                anythingChanged = true;
                hasArrow = currentStage.hasGreenArrow;
                // Arrows are keyed by the quest name, so adding and removing both address this
                // quest's arrow.
                if (currentStage.hasGreenArrow)
                    PLAYER.addGreenArrow(name, currentStage.arrowGrid, currentStage.arrowLocation, this);
                else
                    PLAYER.removeGreenArrow(name);
            }
            // Catches an arrow toggle on a stage whose tooltip did not change; once the tip block
            // has run, hasArrow already matches and this block is skipped.
            if(currentStage.hasGreenArrow != hasArrow)
            {
                hasArrow = currentStage.hasGreenArrow;
                anythingChanged = true;
                if (currentStage.hasGreenArrow)
                    PLAYER.addGreenArrow(name, currentStage.arrowGrid, currentStage.arrowLocation,this);
                else
                    PLAYER.removeGreenArrow(name);
            }
            // The stage moves on here whatever test returned above, and a set nextStage takes
            // priority over array order.
            if (currentStage.nextStage != null)
                currentStage = currentStage.nextStage;
            else
            {
                //currentStage.nextStage == null, so there might be more stages after this one
                for(int i = 0; i < allStages.Length; i++)
                {
                    // If currentStage is not found in allStages, the loop ends without a match and
                    // the stage stays as it is.
                    if(allStages[i] == currentStage)
                    {
                        i = i + 1;
                        if (i < allStages.Length)
                        {
                            //the next stage exists
                            currentStage = allStages[i];
                            break;
                        }
                        else
                        {
                            //example: 4 stages, (0 1 2 3) i was 3 given i+1 indexing, it becomes 4 so the quest is over.
                            currentStage = null;
                            break;
                        }
                    }
                }


            }
            // Returns true when the stage test reported a change or when the tooltip or arrow
            // changed.
            return anythingChanged;
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to unhook the events they subscribed to.
        /// </summary>
        public virtual void clearEventSubscriptions()
        {
            return;
        }

        /// <summary>
        /// Writes nothing by default, so a subclass that does not override this saves no state of
        /// its own.
        /// </summary>
        public virtual void writeData(BinaryWriter w)
        {
            return;
        }
        public virtual void dialogueTrigger(DialogueTree t)
        {
            return;
        }
        /// <summary>
        /// Returns null for an unknown tag, leaving the reader just past the string. Most cases
        /// hand the reader to the subclass constructor so it reads its own data; respawn,
        /// track_gates and artifact_intro read nothing beyond the tag.
        /// </summary>
        public static TriggerEvent readEvent(BinaryReader r)
        {
            TriggerEvent te = null;
            // Tags are matched exactly, including case and spaces, as a C# string switch does.
            string datatype = r.ReadString();
            switch (datatype)
            {
                case "respawn":
                    te = new RespawnTracker();
                    break;
                case "tutorial1":
                    te = new Tutorial1(r);
                    break;
                case "stationrepair":
                    te = new StationRepairQuest(r);
                    break;
                case "airlocks_r_hard":
                    te = new AirlockTutorial(r);
                    break;
                case "find_a_vat":
                    te = new ExploreForVat(r);
                    break;
                case "Talent_Adder":
                    te = new TalentAdder(r);
                    break;
                case "go_shopping":
                    te = new TimeToGoShopping(r);
                    break;
                case "ComeTalkToMe":
                    te = new ComeTalkToMe(r);
                    break;
                case "find_crew":
                    te = new GoFindSomeCrew(r);
                    break;
                case "Clone_reminder":
                    te = new CloningReminder(r);
                    break;

                case "phase_1_end":
                    te = new Phase1EndQuest(r);
                    break;

                case "collect_tony":
                    te = new TonyAdoptionQuest(r);
                    break;

                case "escape_higgs_base":
                    te = new HiggsHomecomingQuest(r);
                    break;

                case "explore_higgs_base":
                    te = new HiggsResearchQuest(r);
                    break;
                case "first_flight":
                    te = new FirstFlightQuest(r);
                    break;

                case "phase_3_start":
                    te = new Phase3StartQuest(r);
                    break;

                case "phase_3_end":
                    te = new Phase3EndQuest(r);
                    break;

                case "pirate_cove_entry":
                    te = new PirateCoveEntry(r);
                    break;
                case "bust_blockade":
                    te = new DestroyBlockadeQuest(r);
                    break;
                case "everetts_coherence":
                    te = new EverettsCoherenceQuest(r);
                    break;
                case "everetts_coherence_rev2":
                    te = new EverettsCoherenceQuestRev2(r);
                    break;
                case "research_gate":
                    te = new ResearchSomeStuffQuest(r);
                    break;
                case "cartography_unlocks":
                    te = new CartographyRoomsQuest(r);
                    break;

                case "Passenger destination":
                    te = new PassengerEscrow(r);
                    break;
                case "Passenger delivery":
                    te = new ProceduralTaxiQuest(r);
                    break;
                case "Assassinate target":
                    te = new AssasinationQuest(r);
                    break;
                case "feed the rats":
                    te = new FeedPiratesQuest(r);
                    break;

                case "bust_pirates":
                    te = new KillSmallPirates(r);
                    break;
                case "bust_pirates_2":
                    te = new KillLargePirates(r);
                    break;
                case "bust_pirates_3":
                    te = new KillStationPirates(r);
                    break;
                case "pirate_ambush":
                    te = new MickyAmbushQuest(r);
                    break;
                case "kill_budd":
                    te = new KillBuddQuest(r);
                    break;
                case "gary_v_greg":
                    te = new GaryVsGregQuest(r);
                    break;
                case "lets_form_an_army":
                    te = new PostPirateOneGuidance(r);
                    break;

                case "first_trade":
                    te = new FirstTradeQuest(r);
                    break;
                case "first_battle":
                    te = new FirstBattleQuest(r);
                    break;
                case "first_relay":
                    te = new FirstSignalRelay(r);
                    break;
                case "kill_relays":
                    te = new SignalRelaysQuest(r);
                    break;
                case "go_red":
                    te = new GoRedQuest(r);
                    break;
                case "the_siege":
                    te = new SiegeQuest(r);
                    break;
                case "the_data":
                    te = new RaidDataCenterQuest(r);
                    break;
                case "missile_boss":
                    te = new MissileBossQuest(r);
                    break;
                case "drone_boss":
                    te = new DroneBossQuest(r);
                    break;
                case "mega_fort":
                    te = new SSCMegaFortQuest(r);
                    break;
                case "track_gates":
                    te = new StationIconTrackerQuest();
                    break;
                case "pirate_cove_shopping":
                    te = new PirateCoveShopping(r);
                    break;


                case "introduction":
                    te = new Tutorial2(r);
                    break;
                case "torment":
                    te = new TormentQuest(r);
                    break;
                case "artifact_intro":
                    te = new ArtifactIntroQuest();
                    break;
                case "repairing_at_station":
                    te = new StationShipRepairQuest(r);
                    break;
            }
            return te;
        }
    }
}
