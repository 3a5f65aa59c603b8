/*
 * Adds one fixed-layout crystal to a cosm when it holds fewer than 20, and returns true on every
 * call whether or not one was placed.
 */
using System;

using System.Linq;

using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class PlantHomeBaseCrystalsEffect : StatusEffect
    {
        public override bool update(MicroCosm cosm, float elapsed)
        {
            if (cosm.crystals.Count < 20)
            {
                // The branch is built before a spot is known; if randomValidCrystalSpot fails, the
                // branch is dropped and nothing is added.
                CrystalBranch crystal = new CrystalBranch(5);
                crystal.tiles[2][0] = new CrystalGene(CrystalType.iron_facet);
                crystal.tiles[2][1] = new CrystalGene(CrystalType.iron_facet);
                crystal.tiles[2][2] = new CrystalGene(CrystalType.collector);
                crystal.tiles[2][3] = new CrystalGene(CrystalType.growth);
                crystal.tiles[2][4] = new CrystalGene(CrystalType.root);
                crystal.tiles[1][3] = new CrystalGene(CrystalType.battery);
                crystal.tiles[3][3] = new CrystalGene(CrystalType.shell);
                Vector2 position;
                if (cosm.randomValidCrystalSpot(out position))
                {
                    cosm.crystals.Add(new CrystalMonster(crystal, position));
                }
            }
            return true;
        }
    }
}
