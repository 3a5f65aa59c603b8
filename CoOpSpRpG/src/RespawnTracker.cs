/*
 * Watches the avatar on each update. On death it switches to the respawn screen once, and resets
 * when the avatar is no longer dead. Every 240 units of elapsed it queues a crystal-planting
 * effect on the home base station, if that station is in the current session with a loaded, live
 * cosm. The timer starts at 240, so the first call plants at once.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class RespawnTracker : TriggerEvent
    {
        private bool waiting = false;
        private float crystalSpawnTimer = 240;

        public RespawnTracker()
        {
            this.name = "respawn";
        }

        public override bool test(float elapsed)
        {
            if (!waiting && PLAYER.avatar.state == CrewState.dead)
            {
                SCREEN_MANAGER.goto_screen("respawn");
                waiting = true;
            }
            else if (waiting && PLAYER.avatar.state != CrewState.dead)
            {
                waiting = false;
            }

            crystalSpawnTimer += elapsed;
            if (crystalSpawnTimer >= 240)
            {
                crystalSpawnTimer = 0;
                if (PLAYER.currentSession != null)
                {
                    foreach (Station s in PLAYER.currentSession.stations)
                    {
                        if (s.id == PLAYER.currentGame.homeBaseId && s.cosm != null && s.cosm.alive)
                        {
                            s.cosm.newEffects.Enqueue(new PlantHomeBaseCrystalsEffect());
                        }
                    }
                }
            }
            return false;
        }
    }
}
