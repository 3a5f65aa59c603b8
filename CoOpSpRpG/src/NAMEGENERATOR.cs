using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Generates pseudorandom names with a certain flavor ("Delta Prime" vs "Miliaki")
    /// </summary>
    public static class NAMEGENERATOR
    {
        //"Core" nouns ("Vortex", "Nebula", "Asteroid", "Star", "Ship", "Alien")
        static List<string> coreNameList;
        //"Adjetives" modifying the core nouns ("Alpha", "Epsilon", "Awful")
        static List<string> adjectivesList;

        /// <summary>
        /// Preloads names for the generator to pull from. May be expanded with flavors for different races
        /// </summary>
        /// <param name="coreNames">"name" for any planets/stars discovered.</param>
        /// <param name="adjectives">Flavor text added before name.</param>
        public static void SeedLists(List<string> coreNames, List<string> adjectives)
        {
            coreNameList = new List<string>();
            adjectivesList = new List<string>();
        }

        /// <summary>
        /// Pull two words, pseudorandomly permute them, and then return the seed for the given coordinates.
        /// </summary>
        public static string GenerateStarName(int x, int y)
        {
            coreNameList = new List<string>();
            adjectivesList = new List<string>();
            coreNameList.Add("test");
            adjectivesList.Add("test");

            // The seed depends only on the coordinates. The same x and y always give the same
            // Random sequence, and so the same values from r.
            int SeedID = (int)RANDOM.GetSeedXY(x, y);
            Random r = new Random(SeedID);
            bool specialcase = false;
            //generate number of words in name
            int words = (int)Math.Round(r.NextDouble() + 1);
            //start with core noun
            int i = (int)Math.Round(r.NextDouble() * (coreNameList.Count() - 1));
            string fullName = coreNameList[i];
            if (words > 1)
            {
                //add adjective
                if (RANDOM.chance(.5)) //Either add one Adjective in front or I.D.#
                {
                    int k = (int)Math.Round(r.NextDouble() * (adjectivesList.Count() - 1));
                    fullName = adjectivesList[k] + fullName;
                }
                else // or a designation number
                {
                    specialcase = true;
                    // The result lies between 9000 and 99000. For example, a roll of 0.5 gives
                    // 45000 + 9000 = 54000, which is prefixed with no separator.
                    fullName = ((int)Math.Round(r.NextDouble() * 90000d + 9000d)).ToString() + fullName;

                }
            }
            //occasionally add "The" before the name
            if (!specialcase && RANDOM.chance(.17)) 
            {
                fullName = "The "+ fullName;
            }

            return SeedID.ToString();
        }
    }
}
