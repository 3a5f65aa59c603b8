/*
 * Quest trigger named everetts_coherence_rev3: test hands the elapsed time to the inherited
 * doStageLogic, and buildStages creates four stages numbered 0 to 3 and makes the requested one
 * current.
 */
using CoOpSpRpG.Gameplay_Management;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG.quests.red_zone
{
    internal class EverettsCoherenceQuestRev3 : TriggerEvent
    {

        Point startGrid;
        Point endGrid;

        public EverettsCoherenceQuestRev3()
        {
            name = "everetts_coherence_rev3";
        }

        private void buildStages(uint stage)
        {
            allStages = new QuestStage[4];
            for (uint i = 0; i < allStages.Length; i++)
            {
                allStages[i].stage = i;
            }
            currentStage = allStages[stage];
        }

        public override bool test(float elapsed)
        {
            return doStageLogic(elapsed);
        }
    }
}
