using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Use this stage type when you need to check the player is in a spaceship and at the console
    /// </summary>
    public class PlayerFlyingShipStage : QuestStage
    {
        float duration;
        float timer;

        public PlayerFlyingShipStage()
        {
            // A zero duration completes on the first frame the player is at a ship console.
            duration = 0;
            nextStage = this;
        }

        public PlayerFlyingShipStage(float delay)
        {
            duration = delay;
            nextStage = this;
        }

        public override bool test(float elapsed)
        {
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Ship) && PLAYER.currentConsole != null)
            {
                // Time accumulates only while continuously piloting a plain Ship, not a Station or
                // subclass.
                timer += elapsed;

                if (timer >= duration)
                {
                    this.nextStage = null;
                }
            }
            else
            {
                // Leaving the console or the ship restarts the count, so the delay must be spent
                // in one stretch.
                timer = 0;
            }

            return false;
        }
    }
}
