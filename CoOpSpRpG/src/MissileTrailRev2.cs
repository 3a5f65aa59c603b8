/*
 * Missile trail and thrust-flame effect. The constructor or reset picks a per-type look: thrust
 * sprite, its pivot and scale, trail width, start and end colours, and offset behind the missile.
 * Each create call records position and rotation and, when thrusting, adds one particle to the
 * first cotrail system. Each particle is linked to the previous one through prevID until
 * resetCotrail starts a new chain. drawAdd draws the thrust sprite once per thrusting create.
 * configure builds one 3-pixel-wide segment from currentStart to an end point and reports whether
 * the segment bends or stretches too far.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class MissileTrailRev2 : Animation
    {
        /// <summary>
        /// Static queue shared by every instance of the class.
        /// </summary>
        public static Queue<MissileTrailRev2> storage = new Queue<MissileTrailRev2>();
        /// <summary>
        /// Static segment texture; configure compares segment heights with its Height, so it must
        /// be assigned before configure runs.
        /// </summary>
        public static Texture2D art;
        Texture2D thrustArt;
        Vector2 thrustOffset, position;

        Vector2[] positions;
        Rectangle[] segments;
        Vector2[] origins;
        float[] rotations;
        byte[] alphas;
        bool[] vis;

        Vector2 register;
        Vector2 currentStart;
        Color drawColor, trailStarCol, trailEndCol;
        float previousRot, currentRot;
        float trailWidth;
        static float rotBendMax = 0.8f;
        float timer;
        float thurstScale = 0.3f;
        float trailOffset = 1f;
        bool maintain;
        bool thrust;
        int activeIndex;
        /// <summary>
        /// Particle ID of the last cotrail point; -1 means the next thrusting create starts a new
        /// chain.
        /// </summary>
        int prevID = -1;

        public MissileTrailRev2(int type)
        {
            drawColor = new Color(202, 255, 254, 255);
            // Types 0 to 6 are handled here. Any other value leaves thrustArt null and keeps the
            // field defaults.
            switch(type)
            {
                case(0):
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 20;
                    trailStarCol = new Color(0.65f, 0.85f, 1f);
                    trailEndCol = new Color(0.65f, 0.85f, 1f);
                    thurstScale = 0.3f;
                    break;
                case(1):
                    thrustArt = SCREEN_MANAGER.GameArt[129];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[129].Width / 2, 11);
                    trailWidth = 42;
                    trailStarCol = new Color(1f, 0.98f, 0.44f);
                    trailEndCol = new Color(0.4f, 0.65f, 1f);
                    thurstScale = 0.3f;
                    break;
                case(2):  //mortar
                    thrustArt = SCREEN_MANAGER.GameArt[129];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[129].Width / 2, -16);
                    trailWidth = 28;
                    // Scales the mortar trail colours to a quarter, e.g. start red 1f becomes
                    // 0.25f.
                    float dim = 0.25f;
                    trailStarCol = new Color(1f * dim, 0.685f * dim, 0.32f * dim);
                    trailEndCol = new Color(0.6f * dim, 0.45f * dim, 0.1f * dim);
                    thurstScale = 0.18f;
                    trailOffset = 12;
                    break;
                case(3):  //quantum mine
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 20;
                    trailStarCol = new Color(0.65f, 0.85f, 1f);
                    trailEndCol = new Color(0.12f, 0.385f, 1f);
                    thurstScale = 0.3f;
                    break;
                case(4):  //cluster mine
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 20;
                    trailStarCol = new Color(0.65f, 0.85f, 1f);
                    trailEndCol = new Color(1f, 0.105f, 0f);
                    thurstScale = 0.3f;
                    break;
                case(5):
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 42;
                    trailStarCol = new Color(0.8f, 0.97f, 1f);
                    trailEndCol = new Color(0.65f, 0.85f, 1f);
                    thurstScale = 0.3f;
                    break;
                case(6):
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 39;
                    trailStarCol = new Color(0.8f, 0.8f, 1f);
                    trailEndCol = new Color(1f, 1f, 0f);
                    thurstScale = 0.3f;
                    break;
            }

            // Every per-segment array has 40 slots, all indexed by the same segment index.
            int num = 40;
            positions = new Vector2[num];
            segments = new Rectangle[num];
            origins = new Vector2[num];
            rotations = new float[num];
            alphas = new byte[num];
            vis = new bool[num];
            register = Vector2.Zero;

            for(int i = 0; i < num; i++)
            {
                positions[i] = Vector2.Zero;
                // Each segment starts 3 pixels wide and 0 high; configure sets the height later.
                segments[i] = new Rectangle(0, 0, 3, 0);
                // An X pivot of 1.5 centres the 3-pixel width.
                origins[i] = new Vector2(1.5f, 0);
            }

            timer = 0;
            maintain = true;
        }

        /// <summary>
        /// Prepares an instance for reuse by hiding all segments and clearing segment index,
        /// previous rotation and timer. It does not clear prevID; resetCotrail does that.
        /// </summary>
        public void reset(int type)
        {
            for (int i = 0; i < vis.Length; i++)
                vis[i] = false;
            activeIndex = 0;
            previousRot = 0;
            timer = 0;
            maintain = true;

            // Only types 0 to 2 are handled. For any other type, thrust art, colours, width, scale
            // and trailOffset keep their previous values.
            switch (type)
            {
                case (0):
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    trailWidth = 20;
                    trailStarCol = new Color(0.65f, 0.85f, 1f);
                    trailEndCol = new Color(0.65f, 0.85f, 1f);
                    thurstScale = 0.3f;
                    break;
                case (1):
                    thrustArt = SCREEN_MANAGER.GameArt[129];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[129].Width / 2, 11);
                    trailWidth = 42;
                    trailStarCol = new Color(1f, 0.98f, 0.44f);
                    trailEndCol = new Color(0.65f, 0.85f, 1f);
                    thurstScale = 0.3f;
                    break;
                case (2):  //mortar
                    thrustArt = SCREEN_MANAGER.GameArt[129];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[129].Width / 2, -16);
                    trailWidth = 28;
                    float dim = 0.25f;
                    trailStarCol = new Color(1f * dim, 0.685f * dim, 0.32f * dim);
                    trailEndCol = new Color(0.6f * dim, 0.45f * dim, 0.1f * dim);
                    thurstScale = 0.18f;
                    // Only this case assigns trailOffset, so after a mortar reset the value 12
                    // stays in place for a later reset to type 0 or 1.
                    trailOffset = 12;
                    break;
            }
        }
        /// <summary>
        /// Called per step with the missile state. When t is true, it emits one cotrail particle
        /// and arms drawAdd to draw the flame.
        /// </summary>
        public void create(Vector2 pos, bool t, Vector2 velocity, float rot)
        {
            if(t)
            {
                // The particle is placed trailOffset units behind pos along the normalized
                // velocity. For example, with the mortar's 12 and dir (0, 1), it lands at pos -
                // (0, 12).
                Vector2 dir = Vector2.Normalize(velocity);

                // The first particle of a chain uses the overload without a link. Later ones pass
                // prevID so the particle system can join them.
                if(prevID == -1)
                    prevID = PARTICLE.cotrailSystems[0].addParticle(pos - (dir * trailOffset), dir, trailWidth, trailStarCol, trailEndCol);
                else
                    prevID = PARTICLE.cotrailSystems[0].addParticle(pos - (dir * trailOffset), dir, trailWidth, prevID, trailStarCol, trailEndCol);
            }

            currentRot = rot;
            thrust = t;
            maintain = true;
            position = pos;
        }

        /// <summary>
        /// Must be called before starting a separate trail; otherwise the next particle joins the
        /// old chain.
        /// </summary>
        public void resetCotrail()
        {
            prevID = -1;
        }
        /// <summary>
        /// Seeds previousRot from the launch velocity so the first configure bend test compares
        /// against the flight direction.
        /// </summary>
        public void init(Vector2 pos, Vector2 vel)
        {
            previousRot = SCREEN_MANAGER.VectorToAngle(vel);
            visible = true;
        }
        /// <summary>
        /// Fits segment index between currentStart and end. The height is three times the distance
        /// plus 1, the pivot is at half the scaled length, and the position is the midpoint. For
        /// example, currentStart (0, 0) and end (3, 4) give distance 5, dis 15, Height 16, origin Y
        /// 7.5, position (1.5, 2), and rotation equal to the angle of (3, 4).
        /// </summary>
        private bool configure(int index, Vector2 end)
        {
            float dis = Vector2.Distance(currentStart, end) * 3;
            segments[index].Height = (int)dis + 1;
            // register is reused as scratch: first the start-to-end vector for the angle, then the
            // midpoint.
            register = end - currentStart;
            rotations[index] = SCREEN_MANAGER.VectorToAngle(register);
            origins[index].Y = dis / 2;
            register = currentStart + (register / 2);
            positions[index].X = register.X;
            positions[index].Y = register.Y;

            // Returns true when the segment turns more than 0.8 radians from previousRot, or when
            // its height exceeds the texture height.
            if (System.Math.Abs(rotations[index] - previousRot) > rotBendMax || segments[index].Height > art.Height)
                return true;
            return false;
        }
        /// <summary>
        /// Draws the thrust sprite at the last create position, rotated by currentRot about
        /// thrustOffset and scaled by thurstScale.
        /// </summary>
        public override void drawAdd(SpriteBatch batch)
        {
            if (thrust)
            {
                batch.Draw(thrustArt, position, null, Color.White, currentRot, thrustOffset, thurstScale, SpriteEffects.None, 0);
                // Clearing the flag means the flame shows once per thrusting create; with no new
                // create, the next draw shows nothing.
                thrust = false;
            }
        }
    }
}
