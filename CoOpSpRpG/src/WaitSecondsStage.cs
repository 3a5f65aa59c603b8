/*
 * A quest stage that counts a duration down by elapsed on each test and sets nextStage to null
 * once it reaches zero or below; example: 3 with elapsed 1 per call ends on the third call.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class WaitSecondsStage : QuestStage
    {
        float timer;

        public WaitSecondsStage(float duration)
        {
            timer = duration;
            nextStage = this;
        }


        public override bool test(float elapsed)
        {
            timer -= elapsed;
            if (timer <= 0)
            {
                nextStage = null;
            }
            return false;
        }
    }
}
