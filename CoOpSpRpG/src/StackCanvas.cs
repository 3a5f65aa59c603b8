/*
 * Holds child elements as an offset stack. The element at focusedId sits at the canvas position,
 * and each further element is stepped 4 pixels up and to the left, with the earlier ones
 * continuing the stack after the last. Removals and additions asked for through scheduleDelete and
 * scheduleAdd are held in lists and applied in update, after every child has updated, so
 * elementList is never changed while it is being iterated. mouseCheck clears safeModify while it
 * walks the children. Both reposition overrides are empty, so children move only when
 * PositionStack runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using System.Windows.Forms;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace CoOpSpRpG
{
    public class StackCanvas : Canvas
    {
        private Color selectionColor = new Color(197, 250, 255, 42);
        private Rectangle selectionBox;

        private Rectangle boxTL;
        public float scrollWhellDelta;
        private Rectangle sliderRegion;
        private Color handleColor;
        private float prevSliderValue;
        private float minValue = 0;
        private float maxValue = 500;

        private bool isDragged;
        private bool mouseOverPrev;
        private float sliderValue;
        private int sliderWidth;
        private int sliderHeight;
        private int handleWidth;
        private int handleHeight;

        private List<GuiElement> toRemove;
        private List<GuiElement> toAdd;

        private Rectangle handleRegion;
        private float alphaPhase;

        private bool generalMouseOver;
        /// <summary>
        /// safeModify gates the pending lists in update: they are applied only while it is true.
        /// mouseCheck sets it false on entry and back to true when it returns.
        /// </summary>
        public bool resortScheduled;
        private bool safeModify = true;

        private bool addScheduled;
        private bool deleteScheduled;

        /// <summary>
        /// focusedId is the index of the front element in PositionStack. It must lie between 0 and
        /// elementList.Count, otherwise the indexing there goes out of range.
        /// </summary>
        public int focusedId;

        public StackCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType) :
            base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.sortType = sortType;
            this.boxTL = new Rectangle(0, 0, 8, 8);
            this.baseColor = new Color(196, 250, 255, 15);
            this.handleColor = this.baseColor;
            this.posX = posX;
            this.posY = posY;
            this.selectionBox = Rectangle.Empty;
            toRemove = new List<GuiElement>();
            toAdd = new List<GuiElement>();
            
            region = new Rectangle(posX, posY, width, height);
            this.inicialize();
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
            this.mouseOverPrev = mouseOver;
            generalMouseOver = false;
            if (this.animateAlpha)
            {
                this.interpolateAlpha(elapsed);
            }

            this.headPosition = 0;
            foreach (var item in elementList)
            {
                // Every child takes this canvas's alphaMultiplier before its own update, so fading
                // the stack fades all of its elements.
                item.alphaMultiplier = alphaMultiplier;
                item.update(elapsed, mousePos, mouseState);
            }

            // Removals run before additions. An item that is both in the list and scheduled for
            // removal and re-adding in the same frame ends up appended at the end. Items applied
            // here are not passed through PositionStack.
            if (deleteScheduled)
            {
                if (safeModify)
                {
                    foreach (var item in toRemove)
                    {
                        elementList.Remove(item);
                    }
                    toRemove.Clear();
                }
            }

            if (addScheduled)
            {
                if (safeModify)
                {
                    foreach (var item in toAdd)
                    {
                        elementList.Add(item);
                    }
                    toAdd.Clear();
                }
            }

            deleteScheduled = false;
            addScheduled = false;

            this.prevSliderValue = sliderValue;
        }

        public override GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort)
        {
            // The new child starts at this canvas's position, and PositionStack then gives it its
            // place in the stack before it is returned.
            elementList.Add(new Canvas(name, texture, this.posX, this.posY, offsetX, offsetY, bwidth, bheight, sort));
            PositionStack();
            return elementList.Last();
        }

        public void PositionStack()
        {
            Vector2 moveDirection = new Vector2(-1, -1);
            float stepSize = 4;
            int i = 0;

            // i is shared by both loops: after the foreground loop it equals Count, and the back
            // loop uses it to continue the offsets. For example, with posX and posY at 100, three
            // elements and focusedId 1, element 1 goes to (100,100), element 2 to (96,96), and
            // element 0 takes step 0 + 3 - 1 = 2, landing at (92,92).
            i = this.focusedId;
            //Foreground
            for (; i < elementList.Count(); i++)
            {
                elementList[i].reposition((int)(posX + moveDirection.X * stepSize * (i - focusedId)), (int)(posY + moveDirection.Y * stepSize * (i - focusedId)), false);
            }
            //Back
            
            for (int j = 0; j < focusedId; j++)
            {
                elementList[j].reposition((int)(posX + moveDirection.X * stepSize * (j + i - focusedId)), (int)(posY + moveDirection.Y * stepSize * (j + i - focusedId)), false);
            }

            // Once every child has its new position, each one is asked to lay out its own
            // contents.
            foreach (var item in this.elementList)
            {
                item.reposition(false);
            }
        }

        public override void reposition(int posX, int posY, bool autoscale)
        {

        }

        public override void reposition(bool autoscale)
        {
            
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // While a delete is pending, no child receives input, including children about to be
            // removed.
            if (!deleteScheduled)
            {
                this.safeModify = false;
                if (this.region.Intersects(mousePos) && this.isVisible)
                {
                    generalMouseOver = true;
                    if (handleRegion.Intersects(mousePos))
                    {
                        mouseOver = true;
                        if (mouseClick == MouseAction.leftDrag)
                        {
                            isDragged = true;
                        }
                    }
                    // Once isDragged is set by a left drag over the handle, children stop
                    // receiving mouse events.
                    if (!isDragged)
                    {
                        foreach (GuiElement item in this.elementList)
                        {
                            if (mouseClick == MouseAction.leftClick)
                            {
                                item.hasFocus = false;
                            }
                            if (item.region.Intersects(mousePos))
                            {
                                item.mouseCheck(mousePos, mouseClick);
                            }
                        }
                    }
                }
            }
            safeModify = true;
        }

        public void scheduleDelete(GuiElement item)
        {
            this.deleteScheduled = true;
            this.toRemove.Add(item);
        }
        public void scheduleAdd(GuiElement item)
        {
            this.addScheduled = true;
            this.toAdd.Add(item);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {

                // The stack has no background of its own. Children are drawn in list order, not in
                // stack order, so the focused element is not necessarily drawn last.
                foreach (GuiElement item in elementList)
                {
                    item.Draw(spriteBatch);
                }
            }
        }

    }
}
