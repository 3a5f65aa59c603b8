/*
 * Shows a map texture through a perspective camera looking straight down on it, with GuiMapIcons
 * placed in the same world coordinates. Set supplies the texture and icons and centres the camera.
 * While the right or middle button drags inside the panel, mouseCheck turns the drag into a
 * direction; update moves the camera along it, keeps it within the map and animates the icons.
 * mouseCheck also hovers and clicks icons under the mouse, and Draw clips the map and icons to the
 * panel.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class MapCanvas:GuiElement
    {
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;

        byte lowAlpha;
        byte highAlpha;
        
        public Color baseColor;
        public Color fontColor;
        public Color previewColor;
        public Color previewBaseColor;

        Texture2D blankTexture;
        Texture2D textureBase2;
        
        Texture2D mapTexture;
        Rectangle mapRegion;
        
        public ResearchType researchType;

        Vector2 textSize;

        float phase;

        SpriteFont font;
        Vector2 charSize = Vector2.Zero;

        // new camera

        Vector3 cameraDirection = Vector3.Zero;
        /// <summary>
        /// viewMatrix looks straight down from cameraHeight onto cameraPos on the z = 0 plane.
        /// UpdateView rebuilds it whenever cameraPos changes.
        /// </summary>
        Matrix viewMatrix, projectionMatrix;
        Vector3 cameraPos;
        float cameraHeight;
        public List<GuiMapIcon> icons;

        bool isDraggingCamera;

        Rectangle startDragPos;

        public MapCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.font = SCREEN_MANAGER.FF14;
            charSize = font.MeasureString("T");
            
            this.baseColor = color;

            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);

            blankTexture = SCREEN_MANAGER.white;

            icons = new List<GuiMapIcon>();

            // The aspect ratio comes from the whole viewport rather than this panel. The
            // projection uses a 45 degree field of view with near and far planes at 1 and 10000,
            // which enclose the 1200 camera height.
            float asp = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;

            cameraPos = Vector3.Zero;
            cameraHeight = 1200;

            viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, cameraHeight),
            Vector3.Zero, Vector3.Up);
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.PiOver4, asp, 1, 10000);
        }

        void UpdateView()
        {
            viewMatrix = Matrix.CreateLookAt(new Vector3(cameraPos.X, cameraPos.Y, cameraHeight),
            cameraPos, Vector3.Up);
        }

        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            animateRegion = true;
        }

        public void Set(Texture2D image, List<GuiMapIcon> icons)
        {
            this.mapTexture = image;
            this.icons = icons;
            // Links each icon back so RightClickAction can pan this camera.
            foreach (var item in icons)
                item.mapCanvas = this;

            // Only the left half of the texture's width counts as map. For example, a 2048x1024
            // image gives a 1024x1024 mapRegion and starts the camera at its centre, (512, 512).
            this.mapRegion = new Rectangle(0,0,image.Width/2, image.Height);
            this.cameraPos = new Vector3(image.Width/4, image.Height/2,0);

            this.UpdateView();
        }

        public void MoveCameraTo(Vector2 pos)
        {
            this.cameraPos.X = pos.X;
            this.cameraPos.Y = pos.Y;

            UpdateView();
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            // Normalizing fixes the pan speed at 1000 units per second whatever the drag distance.
            // The camera moves against the drag: dragging right lowers cameraPos.X.
            if (cameraDirection != Vector3.Zero)
            {
                cameraDirection.Normalize();
                cameraPos -= cameraDirection * 1000 * elapsed;
                UpdateView();
            }
            
            // Keeps the camera's look-at point within mapRegion, 0..width and 0..height.
            cameraPos.X = MathHelper.Clamp(cameraPos.X, 0, mapRegion.Width);
            cameraPos.Y = MathHelper.Clamp(cameraPos.Y, 0, mapRegion.Height);
            
            foreach (var item in icons)
                item.Update(elapsed);
            moveRegion(elapsed);
            mouseOver = false;
        }

        public void keyboardCheck(Microsoft.Xna.Framework.Input.KeyboardState keyboardState)
        {

        }

        public override void mouseCheck(Microsoft.Xna.Framework.Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos) && isVisible)
            {
                mouseOver = true;
                if (mouseClick == MouseAction.rightDrag || mouseClick == MouseAction.middleDrag)
                {
                    // The first drag frame records the anchor. The cursor is then warped back to
                    // it every frame, so each frame's offset from the anchor is that frame's drag
                    // movement.
                    if (!isDraggingCamera)
                        startDragPos = mousePos;

                    isDraggingCamera = true;
                    Mouse.SetPosition(startDragPos.X, startDragPos.Y);
                   
                    cameraDirection = new Vector3(mousePos.X - startDragPos.X, mousePos.Y - startDragPos.Y, 0);
                }
                else
                {
                    // Any other mouse action inside the panel ends the drag and stops panning.
                    isDraggingCamera = false;
                    cameraDirection = Vector3.Zero;
                }

                // The mouse point is converted with this camera's projection and view, then
                // truncated to a 1x1 rectangle and tested against the icon regions.
                var mouseVector3 = ToolBox.GetMouseWorld(new Vector2(mousePos.X, mousePos.Y), SCREEN_MANAGER.Device, projectionMatrix, viewMatrix);

                #region Icon Mouse check
                Rectangle realPos = new Rectangle((int)mouseVector3.X, (int)mouseVector3.Y, 1, 1);
                // Every icon under the point is hovered and gets the left click, so overlapping
                // icons all fire.
                foreach (var item in icons)
                {
                    if (realPos.Intersects(item.region))
                    {
                        item.mouseOver = true;
                        if (mouseClick == MouseAction.leftClick)
                        {
                            item.ClickAction();
                        }
                    }
                }
                #endregion
            }
        }
        
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible && mapTexture != null)
            {
                spriteBatch.Draw(textureBase, region, baseColor);
                // Scissor testing with the panel as its rectangle keeps the map and icons inside
                // the panel; it is switched off again at the end.
                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestTrue;
                SCREEN_MANAGER.Device.ScissorRectangle = region;

                // change effect projectionMatrix and view matrix
                SCREEN_MANAGER.spriteBasicProjection.SetValue(projectionMatrix);
                // The shared sprite effect gets this camera's matrices. The map uses
                // BotPreviewTechnique with point sampling; the icons after it use spriteBasic with
                // linear sampling on sampler 0.
                SCREEN_MANAGER.spriteBasicView.SetValue(viewMatrix);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["BotPreviewTechnique"];
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
                SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
                SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;

                spriteBatch.Draw(mapTexture, mapRegion, Color.White);

                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["spriteBasic"];
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

                foreach (var item in icons)
                {
                    // Icons come from the GameArt[157] sheet and are drawn at their animated
                    // region. Highlighted icons get an extra overlay from the sheet cell at (160,
                    // 0, 32, 32), drawn at full alpha.
                    spriteBatch.Draw(SCREEN_MANAGER.GameArt[157], item.region, item.Rectangle, item.iconColor);
                    if (item.highlighted)
                    {
                        Color highlightColor = item.iconColor;
                        highlightColor.A = 255;
                        spriteBatch.Draw(SCREEN_MANAGER.GameArt[157], item.region, new Rectangle(160, 0, 32, 32), highlightColor);
                    }
                }
                
                // Restores the screen-space technique so later GUI draws don't use the map camera.
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

                spriteBatch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestFalse;
            }
        }
    }
}
