/*
 * Teaches trading in stages. It picks the first independent-trade station the player boards, opens
 * a conversation there after a short wait, adds a FirstBattleQuest and marks that spot with an
 * arrow. It then waits for a TradeOverlay bound to a trade node, explains buying and selling, and
 * counts goods sold away from that station until a stack-based target is met. The reward is a
 * research grant, or credits if that research is excluded. Handlers on overlayPopUp and goodsSold
 * are attached in stages 3 and 6, the stages a save rounds down to, so a reloaded quest attaches
 * them again.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FirstTradeQuest : TriggerEvent
    {
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Id of the station where the quest began; 0 means none has been chosen yet, and sales
        /// made aboard it do not count.
        /// </summary>
        ulong sid;
        /// <summary>
        /// Seconds spent aboard sid during stage 0; nothing resets it, so it carries over if the
        /// player leaves and comes back.
        /// </summary>
        float timer;
        /// <summary>
        /// Units sold away from sid since goodsSold was attached. It is not saved, so a quest
        /// reloaded at stage 6 counts again from 0.
        /// </summary>
        int quantityCounter;
        /// <summary>
        /// Set by detectOverlay when a trade overlay opens and never cleared; stage 4 polls it.
        /// </summary>
        bool overlayDetector;
        bool wasPaused; 

        /// <summary>
        /// Grid and ship position captured in stage 2; stage 3 points the arrow there and both
        /// values are saved.
        /// </summary>
        Point questStartGrid;
        Vector2 questStartSpot;

        public FirstTradeQuest()
        {
            this.name = "first_trade";
            EVENTS.changingShip += new ChangingShip(this.detectShipChange);
        }

        /// <summary>
        /// Reads fields in the same order writeData writes them, and attaches the ship-change
        /// handler that both constructors need.
        /// </summary>
        public FirstTradeQuest(BinaryReader r)
        {
            this.name = "first_trade";
            this.sid = r.ReadUInt64();
            this.stage = r.ReadUInt32();
            this.questStartGrid = new Point(r.ReadInt32(), r.ReadInt32());
            this.questStartSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            EVENTS.changingShip += new ChangingShip(this.detectShipChange);
        }

        public override void writeData(BinaryWriter w)
        {
            // this returns highest stage I can write a save with
            uint[] stages = { 0, 3, 6 };
            // Example: a quest at stage 8 steps 8, 7, 6 and is saved as 6. Stages 1 and 2 save as
            // 0 and stages 4 and 5 as 3, so resuming replays the stage that attaches that part's
            // handler.
            uint saveState = this.stage;
            while(!stages.Contains(saveState))
            {
                saveState--;
            }

            w.Write(sid);
            w.Write(saveState);
            w.Write(this.questStartGrid.X);
            w.Write(this.questStartGrid.Y);
            w.Write(this.questStartSpot.X);
            w.Write(this.questStartSpot.Y);
        }

        public override void clearEventSubscriptions()
        {
            // The stage checks follow when each handler may have been attached. Removing a handler
            // that is not attached leaves a C# delegate unchanged, so these removals can also run
            // for stages just past the threshold.
            if (this.stage >= 3)
            {
                EVENTS.goodsSold -= new GoodsSold(this.goodsSold);
            }
            if (this.stage >= 2)
            {
                EVENTS.overlayPopUp -= new OverlayPopUp(this.detectOverlay);
            }
            EVENTS.changingShip -= new ChangingShip(this.detectShipChange);
        }

        public void detectShipChange(Ship ship)
        {
            // Only acts while the sales goal is active, in stage 6 and in stage 7 where sales are
            // counted.
            if (stage == 6 || stage == 7)
            {
                this.tip = new ToolTip();
                this.tip.tip = "Turn a profit";
                // The target is four times the stack size of assorted_parts; a stack size of 25
                // would ask for 100 units.
                string description = "Sell at least " + (ITEMBAG.getStackSize(InventoryItemType.assorted_parts) * 4) + " of any trade good for a profit at a station other than where you got this quest. If you do, One will give you a blueprint for a small cargo ship.";
                if (this.tip != null && ship != null && ship.id == this.sid)
                {
                    // Boarding the quest's own station adds a warning stat and appends a note,
                    // because sales there are not counted.
                    this.tip.addStat(  "Invalid Station ", "", false);
                    description += " \n\r \n\r You are currently in the station where you got the quest.";
                }
                // this is redundant, but restores the description if the player goes back into the station
                this.tip.setDescription( description);
            }
        }

        public void detectOverlay(ScreenOverlay overlay)
        {
            // Only a TradeOverlay with a non-null node counts, so other screens never advance
            // stage 4.
            if(overlay.GetType() == typeof(TradeOverlay))
            {
                TradeOverlay to = overlay as TradeOverlay;
                if (to.node != null)
                {
                    this.overlayDetector = true;
                }
            }
        }

        public override bool test(float elapsed)
        {
            switch (stage)
            {
                case 0:
                    // Needs a station with an independent trade node. The first such station
                    // boarded becomes sid, and the conversation starts there once the player has
                    // spent more than 3 seconds aboard and no other dialogue is showing.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Station))
                    {
                        if (this.sid == 0)
                        {
                            // allNodes is keyed by station id. A station with no node, or of
                            // another economic type, leaves sid at 0, and the next station boarded
                            // is checked instead.
                            if(PLAYER.currentWorld.economy.allNodes.ContainsKey(PLAYER.currentShip.id))
                            {
                                if (PLAYER.currentWorld.economy.allNodes[PLAYER.currentShip.id].type == EconomicStationType.independent_trade)
                                {
                                    this.sid = PLAYER.currentShip.id;
                                }
                            }
                        }
                        else if (PLAYER.currentShip.id == this.sid)
                        {
                            this.timer += elapsed;
                            if (this.timer > 3 && SCREEN_MANAGER.dialogue == null)
                            {
                                this.doFirstConvo();
                                this.stage++;
                                // The battle quest starts at the same moment this conversation
                                // opens.
                                PLAYER.currentGame.activeQuests.Add(new FirstBattleQuest());
                                return true;
                            }
                        }
                    }
                    break;
                case 1:
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        this.stage++;
                        return true;
                    }
                    break;
                case 2:
                    // Stage 2 takes one call and records the current grid and the current ship's
                    // position right after the first conversation closes.
                    this.questStartGrid = PLAYER.currentSession.grid;
                    this.questStartSpot = PLAYER.currentShip.position;
                    this.stage++;
                    break;
                case 3:
                    this.tip = new ToolTip();
                    this.tip.tip = "Check the market";
                    this.tip.setDescription( "One has asked you to check the commodity prices at the local trade hub. You suspect this might secretly be a continuation of the tutorial. Walk to the trade depot and press " + CONFIG.keyBindings[4].tip + ".");
                    // The arrow points back to the spot captured in stage 2.
                    PLAYER.addGreenArrow(this.name, this.questStartGrid, this.questStartSpot, this);
                    this.stage++;
                    // Attached only now, so trade screens opened earlier do not set
                    // overlayDetector.
                    EVENTS.overlayPopUp += new OverlayPopUp(this.detectOverlay);
                    this.timer = 0;
                    return true;
                case 4:
                    if (this.overlayDetector && SCREEN_MANAGER.dialogue == null)
                    {
                        // Read before doSecondConvo pauses the session, so stage 5 knows
                        // whether the pause existed beforehand.
                        this.wasPaused = PLAYER.currentSession.paused;
                        this.doSecondConvo();
                        this.stage++;
                    }
                    break;
                case 5:
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        if (!this.wasPaused)
                        {
                            // Unpauses only if the session was running before doSecondConvo paused
                            // it.
                            PLAYER.currentSession.unpause();
                        }
                        this.stage++;
                    }
                    break;
                case 6:
                    this.tip = new ToolTip();
                    this.tip.tip = "Turn a profit";
                    this.tip.setDescription( "Sell at least " + (ITEMBAG.getStackSize(InventoryItemType.assorted_parts) * 4) + " of any trade good for a profit at a station other than where you got this quest. If you do, One will give you a blueprint for a small cargo ship.");
                    // The arrow is removed because the goal is now to sell anywhere except this
                    // station.
                    PLAYER.removeGreenArrow(this.name);
                    // From here goodsSold adds to quantityCounter on every sale made away from
                    // sid.
                    EVENTS.goodsSold += new GoodsSold(this.goodsSold);
                    this.stage++;
                    return true;
                case 7:
                    // The counter is compared as a long against the stack-based target; reaching
                    // it detaches goodsSold before the final conversation.
                    if (quantityCounter >= (long)(ITEMBAG.getStackSize(InventoryItemType.assorted_parts) * 4u))
                    {
                        EVENTS.goodsSold -= new GoodsSold(this.goodsSold);
                        this.stage++;
                    }
                    break;
                case 8:
                    this.doFinalConvo();
                    this.stage++;
                    break;
                case 9:
                    if (this.dialogue != null && this.dialogue.removeMe)
                    {
                        // Excluding the research after granting it keeps a second completion from
                        // granting it again; that case pays 10000 credits instead.
                        if (!CHARACTER_DATA.hasResearchExclusion(46))
                        {
                            CHARACTER_DATA.addResearch(new ResearchProgress(46));
                            CHARACTER_DATA.excludeResearch(46);
                            SCREEN_MANAGER.alerts.Enqueue("Ship research added");
                        }
                        else
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Duplicate research found, giving credits instead");
                            CHARACTER_DATA.credits += 10000;
                        }
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                    break;
            }
            
            return false;
        }

        /// <summary>
        /// Counts every sale made while the player's current ship is not sid, whatever the goods
        /// type or price: selling 30 units aboard sid adds nothing, and 30 elsewhere adds 30.
        /// </summary>
        private void goodsSold(InventoryItemType type, int quantity, uint price)
        {
            if (PLAYER.currentShip.id != sid)
            {
                this.quantityCounter += quantity;
            }
        }

        /// <summary>
        /// Pauses the session and shows the opening conversation, with camera pans toward the
        /// station's trade depot.
        /// </summary>
        public void doFirstConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option2 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_1_1 = new DialogueTree();
            DialogueTree option2_1 = new DialogueTree();
            DialogueTree option1_1_1_1 = new DialogueTree();
            DialogueTree option1_1_2 = new DialogueTree();
            DialogueTree option1_1_3 = new DialogueTree();
            DialogueTree option1_1_4 = new DialogueTree();
            DialogueTree option2_1_1 = new DialogueTree();
            Vector2 dudLookSpot = PLAYER.avatar.position;
            // There is no break, so the last trade_depot module in the list wins; with none, the
            // pan targets the avatar's own position.
            foreach (Module mod in PROCESS_REGISTER.currentCosm.modules)
            {
                if (mod.type == ModuleType.trade_depot)
                {
                    // Treats tiles[0].X as a row-major tile index with integer division: with
                    // width 100 and index 250 this gives column 50 and row 2, which the scaling by
                    // 16 turns into (800, 32).
                    dudLookSpot = new Vector2(mod.tiles[0].X % PROCESS_REGISTER.currentCosm.width, mod.tiles[0].X / PROCESS_REGISTER.currentCosm.width);
                    dudLookSpot *= 16;
                }
            }

            root.text = "Hey, look at this place. It's like a shopping mall.";
            root.addOption("...", option1);

            option1.text = "We're here to check out the shops primarily but I think while you are here it might be smart to learn about commodity exchanges.";
            option1.addOption("Oh?", option1_1);

            // The gold question is asked only when "first_flight" is among the completed quests;
            // both branches pan to dudLookSpot and meet again at option1_1_1.
            if (PLAYER.currentGame.completedQuests.Contains("first_flight"))
            {
                option1_1.text = "Do you still have any gold from that station we looted?";
                option1_1.addOption("Yes", option2);
                option1_1.addOption("No", option2);
                option1_1.addOption("I don't know", option2_1);

                option2.setCameraPanText("Great, look it doesn't matter, see this room over here?", dudLookSpot);
                option2.addOption("Wow what is that room?", option1_1_1);
                option2.addOption("Yeah I see it,", option1_1_1);

                option2_1.setCameraPanText("You don't know? look it doesn't matter, see this room over here?", dudLookSpot);
                option2_1.addOption("Wow what is that room?", option1_1_1);
                option2_1.addOption("Yeah I see it,", option1_1_1);
            }
            else
            {
                option1_1.setCameraPanText("Do you see this room over here?", dudLookSpot);
                option1_1.addOption("Wow what is that room?", option1_1_1);
                option1_1.addOption("Yeah I see it,", option1_1_1);
            }
            

            option1_1_1.text = "Stations like this use freelance trade captains and roaming merchant ships to get all the materials and supplies they need.";
            option1_1_1.addOption("Guess you don't have to pay benefits if you don't hire them directly.", option1_1_1_1);

            option1_1_1_1.text = "Something like that. Also work is so scarce that the stations can pretty much just set their prices based on demand and the trade captains have to take all the risk and pay all the overhead.";
            option1_1_1_1.addOption("Sounds like chump work.", option1_1_2);

            option1_1_2.text = "Maybe so, but law of supply and demand still applies which means a lucky trade captain with the right route can make a lot of quick cash.";
            option1_1_2.addOption("Do I smell a delivery quest in my future?", option1_1_3);

            // Ends the camera pan started earlier in whichever branch ran.
            option1_1_3.resetCameraPanText("Yeah probably. Shut up.");
            option1_1_3.addOption("...", option1_1_4);

            option1_1_4.text = "Anyhow, this is a general trade hub station which means they buy and sell all types of goods, making profit on the margins. You should go check out the current prices and see if there are any sweet deals.";
            option1_1_4.addOption("Okay.", option2_1_1);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Pauses the session and shows the trade instructions. Every branch ends at option1_1_4,
        /// and the longest path walks through buying, finding buyers on the map and setting
        /// waypoints.
        /// </summary>
        public void doSecondConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();
            DialogueTree option1_1 = new DialogueTree();
            DialogueTree option1_1_1 = new DialogueTree();
            DialogueTree option1_2 = new DialogueTree();
            DialogueTree option1_2_1 = new DialogueTree();
            DialogueTree option1_1_1_1 = new DialogueTree();
            DialogueTree option1_1_2 = new DialogueTree();
            DialogueTree option1_1_3 = new DialogueTree();
            DialogueTree option1_1_4 = new DialogueTree();

            root.text = "Well would you look at that! They are selling all sorts of stuff here, what an opportunity!";
            root.addOption("Yay lets make some money.", option1);
            root.addOption("Sigh, I knew it.", option1);

            option1.text = "Well I'm glad we agree then. I'm adding a todo into your journal: buy some trade goods and sell them for a profit.";
            option1.addOption("And what if I hate running tade routes?", option1_1);

            option1_1.text = "Then don't do it! If you do run some trade goods, I'll give you a blueprint for a ship with some bigger cargo holds. It won't be much use to someone who hates trade runs, so you don't need to feel like you've missed out on anything if you ignore it.";
            option1_1.addOption("Well, how do I buy whatcha-call-its anyhow?", option1_1_1);
            option1_1.addOption("I can do this thing.", option1_1_4);
            option1_1.addOption("Well I'm glad we agree then.", option1_1_4);

            option1_1_1.text = "Find the goods you want to buy and drag one to your inventory. It will allow you to purchase as many as you have space/funds for. Select a quantity and it will fill both your ship's hold and your personal inventory.";
            option1_1_1.addOption("How do I find a place to sell them?", option1_1_2);
            option1_1_1.addOption("Oh you're just going to describe the process, nevermind.", option1_1_4);

            option1_1_2.text = "Open your map by pressing " + CONFIG.keyBindings[20].tip + " and when you hover your mouse over a station you will see a list of the goods it trades. If you don't see any stations on your map, fly around a bit. We have hardly charted any of this system yet.";
            option1_1_2.addOption("Easy enough.", option1_1_3);

            option1_1_3.text = "If you do find a station that will buy your trade goods, the map will tell you how much profit you can expect to get from running that item from your current station. If you find a good route I suggest right clicking near it to leave yourself a waypoint.";
            option1_1_3.addOption("Got it.", option1_1_4);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }

        /// <summary>
        /// Pauses the session and shows the one-line reward exchange; stage 9 grants the reward and
        /// completes the quest once the player closes it.
        /// </summary>
        public void doFinalConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree root = new DialogueTree();
            DialogueTree option1 = new DialogueTree();

            root.text = "A deal is a deal. Enjoy your new dirt hauler blueprint.";
            root.addOption("Thanks.", option1);

            this.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
