using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ShockWaveAnim : Animation
    {
        #region Data

        //Position that the shockwave is rendered at. 
        private Vector2 position;

        //The texture for the wave
        private Texture2D waveArt;

        //Origin point for the wave texture. Should be center. 
        private Vector2 origin;

        //Draw color for the wave
        private Color waveColor;

        //Scale factor to grow the wave overtime
        private float waveScale;

        //Pixel radius of the wave
        private float waveRadius;

        //PIxel speed of the wave
        private float waveSpeed;

        //Timer to track various animation stages
        private float stageTimer;

        //Duration of the first stage of the animation
        private float stageDuration1;

        //Duration of the second stage of the animation
        private float stageDuration2;

        //Index value to indicate what stage we are in
        private int animIndex;

        #endregion

        public ShockWaveAnim(float size, Vector2 pos, Microsoft.Xna.Framework.Point g, bool hasImpulse = false)
        {
            position = pos;

            grid = g;

            visible = true;

            waveSpeed = 480f;

            waveColor = Color.White;
            waveRadius = 1f;

            // For size 1 the impulse is 64 with distance 12000; both grow linearly with size.
            float speed1 = 64 * size;
            float dist2 = 100 * 120 * size;

            waveArt = SCREEN_MANAGER.AnimSheets[(int)CoOpSpRpG.AnimSheet.Shockwave_256];

            origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);

            animIndex = 0;

            stageTimer = 0;
            stageDuration1 = 0.5f * size;
            stageDuration2 = 0.5f * size;

            if (hasImpulse)
            {
                // The impulse fires only when the wave is on the local player's grid, so other
                // grids get the picture without the push.
                if (g == PLAYER.currentSession.grid)
                {
                    PLAYER.currentSession.doImpulse(speed1, dist2, position, grid);
                }
            }
        }

        public override void step(float elapsed, BattleSession session)
        {
            switch (animIndex)
            {

                case 0:

                    stageTimer += elapsed;

                    // The stage switches before the ratio is taken, so on that frame the alpha is
                    // computed from 0.
                    if (stageTimer > stageDuration1)
                    {
                        stageTimer = 0;

                        animIndex++;
                    }

                    float timerVal1 = stageTimer / stageDuration1;

                    waveRadius += waveSpeed * elapsed;
                    // Scale makes the drawn diameter equal 2 * radius; with a 256 px texture and
                    // radius 128 the scale is 1.
                    waveScale = (2 * waveRadius) / waveArt.Width;

                    // Alpha falls from 100 to 50 in stage one, then from 50 to 0 in stage two.
                    waveColor.A = (byte)(100 - (50 * timerVal1));

                    break;

                case 1:

                    stageTimer += elapsed;

                    if (stageTimer > stageDuration2)
                    {
                        visible = false;
                        return;
                    }

                    float timerVal2 = stageTimer / stageDuration2;
                    float timerVal2_inv = 1 - timerVal2;

                    waveRadius += waveSpeed * elapsed;
                    waveScale = (2 * waveRadius) / waveArt.Width;

                    waveColor.A = (byte)(50 * timerVal2_inv);

                    break;
            }

        }

        public override void drawAdd(SpriteBatch batch)
        {
            batch.Draw(waveArt, position, null, waveColor, 0, origin, waveScale, SpriteEffects.None, 0.1f);
        }
    }
}
