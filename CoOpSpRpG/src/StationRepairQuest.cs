/*
 * Makes sure the player holds enough capacity research items to reach an energy target, and
 * completes once CHARACTER_DATA.capacity reaches it. Setting energyTarget, and the first test
 * while explainedAlready is false, both run checkAddUnlocks. That method tallies the value of
 * research already available and, if it does not exceed the remaining gap, adds items and opens an
 * explaining dialogue. The target, the tallied value and the explained flag are saved in that
 * order.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class StationRepairQuest : TriggerEvent
    {
        ulong _energyTarget;
        /// <summary>
        /// Total capacity value of the available research items, recomputed by assessAvail and
        /// raised as items are added.
        /// </summary>
        public ulong availForResearch;

        /// <summary>
        /// The setter runs the check at once, so assigning a target can add research and open a
        /// dialogue.
        /// </summary>
        public ulong energyTarget
        {
            get { return _energyTarget; }
            set
            {
                _energyTarget = value;
                checkAddUnlocks();
            }
        }

        /// <summary>
        /// Saved, so a quest loaded after its first test does not run the check again on load.
        /// </summary>
        bool explainedAlready;

        public StationRepairQuest()
        {
            name = "stationrepair";

            tip = new ToolTip();
            tip.tip = "Station Upgrades";
            tip.setDescription("Upgrade your stations ability to create bigger ships by researching some repairs to the station's existing capacitors");
        }

        public StationRepairQuest(BinaryReader r)
        {
            name = "stationrepair";
            // The read order matches writeData.
            _energyTarget = r.ReadUInt64();
            availForResearch = r.ReadUInt64();
            explainedAlready = r.ReadBoolean();

            tip = new ToolTip();
            tip.tip = "Station Upgrades";
            tip.setDescription("Upgrade your stations ability to create bigger ships by researching some repairs to the station's existing capacitors");
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(_energyTarget);
            w.Write(availForResearch);
            w.Write(explainedAlready);
        }

        public override bool test(float elapsed)
        {
            //excuse the player's forgetfulness
            if (!explainedAlready)
            {
                checkAddUnlocks();
                explainedAlready = true;
                tip = new ToolTip();
                tip.tip = "Station Upgrades";
                tip.setDescription("Upgrade your stations ability to create bigger ships by researching some repairs to the station's existing capacitors");
            }

            // Until a target is assigned, _energyTarget is zero and this comparison holds for any
            // capacity; on success the quest removes itself and returns true.
            if (CHARACTER_DATA.capacity >= _energyTarget)
            {
                PLAYER.currentGame.activeQuests.Remove(this);
                return true;
            }
            return false;
        }

        private void assessAvail()
        {
            // Example: one 300002 item and two 300000 items give 100000 + 1000 + 1000 = 102000.
            List<ResearchProgress> all = CHARACTER_DATA.availableResearch();
            availForResearch = 0;
            foreach (ResearchProgress r in all)
            {
                if (r.id == 300002)
                    availForResearch += 100000;
                if (r.id == 300001)
                    availForResearch += 10000;
                if (r.id == 300000)
                    availForResearch += 1000;
            }
        }

        private void checkAddUnlocks()
        {
            assessAvail();
            ulong between = _energyTarget - CHARACTER_DATA.capacity;
            // This acts only when the gap is at least what is already available; an exact match,
            // including both being zero, still adds items.
            if (between >= availForResearch)
            {
                between -= availForResearch;
                // Example: a gap of 130000 with nothing available adds one 300002 item here,
                // leaving 30000, which the last bundle below covers with one more 300002, two
                // 300001 and two 300000, so availForResearch ends at 222000.
                while (between > 100000)
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(300002));
                    between -= 100000;
                    availForResearch += 100000;
                }
                // Each bundle reaches past the top of its bracket: up to 1000 gets 1000, up to
                // 10000 gets 12000, and up to 100000 gets 122000.
                if (between <= 1000)
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(300000));
                    availForResearch += 1000;
                }
                else if (between <= 10000)
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(300001));
                    availForResearch += 10000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300000));
                    availForResearch += 1000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300000));
                    availForResearch += 1000;
                }
                else if (between <= 100000)
                {
                    CHARACTER_DATA.addResearch(new ResearchProgress(300002));
                    availForResearch += 100000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300001));
                    availForResearch += 10000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300001));
                    availForResearch += 10000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300000));
                    availForResearch += 1000;
                    CHARACTER_DATA.addResearch(new ResearchProgress(300000));
                    availForResearch += 1000;
                }
                // Shown whenever items were added; it replaces whatever dialogue SCREEN_MANAGER
                // currently holds.
                getAnnounceDialogue();
            }
        }

        private void getAnnounceDialogue()
        {
            DialogueTree t = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree end = new DialogueTree();
            t.text = "So, I have a little red light that flashes whenever you don't have enough energy to spawn a ship design.";
            t.addOption("Is that what I did?", t2);
            t2.text = "You will need to upgrade the station's capacitors in order to build bigger and more advanced ship designs. " +
                "You can do this by destroying enemy ships and collecting the items that drop. However if you're " +
                "in a hurry you may also just want to spend a lot of credits to upgrade it immediately via research.";
            t2.addOption("I don't have any research items for that.", t3);
            t3.text = "I am adding some now, and will re-add them in the future if you need them again.";
            t3.addOption("Okay.", end);
            // The tree runs t to t2 to t3 to end, and end has no text or options.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
    }
}
