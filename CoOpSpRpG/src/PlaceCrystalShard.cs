/*
 * Skill that plants a crystal monster grown from a copy of the player's genome. It works only when
 * the crew holds a crystal spore, a game and genome exist, the target tile's botD colour matches
 * one exact value, and no crystal is already within 48 units.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PlaceCrystalShard : Skill
    {
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem != null && source.heldItem.type == InventoryItemType.crystal_spore && PLAYER.currentGame != null && PLAYER.genome != null)
            {
                // World coordinates map to 16-unit tiles; for example, target (40, 70) becomes
                // tile (2, 4).
                int x = (int)(target.X / 16f);
                int y = (int)(target.Y / 16f);
                if (x < cosm.width && y < cosm.height && y >= 0 && x >= 0)
                {
                    // botD is indexed row-major: tile (2, 4) on a 10-wide ship gives index 42.
                    int i = x + (y * cosm.width);
                    Color test = cosm.ship.botD[i];
                    if (test.R == 33 && test.G == 19 && test.B == 11)
                    {
                        foreach (CrystalMonster monster in cosm.crystals)
                            if (Vector2.Distance(monster.position, target) < 48)
                                return;

                        // The crystal is added only if a spore was actually consumed.
                        if (source.consumeItemByType(InventoryItemType.crystal_spore, 1))
                        {
                            cosm.crystals.Add(new CrystalMonster(PLAYER.genome.makeCopy() as CrystalBranch, target));
                            // Drops the skill once the last spore is used up.
                            if (!source.containsItemOfType(InventoryItemType.crystal_spore))
                                source.heldSkill = null;
                        }
                    }
                }
            }
        }
    }
}
