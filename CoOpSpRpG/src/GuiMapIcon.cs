/*
 * Holds one clickable icon placed on a MapCanvas map: its world-space position, the sprite-sheet
 * source rectangle and colour MapCanvas draws it with, and a hover animation. Each frame
 * MapCanvas.mouseCheck sets mouseOver and forwards left clicks to ClickAction. MapCanvas.update
 * then calls Update, which grows the hit region and raises the alpha while the icon is hovered,
 * then clears the flag again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class GuiMapIcon
    {
        public Vector2 position;
        public Rectangle Rectangle;
        public Vector2 iconSize;
        public Color iconColor;
        public bool highlighted;

        /// <summary>
        /// Hover animation length in seconds. timer runs between 0 and this value, and phase is
        /// timer divided by it, so phase stays in 0..1.
        /// </summary>
        private float phaseDuration = 0.5f;
        private float timer;
        public float phase;

        public bool mouseOver;
        public string name;
        /// <summary>
        /// Hit and draw area in map coordinates, centred on position. MapCanvas tests the
        /// world-space mouse point against it.
        /// </summary>
        public fRectangle region;

        public ClickMapIcon clickEvent;
        public delegate void ClickMapIcon(Module module);

        public MapCanvas mapCanvas;
        public Module module;

        public GuiMapIcon(string name, Vector2 position, Rectangle source, Vector2 iconSize, Color color)
        {
            this.position = position;
            this.Rectangle = source;
            this.iconSize = iconSize;
            this.iconColor = color;
            this.name = name;
            region = new fRectangle(position.X - iconSize.X / 2f, position.Y - iconSize.Y / 2f, iconSize.X, iconSize.Y);
        }

        public GuiMapIcon(string name, Vector2 position, Rectangle source, Vector2 iconSize, Color color, Module module, ClickMapIcon clickEvent)
        {
            this.position = position;
            this.Rectangle = source;
            this.iconSize = iconSize;
            this.iconColor = color;
            this.name = name;

            this.clickEvent = clickEvent;
            this.module = module;

            region = new fRectangle(position.X - iconSize.X / 2f, position.Y - iconSize.Y / 2f, iconSize.X, iconSize.Y);
        }

        public void ClickAction()
        {
            if (clickEvent != null)
                clickEvent(module);
        }

        /// <summary>
        /// Pans the owning map's camera to the region's top-left corner. Does nothing until
        /// MapCanvas.Set has assigned mapCanvas.
        /// </summary>
        public void RightClickAction()
        {
            if (mapCanvas != null)
            {
                mapCanvas.MoveCameraTo(new Vector2(region.X, region.Y));
            }
        }

        public void Update(float elapsed)
        {
            if (mouseOver)
            {
                timer += elapsed;
                if (timer > phaseDuration) timer = phaseDuration;
            }
            else
            {
                timer -= elapsed;
                if (timer < 0) timer = 0;
            }

            phase = timer / phaseDuration;

            ToolBox.AnimateAlpha(ref iconColor, 160, 255, mouseOver, elapsed);
            if (phase > 0)
            {
                // Grows the icon around its centre by up to 35%. For example, a fully eased value
                // of 1 gives scaleMod 1.35, so a 32-wide icon becomes 43.2 wide.
                float scaleMod = 1f + (ToolBox.easeInEaseOut(0, 1, phase) * 0.35f);
                region = new fRectangle(position.X - iconSize.X * scaleMod / 2f, position.Y - iconSize.Y * scaleMod / 2f, iconSize.X * scaleMod, iconSize.Y * scaleMod);
            }
            // Cleared every frame, so the hover only lasts while mouseCheck keeps setting it
            // before Update.
            mouseOver = false;
        }

        internal void SetHighlighted()
        {
            // A full timer makes the icon start fully enlarged; it then shrinks over half a second
            // unless it is hovered.
            highlighted = true;
            timer = phaseDuration;
        }
    }
}
