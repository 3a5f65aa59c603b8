/*
 * Runs a pop-up radial selector of route buttons that fans out around the cursor. While not
 * deactivated, Update advances an open/close phase between 0 and 1 and tracks a clamped offset
 * between the cursor and the menu center. It places the buttons on a circle whose radius grows
 * with the phase, and shifts the menu so a newly hovered button lands under the cursor. setState
 * is the buttons' callback; it records the chosen route and plays a click. Draw fades the center
 * marker and buttons by the same phase. Callers clear the public deactivated flag to open the
 * menu, and Update sets it again once the menu has fully closed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    class WidgetRadialMenu
    {
        /// <summary>
        /// Number of slots on the ring: the constructor argument plus one, for slot 0.
        /// </summary>
        ushort routesCount;
        byte maxOpacity = 50;
        float menuRadius = 85;

        Color buttonBase = new Color(196, 250, 255, 20);
        Color buttonBaseDefault = new Color(196, 250, 255, 12);
        Color textureColor = new Color(255, 255, 255, 170);
        Color selectionColor = new Color(255, 255, 255, 24);
        
        List<RadialMenuButton> routeButtons;

        float phaseGeneral;
        /// <summary>
        /// deactivated starts true, so the menu stays hidden until a caller clears it.
        /// prevDeactivated lets Update detect the first opened frame.
        /// </summary>
        public bool visible, deactivated = true, prevDeactivated = true;
        int posX, posY, centerPosX, centerPosY;
        /// <summary>
        /// Cursor offset from the menu center, kept within menuRadius; Update sets posX/posY to the
        /// mouse position minus this offset.
        /// </summary>
        Vector2 localDelta;
        
        bool activeMO;
        int currentRoutesCount;
        public int routeState;
        int lastSnapped = -1;
        bool stateGeneral, previousStateGeneral;
        bool snapped;
        /// <summary>
        /// Seconds since the last snap; the offset stays frozen until this passes 0.35.
        /// </summary>
        float snappedTimer;

        public WidgetRadialMenu(ushort routesCount)
        {
            this.routesCount = (ushort)(routesCount + 1);

            routeButtons = new List<RadialMenuButton>();
            // Button 0 uses an empty source rectangle, and the others take 32x32 icons from the
            // sprite sheet. The positions given here are replaced below and again by
            // offsetButtons.
            routeButtons.Add(new RadialMenuButton(new Rectangle(0, 0, 0, 0), posX - 79, posY + 108, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 0));
            routeButtons.Add(new RadialMenuButton(new Rectangle(0, 96, 32, 32), posX - 79, posY + 108, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 1));
            routeButtons.Add(new RadialMenuButton(new Rectangle(0, 64, 32, 32), posX - 79, posY + 72, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 2));
            routeButtons.Add(new RadialMenuButton(new Rectangle(0, 32, 32, 32), posX - 79, posY + 36, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 3));
            routeButtons.Add(new RadialMenuButton(new Rectangle(0, 0, 32, 32), posX - 79, posY + 0, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 4));
            routeButtons.Add(new RadialMenuButton(new Rectangle(32, 96, 32, 32), posX - 41, posY + 108, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 5));
            routeButtons.Add(new RadialMenuButton(new Rectangle(32, 64, 32, 32), posX - 41, posY + 72, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 6));
            routeButtons.Add(new RadialMenuButton(new Rectangle(32, 32, 32, 32), posX - 41, posY + 36, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 7));
            routeButtons.Add(new RadialMenuButton(new Rectangle(32, 0, 32, 32), posX - 41, posY + 0, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 8));

            // Slots are spread evenly on a circle. For example, a field value of 5 gives a step of
            // 72 degrees.
            float angle = (float)(2 * Math.PI) / this.routesCount;
            for (ushort i = 0; i < routesCount; i++)
            {
                // (x, y) = (-r·sin a, r·cos a) rotates the point (0, r) by a, so slot 0 sits
                // straight below the center (screen y grows downward) and later slots step
                // clockwise. Example with r = 85 and a = 72 degrees: (-80, 26).
                int x = (int)(0d * Math.Cos(angle * i) - menuRadius * Math.Sin(angle * i));
                int y = (int)(0d * Math.Sin(angle * i) + menuRadius * Math.Cos(angle * i));
                routeButtons[i].region.X = x;
                routeButtons[i].region.Y = y;

                routeButtons[i].isVisible = true;
            }

            for (ushort i = (ushort)(this.routesCount + 1); i < 8; i++)
            {
                routeButtons[i].isVisible = false;
            }
        }
        
        public void Inicialize()
        {
            
        }

        /// <summary>
        /// Only a change clears the old button, sets the new one and plays the click, so picking
        /// the current route again does nothing.
        /// </summary>
        public void setState(int value)
        {
            if (value != routeState)
            {
                routeButtons[routeState].state = false;
                routeButtons[value].state = true;
                routeState = value;

                SCREEN_MANAGER.GameSounds[(int)GAME_SOUND.BUTTON].play();
            }
        }

        public void resetDelta()
        {
            localDelta = Vector2.Zero;
        }

        /// <summary>
        /// Uses the same circle as the constructor, but scales the radius by phaseGeneral, so
        /// buttons slide out from the center while opening and back in while closing. Subtracting
        /// 16 centers each 32x32 button on its point.
        /// </summary>
        public void offsetButtons()
        {
            Vector2 offset = new Vector2(16, 16);
            float angle = (float)(2 * Math.PI) / routesCount;
            for (ushort i = 0; i < routesCount; i++)
            {
                double finalX = -menuRadius * phaseGeneral * Math.Sin(angle * i);
                double finalY = menuRadius * phaseGeneral * Math.Cos(angle * i);
                int x = (int)finalX;
                int y = (int)finalY;

                routeButtons[i].region.X = x  + posX - (int)offset.X;
                routeButtons[i].region.Y = y  + posY - (int)offset.Y;
            }
        }

        public void Update(Vector2 mouseDelta, Rectangle mousePosition, float elapsed, bool active, MouseAction mouseAction)
        {
            if (!deactivated)
            {
                // True only on the first updated frame after a caller clears deactivated. This
                // works because prevDeactivated is synced at the end of every such frame,
                // including the one that sets deactivated again.
                if (prevDeactivated && !deactivated)
                {
                    SCREEN_MANAGER.GameSounds[(int)GAME_SOUND.SWEEP].play();
                }

                if (active)
                {
                    // Opening takes 0.25 s at 4 per second; closing takes 0.2 s at 5 per second.
                    phaseGeneral += elapsed * 4.0f;
                }
                else
                {
                    // The decrement can push the phase below zero. The clamp below turns that into
                    // 0, and the next inactive frame then takes the else branch and closes the
                    // menu.
                    if (phaseGeneral > 0)
                        phaseGeneral -= elapsed * 5.0f;
                    else
                    {
                        deactivated = true;
                        snapped = false;
                        resetDelta();
                    }

                }
                
                phaseGeneral = MathHelper.Clamp(phaseGeneral, 0, 1);

                // The center marker is drawn at the cursor itself, not at the menu center.
                centerPosX = mousePosition.X;
                centerPosY = mousePosition.Y;
                if (!snapped)
                {
                    // The menu center is the mouse position minus localDelta. Adding each movement
                    // to localDelta therefore keeps the menu in place when the cursor moves by the
                    // same amount.
                    localDelta += mouseDelta;
                }
                else
                {
                    snappedTimer += elapsed;
                    if (snappedTimer > 0.35)
                    {
                        snappedTimer = 0;
                        snapped = false;
                    }
                }
                // Clamping to 85 pixels turns an offset of (120, 0) into (85, 0), so past the ring
                // the menu is dragged along with the cursor.
                if (localDelta.Length() > menuRadius)
                {
                    localDelta = Vector2.Normalize(localDelta) * menuRadius;
                }
                posX = mousePosition.X - (int)localDelta.X;
                posY = mousePosition.Y - (int)localDelta.Y;

                offsetButtons();
                activeMO = false;
                if (phaseGeneral > 0)
                {
                    foreach (RadialMenuButton but in routeButtons)
                    {
                        if (but.Update(elapsed, mousePosition, mouseAction))
                        {
                            activeMO = true;
                            // Snaps once per button, and only when the menu is more than 80% open.
                            // lastSnapped prevents repeated snaps while the same button stays
                            // hovered.
                            if (but.value != lastSnapped && phaseGeneral > 0.8f)
                            {
                                lastSnapped = but.value;
                                // Sets the offset to the button center's offset from the menu
                                // center. On the next frame, the center becomes the mouse position
                                // minus that offset, which puts the button's center exactly under
                                // the cursor.
                                localDelta = new Vector2((posX - (but.region.X + 16)), (posY - (but.region.Y + 16)));
                                localDelta *= -1;
                                snapped = true;
                            }
                        }

                    }

                    // With no button reporting true, the same button can snap again on its next
                    // hover.
                    if (!activeMO)
                    {
                        lastSnapped = -1;
                    }
                }

                prevDeactivated = deactivated;
            }

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!deactivated)
            {
                // Draws a 38x38 marker centered on the cursor, fading in with the phase.
                spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.GUI_BASIC], new Rectangle(centerPosX - 19, centerPosY - 19, 38, 38),
                    new Rectangle(121, 39, 38, 38), Color.White * phaseGeneral);

                for (ushort i = 0; i < routesCount; i++)
                {
                    routeButtons[i].Draw(spriteBatch, phaseGeneral);
                }
            }
        }
    }
}
