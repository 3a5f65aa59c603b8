/*
 * Runs a turret mount node: it keeps a duplicate-free list of turret types offered at this mount
 * and the one chosen. It builds a drop-down of their display names and maps a chosen name back to
 * a type. Each update steps a timer that pulses the bottom sprite tint back and forth between two
 * colors, and forces red while nothing is selected. draw paints the node at its region's size,
 * while draw3d paints it at half scale at its position with the chosen turret's name above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class MountMenu : MetaNode
    {
        /// <summary>
        /// Interval, in the units of elapsed, between pulse steps; each step moves percent by .02,
        /// so one sweep takes about 50 steps.
        /// </summary>
        private float colorFreq = .000813f;
        private static Rectangle botSource = new Rectangle(0, 0, 16, 16);
        private static Rectangle topSource = new Rectangle(16, 0, 16, 16);
        private static Vector2 textOff = new Vector2(-6, -4);
        private static Color startColor = new Color(.16f, .365f, .4f);
        private static Color endColor = new Color(.4f, .91f, 1f);
        /// <summary>
        /// Tint for the bottom sprite layer, set by update.
        /// </summary>
        private Color botDraw;

        public List<TurretType> availableTurrets;



        /// <summary>
        /// Blend amount between startColor and endColor, moving between 0 and about 1.
        /// </summary>
        private float percent;
        public TurretType selected;
        private float colorTimer;
        /// <summary>
        /// True while percent is rising, false while it is falling.
        /// </summary>
        private bool pulseSwitch;

        public MountMenu( Vector2 pos, int ind) {
            position = pos;
            index = ind;
            region = new Rectangle((int)position.X, (int)position.Y, 16, 16);
            availableTurrets = new List<TurretType>();
            // none is added at construction, so the list starts with an empty choice.
            addTurret(TurretType.none);
            botDraw = Color.Black;
            this.type = MetaNodeType.MountMenu;
        }

        public void addTurret(TurretType toAdd) {
            // The Contains check keeps each type listed once, so the drop-down has no repeated
            // options.
            if (!availableTurrets.Contains(toAdd)) {
                availableTurrets.Add(toAdd);
            }
        }

        public DropDown getMenu() {
            // The drop-down opens at the node position shifted by offset.
            DropDown toret = new DropDown(position + offset);
            foreach (TurretType type in availableTurrets) {
                // Types without a display name are listed by their enum name with no tooltip.
                if (TURRET_BAG.turNames.ContainsKey(type)) {
                    toret.addOption(TURRET_BAG.turNames[type], TURRET_BAG.getTip(type));
                } else {
                    toret.addOption(type.ToString(), null);
                }
            }
            // Preselects the current choice by its display name.
            toret.select(TURRET_BAG.turNames[selected]);
            return toret;
        }

        /// <summary>
        /// Same as the other overload, but the caller picks where the menu opens.
        /// </summary>
        public DropDown getMenu(Vector2 menuPos) {
            DropDown toret = new DropDown(menuPos);
            foreach (TurretType type in availableTurrets) {
                if (TURRET_BAG.turNames.ContainsKey(type)) {
                    toret.addOption(TURRET_BAG.turNames[type], TURRET_BAG.getTip(type));
                } else {
                    toret.addOption(type.ToString(), null);
                }
            }
            toret.select(TURRET_BAG.turNames[selected]);
            return toret;
        }

        /// <summary>
        /// Reverse lookup from display name to type. Resetting to none first means a name not found
        /// in turNames (for example an enum name shown for an unnamed type) leaves the mount empty.
        /// </summary>
        public void select(string selection) {
            selected = TurretType.none;
            foreach (TurretType type in TURRET_BAG.turNames.Keys) {
                if (TURRET_BAG.turNames[type] == selection) {
                    this.selected = type;
                    break;
                }
            }
        }

        public override void update(float elapsed) {
            base.update(elapsed);
            colorTimer += elapsed;
            // The timer is reset to zero instead of reduced by colorFreq, so the leftover time
            // from a long frame is dropped.
            if (colorTimer >= colorFreq) {
                colorTimer = 0;
                if (pulseSwitch) {
                    // Rising: the color is set and percent grows by .02 each step until it reaches
                    // 1; the next step only flips direction without changing the color.
                    if (percent < 1) {
                        botDraw = Color.Lerp(startColor, endColor, percent);
                        percent += .02f;
                    } else {
                        pulseSwitch = !pulseSwitch;
                    }
                } else {
                    if (percent > 0) {
                        botDraw = Color.Lerp(startColor, endColor, percent);
                        percent -= .02f;
                    } else {
                        pulseSwitch = !pulseSwitch;
                    }
                }
            }
            // The red override is applied after the pulse step, so the pulse keeps advancing
            // underneath and resumes showing once a turret is chosen.
            if (selected == TurretType.none) {
                botDraw = Color.Red;
            }
        }

        public override void draw(SpriteBatch batch) {
            // Both layers come from 16x16 cells of MenuArt[5]: the bottom is tinted with botDraw
            // and the top is drawn untinted over it.
            batch.Draw(SCREEN_MANAGER.MenuArt[5], region, botSource, botDraw);
            batch.Draw(SCREEN_MANAGER.MenuArt[5], region, topSource, Color.White);
        }

        public override void draw3d(SpriteBatch batch) {
            if (selected !=TurretType.none) {
                // The name label is drawn at .2 scale, shifted by textOff from the node position.
                batch.DrawString(SCREEN_MANAGER.Font1, TURRET_BAG.turNames[selected], position + textOff, Color.Yellow, 0, Vector2.Zero, .2f, SpriteEffects.None, 0);
            }
            batch.Draw(SCREEN_MANAGER.MenuArt[5], position, botSource, botDraw, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            batch.Draw(SCREEN_MANAGER.MenuArt[5], position, topSource, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
        }
    }
}
