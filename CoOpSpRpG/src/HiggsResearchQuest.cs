/*
 * Runs a stage-driven quest that takes the player from a warning about a one-way gate to a
 * stranded station, and ends once a HiggsHomecomingQuest is active. test is polled every tick and
 * steps through a switch on stage. A gate-hover handler, subscribed at stage 0, shows a one-time
 * warning and records it in warned. Stage 2 picks the station nearest the tagged point, places a
 * permanent agent there and stores the arrow target, which stage 5 later draws. stage, the arrow
 * target and warned are saved, and the loading constructor maps each saved stage to one that can
 * resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace CoOpSpRpG
{
    public class HiggsResearchQuest : TriggerEvent
    {
        DialogueSelectRev2 dialogue;

        /// <summary>
        /// Arrow target chosen at stage 2 and saved so that stage 5 can redraw the arrow after
        /// loading.
        /// </summary>
        Vector2 arrowLocation;
        Point arrowGrid;

        /// <summary>
        /// Set once the gate warning has been shown, so it never shows twice, including across
        /// saves.
        /// </summary>
        bool warned;

        float timer;

        public HiggsResearchQuest()
        {
            name = "explore_higgs_base";
        }

        /// <summary>
        /// Reads the fields in the order writeData writes them.
        /// </summary>
        public HiggsResearchQuest(BinaryReader r)
        {
            name = "explore_higgs_base";
            stage = r.ReadUInt32();

            arrowLocation.X = r.ReadSingle();
            arrowLocation.Y = r.ReadSingle();
            arrowGrid.X = r.ReadInt32();
            arrowGrid.Y = r.ReadInt32();
            warned = r.ReadBoolean();

            // Stage 1 goes back to 0 so that the hover handler, which is not saved, is subscribed
            // again. Stages 0 and 3 resume as they are. Any other stage becomes 5, which redraws
            // the saved arrow and rebuilds the tooltip, so a saved stage 4 skips waiting on the
            // unsaved dialogue.
            if (stage == 1)
            {
                stage = 0;
            }
            else if(stage != 3 && stage != 0)
            {
                stage = 5;
            }
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(arrowLocation.X);
            w.Write(arrowLocation.Y);
            w.Write(arrowGrid.X);
            w.Write(arrowGrid.Y);
            w.Write(warned);
        }

        /// <summary>
        /// Detaches the gate-hover handler; removing a handler that is not attached has no effect.
        /// </summary>
        public override void clearEventSubscriptions()
        {
            EVENTS.hoveredAGate -= itemHover;
        }

        /// <summary>
        /// Reacts only while warned is false and only to one gate name. It then shows the warning
        /// and unsubscribes itself, so it fires at most once.
        /// </summary>
        public void itemHover(string gateName)
        {
            if (!warned)
            {
                if (gateName == "gate_a_active_destonly_higgsbase")
                {
                    warned = true;
                    dontClickDialogue();
                    EVENTS.hoveredAGate -= itemHover;
                }
            }
        }

        public override bool test(float elapsed)
        {
            uint stageIn = stage;

            switch (stage)
            {
                case 0:
                    // Subscribes only if the warning has not been shown yet, so a loaded save with
                    // warned set never attaches the handler.
                    if (!warned)
                    {
                        EVENTS.hoveredAGate += itemHover;
                    }
                    stage++;
                    break;
                case 1:
                    // Waits until the session's values of interest include "higgs_station"; a null
                    // array keeps it waiting.
                    if (PLAYER.currentSession.valuesOfInterest != null && PLAYER.currentSession.valuesOfInterest.Contains("higgs_station"))
                    {
                        stage++;
                    }
                    break;
                case 2:
                    // The warning window closes here, whether or not the handler has already
                    // removed itself.
                    EVENTS.hoveredAGate -= itemHover;
                    if (PLAYER.currentSession.valuesOfInterest != null)
                        {
                            for (int i = 0; i < PLAYER.currentSession.valuesOfInterest.Length; i++)
                            {
                                if (PLAYER.currentSession.valuesOfInterest[i] == "higgs_station")
                                {
                                    Vector2 pos = PLAYER.currentSession.pointsOfInterest[i];
                                    Station s = null;
                                    // Nearest-station search. The first station is always taken
                                    // because s is null, so the 100000 start value only matters
                                    // for later comparisons. For example, stations at distances
                                    // 500, 200 and 800 give 500 first, then 200 replaces it, and
                                    // 800 does not, leaving the station at 200.
                                    float sqrDist = 100000;

                                    foreach (Station sc in PLAYER.currentSession.stations)
                                    {
                                        if (s == null || Vector2.Distance(sc.position, pos) < sqrDist)
                                        {
                                            s = sc;
                                            sqrDist = Vector2.Distance(sc.position, pos);
                                        }
                                    }

                                    // With no stations in the session, no agent is placed and the
                                    // arrow target keeps its previous value.
                                    if (s != null)
                                    {
                                        PLAYER.currentGame.agentTracker.placePerminantAgent(s.id, new TonyAgent());
                                        arrowGrid = PLAYER.currentSession.grid;
                                        arrowLocation = s.position;
                                    }
                                }
                            }
                        }

                    

                    // Stage 3 counts from zero, and stage advances even when no tagged point was
                    // found.
                    timer = 0;
                    stage++;
                    break;
                case 3:
                    timer += elapsed;
                    // After more than 10 seconds the stuck dialogue pauses the session; stage 4
                    // unpauses once it is removed.
                    if (timer > 10)
                    {
                        timer = 0;
                        stuckDialogue();
                        stage++;
                    }
                    break;
                case 4:
                    if (dialogue != null)
                    {
                        if (dialogue.removeMe)
                        {
                            stage++;
                            PLAYER.currentSession.unpause();
                        }
                    }
                    break;
                case 5:
                    // The arrow is drawn from the saved target, so this stage works the same after
                    // loading.
                    PLAYER.addGreenArrow(name, arrowGrid, arrowLocation, this);
                    tip = new ToolTip();
                    tip.tip = "Explore station";
                    tip.setDescription("Go get yourself eaten by cannibals.");
                    stage++;
                    return true;
                case 6:
                    // Ends this quest once any HiggsHomecomingQuest is active. It removes its
                    // arrow, takes itself out of activeQuests and records its name as completed,
                    // without calling completeQuest. Returning right after Remove leaves the loop
                    // before it steps over the changed collection.
                    foreach (TriggerEvent t in PLAYER.currentGame.activeQuests)
                    {
                        if (t.GetType() == typeof(HiggsHomecomingQuest))
                        {
                            PLAYER.removeGreenArrow(name);
                            PLAYER.currentGame.activeQuests.Remove(this);
                            PLAYER.currentGame.completedQuests.Add(name);
                            return true;
                        }
                    }
                    break;

            }


            return false;
        }

        private void stuckDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree q, a, b, c,d,e;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();
            c = new DialogueTree();
            d = new DialogueTree();
            e = new DialogueTree();


            q.text = "What...what did you do?. Did you click that thing I told you not to click?";
            q.addOption("It's called improvising.", a);
            q.addOption("Button goes down, ship goes here, can't explain that.", a);
            q.addOption("I didn't push anything.", a);

            a.text = "You did the exact opposite of what I said! Now we're stuck in deep space. Good job. I hope you enjoy flying home for the next hundred years.";
            a.addOption("Pff, I'm sure you will think of some solution.", b);

            b.text = "Do you seriously believe that just because your life is a twisted science experiment that you can simply rely on some sort of...plot armor to keep you out of trouble all the...hmm what's that over there?";
            b.addOption("See, we're already making progress.", c);

            c.text = "There is a station here, it LOOKS like it was constructed out of trash by various people who have gotten stranded here over the years. It's probably full of cannibals. I suggest you go check it out.";
            c.addOption("Great, I'm on it!", d);
            c.addOption("Yes, see, this was always my plan.", d);

            d.text = "I hope they eat your face.";
            d.addOption("...", e);


            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        /// <summary>
        /// Shows the gate warning. The mouse cursor is moved 100 pixels left and 100 down, pulling
        /// it off the gate, and One speaks a single line. Unlike the other dialogues, this one does
        /// not pause the session.
        /// </summary>
        private void dontClickDialogue()
        {
            MouseState mouseState = Mouse.GetState();
            Mouse.SetPosition(mouseState.Position.X - 100, mouseState.Position.Y + 100);

            DialogueTree q, a, b;

            q = new DialogueTree();
            a = new DialogueTree();
            b = new DialogueTree();

            q.text = "Hey, lets not click that thing.";
            q.addOption("Uhh, ok...", b);


            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), q);
            SCREEN_MANAGER.dialogue = dialogue;
        }

    }
}
