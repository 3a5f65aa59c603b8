/*
 * Uses a held Radio to select friendly crew and give them grid orders. Clicking a crew member of
 * the player's faction, other than the player's avatar, selects it. The next click stores the
 * clicked cell index in cosm.orders under that crew's id and clears the selection. A click with
 * nothing selected queues the cell index on cosm.leftClicks. draw shows a reticule on the selected
 * crew and drops the selection once that crew is dead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class RadioOrder : Skill
    {
        /// <summary>
        /// The pivot of the reticule sprite, used as the Draw origin so that rotation turns it
        /// about this point.
        /// </summary>
        private static Vector2 reticuleOrigin = new Vector2(16, 16);
        /// <summary>
        /// A 1×1 rectangle reused as the click point for Intersects tests against crew bounding
        /// boxes.
        /// </summary>
        private Rectangle clickPos;
        public RadioOrder() : base() { 
            clickPos = new Rectangle(0, 0, 1, 1);
        }

        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem != null && source.heldItem.GetType() == typeof(Radio))
            {
                Radio radio = source.heldItem as Radio;
                if (radio.cooldown <= 0)
                {
                    // Clicks are ignored while the radio's cooldown is above zero, and each
                    // accepted click resets it to 0.2.
                    radio.cooldown = 0.2f;
                    clickPos.X = (int)target.X;
                    clickPos.Y = (int)target.Y;
                    foreach (Crew crew in cosm.crew.Values)
                    {
                        // The first matching crew in the dictionary's enumeration is selected. The
                        // early return means a click that selects never also gives an order.
                        if (crew != PLAYER.avatar && crew.faction == PLAYER.avatar.faction && clickPos.Intersects(crew.bbox))
                        {
                            radio.selected = crew;
                            return;
                        }
                    }
                    if (radio.selected != null)
                    {
                        int gridX = (int)(target.X / 16);
                        int gridY = (int)(target.Y / 16);
                        // The bounds keep the index inside the grid.
                        if (target.X >= 0 && target.Y >= 0 && gridX < cosm.width && gridY < cosm.height)
                        {
                            // With width 40, a target of (100, 50) gives cell (6, 3) and index
                            // 126. Small negative coordinates truncate to 0, which is why the raw
                            // target is checked as well.
                            uint encodedIndex = (uint)(gridX + gridY * cosm.width);
                            cosm.orders[radio.selected.id] = encodedIndex;
                        }
                        // The selection is cleared even when the click is off the grid, so an
                        // off-map click cancels the order.
                        radio.selected = null;
                    }
                    else
                    {
                        int gridX = (int)(target.X / 16);
                        int gridY = (int)(target.Y / 16);
                        if (target.X >= 0 && target.Y >= 0 && gridX < cosm.width && gridY < cosm.height)
                        {
                            int encodedIndex = gridX + gridY * cosm.width;
                            cosm.leftClicks.Enqueue(encodedIndex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The held item is checked by exact type before it is cast. Any other item draws nothing.
        /// </summary>
        public override void draw(SpriteBatch batch, Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem.GetType() == typeof(Radio))
            {
                Radio radio = source.heldItem as Radio;
                if (radio.selected != null)
                {
                    // Death is noticed here rather than in activate, so the reticule disappears on
                    // the next draw after the crew dies.
                    if (radio.selected.state == CrewState.dead)
                    {
                        radio.selected = null;
                    }
                    else
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[73], radio.selected.position, null, Color.Green, radio.rotationAnim, reticuleOrigin, 1, SpriteEffects.None, 0);
                    }
                }
            }
        }
    }
}
