/*
 * Holds two modal dialogue pickers. DialogueSelect is a plain box: setText and setOptions lay out
 * centred text and a vertical list of clickable lines, update tracks the hovered line and sets
 * selected on mouse release, and the caller reads selected. DialogueSelectRev2 walks a
 * DialogueTree. present runs the node's action and callbacks, wraps its text for a fade-in and
 * builds one framed option per key of the node's option map. Choosing an option by click or by
 * digit key 1–8 presents that key's child node. A node with no text or no options sets removeMe
 * and unloads the avatar art.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class DialogueSelect
    {
        /// <summary>
        /// Stays -1 until a release happens; a release away from every option also writes -1.
        /// </summary>
        public int selected = -1;
        public bool removeMe = false;
        public string text = "";
        public string[] options;
        private int hover = -1;
        private MouseState oldMouse;
        /// <summary>
        /// Must run before setOptions, because option rectangles copy textPos at layout time. 402
        /// and 302 are half the outer box size, so box0 is centred on the viewport. box1 is inset
        /// by 2 pixels, leaving a 2-pixel border.
        /// </summary>
        public static void resize()
        {
            box0.X = SCREEN_MANAGER.Device.Viewport.Width / 2 - 402;
            box0.Y = SCREEN_MANAGER.Device.Viewport.Height / 2 - 302;
            box1.X = box0.X + 2;
            box1.Y = box0.Y + 2;
            textPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2 - 260); //offset for select menu
        }
        public static Rectangle box0 = new Rectangle(0, 0, 804, 604);
        public static Rectangle box1 = new Rectangle(0, 0, 800, 600);
        public static Vector2 textPos = new Vector2();
        public void update(float elapsed)
        {
            MouseState ms = Mouse.GetState();
            Rectangle mouseRect = new Rectangle(ms.X, ms.Y, 1, 1);
            hover = -1;
            // When regions overlap, the last matching index wins.
            for (int i = 0; i < optionRegions.Length; i++ )
            {
                if (mouseRect.Intersects(optionRegions[i])) hover = i;
            }
            // A click registers on the frame the left button changes from pressed to released.
            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                selected = hover;
            }
            oldMouse = ms;
        }
        Vector2 textOrigin;
        Rectangle[] optionRegions;
        Vector2[] optionOrigins;
        Vector2[] optionPoses;
        public void setText(string t)
        {
            text = t;
            // The origin is half the text width, so drawing at textPos centres the text
            // horizontally.
            textOrigin = new Vector2(SCREEN_MANAGER.MedFont.MeasureString(t).X / 2, 0);
        }
        public void setOptions(string[] optns)
        {
            if (optns != null)
            {
                int y = 0;
                options = optns;
                optionRegions = new Rectangle[options.Length];
                optionOrigins = new Vector2[options.Length];
                optionPoses = new Vector2[options.Length];
                for (int i = 0; i < options.Length; i++)
                {
                    if (options[i] != null)
                    {
                        int h = (int)SCREEN_MANAGER.Font1.MeasureString(options[i]).Y;
                        int s = (int)SCREEN_MANAGER.Font1.MeasureString(options[i]).X;
                        optionOrigins[i] = new Vector2(s / 2, 0);
                        optionRegions[i] = new Rectangle(0, 0, s, h);
                        optionRegions[i].X = (int)(textPos.X - s / 2);
                        optionRegions[i].Y = (int)(textPos.Y + 320) + y;
                        optionPoses[i] = new Vector2(textPos.X, textPos.Y + 320 + y);
                        y += h;
                        y += 10;
                    }
                    else
                    {
                        options[i] = "";
                        optionOrigins[i] = new Vector2();
                        optionRegions[i] = new Rectangle();
                        optionPoses[i] = new Vector2();
                        y += 40;
                    }
                }
            }
        }
        /// <summary>
        /// Opens and ends its own batch, so it must be called outside another Begin/End. White box0
        /// under black box1 gives a white frame. The hovered line is drawn orange and the others
        /// yellow.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            batch.Draw(SCREEN_MANAGER.white, box0, Color.White); //draw TW background
            batch.Draw(SCREEN_MANAGER.white, box1, Color.Black); //draw TW background
            batch.DrawString(SCREEN_MANAGER.MedFont, text, textPos, Color.Orange, 0, textOrigin, 1f, SpriteEffects.None, .5f);
            if (options != null)
            {
                for (int i = 0; i < options.Length; i++ )
                {
                    if (hover == i)
                        batch.DrawString(SCREEN_MANAGER.Font1, options[i], optionPoses[i], Color.Orange, 0, optionOrigins[i], 1f, SpriteEffects.None, .5f);
                    else
                        batch.DrawString(SCREEN_MANAGER.Font1, options[i], optionPoses[i], Color.Yellow, 0, optionOrigins[i], 1f, SpriteEffects.None, .5f);
                }
            }
            batch.End();
        }
    }
    /// <summary>
    /// Shows one dialogue node at a time at fixed screen coordinates anchored on boxSpot (300,200),
    /// not on the viewport.
    /// </summary>
    public class DialogueSelectRev2
    {
        private Vector2 boxSpot, avatarSpot, avatarOrigin, textSpot;
        public NPCAgent avatar;
        private List<Rectangle> options;
        private List<float> optionOpacity;
        private List<String> optionText, optionKey;
        private List< Vector2> optionTextSpot, optionNSpot;
        private List< int> optionSize;
        private List< SpriteFont> optFonts;
        private DialogueTree tree;
        private KeyboardState oldState;
        private MouseState oldMouse;
        private string text;
        private Color textColor;
        private Vector2 mousePos, mouseOrigin;
        private Rectangle mouseSource;

        private const int dubtexHeight = 50;
        private const int texHeight = 30;
        private int hover = -1;
        private Rectangle optionRec, optionDoubleRec;
        public int opcode;
        public bool removeMe = false;
        private Dictionary<string, DialogueTree> optionMap;
        private const int optXstart = 300;
        private const int optYstart = 344;
        private const int optYpad = 12;
        /// <summary>
        /// Option text starts this far right of its rectangle, leaving room for the drawn option
        /// number.
        /// </summary>
        private const int optTextXoff = 42;
        private const int optTextYoff = 6;
        private const int mainTextWidth = 460;
        private const int optTextWidth = 450;



        private Vector2 avatarNameSpot;
        private WaywardExtensions.DynamicText dynamicText;
        private float animationPhase;
        private Rectangle nameUnderlayRec;
        private Vector2 nameTextPos;
        private Color textNameColor, nameUnderlayColor;
        private Rectangle whitePixelRec;


        private Rectangle whiteTexRectangle;
        private Rectangle optionTBsource;
        private Rectangle optionBBsource;
        private Rectangle optionMsource;
        private Vector2 optionTBoffset;

        public DialogueSelectRev2(NPCAgent artSource, DialogueTree dialogue)
        {
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);
            textColor = new Color(220, 251, 254, 255);
            optionRec = new Rectangle(300 - 90, 261, 492, 36);
            optionDoubleRec = new Rectangle(300 - 90, 350, 492, 66);
            options = new List<Rectangle>();
            optionOpacity = new List<float>();
            optionText = new List<String>();
            optionKey = new List<String>();
            optionTextSpot = new List<Vector2>();
            optionNSpot = new List<Vector2>();
            optionSize = new List<int>();
            optFonts = new List<SpriteFont>();
            // Source rectangles into the MenuArt[265] sheet: a 1-pixel fill texel, a 5-pixel top
            // border strip, a 5-pixel bottom strip and a 1-pixel middle row that is stretched to
            // the option height.
            whiteTexRectangle = new Rectangle(1, 348, 1, 1);
            optionTBsource = new Rectangle(optionRec.X, optionRec.Y, optionRec.Width, 5);
            optionBBsource = new Rectangle(optionRec.X, optionRec.Y + optionTBsource.Height + 27, optionRec.Width, 5);
            optionMsource = new Rectangle(optionRec.X, optionRec.Y + 9, optionRec.Width, 1);
            optionTBoffset = new Vector2(0, 5);
            textNameColor = new Color(196, 250, 250, 180);
            nameUnderlayColor = new Color(49, 62, 64, 180);
            whitePixelRec = new Rectangle(0, 349, 1, 1);
            textSpot = new Vector2(555, 225);
            boxSpot = new Vector2(300, 200);
            avatarSpot = boxSpot + new Vector2(47 + 10 + 10, 47 + 10 + 10);
            // The name plate sits at boxSpot plus (0,223), giving (300,423), and is 210 by 27.
            nameUnderlayRec = new Rectangle((int)boxSpot.X, (int)boxSpot.Y + 170 + 33 + 20, 210, 27);
            nameTextPos = new Vector2((int)boxSpot.X + texHeight, (int)boxSpot.Y + 170 + 33 + 20);
            // Art loaded here is released by unload when the dialogue ends.
            if (artSource != null)
            {
                avatar = artSource; //this could be slow on larger NPCs
                avatar.load();
            }
            avatarOrigin = new Vector2(SCREEN_MANAGER.GameArt[1].Width / 2, SCREEN_MANAGER.GameArt[1].Height / 2);
            present(dialogue);
        }
        /// <summary>
        /// Runs in this order: store the node, run its action, centre the speaker name, fire
        /// callbacks, then lay out text and options. Every selection re-enters here with the chosen
        /// child node.
        /// </summary>
        void present(DialogueTree dialogue)
        {
            tree = dialogue;
            opcode = dialogue.opcode;
            if (tree != null && tree.action != null) tree.action();
            if (avatar != null && avatar.name != null)
            {
                try
                {
                    // The name is centred in its plate. A name 60 by 20 gives X = 300 + 105 - 30 =
                    // 375 and Y = 423 + 13 - 10 = 426. If measuring throws, an assumed size
                    // slightly larger than half the plate is used.
                    avatarNameSpot = SCREEN_MANAGER.FF16.MeasureString(avatar.name);
                }
                catch {
                    avatarNameSpot = new Vector2(nameUnderlayRec.Width / 2 + 4, nameUnderlayRec.Height / 2 + 4);
                }
                avatarNameSpot.X = (int)Math.Round(nameUnderlayRec.X + (nameUnderlayRec.Width / 2 - avatarNameSpot.X / 2));
                avatarNameSpot.Y = (int)Math.Round(nameUnderlayRec.Y + (nameUnderlayRec.Height / 2 - avatarNameSpot.Y / 2));
            }
            if (dialogue.callbacks != null)
            {
                foreach (var item in dialogue.callbacks)
                    item.dialogueTrigger(dialogue);
            }
            // A node without text closes the dialogue.
            if (tree.text != null)
            {
                // Wraps the text to 460 pixels and returns lines with offsets and per-line timers.
                // draw uses these for the fade-in, which restarts from phase 0.
                dynamicText = WaywardExtensions.ToolBox.WrapDynamicText(SCREEN_MANAGER.FF14, tree.text, mainTextWidth, 0, .35f, 0.25f);
                animationPhase = 0;
                options.Clear();
                optionText.Clear();
                optionKey.Clear();
                optionTextSpot.Clear();
                optionSize.Clear();
                optFonts.Clear();
                optionNSpot.Clear();
                // optionRec's X and Y double as an offset from boxSpot, so the first option starts
                // at (510,461).
                Point position = new Point((int)boxSpot.X + optionRec.X, (int)boxSpot.Y + optionRec.Y);
                optionMap = tree.options;
                if (optionMap != null)
                {
                    // Options are laid out and numbered in dictionary key order. Index i in
                    // optionKey, options and optionText refers to the same option, and the digit
                    // keys use that order.
                    foreach (string k in optionMap.Keys)
                    {
                        // Each option is optionRec.Width wide and as tall as its wrapped text. The
                        // next one starts height + 8 + 12 lower, so text 20 high at Y 461 puts the
                        // next option at 501. The 1-based number is placed about 16 pixels right
                        // of the left edge, minus half its width, and vertically centred on the
                        // text block.
                        string s = SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FF16, k, optTextWidth);
                        try
                        {
                            optionTextSpot.Add(new Vector2(position.X + optTextXoff, position.Y));
                            Vector2 size = SCREEN_MANAGER.FF16.MeasureString(s);
                            Vector2 osize = SCREEN_MANAGER.FF16.MeasureString((optionTextSpot.Count).ToString());
                            osize.X = (int)Math.Round(position.X + (texHeight - 14) - osize.X / 2);
                            osize.Y = (int)Math.Round(position.Y + (size.Y / 2 - osize.Y / 2));
                            optionNSpot.Add(osize);
                            Point size2 = new Point(optionRec.Width, (int)size.Y);
                            options.Add(new Rectangle(position, size2));
                            optionOpacity.Add(0);
                            optionSize.Add(2);
                            position.Y += (int)size.Y + optTextYoff + 2;
                            position.Y += optYpad;
                            optFonts.Add(SCREEN_MANAGER.FF16);
                        }
                        catch
                        {
                            optionTextSpot.Add(new Vector2(position.X + optTextXoff, position.Y + optTextYoff + 2));
                            Vector2 osize = new Vector2();
                            osize.X = (int)Math.Round(position.X + 12.0);
                            osize.Y = (int)Math.Round((double)position.Y + (optionDoubleRec.Height / 2 - optTextYoff));
                            optionNSpot.Add(osize);
                            Point size2 = new Point(optionDoubleRec.Width, optionDoubleRec.Height);
                            options.Add(new Rectangle(position, size2));
                            optionOpacity.Add(0);
                            optionSize.Add(2);
                            position.Y += optionDoubleRec.Height;
                            position.Y += optYpad;
                            optFonts.Add(SCREEN_MANAGER.FF16);
                        }
                        // The wrapped text is for display only; the raw key is kept for the
                        // optionMap lookup.
                        optionText.Add(s);
                        optionKey.Add(k);
                    }
                }
                else
                {
                    // A node with text but no option map closes the dialogue.
                    unload();
                    return;
                }
            }
            else
            {
                unload();
                return;
            }
        }
        /// <summary>
        /// Flags the dialogue for removal by its owner and releases the avatar's loaded art.
        /// </summary>
        void unload()
        {
            removeMe = true;
            if (avatar != null)
            avatar.unload(); 
        }

        public void update(float elapsed)
        {
            MouseState ms = Mouse.GetState();
            KeyboardState kb = Keyboard.GetState();
            Rectangle mouseRect = new Rectangle(ms.X, ms.Y, 1, 1);
            mousePos.X = ms.X;
            mousePos.Y = ms.Y;
            // Advances the fade-in of the main text lines.
            animationPhase += elapsed;
            hover = -1;
            for (int i = 0; i < options.Count; i++)
            {
                if (mouseRect.Intersects(options[i]))
                {
                    hover = i;
                    // The hover highlight fades up while hovered and down otherwise, clamped to
                    // 0..0.25. In draw this gives an alpha of at most about 63.
                    optionOpacity[i] += elapsed;
                }
                else
                    optionOpacity[i] -= elapsed;
                optionOpacity[i] = MathHelper.Clamp(optionOpacity[i], 0, 0.25f);
            }
            // A click counts on release over an option. It plays sound 90 and presents that
            // option's child node.
            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && hover != -1)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[hover]]);
            }
            // Digit keys 1 to 8 pick options 1 to 8 by index on key release. Each one is guarded
            // by the option count.
            if (kb.IsKeyUp(Keys.D1) && oldState.IsKeyDown(Keys.D1) && optionKey.Count > 0)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[0]]);
            }
            if (kb.IsKeyUp(Keys.D2) && oldState.IsKeyDown(Keys.D2) && optionKey.Count > 1)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[1]]);
            }
            if (kb.IsKeyUp(Keys.D3) && oldState.IsKeyDown(Keys.D3) && optionKey.Count > 2)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[2]]);
            }
            if (kb.IsKeyUp(Keys.D4) && oldState.IsKeyDown(Keys.D4) && optionKey.Count > 3)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[3]]);
            }
            if (kb.IsKeyUp(Keys.D5) && oldState.IsKeyDown(Keys.D5) && optionKey.Count > 4)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[4]]);
            }
            if (kb.IsKeyUp(Keys.D6) && oldState.IsKeyDown(Keys.D6) && optionKey.Count > 5)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[5]]);
            }
            if (kb.IsKeyUp(Keys.D7) && oldState.IsKeyDown(Keys.D7) && optionKey.Count > 6)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[6]]);
            }
            if (kb.IsKeyUp(Keys.D8) && oldState.IsKeyDown(Keys.D8) && optionKey.Count > 7)
            {
                SCREEN_MANAGER.GameSounds[90].play();
                present(optionMap[optionKey[7]]);
            }
            oldState = kb;
            oldMouse = ms;
        }
        /// <summary>
        /// Opens and ends its own batch. It draws the 702x250 panel region of MenuArt[265], then
        /// the portrait, main text, framed options, name plate and cursor.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            var demoBox = new Rectangle(0, 0, 702, 250);
            textSpot = new Vector2(555 - 30, 215);
            batch.Draw(SCREEN_MANAGER.MenuArt[265], boxSpot, demoBox, Color.White);
            // Falls back to GameArt[1] when there is no avatar or it has no large portrait.
            if (avatar != null && avatar.pLarge != null)
                batch.Draw(avatar.pLarge, boxSpot, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            else
                batch.Draw(SCREEN_MANAGER.GameArt[1], boxSpot, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            Color DUCK;
            for (int i = 0; i < dynamicText.textLines.Count;i++)
            {
                // Line alpha is 255 times clamp((phase + timer) * 0.575, 0, 1), so a line with
                // timer 0 reaches full opacity once phase passes about 1.74. Different timers
                // stagger the lines.
                DUCK = new Color(0.645f, 0.738f, 0.747f);
                DUCK.A = (byte)(DUCK.A*MathHelper.Clamp((animationPhase + dynamicText.timers[i]) * 0.575f,0,1));
                batch.DrawString(SCREEN_MANAGER.FF14reg, dynamicText.textLines[i], dynamicText.offsets[i] + textSpot, DUCK, 0, Vector2.Zero, 1f, SpriteEffects.None, .5f);
            }
            Color OPC = new Color(196, 250, 256, 60);
            int numbers = 1;
            for (int i = 0; i < options.Count; i++)
            {
                // The frame is built in three pieces: the top strip 5 pixels above the rectangle,
                // the middle row stretched over the rectangle, and the bottom strip at its lower
                // edge.
                batch.Draw(SCREEN_MANAGER.MenuArt[265], options[i].Location.ToVector2() - optionTBoffset, optionTBsource, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[265], options[i], optionMsource, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[265], options[i].Location.ToVector2()+new Vector2(0, options[i].Height), optionBBsource, Color.White);
                if (optionOpacity[i] != 0)
                {
                    OPC.A = (byte)(optionOpacity[i] * 255);
                    // The highlight starts 32 pixels in, past the number, and extends 5 pixels
                    // above and 4 below to cover the border strips.
                    batch.Draw(SCREEN_MANAGER.MenuArt[265], new Rectangle(options[i].X + 32, options[i].Y-5, options[i].Width-32, options[i].Height+9), whiteTexRectangle, OPC); //draw hover rectangle
                }
                batch.DrawString(optFonts[i], numbers.ToString(), optionNSpot[i], textColor); //draw options
                batch.DrawString(optFonts[i], optionText[i], optionTextSpot[i], textColor); //draw options
                numbers++;
            }

            batch.Draw(SCREEN_MANAGER.MenuArt[265], nameUnderlayRec, whitePixelRec, nameUnderlayColor);
            if (avatar != null && avatar.name != null)
                batch.DrawString(SCREEN_MANAGER.FF16, avatar.name, avatarNameSpot, textNameColor);

            // When the hardware cursor is off, a sprite cursor is drawn last so it sits on top.
            // The cursor is shifted by its origin so its tip lands on the mouse position.
            if (!CONFIG.hardwareCursor) batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White); //draw mouse
            batch.End();
        }
    }
}
