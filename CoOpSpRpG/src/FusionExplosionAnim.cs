/*
 * A three-second fusion blast at a fixed point. On its first step it fires a shockwave particle
 * and queues an ExpandingHurtRing; it bids a light for the first 2.1 seconds and hides itself when
 * the timer reaches duration. drawAdd draws a tinted flash and a white flash whose size and
 * brightness follow ToolBox.spikeFunction of phase, which runs from 0 to 1 over the duration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class FusionExplosionAnim : Animation
    {
        private float timer = 0;
        private Color color = new Color(255, 120, 32);
        Vector2 drawSpot;
        Vector3 position3;
        Vector2 position;
        float phase;
        Rectangle sourceFlash = new Rectangle(384, 128, 128, 128);
        Vector2 origin = new Vector2(64, 64);
        bool fired = false;
        const float duration = 3f;

        public FusionExplosionAnim(Vector2 position)
        {
            this.position3 = new Vector3(position.X, position.Y, 0);
            this.position = position;
            this.visible = true;
            this.drawSpot = position;
            timer = 0;

        }
        public override void step(float elapsed, BattleSession session)
        {
            this.timer += elapsed;
            phase = timer / duration;
            float quickTime = 2.1f;
            float quickPhase = timer / quickTime;
            if (!fired)
            {
                PARTICLE.shockSystems[0].AddParticle(
                    new Vector3(this.position.X, this.position.Y, 0), new Color(255, 0, 0, 0), new Color(150, 85, 25, 25),
                    new Vector4(1f, .25f, .9f, 1.2f), new Vector4(.85f, .65f, .92f, .95f), new Color(255, 166, 75), new Color(255, 120, 32), new Color(3, 4, 0, 0),
                    new Vector4(1.6f, .015f, .3f, .012f), new Vector2(1.85f, 0), .45f, .50f, new Vector2(-.05f, -.075f), new Vector2(0, 300f)
                   );

                ExpandingHurtRing ring = new ExpandingHurtRing(220, 100f, 70);
                ring.position = this.position;
                ring.source = 0;
                // The ring goes into the session's newAnims queue rather than the animations list,
                // with source set to 0 before queuing.
                session.newAnims.Enqueue(ring);
                fired = true;
            }

            if (timer <= quickTime)
            {
                // The first component stays at 1.8 until quickPhase reaches 2/3 (1.4 s), then
                // falls to 0 at 2.1 s, while the second grows as quickPhase × 600; at 1.75 s
                // quickPhase is .833, giving 1.8 × .5 = .9 and 500.
                LIGHTBAG.bid(position, color, new Vector2(1.8f * Math.Min((1f - quickPhase) * 3, 1f), quickPhase * 600));
            }


            if (timer >= duration)
            {
                this.visible = false;
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (visible)
            {
                sourceFlash = new Rectangle(128, 128, 128, 128);

                // Skipped until a step has run, since phase starts at 0.
                if (phase > 0)
                {
                    batch.Draw(
                        SCREEN_MANAGER.GameArt[138],
                        new Vector2(position.X, position.Y),
                        sourceFlash,
                        color * ToolBox.spikeFunction(phase),
                       0,
                        origin,
                        ToolBox.spikeFunction(phase) * 5.2f,
                       SpriteEffects.None,
                        1f

                        );
                    batch.Draw(
                         SCREEN_MANAGER.GameArt[138],
                         new Vector2(position.X, position.Y),
                         sourceFlash,
                         Color.White * ToolBox.spikeFunction(phase),
                        0,
                         origin,
                         ToolBox.spikeFunction(phase) * 4.8f,
                        SpriteEffects.None,
                         1f

                         );
                }
            }
        }
    }
}
