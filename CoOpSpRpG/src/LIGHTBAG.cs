/*
 * Keeps two kinds of light state for the shaders. The bid overloads append DynLight objects to a
 * shared list, which reset clears. The older path packs lights into parallel slot arrays.
 * bidDepricated culls lights whose square bounds miss the viewport, then fills the next free slot,
 * or else overwrites a slot chosen by findMerge or findReplacement. commitDepricated writes the
 * star light into slot 0 and uploads the arrays to the effect parameters and the transparent
 * effect. resetDepricated empties every slot and sets nextfree back to 1.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{

    public static class LIGHTBAG
    {
        /// <summary>
        /// Number of slots for bid lights. Each slot array has one extra entry because index 0
        /// holds the star light written by commitDepricated.
        /// </summary>
        const int lightCount = 19;
        /// <summary>
        /// Depth given to every light placed through bidDepricated, whose positions arrive as 2D
        /// points.
        /// </summary>
        const float fixZ = 2;

        /// <summary>
        /// commitDepricated calls SetValue on AmbientColor, clArr, atArr, posArr and viewport, so
        /// those fields must be assigned before it runs.
        /// </summary>
        public static EffectParameter AmbientColor;
        public static EffectParameter clArr;
        public static EffectParameter atArr;
        public static EffectParameter posArr;
        public static EffectParameter viewport;
        public static EffectParameter scale;
        public static EffectParameter bumpiness;
        public static EffectParameter rotation;

        /// <summary>
        /// Box anchored at the origin and resized to the viewport on each bidDepricated call; it is
        /// used for culling.
        /// </summary>
        static Rectangle screenBox = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Parallel arrays indexed by slot number: slot 0 is the star light, and bidDepricated
        /// fills slots from 1 upward.
        /// </summary>
        static Vector3[] colors = new Vector3[lightCount + 1];
        static Vector3[] positions = new Vector3[lightCount + 1];
        static Vector2[] attenuations = new Vector2[lightCount + 1];
        static uint[] mergeGrps = new uint[lightCount + 1];
        static bool[] used = new bool[lightCount + 1];
        static float[] priority = new float[lightCount + 1];
        /// <summary>
        /// Next slot bidDepricated fills before it falls back to merging or replacing; it starts at
        /// 1 so slot 0 stays free for the star.
        /// </summary>
        static int nextfree = 1;

        static Vector3[] colors2 = new Vector3[lightCount + 1];
        static Vector3[] positions2 = new Vector3[lightCount + 1];
        static Vector2[] attenuations2 = new Vector2[lightCount + 1];
        static uint[] mergeGrps2 = new uint[lightCount + 1];
        static bool[] used2 = new bool[lightCount + 1];
        static float[] priority2 = new float[lightCount + 1];

        /// <summary>
        /// Filled by the bid overloads. The capacity of 200 only presizes the list and does not
        /// limit it.
        /// </summary>
        public static List<DynLight> lights = new List<DynLight>(200);

        public static void bid(Vector2 position, Color color, Vector2 attenuation)
        {
            // This 2D overload, which takes no depth, passes 50 as the depth.
            DynLight neuLight = new DynLight(color, attenuation, position, 50);
            lights.Add(neuLight);
            return;
        }

        public static void bid(Vector2 position, Color color, Vector2 attenuation, float z)
        {
            DynLight neuLight = new DynLight(color, attenuation, position, z);
            lights.Add(neuLight);
            return;
        }

        public static void bid(Vector3 position, Color color, Vector2 attenuation)
        {
            DynLight neuLight = new DynLight(color, attenuation, position);
            lights.Add(neuLight);
            return;
        }
        public static void reset()
        {
            // Empties only the list filled by the bid overloads; the slot arrays are cleared by
            // resetDepricated.
            lights.Clear();
        }

        public static void bidDepricated(Vector2 position, Color color, Vector2 attenuation, float relevance, uint group)
        {//at.x=intensity at.y= radius
            // A light with zero or negative intensity is dropped before any slot is touched.
            if (attenuation.X <= 0)
                return;
            screenBox.Height = SCREEN_MANAGER.Device.Viewport.Height;
            screenBox.Width = SCREEN_MANAGER.Device.Viewport.Width;
            // Square with sides of twice the radius, centred on the light. For example, position
            // (100, 50) with radius 30 gives a 60 by 60 box at (70, 20), so a light partly off
            // screen still passes if any of it overlaps.
            Rectangle lightRadius = new Rectangle((int)(position.X - attenuation.Y), (int)(position.Y - attenuation.Y), (int)(attenuation.Y * 2), (int)(attenuation.Y * 2));
            if (lightRadius.Intersects(screenBox))
            {
                // Slots are filled in order, and once nextfree reaches colors.Length (20) the
                // table counts as full.
                if (nextfree < colors.Length)
                {
                    colors[nextfree] = color.ToVector3();
                    positions[nextfree] = new Vector3(position, fixZ);
                    attenuations[nextfree] = attenuation;
                    mergeGrps[nextfree] = group;
                    used[nextfree] = true;
                    priority[nextfree] = relevance;
                    nextfree = nextfree + 1;
                    return;
                }
                // With the table full, the slot picked by findMerge is overwritten. Unlike the
                // free-slot path, this keeps the priority already stored there.
                int pos = findMerge();
                if (pos != -1)
                {
                    colors[pos] = color.ToVector3();
                    positions[pos] = new Vector3(position, fixZ);
                    attenuations[pos] = attenuation;
                    mergeGrps[pos] = group;
                    used[pos] = true;
                    return;
                }
                // The score passed is relevance times intensity times radius. For example,
                // relevance 2, intensity 0.5 and radius 100 give 100.
                pos = findReplacement(relevance * attenuation.X * attenuation.Y);
                if (pos != -1)
                {
                    colors[pos] = color.ToVector3();
                    positions[pos] = new Vector3(position, fixZ);
                    attenuations[pos] = attenuation;
                    mergeGrps[pos] = group;
                    used[pos] = true;
                    return;
                }
            }
            return;
        }

        static int findMergeDepricated()
        {
            for (int i = 1; i < lightCount; i++)
            {
                if (mergeGrps[i] == 0)
                    continue;
            }
            return -1;
        }

        /// <summary>
        /// Scans pairs of slots that share a nonzero group and returns the later slot of a pair, or
        /// -1 when no two slots share a group. The first pair found sets the score to beat: summed
        /// priorities plus distance.
        /// </summary>
        static int findMerge()
        {
            int pos = -1;
            float distance = 0;
            bool first = false;
            for (int i = 1; i < lightCount; i++)
            {
                if (mergeGrps[i] == 0)
                    continue;
                for (int j = i + 1; j < lightCount; j++)
                {
                    if (mergeGrps[i] != mergeGrps[j])
                        continue;
                    if (first)
                    {
                        if (priority[i] + priority[j] + Vector3.Distance(positions[i], positions[j]) < distance)
                            pos = j;
                    }
                    else
                    {
                        distance = priority[i] + priority[j] + Vector3.Distance(positions[i], positions[j]);
                        first = true;
                        pos = j;
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// Walks slots 1 to lightCount - 1, lowering the threshold as it goes. It returns the last
        /// slot that scored below the threshold, or -1 if none scored below the incoming score.
        /// </summary>
        static int findReplacement(float relevance)
        {
            float low = relevance;
            int pos = 0;
            for (int i = 1; i < lightCount; i++)
            {
                if (priority[i] * attenuations[i].X * attenuations[i].Y < low)
                {
                    low = priority[i];
                    pos = i;
                }
            }
            if (low < relevance)
                return pos;
            return -1;
        }

        /// <summary>
        /// Folds slot second into slot first: colour and position are averaged, and intensity and
        /// priority are summed. The second slot is then marked unused with group 0, so findMerge
        /// skips it.
        /// </summary>
        static void merge(int first, int second)
        {
            colors[first] = (colors[first] + colors[second]) / 2;
            positions[first] = (positions[first] + positions[second]) / 2;
            attenuations[first].X = attenuations[first].X + attenuations[second].X;
            priority[first] = priority[first] + priority[second];
            used[second] = false;
            mergeGrps[second] = 0;
            return;
        }

        public static void commitDepricated()
        {
            // Star position relative to the current grid cell, scaled by 200000 per cell. For
            // example, a star at 3 with the grid at 1 gives 400000 on that axis; z is 0.
            Vector3 p = new Vector3(((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000), ((PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000), 0);
            positions[0] = p;
            colors[0] = PLAYER.currentSession.lightColor.ToVector3();
            attenuations[0].X = PLAYER.currentSession.lightIntensity;
            AmbientColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());
            clArr.SetValue(colors);
            atArr.SetValue(attenuations);
            posArr.SetValue(positions);
            viewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
            // Sends the same lighting data to the transparent effect so it is lit like the main
            // effect.
            stupidRefractStuff();
            return;
        }

        static void stupidRefractStuff()
        {
            // Sets parameters by name instead of through cached fields, so the transparent
            // effect's shader must declare these names.
            SCREEN_MANAGER.transparentEffect.Parameters["AmbientColor"].SetValue(PLAYER.currentSession.ambLightColor.ToVector3());
            SCREEN_MANAGER.transparentEffect.Parameters["clArr"].SetValue(colors);
            SCREEN_MANAGER.transparentEffect.Parameters["atArr"].SetValue(attenuations);
            SCREEN_MANAGER.transparentEffect.Parameters["posArr"].SetValue(positions);
            SCREEN_MANAGER.transparentEffect.Parameters["viewport"].SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
        }

        public static void resetDepricated()
        {
            // Clears every slot, slot 0 included, then makes slot 1 the next one bidDepricated
            // fills.
            for (int i = 0; i < lightCount + 1; i++)
            {
                colors[i] = Vector3.Zero;
                positions[i] = Vector3.Zero;
                attenuations[i] = Vector2.Zero;
                mergeGrps[i] = 0;
                used[i] = false;
                priority[i] = 0.0f;
            }
            nextfree = 1;
        }
    }
}
