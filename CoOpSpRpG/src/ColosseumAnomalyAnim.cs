/*
 * An animation pinned to the position it is built with, visible from construction; step only adds
 * each frame's elapsed seconds to timer, and both draw passes draw nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CoOpSpRpG;
using WaywardExtensions;

using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
    public class ColosseumAnomalyAnim : Animation
    {

        float timer = 0;

        private Vector2 drawSpot;

        private float spawnTimer = 0;
        private float phase = 0;
        private float overallPhase = 0;
        private const float duration = 4.3f;
        private const float phase1Duration = 3f;

        private float centerPhase = 0f;

        private float pulseTimer = 0f;
        private float pulseDuration = 0.1f;
        private bool phase2Impulsefired;
        private bool phase1finished;

        private float spawnTimer2 = 0;

        Rectangle sourceFlash = new Rectangle(128, 0, 128, 128);
        Vector2 oorigin = new Vector2(128 / 2, 128 / 2);

        float phase2Duration = 0.35f;
        float phase2Start = 3.95f;
        float phase2 = 2f;

        float boundRadius = 20;


        /// <summary>
        /// Zeroes phase2, timer and pulseTimer, so a new instance starts from 0 even though
        /// phase2's field initialiser is 2.
        /// </summary>
        public ColosseumAnomalyAnim(Vector2 position)
        {
            this.visible = true;
            this.drawSpot = position;
            this.phase2 = 0;
            this.timer = 0;
            this.pulseTimer = 0;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // The clock grows by each frame's elapsed seconds with no cap or reset.
            timer += elapsed;
        }


        public override void draw(SpriteBatch batch)
        {
        }

        public override void drawAdd(SpriteBatch batch)
        {
        }
    }
}
