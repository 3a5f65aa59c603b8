/*
 * Builds and runs a HUD strip centred at the top of the screen. It holds a 701-wide sector
 * progress bar, a row of enemy affix icons under it, a coordinate label toward its right, and one
 * extra art region drawn directly in Draw. Positions are centred on the viewport width, and Resize
 * recomputes them for the bar and coordinate panels. SetAffixes rebuilds and recentres the icon
 * row from a list. Update passes timing and input to every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class WidgetSecProgress
    {
        private List<GuiElement>  baseCanvas;
        private GuiElement        baseUnderlay;
        public SectorProgressBar  progressBar;
        public Label              coordLabel;
        GuiElement                affixCanvas;
        GuiElement underCanvas;
        GuiElement coordUnder;
        Rectangle researchIconDestination;

        public List<EnemyAffix> affixes = new List<EnemyAffix>();

        public WidgetSecProgress()
        {
            baseCanvas = new List<GuiElement>();
            CreateElemenets();
        }

        public void Resize()
        {
            int width  = 701;

            // Centres the strip. On a 1920-wide viewport, 960 - 350 = 610, because 701 / 2
            // truncates to 350.
            int startX    = (SCREEN_MANAGER.Device.Viewport.Width / 2) - (width / 2);
            int startY    = 0;

            researchIconDestination = new Rectangle(startX, startY, 542, 50);
            underCanvas.reposition(startX, startY, false);
            // The coordinate panel sits 570 right and 37 down from the strip origin. The affix row
            // is not moved here; SetAffixes recentres it.
            coordUnder.reposition(startX+570, startY + 37, false);


        }

        private void CreateElemenets()
        {
            int width  = 701;
            int height = 35;
            int startX = (SCREEN_MANAGER.Device.Viewport.Width / 2) - (width / 2);
            int startY = 0;
            Color gloombliss = new Color(196, 250, 255, 210);
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.GameArt[164], startX, startY, 0, 0, width, height, SortType.vertical, Color.White));
            underCanvas = baseCanvas.Last();
            // The bar is inset 8 pixels on each side (701 - 16 wide) and is 5 pixels shorter than
            // its underlay.
            baseCanvas.Last().elementList.Add(new SectorProgressBar("Progress", SCREEN_MANAGER.white, startX + 8, startY, 8, 0, width - 16, height - 5, SCREEN_MANAGER.FF12, 13500, new Color(197, 250, 255, 255), PlaceholderFunction));
            progressBar          = (SectorProgressBar)baseCanvas.Last().elementList.Last();

            progressBar.currentValue = 5500;


            // The affix row sits 42 pixels below the top with a fully transparent tint, so only
            // its icons show.
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.GameArt[164], startX, startY+42, 0, 0, width, height, SortType.horizontal, new Color(0, 0, 0, 0)));

            affixCanvas = baseCanvas.Last();

            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.GameArt[176], startX+570, startY + 37, 0, 0, 97, 21, SortType.horizontal, Color.White));
            coordUnder = baseCanvas.Last();
            coordLabel = (Label)coordUnder.AddLabel("", SCREEN_MANAGER.FF12, 3, 0, 97, 21, CONFIG.textBrightColor, VerticalAlignment.center, 1);

            researchIconDestination = new Rectangle(startX, startY, 542, 50);
        }

        public void SetCoords(String coords)
        {
            coordLabel.setText(coords);
        }

        public void PlaceholderFunction(GuiElement sender) { }


        public void SetResearch()
        {
            
        }

        /// <summary>
        /// Keeps the caller's list and rebuilds the icons. The row is 46 pixels per affix, centred,
        /// and then shifted 10 further left. For example, 3 affixes on a 1280-wide viewport give
        /// width 138 and x = 640 - 69 - 10 = 561. An empty list clears the row and gives width 0.
        /// </summary>
        public void SetAffixes(List<EnemyAffix> affixes)
        {
            this.affixes = affixes;

            int width = (affixes.Count * 46);

            int startX = (SCREEN_MANAGER.Device.Viewport.Width / 2) - (width/2) - 10;

            affixCanvas.elementList.Clear();
            foreach (var affix in affixes)
            {
                // Only the five listed affixes get an icon, each 36x36 with its description as
                // text; any other value adds nothing.
                switch (affix)
                {
                    case EnemyAffix.bonus_damage:
                        affixCanvas.AddIcon("Deals increased damage", SCREEN_MANAGER.GameArt[168], SCREEN_MANAGER.FF10, 10, 0, 36, 36, Color.White);
                        break;
                    case EnemyAffix.dodges:
                        affixCanvas.AddIcon("Dodges projectiles", SCREEN_MANAGER.GameArt[169], SCREEN_MANAGER.FF10, 10, 0, 36, 36, Color.White);
                        break;
                    case EnemyAffix.no_shields:
                        affixCanvas.AddIcon("Have no shields", SCREEN_MANAGER.GameArt[167], SCREEN_MANAGER.FF10, 10, 0, 36, 36, Color.White);
                        break;
                    case EnemyAffix.randomly_explodes:
                        affixCanvas.AddIcon("Randomly explodes", SCREEN_MANAGER.GameArt[168], SCREEN_MANAGER.FF10, 10, 0, 36, 36, Color.White);
                        break;
                    case EnemyAffix.reduced_damage:
                        affixCanvas.AddIcon("Deals reduced damage", SCREEN_MANAGER.GameArt[166], SCREEN_MANAGER.FF10, 10, 0, 36, 36, Color.White);
                        break;
                    default:
                        break;
                }
            }
            affixCanvas.reposition(startX, affixCanvas.posY, width, affixCanvas.height);
        }

        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {
            foreach (var item in baseCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    // Mouse checks run only while the game window is active; updates run every
                    // frame.
                    item.mouseCheck(mousePos, clickState);
                }
                item.update(elapsed, mousePos, clickState);
            }
        }

        public void Draw(SpriteBatch batch)
        {
            foreach (var item in baseCanvas)
            {
                item.Draw(batch);
            }

            // The rectangle is passed as the source region of the texture and drawn at the screen
            // origin with origin (128, 128), which places its top-left at (-128, -128).
            batch.Draw(SCREEN_MANAGER.GameArt[178], Vector2.Zero, researchIconDestination, Color.White, 0f, new Vector2(128, 128), 1f, SpriteEffects.None, 0f);
        }
    }
}
