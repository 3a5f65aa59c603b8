/*
 * Sets a battle session's lighting and screen post-processing from the default backdrop. It can
 * also build cloud positions and type names from a noise field cut off at a threshold. cloudsPos
 * and cloudsType share an index, one entry per cloud.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using WaywardExtensions;


namespace CoOpSpRpG
{
    public class WorldArena : World
    {
        private Vector2[] cloudsPos;
        private string[] cloudsType;

        /// <summary>
        /// Only defaultBackdrop is used. The session's fog, light, ambient light and intensity come
        /// from its light settings; bloom falls back to the default light's settings when none are
        /// given, and the light shafts come from the same backdrop.
        /// </summary>
        public override void getSessionObjects(BattleSession session, Point oldSector)
        {
            var backColor = defaultBackdrop;


            LightSettings a = BACKDROP.getLightSettings(backColor);
            session.fogColor = a.fogColor;
            session.lightColor = a.lightColor;
            session.ambLightColor = a.ambLightColor;
            session.lightIntensity = a.lightIntensity;
            if (a.bloomSettings != null)
            {
                SCREEN_MANAGER.postProcessing.Settings = a.bloomSettings;
            }
            else
            {
                SCREEN_MANAGER.postProcessing.Settings = BACKDROP.defaultLight.bloomSettings;
            }

            SCREEN_MANAGER.postProcessing.ShaftSettings = BACKDROP.getLightShaftSettings(backColor);
        }


        /// <summary>
        /// Moves each coordinate by a random amount of up to 100 either way and shifts both by
        /// -100000; Z carries the size unchanged.
        /// </summary>
        private void AddCloudPoint(List<Vector3> clouds, Vector2 pos, float sizeMapped)
        {
            Vector3 cloudInstanceInformation = new Vector3(pos.X + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, pos.Y + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, sizeMapped);
            clouds.Add(cloudInstanceInformation);
        }
        /// <summary>
        /// Samples a 600 by 600 grid, 360000 noise values, and keeps the points above 0.5. Size
        /// maps linearly from 400 at the cutoff toward 600: a value of 0.75 gives 400 + 0.5 × 200 =
        /// 500, named cloud_e_500.
        /// </summary>
        public void AddCoulds()
        {
            int someScalar = 600;

            float minValue = 0;
            float maxValue = 0;

            float value = 0;
            float cutoff = .5f;

            List<Vector3> clouds = new List<Vector3>();

            for (int y = 0; y < someScalar; y += 1)
            {
                for (int x = 0; x < someScalar; x += 1)
                {
                    value = (float)NOISE.NoiseMultiFractal((double)x, (double)y, 0, 8, 1.0f, 2.0f, .5f);

                    minValue = Math.Min(minValue, value);
                    maxValue = Math.Max(maxValue, value);

                    if (value > cutoff)
                    {
                        AddCloudPoint(clouds, new Vector2(x, y), MathHelper.Lerp(400.0f, 600.0f, (value - cutoff) / (1 - cutoff)));
                    }
                }
            }
            cloudsPos = new Vector2[clouds.Count];
            cloudsType = new string[clouds.Count];
            for (int i = 0; i < clouds.Count; i++)
            {
                cloudsPos[i] = new Vector2(clouds[i].X, clouds[i].Y);
                cloudsType[i] = "cloud_e_" + (int)clouds[i].Z;
            }
        }
    }
}
