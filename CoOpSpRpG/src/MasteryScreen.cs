/*
 * Shows an overlay where the player spends talent points across five weapon and construction
 * categories while the game session stays paused underneath. Init loads category art and
 * descriptor content, pauses the session, decides whether talents may be removed, computes layout
 * positions and only then builds the GUI, because createElements reads the screen size that
 * positionThings stores. Each Update refreshes the XP bar and point labels, turns keyboard and
 * mouse edges into close, toggle and activate/deactivate actions, and still advances the world and
 * session. Shutdown unpauses the session and unloads everything Init loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class MasteryScreen : Screen
    {
        private List<Clickable> buttons;
        private KeyboardState oldState;
        private MouseState lastMouse;
        private Keys[] oldKeys;
        private int screenWidth;
        private int screenHeight;

        private Vector2 startSpot;

        /// <summary>
        /// Count of active talents. It starts from the size of the stored build and rises or falls
        /// by one per click, so the available count is talentPoints minus this.
        /// </summary>
        private int activeCount;
        private List<GuiElement> baseCanvas;

        /// <summary>
        /// The software cursor is drawn this far up and left of the mouse, so its hotspot sits 4
        /// pixels into the 24x27 cursor frame.
        /// </summary>
        private Vector2 mouseOrigin;
        private Vector2 mousePos;

        private Rectangle mouseSource;
        private ContentManager content;
        /// <summary>
        /// When false, a right click cannot deactivate a talent; activating with a left click is
        /// not gated by it.
        /// </summary>
        private bool authority;
        private Color clearColor = new Color(8, 12, 14);
        private Vector2[] categoryBoxSpots;
        private Vector2[] categoryNameSpots;
        private Texture2D[] categoryNameArt;
        private Texture2D[] categoryBackgroundArt;
        private MouseState currentMouse;
        private TierProgressBar progressBar;
        private Label availableLabel;
        private Label spentLabel;
        private Color costColor = new Color(8, 12, 14);
        private GuiElement bodyCanvas;
        private GuiElement closeCanvas;
        private int bodyWidth = 1174;
        private int bodyHeight = 720;
        private Dictionary<string, uint> categorySpent;

        public MasteryScreen(GraphicsDevice device, string name)
            : base(device, name)
        {
            // categorySpent, mouseOrigin and mouseSource are set once here and are not rebuilt by
            // Init.
            categorySpent = new Dictionary<string, uint>();
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);

            costColor = new Color(131, 184, 236, 255);
            this.isOverlay = true;
        }

        public override bool Init()
        {
            if (!CONFIG.hardwareCursor)
            {
                // With the hardware cursor off, Draw paints its own cursor sprite instead.
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }
            
            PLAYER.goInside = false;
            authority = false;

            PLAYER.talents.buildDescriptors();

            // Must be taken after buildDescriptors so the counter matches the build that the
            // descriptors reflect.
            activeCount = PLAYER.talents.talentBuild.Count;

            content = new ContentManager(Game1.instance.Services, "Content");


            foreach (TalentDescriptor d in PLAYER.talents.descriptors)
            {
                d.load(content);
            }

            // Name art is loaded in a different order from the background art below; indices 0 to
            // 4 must line up with categoryBackgroundArt because Draw pairs them by index.
            categoryNameArt = new Texture2D[5];
            // Cat 1 is ballistic
            categoryNameArt[0] = content.Load<Texture2D>("mastery_cat_2");
            
            //Cat 2 is Energy
            categoryNameArt[1] = content.Load<Texture2D>("mastery_cat_3");
            
            //Cat 3 is Emitter
            categoryNameArt[2] = content.Load<Texture2D>("mastery_cat_5");
            
            //Cat 4 is Missile
            categoryNameArt[3] = content.Load<Texture2D>("mastery_cat_4");
            
            //Cat 5 is Construction
            categoryNameArt[4] = content.Load<Texture2D>("mastery_cat_1");

            categoryBackgroundArt = new Texture2D[5];
            categoryBackgroundArt[0] = content.Load<Texture2D>("talcat_Ballistic");
            categoryBackgroundArt[1] = content.Load<Texture2D>("talcat_Energy");
            categoryBackgroundArt[2] = content.Load<Texture2D>("talcat_Emitter");
            categoryBackgroundArt[3] = content.Load<Texture2D>("talcat_Missile");
            categoryBackgroundArt[4] = content.Load<Texture2D>("talcat_Construction");

            PLAYER.currentSession.pause();

            if (PLAYER.currentGame != null)
            {
                // Inside a game, only a player whose current ship is the home base can remove
                // talents; outside a game, removal is always allowed.
                authority = PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId;
            }
            else
            {
                authority = true;
            }

            positionThings();
            createElements();

            return base.Init();
        }

        private void createElements()
        {
            baseCanvas = new List<GuiElement>();
            // Places the 80x40 Close button in the body's bottom-right corner; on a 1920x1080
            // viewport with the 1174x720 body that is (960 + 587 - 80, 540 + 360 - 80) = (1467,
            // 820).
            baseCanvas.Add(new Canvas("Close Canvas", SCREEN_MANAGER.white, ((screenWidth / 2) + (bodyWidth / 2) - 80), ((screenHeight / 2) + (bodyHeight / 2) - 80), 0, 0, 80, 40, SortType.vertical, new Color(0,0,0,0)));
            closeCanvas = baseCanvas.Last();
            baseCanvas.Last().AddButton("Close", SCREEN_MANAGER.white, 0, 0, 80, 40, GoInsideAction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);

            // The XP bar spans the full body width and sits 142 pixels below the screen centre;
            // Update sets its maximum and value every frame.
            baseCanvas.Add(new TierProgressBar("Progress bar", SCREEN_MANAGER.GameArt[143], ((screenWidth / 2) - (bodyWidth/2)), ((screenHeight / 2) + 142), 0, 0, bodyWidth, 38, SCREEN_MANAGER.FF14, 1, new Color(197, 250, 255), null));
            progressBar = (TierProgressBar)baseCanvas.Last();
            progressBar.textOffset = 0;
            int slabWidth = 220;
            Color standardLabelColor = new Color(186, 186, 186, 255);
            Color labelColor = new Color(233, 233, 233, 255);
            int baseHeight = 32;
            baseCanvas.Add(new Canvas("Body", SCREEN_MANAGER.white, ((screenWidth / 2) - (bodyWidth / 2)), ((screenHeight / 2) - (bodyHeight / 2)), 0, 0, bodyWidth, bodyHeight, SortType.horizontal, CONFIG.transparentBlack));
            bodyCanvas = baseCanvas.Last();
            

            // Holds two rows, available points and spent points, starting 550 pixels into the
            // body; the right-hand value labels are kept in fields so Update can rewrite their
            // text.
            GuiElement topLeft = bodyCanvas.AddCanvas("Left details", SCREEN_MANAGER.white, 0, 550, slabWidth, 200, SortType.vertical, new Color(0, 0, 0, 0));
            GuiElement rowCanvas = topLeft.AddCanvas("Rank Canvas", SCREEN_MANAGER.white, 0, 0, slabWidth, baseHeight, SortType.horizontal, new Color(192, 250, 255, 30));
            rowCanvas.AddLabel("Available points:", SCREEN_MANAGER.FF16, 4, 0, (slabWidth / 2) - 4, baseHeight, standardLabelColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 0);
            availableLabel = (Label)rowCanvas.AddLabel("0", SCREEN_MANAGER.FF20, 0, 0, (slabWidth / 2), baseHeight, labelColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 4);
            rowCanvas = topLeft.AddCanvas("Rank Canvas", SCREEN_MANAGER.white, 0, 4, slabWidth, baseHeight, SortType.horizontal, new Color(192, 250, 255, 30));
            rowCanvas.AddLabel("Spent points:", SCREEN_MANAGER.FF16, 4, 0, (slabWidth / 2) - 4, baseHeight, standardLabelColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 0);
            spentLabel = (Label)rowCanvas.AddLabel("0", SCREEN_MANAGER.FF20, 0, 0, (slabWidth / 2), baseHeight, labelColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 4);
            
            CHARACTER_DATA.exp = CHARACTER_DATA.exp;
        }

        public override void resize()
        {
            // positionThings reads the viewport itself, so calling it before the width and height
            // are stored still uses the new size.
            positionThings();
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            // Same positions as in createElements; both must change together if the layout moves.
            closeCanvas.reposition((screenWidth / 2) + (bodyWidth / 2) - 80, (screenHeight / 2) + (bodyHeight / 2) - 80, false);

            if (progressBar != null)
            {
                progressBar.reposition(((screenWidth / 2) - (bodyWidth / 2)), ((screenHeight / 2) + 142), false);
            }

            bodyCanvas.reposition(((screenWidth / 2) - (bodyWidth / 2)), ((screenHeight / 2) - (bodyHeight / 2)), false);
        }


        public void GoInsideAction(GuiElement sender)
        {
            SCREEN_MANAGER.pop_screen("Ship Navigation");
        }

        public override void Shutdown()
        {
            // The talent build is collected while the descriptors are still loaded, before content
            // is released.
            PLAYER.talents.getBuild();
            categoryNameArt = null;
            categoryBackgroundArt = null;
            PLAYER.currentSession.unpause();

            content.Unload();
            foreach (TalentDescriptor d in PLAYER.talents.descriptors)
            {
                d.unload();
            }
            base.Shutdown();
        }

        private void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            // This is the body's top-left corner moved down 100 pixels, and descriptors draw and
            // hover relative to it. For example, 1920x1080 gives (960 - 587, 540 - 360 + 100) =
            // (373, 280).
            startSpot = new Vector2((screenWidth / 2) - (bodyWidth /2), (screenHeight / 2) - (bodyHeight / 2) + 100);

            categoryBoxSpots = new Vector2[5];

            for (int i = 0; i < categoryBoxSpots.Length; i++)
            {
                // Category columns sit side by side, each one MenuArt[237] wide, with boxes 50
                // pixels above startSpot and names 100 pixels above it.
                categoryBoxSpots[i] = new Vector2(startSpot.X + ((float)(SCREEN_MANAGER.MenuArt[237].Width * i)), startSpot.Y - 50);
            }

            categoryNameSpots = new Vector2[5];
            for (int i = 0; i < categoryNameSpots.Length; i++)
            {
                categoryNameSpots[i] = new Vector2(startSpot.X + ((float)(SCREEN_MANAGER.MenuArt[237].Width * i)), startSpot.Y - 100);
            }
        }
        public override void Update(float elapsed)
        {
            if (PLAYER.goInside)
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
                return;
            }

            // Input and label refresh happen only while the window has focus, but the world and
            // session below keep advancing either way.
            if (Game1.instance.IsActive)
            {
                updateInput(elapsed);
                progressBar.SetMax((float)CHARACTER_DATA.NextLevelReqXP);
                progressBar.currentValue = (float)CHARACTER_DATA.CurrentPhaseXP;
                // For example, 5 talent points with 2 active shows "3" available and "2" spent.
                availableLabel.setText((PLAYER.talents.talentPoints - activeCount).ToString());
                spentLabel.setText(activeCount.ToString());
            }
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }
        }

        private void updateInput(float elapsed)
        {
            KeyboardState keyState = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            Keys[] pressedKeys = keyState.GetPressedKeys();

            // Fullscreen toggles on the frame when Alt+Enter, held last frame, stops being held,
            // so it fires once per press rather than every frame.
            if (!(keyState.IsKeyDown(Keys.Enter) && (keyState.IsKeyDown(Keys.LeftAlt) || keyState.IsKeyDown(Keys.RightAlt))))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            // Key binding 4, Escape and the other close paths all act on release, comparing this
            // frame's state against the previous one.
            if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, pressedKeys, lastMouse, mouse))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            if (oldState.IsKeyDown(Keys.Escape) && !keyState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

			if (oldState.IsKeyDown(Keys.N) && !keyState.IsKeyDown(Keys.N) && PLAYER.debugMode)
			{
				PLAYER.talents.talentPoints++;
				CHARACTER_DATA.exp += 1000;
			}

            
            MouseAction mouseAction = MouseAction.none;
            
            // Later checks overwrite earlier ones. Priority runs from lowest to highest:
            // leftRelease, leftClick, leftDrag, rightDrag, rightClick, shiftLeftClick, so a left
            // release while LeftShift is held becomes shiftLeftClick even if the right button was
            // also just released.
            if (mouse.LeftButton == ButtonState.Released)
            {
                mouseAction = MouseAction.leftRelease;
            }
            if (mouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.leftClick;
            }
            if (mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.leftDrag;
            }
            if (mouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.rightDrag;
            }
            if (mouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseAction = MouseAction.rightClick;
            }
            if (mouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                {
                    mouseAction = MouseAction.shiftLeftClick;
                }   
            }

            Rectangle clickRect = new Rectangle(mouse.X, mouse.Y, 1, 1);

            
            // Every top-level element gets update each frame, but hit testing with mouseCheck
            // happens only while the window is active.
            foreach (GuiElement e in baseCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    e.mouseCheck(clickRect, mouseAction);
                }
                e.update(elapsed, clickRect, mouseAction);
            }

            TalentDescriptor d = null;
            SCREEN_MANAGER.toolTip = null;
            // Every descriptor is tested, so if several report a hover, the last one wins both the
            // tooltip and the click target.
            foreach (TalentDescriptor td in PLAYER.talents.descriptors)
            {
                if (td.hover(clickRect, startSpot))
                {
                    d = td;
                    SCREEN_MANAGER.toolTip = td.tip;
                    if (td.tip != null)
                    {
                        // mousePos still holds the previous frame's cursor position here, because
                        // it is only refreshed at the end of this method.
                        SCREEN_MANAGER.toolTip._position.X = mousePos.X;
                        SCREEN_MANAGER.toolTip._position.Y = mousePos.Y;
                    }
                }
            }

            // Activation happens on a left-button release over a talent that is available and not
            // yet active. It needs a spare point, so with talentPoints 3 and activeCount 3 nothing
            // happens.
            if (mouse.LeftButton == ButtonState.Released && 
                lastMouse.LeftButton == ButtonState.Pressed
                && d != null
                && d.available
                && !d.active)
            {
                if (activeCount < PLAYER.talents.talentPoints)
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                    d.active = true;
                    activeCount++;
                    // Activating or removing a talent can change which other talents are
                    // available, so availability is recomputed after each change.
                    PLAYER.talents.checkAvailable();
                }
            }

            if (mouse.RightButton == ButtonState.Released &&
                lastMouse.RightButton == ButtonState.Pressed
                && d != null
                && authority
                && d.active)
            {
                SCREEN_MANAGER.GameSounds[1].play();
                d.active = false;
                activeCount--;
                PLAYER.talents.checkAvailable();
            }
            // These saved states let the next frame detect press and release edges.
            mousePos.X = mouse.X;
            mousePos.Y = mouse.Y;
            oldKeys = pressedKeys;
            oldState = keyState;
            lastMouse = mouse;
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            
            // Every entry in baseCanvas, including the progress bar, must be a Canvas or this cast
            // throws.
            foreach (GuiElement e in baseCanvas)
            {
                ((Canvas)e).Draw(batch);
            }

            // Category backgrounds are drawn by index, so the position and art arrays must all
            // hold five entries.
            for (int i = 0; i < categoryBoxSpots.Length; i++)
            {
                batch.Draw(categoryBackgroundArt[i], categoryBoxSpots[i], Color.White);
            }
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
            for (int i = 0; i < categoryNameSpots.Length; i++)
            {
                batch.Draw(categoryNameArt[i], categoryNameSpots[i], Color.White);
            }

            foreach (TalentDescriptor d in PLAYER.talents.descriptors)
            {
                d.draw(batch, startSpot);
            }
            if (!CONFIG.hardwareCursor)
            {
                // The software cursor is drawn last in the batch, offset by mouseOrigin so its tip
                // lands on the mouse position.
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos-mouseOrigin, mouseSource, Color.White);
            }
            batch.End();

            base.Draw(gameTime, batch);
        }


    }
}
