/*
 * Draws a fixed panel of nine route toggle buttons with an animated selection frame. Button 0 is a
 * tall strip on the left, and buttons 1-8 form two columns of four, numbered bottom to top.
 * setState, passed to every button as its callback, starts moving the frame from its current spot
 * to the chosen button over 0.2 s in Update. setInactives switches off buttons beyond the given
 * route count. Draw renders the buttons, a header image, the translucent frame fill and four
 * corner marks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    class WidgetRoutes
    {
        const float transitionDuration = 2.0f;

        List<ToggleButton> buttons;

        int width, height;
        int posX, posY;
        int currentRoutesCount;
        public int state;

        Color buttonBase = new Color(196, 250, 255, 20);
        Color buttonBaseDefault = new Color(196, 250, 255, 12);
        Color textureColor = new Color(255, 255, 255, 170);
        Color selectionColor = new Color(255, 255, 255, 24);
        byte maxOpacity = 50;

        Rectangle selectionBox;
        Rectangle targetBox, originBox;
        Vector2 headerPos;
        float phaseBox;
        float elapsedBox; 
        bool animateBox;

        Rectangle boxTL, boxTR, boxBL, boxBR;

        public WidgetRoutes(int posX, int posY)
        {
            this.posX = posX;
            this.posY = posY;
            // Multiplying a Color scales all four channels, so the tint becomes about (39, 50,
            // 51), and the alpha is then set explicitly to 124.
            buttonBase *= 0.2f;
            buttonBase.A = 124;
            buttonBaseDefault *= 0.18f;
            buttonBaseDefault.A = 100;

            buttons = new List<ToggleButton>();
            headerPos = new Vector2(posX - 123, posY - 10);

            // Button 0 is a 24x140 strip. The others step 36 pixels vertically, leaving a 4-pixel
            // gap between 32-pixel buttons.
            buttons.Add(new ToggleButton(new Rectangle(64, 0, 24, 128), posX - 114, posY + 0, 24, 140, setState, buttonBaseDefault, Color.White, 0, 32, 0));
            buttons.Add(new ToggleButton(new Rectangle(0, 96, 32, 32), posX - 79, posY + 108, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 1));
            buttons.Add(new ToggleButton(new Rectangle(0, 64, 32, 32), posX - 79, posY + 72, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 2));
            buttons.Add(new ToggleButton(new Rectangle(0, 32, 32, 32), posX - 79, posY + 36, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 3));
            buttons.Add(new ToggleButton(new Rectangle(0, 0, 32, 32), posX - 79, posY + 0, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 4));
            buttons.Add(new ToggleButton(new Rectangle(32, 96, 32, 32), posX - 41, posY + 108, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 5));
            buttons.Add(new ToggleButton(new Rectangle(32, 64, 32, 32), posX - 41, posY + 72, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 6));
            buttons.Add(new ToggleButton(new Rectangle(32, 32, 32, 32), posX - 41, posY + 36, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 7));
            buttons.Add(new ToggleButton(new Rectangle(32, 0, 32, 32), posX - 41, posY + 0, 32, 32, setState, buttonBase, textureColor, 0, maxOpacity, 8));

            // One 7x7 corner sprite, which Draw rotates for the other three corners.
            boxTL = new Rectangle(90, 0, 7, 7);
            selectionBox = buttons[0].region;
        }

        /// <summary>
        /// Activates button 0 and buttons 1 through count, and deactivates the rest. For example,
        /// count 3 activates 0-3 and disables 4-8.
        /// </summary>
        public void setInactives(int count)
        {
            for (int i = 0; i < count + 1; i++)
            {
                buttons[i].isActive = true;
            }
            for (int i = count + 1; i < 9; i++)
            {
                buttons[i].isActive = false;
            }
        }

        public void setState(int value)
        {
            if (value != state)
            {
                buttons[state].state = false;

                state = value;
                targetBox = buttons[value].region;
                // Starting from the current frame rather than the old button keeps the motion
                // continuous when a new choice arrives mid-animation.
                originBox = selectionBox;
                elapsedBox = 0;
                animateBox = true;
            }
        }

        public void Update(float elapsed, Rectangle mousePos, MouseAction mouseAction, int routesCount)
        {
            currentRoutesCount = routesCount;
            foreach (ToggleButton but in buttons)
            {
                but.Update(elapsed, mousePos, mouseAction);
            }

            if (animateBox)
            {
                elapsedBox += elapsed;
                // Fraction of the 0.2-second move; at 0.1 s the frame is halfway to the target.
                selectionBox = WaywardExtensions.ToolBox.lerpRectangle(originBox, targetBox, elapsedBox / 0.2f);

                if (elapsedBox >= 0.2f)
                {
                    animateBox = false;
                    // The last step can overshoot 0.2 s, so the frame is set exactly to the
                    // target.
                    selectionBox = targetBox;
                    elapsedBox = 0;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < 9; i++)
            {
                buttons[i].Draw(spriteBatch);
            }

            Vector2 pos = selectionBox.Location.ToVector2();
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.RADIAL_ROUTES], headerPos, Color.White);
            spriteBatch.Draw(SCREEN_MANAGER.white, selectionBox, selectionColor);
            // Each copy rotates about its own top-left point placed on a box corner. Turning it by
            // 90, 180 and -90 degrees keeps it inside the box at the top-right, bottom-right and
            // bottom-left corners.
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.GUI_BASIC], pos, boxTL, Color.White);
            pos = new Vector2(selectionBox.Right, selectionBox.Top);
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.GUI_BASIC], pos, boxTL, Color.White, (float)(Math.PI / 2), new Vector2(0, 0), 1, SpriteEffects.None, 1);
            pos = new Vector2(selectionBox.Right, selectionBox.Bottom);
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.GUI_BASIC], pos, boxTL, Color.White, (float)(Math.PI), new Vector2(0, 0), 1, SpriteEffects.None, 1);
            pos = new Vector2(selectionBox.Left, selectionBox.Bottom);
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArt.GUI_BASIC], pos, boxTL, Color.White, (float)(-Math.PI / 2), new Vector2(0, 0), 1, SpriteEffects.None, 1);
        }
    }
}
