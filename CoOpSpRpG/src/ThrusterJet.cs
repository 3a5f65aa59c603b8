using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// The flame of one thruster nozzle. Its exhaust points along angle in ship space (0 up, pi/2
    /// right), so it pushes the ship the other way; fire lights it at full strength and it fades
    /// out within a fraction of a second unless fired again.
    /// </summary>
    public class ThrusterJet : Animation
    {
        const float fadeRate = 8f;

        Ship ship;
        /// <summary>
        /// The nozzle's position in ship art pixels.
        /// </summary>
        public Vector2 offset;
        float angle;
        Texture2D art;
        float intensity;
        Vector2 position;

        /// <summary>
        /// jetTile is the nozzle's tile on the ship grid; artIndex is the flame's GameArt slot.
        /// </summary>
        public ThrusterJet(int location, Ship ship, Vector2 jetTile, float angle, int artIndex)
        {
            this.ship = ship;
            this.angle = angle;
            offset = (jetTile + new Vector2(0.5f)) * 16;
            if (CONFIG.rendering)
            {
                art = SCREEN_MANAGER.GameArt[artIndex];
            }
        }

        /// <summary>
        /// Whether the flame is showing.
        /// </summary>
        public bool animate
        {
            get { return intensity > 0; }
        }

        public void fire()
        {
            intensity = 1;
        }

        /// <summary>
        /// Whether this jet's push has a part along direction (a world-space vector).
        /// </summary>
        public bool canPush(Vector2 direction)
        {
            float worldAngle = ship.rotationAngle + angle;
            Vector2 push = -new Vector2((float)Math.Sin(worldAngle), -(float)Math.Cos(worldAngle));
            return Vector2.Dot(push, direction) > 0;
        }

        public override void step(float elapsed, BattleSession session)
        {
            intensity = Math.Max(0, intensity - elapsed * fadeRate);
            position = Vector2.Transform(offset - ship.artOrigin, Matrix.CreateRotationZ(ship.rotationAngle)) + ship.position;
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (intensity > 0 && art != null)
            {
                batch.Draw(art, position, null, Color.White * intensity, ship.rotationAngle + angle,
                    new Vector2(art.Width / 2f, art.Height), 1f, SpriteEffects.None, 0);
            }
        }
    }
}
