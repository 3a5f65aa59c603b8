/*
 * Builds a panel of child GUI elements and keeps their positions, alpha and mouse input tied to
 * the panel. Each Add method works out an absolute position from posX/posY, the offsets it is
 * given and the running headPosition, then appends the new child to elementList and returns it.
 * The reposition and visibility methods reset headPosition to 0 and rebuild every position from
 * each child's stored offsets, so headPosition is state shared by both groups: after a restack it
 * holds the stacked length, and any later Add continues from there. Size and position changes are
 * not applied at once. They are recorded as originRegion and targetRegion with elapsedRegion
 * reset, and update advances that animation and the alpha before pushing the panel's alpha into
 * each child. The constructors that take arguments call inicialize, so elementList exists before
 * any Add, update, mouseCheck or Draw call reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// A panel that stacks child GuiElements along headPosition, vertically, horizontally or at
    /// fixed offsets (none). It restacks and resizes itself when children change visibility,
    /// spreads its alpha to its children, and forwards mouse input to them.
    /// </summary>
    public class Canvas : GuiElement
    {
        /// <summary>
        /// Part of the texture drawn into region. Draw reads it every frame, so changing it takes
        /// effect on the next frame.
        /// </summary>
        public Rectangle sourceRectangle;

        /// <summary>
        /// This constructor assigns nothing and does not call inicialize. An instance made this way
        /// relies on elementList and the layout fields being set by other code before any Add,
        /// update, mouseCheck or Draw call walks the list.
        /// </summary>
        public Canvas()
        {

        }

        /// <summary>
        /// Creates a panel with the default faint tint (196, 250, 255, 15). The source rectangle is
        /// sized to the region, starting at the texture's top-left.
        /// </summary>
        public Canvas(String name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType)
        {
            
            // The name is only stored here. None of the layout or input code in this class reads
            // it, so two panels may share a name without affecting placement.
            this.name = name;
          
            this.textureBase = textureBase;

            // width and height are kept apart from region. reposition(int, int, bool) uses this
            // stored width in both of its paths and this stored height when autoscale is off, so
            // the panel animates back to this size even after an autoscale has shrunk or grown the
            // region.
            this.width = width;
            this.height = height;

            // These are this canvas's own offsets inside its parent. A parent canvas restacks it
            // at the parent's posX plus this offsetX, and InsertEntry uses them as spacing. The
            // Add methods never read them, because their parameters of the same names hide these
            // fields.
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            // Every Add method except the entry adders, and every restack, switches on this field.
            // It therefore decides both where new children go and how existing ones are rebuilt
            // later.
            this.sortType = sortType;
            // With alpha 15 of 255, the background draws almost transparent over whatever lies
            // beneath.
            this.baseColor = new Color(196, 250, 255, 15);

            // posX/posY are the stacking origin. Children are always placed from these values,
            // even while region is still animating towards another place, so the two can differ
            // for a while.
            this.posX = posX;
            this.posY = posY;
            // region starts as the full given rectangle. Later reposition calls animate it through
            // originRegion and targetRegion.
            this.region = new Rectangle(posX, posY, width, height);
            // The source rectangle matches the region's size, so the texture is sampled at 1:1
            // from 0,0 and is not stretched, as long as the texture is at least that large.
            this.sourceRectangle = new Rectangle(0, 0, this.region.Width, this.region.Height);
            // The child list must exist before any Add method runs, because each of them appends
            // to it.
            inicialize();
        }

        /// <summary>
        /// Same as the first constructor but with a caller-chosen tint.
        /// </summary>
        public Canvas(String name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, Color baseColor)
        {

            this.name = name;

            this.textureBase = textureBase;

            this.width = width;
            this.height = height;

            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.sortType = sortType;
            // The alpha of this colour caps the background. Draw scales it down while
            // alphaMultiplier is below 1, so a tint whose alpha is 0 leaves the background
            // invisible at every fade level, while the children still draw.
            this.baseColor = baseColor;

            this.posX = posX;
            this.posY = posY;
            this.region = new Rectangle(posX, posY, width, height);
            // Same 1:1 sampling as the first constructor. A 200 by 100 region reads the 200 by 100
            // block at the texture's top-left corner.
            this.sourceRectangle = new Rectangle(0, 0, this.region.Width, this.region.Height);
            inicialize();
        }

        /// <summary>
        /// Takes an explicit source rectangle instead of one matched to the region, so the texture
        /// can be stretched or cropped into the region.
        /// </summary>
        public Canvas(String name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, Color baseColor, Rectangle sourceRectangle)
        {

            this.name = name;

            this.textureBase = textureBase;
            // No line ties this rectangle to width and height, so the draw scale is the region
            // size divided by the source size. For example, a 64 by 64 source drawn into a 128 by
            // 128 region comes out at twice its size.
            this.sourceRectangle = sourceRectangle;

            this.width = width;
            this.height = height;

            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.sortType = sortType;
            this.baseColor = baseColor;

            this.posX = posX;
            this.posY = posY;
            // region is built after sourceRectangle here, and neither is derived from the other,
            // so later resizes of region do not change which part of the texture is sampled.
            this.region = new Rectangle(posX, posY, width, height);
            inicialize();
        }

        /// <summary>
        /// Gives the panel a new, empty child list. Calling it again drops every existing child,
        /// while headPosition is left unchanged.
        /// </summary>
        protected void inicialize()
        {
            // Because a fresh list replaces the old one, the old children are no longer updated,
            // drawn or hit-tested by this canvas. headPosition still counts their space, though,
            // so the next Add starts after them until a restack resets it to 0.
            elementList = new List<GuiElement>();
        }




        #region Add UI
        #region Add UI Button
        #region Basic
        /// <summary>
        /// Every Add method follows the same pattern. Vertical: x = posX + offsetX and y = posY +
        /// offsetY + headPosition, then headPosition grows by bheight + offsetY. Horizontal: x
        /// grows along headPosition by bwidth + offsetX. None: placed at posX + offsetX, posY +
        /// offsetY without advancing. Example: posY 100, offsetY 5, bheight 30 gives y 105 and then
        /// y 140 for the next element.
        /// </summary>
        public override GuiElement AddButton(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method = null)
        {
            // The switch reads the field sortType, while every offsetX and offsetY in the
            // expressions below is this method's parameter. The canvas's own offsets play no part
            // in placing its children.
            switch (sortType)
            {
                case SortType.vertical:
                    // Children receive absolute screen positions and their own offsets. Later
                    // restacks rebuild positions from posX/posY and those offsets, so a child's
                    // offsets must stay those given here.
                    elementList.Add(new BasicButton(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method));
                    // offsetY counts as both the gap before this element and part of the advance.
                    // Each element therefore sits offsetY below the end of the previous one, not 2
                    // × offsetY.
                    headPosition += bheight + offsetY;
                    break;
                // Horizontal example: with posX 50, offsetX 10 and bwidth 40 the button lands at x
                // 60 and headPosition grows by 50. The next element with the same offset then
                // starts at x 50 + 10 + 50 = 110.
                case SortType.horizontal:
                    elementList.Add(new BasicButton(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method));
                    headPosition += bwidth + offsetX;
                    break;
                // With none, headPosition is not advanced. Two children added with equal offsets
                // land on the same spot, and only their own offsets keep them apart, both now and
                // after any restack.
                case SortType.none:
                    elementList.Add(new BasicButton(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method));
                    break;
            }
            // Last returns the element just appended, because Add always appends at the end. This
            // lets callers keep a reference for later configuration.
            return elementList.Last();

        }

        /// <summary>
        /// Same placement as the first overload. The extra baseColor is only forwarded to the
        /// button, and here method has no default, so a click handler or an explicit null must be
        /// passed.
        /// </summary>
        public override GuiElement AddButton(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new BasicButton(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new BasicButton(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new BasicButton(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// rows, columns, duration and frames are forwarded to the icon untouched, so the canvas
        /// only decides where the icon goes. bwidth and bheight set both its size and the amount
        /// headPosition advances by.
        /// </summary>
        public override GuiElement AddIconAnimated(string name, Texture2D texture, Texture2D frame, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor, int rows, int columns, float duration, int frames)
        {
            // A copy of sortType is switched on. Because cposx/cposy start at 0, an unmatched
            // SortType value adds the icon at 0,0 with headPosition unchanged.
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            // The icon is appended after the switch, so exactly one element is added per call, at
            // cposx/cposy. That makes the final Last call return this icon.
            elementList.Add(new IconAnimated(name, texture, frame, cposx, cposy, offsetX, offsetY, bwidth, bheight, baseColor, rows, columns, duration, frames));

            return elementList.Last();
        }

        /// <summary>
        /// Places an ImageCanvas by the shared rule and passes texture and tint through. The
        /// returned reference is the same object that is now held in elementList, so changes made
        /// through it act on the stored child.
        /// </summary>
        public override GuiElement AddImage(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new ImageCanvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ImageCanvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ImageCanvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, baseColor));
                    break;
            }

            return elementList.Last();
        }

        /// <summary>
        /// Same rule as AddImage, only the child type differs. A vertical stack of maps advances by
        /// each map's bheight plus offsetY, whatever the map draws inside that box.
        /// </summary>
        public override GuiElement AddMapCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new MapCanvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new MapCanvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new MapCanvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, baseColor));
                    break;
            }

            return elementList.Last();
        }
        #endregion

        #region Advanced
        /// <summary>
        /// Two-texture button overload. texture2 is forwarded right after texture, and the position
        /// and size arguments follow the same rule as the other button adders, so the two overloads
        /// can be mixed in one stack.
        /// </summary>
        public override GuiElement AddButton(String name, Texture2D texture, Texture2D texture2, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new BasicButton(name, texture, texture2, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new BasicButton(name, texture, texture2, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new BasicButton(name, texture, texture2, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, baseColor));
                    break;
            }
            return elementList.Last();
        }
        #endregion

        #region Looper
        #region Basic
        /// <summary>
        /// font and fontColor go to the button. Offsets and sizes are used just as in the first
        /// AddButton, so a vertical stack that mixes this overload with that one keeps a single
        /// spacing rule.
        /// </summary>
        public override GuiElement AddButton(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, SpriteFont font, Color fontColor)
        {
            // Computes the position once and builds the element after the switch, so all three
            // layouts share the same constructor call.
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        // Vertical example: with posY 20, offsetY 4, headPosition 0 and bheight
                        // 24, cposy is 24 and headPosition becomes 28. The next element then
                        // starts at 20 + 4 + 28 = 52, four pixels below this one's bottom at 48.
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new BasicButton(name, texture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor));

            return elementList.Last();

        }

        /// <summary>
        /// Adds a mouse-over callback next to the click callback. Both are forwarded to the button
        /// as given, and this method checks neither of them for null.
        /// </summary>
        public override GuiElement AddButton(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, BasicButton.MouseOverEvent overMethod, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new BasicButton(name, texture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, overMethod, font, fontColor));

            return elementList.Last();

        }

        /// <summary>
        /// keybind and index are passed through to the entry, and the canvas never reads them. The
        /// textureBase parameter hides this canvas's background field of the same name, so the
        /// entry gets the caller's texture and the panel keeps its own.
        /// </summary>
        public override GuiElement AddKeybindEntry(String name, Texture2D textureBase, int offsetX, int offsetY, int bwidth, int bheight, KeyBindEntry.ClickEvent bind1, SpriteFont font, Color fontColor, Color fontColor2, KeyBind keybind, int index)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new KeyBindEntry(name, textureBase, cposx, cposy, offsetX, offsetY, bwidth, bheight, bind1, font, fontColor, fontColor2, keybind, index));

            return elementList.Last();
        }
        #endregion

        #region Advanced
        /// <summary>
        /// The delegate here is AdvancedButton's mouse-over type, which picks this constructor over
        /// the click-event overloads below. textureImage and imageSource are forwarded together,
        /// and this method does not check that the rectangle lies within that texture.
        /// </summary>
        public override GuiElement AddAdvancedButton(String name, Texture2D texture, Texture2D textureImage, Rectangle imageSource, int offsetX, int offsetY, int bwidth, int bheight, AdvancedButton.MouseOverEvent method, SpriteFont font)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new AdvancedButton(name, texture, textureImage, imageSource, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font));

            return elementList.Last();

        }

        /// <summary>
        /// One texture with two source rectangles, imageSource and overlaySource, plus a click
        /// event. The canvas forwards all of them and only computes where the button goes.
        /// </summary>
        public override GuiElement AddAdvancedButton(String name, Texture2D texture, Rectangle imageSource, Rectangle overlaySource, int offsetX, int offsetY, int bwidth, int bheight, AdvancedButton.ClickEvent method, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new AdvancedButton(name, texture, imageSource, overlaySource, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor));

            return elementList.Last();

        }

        /// <summary>
        /// state defaults to false and is handed over together with imageSource and imageSourceOn.
        /// This method does not choose between the two sources. All three rectangles are of the
        /// same type, so swapping them still compiles, and their order matters.
        /// </summary>
        public override GuiElement AddAdvancedButton(String name, Texture2D texture, Rectangle imageSource, Rectangle imageSourceOn, Rectangle overlaySource, int offsetX, int offsetY, int bwidth, int bheight, AdvancedButton.ClickEvent method, bool state = false)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new AdvancedButton(name, texture, imageSource, imageSourceOn, overlaySource, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, state));

            return elementList.Last();

        }
        #endregion
        #endregion
        #endregion

        #region Add UI InputField
        /// <summary>
        /// inputType is passed through to the field. In a vertical stack, bheight decides the
        /// advance, so a tall input field pushes every later element down by its full height plus
        /// offsetY.
        /// </summary>
        public override GuiElement AddInputField(String name, Texture2D textureBase, int offsetX, int offsetY, int bwidth, int bheight, InputField.ClickEvent method, SpriteFont font, Color fontColor, TextInputType inputType)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new InputField(name, textureBase, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor, inputType));

            return elementList.Last();
        }
        #endregion
        #region Add UI CheckBoxAdv
        #region Normals
        /// <summary>
        /// Two-texture checkbox with a font. baseTexture and fillTexture are forwarded in that
        /// order. Both are Texture2D, so passing them the other way round compiles without
        /// complaint.
        /// </summary>
        public override GuiElement AddCheckBoxAdv(String name, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new CheckBoxAdv(name, baseTexture, fillTexture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor));

            return elementList.Last();

        }

        /// <summary>
        /// Single-texture overload that takes a colour instead of a font. Placement and the head
        /// advance are the same as in the font overloads.
        /// </summary>
        public override GuiElement AddCheckBoxAdv(String name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, Color color)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new CheckBoxAdv(name, baseTexture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, color));

            return elementList.Last();
        }



        /// <summary>
        /// This sourceRectangle is the parameter and hides this canvas's own field. The checkbox
        /// gets the caller's rectangle, and the rectangle the panel samples for its background
        /// stays as it was.
        /// </summary>
        public override GuiElement AddCheckBoxAdv(String name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, Color color, Rectangle sourceRectangle)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new CheckBoxAdv(name, baseTexture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, color, sourceRectangle));

            return elementList.Last();
        }

        /// <summary>
        /// name2 is forwarded right after name. The canvas reads neither string, and both go
        /// straight to the checkbox.
        /// </summary>
        public override GuiElement AddCheckBoxAdv(String name, String name2, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new CheckBoxAdv(name, name2, baseTexture, fillTexture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor));

            return elementList.Last();

        }
        /// <summary>
        /// Single-texture overload with font and fontColor but no fill texture. It places the box
        /// in the same way as the others.
        /// </summary>
        public override GuiElement AddCheckBoxAdv(String name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY;
                        break;
                    }
            }

            elementList.Add(new CheckBoxAdv(name, baseTexture, cposx, cposy, offsetX, offsetY, bwidth, bheight, method, font, fontColor));

            return elementList.Last();

        }
        #endregion
        #region Normal2
        /// <summary>
        /// The CheckBoxR2 is built inside each case rather than after the switch. Positions and
        /// advances are the same as in the other adders, so these boxes line up with buttons in one
        /// stack.
        /// </summary>
        public override GuiElement AddCheckBox(String name, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxR2.ClickEvent method)
        {
            SortType sortDir = this.sortType;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method));
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method));
                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method));
                        break;
                    }
            }

            return elementList.Last();
        }

        /// <summary>
        /// Font overload of AddCheckBox. font and fontColor are appended to the constructor
        /// arguments, and the layout is unchanged.
        /// </summary>
        public override GuiElement AddCheckBox(String name, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxR2.ClickEvent method, SpriteFont font, Color fontColor)
        {
            SortType sortDir = this.sortType;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method, font, fontColor));
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, font, fontColor));
                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        elementList.Add(new CheckBoxR2(name, baseTexture, fillTexture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, font, fontColor));
                        break;
                    }
            }
            return elementList.Last();

        }
        #endregion
        #endregion
        #region Add Label
        /// <summary>
        /// Unlike AddLabel, this returns nothing.
        /// </summary>
        public override void addLabel(String name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color)
        {
            // Since nothing is returned, a caller can reach this label later only through
            // elementList, for example by its index when calling setVisibility. The full bheight
            // counts towards the stack however short the text is.
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Label(name, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    break;
            }
        }

        /// <summary>
        /// The alignment and vertical offset are forwarded to the label. The layout is identical to
        /// the other adders.
        /// </summary>
        public override GuiElement AddLabel(String name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment = VerticalAlignment.center, int verticalOffset = 0)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // The label box is bwidth by bheight. The same height both sizes the label and
                    // sets the advance, so a later change to the label's height only affects
                    // spacing at the next restack.
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Label(name, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// IconTip with a font and the whole texture. The next overload takes a source rectangle
        /// instead of a font, and both place the icon the same way.
        /// </summary>
        public override GuiElement AddIcon(String name, Texture2D texture, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new IconTip(name, texture, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new IconTip(name, texture, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new IconTip(name, texture, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// sourceRectangle here is the parameter and hides the field. It picks a sub-area of
        /// texture for the icon and leaves this canvas's own background sampling unchanged.
        /// </summary>
        public override GuiElement AddIcon(String name, Texture2D texture, Rectangle sourceRectangle, int offsetX, int offsetY, int bwidth, int bheight, Color color)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new IconTip(name, texture, sourceRectangle, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new IconTip(name, texture, sourceRectangle, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new IconTip(name, texture, sourceRectangle, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Also forwards horizontal alignment and offset to the label.
        /// </summary>
        public override GuiElement AddLabel(String name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, HorizontalAlignment horizontalAlignment, int horizontalOffset = 0)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // horizontalOffset defaults to 0, but the vertical alignment and offset have
                    // no defaults in this overload. That is how a call gets resolved to this
                    // overload rather than the one where they are optional.
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, horizontalAlignment, horizontalOffset));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Label(name, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, horizontalAlignment, horizontalOffset));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Label(name, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, horizontalAlignment, horizontalOffset));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// lineTimer, innerBorder and lineDuration are forwarded to the TextBox unchanged.
        /// </summary>
        public override GuiElement AddTextBox(string name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, float lineTimer, float innerBorder, float lineDuration)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // innerBorder is a float and is not used for placement. The box still takes up
                    // the full bwidth by bheight in the stack, whatever border it draws inside.
                    elementList.Add(new TextBox(name, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, lineTimer, innerBorder, lineDuration));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new TextBox(name, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, lineTimer, innerBorder, lineDuration));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new TextBox(name, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, lineTimer, innerBorder, lineDuration));
                    headPosition += bwidth + offsetX;
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Takes no texture. max and color go to the bar unchecked, so zero or negative values
        /// reach it as given, and the bar is placed by bwidth and bheight like every other child.
        /// </summary>
        public override GuiElement AddProgressBar(String name, int offsetX, int offsetY, int bwidth, int bheight, SpriteFont font, int max, Color color)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new ProgressBar(name, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, font, max, color));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ProgressBar(name, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, font, max, color));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ProgressBar(name, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, font, max, color));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The three rectangles and two colours are forwarded in order. highlightSource, iconSource
        /// and underlaySource share one type, as do the two colours, so swapping any of them still
        /// compiles.
        /// </summary>
        public override GuiElement AddHighlightButton(string name, Texture2D textureBase, int offsetX, int offsetY, int bwidth, int bheight, HighlightButton.ClickEvent method, Rectangle highlightSource, Rectangle iconSource, Rectangle underlaySource, Color highlightColor, Color progressColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new HighlightButton(name, textureBase, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method, highlightSource, iconSource, underlaySource, highlightColor, progressColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new HighlightButton(name, textureBase, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, highlightSource, iconSource, underlaySource, highlightColor, progressColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new HighlightButton(name, textureBase, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, highlightSource, iconSource, underlaySource, highlightColor, progressColor));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Like AddTextBox but without the line timing arguments. innerBorder is still forwarded
        /// and still has no effect on where the box sits.
        /// </summary>
        public override GuiElement AddTextBoxStatic(string name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, float innerBorder)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new TextBoxStatic(name, font, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, innerBorder));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new TextBoxStatic(name, font, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, innerBorder));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new TextBoxStatic(name, font, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, verticalAlignment, verticalOffset, innerBorder));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The compiledText list is handed to the RichTextBox as a reference, not copied here.
        /// </summary>
        public override GuiElement AddRichTextBox(string name, List<CompiledText> compiledText, int offsetX, int offsetY, int bwidth, int bheight, Vector2 textOffset)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // textOffset is a Vector2, unlike the integer offsets used for layout. It goes
                    // only to the box and does not change its position in the stack.
                    elementList.Add(new RichTextBox(name, compiledText, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, textOffset));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new RichTextBox(name, compiledText, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, textOffset));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new RichTextBox(name, compiledText, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, textOffset));
                    break;
            }
            return elementList.Last();
        }

        #endregion

        #region Add Slider
        /// <summary>
        /// This overload returns nothing, so callers cannot get the slider from this call.
        /// </summary>
        public override void addSlider(String name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int bwidth, int bheight, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    {
                        // minValue and maxValue are forwarded unchecked, so a range with minValue
                        // above maxValue reaches the slider as given.
                        elementList.Add(new Slider(name, textureBase, textureSlider, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, minValue, maxValue, method, font));
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        elementList.Add(new Slider(name, textureBase, textureSlider, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, minValue, maxValue, method, font));
                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// research is forwarded together with the two textures and the font. The bar's size in the
        /// stack comes only from bwidth and bheight.
        /// </summary>
        public override GuiElement AddResearchBar(String name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int bwidth, int bheight, SpriteFont font, ResearchProgress research)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    {
                        elementList.Add(new ResearchProgressBar(name, textureBase, textureSlider, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, font, research));
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        elementList.Add(new ResearchProgressBar(name, textureBase, textureSlider, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, font, research));
                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        break;
                    }
            }

            return elementList.Last();
        }

        public override GuiElement AddTierBar(String name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int bwidth, int bheight, SpriteFont font, int max)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    {
                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        break;
                    }
            }
            return elementList.Last();
        }

        /// <summary>
        /// Position is resolved first, and the slider is built once with initialValue.
        /// </summary>
        public override void addSlider(String name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int bwidth, int bheight, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font, float initialValue)
        {
            // initialValue is forwarded without being clamped to minValue..maxValue. The canvas
            // never reads it.
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        break;
                    }
            }

            elementList.Add(new Slider(name, textureBase, textureSlider, cposx, cposy, offsetX, offsetY, bwidth, bheight, minValue, maxValue, method, font, initialValue));
        }

        /// <summary>
        /// Same layout as the other slider overloads. recommendedMinValue is passed through to the
        /// slider.
        /// </summary>
        public override void addSlider(String name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int bwidth, int bheight, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font, float initialValue, float recommendedMinValue)
        {
            SortType sortDir = this.sortType;

            int cposx = 0;
            int cposy = 0;

            switch (sortDir)
            {
                case SortType.vertical:
                    {
                        cposx = posX + offsetX;
                        cposy = posY + offsetY + headPosition;

                        headPosition += bheight + offsetY;
                        break;
                    }
                case SortType.horizontal:
                    {
                        cposx = posX + offsetX + headPosition;
                        cposy = posY + offsetY;

                        headPosition += bwidth + offsetX;
                        break;
                    }
                case SortType.none:
                    {
                        break;
                    }
            }

            // recommendedMinValue follows initialValue in the argument list. Both are floats, so
            // swapping them compiles, and the order matters.
            elementList.Add(new Slider(name, textureBase, textureSlider, cposx, cposy, offsetX, offsetY, bwidth, bheight, minValue, maxValue, method, font, initialValue, recommendedMinValue));
        }
        #endregion

        #region Add Canvas
        /// <summary>
        /// The nested canvas gets its own sort argument, which may differ from this canvas's
        /// layout. Its position comes from this canvas's headPosition.
        /// </summary>
        public override GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort = SortType.none)
        {
            // The nested canvas runs the first constructor, so it gets the faint default tint, a
            // source rectangle matched to its size and an empty child list of its own. This canvas
            // later restacks it through reposition(int, int, bool), which in turn restacks the
            // nested children.
            switch (sortType)
            {
                case SortType.vertical:
                    // The nested canvas's offsetX/offsetY fields are set to this call's offsets.
                    // Later restacks of this canvas read them from there, so it stays in the same
                    // relative place.
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Canvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    break;
            }

            return elementList.Last();
        }

        /// <summary>
        /// StackCanvas gets sort for its own inner layout, while this canvas's sortType decides
        /// where the StackCanvas itself goes.
        /// </summary>
        public override GuiElement AddStackCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new StackCanvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new StackCanvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new StackCanvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    break;
            }
            return elementList.Last();
        }



        /// <summary>
        /// No texture is passed. The click delegate and the delete delegate both go to the entry
        /// unchanged.
        /// </summary>
        public override GuiElement AddProfileEntry(String name, int offsetX, int offsetY, int bwidth, int bheight, ProfileEntry.ClickProfileEvent method, ProfileEntry.ClickProfileDelEvent delMethod)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new ProfileEntry(name, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, method, delMethod));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ProfileEntry(name, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, delMethod));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ProfileEntry(name, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, method, delMethod));
                    break;
            }
            return elementList.Last();
        }

        #region Elements

        /// <summary>
        /// max and baseColor are forwarded to the mini bar, and the bar is placed like any other
        /// child.
        /// </summary>
        public override GuiElement AddMiniTier(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, int max, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new TierProgressMiniBar(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, max, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new TierProgressMiniBar(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, max, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new TierProgressMiniBar(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, max, baseColor));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The selector gets sort for its own contents. Its place in this panel follows this
        /// canvas's sortType, so the two layouts are independent.
        /// </summary>
        public override GuiElement AddSelectorCanvas(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new SelectorCanvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new SelectorCanvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new SelectorCanvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    break;
            }

            return elementList.Last();
        }

        /// <summary>
        /// A ScrollCanvas added here is restacked by this canvas like any other child, while its
        /// own sort decides how it lays out its contents.
        /// </summary>
        public override GuiElement AddScrollCanvas(String name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new ScrollCanvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ScrollCanvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ScrollCanvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Like AddCanvas, but forwards a tint for the nested canvas in place of the default one.
        /// </summary>
        public override GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort, Color baseColor)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // The alpha of this tint caps the nested background in the same way that the
                    // default 15 does for the plain AddCanvas.
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort, baseColor));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Canvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort, baseColor));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort, baseColor));
                    break;
            }

            return elementList.Last();
        }

        /// <summary>
        /// Also forwards a source rectangle, so the nested canvas can draw a sub-area of its
        /// texture instead of a size-matched area from the top-left.
        /// </summary>
        public override GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sort, Color baseColor, Rectangle sourcerRectangle)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // For example, a 32 by 32 source drawn into a region with bwidth 96 and
                    // bheight 32 is stretched three times across and not at all down.
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sort, baseColor, sourcerRectangle));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new Canvas(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort, baseColor, sourcerRectangle));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new Canvas(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sort, baseColor, sourcerRectangle));
                    break;
            }
            return elementList.Last();
        }
        #endregion
        #endregion
        #region Add Entry
        /// <summary>
        /// The sortType parameter hides the field. Layout here follows the argument, not this
        /// canvas's own sortType, and the same value is passed to the entry.
        /// </summary>
        public override GuiElement AddJournalEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, JournalEntry.ClickJournalEvent method, JournalEntry.ClickJournalMapEvent mapMethod)
        {
            // sortDir copies the argument. With a vertical canvas and a horizontal argument, the
            // entry is placed beside the head along x, yet a later restack of this canvas uses the
            // field and places it under the previous child.
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    // The entry also receives sortType, which is the same value that chose this
                    // case.
                    elementList.Add(new JournalEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new JournalEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new JournalEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Again the sortType argument, not the field, chooses the layout. parent is handed to the
        /// entry as is.
        /// </summary>
        public override GuiElement AddResearchEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, ResearchEntry.ClickEntry method, ResearchEntry.ClickButton mapMethod, ScrollCanvas parent)
        {
            // The entry is appended to this canvas's list whether or not this canvas is the
            // ScrollCanvas passed as parent. Placement depends only on this canvas's posX/posY and
            // headPosition.
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    elementList.Add(new ResearchEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod, parent));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ResearchEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod, parent));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ResearchEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod, parent));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The date string is passed through unchanged. The layout follows the sortType argument.
        /// </summary>
        public override GuiElement AddSaveEntry(string name, string date, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, SaveEntry.ClickJournalEvent method, SaveEntry.ClickJournalMapEvent mapMethod = null)
        {
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    // mapMethod defaults to null and is forwarded as it is. This method does not
                    // check it.
                    elementList.Add(new SaveEntry(name, date, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new SaveEntry(name, date, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new SaveEntry(name, date, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method, mapMethod));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The layout follows the sortType argument, as in the other entry adders.
        /// </summary>
        public override GuiElement AddPartyEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, PartyEntry.ClickPartyEvent method)
        {
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    // Like the other entry adders, the head advance uses this call's bwidth or
                    // bheight, not any size the entry might take on later.
                    elementList.Add(new PartyEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new PartyEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new PartyEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The layout follows the sortType argument, as in the other entry adders.
        /// </summary>
        public override GuiElement AddPlayerEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, PlayerEntry.ClickEvent method)
        {
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    // The click delegate is forwarded as given. Only posX/posY, the offsets and
                    // headPosition decide where the entry goes.
                    elementList.Add(new PlayerEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new PlayerEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new PlayerEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// The layout follows the sortType argument, as in the other entry adders.
        /// </summary>
        public override GuiElement AddChatEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, ChatEntry.ClickChatEvent method)
        {
            SortType sortDir = sortType;
            switch (sortDir)
            {
                case SortType.vertical:
                    // Chat entries stack in the same way. A vertical list of equal-height entries
                    // with bheight 20 and offsetY 2 advances 22 per entry.
                    elementList.Add(new ChatEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ChatEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ChatEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, sortType, method));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// Places an already built element. Spacing uses this canvas's own offsetX/offsetY together
        /// with the entry's width or height. Nothing is returned, so callers keep their own
        /// reference to the entry.
        /// </summary>
        public void InsertEntry(GuiElement entry)
        {
            switch (sortType)
            {
                case SortType.vertical:

                    // Only the entry's posX/posY are set here, and its own offsetX/offsetY stay as
                    // they were. A later restack places it at this canvas's posX plus the entry's
                    // offsetX, so with a canvas offsetX of 10 and an entry offsetX of 0 it moves
                    // 10 pixels left.
                    entry.posX = posX + offsetX;
                    entry.posY = posY + offsetY + headPosition;

                    // The advance uses the entry's current height, so the entry must have its
                    // final size before it is inserted.
                    headPosition += entry.height + offsetY;
                    break;
                case SortType.horizontal:

                    // The horizontal advance reads entry.width as it is now, in the same way that
                    // the vertical case reads the height.
                    entry.posX = posX + offsetX + headPosition;
                    entry.posY = posY + offsetY;

                    headPosition += entry.width + offsetX;
                    break;
                // With none, the entry keeps whatever posX/posY it already had, and headPosition
                // is unchanged.
                case SortType.none:
                    break;
            }
            // The entry is appended after it has been placed, so it ends up last in the stack
            // whichever case ran.
            elementList.Add(entry);
        }
        #endregion
        #region Add Player UI Entry
        /// <summary>
        /// color is forwarded, and unlike most adders no texture is taken. The entry also receives
        /// this canvas, as all three cases show.
        /// </summary>
        public override GuiElement AddShipEntry(string name, int offsetX, int offsetY, int bwidth, int bheight, Color color)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // The ShipEntry receives this canvas as an argument, so it keeps a reference
                    // back to the panel that holds it.
                    elementList.Add(new ShipEntry(name, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight, color, this));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ShipEntry(name, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight,color, this));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ShipEntry(name, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight, color, this));
                    break;
            }
            return elementList.Last();
        }

        #region Resource Logistics
        /// <summary>
        /// ResourceLogisticEntry is built from a texture and geometry only, and it is placed by the
        /// shared rule.
        /// </summary>
        public override GuiElement AddResourceEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    elementList.Add(new ResourceLogisticEntry(name, texture, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight));
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new ResourceLogisticEntry(name, texture, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new ResourceLogisticEntry(name, texture, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight));
                    break;
            }
            return elementList.Last();
        }

        /// <summary>
        /// guiMapIcon and the icon source and colour are passed through to the entry. Only the
        /// position depends on this canvas.
        /// </summary>
        public override GuiElement AddStationWidgetEntry(string name, Texture2D texture, Rectangle iconSource, Color iconColor, GuiMapIcon guiMapIcon, int offsetX, int offsetY, int bwidth, int bheight)
        {
            switch (sortType)
            {
                case SortType.vertical:
                    // iconSource, iconColor and guiMapIcon come before the position arguments in
                    // the constructor call, unlike the order in this method's own parameter list.
                    elementList.Add(new StationWidgetEntry(name, texture, iconSource, iconColor, guiMapIcon, posX + offsetX, posY + offsetY + headPosition, offsetX, offsetY, bwidth, bheight)); 
                    headPosition += bheight + offsetY;
                    break;
                case SortType.horizontal:
                    elementList.Add(new StationWidgetEntry(name, texture, iconSource, iconColor, guiMapIcon, posX + offsetX + headPosition, posY + offsetY, offsetX, offsetY, bwidth, bheight));
                    headPosition += bwidth + offsetX;
                    break;
                case SortType.none:
                    elementList.Add(new StationWidgetEntry(name, texture, iconSource, iconColor, guiMapIcon, posX + offsetX, posY + offsetY, offsetX, offsetY, bwidth, bheight));
                    break;
            }

            return elementList.Last();
        }


        #endregion
        #endregion
        #endregion

        #region Reposition
        /// <summary>
        /// Restacks after one child's visibility changed. A child that is now visible is flagged to
        /// animate its alpha. Hidden children are moved out only when sortType is none, and then to
        /// one width left of their place.
        /// </summary>
        private void repositionFade(int elementID, bool visibility)
        {
            // The reset makes the rebuild start at the first visible child. After the loop,
            // headPosition is the length of the visible stack, and later Add calls continue from
            // there.
            headPosition = 0;
            SortType sortDir = this.sortType;

            // isVisible has already been set by setVisibilityFade, so this is the new state of the
            // element.
            if (elementList[elementID].isVisible)
            {
                // Only a child that is being shown is flagged. A child that is being hidden gets
                // no flag, and its alpha is left as it is.
                elementList[elementID].animateAlpha = true;
            }

            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    //present position
                    switch (sortDir)
                    {
                        case SortType.vertical:
                            {

                                // Children move here without their alphaMultiplier being touched,
                                // so the child flagged above fades on its own.
                                element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);

                                // Hidden children add nothing to headPosition, so the children
                                // after them close the gap. Hiding the middle one of three 30-high
                                // rows with offsetY 5 drops the third row's head from 70 to 35,
                                // moving it up by 35 pixels.
                                headPosition += element.height + element.offsetY;
                                break;
                            }
                        case SortType.horizontal:
                            {
                                element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY, false);

                                headPosition += element.width + element.offsetX;
                                break;
                            }
                        case SortType.none:
                            {
                                element.reposition(posX + element.offsetX, posY + element.offsetY, false);
                                break;
                            }
                    }
                }
                else
                {
                    //present position - away from window
                    switch (sortDir)
                    {
                        // In vertical and horizontal layouts a hidden child is not moved at all
                        // and stays where it last was.
                        case SortType.none:
                            {
                                // The hidden child is shifted left by its own width, so its right
                                // edge sits where its left edge would be when shown.
                                element.reposition(posX + element.offsetX - element.width, posY + element.offsetY, false);
                                break;
                            }
                    }
                }
            }
        }
        #endregion
        #region Reposition Fade
        /// <summary>
        /// Hides or shows the whole panel with a slide. Visible children start from alpha 0 and are
        /// restacked in place. The panel itself moves one width to the right of posX + offsetX when
        /// showing, or one width to the left when hiding.
        /// </summary>
        public override void repositionFade(bool visibility)
        {
            // This method's own loop never advances headPosition. The value left afterwards comes
            // from the reposition(int, int, bool) call at the end.
            headPosition = 0;

            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    // Children start fully transparent. update then copies the panel's alpha into
                    // them each frame, so they fade in together with the panel.
                    element.alphaMultiplier = 0;
                    // The children's own reposition(false) restacks their contents but does not
                    // move them within this panel.
                    element.reposition(false);
                }
                else
                {
                    // A hidden child also restacks its own contents, but its alphaMultiplier is
                    // not reset here.
                    element.reposition(false);
                }
            }

            if (visibility)
            {
                // Only the showing path starts the alpha animation from 0. The hiding path only
                // moves the panel, and its alpha is left as it was.
                animateAlpha = true;
                // This is set before the reposition call below, which copies the panel's alpha
                // into every child. All children, hidden ones included, therefore also start from
                // 0.
                this.alphaMultiplier = 0;
                // The move target is built from the current posX, so calling this again before the
                // slide ends shifts the panel a further width each time.
                this.reposition(posX + offsetX + width, posY + offsetY, false);
            }
            else
            {
                // Example: posX 100, offsetX 20 and width 300 give a target x of -180 when hiding
                // and 420 when showing. reposition without autoscale then restacks every child,
                // hidden ones included, from that new posX.
                this.reposition(posX + offsetX - width, posY + offsetY, false);
            }
        }
        #endregion
        #region Fade
        /// <summary>
        /// Same as repositionFade(bool) except that the panel stays at posX + offsetX, posY +
        /// offsetY and only fades.
        /// </summary>
        public override void fade(bool visibility)
        {
            // The reset of headPosition does not carry into the children, since each child runs
            // its own reposition.
            headPosition = 0;

            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    element.alphaMultiplier = 0;
                    element.reposition(false);
                }
                else
                {
                    element.reposition(false);
                }
            }

            if (visibility)
            {
                // As in repositionFade(bool), the panel's alpha is zeroed before reposition, so
                // every child copies 0 and then follows the panel's fade through update.
                animateAlpha = true;
                this.alphaMultiplier = 0;
                // The target x is posX + offsetX, and reposition stores that value back into posX.
                this.reposition(posX + offsetX, posY + offsetY, false);
            }
            else
            {
                // Hiding only reruns the same placement and leaves alpha as it is. The panel stops
                // drawing only through isVisible, which Draw checks.
                this.reposition(posX + offsetX, posY + offsetY, false);
            }
        }
        #endregion

        #region Reposition Autoscale
        /// <summary>
        /// Restacks the visible children from the current posX/posY, starting again from
        /// headPosition 0. Hidden children keep their old position and take up no space. With
        /// autoscale, the panel's region is then animated to fit the stack.
        /// </summary>
        public override void reposition(bool autoscale)
        {
            // headPosition is reset, so the stack is rebuilt from scratch. After the loop it holds
            // the total length along the stacking axis. For example, two visible children of
            // height 30 with offsetY 5 give 35 + 35 = 70.
            headPosition = 0;
            SortType sortDir = this.sortType;

            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    switch (sortDir)
                    {
                        case SortType.vertical:
                            {
                                // Each restacked child takes the panel's current alpha, so a fade
                                // in progress carries over to moved children.
                                element.alphaMultiplier = alphaMultiplier;
                                // The child's own reposition is called with autoscale false, so a
                                // nested canvas restacks its children but does not resize itself.
                                element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);

                                headPosition += element.height + element.offsetY;
                                break;
                            }
                        case SortType.horizontal:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY, false);

                                // Horizontal example: children 40 and 60 wide, each with offsetX
                                // 10, stack at posX + 10 and posX + 60. That leaves headPosition
                                // at 120, which becomes the target width.
                                headPosition += element.width + element.offsetX;
                                break;
                            }
                        case SortType.none:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.reposition(posX + element.offsetX, posY + element.offsetY, false);
                                // With none, headPosition stays 0. The autoscale target below
                                // ignores it for this layout.
                                break;
                            }
                    }
                }
            }

            // originRegion and targetRegion feed the region animation driven by moveRegion in
            // update. elapsedRegion restarts at 0 so the animation runs from the current region.
            if (autoscale)
            {
                // originRegion is the region as it is now, which may be part-way through an
                // earlier animation, so the new animation starts from there.
                this.originRegion = this.region;
                switch (this.sortType)
                {
                    case SortType.vertical:
                        // For a vertical stack, the target height is the stacked length (70 in the
                        // example above) and the width is kept. For a horizontal stack, the width
                        // becomes the stacked length. With none, the region is unchanged.
                        this.targetRegion = new Rectangle(originRegion.X, originRegion.Y, originRegion.Width, headPosition);
                        break;
                    case SortType.horizontal:
                        // X and Y of the target come from originRegion, not from posX/posY, so
                        // this overload resizes the panel in place and never moves it.
                        this.targetRegion = new Rectangle(originRegion.X, originRegion.Y, headPosition, originRegion.Height);
                        break;
                    case SortType.none:
                        this.targetRegion = new Rectangle(originRegion.X, originRegion.Y, originRegion.Width, originRegion.Height);
                        break;
                }
                
                this.elapsedRegion = 0;
                this.animateRegion = true;
            }
        }
        #endregion
        #region Reposition Manual
        /// <summary>
        /// The posX/posY parameters hide the fields of the same name. Every use below the first two
        /// assignments reads the parameters, which hold the same values at that point.
        /// </summary>
        public override void reposition(int posX, int posY, bool autoscale)
        {
            // The new origin is stored first. The region target at the end then matches where the
            // children were placed.
            this.posX = posX;
            this.posY = posY;

            headPosition = 0;

            // With autoscale, only visible children are stacked. Without it, every child is
            // stacked, including hidden ones, so hidden children still take up space on that path.
            if (autoscale)
            {
                foreach (GuiElement element in elementList)
                {
                    if (element.isVisible)
                    {
                        SortType sortDir = this.sortType;

                        switch (sortDir)
                        {
                            case SortType.vertical:
                                {
                                    element.alphaMultiplier = alphaMultiplier;
                                    // Example: reposition(200, 50, true) on a vertical panel with
                                    // one visible child of height 30 and offsetY 5 puts the child
                                    // at y 55 and gives a target height of 35.
                                    element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);

                                    headPosition += element.height + element.offsetY;
                                    break;
                                }
                            case SortType.horizontal:
                                {
                                    element.alphaMultiplier = alphaMultiplier;
                                    element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY, false);

                                    headPosition += element.width + element.offsetX;
                                    break;
                                }
                            case SortType.none:
                                {
                                    element.alphaMultiplier = alphaMultiplier;
                                    element.reposition(posX + element.offsetX, posY + element.offsetY, false);
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                foreach (GuiElement element in elementList)
                {
                    // Apart from also stacking hidden children, this branch places children and
                    // copies alpha exactly as the autoscale branch does.
                    switch (sortType)
                    {
                        case SortType.vertical:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);

                                headPosition += element.height + element.offsetY;
                                break;
                            }
                        case SortType.horizontal:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY, false);

                                headPosition += element.width + element.offsetX;
                                break;
                            }
                        case SortType.none:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.reposition(posX + element.offsetX, posY + element.offsetY, false);
                                break;
                            }
                    }
                }
            }

            // Either way the panel animates to the new position. With autoscale the height becomes
            // the stacked length, and the width stays the stored width even for a horizontal
            // stack. Without autoscale, the stored width and height are kept.
            if (autoscale)
            {
                // The target's X and Y are the new posX/posY, so unlike reposition(bool) this
                // overload moves the panel as well as sizing it.
                this.originRegion = this.region;
                this.targetRegion = new Rectangle(posX, posY, this.width, this.headPosition);
                this.elapsedRegion = 0;
                this.animateRegion = true;
            }
            else
            {
                this.originRegion = this.region;
                this.targetRegion = new Rectangle(posX, posY, this.width, this.height);
                this.elapsedRegion = 0;
                this.animateRegion = true;
            }
        }

        /// <summary>
        /// Sets an explicit size. All children are restacked, whether visible or not, and their
        /// alpha is left untouched. The region then animates to the given rectangle rather than to
        /// the stacked length.
        /// </summary>
        public override void reposition(int posX, int posY, int width, int height)
        {
            this.posX = posX;
            this.posY = posY;

            // The stored width and height are replaced, so later non-autoscale repositions animate
            // back to this size.
            this.width = width;
            this.height = height;

            headPosition = 0;

            foreach (GuiElement element in elementList)
            {
                switch (sortType)
                {
                    case SortType.vertical:
                        {
                            element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);

                            headPosition += element.height + element.offsetY;
                            break;
                        }
                    case SortType.horizontal:
                        {
                            element.reposition(posX + element.offsetX + headPosition, posY + element.offsetY, false);

                            headPosition += element.width + element.offsetX;
                            break;
                        }
                    case SortType.none:
                        {
                            element.reposition(posX + element.offsetX, posY + element.offsetY, false);
                            break;
                        }
                }
            }

            // headPosition still holds the stacked length of all children, but the target uses the
            // given size. Children can therefore reach past the region, and mouseCheck skips every
            // child while the pointer is outside the panel's region.
            this.originRegion = this.region;
            this.targetRegion = new Rectangle(posX, posY, width, height);
            this.elapsedRegion = 0;
            this.animateRegion = true;
        }
        #endregion

        #region Visibility
        /// <summary>
        /// Shows or hides one child and then restacks with autoscale. Nothing happens when the
        /// state is already the requested one. ElementAt throws ArgumentOutOfRangeException for an
        /// index outside the list.
        /// </summary>
        public override void setVisibility(int elementId, bool visibility)
        {
            // On a List, Enumerable.ElementAt uses the indexer, so the lookup is direct, and it is
            // repeated on the next line.
            if (this.elementList.ElementAt(elementId).isVisible != visibility)
            {
                this.elementList.ElementAt(elementId).isVisible = visibility;
                // The restack runs only after the flag has changed, so a newly hidden child is
                // skipped and the region target is worked out from the new stack.
                this.reposition(true);
            }
        }

        /// <summary>
        /// Like setVisibility but placed at once, and the panel's own region is not resized.
        /// </summary>
        public override void setVisibilityInstant(int elementId, bool visibility)
        {
            if (this.elementList.ElementAt(elementId).isVisible != visibility)
            {
                this.elementList.ElementAt(elementId).isVisible = visibility;
                // No region animation starts here, and the children's positions change at once
                // through setPosition.
                repositionInstant();
            }
        }

        /// <summary>
        /// Restacks visible children at once through setPosition instead of reposition, so no
        /// region animation is started for them. Hidden children keep their old position.
        /// </summary>
        public override void repositionInstant()
        {
            // Nothing here touches originRegion, targetRegion or animateRegion, so an animation
            // already running on the panel carries on.
            headPosition = 0;
            SortType sortDir = this.sortType;

            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    //present position
                    switch (sortDir)
                    {
                        case SortType.vertical:
                            {
                                // Alpha is copied as in the animated path, so a child shown
                                // mid-fade matches the panel.
                                element.alphaMultiplier = alphaMultiplier;
                                element.setPosition(posX + element.offsetX, posY + element.offsetY + headPosition);

                                // Hidden children are skipped as in reposition(bool), and
                                // headPosition ends as the length of the visible stack.
                                headPosition += element.height + element.offsetY;
                                break;
                            }
                        case SortType.horizontal:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.setPosition(posX + element.offsetX + headPosition, posY + element.offsetY);

                                headPosition += element.width + element.offsetX;
                                break;
                            }
                        case SortType.none:
                            {
                                element.alphaMultiplier = alphaMultiplier;
                                element.setPosition(posX + element.offsetX, posY + element.offsetY);
                                break;
                            }
                    }
                }

            }

        }

        /// <summary>
        /// Flips the panel's own visibility, fades it, and then restacks its children with
        /// autoscale. The sender is not used by the shown code, so the method's signature only
        /// needs to match an event delegate.
        /// </summary>
        public void ToggleVisibility(GuiElement sender)
        {
            // isVisible flips before fade, so fade gets the new state. A panel that is being
            // hidden stops drawing at once, because Draw checks isVisible before anything else.
            this.isVisible = !this.isVisible;
            fade(this.isVisible);
            // This runs last, so its target, sized to the visible stack, replaces the one that
            // fade set. Both calls reset elapsedRegion to 0.
            this.reposition(true);
        }

        /// <summary>
        /// Changes one child's visibility and runs the fade restack for it, only when the state
        /// actually changes.
        /// </summary>
        public override void setVisibilityFade(int elementId, bool visibility)
        {
            if (this.elementList.ElementAt(elementId).isVisible != visibility)
            {
                this.elementList.ElementAt(elementId).isVisible = visibility;
                // The index is passed on so that the restack can flag that child to animate its
                // alpha if it is now shown.
                this.repositionFade(elementId,visibility);
            }
        }

        /// <summary>
        /// Slides the whole panel in or out, only when its visibility actually changes.
        /// </summary>
        public override void setVisibilityFadeSelf(bool visibility)
        {
            if (this.isVisible != visibility)
            {
                // isVisible is set before the slide. Hiding therefore removes the panel from
                // drawing at once while its region still moves away.
                this.isVisible = visibility;
                this.repositionFade(visibility);
            }
        }

        /// <summary>
        /// Toggles the child's visibility every time it is called and always restacks with
        /// autoscale. The same index out of range throws as above.
        /// </summary>
        public override void setVisibility(int elementId)
        {
            // Calling it twice on the same index shows the child and then hides it again, and each
            // call starts a new region animation.
            this.elementList.ElementAt(elementId).isVisible = !this.elementList.ElementAt(elementId).isVisible;
            this.reposition(true);
        }
        #endregion

        #region Update
        /// <summary>
        /// Per-frame step. The panel's own region and alpha advance first, so children read this
        /// frame's alpha rather than last frame's.
        /// </summary>
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);

            // interpolateAlpha runs only while animateAlpha is set. A panel that is not fading
            // keeps its alpha, and the children below still receive it.
            if (animateAlpha) interpolateAlpha(elapsed);

            foreach (GuiElement element in elementList)
            {
                // Each child's alphaMultiplier is overwritten every frame with the panel's value.
                // A fade set on a single child here is replaced by the panel's fade on the next
                // update.
                element.alphaMultiplier = alphaMultiplier;
                // Each child updates after its alpha has been set. A nested canvas then passes
                // that same value down to its own children in its own update.
                element.update(elapsed, mousePos, mouseState);
            }

        }
        #endregion

        #region Mouse
        /// <summary>
        /// Mouse input only reaches children when alphaMultiplier is exactly 1. While fading in or
        /// out, the panel neither updates mouseOver nor forwards input.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // This is an exact float comparison. While alpha has any other value, such as 0.999,
            // the method does nothing at all.
            if (alphaMultiplier == 1)
            {
                // Both the panel's region and its own visibility must allow the hit before any
                // child is checked. A child that sticks out past the panel's region cannot be hit
                // there.
                if (region.Intersects(mousePos) && this.isVisible)
                {
                    // mouseOver is set for the panel before any child is checked. Children that
                    // the mouse rectangle does not touch get no mouseCheck call and keep whatever
                    // mouseOver state they had.
                    mouseOver = true;
                    foreach (GuiElement element in elementList)
                    {
                        // On a left click, each child's focus is cleared just before that child is
                        // hit-tested. The clicked child can then take focus again in its own
                        // mouseCheck, and every other child ends without focus.
                        if(mouseClick == MouseAction.leftClick)
                        {
                            element.hasFocus = false;
                        }

                        // Only children whose region intersects the mouse rectangle receive
                        // mouseCheck. Overlapping children all receive the same click, in list
                        // order.
                        if (element.region.Intersects(mousePos))
                        {
                            element.mouseCheck(mousePos, mouseClick);
                        }

                    }
                }
                else
                {
                    // Leaving the region or being hidden clears the panel's mouseOver. Children
                    // are not called on this path, so their own states stay as they were last set.
                    mouseOver = false;
                }
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the background tinted with baseColor and then every child, so children always
        /// appear on top of the panel. When the panel is hidden, nothing is drawn, including
        /// children that are themselves marked visible.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {

            if (isVisible)
            {
                // While fading, only the alpha channel of the tint is scaled. For example, the
                // default tint alpha of 15 at alphaMultiplier 0.5 becomes (byte)7.5, which is 7.
                // At alphaMultiplier 1 or above, the unscaled tint is used.
                if(alphaMultiplier < 1)
                {
                    // Color is a struct, so tmpColor is a copy and baseColor keeps its full alpha
                    // for the next frame.
                    Color tmpColor = baseColor;
                    tmpColor.A = (byte)(tmpColor.A * alphaMultiplier);

                    spriteBatch.Draw(textureBase, region, sourceRectangle, tmpColor);
                }
                else
                {
                    // At full alpha the stored tint is drawn unscaled, and its alpha still limits
                    // how opaque the background appears.
                    spriteBatch.Draw(textureBase, region, sourceRectangle, baseColor);
                }

                // Children are drawn in list order, so a later element overlaps an earlier one
                // wherever their regions meet.
                foreach (GuiElement element in elementList)
                {
                    // Draw passes no alpha to the children. update has already copied the panel's
                    // alpha into each of them.
                    element.Draw(spriteBatch);
                }
            }
        }
        #endregion


    }
}
