/*
 * Draws a jittering ghost of a ship. It points the shared spriteBasic effect at a mask texture and
 * its distort technique, then draws the ship's top art three times with translucent cyan tints at
 * small pseudo-random offsets. Finally it flushes the batch and returns the effect to its pixel
 * technique. The offsets depend only on time, so no state is kept between calls. DataSyncToken
 * only holds a passes count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    // contains stateless animation functions which defer to singletons to make decisions.
    public class STATELESS_ANIMS
    {
        public static void Distort(Ship ship, SpriteBatch spritebatch, float time)
        {
            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.GameArt[163]);

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["DistortEffectExterior"];
            // shipPos receives the size of the top texture, not the ship's world position.
            SCREEN_MANAGER.spriteBasic.Parameters["shipPos"].SetValue(
                new Vector2(ship.top.Width, ship.top.Height));
            // Time is multiplied by 10 and floored, so the offsets change ten times a second. The
            // +0.5 and +3.13 shifts move the layers onto different steps: time 1.23 gives 12, 12
            // and 15.
            float fract = (float)Math.Floor(time * 10);
            float fract2 = (float)Math.Floor(time * 10 + 0.5f);
            float fract3 = (float)Math.Floor(time * 10 + 3.13f);
            float dX = RANDOM.pseudoRandom(new Vector2(fract, fract * 0.35f));
            float dY = RANDOM.pseudoRandom(new Vector2(fract * 0.156f, fract * 0.75f));

            float dX2 = RANDOM.pseudoRandom(new Vector2(fract2, fract2 * 0.25f));
            float dY2 = RANDOM.pseudoRandom(new Vector2(fract2 * 0.76f, fract2 * 0.35f));

            float dX3 = RANDOM.pseudoRandom(new Vector2(fract3, fract3 * 0.245f));
            float dY3 = RANDOM.pseudoRandom(new Vector2(fract3 * 0.236f, fract3 * 0.315f));

            spritebatch.Draw(ship.top, ship.position + new Vector2(dX * 7, dY * 7),
                null, new Color(197, 250, 255, 110), ship.rotationAngle, ship.artOrigin, 1f, SpriteEffects.None, 1f);
            spritebatch.Draw(ship.top, ship.position + new Vector2(dX2 * 9, dY2 * 9),
                null, new Color(180, 250, 255, 50), ship.rotationAngle, ship.artOrigin, 1f, SpriteEffects.None, 1f);
            spritebatch.Draw(ship.top, ship.position + new Vector2(dX2 * 5, dY3 * 5),
                null, new Color(150, 250, 255, 50), ship.rotationAngle, ship.artOrigin, 1f, SpriteEffects.None, 1f);


            // The flush comes before the technique is restored, so the three queued copies are
            // drawn with the distort technique rather than the pixel one.
            spritebatch.ForceFlush();
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
        }

    }

    public class DataSyncToken
    {
        public int passes;
    }
}
