/*
 * A quest stage that finishes, by setting nextStage to null, once no ship of a given faction is
 * within a radius of the player's ship, 6000 unless another radius is given. While there is no
 * player ship it keeps waiting.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class NoEnemiesNearby : QuestStage
    {
        ulong fac;
        float rad = 6000;
        public NoEnemiesNearby(ulong faction)
        {
            fac = faction;
            nextStage = this;
        }
        public NoEnemiesNearby(ulong faction, float radius)
        {
            fac = faction;
            rad = radius;
            nextStage = this;
        }

        public override bool test(float elapsed)
        {
            if (PLAYER.currentShip != null)
            {
                bool good = true;
                foreach (Ship s in PLAYER.currentSession.allShips.Values)
                {
                    if (s.faction == fac)
                    {
                        // The test is strictly less than rad, so a ship exactly rad away does not
                        // block; one ship in range is enough, and break ends the scan.
                        if (Vector2.Distance(s.position, PLAYER.currentShip.position) < rad)
                        {
                            good = false;
                            break;
                        }
                    }
                }
                if (good)
                {
                    nextStage = null;
                }
            }
            return false;
        }
    }
}
