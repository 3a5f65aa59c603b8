/*
 * A Clickable checkbox whose glow flag is its checked state. It draws MenuArt sprite 247 when
 * glowing and sprite 246 when not, with the label offset by (20,-20). Setting position rebuilds a
 * hit region centred on the sprite, and hover only reports hits while visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class CheckBox : Clickable
    {
        public string text;
        static Vector2 textSpot = new Vector2(20, -20);
        Vector2 origin;
        Vector2 _position;
        public Vector2 position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                // Region is centred on the point. A 20x20 sprite at (100,100) gives (90,90,20,20).
                this.region = new Rectangle((int)value.X - SCREEN_MANAGER.MenuArt[246].Width / 2, (int)value.Y - SCREEN_MANAGER.MenuArt[246].Height / 2, SCREEN_MANAGER.MenuArt[246].Width, SCREEN_MANAGER.MenuArt[246].Height);
            }
        }

        public CheckBox()
        {
            this.visible = true;
            this.text = "";
            glow = false;
            origin = new Vector2(SCREEN_MANAGER.MenuArt[246].Width / 2, SCREEN_MANAGER.MenuArt[246].Height / 2);
        }

        public CheckBox(string label, Vector2 pos, int act, bool initialValue = false)
        {
            this.action = act;
            this.visible = true;
            this.text = label;
            glow = initialValue;
            origin = new Vector2(SCREEN_MANAGER.MenuArt[246].Width / 2, SCREEN_MANAGER.MenuArt[246].Height / 2);
            // Assigning through the property builds the hit region.
            this.position = pos;
        }

        /// <summary>
        /// Neither this constructor nor the parameterless one sets position, so assign it before
        /// relying on hover.
        /// </summary>
        public CheckBox(bool initialValue, string label)
        {
            this.visible = true;
            this.text = label;
            glow = initialValue;
            origin = new Vector2(SCREEN_MANAGER.MenuArt[246].Width / 2, SCREEN_MANAGER.MenuArt[246].Height / 2);
        }

        public override bool hover(Rectangle test)
        {
            if (visible)
                return test.Intersects(this.region);
            return false;
        }


        public override void Draw(SpriteBatch batch)
        {
            if (this.visible)
            {
                // Both branches draw the same label; only the sprite differs.
                if (this.glow)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[247], this.position - origin, Color.White);
                    batch.DrawString(SCREEN_MANAGER.FFMed, this.text, this.position + textSpot, CONFIG.textColorBlue);
                }
                else
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[246], this.position - origin, Color.White);
                    batch.DrawString(SCREEN_MANAGER.FFMed, this.text, this.position + textSpot, CONFIG.textColorBlue);
                }
            }
        }
    }
}
