/*
 * Builds a tooltip element that previews a module. It renders the module's tiles once into an
 * off-screen texture, then draws that texture over a stretched menu background strip. Prerender
 * calls processImageRender only while art is null. That method looks up the module for the stored
 * color, measures its tile bounds, renders the tiles, and sets artDest and the element height.
 * draw shows nothing until art is filled. It repositions the background and the scaled art at the
 * given position on every call. Dispose and the finalizer release the rendered texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace CoOpSpRpG
{
    public class TipModPreview : TipElement
    {
        public Texture2D art = null;
        Color color;
        Rectangle artDest;
        Rectangle sourceCenter;

        int VerticalOffset = 8;
        int horizontalOffset = 4;
        int artDestXStart;
        public TipModPreview(Color c)
            : base()
        {
            order = 0;
            color = c;
        }

        ~TipModPreview()
        {
            // Dispose(false) still disposes art, and any exception from that call is swallowed.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            if (art != null)
            {
                try
                {
                    art.Dispose();
                }
                catch
                {
                }
            }
        }

        void processImageRender()
        {
            int height = SCREEN_MANAGER.MenuArt[45].Width;
            Rectangle tileSource = new Rectangle(0, 0, 16, 16);
            Module module = TILEBAG.getModule(color);

            // Both rectangles take a 272-wide, 1-pixel row of MenuArt[294]; draw stretches that
            // row to source.Height, which is set further down.
            source = new Rectangle(0, 64, 272, 1);
            sourceCenter = new Rectangle(0, 64, 272, 1);



            if (module != null)
            {
                // Only modules with more than one tile are rendered; otherwise art stays null,
                // draw skips, and the height becomes artDest.Height plus 20.
                if (module.tiles.Length > 1)
                {
                    // The bounds start at 0, so the box always contains the origin. Tiles at X 0
                    // and 32 give a left of 0 and a right of 32+16=48, so the width is 48.
                    int modPreviewLeft = 0;
                    int modPreviewTop = 0;
                    int modPreviewRight = 0;
                    int modPreviewBottom = 0;
                    foreach (ModTile mt in module.tiles)
                    {
                        if (mt.X < modPreviewLeft) modPreviewLeft = mt.X;
                        if (mt.X > modPreviewRight) modPreviewRight = mt.X;
                        if (mt.Y < modPreviewTop) modPreviewTop = mt.Y;
                        if (mt.Y > modPreviewBottom) modPreviewBottom = mt.Y;
                    }
                    modPreviewRight += 16;
                    modPreviewBottom += 16;
                    int modPreviewH = modPreviewBottom - modPreviewTop;
                    int modPreviewW = modPreviewRight - modPreviewLeft;
                    RenderTarget2D renderTarget = new RenderTarget2D(SCREEN_MANAGER.Device, modPreviewW, modPreviewH);
                    SCREEN_MANAGER.Device.SetRenderTarget(renderTarget);
                    SCREEN_MANAGER.Device.Clear(Color.Transparent);
                    SCREEN_MANAGER.artMakerGlobal.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null);
                    // Shifting by the negative left and top puts the top-left tile at texture
                    // pixel 0,0.
                    Vector2 screen_position = new Vector2(-modPreviewLeft, -modPreviewTop);
                    for (int i = 0; i < module.tiles.Count(); i++)
                    {
                        Vector2 drawPosition = screen_position;
                        drawPosition.X += module.tiles[i].X;
                        drawPosition.Y += module.tiles[i].Y;
                        tileSource.X = module.tiles[i].U;
                        tileSource.Y = module.tiles[i].V;

                        // A negative tileSheet draws nothing and leaves the texture transparent.
                        if (module.tileSheet >= 0)
                        {
                            SCREEN_MANAGER.artMakerGlobal.Draw(SCREEN_MANAGER.TileArt[module.tileSheet], drawPosition, tileSource, Color.White);
                        }
                    }
                    //tile image rendered to modPreview
                    art = renderTarget;

                    SCREEN_MANAGER.artMakerGlobal.End();

                    SCREEN_MANAGER.Device.SetRenderTarget(null);

                    // With the offset of 4 this is 264. Art under 66 in both dimensions is
                    // doubled: 48x32 becomes 96x64, centred at 132-48=84.
                    int maxArtDim = 272 - horizontalOffset * 2;
                    if (art.Width < maxArtDim && art.Height < maxArtDim)
                    {
                        if (Math.Max(art.Width, art.Height) < maxArtDim / 4)
                        {
                            artDest = new Rectangle(0, 0, art.Width * 2, art.Height * 2);
                            artDestXStart = maxArtDim / 2 - artDest.Width / 2;
                        }
                        else
                        {
                            artDest = new Rectangle(0, 0, art.Width, art.Height);
                            artDestXStart = maxArtDim / 2 - artDest.Width / 2;
                        }
                    }
                    else if (art.Width >= art.Height)
                    {
                        // Wide art is fitted to width 264, with the height divided by the aspect
                        // ratio; artDestXStart keeps its earlier value here.
                        float r = (float)art.Width / (float)art.Height;

                        artDest = new Rectangle(0, 0, maxArtDim, (int)(maxArtDim / r));
                    }
                    else if (art.Width < art.Height)
                    {
                        float r = (float)art.Width / (float)art.Height;

                        artDest = new Rectangle(0, 0, (int)(maxArtDim * r), maxArtDim);
                        artDestXStart = maxArtDim / 2 - artDest.Width / 2;
                    }

                    // Centering was computed in unscaled units, which is why draw also multiplies
                    // artDestXStart by uiScale.
                    artDest.Width = (int)(artDest.Width * CONFIG.uiScale);
                    artDest.Height = (int)(artDest.Height * CONFIG.uiScale);
                }
                // The 20 extra pixels pad the background below the art, and the tooltip layout
                // reads the result through height.
                source.Height = artDest.Height + 20;
                this.height = source.Height;
            }
        }

        public void Prerender()
        {
            if (art == null)
            {
                processImageRender();
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch)
        {
            if (art != null)
            {
                source.X = (int)position.X;
                source.Y = (int)position.Y;
                batch.Draw(SCREEN_MANAGER.MenuArt[294], source, sourceCenter, Color.White);

                // The left offset of 4 and the centering start are both scaled, matching the
                // scaled artDest size.
                artDest.X = (int)(position.X + horizontalOffset * CONFIG.uiScale) + (int)(artDestXStart * CONFIG.uiScale);
                artDest.Y = (int)(position.Y + VerticalOffset * CONFIG.uiScale);

                batch.Draw(art, artDest, Color.White);
            }
        }
    }
}
