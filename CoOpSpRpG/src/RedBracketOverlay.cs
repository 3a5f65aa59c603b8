/*
 * Draws four copies of one bracket sprite at the top, right, bottom and left points of a target,
 * each turned a further quarter turn. Spans that are too short are widened first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CoOpSpRpG
{
    public class RedBracketOverlay
    {
        private Vector2 origin;
        private const float offset = 44.5f;
        private int twiceBracketWidth;

        public RedBracketOverlay()
        {
            origin = new Vector2((float)SCREEN_MANAGER.MenuArt[249].Width / 2, 0);
            // The minimum span is sprite 249's width plus twice sprite 250's width.
            twiceBracketWidth = SCREEN_MANAGER.MenuArt[249].Width + (SCREEN_MANAGER.MenuArt[250].Width * 2);
        }

        public void draw(Vector2 left, Vector2 right, Vector2 top, Vector2 bot, SpriteBatch batch,Color uiAlpha)
        {
            float height = Vector2.Distance(top, bot);
            float width = Vector2.Distance(left, right);
            // A span shorter than the minimum is pushed out by half the shortfall on each side.
            // With a minimum of 60 and a width of 40, left.X drops by 10 and right.X rises by 10,
            // giving 60.
            if (width < twiceBracketWidth)
            {
                float diff = twiceBracketWidth - width;
                diff /= 2;
                left.X -= diff;
                right.X += diff;
            }

            if (height < twiceBracketWidth)
            {
                float diff = twiceBracketWidth - height;
                diff /= 2;
                top.Y -= diff;
                bot.Y += diff;
            }

            // The origin is the sprite's top-centre, so each rotation (0, π/2, π, -π/2) swings the
            // sprite about its point.
            batch.Draw(SCREEN_MANAGER.MenuArt[249], top, null, uiAlpha, 0f, origin, 1f, SpriteEffects.None, 0);
            batch.Draw(SCREEN_MANAGER.MenuArt[249], right, null, uiAlpha, (float)Math.PI/2, origin, 1f, SpriteEffects.None, 0);
            batch.Draw(SCREEN_MANAGER.MenuArt[249], bot, null, uiAlpha, (float)Math.PI, origin, 1f, SpriteEffects.None, 0);
            batch.Draw(SCREEN_MANAGER.MenuArt[249], left, null, uiAlpha, -(float)Math.PI / 2, origin, 1f, SpriteEffects.None, 0);
            

        }



    }
}
