/*
 * Builds and runs a centred station-overview window: a titled header above a scrolling station
 * list on the left and a map on the right. The window is built hidden. LoadData fills it with map
 * icons, and Open(Module) records the current module and highlights its icon. RequestAction turns
 * a chosen module into a travel or cargo request through the delegates given at construction, then
 * closes the window. Visibility is tracked in widgetActive and mirrored in PLAYER.unfocus, and
 * Update and Draw do nothing while widgetActive is false.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class WidgetStationMap
    {
        private Color baseColor = new Color(0.15f, 0.21f, 0.215f, 0.3f);
        private Color textNameColor = new Color(147, 187, 191, 210);
        private Color progressName = new Color(104, 133, 135, 240);
        private Color progressValue = new Color(197, 250, 255, 245);

        private List<GuiElement> baseCanvas;

        private int baseWidth = 880;
        private int baseHeight = 480;
        private int scrollWidth;

        private ScrollCanvas stationScroll;

        public delegate void TravelRequestEvent(MagrailModule originModule, MagrailModule targetModule);
        public delegate void OpenCargoEvent(CargoBay targetModule);
        private int posX;
        private int posY;

        public bool widgetActive = true;
        private MapCanvas mapCanvas;
        private Vector2 mousePos;

        public Module originModule;
        public WidgetStationMap.TravelRequestEvent travelEvent;
        public WidgetStationMap.OpenCargoEvent openCargoEvent;

        public WidgetStationMap(TravelRequestEvent travelRequestEvent, OpenCargoEvent openCargoEvent)
        {
            this.openCargoEvent = openCargoEvent;
            this.travelEvent = travelRequestEvent;
            baseCanvas = new List<GuiElement>();
            Inicialize();
        }


        /// <summary>
        /// A MagrailModule target raises travelEvent only when originModule is also a
        /// MagrailModule; otherwise nothing happens and the window stays open. A CargoBay target
        /// raises openCargoEvent. Either raised event is followed by Close, and any other module
        /// type is ignored.
        /// </summary>
        public void RequestAction(Module targetModule)
        {
            if (targetModule is MagrailModule)
            {
                if (originModule != null && originModule is MagrailModule) 
                {
                    travelEvent((MagrailModule)originModule, (MagrailModule)targetModule);
                    Close();
                }
            }
            else if (targetModule is CargoBay)
            {
                openCargoEvent((CargoBay)targetModule);
                Close();
            }
        }

        private void Inicialize()
        {
            // These values put the top-left corner where the 880×480 window is centred. A
            // 1920×1080 viewport gives posX 520 and posY 300.
            posX = SCREEN_MANAGER.Device.Viewport.Width / 2 - this.baseWidth / 2;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - this.baseHeight / 2;
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, posX, posY, 0, 0, baseWidth, baseHeight, SortType.vertical, CONFIG.transparentBlack));

            GuiElement underlay = baseCanvas.Last();
            int headerHeight = 26;
            CreateWindowHeader(underlay, "Station Overview", baseWidth, headerHeight);


            // The area below the 26-pixel header is split horizontally into a 240-wide station
            // list and a map that takes the remaining 640 pixels.
            underlay = underlay.AddCanvas("Scroll Map wrap", SCREEN_MANAGER.white, 0, 0, baseWidth, baseHeight - headerHeight, SortType.horizontal, new Color(11, 19, 19, 240));

            scrollWidth = 240;

            stationScroll = (ScrollCanvas) underlay.AddScrollCanvas("Station scroll", SCREEN_MANAGER.white, 0, 0,scrollWidth, baseHeight - headerHeight, SortType.vertical);

            mapCanvas = (MapCanvas) underlay.AddMapCanvas("Map", SCREEN_MANAGER.white, 0, 0, baseWidth - scrollWidth, baseHeight - headerHeight, new Color(197, 250, 255, 0));

            // Focus is taken here and handed back by the Close call just after. The widget
            // therefore starts built, hidden and inactive, even though widgetActive is initialised
            // to true.
            PLAYER.unfocus = true;


            Close();
        }

        public void LoadData(List<GuiMapIcon> mapIconList, Texture2D stationBot)
        {


            // The map gets the whole icon list. The scroll list gets one entry per icon, 226 wide
            // (scrollWidth minus 14) and 32 high, and each entry carries its icon.
            mapCanvas.Set(stationBot,mapIconList);
            foreach (GuiMapIcon mapIcon in mapIconList)
            {
                stationScroll.AddStationWidgetEntry(mapIcon.name, SCREEN_MANAGER.white, mapIcon.Rectangle, mapIcon.iconColor,mapIcon, 0, 1, scrollWidth - 14, 32);
            }

        }


        /// <summary>
        /// The header row has a 16-wide left cap cut from sprite 295 and a middle strip stretched
        /// from a 6-pixel slice of the same sprite, with the title centred on it. Last comes a
        /// 31-wide close button offset by 2. For an 880 width the middle is 880 - 16 - 33 = 831, so
        /// the three pieces fill the row.
        /// </summary>
        public void CreateWindowHeader( GuiElement underlay, string name, int width, int height)
        {
            GuiElement headerWrap = underlay.AddCanvas("header wrap", SCREEN_MANAGER.white, 0, 0, width, height, SortType.horizontal, CONFIG.transparentBlack);
            headerWrap.AddCanvas("Left", SCREEN_MANAGER.MenuArt[295], 0, 0, 16, height, SortType.none, Color.White, new Rectangle(0, 0, 16, 26));
            headerWrap.AddCanvas("Middle", SCREEN_MANAGER.MenuArt[295], 0, 0, width - 16 - 33, height, SortType.none,Color.White, new Rectangle(17, 0, 6, 26)).AddLabel(name, SCREEN_MANAGER.FF14, 0, 0, width - 16 - 33, height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 2);
            BasicButton closeButton = (BasicButton)headerWrap.AddButton("Close", SCREEN_MANAGER.MenuArt[296], 2, 0, 31, 26, Close);
            closeButton.baseColor = Color.White;

            closeButton.highAlpha = 255;
            closeButton.lowAlpha = 220;
        }


        /// <summary>
        /// Recentres the window for a new viewport size. While hidden, the window is placed its own
        /// width to the left of the centred spot. For a 1920-wide viewport that is 520 - 880 =
        /// -360.
        /// </summary>
        public void Resize()
        {
            posX = SCREEN_MANAGER.Device.Viewport.Width / 2 - this.baseWidth / 2;
            posY = SCREEN_MANAGER.Device.Viewport.Height / 2 - this.baseHeight / 2;

            if (!baseCanvas.ElementAt(0).isVisible)
            {
                baseCanvas.ElementAt(0).reposition(posX - baseCanvas.ElementAt(0).width, posY, false);
            }
            else
            {
                baseCanvas.ElementAt(0).reposition(posX, posY, false);
            }
        }

        private void Open(GuiElement sender)
        {
            Open();
        }

        /// <summary>
        /// This sender-taking overload lets Close act as a GUI callback; the header's close button
        /// uses it this way.
        /// </summary>
        public void Close(GuiElement sender)
        {
            Close();
        }

        public void Close()
        {
            // widgetActive turns false at once, before the fade started below has run.
            widgetActive = false;
            PLAYER.unfocus = false;
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);

        }

        public void Open()
        {
            widgetActive = true;
            PLAYER.unfocus = true;
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);
        }

        public void Open(Module module)
        {
            originModule = module;
            widgetActive = true;
            PLAYER.unfocus = true;
            baseCanvas.ElementAt(0).setVisibilityFadeSelf(true);

            // Every icon whose module matches the origin is highlighted through SetHighlighted,
            // and every other icon has its flag cleared. An earlier origin's highlight therefore
            // does not carry over.
            foreach (GuiMapIcon element in mapCanvas.icons)
            {

                if (element.module == originModule)
                {
                    element.SetHighlighted();
                }
                else
                {
                    element.highlighted = false;
                }

            }



        }

        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos, float alphaMulti)
        {


            // Elements update only while the widget is active. Mouse checks are also skipped when
            // the game window lacks focus, but update still runs.
            if (widgetActive)
            {
                foreach (GuiElement guiElement in baseCanvas)
                {
                    if (Game1.instance.IsActive)
                    {
                        guiElement.mouseCheck(mousePos, clickState);
                    }
                    guiElement.update(elapsed, mousePos, clickState);

                }
                // The stored position is used by the software cursor drawn in Draw.
                this.mousePos = new Vector2(mousePos.X, mousePos.Y);
            }


        }

        public void Draw(SpriteBatch batch, float alphaMulti)
        {
            if (widgetActive)
            {
                foreach (GuiElement element in baseCanvas)
                {
                    element.Draw(batch);
                }


                // When the hardware cursor is off, the software cursor is drawn after all
                // elements. It is a 50×50 cut of sprite 288, with that cut's point (21, 16) placed
                // on the mouse position.
                if (!CONFIG.hardwareCursor)
                {
                    Rectangle mouseSource = new Rectangle(0, 0, 50, 50);
                    Vector2 cursorOrigin = new Vector2(21, 16);
                    batch.Draw(SCREEN_MANAGER.MenuArt[288], mousePos, mouseSource, Color.White, 0f, cursorOrigin, 1, SpriteEffects.None, 1);


                }
            }
        }
    }
}
