using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// The star of the menu backdrop: its turning surface is drawn into a texture of its own
    /// (drawSurface), then placed in the scene as a 3D quad inside a larger corona (draw).
    /// </summary>
    public class Star
    {
        const int surfaceSize = 512;

        GraphicsDevice device;
        Vector3 position;
        float intensity;
        float surfaceScale;
        float radius;
        float coronaRadius;
        float rotationSpeed;
        float time;
        RenderTarget2D surfaceRT;
        Texture2D surfaceArt;
        Texture2D coronaArt;

        public Star(Vector3 position, float intensity, float surfaceScale, float radius, float coronaRadius, float rotationSpeed, GraphicsDevice device)
        {
            this.device = device;
            this.position = position;
            this.intensity = intensity;
            this.surfaceScale = surfaceScale;
            this.radius = radius;
            this.coronaRadius = coronaRadius;
            this.rotationSpeed = rotationSpeed;
            surfaceRT = new RenderTarget2D(device, surfaceSize, surfaceSize);
            surfaceArt = SCREEN_MANAGER.Content.Load<Texture2D>("StarSurface");
            coronaArt = SCREEN_MANAGER.Content.Load<Texture2D>("StarCorona");
        }

        /// <summary>
        /// time is the backdrop's running star clock; the scene's own view and projection are
        /// already on the shader that draw uses.
        /// </summary>
        public void update(float time, Matrix view, Matrix projection)
        {
            this.time = time;
        }

        public void updateView(Vector2 viewportSize)
        {
        }

        /// <summary>
        /// Renders the surface, scrolled by the star's turning, into the star's own texture.
        /// </summary>
        public void drawSurface(SpriteBatch batch)
        {
            device.SetRenderTarget(surfaceRT);
            device.Clear(Color.Transparent);
            int scroll = (int)(time * rotationSpeed * surfaceScale);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null);
            batch.Draw(surfaceArt, new Rectangle(0, 0, surfaceSize, surfaceSize),
                new Rectangle(scroll, 0, surfaceArt.Width, surfaceArt.Height), Color.White * intensity);
            batch.End();
            device.SetRenderTarget(null);
        }

        /// <summary>
        /// Places the corona and the surface into target with the backdrop's quad shader.
        /// </summary>
        public void draw(RenderTarget2D target, QuadBatch quadBatch)
        {
            device.SetRenderTarget(target);
            device.BlendState = BlendState.Additive;
            quadBatch.Begin(SCREEN_MANAGER.asteroidShader);
            quadBatch.Draw(coronaArt, position, Color.White * intensity, 0, coronaRadius * 2 / coronaArt.Width);
            quadBatch.Draw(surfaceRT, position, Color.White, 0, radius * 2 / surfaceSize);
            quadBatch.End();
        }

        public void dispose()
        {
            surfaceRT.Dispose();
        }
    }
}
