/*
 * Shows a quest-log icon near the top center of the screen. While the icon or its slots are
 * hovered, it fans out one 32x32 slot per quest tooltip to the left and shows the tooltip of the
 * slot under the cursor. update rebuilds the slots when the tip count changes and refreshes a
 * hover countdown, maintain. It then calls animate, which grows or shrinks spread, and spread
 * places the slots. draw does nothing when there are no tips; otherwise it runs its own
 * SpriteBatch Begin/End, so it must be called outside another Begin/End pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class QuestLog
    {
        /// <summary>
        /// Hover countdown in the units of elapsed; while above zero the fan opens. Starting at 2
        /// keeps the fan open during the log's first moments.
        /// </summary>
        private float maintain = 2;
        public List<ToolTip> tips;
        private Rectangle[] displayTips;
        private Rectangle iconSpot;
        /// <summary>
        /// Maps slot index i to tips[i] for the hover lookup.
        /// </summary>
        private Dictionary<int, ToolTip> tipMap;
        /// <summary>
        /// Horizontal distance between neighbouring slots, from 0 (closed) to 36 (open).
        /// </summary>
        private float spread;

        private MouseState oldMouse;

        public QuestLog() {
            displayTips = new Rectangle[0];
            // Icon sits at the horizontal center of the viewport, 8 pixels from the top.
            iconSpot = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width / 2, 8, 32, 32);
            tips = new List<ToolTip>();
            this.tipMap = new Dictionary<int, ToolTip>();
        }

        /// <summary>
        /// After a viewport change the icon is recentered and the slots are moved back onto it;
        /// animate spreads them again from the new X.
        /// </summary>
        public void resize() {
            iconSpot = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width / 2, 8, 32, 32);
            for (int i = 0; i < displayTips.Length; i++) {
                displayTips[i].X = iconSpot.X;
                displayTips[i].Y = iconSpot.Y;
            }
        }

        public void clearTips() {
            tips.Clear();
            tipMap.Clear();
        }

        public void update(float elapsed) {
            MouseState m = Mouse.GetState();
            Rectangle mouseBox = new Rectangle(m.X, m.Y, 1, 1);

            //make new display tips out of the active tips
            if (tipMap.Count != tips.Count) {
                tipMap.Clear();
                displayTips = new Rectangle[tips.Count];
                for (int i = 0; i < tips.Count; i++) {
                    displayTips[i] = new Rectangle(iconSpot.X, iconSpot.Y, 32, 32);
                    tipMap[i] = tips[i];
                }
            }

            //are we looking at the log right now?
            if (maintain > 0) {
                maintain -= elapsed;
            }
            // Hovering the icon holds the fan open; maintain is set to 1, not added to.
            if (mouseBox.Intersects(iconSpot)) {
                maintain = 1;
                // With no quests, a placeholder tooltip is created only if no other tooltip is
                // already showing, and it is placed 32 pixels below the cursor.
                if (tips.Count == 0 && SCREEN_MANAGER.toolTip == null) {
                    SCREEN_MANAGER.toolTip = new ToolTip();
                    SCREEN_MANAGER.toolTip.description = "You have no active quests";
                    SCREEN_MANAGER.toolTip.tip = "Quest Log";
                    SCREEN_MANAGER.toolTip._position.X = mouseBox.X;
                    SCREEN_MANAGER.toolTip._position.Y = mouseBox.Y + 32;
                }
            }
            // A hovered slot shows its quest's own ToolTip object, moved to 32 pixels below the
            // cursor.
            for (int i = 0; i < displayTips.Length; i++) {
                if (mouseBox.Intersects(displayTips[i])) {
                    maintain = 1;
                    if (tipMap.ContainsKey(i)) {
                        SCREEN_MANAGER.toolTip = tipMap[i];
                        if (SCREEN_MANAGER.toolTip != null) {
                            SCREEN_MANAGER.toolTip._position.X = mouseBox.X;
                            SCREEN_MANAGER.toolTip._position.Y = mouseBox.Y + 32;
                        }
                    }
                }
            }
            this.animate(elapsed);
            this.oldMouse = m;
        }

        private void animate(float elapsed) {
            if (maintain > 0) {
                // Opening speed is 108 per unit of elapsed, clamped at 36 (slot width 32 plus a
                // 4-pixel gap). Example: at elapsed 0.016 spread grows about 1.73 per frame, so
                // opening takes about 21 frames.
                if (spread < 32 + 4) {
                    spread += elapsed * 108;
                }
                if (spread > 32 + 4) {
                    spread = 32 + 4;
                }
            } else if (spread > 0) {
                // Reaching fully closed also clears the shared tooltip, which hides whatever the
                // log showed.
                spread -= elapsed * 108;
                if (spread <= 0) {
                    spread = 0;
                    SCREEN_MANAGER.toolTip = null;
                }
            }
            // At spread 0 the slots keep their last positions, but draw skips them.
            if (spread > 0) {
                for (int i = 0; i < displayTips.Length; i++) {
                    // Slot i sits i times spread to the left of the icon, so slot 0 stays under
                    // it. Example: at spread 36 slot 2 is 72 pixels left of the icon.
                    displayTips[i].X = iconSpot.X - (int)(i * spread);
                }
            }
        }

        public void draw(SpriteBatch batch) {
            if (tips.Count > 0) {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
                batch.Draw(SCREEN_MANAGER.GameArt[47], iconSpot, Color.White);
                if (spread > 0) {
                    for (int i = 0; i < displayTips.Length; i++) {
                        batch.Draw(SCREEN_MANAGER.GameArt[47], displayTips[i], Color.White);
                    }
                }
                batch.End();
            }
        }
    }
}
