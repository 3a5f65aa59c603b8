/*
 * Runs a one-off quest: it waits for a station to be generated near the home grid, adds a research
 * data chip to that station and opens a conversation. Progress is kept in the inherited stage
 * counter. stationGeneration moves it from 0 to 1, and test, called repeatedly with elapsed time,
 * moves it from 1 to 4 by polling dialogue state and the player's inventory. Each conversation
 * pauses the session when it opens, and test unpauses it once the dialogue reports removeMe.
 * writeData and the reading constructor use the same field order, and only the stage and the
 * waypoint fields survive a save.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class ExploreForVat : TriggerEvent
    {
        //0 wait for dungeon generation in the foreground, if not, set to 2 and recall dialogue
        //1 we just generated, start the dialogue and goto 2
        //2 place the waypoint and tooltip, goto 3
        //3 wait for player to meet reqs
        //4 wait for dialogue to complete in arbitrary game states, when complete goto complete
        #region INST
        private Vector2 arrowLocation;
        /// <summary>
        /// Grid of the waypoint. It is taken from the session's grid when the station is generated,
        /// not from the station itself.
        /// </summary>
        private Point arrowGrid;
        /// <summary>
        /// The conversation this quest last opened. It is not serialized, so after a load it stays
        /// null until a new conversation is opened.
        /// </summary>
        private DialogueSelectRev2 dialogue = null;
        public ExploreForVat()
        {
            // The name is also the key passed with the green arrow in stage 2.
            name = "find_a_vat";
            // A new quest starts at stage 0 and only moves on when a qualifying station is
            // generated, so it has to listen for generation from the start.
            EVENTS.dungeonGeneration += stationGeneration;
        }
        public ExploreForVat(System.IO.BinaryReader r)
        {
            name = "find_a_vat";
            // Fields are read in the order writeData writes them: stage, arrow X and Y, then grid
            // X and Y.
            stage = r.ReadUInt32();
            if(stage > 0)
            {
                // Any started quest resumes at stage 2, because the open dialogue is not saved.
                // Stage 2 adds the arrow and tooltip again, and stage 3 checks the requirements
                // again. For example, a save taken at stage 4 loads as 2, moves to 3, and then
                // finishes again through the crew or inventory check.
                stage = 2;
            }
            else
            {
                // Only a quest still at stage 0 needs the generation listener, because a started
                // quest has already changed its station.
                EVENTS.dungeonGeneration += stationGeneration;
            }
            arrowLocation.X = r.ReadSingle();
            arrowLocation.Y = r.ReadSingle();
            arrowGrid.X= r.ReadInt32();
            arrowGrid.Y = r.ReadInt32();
        }
        public override void clearEventSubscriptions()
        {
            // Removing a handler that is not attached has no effect on a C# event, so this also
            // works for quests loaded past stage 0.
            EVENTS.dungeonGeneration -= stationGeneration;
        }
        public override void writeData(System.IO.BinaryWriter w)
        {
            w.Write(stage);
            w.Write(arrowLocation.X);
            w.Write(arrowLocation.Y);
            w.Write(arrowGrid.X);
            w.Write(arrowGrid.Y);
        }
        public override bool test(float elapsed)
        {
            // Stage 0 has no case here; only stationGeneration moves the quest out of it.
            switch(stage)
            {
                case 1:
                    // removeMe on the conversation from startDialogue marks it as closed.
                    if(dialogue != null && dialogue.removeMe)
                    {
                        stage = 2;
                        // Ends the pause made in startDialogue.
                        PLAYER.currentSession.unpause();
                    }
                    break;
                case 2:
                    PLAYER.addGreenArrow(name, arrowGrid, arrowLocation,this);
                    tip = new ToolTip();
                    tip.tip = "Station parts";
                    tip.setDescription("Get a better gun and some body armor and then come back to explore the abandoned station. You will find the part needed to repair one of your cloning vats.");
                    stage = 3;
                    // Returning true reports that a new tooltip was set on this call.
                    return true;
                case 3:
                    // A crew limit above zero finishes the quest without the data chip.
                    // stationGeneration also skips its changes in that case.
                    if(CHARACTER_DATA.maxCrew > 0)
                    {
                        finishDialogue();
                        stage++;
                        return false;
                    }
                    else if(PLAYER.avatar != null && PLAYER.avatar.inventory != null && PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Station))
                    {
                        // Otherwise the chip counts only while the player is aboard a Station. The
                        // first data chip in the inventory with loot id 300101 opens the closing
                        // conversation and moves to stage 4. Every data_chip item is cast to
                        // ResearchLoot here.
                        foreach(InventoryItem i in PLAYER.avatar.inventory)
                        {
                            if(i != null && i.type == InventoryItemType.data_chip)
                            {
                                ResearchLoot z = (ResearchLoot)i;
                                if(z.lootId == 300101)
                                {
                                    finishDialogue();
                                    stage++;
                                    // This break leaves only the foreach; the case ends at the
                                    // break after it.
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case 4:
                    if (dialogue != null && dialogue.removeMe)
                    {
                        // The loop condition checks the avatar and inventory again on every pass.
                        // If the quest finished through the crew check and no chip is carried,
                        // nothing is removed.
                        for(int i=0;PLAYER.avatar != null && PLAYER.avatar.inventory != null && i<PLAYER.avatar.inventory.Length;i++)
                        {
                            if(PLAYER.avatar.inventory[i] != null && PLAYER.avatar.inventory[i].type == InventoryItemType.data_chip)
                            {
                                ResearchLoot z = (ResearchLoot)PLAYER.avatar.inventory[i];
                                if(z.lootId == 300101)
                                {
                                    // Only the first matching chip is removed; any other copies
                                    // the player carries are left.
                                    PLAYER.avatar.removeItemAtSlot(i);
                                    break;
                                }
                            }
                        }
                        // Ends the pause made in finishDialogue.
                        PLAYER.currentSession.unpause();
                        CHARACTER_DATA.addResearch(new ResearchProgress(300101));
                        // Research id 300101, the same id as the chip removed above, is granted as
                        // progress and then marked as excluded.
                        CHARACTER_DATA.excludeResearch(300101);
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                    break;
            }
            return false;
        }
        public void stationGeneration(Station generated)
        {
            // Nothing is changed if the crew limit is already above zero or research 300100 is
            // excluded. The handler then stays subscribed and checks again on the next generation.
            if (CHARACTER_DATA.maxCrew > 0 || CHARACTER_DATA.hasResearchExclusion(300100))
            {
                return;
            }
            // Only a station whose grid is less than 5 from the home grid counts. For example,
            // grids (3,4) and (0,0) are exactly 5 apart and are rejected, while (3,3) is about
            // 4.24 away and is accepted.
            if (generated != null && Vector2.Distance(new Vector2(generated.grid.X, generated.grid.Y), new Vector2(CONFIG.spHomeGrid.X, CONFIG.spHomeGrid.Y)) < 5)
            {
                // Unsubscribing here means that only the first qualifying station is changed.
                EVENTS.dungeonGeneration -= stationGeneration;
                Station s = generated;
                if (s.data != null)//we got loot bitches
                {
                    // Three copies of the 300101 chip are added to the station's loot.
                    s.data.addLoot(new ResearchLoot(300101));
                    s.data.addLoot(new ResearchLoot(300101));
                    s.data.addLoot(new ResearchLoot(300101));
                    if (s.data.storage != null)
                    {
                        // Every data chip with loot id 300100 already in the station's storage has
                        // its slot set to null.
                        foreach (Storage stor in s.data.storage)
                        {
                            if (stor.inventory != null)
                            {
                                for (int i = 0; i < stor.inventory.Length; i++)
                                {
                                    if (stor.inventory[i] != null && stor.inventory[i].type == InventoryItemType.data_chip)
                                    {
                                        ResearchLoot l = (ResearchLoot)stor.inventory[i];
                                        if (l.lootId == 300100)
                                        {
                                            stor.inventory[i] = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The arrow is set only when the station has data; otherwise both fields keep
                    // their earlier values.
                    arrowLocation = s.position;
                    arrowGrid = PLAYER.currentSession.grid;
                }
                if (generated.data != null && generated.data.monsters != null)
                {
                    // Monsters with zero speed and zero attack damage are removed. i is stepped
                    // back after RemoveAt because the list shifts down, which would otherwise skip
                    // the element that moved into slot i.
                    for (int i = 0; i < generated.data.monsters.Count; i++)
                    {
                        Monster m = generated.data.monsters[i];
                        if (m.speed == 0 && m.attackDamage == 0)
                        {
                            generated.data.monsters.RemoveAt(i);
                            i--;
                        }
                    }
                    // At most five monsters are then kept, and the extras are removed from the
                    // front of the list. With 8 left, difference is 3 and indices 0 to 2 are
                    // removed.
                    int difference = generated.data.monsters.Count - 5;
                    if (difference > 0)
                    {
                        generated.data.monsters.RemoveRange(0, difference);
                    }
                }
                // In stage 1, test waits for this conversation to close.
                stage = 1;
                startDialogue();
            }
        }
        private void startDialogue()
        {
            // The pause lasts until test sees the dialogue closed in stage 1.
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            DialogueTree t7 = new DialogueTree();
            DialogueTree t8 = new DialogueTree();
            // t9 uses the constructor that takes an int and gets no text or options here. The last
            // reply leads to it.
            DialogueTree t9 = new DialogueTree(0);
            t1.text = "Oh hey, an abandoned station! Wanna go check it out?";
            t1.addOption(0, "Do you?", t2);
            t2.text = "Most of these stations had primitive cloning vat technology for replacing lost limbs after workplace accidents or in some less regulated cases for defrauding the family members of dead employees.";
            t2.addOption(0, "So easy salvage then.", t8);
            t2.addOption(1, "How would that work?", t3);
            t3.text = "Well asteroid mining is pretty dangerous, sometimes when an employee would die on the job they'd just clone a replacement, bash it's skull in, and tell the families they found him like that in his bunk.";
            t3.addOption(0, "Boooring, lets go loot the place.", t8);
            t3.addOption(1, "An odd scam, what's the angle?", t4);
            t4.text = "Contracts typically require an employee injured on the job to file for his/her own compensation in the case of an injury. If they can't, then the family has to prove they are medically incapable of filing it themselves in order to claim compensation.";
            t4.addOption(0, "So sending home a clone is better than sending a corpse?.", t5);
            t5.text = "Yes because the clone is healthy aside from its brain. You can't clone brains, well they can't. If you send the family a brain-dead clone, they have to prove there's something wrong with it.";
            t5.addOption(0, "I should have been a lawyer.", t6);
            t6.text = "Suffice to say the process of proving brain death of a family member is expensive, time consuming, and often traumatizing. Many families don't bother, and the money saved on payouts far outweighs the cost of maintaining cloning facilities on a mining rig. Thus, they are common.";
            t6.addOption(0, "Neat, so how does this benefit us?.", t7);
            t6.addOption(1, "Sounds like simple economics...where do we come in?", t7);
            t7.text = "Our station also has cloning vats, and with the design specs I could probably integrate something similar to your remote brain transmitter into one of them. If you go in there and find those specs, we can do a bit of research and have a 2nd working cloning vat.";
            t7.addOption(0, "Just stroll in and take them?.", t8);
            t8.text = "Yes, but be careful. These stations are abandoned for a reason. You might want to get a good gun and some body armor before you go snooping around in there. I'll mark the station with a waypoint so you can come back later if you like.";
            t8.addOption(0, "Get armor and guns first. Understood.", t9);
            // The conversation is shown by handing it to the screen manager. It is also kept in
            // the field so that test can poll removeMe.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        private void finishDialogue()
        {
            // The session stays paused until stage 4 of test sees this dialogue closed.
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            // The nodes run in a straight line from t1 to t6, with one reply each. t6 gets no text
            // or options.
            t1.text = "Ahh great, this is the data I needed. With this, and a bit of expensive research, I should be able to figure out how to repair our cloning facilities.";
            t1.addOption("Yay.", t2);
            t2.text = "Also, please use the thing immediately. Activating any blueprint just transfers it to your research queue so you can research it later and frees up an inventory slot.";
            t2.addOption("I was going to.", t3);
            t3.text = "Great. If you happen to find another abandoned station, you should search for a subspace tube blueprint. Not all stations will have one just lying around but if you do manage to find one we can get two working cloning vats out of this.";
            t3.addOption("Okay.", t4);
            t4.text = "You know, the more I think about it, the less I think I can trust you to not delete that thing so I'm reading it right now.";
            t4.addOption("I know how to not delete an item!", t5);
            t5.text = "You do, that's great! Already read it. Too late. I'm so glad we found this thing aren't you?";
            t5.addOption("Yeah really glad.", t6);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        #endregion
    }
}
