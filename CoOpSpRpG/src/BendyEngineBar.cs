using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace CoOpSpRpG
{
    /// <summary>
    /// A weirdly-angled green bar used for engine fuel guages.
    /// </summary>
    class BendyEngineBar
    {
        private Rectangle source;
        private Vector2 offSet;
        public Vector2 position;

        /// <summary>
        /// Constructs a BendyEngineBar.
        /// </summary>
        public BendyEngineBar()
        {
            // Starts empty: the source begins at the right edge with zero width.
            source = new Rectangle(SCREEN_MANAGER.MenuArt[98].Width, 0, 0, SCREEN_MANAGER.MenuArt[98].Height);
            offSet = Vector2.Zero;
        }

        /// <summary>
        /// Displays a visual representation of the fuel levels.
        /// </summary>
        /// <param name="progress">The percent of fuel (between 0 and 1) to display.</param>
        public void animate(float progress)
        {
            if (progress < 0)
                progress = 0;
            if (progress > 1)
                progress = 1;
            // Shows the right-hand share of the art. Example: 100 wide at progress 0.3 gives X 70
            // and width 30.
            source.X = (int)((SCREEN_MANAGER.MenuArt[98].Width) * (1 - progress));
            source.Width = (SCREEN_MANAGER.MenuArt[98].Width) - source.X;
            // Offsets the draw by the uncovered amount so the visible slice stays in place on
            // screen.
            offSet.X = SCREEN_MANAGER.MenuArt[98].Width - source.Width;
        }

        /// <summary>
        /// Draws the fuel gauge to screen.
        /// </summary>
        /// <param name="batch">The SpriteBatch to use to draw.</param>
        /// <param name="color">The color to draw the gauge.</param>
        public void draw(SpriteBatch batch, Color color)
        {
            // The offset is multiplied by uiScale because the sprite itself is drawn scaled.
            batch.Draw(SCREEN_MANAGER.MenuArt[98], position + offSet*CONFIG.uiScale, source, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A weirdy-angled red and blue bar for engine speed guages.
    /// </summary>
    public class BendySpeedBar
    {
        public Vector2 position;

        private float blueValue, redValue;

        /// <summary>
        /// Blue is the current speed as a share of the unreduced maximum; red is how much the
        /// maximum has been cut.
        /// </summary>
        public void reportValues(float currentSpeed, float currentMaxSpeed, float nonDebuffMaxSpeed)
        {
            // Computed before the zero check, so a zero nonDebuffMaxSpeed makes blueValue infinite
            // or NaN.
            blueValue = (currentSpeed / nonDebuffMaxSpeed);
            if (currentMaxSpeed == 0 || nonDebuffMaxSpeed == 0)
            {
                // A zero maximum shows the reduction bar full.
                redValue = 1;
            }
            else if (currentMaxSpeed > nonDebuffMaxSpeed)
            {
                redValue = 0;
            }
            else
                redValue = 1-(currentMaxSpeed / nonDebuffMaxSpeed);
            
        }

        /// <summary>
        /// Each bar needs its own Begin and End because the shader parameters are fixed per batch;
        /// this must not be called inside an open batch.
        /// </summary>
        public void draw(SpriteBatch batch, Color color)
        {
            SCREEN_MANAGER.gaugeTexture.SetValue(SCREEN_MANAGER.MenuArt[102]);
            SCREEN_MANAGER.gaugeValue.SetValue(redValue);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.nonLinearGauge, null);
            batch.Draw(SCREEN_MANAGER.MenuArt[109], position, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.End();
            SCREEN_MANAGER.gaugeTexture.SetValue(SCREEN_MANAGER.MenuArt[101]);
            SCREEN_MANAGER.gaugeValue.SetValue(blueValue);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.nonLinearGauge, null);
            batch.Draw(SCREEN_MANAGER.MenuArt[110], position, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.End();
        }
    }
}
