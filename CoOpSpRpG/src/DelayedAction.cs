/*
 * Waits out a countdown, then calls the stored action once with its target and hides itself.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DelayedAction : Animation
    {
        float timer;
        SimpleGameContextAction a;
        object t;

        public DelayedAction(float delay, SimpleGameContextAction action, object target)
        {
            a = action;
            t = target;
            timer = delay;
            visible = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            timer -= elapsed;


            if (timer <= 0)
            {
                // Any exception from the action is swallowed, so the animation still hides.
                try { a(t); }
                catch { }

                visible = false;
            }
        }
    }
}
