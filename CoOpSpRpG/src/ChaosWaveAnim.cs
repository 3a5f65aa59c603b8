using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

using CoOpSpRpG;
using WaywardExtensions;



namespace CoOpSpRpG
{
    /// <summary>
    /// Pushes a bullet sideways along a sine wave around its straight path and lays a linked trail
    /// behind it. Amplitude, frequency and side are chosen per instance.
    /// </summary>
    public class ChaosWaveAnim : BulletPointAnim
    {

        private CotrailSystem trailRef; //reference to the TrailSystem used
        private bool fired;
        private TrailItem itemRef;
        private float trailWidth;

        private float timer;
        private float Yoffest;

        private Color color;

        private float startFrequency = 8f;
        private float frequency = 8f;
        private float amplitude = 25f;
        private float maxAplitude = 25f;

        private float direction = 1f;

        public ChaosWaveAnim(CotrailSystem system, float width, Color color)
        {
            trailRef = system;
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = width;
            this.color = color;
            prevID = -1;

            // Scales the 25 unit amplitude cap by 0.8 to 1.2, so the cap ends up between 20 and 30
            // units.
            maxAplitude *= (float)RANDOM.getRandomNumber(0.8, 1.2);
            startFrequency = (float)RANDOM.getRandomNumber(0.8, 1.2) * 8f;

            frequency = startFrequency;

            // Picks which side the wave starts on, so bolts from one volley do not all bend the
            // same way.
            if (RANDOM.getRandomNumber(0, 1) > 0.5)
            {
                direction = 1;
            }
            else
            {
                direction = -1;
            }
        }

        /// <summary>
        /// internal keeping track for trail
        /// </summary>
        Vector2 lastOffset = Vector2.Zero;
        int prevID = -1;

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession) return; //Dont need to do any computations on shit thats not getting rendered

            //Explanation of This:
            //We need to offset the bullet from its current position in a perpindicular way to its travel
            //we start off by getting the normalized direction it is traveling in
            Vector2 normalizedDirection = Vector2.Normalize(bullet.velocity);

            // While frequency equals startFrequency this stays at 25. If frequency were raised to
            // twice startFrequency it would fall to 12.5, which keeps the wave's slope about the
            // same.
            amplitude = startFrequency / frequency * 25f;

            timer += elapsed;

            // Leaves the first 0.01 seconds unwaved, and subtracting 0.01 makes the sine start
            // from zero so the bolt does not jump sideways.
            if (timer > 0.01f)
            {
                //the offset will be + or - 1 as determined by the sin wave         
                Yoffest = (float)Math.Sin((timer - 0.01f) * frequency) * direction;

                //Now that we have a way to modulate the turret perpindicular to its path, we need to actually
                //create that perpindicular vector. To do that we: Normalize the normalized velocity by the direction it is pointing in
                //realize we now have a 2D coordinate representing the Up/down

                //And in order to get the offset vector we need, we rotate that resulting coordinate 90 degrees // switch w/h, negate x axis
                //This gives us the opposite direction. The project offest from that by the sin torque/amplitude

                var offsetVector = new Vector2(normalizedDirection.Y, -normalizedDirection.X) * Yoffest * amplitude;

                //Finally, remove the last made offset value and replace it with the new one
                bullet.position += -lastOffset + offsetVector;
                // Only the change in offset is applied each frame, so the bullet's own travel is
                // never pulled off its base line.
                lastOffset = offsetVector;
            }

            if (visible == true)
            {
                //Trail emit second point
                if (!fired)
                {
                    // The speed is changed once, on the first visible frame, before the trail
                    // starts, so later frames keep the same speed.
                    bullet.velocity *= (float)RANDOM.getRandomNumber(0.8f, 1.2f);
                    // The first point starts a new trail, and each later point links to the ID
                    // returned here.
                    prevID = trailRef.addParticle(bullet.lastPos, Vector2.Normalize(bullet.velocity), trailWidth, color, color);
                    fired = true;
                }
                else
                {
                    prevID = trailRef.addParticle(bullet.lastPos, Vector2.Normalize(bullet.velocity), trailWidth, prevID, color, color);
                }
            }
        }

        public override void shutDown(Vector2 lastPos, bool hit)
        {
            if (trailRef != null && prevID != -1)
            {
                // Closes the trail at the final position with zero direction before the ID is
                // cleared.
                trailRef.addParticle(lastPos, Vector2.Zero, trailWidth, prevID, color, color);
            }
            visible = false;
            // Resets the wave and trail state so a reused instance starts over, ending with
            // frequency 8 and amplitude 25.
            prevID = -1;
            timer = 0;

            lastOffset = Vector2.Zero;
            base.shutDown(lastPos, hit);

            frequency = 8f;
            amplitude = 25;
        }
    }



}
