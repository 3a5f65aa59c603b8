/*
 * Holds a gauntlet run's score and saves or restores it as a single 32-bit integer; processRewards
 * has an empty body.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using WaywardExtensions;


namespace CoOpSpRpG
{
    public class GauntletRun
    {
        public int score;


        public GauntletRun()
        {

        }
        /// <summary>
        /// Must start reading where writeData wrote the score.
        /// </summary>
        public GauntletRun(BinaryReader r)
        {
            score = r.ReadInt32();
        }
        public void writeData(BinaryWriter w)
        {
            w.Write(score);
        }
        public void processRewards()
        {
            
        }

    }
}
