/*
 * A mine canister that, on Detonate, adds a FusionExplosionAnim at its position to the session's
 * animations and then hides itself, clearing its fired flag and explosion timer. drawAdd draws a
 * red flash sized by the inherited flashScale, plus the ETAtimer text at targetPos.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FusionCanisterAnim : MineCanisterAnim
    {
        float explosionTimer = 0;
        float flashPhase = 0;
        Color color = new Color(255, 120, 32);
        Rectangle sourceFlash = new Rectangle(384, 128, 128, 128);
        Vector2 origin = new Vector2(64, 64);
        bool fired = false;
        float explosionDuration = 3f;
        public FusionCanisterAnim(float maxRange, float minRange, float maxDivergence)
            : base(maxRange, minRange, maxDivergence)
        {

        }
        private void Reset()
        {
            this.visible = false;
            this.fired = false;
            this.explosionTimer = 0;
        }

        public override void Detonate(BattleSession session, Bullet bullet)
        {
            FusionExplosionAnim explosion = new FusionExplosionAnim(this.position);

            session.animations.Add(explosion);

            // Reset runs after the explosion is built; Vector2 is a struct, so the explosion
            // already holds its own copy of the position.
            this.Reset();
        }
        public override void drawAdd(SpriteBatch batch)
        {
                // Locals with the same values as the fields are used here.
                Rectangle sourceFlash = new Rectangle(384, 128, 128, 128);
                Vector2 origin = new Vector2(64,64);

                batch.Draw(
                    SCREEN_MANAGER.GameArt[138],
                    new Vector2(position.X, position.Y),
                    sourceFlash,
                    new Color(255, 50, 50),
                    0,
                    origin,
                    1f * flashScale,
                    SpriteEffects.None,
                    1
                    
                    );
            
                batch.DrawString(SCREEN_MANAGER.FF14, ETAtimer, targetPos, guiColor);
        }
    }
}
