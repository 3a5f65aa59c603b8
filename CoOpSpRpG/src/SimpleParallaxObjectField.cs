/*
 * Keeps a field of 350 rotated debris sprites at fixed world positions and depths. Each frame it
 * projects them through a perspective camera, so nearer pieces shift faster than distant ones, and
 * draws them over a backdrop image cropped to the viewport's aspect ratio. A constructor picks the
 * textures, scatters the pieces around the player's ship with increasing depth and builds the
 * projection matrix; resize rebuilds the crop and the projection. Update must run before either
 * draw pass, because it writes the screen positions both passes read. Pieces that drift too far
 * from the screen center are moved to a point on an ellipse around it at their own depth, and
 * drawUnder paints the backdrop plus pieces deeper than 90000 while draw paints the rest.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class SimpleParallaxObjectField : ScrollingBackdrop
    {
        /// <summary>
        /// Fixes the length of every per-piece array; index i in rotations, artIndexes, layers and
        /// drawPoses always refers to the same piece.
        /// </summary>
        static int numObj = 350;
        int w, h;
        Texture2D backdrop;
        Texture2D[] junk;
        Random rand;
        public int seed;

        Vector3[] layers; // 3rd param is distance from camera!! 
        /// <summary>
        /// Screen-space positions written by Update and read by both draw passes.
        /// </summary>
        Vector2[] drawPoses;
        float[] rotations;
        /// <summary>
        /// Each entry indexes junk and is picked in the range 0 to junk's count minus one when the
        /// field is spawned.
        /// </summary>
        ushort[] artIndexes;
        Vector2 screenCenter;
        Vector2 distCheck;

        Vector3 cameraPos, cameraTarget, cameraUp, scaler;
        Matrix view, project;
        /// <summary>
        /// Depth of the deepest piece plus 180. Draw scale is (furthest - Z) / 200000, so the
        /// deepest piece gets 180 / 200000 and nearer pieces grow as their Z shrinks.
        /// </summary>
        float furthest;
        ushort t;
        /// <summary>
        /// rect covers the whole viewport from the origin. source is the centered part of the
        /// backdrop with the viewport's aspect ratio, so the backdrop is cropped rather than
        /// stretched.
        /// </summary>
        Rectangle rect, source; float sourceRatio, ratio;

        public SimpleParallaxObjectField(int seed, int width, int height, ushort type, int dropDex)
        {
            t = type;
            // Only types 1 and 2 choose a backdrop texture here; the same type also selects the
            // debris sprite set from BackdropArt.
            switch (type)
            {
                case 1: backdrop = SCREEN_MANAGER.GameArt[17]; break;
                case 2: backdrop = SCREEN_MANAGER.GameArt[6]; break;
            }
            w = width;
            h = height;
            scaler = new Vector3();
            distCheck = new Vector2();
            cameraPos = Vector3.Zero;
            cameraTarget = new Vector3(0, 0, 20);
            cameraUp = new Vector3(0, 0, 0);
            screenCenter = new Vector2(width / 2, height / 2);
            rotations = new float[SimpleParallaxObjectField.numObj];
            artIndexes = new ushort[SimpleParallaxObjectField.numObj];
            layers = new Vector3[SimpleParallaxObjectField.numObj];
            drawPoses = new Vector2[SimpleParallaxObjectField.numObj];
            rand = new Random(seed);
            junk = SCREEN_MANAGER.BackdropArt[type];
            // Spawning needs the ship position. With no ship, every piece stays at the origin with
            // Z 0 and furthest stays 0, so each draw scale works out to 0.
            if (PLAYER.currentShip != null)
            {
                spawnAsteroidsInit();
            }
            createMatrix(width, height);


            sourceRatio = backdrop.Width / (float)backdrop.Height;
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = rect.Width / (float)rect.Height;

            // Center crop example: a 2048x1024 backdrop (ratio 2) on a 1280x720 viewport (ratio
            // about 1.78) takes the else branch. It keeps height 1024 and width (int)(1024 * 1.78)
            // = 1820, so X = (2048 - 1820) / 2 = 114 and Y = 0. A viewport wider than the backdrop
            // keeps the full width and trims top and bottom instead.
            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }
            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;
        }

        /// <summary>
        /// Same setup as the seeded constructor, but the backdrop comes from GameArt[dropDex] for
        /// any type and the seed is drawn fresh.
        /// </summary>
        public SimpleParallaxObjectField(int width, int height, ushort type, int dropDex)
        {
            t = type;
            backdrop = SCREEN_MANAGER.GameArt[dropDex];
            w = width;
            h = height;
            distCheck = new Vector2();
            cameraPos = new Vector3(0, 0, 0);
            cameraTarget = new Vector3(0, 0, 20);
            cameraUp = new Vector3(0, 0, 0);
            screenCenter = new Vector2(width / 2, height / 2);
            rotations = new float[SimpleParallaxObjectField.numObj];
            artIndexes = new ushort[SimpleParallaxObjectField.numObj];
            layers = new Vector3[SimpleParallaxObjectField.numObj];
            drawPoses = new Vector2[SimpleParallaxObjectField.numObj];
            // The seed is stored in the public field before it seeds rand, so the random sequence
            // behind this layout can be read back.
            seed = SOUND.random.Next();
            rand = new Random(seed);
            junk = SCREEN_MANAGER.BackdropArt[type];
            if (PLAYER.currentShip != null)
            {
                spawnAsteroidsInit();
            }
            createMatrix(width, height);

            sourceRatio = backdrop.Width / (float)backdrop.Height;
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = rect.Width / (float)rect.Height;

            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }
            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;
        }

        /// <summary>
        /// The projection uses the given width and height, but the crop and rect are taken from the
        /// device's current viewport. The viewport should therefore already have its new size when
        /// this is called.
        /// </summary>
        public override void resize(int width, int height)
        {
            w = width;
            h = height;
            screenCenter = new Vector2(width / 2, height / 2);
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = rect.Width / (float)rect.Height;

            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }
            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;
            createMatrix(width, height);

        }

        private void createMatrix(int width, int height)
        {
            // Uses a 45 degree field of view, near plane 1 and far plane 1000000. Piece depths
            // built by the spawn methods stay below about 89000, inside this range.
            project = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45),
                    width / (float)height,
                    1f, 1000000f);
        }

        /// <summary>
        /// start begins at 20000 and grows by a random amount up to ranger at each step, so depth Z
        /// = start / 2 never decreases with i and index 0 is the nearest piece. ranger drops by 2
        /// per piece, from 800 to 100 after all 350, so later pieces sit closer together in depth.
        /// </summary>
        private void spawnAsteroidsInit()
        {
            distCheck.X = PLAYER.currentShip.position.X;
            distCheck.Y = PLAYER.currentShip.position.Y;
            float start = 0 + 20000; float ranger = 800;

            for (int i = 0; i < SimpleParallaxObjectField.numObj; i++)
            {
                drawPoses[i] = new Vector2(10, 10);
                int count = junk.Count();
                rotations[i] = ((float)rand.NextDouble()) * (float)Math.PI * 2f;
                artIndexes[i] = (ushort)rand.Next(count);
                start += (float)rand.NextDouble() * ranger; if (ranger > 8) { ranger -= 2; }
                // ranger = 800 - 2(i+1) stays at least 200 for the first 300 pieces. Their X/Y
                // spread is scaled by 200 / ranger, about 0.25 (±25000) for the first piece rising
                // to 1, so near pieces cluster round the ship while the last 50 use the full
                // ±100000.
                if (ranger >= (200))
                {
                    layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000) * (200 / ranger), PLAYER.currentShip.position.Y + rand.Next(-100000, 100000) * (200 / ranger), start / 2f);
                }
                else
                {
                    layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000), PLAYER.currentShip.position.Y + rand.Next(-100000, 100000), start / 2f);
                }
            }
            // The extra 180 keeps the deepest piece's draw scale above zero.
            furthest = (start / 2f) + 180;
        }

        /// <summary>
        /// Same depth layout as spawnAsteroidsInit, except every piece gets the full ±100000 spread
        /// around the ship regardless of depth.
        /// </summary>
        private void spawnAsteroids()
        {
            distCheck.X = PLAYER.currentShip.position.X;
            distCheck.Y = PLAYER.currentShip.position.Y;
            float start = 0 + 20000; float ranger = 800;

            for (int i = 0; i < SimpleParallaxObjectField.numObj; i++)
            {
                drawPoses[i] = new Vector2(10, 10);
                int count = junk.Count();
                rotations[i] = ((float)rand.NextDouble()) * (float)Math.PI * 2f;
                artIndexes[i] = (ushort)rand.Next(count);
                start += (float)rand.NextDouble() * ranger; if (ranger > 8) { ranger -= 2; }
                layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000), PLAYER.currentShip.position.Y + rand.Next(-100000, 100000), start / 2f);
            }
            furthest = (start / 2f) + 180;
        }

        public override void Update(Vector2 scrollTracker, Vector2 gameCameraPos, float scale, float elapsed, bool lookMode)
        {
            if (lookMode)
            {
                cameraPos.X = (scrollTracker.X + gameCameraPos.X / scale);
                cameraPos.Y = ((scrollTracker.Y + gameCameraPos.Y / scale));
            }
            else
            {
                cameraPos.X = (scrollTracker.X + gameCameraPos.X / scale);
                cameraPos.Y = ((scrollTracker.Y + gameCameraPos.Y / scale));
            }
            // Only X and Y follow the camera. The target's Z stays 20 from construction, so the
            // view always looks straight along +Z, and using -UnitY as up makes world Y grow
            // downward on screen like sprite coordinates.
            cameraTarget.X = cameraPos.X;
            cameraTarget.Y = cameraPos.Y;
            // Parallax transformation; assume all 'stars' are a million miles away and at 0,0 for normalization
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, -Vector3.UnitY);
            // scale is the game zoom; 1/scale is added to every piece's depth before projection,
            // so scale 0.5 pushes each piece 2 units further away.
            scaler.Z = 1 / scale; // Scale should control apparent distance)
            for (int i = 0; i < SimpleParallaxObjectField.numObj; i++)
            {
                Vector3 near = SCREEN_MANAGER.Device.Viewport.Project(
                                layers[i] + scaler,
                                project, view, Matrix.Identity);
                drawPoses[i].X = near.X;
                distCheck.X = near.X;
                drawPoses[i].Y = near.Y;
                distCheck.Y = near.Y;

                // The culling threshold is twice the center's length. On a 1280x720 screen the
                // center is (640, 360) with length about 734, so pieces beyond about 1469 pixels
                // from it are respawned.
                if (Vector2.Distance(distCheck, screenCenter) > 2 * screenCenter.Length())
                {
                    // This object is now too far from the projected center (more than twice the center's length) and is culled
                    // We respawn it at a random angle around the screen center
                    double angle = rand.NextDouble() * (float)Math.PI * 2;
                    // The new point lies on an ellipse with semi-axes twice the center's
                    // coordinates, at most 1280 pixels from the center in that example. It is
                    // therefore inside the threshold and is not culled again straight away, though
                    // drawPoses keeps the old position until the next Update.
                    near.X = screenCenter.X + (float)Math.Cos(angle) * 2 * screenCenter.X;
                    near.Y = screenCenter.Y + (float)Math.Sin(angle) * 2 * screenCenter.Y;

                    // near still holds the projected depth, so Unproject gives the chosen screen
                    // point at the piece's own depth; only X and Y are written back, keeping its Z.
                    near = SCREEN_MANAGER.Device.Viewport.Unproject(
                                near,
                                project, view, Matrix.Identity);
                    layers[i].X = near.X;
                    layers[i].Y = near.Y;
                }
            }
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            // The backdrop is drawn first in immediate mode, so every piece drawn after it sits on
            // top.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            batch.Draw(backdrop, rect, source, Color.White);

            //drawing color done here instead of in starfield.draw because we have player specific nebula color
            Color modColor = PLAYER.currentSession.lightColor;
            //scale down to 1/4 to fit with overall game art colors
            modColor.R = (byte)(modColor.R / 4);
            modColor.G = (byte)(modColor.G / 4);
            modColor.B = (byte)(modColor.B / 4);

            // Color is a struct, so dividing the copy's channels by 4 (200 becomes 50) leaves the
            // session's light color unchanged. Walking from the last index down draws the deepest
            // pieces first, so nearer, larger ones overlap them.
            for (int i = SimpleParallaxObjectField.numObj - 1; i >= 0; i--)
            {
                // Pieces deeper than 90000 belong to this under-pass and the rest to draw, so each
                // piece is painted by exactly one of the two passes.
                if (layers[i].Z > 90000)
                {
                    // Sprites rotate about their top-left corner because the origin is
                    // Vector2.Zero. The scale shrinks with depth; Z 10000 with furthest 50000
                    // gives 0.2.
                    batch.Draw(junk[artIndexes[i]], drawPoses[i], null, modColor, rotations[i],
                        Vector2.Zero, (furthest - layers[i].Z) / (200000f), SpriteEffects.None, 1f);
                }
            }
            batch.End();
        }

        /// <summary>
        /// cameraPos, scale and view are not read here; positions come from the last Update.
        /// </summary>
        public override void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
            //drawing color done here instead of in starfield.draw because we have player specific nebula color
            Color modColor = PLAYER.currentSession.lightColor;
            //scale down to 1/4 to fit with overall game art colors
            modColor.R = (byte)(modColor.R / 4);
            modColor.G = (byte)(modColor.G / 4);
            modColor.B = (byte)(modColor.B / 4);
            
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                for (int i = SimpleParallaxObjectField.numObj - 1; i >= 0; i--)
                {
                    if (layers[i].Z <= 90000)
                    {
                        batch.Draw(junk[artIndexes[i]], drawPoses[i], null, modColor, rotations[i],
                            Vector2.Zero, (furthest - layers[i].Z) / (200000f), SpriteEffects.None, 1f);
                    }
                }
                batch.End();
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, Vector2 screenCenter, float scale, Rectangle view)
        {

        }
    }
}
