/*
 * Lays its child elements out in one vertical or horizontal run and scrolls them by sliderValue,
 * which the mouse wheel or a dragged handle in a strip along the right or bottom edge changes.
 * update applies wheel input, derives the handle from sliderValue (or sliderValue from the dragged
 * handle), applies queued additions and removals, and when the value or contents changed
 * repositions every child shifted back by sliderValue while recomputing maxValue from the total
 * content length. mouseCheck sets the hover and drag flags that update reads and then clears, so
 * it is expected to run before update each frame. Draw clips the background, strip, handle and
 * children to region with a scissor rectangle.
 */
using System;
using System.Collections.Generic;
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
    /// A canvas that allows the scrolling of elements contained within the region.
    /// It is floor based and using sortType to format the columns and rows.
    /// </summary>
    public class ScrollCanvas : Canvas
    {
        #region VARIABLE DECLARATION
        //ASSETS/////////////////////////
        private Rectangle selectionBox, boxTL;
        /// <summary>
        /// Stays empty for SortType.none, since only the horizontal and vertical cases build it.
        /// </summary>
        private Rectangle sliderRegion; //determines the actual x,y,width and height of the scrollbar, taking into account the type of scrolling, etc.
        private Color selectionColor = new Color(197, 250, 255, 42);
        private Color handleColor;

        /// <summary>
        /// Added at half weight to sliderValue on each update while the pointer is over the canvas;
        /// it is only reset to zero when the pointer is off the canvas.
        /// </summary>
        public float scrollWhellDelta = 0f;

        public int sliderWidth, sliderHeight;
        public int handleWidth, handleHeight;

        //Sliders only scroll between two values
        private float maxValue = 500f, minValue = 0f;
        private bool isDragged = false;
        private bool mouseOverPrev;
        /// <summary>
        /// Compared against sliderValue in update: any change triggers a full relayout of the
        /// children.
        /// </summary>
        private float prevSliderValue = 0f;
        private float sliderValue = 0f;
        /// <summary>
        /// Forces a relayout even when sliderValue did not move, after list changes or reposition.
        /// </summary>
        private bool forceScrollRefresh = false;

        private Rectangle handleRegion;

        /// <summary>
        /// Phase from 0 to 1 that drives the handle's alpha; hover fades it in, leaving fades it
        /// out.
        /// </summary>
        private float alphaPhase;

        public List<GuiElement> toRemove, toAdd;

        private bool generalMouseOver = false; //if the mouse is on the slider AND the mouse over region
        public bool resortScheduled;
        /// <summary>
        /// safeModify is cleared while mouseCheck iterates the children; the scheduled flags tell
        /// update that toAdd or toRemove hold items.
        /// </summary>
        private bool safeModify = true, addScheduled = false, deleteScheduled = false;
        #endregion

        /// <summary>
        /// Default strip sizes: horizontal gives a 10 pixel strip along the bottom, 2 pixels above
        /// the edge, with a 40 pixel wide handle; vertical gives a 10 pixel strip at the right,
        /// e.g. region X 100 and width 300 put it at X 388, with a 40 pixel tall handle.
        /// </summary>
        public ScrollCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height,
            SortType sortType) : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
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
            handleColor = baseColor;

            this.posX = posX;
            this.posY = posY;

            selectionBox = Rectangle.Empty;
            toRemove = new List<GuiElement>();
            toAdd = new List<GuiElement>();

            region = new Rectangle(posX, posY, width, height);

            //basically, for being more user-friendly,
            //we have already set up default values as to how long the sliders should be
            //and how long they should be based on their positioning.

            switch (sortType)
            {
                case SortType.horizontal:
                    sliderWidth = region.Width;
                    sliderHeight = 10;

                    handleWidth = 40;
                    handleHeight = sliderHeight;

                    sliderRegion = new Rectangle(region.X, region.Y + region.Height - sliderHeight - 2, sliderWidth, sliderHeight);
                    break;
                case SortType.vertical:
                    sliderWidth = 10;
                    sliderHeight = region.Height;

                    handleWidth = sliderWidth;
                    handleHeight = 40;

                    sliderRegion = new Rectangle(region.X + region.Width - sliderWidth - 2, region.Y, sliderWidth, sliderHeight);
                    break;
                default:
                    break;
            }

            inicialize();
        }

        /// <summary>
        /// The arguments are stored first and the switch then rebuilds the strip. In the horizontal
        /// case the first argument becomes the strip thickness, the strip spans the whole region
        /// width flush with the bottom edge, e.g. thickness 12 on a region at Y 50 of height 200
        /// gives Y 238. In the vertical case the strip is placed 80 pixels right of the region,
        /// though update reassigns its X and Y for vertical canvases every frame.
        /// </summary>
        public void SetSlider(int sliderWidth, int handleWidth)
        {
            this.sliderWidth = sliderWidth;
            this.handleWidth = handleWidth;

            switch (sortType)
            {
                case SortType.horizontal:
                    this.sliderWidth = region.Width;
                    sliderHeight = sliderWidth;

                    handleWidth = 40;
                    handleHeight = sliderHeight;

                    sliderRegion = new Rectangle(region.X, region.Y + region.Height - sliderWidth, this.sliderWidth, sliderHeight);

                    break;
                case SortType.vertical:
                    sliderWidth = sliderWidth;
                    sliderHeight = region.Height;

                    handleWidth = sliderWidth;
                    handleHeight = 40;

                    sliderRegion = new Rectangle(region.X + region.Width + 80, region.Y, sliderWidth, sliderHeight);

                    break;
                default:
                    break;
            }
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);

            //The sliderValue is used for the slider element values
            //If the mouse is hovering over the scrollCanvas, it slides the bar to the new value based on how
            //much the mouse wheel has moved.
            //Min and max values should work vertically and horizontally

            if (generalMouseOver)
            {
                // Wheel input only counts while mouseCheck saw the pointer in the region, e.g. a
                // delta of 120 moves the content 60 pixels; the clamp keeps it within 0 to
                // maxValue.
                sliderValue += scrollWhellDelta * .5f;
                sliderValue = MathHelper.Clamp(sliderValue, minValue, maxValue);
            }
            else
                scrollWhellDelta = 0;
            //We use the slider value 

            switch (sortType)
            {
                case SortType.horizontal:
                    if (isDragged)
                    {
                        //The drag control, which directly controls the sliderValue
                        handleRegion = new Rectangle(MathHelper.Clamp(mousePos.X, sliderRegion.X, sliderRegion.X + sliderWidth - handleWidth), sliderRegion.Y, handleWidth, handleHeight);

                        // The handle follows the pointer, clamped to the strip, and its offset
                        // maps linearly onto the range, e.g. strip 300 wide, handle 40, range 0 to
                        // 520: offset 130 gives 130 * 520 / 260 = 260.
                        sliderValue = (handleRegion.X - sliderRegion.X) * ((maxValue - minValue) / (sliderRegion.Width - handleRegion.Width));
                        sliderValue += minValue;
                    }
                    else
                    {
                        int handlePosX = 0;

                        // Inverse mapping from value to handle offset; when the content fits
                        // (range 0) the division is skipped and the handle stays at the start.
                        if (maxValue - minValue != 0)
                            handlePosX = (int)((sliderValue - minValue) / (maxValue - minValue) * (sliderRegion.Width - handleWidth));

                        //The scrollbar value
                        handleRegion = new Rectangle(sliderRegion.X + handlePosX, sliderRegion.Y, handleWidth, handleHeight);
                    }

                    break;
                case SortType.vertical:
                    // Recomputed each frame so the strip follows region while it animates.
                    sliderRegion.X = region.X + region.Width - handleWidth - 2;
                    sliderRegion.Y = region.Y;

                    if (isDragged)
                    {
                        //The drag control, which directly controls the sliderValue
                        handleRegion = new Rectangle(sliderRegion.X, MathHelper.Clamp(mousePos.Y, sliderRegion.Y, sliderRegion.Y + sliderRegion.Height - handleHeight), handleWidth, handleHeight);

                        // Same mapping on the Y axis, e.g. strip 200 tall, handle 40, range 0 to
                        // 320: offset 80 gives 80 * 320 / 160 = 160.
                        sliderValue = (handleRegion.Y - sliderRegion.Y) * ((maxValue - minValue) / (sliderRegion.Height - handleRegion.Height));
                        sliderValue += minValue;
                    }
                    else
                    {
                        int handlePosY = 0;

                        if (maxValue - minValue != 0)
                            handlePosY = (int)((sliderValue - minValue) / (maxValue - minValue) * (sliderRegion.Height - handleHeight));

                        //The scrollbar value
                        handleRegion = new Rectangle(sliderRegion.X, sliderRegion.Y + handlePosY, handleWidth, handleHeight);
                    }
                    break;
                default:
                    break;
            }

            mouseOverPrev = mouseOver;

            byte colorToneIncrease = 0;

            // Focus pins the phase at full and raises the top alpha by 15; otherwise hover fades
            // it in over half a second at 2 per second and leaving fades it out.
            if (hasFocus)
            {
                alphaPhase = 1;
                colorToneIncrease = 15;
            }
            else
                if (mouseOver)
                    alphaPhase += elapsed * 2f;
                else
                    alphaPhase -= elapsed * 2f;
            alphaPhase = MathHelper.Clamp(alphaPhase, 0f, 1f);

            // Eases the handle alpha between 45 and 125, or 140 with focus.
            handleColor.A = (byte)ToolBox.easeInEaseOut(45, 125 + colorToneIncrease, alphaPhase);

            // A drag lasts from the leftDrag that grabbed the handle until the next click or
            // release, even if the pointer leaves the handle.
            if (mouseState == MouseAction.leftClick)
                isDragged = false;

            if (mouseState == MouseAction.leftRelease)
                isDragged = false;
            // Hover flags are cleared each frame so mouseCheck must set them again;
            // generalMouseOver is reset as well, so the wheel only works if mouseCheck ran since
            // the previous update.
            if (!isDragged)
                mouseOver = false;

            generalMouseOver = false;

            if (animateAlpha)
                interpolateAlpha(elapsed);

            //This never changes and it makes no sense to recalculate the scrollable element's snapshot every frame.
            //It is, however, necessary to refresh it when the sliderValue changes or when the elements within the object are changed.
            headPosition = 0;

            // Queued removals and additions are applied here rather than during mouseCheck,
            // because changing elementList while a foreach iterates it throws; each change forces
            // a relayout.
            if (deleteScheduled && safeModify)
            {
                foreach (GuiElement g in toRemove)
                    elementList.Remove(g);
                toRemove.Clear();
                forceScrollRefresh = true;
            }

            if (addScheduled && safeModify)
            {
                foreach (GuiElement g in toAdd)
                    elementList.Add(g);
                toAdd.Clear();
                forceScrollRefresh = true;
            }

            foreach (GuiElement g in elementList)
            {
                // Children are only repositioned when the scroll moved or the contents changed,
                // e.g. vertically two visible children 30 high with offsetY 5 land at posY + 5 - s
                // and posY + 40 - s, leaving headPosition at 70.
                if ((sliderValue != prevSliderValue) || forceScrollRefresh)
                {
                    if (sortType == SortType.vertical)
                    {
                        // The vertical and horizontal layouts are recomputed here; hidden elements
                        // keep their slot position but add no size.
                        g.reposition(posX + g.offsetX, posY + g.offsetY + headPosition - (int)sliderValue, false);
                        if (g.isVisible)
                            headPosition += g.height + g.offsetY;
                    }
                    else if (sortType == SortType.horizontal)
                    {
                        g.reposition(posX + g.offsetX + headPosition - (int)sliderValue, posY + g.offsetY, false);
                        if (g.isVisible)
                            headPosition += g.width + g.offsetX;
                    }

                    // Recomputed after each child, so the last child leaves the full content
                    // length minus the visible extent, e.g. 70 in a 50 high region gives 20; with
                    // no children it keeps its previous value.
                    int scrollExtent = sortType == SortType.horizontal ? region.Width : region.Height;
                    if (headPosition < scrollExtent) //No need for scrolling, it cannot go further down
                        maxValue = 0f;
                    else
                        maxValue = headPosition - scrollExtent;
                }
                // Every child is updated each frame, with the canvas alpha passed down, whether or
                // not it was repositioned.
                g.alphaMultiplier = alphaMultiplier;
                g.update(elapsed, mousePos, mouseState);
            }
            forceScrollRefresh = false;
            deleteScheduled = false;
            addScheduled = false;

            prevSliderValue = sliderValue;
        }

        /// <summary>
        /// Lays out visible children with no scroll offset and keeps the scroll fraction: e.g. 50
        /// of a 100 range is 0.5, and if the content now gives a range of 300 the value becomes
        /// 150. The fraction is only taken when maxValue is above 1, and maxValue here is measured
        /// against region.Height in every layout mode. forceScrollRefresh makes the next update lay
        /// the children out again with the offset applied.
        /// </summary>
        public override void reposition(bool autoscale)
        {
            headPosition = 0;
            float sliderPercent = 0f;
            if (maxValue > 1f)
                sliderPercent = sliderValue / maxValue;

            switch (sortType)
            {
                case SortType.vertical:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX, posY + e.offsetY + headPosition, false);
                            headPosition += e.height + e.offsetY;
                        }
                    }
                    break;
                case SortType.horizontal:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX + headPosition, posY + e.offsetY, false);
                            headPosition += e.width + e.offsetX;
                        }
                    }
                    break;
                // Unsorted children sit at their own offsets and add nothing to headPosition, so
                // the computed range is negative.
                case SortType.none:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX, posY + e.offsetY, false);
                        }
                    }
                    break;
                default:
                    break;
            }
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, originRegion.Width, originRegion.Height);


            elapsedRegion = 0f;
            animateRegion = true;
            maxValue = headPosition - region.Height;
            sliderValue = maxValue * sliderPercent;
            forceScrollRefresh = true;
        }

        /// <summary>
        /// Same layout as reposition, but scrolls to the end, e.g. 420 of content in a 300 high
        /// region sets sliderValue to 120, or 0 when the content fits. Nothing forces a refresh
        /// here; the next update relays the children out only if this value differs from the
        /// previous one.
        /// </summary>
        public void repositionEnd(bool autoscale)
        {
            headPosition = 0;

            switch (sortType)
            {
                case SortType.vertical:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX, posY + e.offsetY + headPosition, false);
                            headPosition += e.height + e.offsetY;
                        }
                    }
                    break;
                case SortType.horizontal:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX + headPosition, posY + e.offsetY, false);
                            headPosition += e.width + e.offsetX;
                        }
                    }
                    break;
                case SortType.none:
                    foreach (GuiElement e in elementList)
                    {
                        if (e.isVisible)
                        {
                            e.reposition(posX + e.offsetX, posY + e.offsetY, false);
                        }
                    }
                    break;
                default:
                    break;
            }

            originRegion = region;
            targetRegion = new Rectangle(posX, posY, originRegion.Width, originRegion.Height);


            elapsedRegion = 0f;
            animateRegion = true;
            maxValue = headPosition - region.Height;
            sliderValue = Math.Max(maxValue, 0);
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // Input is ignored while a removal is queued, so no element is checked while it is
            // waiting to be removed.
            if (!deleteScheduled && (isVisible))
            {
                safeModify = false; //thread-safe modifications

                if (region.Intersects(mousePos))
                {
                    if (isVisible)
                    {
                        generalMouseOver = true;

                        //No colorMulti for manual focus. This is because we need to show
                        //all buttons with their different backlights. It makes
                        //no sense to restrict all of them into one focus.

                        if (handleRegion.Intersects(mousePos))
                        {
                            mouseOver = true;

                            // A drag only starts on a leftDrag that begins over the handle.
                            if (mouseClick == MouseAction.leftDrag)
                            {
                                isDragged = true;
                            }
                        }

                        // While dragging, children get no input. A left click clears focus on
                        // every child before forwarding, so only the child under the pointer can
                        // take it back; only children under the pointer get mouseCheck.
                        if (!isDragged)
                            foreach (GuiElement g in elementList)
                            {
                                if (mouseClick == MouseAction.leftClick)
                                    g.hasFocus = false;

                                if (g.region.Intersects(mousePos))
                                {
                                    g.mouseCheck(mousePos, mouseClick);
                                }
                            }
                    }
                }
            }

            safeModify = true;
        }

        /// <summary>
        /// Only queues the item; it leaves elementList on the next update, so this can be called
        /// from inside a child's mouseCheck.
        /// </summary>
        public void scheduleDelete(GuiElement item)
        {
            deleteScheduled = true;
            toRemove.Add(item);
        }

        /// <summary>
        /// Queues the item; it joins elementList on the next update, which also forces a relayout.
        /// </summary>
        public void scheduleAdd(GuiElement item)
        {
            addScheduled = true;
            toAdd.Add(item);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                //****Setup of scissor test.
                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestTrue;

                // Clips everything drawn until the state is reset below to the canvas, hiding
                // children scrolled outside it.
                SCREEN_MANAGER.Device.ScissorRectangle = region;

                // Scales only the alpha of the background, strip and handle by the canvas
                // multiplier; the children receive the multiplier in update.
                if (alphaMultiplier != 1f)
                {
                    Color TextureColor = baseColor;
                    Color HandleColor = handleColor;

                    TextureColor.A = (byte)(TextureColor.A * alphaMultiplier);
                    HandleColor.A = (byte)(HandleColor.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, TextureColor);
                    spriteBatch.Draw(textureBase, sliderRegion, TextureColor);
                    spriteBatch.Draw(SCREEN_MANAGER.white, handleRegion, HandleColor);
                }
                else
                {
                    spriteBatch.Draw(textureBase, region, baseColor);
                    spriteBatch.Draw(textureBase, sliderRegion, baseColor);
                    spriteBatch.Draw(SCREEN_MANAGER.white, handleRegion, handleColor);
                }

                foreach (GuiElement g in elementList)
                {
                    g.Draw(spriteBatch);
                }

                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestFalse;
            }
        }
    }
}
