/*
 * Shows a tutorial as an overlay: the pages of a preloaded TutorialTemplate are laid out in a
 * horizontal strip and revealed one at a time with Space, and the overlay closes after Space is
 * held. PreLoad must run before Init, because Init calls Set, and Set builds the whole GUI tree
 * from the static template: a header with a close button, the page strip and a prompt label.
 * Update advances the session while one exists, handles the Space and mouse input and passes it to
 * the canvas tree. Page images load asynchronously through LoaderWrap callbacks that fill in each
 * image canvas's texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG {
    public class TutorialScreen : Screen {
        /// <summary>
        /// Hotspot offset and source rectangle for the software cursor drawn from AnimSheets[14];
        /// Draw uses them only when the hardware cursor is off.
        /// </summary>
        private Vector2 mouseOrigin;
        private Rectangle mouseSource;

        /// <summary>
        /// Root elements that are updated and drawn every frame; Set clears the list and adds a
        /// single "base" canvas.
        /// </summary>
        private List<GuiElement> baseCanvas;
        private GuiElement underlay;
        private GuiElement pageWrap;

        MouseState lastMouse;
        KeyboardState oldState;
        MouseState currentMouse;

        /// <summary>
        /// readyToClose turns true once the last page is revealed; after that, closeTimer counts
        /// how long Space has been held against closeDuration.
        /// </summary>
        bool readyToClose;
        float closeTimer;
        float closeDuration = 0.75f;

        Vector2 mousePosVec;

        /// <summary>
        /// Static so that PreLoad can hand over the template before this screen's Init calls Set.
        /// </summary>
        static TutorialTemplate currentTutorial;

        Label promptLabel;

        public TutorialScreen(GraphicsDevice device, string name)
            : base(device, name) {
            this.mouseOrigin = new Vector2(4, 4);
            this.mouseSource = new Rectangle(0, 0, 24, 27);
            baseCanvas = new List<GuiElement>();
            isOverlay = true;
        }

        public override bool Init() {
            if (!CONFIG.hardwareCursor) {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            PLAYER.goInside = false;
            PLAYER.unfocus = true;
                // Set reads currentTutorial, so a null template throws at t.formatedTexts.
                Set();
            return base.Init();
        }

        void createElements() {
        }

        public static void PreLoad(TutorialTemplate tutorialTemplate) {
            currentTutorial = tutorialTemplate;
        }

        public void Set() {
            TutorialTemplate t = currentTutorial;
            readyToClose = false;
            closeTimer = 0;

            if (baseCanvas != null) {
                baseCanvas.Clear();
            }
            // Strip width follows the page count: with 3 pages, 3 * (360 + 4) + 4 = 1096 pixels.
            int pieceWidth = 360;
            int page = 618;
            int pageHeight = 688;
            int margin = 4;
            int pageCount = t.formatedTexts.Length;
            int pageWidth = pageCount * (pieceWidth + margin) + margin;
            int center_x = SCREEN_MANAGER.Device.Viewport.Width / 2;
            int center_y = SCREEN_MANAGER.Device.Viewport.Height / 2;
            // These overwrite the viewport centre, so the window is always centred on (960, 600);
            // with width 1096 the base canvas starts at x = 960 - 548 = 412 and y = 600 - 344 =
            // 256.
            center_x = 960;
            center_y = 600;
            baseCanvas.Add(new Canvas("base", SCREEN_MANAGER.white, center_x - (pageWidth / 2), center_y - (pageHeight / 2),
                                                            0, 0, pageWidth, pageHeight, SortType.vertical, CONFIG.transparentBlack));

            underlay = baseCanvas.Last();

            CreateWindowHeader(underlay, t.name, pageWidth);


            pageWrap = underlay.AddCanvas("page wrap", SCREEN_MANAGER.white, 0, 0, pageWidth, 618, SortType.horizontal, new Color(0, 0, 0, .54f));
            GuiElement promptWrap = underlay.AddCanvas("pagging wrap", SCREEN_MANAGER.white, 0, 0, pageWidth, 46, SortType.horizontal, new Color(0, 0, 0, .54f));
            promptLabel = (Label)promptWrap.AddLabel("-Press [SPACE] to continue-", SCREEN_MANAGER.FF16, 0, 0, pageWidth, 46, Color.White,VerticalAlignment.center,0, HorizontalAlignment.center, 0);
            List<Canvas> imageList = new List<Canvas>();
            GuiElement currentPage;

            for (int i = 0; i < pageCount; i++) {
                currentPage = pageWrap.AddCanvas("tutorial Page", SCREEN_MANAGER.white, margin, 0, t.pageWidth, page, SortType.vertical, new Color(0, 0, 0, .54f));

                int boxHeight = 618;
                // An image takes the top 256 pixels of the 618-pixel page, which leaves 362 for
                // the rich text box.
                if (t.images.ContainsKey(i)) {
                    // The image key becomes the canvas name, and that name is later passed to
                    // getTextureAsync as the texture to load.
                    imageList.Add((Canvas)currentPage.AddCanvas(t.images[i], SCREEN_MANAGER.white, 0, 0, t.pageWidth, 256, SortType.none));
                    boxHeight -= 256;
                }
                currentPage.AddRichTextBox("richbox", t.compiledText[i], 0, 0, pieceWidth, boxHeight, new Vector2(8, 8));
            }

            // Hides every page except index 0, so the first page is the one showing when the
            // screen opens.
            for (int i = 1; i < pageWrap.elementList.Count; i++) {
                pageWrap.setVisibilityFade(i, false);
            }

            // Each image canvas gets its own LoaderWrap, so the asynchronous callback knows which
            // canvas receives the texture.
            List<LoaderWrap> imageLoaders = new List<LoaderWrap>();

            foreach (Canvas j in imageList) {
                imageLoaders.Add(new LoaderWrap(j));
                SCREEN_MANAGER.getTextureAsync(j.name, imageLoaders.Last().AssignTexture);
            }
        }

        /// <summary>
        /// Builds a 26-pixel strip from a 16-pixel left cap, a middle piece holding the centred
        /// title and a 31-pixel close button wired to Close; for width 1096 the middle piece is
        /// 1096 - 49 = 1047 wide.
        /// </summary>
        public void CreateWindowHeader(GuiElement underlay, string name, int width) {
            int frameHeight = 26;
            GuiElement headerWrap = underlay.AddCanvas("header wrap", SCREEN_MANAGER.white, 0, 0, width, frameHeight, SortType.horizontal, CONFIG.transparentBlack);
            headerWrap.AddCanvas("Left", SCREEN_MANAGER.MenuArt[295], 0, 0, 16, frameHeight, SortType.none, Color.White, new Rectangle(0, 0, 16, 26));
            headerWrap.AddCanvas("Middle", SCREEN_MANAGER.MenuArt[295], 0, 0, width - 16 - 33, frameHeight, SortType.none, Color.White, new Rectangle(17, 0, 6, 26)).AddLabel(name, SCREEN_MANAGER.FF14, 0, 0, width - 16 - 33, frameHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center,2);
            var close = (BasicButton)headerWrap.AddButton("Close", SCREEN_MANAGER.MenuArt[296], 2, 0, 31, frameHeight, Close);
            close.baseColor = Color.White;
            close.highAlpha = 255;
            close.lowAlpha = 220;
        }

        /// <summary>
        /// Restores cursor visibility from the config, gives focus back to the player and unpauses
        /// the current session.
        /// </summary>
        public override void Shutdown() {
            if (CONFIG.hardwareCursor) {
                SCREEN_MANAGER.game.IsMouseVisible = true;
            } else {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            PLAYER.unfocus = false;
            PLAYER.currentSession.unpause();
            base.Shutdown();
        }

        public override void Update(float elapsed) {

            // The world and session keep updating under the overlay, but only while a session
            // exists.
            if (PLAYER.currentSession != null) {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            Rectangle mousePos = new Rectangle(0, 0, 1, 1);
            KeyboardState newState = Keyboard.GetState();
            currentMouse = Mouse.GetState();
            mousePosVec.X = mousePos.X = currentMouse.X;
            mousePosVec.Y = mousePos.Y = currentMouse.Y;

            // Counts only a fresh press (down now, up last frame), so holding Space does not flip
            // through several pages.
            if (newState.IsKeyDown(Keys.Space) && oldState.IsKeyUp(Keys.Space)) {
                // Pages are revealed in order, so the first hidden one is the next page. Revealing
                // the last page swaps the prompt and arms the hold-to-close.
                for (int i = 1; i < pageWrap.elementList.Count; i++) {
                    if (!pageWrap.elementList[i].isVisible) {
                        pageWrap.setVisibilityFade(i, true);
                        if (i == pageWrap.elementList.Count-1) {
                            promptLabel.setText("-Hold [SPACE] to close-");
                            promptLabel.baseColor = new Color(255,80,80);
                            readyToClose = true;
                        }
                        break;
                    }
                }
            }
            if (readyToClose) {
                // Time accumulates only while Space stays down across consecutive frames. On the
                // press that reveals the last page, oldState is still up, so the timer starts from
                // 0 and only a fresh hold of more than 0.75 closes the screen.
                if (newState.IsKeyDown(Keys.Space) && oldState.IsKeyDown(Keys.Space)) {
                    closeTimer += elapsed;
                } else {
                    closeTimer = 0;
                }
                if (closeTimer > closeDuration) {
                    Close(null);
                }
            }


            // Later checks overwrite earlier ones, so the last matching rule wins; a left click
            // with LeftShift held becomes shiftLeftClick even if a right click was detected too.
            MouseAction action = MouseAction.none;
        
            if (currentMouse.LeftButton == ButtonState.Released) {
                action = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed) {
                action = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed) {
                action = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed) {
                action = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed) {
                action = MouseAction.rightClick;
            }

            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed) {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)) {
                    action = MouseAction.shiftLeftClick;
                }
            }

            foreach (GuiElement g in baseCanvas) {
                // Hover and click checks are skipped while the game window is inactive, but
                // elements still update.
                if (Game1.instance.IsActive) { g.mouseCheck(mousePos, action); }
                g.update(elapsed, mousePos, action);
            }

            // Escape acts on release: down last frame, up now.
            if (oldState.IsKeyDown(Keys.Escape) && !newState.IsKeyDown(Keys.Escape)) {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            // Kept for edge detection in the next Update.
            lastMouse = currentMouse;
            oldState = newState;
        }

        /// <summary>
        /// Shared by the header button and the hold-to-close path; sender is ignored.
        /// </summary>
        public void Close(GuiElement sender) {
          SCREEN_MANAGER.pop_screen("Ship Navigation");
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch) {
            // Immediate mode draws in call order, so the cursor drawn last stays on top of the
            // canvases.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            foreach (GuiElement g in baseCanvas) {
                g.Draw(batch);
            }
            
            if (!CONFIG.hardwareCursor) { batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePosVec - mouseOrigin, mouseSource, Color.White); }

            batch.End();
            base.Draw(gameTime, batch);
        }

        /// <summary>
        /// Binds the asynchronous texture callback to one canvas. Setting baseColor to White shows
        /// the loaded texture untinted.
        /// </summary>
        public class LoaderWrap {
            GuiElement targetElement;
            public LoaderWrap(Canvas targetCanvas) {
                targetElement = targetCanvas;
            }
            public void AssignTexture(Texture2D texture) {
                targetElement.textureBase = texture;
                targetElement.baseColor = Color.White;
            }
        }
    }
}
