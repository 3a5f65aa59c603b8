using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Throw hasquest at the end of a quest to chain it to a new one
    /// </summary>
    public class HasQuestStage : QuestStage
    {
        string questName;
        float timer;

        public HasQuestStage(string name)
        {
            questName = name;
            this.nextStage = this;
        }

        public override bool test(float elapsed)
        {
            // Quest list is scanned at most once every ten seconds of accumulated elapsed time.
            timer += elapsed;
            if (timer > 10)
            {
                timer = 0;
                foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
                {
                    if (quest.name == questName)
                    {
                        // Ends the stage as soon as any active quest has the exact name.
                        this.nextStage = null;
                        break;
                    }
                }
            }

            return false;
        }
    }
}
