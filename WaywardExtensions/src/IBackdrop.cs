using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
    /// <summary>
    /// Interface for backdrop extensions. Backdrops are used for sector backdrops.
    /// </summary>
    public interface BackdropExt
    {
        /// <summary>
        /// Called upon first load of this specific backdrop.
        /// </summary>
        /// <param name="finder">Texture2D finder.</param>
        /// <param name="color">Hadron color of the backdrop.</param>
        void onFirstLoad(Color color, GraphicsDevice device, TextureFinder finder);

        /// <summary>
        /// Called whenever the rendering quality is changed.
        /// </summary>
        /// <param name="quality">New Rendering quality</param>
        void onPrepare(BackdropRenderQuality quality);

        /// <summary>
        /// Called upon game exit.
        /// </summary>
        void onShutdown();

        /// <summary>
        /// Called upon attempting to load a new backdrop instance.
        /// </summary>
        /// <param name="density">Star density of the attempted instance.</param>
        /// <param name="noiseSample">Noise map noise value at this position.</param>
        BackdropInstance getInstance(byte density, float noiseSample);

        /// <summary>
        /// Called whenever the game window resizes.
        /// </summary>
        void resize();

        /// <summary>
        /// Returns the layer 0's source texture only. This is used for rendering the playmap.
        /// </summary>
        /// <returns>Backdrop Layer 0 backdrop texture.</returns>
        Texture2D returnLayerZero();

        /// <summary>
        /// Called upon drawing an individual layer 0.
        /// </summary>
        /// <param name="backdropTarget">Target render target (not set, do it yourself.)</param>
        /// <param name="rtNebulaNormal">Nebula normal target (resize accordingly.)</param>
        /// <param name="rtNebulaDepth">Nebula depth target (resize accordingly.)</param>
        /// <param name="rtNebulaMeta">Nebula meta target (resize accordingly.)</param>
        /// <param name="rtNebulaStars">Nebula stars target.</param>
        /// <param name="instance">Layer 0 backdrop instance.</param>
        /// <param name="batch">SpriteBatch object (MAKE SURE TO LEAVE ALONE OR YOU WILL IMPOSE DRAW ORDER PROBLEMS.)</param>
        /// <param name="isCurrent">Is our sector the current sector?</param>
        /// <param name="value">Miscillaneous settings for this backdrop instance.</param>
        /// <param name="cameraPos">[0] is the absolute camera position, [1] is the target camera position.</param>
        /// <param name="lightColor">Light color of our sector.</param>
        /// <param name="ambLightColor">Ambient light color of our sector.</param>
        /// <param name="lightIntensity">Light intensity of our sector.</param>
        /// <param name="lightDirection">Light direction of our sector.</param>
        /// <param name="cloudsColor">Clouds color [XYZ] (unused) and strength [W].</param>
        Vector4 drawLayer0(RenderTarget2D backdropTarget, RenderTarget2D rtNebulaNormal, RenderTarget2D rtNebulaDepth, RenderTarget2D rtNebulaMeta, RenderTarget2D rtNebulaStars, int index, BackdropInstance[] instance, SpriteBatch batch, bool isCurrent, float[] value, Vector3[] cameraPos, Point[] gridPositions, Color lightColor, Color ambLightColor, float lightIntensity, Vector3 lightDirection, ref Vector4 cloudsColor);

        /// <summary>
        /// Called upon drawing an individual layer 1.
        /// </summary>
        /// <param name="target">Target render target (not set, do it yourself.)</param>
        /// <param name="instance">Layer 1 backdrop instance.</param>
        /// <param name="batch">SpriteBatch object (MAKE SURE TO LEAVE ALONE OR YOU WILL IMPOSE DRAW ORDER PROBLEMS.)</param>
        /// <param name="isCurrent">Is our sector the current sector?</param>
        /// <param name="value">Miscillaneous settings for this backdrop instance.</param>
        /// <param name="cameraPos">[0] is the absolute camera position, [1] is the target camera position.</param>
        /// <param name="lightColor">Light color of our sector.</param>
        /// <param name="ambLightColor">Ambient light color of our sector.</param>
        /// <param name="lightIntensity">Light intensity of our sector.</param>
        /// <param name="lightDirection">Light direction of our sector.</param>
        void drawLayer1(RenderTarget2D target, int index, BackdropInstance[] instance, SpriteBatch batch, bool isCurrent, float[] value, Vector3[] cameraPos, Color lightColor, Color ambLightColor, float lightIntensity, Vector3 lightDirection);

    }

    /// <summary>
    /// Interface for backdrop instances, which are similar to preset instances but lack the inherent chance for null-rendering, and are drawn in the background.
    /// </summary>
    public interface BackdropInstance
    {
        /// <summary>
        /// Fetches the backdrop color.
        /// </summary>
        /// <returns>Scavenger Hadron color key.</returns>
        Color getKey();

        /// <summary>
        /// Called upon updating of backdrop instance.
        /// </summary>
        /// <param name="time">Current game time.</param>
        void update(GameTime time);
    }
}
