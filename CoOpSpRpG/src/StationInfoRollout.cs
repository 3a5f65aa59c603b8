/*
 * Shows a small station panel with a research progress bar, a talent count and a credit total.
 * update() reads global player, session and research state, rebuilds the two strings, right-aligns
 * them and crops the bar. draw() then paints the art and text relative to position, scaling every
 * offset by CONFIG.uiScale. update() must run before draw() for the strings, text spots and bar
 * width to be current. Setting position also rebuilds the two public hotspot rectangles used for
 * hit-testing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG {
    public class StationInfoRollout {
        /// <summary>
        /// Rebuilt by the position setter. The research area starts at the panel origin, and the
        /// mastery area sits directly below it. Each is 64 scaled pixels wide and as tall as the
        /// scaled art at index 245.
        /// </summary>
        public Rectangle researchHotspot;
        public Rectangle masteryHotspot;
        private Vector2 masterySpot;
        private Vector2 massSpot;
        private Vector2 researchBarSpot;
        private Vector2 masteryTextSpot;
        private Vector2 massTextSpot;
        private Rectangle researchSource;
        private string masteryString;
        private string massString;
        private Color color;
        private Color colorCredits;

        private bool masteryGlow;

        public Vector2 position {
            get { return _position; }
            set {
                _position = value;
                // Example: with uiScale 1.5 and that art 20 pixels tall, each hotspot is 96 by 30,
                // and the mastery one starts 30 pixels lower.
                researchHotspot = new Rectangle((int)value.X, (int)value.Y, (int)(64 * CONFIG.uiScale), (int)(SCREEN_MANAGER.MenuArt[245].Height * CONFIG.uiScale));
                masteryHotspot = new Rectangle((int)value.X, (int)value.Y + (int)(SCREEN_MANAGER.MenuArt[245].Height * CONFIG.uiScale), (int)(64 * CONFIG.uiScale), (int)(SCREEN_MANAGER.MenuArt[245].Height * CONFIG.uiScale));
            }
        }
        private Vector2 _position;

        public bool visible = true;

        ulong creditDisplay;
        ulong updateStep;

        private const float creditSeconds = 5f;

        public StationInfoRollout() {
            masterySpot = new Vector2(0, 26);
            massSpot = new Vector2(0, 54);
            researchBarSpot = new Vector2(1, 18);
            // Keeps the full height of the bar art and starts with zero width, so no bar shows
            // until update() sets the width.
            researchSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[119].Height);
            color = new Color(188, 249, 255, 220);
            colorCredits = new Color(205, 250, 255, 255);
            // Goes through the property so the hotspots are built for the origin.
            position = Vector2.Zero;

            masteryString = "0";
            massString = "0";
            masteryString = "0";
        }

        public void update() {
            if (PLAYER.currentGame != null) {
                if (CHARACTER_DATA.currentResearch != null) {
                    // Fills the 59-pixel bar in proportion to progress. For example, paid 30 of
                    // cost 120 gives 0.25 * 59 = 14.75, truncated to 14 pixels of source art.
                    researchSource.Width = (int)((float)CHARACTER_DATA.currentResearch.paid / (float)CHARACTER_DATA.currentResearch.cost * 59f);
                } else {
                    researchSource.Width = 0;
                }
            } else {
                researchSource.Width = 0;
                massString = "";
            }

            BattleSessionSC session = null;

            if (PLAYER.currentSession != null) {
                // The exact runtime type must match, so a subclass of BattleSessionSC falls
                // through to the character's display credits.
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                    session = PLAYER.currentSession as BattleSessionSC;
                }
            }

            try {
                if (session != null) {
                    massString = SCREEN_MANAGER.formatCreditString(session.credits);
                    // Right-aligns the credits so the text ends at x = 60 in unscaled panel units.
                    // A string 40 units wide starts at 20.
                    massTextSpot = new Vector2(60 - SCREEN_MANAGER.LCDFont.MeasureString(massString).X, 65);
                } else {
                    massString = SCREEN_MANAGER.formatCreditString(CHARACTER_DATA.displayCredits);
                    massTextSpot = new Vector2(60 - SCREEN_MANAGER.LCDFont.MeasureString(massString).X, 65);
                }
            } catch {
                //Might fail on startup.  Just don't update it yet.
                massTextSpot = new Vector2(20, 65);
            }

            // Shows spent talents over available points, for example "3 / 5", padded with two
            // spaces before measuring.
            if (PLAYER.talents.talentBuild != null)
                masteryString = PLAYER.talents.talentBuild.Count.ToString() + " / " + PLAYER.talents.talentPoints.ToString() + "  ";
            else
                masteryString = PLAYER.talents.talentPoints.ToString() + "  ";

            masteryGlow = false;
            // Glows only while points are unspent: points above zero and either no build or fewer
            // entries than points, such as 3 entries with 5 points.
            if (PLAYER.talents.talentPoints > 0) {
                if (PLAYER.talents.talentBuild == null)
                    masteryGlow = true;
                else if (PLAYER.talents.talentBuild.Count < PLAYER.talents.talentPoints)
                    masteryGlow = true;
            }

            try {
                // Same right-alignment to x = 60 as the credits, one row higher.
                masteryTextSpot = new Vector2(60 - SCREEN_MANAGER.LCDFont.MeasureString(masteryString).X, 37);
            } catch {
                masteryTextSpot = new Vector2(20, 37);
            }
        }

        public void draw(SpriteBatch batch, Color uiAlpha) {
            if (visible) {
                // Copies the UI fade alpha into the mastery text colour on each draw. colorCredits
                // keeps its own alpha.
                color.A = uiAlpha.A;

                batch.Draw(SCREEN_MANAGER.MenuArt[116], position, null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                if (masteryGlow)
                    batch.Draw(SCREEN_MANAGER.MenuArt[245], position + masterySpot * CONFIG.uiScale, null, uiAlpha, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);//based on masteryGlow choose glowing or non-glowing art.
                else
                    batch.Draw(SCREEN_MANAGER.MenuArt[244], position + masterySpot * CONFIG.uiScale, null, uiAlpha, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.Draw(SCREEN_MANAGER.MenuArt[118], position + massSpot * CONFIG.uiScale, null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                // The source rectangle crops the bar art to the width computed in update(), so
                // only the paid fraction is drawn.
                batch.Draw(SCREEN_MANAGER.MenuArt[119], position + researchBarSpot * CONFIG.uiScale, researchSource, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                if (masteryGlow)
                    batch.DrawString(SCREEN_MANAGER.LCDFont, masteryString, position + masteryTextSpot * CONFIG.uiScale, colorCredits, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.DrawString(SCREEN_MANAGER.LCDFont, masteryString, position + masteryTextSpot * CONFIG.uiScale, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                // Credits always use colorCredits, whatever the glow state.
                batch.DrawString(SCREEN_MANAGER.LCDFont, massString, position + massTextSpot * CONFIG.uiScale, colorCredits, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
        }
    }
}
