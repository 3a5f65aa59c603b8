/*
 * Draws and animates three kinds of GUI elements that share inherited region, visibility, hover
 * and alpha-multiplier state. The three are hover-fading buttons, a button with a progress bar and
 * a pulsing highlight, and an icon that loops through the frames of a sprite-sheet grid.
 * mouseCheck sets mouseOver and fires click and hover delegates. update then advances fades or
 * frames from that flag, moves the region through the inherited moveRegion and clears mouseOver,
 * and Draw renders the result. reposition does not jump; it records an origin and a target region
 * that moveRegion animates between.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    /// <summary>
    /// Has three modes: an icon button with fading base alpha (overlayType 0), and sprite-sheet
    /// buttons with a fading overlay (overlayType 1), which may toggle between two base images.
    /// </summary>
    public class AdvancedButton : GuiElement
    {
        

        /// <summary>
        /// Click handlers receive the clicked element itself, so one handler can serve several
        /// buttons.
        /// </summary>
        public delegate void ClickEvent(GuiElement sender);
        /// <summary>
        /// Only the two sprite-sheet constructors set this. When it is null, mouseCheck skips click
        /// handling but still reports hover.
        /// </summary>
        public ClickEvent clickEvent;
        

        /// <summary>
        /// Fired on every mouseCheck call while the pointer is over the visible button, not just
        /// once on entry. Only the icon constructor sets it.
        /// </summary>
        public delegate void MouseOverEvent(AdvancedButton sender);
        public MouseOverEvent mouseOverEvent;

        /// <summary>
        /// Ends of the hover fade. They apply to baseColor in mode 0 and to overlayColor in mode 1.
        /// </summary>
        public byte lowAlpha;
        public byte highAlpha;
        /// <summary>
        /// Label alpha ends for the same fade; in both modes they drive fontColor.A.
        /// </summary>
        public byte lowAlphaFont;
        public byte highAlphaFont;

        public Color baseColor;
        public Color fontColor;
        public Color previewColor;
        public Color previewBaseColor;
        /// <summary>
        /// Tint of the overlay sprite in mode 1. Update rewrites its alpha from the fade phase each
        /// frame, so only its RGB from the constructor lasts.
        /// </summary>
        Color overlayColor;

        /// <summary>
        /// Seconds for a full fade between low and high alpha.
        /// </summary>
        float duration = 0.4f;

        /// <summary>
        /// True only with the constructor that takes a second base source; it makes clicks flip
        /// state.
        /// </summary>
        bool togglable;

        Texture2D blankTexture;

        Texture2D textureImage;
        
        /// <summary>
        /// Set to 0 by the icon constructor and to 1 by both sprite-sheet constructors. It selects
        /// the branch in update and Draw.
        /// </summary>
        int overlayType;

        /// <summary>
        /// In mode 0 this cuts the icon out of textureImage. In mode 1 it is the off-state base cut
        /// out of textureBase.
        /// </summary>
        public Rectangle imageSource;
        /// <summary>
        /// Base image drawn in place of imageSource while state is true; only the toggle
        /// constructor sets it.
        /// </summary>
        Rectangle imageSourceOn;
        Rectangle overlaySource;

        /// <summary>
        /// Label size, used by Draw to right-align and centre the text.
        /// </summary>
        Vector2 textSize;
        /// <summary>
        /// Fade position, 0 at rest and 1 when fully hovered; it starts at 0, so a new button
        /// begins at low alpha.
        /// </summary>
        float phase;

        SpriteFont font;

        /// <summary>
        /// Builds a mode 0 button: a translucent panel from textureBase, an icon cut from
        /// textureImage, and a label. Hover is reported to mouseOverEvent, and no click handler is
        /// set.
        /// </summary>
        public AdvancedButton(
            string name, Texture2D textureBase, Texture2D textureImage, Rectangle imageSource, 
            int posX, int posY, int offsetX, int offsetY, int width, int height, 
            MouseOverEvent mouseOverEvent, SpriteFont font)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.textureImage = textureImage;
            this.width = width;
            this.height = height;
            this.imageSource = imageSource;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.font = font;
            this.mouseOverEvent = mouseOverEvent;

            // Alpha 50 here lasts only until the first update, which recomputes it from the fade;
            // with phase 0 it becomes lowAlpha, 20.
            this.baseColor = new Color(196, 250, 255, 50);
            this.previewBaseColor = new Color(196, 250, 255, 80);
            togglable = false;
            this.fontColor = new Color(196, 250, 255, 50);

            this.posX = posX;
            this.posY = posY;

            // The region starts at the given position; offsetX and offsetY are only stored.
            this.region = new Rectangle(posX, posY, width, height);

            // The panel fades between alpha 20 and 80 and the label between 80 and 140, so the
            // text stays stronger than the panel.
            highAlpha = 80;
            lowAlpha = 20;

            this.lowAlphaFont = 80;
            this.highAlphaFont = 140;

            blankTexture = textureBase;

            overlayType = 0;

            // If measuring fails, falls back to a size derived from the region so Draw still has a
            // text size.
            try
            {
                this.textSize = font.MeasureString(name);
            }
            catch
            {
                this.textSize = new Vector2((region.Width / 2) + 4, (region.Height / 2) + 4);
            }
        }

        /// <summary>
        /// Builds a mode 1 button from one sheet. baseSource is drawn in white and overlaySource
        /// fades in on hover, with a label and a click handler. It never toggles.
        /// </summary>
        public AdvancedButton(
            string name, Texture2D textureBase, Rectangle baseSource, Rectangle overlaySource,
            int posX, int posY, int offsetX, int offsetY, int width, int height,
            ClickEvent clickEvent, SpriteFont font, Color fontColor)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.imageSource = baseSource;
            this.overlaySource = overlaySource;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.font = font;
            this.clickEvent = clickEvent;
            this.baseColor = Color.White;
            this.overlayColor = Color.White;
            togglable = false;
            this.fontColor = fontColor;

            this.posX = posX;
            this.posY = posY;

            this.region = new Rectangle(posX, posY, width, height);

            // The overlay is invisible at rest (alpha 0) and reaches 98 when fully hovered; the
            // label goes from 200 to 255.
            highAlpha = 98;
            lowAlpha = 0;

            this.lowAlphaFont = 200;
            this.highAlphaFont = 255;

            blankTexture = textureBase;

            overlayType = 1;

            try
            {
                this.textSize = font.MeasureString(name);
            }
            catch
            {
                this.textSize = new Vector2((region.Width / 2) + 4, (region.Height / 2) + 4);
            }
        }

        /// <summary>
        /// This constructor sets no font, so Draw skips the label for toggle buttons built this
        /// way.
        /// </summary>
        public AdvancedButton(
            string name, Texture2D textureBase, Rectangle baseSource, Rectangle baseSource2, Rectangle overlaySource,
            int posX, int posY, int offsetX, int offsetY, int width, int height,
            ClickEvent clickEvent, bool state)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.imageSource = baseSource;
            this.imageSourceOn = baseSource2;
            this.overlaySource = overlaySource;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            // Chooses which base image Draw shows. It starts from the caller's value and flips on
            // each handled click.
            this.state = state;
            this.clickEvent = clickEvent;
            this.baseColor = Color.White;
            this.overlayColor = Color.White;
            togglable = true;

            this.posX = posX;
            this.posY = posY;

            this.region = new Rectangle(posX, posY, width, height);

            highAlpha = 98;
            lowAlpha = 0;

            this.lowAlphaFont = 200;
            this.highAlphaFont = 255;

            blankTexture = textureBase;

            overlayType = 1;

        }

    
        /// <summary>
        /// Starts a move animation from the current region to the new one; moveRegion carries it
        /// out during update.
        /// </summary>
        public override void reposition(int posX, int posY, bool autoscale)
        {
            // posX and posY change at once, but region keeps its old value until moveRegion moves
            // it. Hit tests use region, so they follow the animated position.
            this.posX = posX;
            this.posY = posY;

            this.originRegion = this.region;
            // The target reuses the current width and height, so repositioning moves the button
            // without resizing it.
            this.targetRegion = new Rectangle(posX, posY, width, height);
            // Resetting the elapsed time restarts the move even if one was still running, with the
            // current region as the new origin.
            elapsedRegion = 0;
            this.animateRegion = true;
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            switch (overlayType)
            {
                case 0:
                    // Phase ramps between 0 and 1 over duration seconds, 0.4 by default, so a full
                    // fade in or out takes that long.
                    if (mouseOver)
                        phase += elapsed / duration;
                    else
                        phase -= elapsed / duration;

                    phase = MathHelper.Clamp(phase, 0, 1);

                    // With phase 0.5, base alpha is Lerp(20, 80, 0.5) = 50 and label alpha is
                    // Lerp(80, 140, 0.5) = 110; the byte cast drops any fraction.
                    baseColor.A = (byte)MathHelper.Lerp(lowAlpha, highAlpha, phase);
                    fontColor.A = (byte)MathHelper.Lerp(lowAlphaFont, highAlphaFont, phase);
                    break;

                case 1:
                    // Same ramp as mode 0, but the fade drives the overlay and leaves baseColor at
                    // full white.
                    if (mouseOver)
                        phase += elapsed / duration;
                    else
                        phase -= elapsed / duration;

                    phase = MathHelper.Clamp(phase, 0, 1);

                    // The overlay fades from 0 to 98. After 0.2 seconds of hover, phase is 0.5 and
                    // alpha is 49.
                    overlayColor.A = (byte)MathHelper.Lerp(lowAlpha, highAlpha, phase);
                    fontColor.A = (byte)MathHelper.Lerp(lowAlphaFont, highAlphaFont, phase);
                    break;
            }

            // Runs in every mode, so a repositioned button keeps moving whether or not it is
            // hovered.
            moveRegion(elapsed);

            // mouseOver is cleared after every update and set again by mouseCheck, so mouseCheck
            // has to run before update each frame to keep the hover.
            mouseOver = false;
        }

        public override void mouseCheck(
            Rectangle mousePos, MouseAction mouseClick)
        {
            // A hidden button gets no hover, no click and no hover event.
            if (this.region.Intersects(mousePos) && this.isVisible)
            {
                mouseOver = true;

                if (clickEvent != null)
                {
                    // Only left clicks and shift-left clicks reach the handler. Any other action
                    // counts as hover only.
                    switch (mouseClick)
                    {
                        case MouseAction.leftClick:
                            this.clickEvent(this);
                            // The state flips only after the handler runs, so the handler still
                            // sees the state from before the click.
                            if (this.togglable)
                                this.state = !this.state;
                            break;

                        // Shift-click is handled exactly like a plain left click, including the
                        // toggle flip.
                        case MouseAction.shiftLeftClick:
                            this.clickEvent(this);
                            if (this.togglable)
                                this.state = !this.state;
                            break;
                    }
                }


                // Runs after any click handling, on every call while the pointer is over the
                // button.
                if (mouseOverEvent != null)
                    mouseOverEvent(this);

            }
        }

        /// <summary>
        /// Draws the panel, then the icon or overlay, then the label. When alphaMultiplier is not
        /// 1, drawn alphas are scaled by it.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (this.isVisible)
            {
                switch (overlayType)
                {
                    case 0:
                        // With a reduced alpha multiplier, only the faded base is drawn and the
                        // icon is skipped.
                        if (this.alphaMultiplier != 1)
                        {
                            // Scaling a copy leaves the fade value in baseColor intact; alpha 80
                            // with multiplier 0.5 is drawn at 40.
                            Color c = baseColor;
                            c.A = (byte)(c.A * alphaMultiplier);
                            spriteBatch.Draw(textureBase, region, c);
                            break;
                        }

                        // The whole panel is drawn first so the icon square can be layered over
                        // it.
                        spriteBatch.Draw(textureBase, region, baseColor);

                        // The icon area is a square on the left edge, as wide as the button is
                        // tall.
                        Rectangle r = new Rectangle(region.X, region.Y, region.Height, region.Height);
                        // The icon square gets a second pass of the panel tint, so it appears more
                        // opaque than the rest before the icon is drawn in white.
                        spriteBatch.Draw(textureBase, r, baseColor);
                        spriteBatch.Draw(textureImage, r, this.imageSource, Color.White);
                        break;

                    case 1:
                        // Unlike mode 0, the reduced-alpha path in mode 1 still draws both base
                        // and overlay. It then breaks out to reach the label.
                        if (this.alphaMultiplier != 1)
                        {
                            Color c = baseColor;
                            c.A = (byte)(c.A * alphaMultiplier);
                            if (!state)
                                spriteBatch.Draw(textureBase, region, imageSource, c);
                            else
                            {
                                spriteBatch.Draw(textureBase, region, imageSourceOn, c);
                            }
                            // The overlay keeps its hover fade, and the multiplier scales it again
                            // on top of that.
                            c = overlayColor;
                            c.A = (byte)(c.A * alphaMultiplier);
                            spriteBatch.Draw(textureBase, region, overlaySource, c);
                            break;
                        }

                        // state picks the on or off base image; the overlay is drawn over either
                        // one.
                        if (!state)
                            spriteBatch.Draw(textureBase, region, imageSource, baseColor);
                        else
                        {
                            spriteBatch.Draw(textureBase, region, imageSourceOn, baseColor);
                        }
                        spriteBatch.Draw(textureBase, region, overlaySource, overlayColor);
                        break;
                }

                // Buttons from the toggle constructor have no font, so they skip this block.
                if (font != null)
                {
                    if (this.alphaMultiplier != 1)
                    {
                        Color f = fontColor;
                        f.A = (byte)(fontColor.A*alphaMultiplier);
                        // Right-aligned with an 8-pixel margin and centred vertically. For a
                        // 200x40 region at X 100 and text 60x20, X is 100 + 140 - 8 = 232 and Y is
                        // 20 - 10 = 10 below the top.
                        spriteBatch.DrawString(
                            font,
                            name,
                            new Vector2((float)Math.Round(region.X + (region.Width - textSize.X) - 8f),
                                (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2f))),
                            f);
                        // Returning here is fine only because the label is the last thing drawn.
                        return;
                    }
                    spriteBatch.DrawString(
                        font, name, new Vector2((float)Math.Round(region.X + (region.Width - textSize.X) - 8f),
                            (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2f))), fontColor);
                }

            }
        }
    }


    /// <summary>
    /// Layers an underlay, a hover tint, an optional icon, a left-to-right progress bar and an
    /// optional pulsing highlight, all cut from one sheet.
    /// </summary>
    public class HighlightButton : GuiElement
    {
        /// <summary>
        /// Seconds into the current highlight pulse, from 0 up to pulseDuration.
        /// </summary>
        float timer;
        Vector2 textSize;

        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;

        public delegate void MouseOverEvent(GuiElement sender);
        /// <summary>
        /// Optional hover callback; the constructor leaves it null.
        /// </summary>
        public MouseOverEvent mouseOverEvent;

        /// <summary>
        /// Bounds for baseColor's alpha, which only shows in Draw's reduced-multiplier path.
        /// </summary>
        public byte lowAlpha;
        public byte highAlpha;

        public Color fontColor;
        public Color progressColor;
        float pulseDuration = 2f;
        public Color highlightColor;

        /// <summary>
        /// Hover tint drawn over the underlay; its alpha follows phase from 0 to 255.
        /// </summary>
        public Color moColor;

        float phase;

        Texture2D blankTexture;

        SpriteFont font;

        Rectangle underlaySource;
        Rectangle iconSource;
        /// <summary>
        /// A 1x1 cell of the sheet, stretched over progressRegion so that the bar's colour comes
        /// from progressColor.
        /// </summary>
        Rectangle blankSource;
        Rectangle highlightSource;

        public bool hasIcon = true;

        /// <summary>
        /// Turns on the highlight layer and advances the pulse timer.
        /// </summary>
        public bool highligted;

        public bool hasProgress = true;
        /// <summary>
        /// Fill fraction of the progress bar, read each update. For example, 0.25 on a
        /// 200-pixel-wide button gives a 50-pixel bar.
        /// </summary>
        public float progressPhase;

        Rectangle progressRegion;

        /// <summary>
        /// method becomes clickEvent, and the highlight and progress colours come from the caller.
        /// moColor starts as opaque white until the first update sets its alpha.
        /// </summary>
        public HighlightButton(
            string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height,
            ClickEvent method, Rectangle highlightSource,Rectangle iconSource,Rectangle underlaySource,Color highlightColor,Color progressColor)
        {
            this.name = name;
            this.textureBase = textureBase;
                this.width = width;
                this.height = height;
            this.moColor = Color.White;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.clickEvent = method;
            blankSource = new Rectangle(140, 0, 1, 1);

            this.highlightSource = highlightSource;
            this.iconSource = iconSource;
            this.underlaySource = underlaySource;

            this.highlightColor = highlightColor;
            this.progressColor = progressColor;

            this.posX = posX;
            this.posY = posY;

            this.region = new Rectangle(posX, posY, width, height);

            highAlpha = 80;
            lowAlpha = 20;

            blankTexture = SCREEN_MANAGER.white;
        }

        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;

            this.originRegion = this.region;
            this.targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            this.animateRegion = true;
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            // Works in an int so that fading does not wrap around a byte before the clamp.
            int temp = baseColor.A;

            // The byte cast truncates each step. For example, 0.016 seconds gives 6 units up (from
            // 6.4) or 4 units down.
            if (mouseOver)
                temp += (byte)(elapsed * 400);
            else
                temp -= (byte)(elapsed * 250);

            // Hover fades in faster than it fades out: 400 versus 250 alpha units per second, kept
            // between lowAlpha and highAlpha.
            temp = (byte)MathHelper.Clamp(temp, lowAlpha, highAlpha);
            baseColor.A = (byte)temp;

            // The hover tint fades in within 0.25 seconds and out within about 0.31 seconds.
            if (mouseOver)
                phase += elapsed * 4;
            else
                phase -= (float)(elapsed * 3.2);

            phase = MathHelper.Clamp(phase, 0, 1);

            moColor.A = (byte)(phase * 255);

                // Rebuilt every frame from region, so the bar follows animated moves; the width
                // fraction is truncated to whole pixels.
                progressRegion = new Rectangle(
                    this.region.X, this.region.Y, (int)(region.Width * progressPhase), this.region.Height);
            if (highligted)
            {
                timer += (elapsed);
                // Timer stops when the button is not highlighted; it is not reset, so the pulse
                // picks up where it left off.
                if (timer > pulseDuration) timer = 0;
            }

            // A triangle wave over the pulse: alpha is 80 at timer 0, 0 at halfway (1 second), and
            // back to 80 at 2 seconds.
            float c = Math.Abs(1f - (timer * 2 / pulseDuration));
            highlightColor.A = (byte)((float)80*c);

            moveRegion(elapsed);

            mouseOver = false;
        }

        public override void mouseCheck(
            Rectangle mousePos, MouseAction mouseClick)
        {
            // Hit testing uses the current, possibly still-moving, region, and hidden buttons
            // ignore the pointer.
            if (this.region.Intersects(mousePos) && this.isVisible)
            {
                mouseOver = true;

                // Plain and shift-left clicks both call the handler the same way; other actions
                // only count as hover.
                switch (mouseClick)
                {
                    case MouseAction.leftClick:
                        // Unlike AdvancedButton, clickEvent is not checked for null, so a button
                        // made without a handler throws on click.
                        this.clickEvent(this);
                        break;

                    case MouseAction.shiftLeftClick:
                        this.clickEvent(this);
                        break;
                }


                if (mouseOverEvent != null)
                    mouseOverEvent(this);

            }
        }

        /// <summary>
        /// Layer order from the bottom up: underlay, hover tint, icon, progress bar, highlight.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (this.isVisible)
            {
                // With a reduced alpha multiplier, only a faded base is drawn, with no icon,
                // progress or highlight.
                if (this.alphaMultiplier != 1)
                {
                    Color temp = baseColor;
                    temp.A = (byte)(temp.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, temp);
                }
                else
                {
                    // This branch runs only when alphaMultiplier is 1, so the multiplications
                    // leave the colours unchanged. The second underlay pass with moColor brightens
                    // it on hover.
                    spriteBatch.Draw(textureBase, region, this.underlaySource, Color.White * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, this.underlaySource, moColor * alphaMultiplier);

                    if (hasIcon)
                        spriteBatch.Draw(textureBase, region, this.iconSource, Color.White * alphaMultiplier);

                    // Uses the progressRegion computed by the last update.
                    if (hasProgress)
                        spriteBatch.Draw(textureBase, progressRegion, this.blankSource, progressColor * alphaMultiplier);

                    // The pulsing highlight is drawn last, over everything else.
                    if (highligted)
                        spriteBatch.Draw(textureBase, region, this.highlightSource, highlightColor * alphaMultiplier);
                }
         
            }
        }
    }

    /// <summary>
    /// Loops a sprite-sheet animation inside a region and draws frame art over it. A missing or
    /// disposed sheet shows a flat translucent fill instead.
    /// </summary>
    public class IconAnimated : GuiElement
    {
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;
        public delegate void MouseOverEvent(GuiElement sender);
        public MouseOverEvent mouseOverEvent;
        private byte lowAlpha;
        private byte highAlpha;
        public Color baseColor;
        public Color fontColor;
        public Color previewColor;
        public Color previewBaseColor;
        private Texture2D blankTexture;
        private Texture2D textureBase2;
        public ResearchType researchType;
        private Vector2 textSize;
        private float phase;
        private int frameCount;
        private int framePos;
        private Rectangle currentFrameRec;
        private int rows;
        private int columns;
        /// <summary>
        /// Number of frames that play, which can be fewer than rows times columns.
        /// </summary>
        private int frames;
        private Vector2 frameSize;
        private Vector2 charSize = Vector2.Zero;
        private SpriteFont font;
        private Texture2D frame;
        /// <summary>
        /// Seconds for one loop through all frames.
        /// </summary>
        private float duration;
        /// <summary>
        /// Fill drawn when there is no usable sheet.
        /// </summary>
        private Color emptyColor;


        /// <summary>
        /// color becomes baseColor, which tints the frame overlay rather than the animation.
        /// </summary>
        public IconAnimated(string name, Texture2D iconSheet, Texture2D frame, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color,int rows, int columns,float duration,int frames)
        {
            this.name = name;
            this.textureBase = iconSheet;
                this.width = width;
                this.height = height;
                this.offsetX = offsetX;
                this.offsetY = offsetY;
                this.emptyColor = new Color(197, 250, 255, 35);
                this.baseColor = color;

                this.posX = posX;
                this.posY = posY;

                this.frames = frames;
                this.duration = duration;

                this.rows = rows;
                this.columns = columns;

                this.frame = frame;
                if (iconSheet != null)
                {
                    // A frame is one cell of a rows-by-columns grid; integer division drops any
                    // leftover pixels.
                    this.frameSize = new Vector2(iconSheet.Width / columns, iconSheet.Height / rows);
                }
                else
                {
                    // Without a sheet, a 1x1 placeholder frame size is used; Draw shows a flat
                    // colour in that case.
                    this.frameSize = new Vector2(1);
                }

                // Starts on the top-left cell, frame 0.
                this.currentFrameRec = new Rectangle(0, 0, (int)frameSize.X, (int)frameSize.Y);


                this.region = new Rectangle(posX, posY, width, height);
        }

        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;

            this.originRegion = this.region;
            this.targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            this.animateRegion = true;
        }

        /// <summary>
        /// Restarts the animation from frame 0, but keeps the old frame size when the sheet is
        /// null.
        /// </summary>
        public void SetImage(Texture2D iconSheet)
        {
            // The new sheet is cut with the existing rows, columns and duration.
            this.textureBase = iconSheet;
            phase = 0;

            if (iconSheet != null)
            {
                this.frameSize = new Vector2(iconSheet.Width / columns, iconSheet.Height / rows);
                this.currentFrameRec = new Rectangle(0, 0, (int)frameSize.X, (int)frameSize.Y);
            }
        
        }

        /// <summary>
        /// Same as the one-argument form, but also changes the loop length.
        /// </summary>
        public void SetImage(Texture2D iconSheet, float duration)
        {
            this.textureBase = iconSheet;

                this.duration = duration;

            phase = 0;

            if (iconSheet != null)
            {
                this.frameSize = new Vector2(iconSheet.Width / columns, iconSheet.Height / rows);
                this.currentFrameRec = new Rectangle(0, 0, (int)frameSize.X, (int)frameSize.Y);
            }

        }

        /// <summary>
        /// Also changes the grid. frames keeps its constructor value and still decides how many
        /// cells play.
        /// </summary>
        public void SetImage(Texture2D iconSheet, float duration,int rows,int columns)
        {
            this.textureBase = iconSheet;

            this.duration = duration;

            phase = 0;
            this.rows = rows;
            this.columns = columns;

            if (iconSheet != null)
            {
                this.frameSize = new Vector2(iconSheet.Width / columns, iconSheet.Height / rows);
                this.currentFrameRec = new Rectangle(0, 0, (int)frameSize.X, (int)frameSize.Y);
            }

        }


        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            phase += (elapsed);
            // Loops the animation once the phase passes duration.
            if (phase > duration)
                phase = 0;

            // c is the fraction of the loop that has played, from 0 to 1.
            var c = phase / duration;

            // Maps the phase to a frame index in row-major order; with 8 frames and 4 columns, c =
            // 0.6 gives frame 4, which is row 1, column 0.
            this.framePos = (int)((float)(frames) * c);

            // Row of the frame, by integer division of the index by columns.
            var v = (int)Math.Floor((double)framePos / (double)columns);

            // Column of the frame, the remainder after removing whole rows.
            var u = framePos - v * columns;

            // Converts the cell to a pixel offset in the sheet using the frame size computed when
            // the sheet was set.
            this.currentFrameRec.X = u*(int)frameSize.X;
            this.currentFrameRec.Y = v*(int)frameSize.Y;

            moveRegion(elapsed);

            mouseOver = false;
        }

        /// <summary>
        /// Tracks hover and fires mouseOverEvent; this method does not handle clicks.
        /// </summary>
        public override void mouseCheck(
            Rectangle mousePos, MouseAction mouseClick)
        {
            if (this.region.Intersects(mousePos) && this.isVisible)
            {
                mouseOver = true;

                if (mouseOverEvent != null)
                    mouseOverEvent(this);

            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // A sheet that has been disposed falls back to the flat fill rather than being drawn.
            if (textureBase != null && !textureBase.IsDisposed)
            {
                spriteBatch.Draw(
                             textureBase,
                             region,
                             currentFrameRec, Color.White);
            }
            else
            {
                spriteBatch.Draw(
                         SCREEN_MANAGER.white,
                         region,
                         this.emptyColor);
            }
            // The frame art is always drawn on top and tinted with baseColor, whether or not the
            // sheet is present.
            spriteBatch.Draw(frame, region, this.baseColor);
        }
    }
}
