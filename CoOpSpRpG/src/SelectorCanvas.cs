/*
 * Holds a set of exclusive options: the index of the child whose state is true is tracked as
 * selectorID, and a translucent box with corner brackets is drawn over that child. A left click on
 * a CheckBoxAdv child forwards the click, then makes that child the only one with state true and
 * slides the box from where it was to the child's region over 0.2 seconds. update tracks
 * selectorID from the child states and moves the box onto the selected child, unless the slide
 * animation is running. Draw renders the background, the children, then the box on top of them.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// This GUI element acts like a collection, by containing many clickable options
    /// of which only one can be selected at the time. It will act like a spinner (with no body)
    /// </summary>
    class SelectorCanvas : Canvas
    {
        #region VARIABLE DECLARATION
        //ASSETS/////////////////////////
        private Rectangle selectionBox, originBox, targetBox, boxTL;
        private Color selectionColor = new Color(197, 250, 255, 42);
        /// <summary>
        /// Seconds into the box slide; animateBox is set by a click and cleared when the 0.2 second
        /// slide ends.
        /// </summary>
        float elapsedBox;
        bool animateBox;
        /// <summary>
        /// -1 means nothing selected yet; the box stays empty until a child reports state true.
        /// </summary>
        public int selectorID = -1;

        public bool renderBrackets = true;
        #endregion

        public SelectorCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType)
            : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.sortType = sortType;
            boxTL = new Rectangle(0, 0, 8, 8);
            baseColor = new Color(196, 250, 255, 15);

            this.posX = posX;
            this.posY = posY;

            selectionBox = Rectangle.Empty;

            region = new Rectangle(posX, posY, width, height);

            inicialize();
        }

        /// <summary>
        /// Sets exactly the child at id and clears the rest; an id outside the list clears all of
        /// them. There is no slide, and selectorID only follows on the next update.
        /// </summary>
        public void SetSelectorTo(int id)
        {
            for (int i = 0; i < elementList.Count; i++)
            {
                if (i == id)
                {
                    elementList[i].state = true;
                }
                else
                {
                    elementList[i].state = false;
                }
            }

        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);

            if (animateAlpha)
                interpolateAlpha(elapsed);

            // The last child with state true wins; when none is true selectorID keeps its last
            // value, so the box stays where it was.
            for (int i = 0; i < elementList.Count; i++)
            {
                if (elementList[i].state == true)
                {
                    selectorID = i;
                }
                elementList[i].alphaMultiplier = alphaMultiplier;
                elementList[i].update(elapsed, mousePos, mouseState);
            }

            // Bounds check, since selectorID can outlast a child removed from the list.
            if (selectorID >= 0 && selectorID < elementList.Count)
                selectionBox = elementList[selectorID].region;

            if (animateBox)
            {
                elapsedBox += elapsed;
                // Overrides the snap above while sliding, e.g. 0.05 seconds in gives 0.05 / 0.2 =
                // 0.25 of the way from origin to target.
                selectionBox = ToolBox.lerpRectangle(originBox, targetBox, elapsedBox / .2f);
                if (elapsedBox >= .2f)
                {
                    animateBox = false;
                    selectionBox = targetBox;
                    elapsedBox = 0;
                }
            }
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // Leaving the region clears mouseOver; inside, the flag stays set until the pointer
            // leaves.
            if (region.Intersects(mousePos))
            {
                if (isVisible)
                {
                    mouseOver = true;

                    bool changedState = false;

                    for (int i = 0; i < elementList.Count; i++)
                    {
                        if (mouseClick == MouseAction.leftClick)
                            elementList[i].hasFocus = false;

                        if (elementList[i].region.Intersects(mousePos))
                        {
                            // Only a left click on a CheckBoxAdv changes the selection; other
                            // children and other actions just receive the input.
                            if (mouseClick == MouseAction.leftClick && elementList[i] is CheckBoxAdv)
                            {
                                selectorID = i;
                                // The child's own handling runs first, then the loop below
                                // overwrites every state, so clicking the selected option leaves
                                // it selected.
                                elementList[i].mouseCheck(mousePos, mouseClick);
                                changedState = true;

                                animateBox = true;
                                // The slide starts from the box's current rectangle, so a click
                                // during a slide continues from where the box is.
                                originBox = selectionBox;
                                targetBox = elementList[i].region;
                            }
                            else
                                elementList[i].mouseCheck(mousePos, mouseClick);
                        }
                    }

                    //Must cycle this again so that every other element is disabled,
                    //But, must cycle the original one for it to work.
                    if (changedState == true)
                    {
                        for (int i = 0; i < elementList.Count; i++)
                        {
                            if (i != selectorID)
                                elementList[i].state = false;
                            else
                                elementList[i].state = true;
                        }
                    }
                }
            }
            else mouseOver = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                // The background and the selection box use alpha scaled by the canvas multiplier,
                // and the brackets are tinted by it.
                if (alphaMultiplier != 1f)
                {
                    Color TextureColor = baseColor;
                    TextureColor.A = (byte)(TextureColor.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, TextureColor);
                    foreach (GuiElement g in elementList)
                    {
                        g.Draw(spriteBatch);
                    }

                    // The box is drawn after the children so it tints over the selected option.
                    TextureColor = selectionColor;
                    TextureColor.A = (byte)(TextureColor.A * alphaMultiplier);
                    Vector2 textPos = selectionBox.Location.ToVector2();
                    spriteBatch.Draw(SCREEN_MANAGER.white, selectionBox, TextureColor);

                    if (renderBrackets)
                    {
                        // The same 8 by 8 piece of MenuArt[269] is drawn at each corner, rotated
                        // about its top-left by 0, 90, 180 and -90 degrees so each copy extends
                        // inward from its corner.
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White * alphaMultiplier);
                        textPos = new Vector2(selectionBox.Right, selectionBox.Top);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White * alphaMultiplier, MathHelper.Pi / 2, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                        textPos = new Vector2(selectionBox.Right, selectionBox.Bottom);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White * alphaMultiplier, MathHelper.Pi, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                        textPos = new Vector2(selectionBox.Left, selectionBox.Bottom);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White * alphaMultiplier, -MathHelper.Pi / 2, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    }
                }
                else
                {
                    // Same drawing order at full alpha.
                    spriteBatch.Draw(textureBase, region, baseColor);
                    Vector2 textPos = selectionBox.Location.ToVector2();
                    foreach (GuiElement g in elementList)
                    {
                        g.Draw(spriteBatch);
                    }

                    spriteBatch.Draw(SCREEN_MANAGER.white, selectionBox, selectionColor);

                    if (renderBrackets)
                    {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White);
                        textPos = new Vector2(selectionBox.Right, selectionBox.Top);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White, MathHelper.Pi / 2, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                        textPos = new Vector2(selectionBox.Right, selectionBox.Bottom);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White, MathHelper.Pi, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                        textPos = new Vector2(selectionBox.Left, selectionBox.Bottom);
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[269], textPos, boxTL, Color.White, -MathHelper.Pi / 2, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    }
                }
            }
        }
    }
}
