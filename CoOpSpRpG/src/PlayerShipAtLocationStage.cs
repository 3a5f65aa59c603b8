/*
 * A quest stage that shows a tooltip and a green arrow pointing at a waypoint on a given grid, and
 * finishes once the player's ship is on that grid within range of the waypoint. The range is 250
 * unless the three-argument constructor supplies one.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PlayerShipAtLocationStage : QuestStage
    {
        Vector2 waypoint;
        float range;
        Point grid;

        public PlayerShipAtLocationStage(Vector2 p, Point g, float r)
        {
            waypoint = p;
            grid = g;
            range = r;
            tip = new ToolTip();
            tip.setDescription("Approach the waypoint");
            hasGreenArrow = true;
            arrowGrid = grid;
            arrowLocation = waypoint;
            nextStage = this;
        }

        public PlayerShipAtLocationStage(Vector2 p, Point g)
        {
            waypoint = p;
            grid = g;
            range = 250;
            tip = new ToolTip();
            tip.setDescription("Approach the waypoint");
            hasGreenArrow = true;
            arrowGrid = grid;
            arrowLocation = waypoint;
            nextStage = this;
        }

        public override bool test(float elapsed)
        {
            // Position only counts on the matching grid, so the same coordinates on another grid
            // do not finish the stage.
            if (PLAYER.currentShip != null && PLAYER.currentShip.grid == grid)
            {
                // The check is inclusive, so a ship exactly range away has arrived.
                if (Vector2.Distance(PLAYER.currentShip.position, waypoint) <= range)
                {
                    nextStage = null;
                    return false;
                }
            }
            return false;
        }
    }
}
