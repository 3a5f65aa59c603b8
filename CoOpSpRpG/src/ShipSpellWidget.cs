/*
 * Positions and draws a spell icon from MenuArt[108], scaled by uiScale, treating position as the
 * icon's center. The setter converts it to the top-left corner position1 and also derives
 * position3 at (1, 27) scaled pixels from that corner. animate sets a source width for
 * MenuArt[107] from a clamped progress value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ShipSpellWidget
    {
        public bool visible;
        public Vector2 position1;
        public Vector2 position3;
        Rectangle source;

        public ShipSpellWidget() {
            source = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
        }

        public void animate(float progress) {
            // Progress is clamped to 0..1, so 1.3 gives full width and -0.2 gives zero.
            if (progress < 0) { progress = 0; }
            if (progress > 1) { progress = 1; }

            source.Width = (int)((float)(SCREEN_MANAGER.MenuArt[107].Width) * progress);
        }
        public Vector2 position {
            get {
                // Integer halving happens before scaling. Example: a 64-wide texture at uiScale 1
                // puts the center 32 pixels right of position1.
                return new Vector2(position1.X + (SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale), position1.Y + (SCREEN_MANAGER.MenuArt[108].Height / 2 * CONFIG.uiScale));
            }
            set {
                position1 = value;
                position1.X -= (SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale);
                position1.Y -= (SCREEN_MANAGER.MenuArt[108].Height / 2 * CONFIG.uiScale);
                position3 = position1;
                position3.X += (1) * CONFIG.uiScale;
                position3.Y += (27) * CONFIG.uiScale;
            }
        }

        public void draw(SpriteBatch batch, Color color) {
            if (visible) {
                batch.Draw(SCREEN_MANAGER.MenuArt[108], position1, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
        }
    }
}
