/*
 * Shows each turret on the player's current console as a name with an energy bar below it.
 * buildInit sizes the name and bar arrays from the turret array. update rebuilds them when the
 * turret count changes, and otherwise sets each bar's width from the energy ratio. draw stacks the
 * entries downward from position. The constructor and update read PLAYER.currentConsole without a
 * null check, so a console must exist when they run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class GunReadout
    {
        private Color turretBarColor = new Color(206, 253, 255, 255);

        private Vector2 position;
        private Vector2 downStep;
        private Vector2 barStep;

        private const int barWidth = 100;
        private const int barHeight = 6;
        private const int texHeight = 20;

        private String[] names;
        private Rectangle[] bars;

        private int barCount;

        public GunReadout(Vector2 pos)
        {
            downStep = new Vector2(0, 20);
            barStep = new Vector2(0, 6);
            position = pos;
            buildInit();
        }

        /// <summary>
        /// Empty turret slots get the label "no gun" and a zero-width bar. If the turret array is
        /// null, the previous arrays and barCount are kept.
        /// </summary>
        private void buildInit()
        {
            if (PLAYER.currentConsole.turrets != null)
            {
                barCount = PLAYER.currentConsole.turrets.Length;

                names = new String[barCount];
                bars = new Rectangle[barCount];

                for (int i = 0; i < barCount; i++)
                {
                    if (PLAYER.currentConsole.turrets[i] != null)
                    {
                        names[i] = TURRET_BAG.turNames[PLAYER.currentConsole.turrets[i].type];
                        bars[i] = new Rectangle(0, 0, 0, barHeight);
                    }
                    else
                    {
                        names[i] = "no gun";
                        bars[i] = new Rectangle(0,0,0,barHeight);
                    }
                }
            }
        }


        /// <summary>
        /// On a count change, the arrays are rebuilt and the widths are skipped for this call, so
        /// every bar shows zero until the next update. Width = 100 * energy / maxEnergy, truncated:
        /// 30 of 120 gives 25. Empty slots keep width 0.
        /// </summary>
        public void update(float elapsed)
        {
            if (PLAYER.currentConsole.turrets != null)
            {
                if (PLAYER.currentConsole.turrets.Length != barCount)
                {
                    buildInit();
                    return;
                }
                for (int i = 0; i < barCount; i++)
                {
                    if (PLAYER.currentConsole.turrets[i] != null)
                    {
                        bars[i].Width = (int)((float)barWidth * (PLAYER.currentConsole.turrets[i].energy
                        / PLAYER.currentConsole.turrets[i].maxEnergy));
                    }
                }
            }

        }

        /// <summary>
        /// Each entry draws its name, moves 20 pixels down for the bar, then moves 6 more pixels
        /// for the next name, so entries are 26 pixels apart. bars[i] is passed as the source
        /// rectangle of the white texture, so the bar's drawn size follows that rectangle.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            Vector2 barDrawPosition = position;

            for ( int i = 0; i < barCount; i++){
                batch.DrawString(SCREEN_MANAGER.Font1, names[i], barDrawPosition, Color.Orange);
                barDrawPosition += downStep;
                batch.Draw(SCREEN_MANAGER.white,barDrawPosition,bars[i],turretBarColor);
                barDrawPosition += barStep;
            }

        }

    }
}
