/*
 * Simulates a crystal creature on a map. Each frame, tick(cosm) walks its genome grid so that
 * active genes earn energy and minerals, spend them to build unfinished genes and feed seed
 * reserves. It then tries to plant a copy of the genome nearby once those reserves meet the spread
 * costs. Energy and minerals are state that the gene handlers read and write in grid order, so
 * earlier genes get scarce resources first. The count of active genes drives four purely visual
 * buds that grow stage by stage and are drawn and made to glow around the position. The harvest
 * methods turn the genome's value into inventory stacks or character resources, and writeData
 * pairs with the reading constructor to save and restore state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// A crystal that lives in a MicroCosm; tick must be called each frame for it to gather, build
    /// and spread, and draw renders its buds.
    /// </summary>
    public class CrystalMonster : ShipActor
    {
        /// <summary>
        /// Shrinks the jittered corner offsets chosen in pickOffsets, so a corner 16 pixels out
        /// lands about 12.8 pixels out before offMult is applied.
        /// </summary>
        const float spreadScale = 0.8f;
        /// <summary>
        /// Sprite scale for the bud art in draw, also used as the scale of harvest floating text.
        /// </summary>
        const float assetScale = 0.6f;
        /// <summary>
        /// Value offMult starts from when no growth stage has rendered; buds then sit at one eighth
        /// of their full offset and spread out as stageRenderSize climbs toward 24.
        /// </summary>
        const float growSpreadScale = 0.125f;

        /// <summary>
        /// Root gene grid; sub-branches are nested CrystalBranch genes inside it, and a copy of it
        /// is the seed for each new crystal.
        /// </summary>
        public CrystalBranch genome;
        /// <summary>
        /// Pool spent by building, facets and resonators; starts at 100 in the non-loading
        /// constructors and is capped at 100000 after each tick.
        /// </summary>
        public int energy;
        /// <summary>
        /// Pool earned by roots, shells and resonators; writeData does not save it, so a loaded
        /// crystal starts at zero.
        /// </summary>
        public int minerals;
        /// <summary>
        /// Seed reserves filled by flower genes from energy and minerals; trySpread needs them to
        /// reach spreadCostE and spreadCostM and empties both after planting.
        /// </summary>
        public int seedE;
        public int seedM;

        /// <summary>
        /// A 64 by 64 square centred on the position, set once in each constructor; nothing here
        /// moves it afterwards.
        /// </summary>
        public Rectangle bbox; // for hit tests

        /// <summary>
        /// Active genes counted during the current tick across every branch that was ticked; reset
        /// to zero at the start of tick(cosm) and fed into the bud growth target.
        /// </summary>
        public int size;
        /// <summary>
        /// Starts at one for the root genome and rises by one for each active branch gene met
        /// during the tick, even one too large to be ticked itself.
        /// </summary>
        public int branchCount;

        /// <summary>
        /// Counts calls to trySpread; an attempt is made only after ten skipped calls, and a
        /// rejected target node resets it so the wait starts over.
        /// </summary>
        int seedRetryCounter;

        /// <summary>
        /// True only while the crystal's MicroCosm is the current one, so particles are spawned
        /// just for the map being shown.
        /// </summary>
        bool canGlow;

        /// <summary>
        /// Energy paid per unit built in doGrowth; each unit also costs one mineral.
        /// </summary>
        public int buildCost = 4;
        /// <summary>
        /// Growth stage per bud: slots 0 to 2 are the corner buds and run 0 to 4, slot 3 is the
        /// centre bud and runs 0 to 12; zero means the bud is not drawn.
        /// </summary>
        int[] budStages = new int[4];
        /// <summary>
        /// Art row per bud, 0 to 2 for the corner buds as chosen in pickOffsets; the centre bud is
        /// left at 0 there.
        /// </summary>
        int[] budVariations;
        float[] budRotations;
        /// <summary>
        /// Offsets of the buds from position before offMult scaling; pickOffsets leaves the centre
        /// slot at zero.
        /// </summary>
        Vector2[] budOffsets;
        /// <summary>
        /// Number of growVisually calls so far; compared with the size-based target to decide
        /// whether another stage appears, and it sets how far the buds have spread.
        /// </summary>
        public int stageRenderSize;
        /// <summary>
        /// Source rectangles into the bud sheet, rebuilt by setArt whenever stages change.
        /// </summary>
        Rectangle[] budArtSources = new Rectangle[4];

        /// <summary>
        /// Bud that glow lights next; starting at 3 makes the first glow land on the centre bud
        /// whatever the roll.
        /// </summary>
        int glowIndex = 3;
        /// <summary>
        /// Spread factor applied to budOffsets when drawing and glowing, from growSpreadScale up to
        /// 1 as stages render.
        /// </summary>
        float offMult = 1f;

        //spread by fixed distance and tile surface
        const float doubleRadius = 90;
        /// <summary>
        /// Energy the crystal must store in seedE before it can spread: each growth gene adds its
        /// cost, each shell 90 and each battery 90; recomputed by every constructor.
        /// </summary>
        public int spreadCostE = 0;
        /// <summary>
        /// Mineral counterpart: growth genes add their cost, shells 90, batteries 10. For one
        /// growth gene of cost 20, two shells and a battery, the totals are 290 energy and 210
        /// minerals.
        /// </summary>
        public int spreadCostM = 0;


        /// <summary>
        /// Builds a starter crystal at spot with a fully built, active three by three block of iron
        /// bulk genes in the middle of a new branch, then derives spread costs and a random bud
        /// layout.
        /// </summary>
        public CrystalMonster(Vector2 spot)
        {
            position = spot;
            bbox = new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64);

            energy = 100;
            CrystalBranch branch = new CrystalBranch(5);

            //create simple iron genome
            for (int i = 1; i < 4; i++)
            {
                for (int j = 1; j < 4; j++)
                {
                    branch.tiles[i][j] = new CrystalGene(CrystalType.iron_bulk);
                    // Marking each gene fully built and active makes it count toward size from the
                    // first tick instead of being a build target for growth genes.
                    branch.tiles[i][j].built = branch.tiles[i][j].cost;
                    branch.tiles[i][j].active = true;
                }
            }
            genome = branch;
            genome.built = genome.cost;
            genome.active = true;

            // Both loops use tiles.Length, so the grid is treated as square. Growth genes start
            // finished so they can build straight away; shells and batteries are switched on with
            // their built value untouched, so if it is zero tick pays their one-time 80 bonus.
            for (int i = 0; i < genome.tiles.Length; i++)
            {
                for (int j = 0; j < genome.tiles.Length; j++)
                {
                    CrystalGene gene = genome.tiles[i][j];
                    if (gene != null)
                    {
                        if (gene.crystalType == CrystalType.growth)
                        {
                            gene.active = true;
                            gene.built = gene.cost;
                            spreadCostE += gene.cost;
                            spreadCostM += gene.cost;
                        }
                        if (gene.crystalType == CrystalType.shell)
                        {
                            gene.active = true;
                            spreadCostE += 90;
                            spreadCostM += 90;
                        }
                        if (gene.crystalType == CrystalType.battery)
                        {
                            gene.active = true;
                            spreadCostM += 10;
                            spreadCostE += 90;
                        }
                    }
                }
            }

            // pickOffsets must run before setArt, which reads the bud variations it fills in.
            pickOffsets();
            setArt();

        }

        /// <summary>
        /// Builds a crystal from a supplied genome, as trySpread does with a copy of the parent's;
        /// the branch object is kept as given, and its growth, shell and battery genes are switched
        /// on in place.
        /// </summary>
        public CrystalMonster(CrystalBranch branch, Vector2 spot)
        {
            position = spot;
            bbox = new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64);

            energy = 100;
            genome = branch;
            genome.built = genome.cost;
            genome.active = true;

            for (int i = 0; i < genome.tiles.Length; i++)
            {
                for (int j = 0; j < genome.tiles.Length; j++)
                {
                    CrystalGene gene = genome.tiles[i][j];
                    if (gene != null)
                    {
                        if (gene.crystalType == CrystalType.growth)
                        {
                            gene.active = true;
                            gene.built = gene.cost;
                            spreadCostE += gene.cost;
                            spreadCostM += gene.cost;
                        }
                        if (gene.crystalType == CrystalType.shell)
                        {
                            gene.active = true;
                            spreadCostE += 90;
                            spreadCostM += 90;
                        }
                        if (gene.crystalType == CrystalType.battery)
                        {
                            gene.active = true;
                            spreadCostM += 10;
                            spreadCostE += 90;
                        }
                    }
                }
            }

            pickOffsets();
            setArt();
        }

        /// <summary>
        /// Restores a crystal saved in one of three layouts; the reader must already be past the
        /// separator that writeData writes first. Unknown versions return before anything is read.
        /// </summary>
        public CrystalMonster(BinaryReader r, int fileVersion)
        {
            switch (fileVersion)
            {
                case 1:
                    // Version 1 stores no mineral seed, so seedM starts at zero, and the bud
                    // layout is not stored, so it is chosen afresh.
                    position = new Vector2(r.ReadSingle(), r.ReadSingle());
                    bbox = new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64);
                    genome = new CrystalBranch(r);
                    energy = r.ReadInt32();
                    seedE = r.ReadInt32();
                    seedM = 0;
                    // This optional pair is read and discarded only to keep the reader aligned
                    // with the stored layout.
                    if (r.ReadBoolean())
                    {
                        r.ReadInt32();
                        r.ReadSingle(); // offV
                    }
                    r.ReadBoolean(); // flipX
                    pickOffsets();
                    setArt();
                    break;

                // Same as version 1 except that the mineral seed is stored.
                case 2:
                    position = new Vector2(r.ReadSingle(), r.ReadSingle());
                    bbox = new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64);
                    genome = new CrystalBranch(r);
                    energy = r.ReadInt32();
                    seedE = r.ReadInt32();
                    seedM = r.ReadInt32();
                    if (r.ReadBoolean())
                    {
                        r.ReadInt32();
                        r.ReadSingle(); // offV
                    }
                    r.ReadBoolean(); // flipX
                    pickOffsets();
                    setArt();
                    break;

                // Version 3 is the layout writeData produces, so the bud offsets, rotations,
                // variations and stages come back exactly and pickOffsets is not called.
                case 3:
                    position = new Vector2(r.ReadSingle(), r.ReadSingle());
                    bbox = new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64);
                    genome = new CrystalBranch(r);
                    energy = r.ReadInt32();
                    seedE = r.ReadInt32();
                    seedM = r.ReadInt32();
                    stageRenderSize = r.ReadInt32(); 
                    budOffsets = new Vector2[4];
                    budRotations = new float[4];
                    budVariations = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        budOffsets[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
                        budRotations[i] = r.ReadSingle();
                        budVariations[i] = r.ReadInt32();
                        budStages[i] = r.ReadInt32();
                    }
                    setArt();
                    break;


                default:
                    return;
            }

            // Spread costs are not stored, so they are rebuilt from the loaded genome.
            for (int i = 0; i < genome.tiles.Length; i++)
            {
                for (int j = 0; j < genome.tiles.Length; j++)
                {
                    CrystalGene gene = genome.tiles[i][j];
                    if (gene != null)
                    {
                        // Unlike the other constructors, this pass leaves active and built flags
                        // as loaded and only sums the costs.
                        if (gene.crystalType == CrystalType.growth)
                        {
                            spreadCostE += gene.cost;
                            spreadCostM += gene.cost;
                        }
                        if (gene.crystalType == CrystalType.shell)
                        {
                            spreadCostE += 90;
                            spreadCostM += 90;
                        }
                        if (gene.crystalType == CrystalType.battery)
                        {
                            spreadCostM += 10;
                            spreadCostE += 90;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the version 3 layout after a uint separator of 93; energy and seed reserves are
        /// saved but minerals are not. The field order must stay in step with case 3 of the reading
        /// constructor.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write((uint)93); // separator
            w.Write(position.X);
            w.Write(position.Y);
            genome.writeData(w);
            w.Write(energy);
            w.Write(seedE);
            w.Write(seedM);
            w.Write(stageRenderSize);
            for (int i = 0; i < 4; i++)
            {
                w.Write(budOffsets[i].X);
                w.Write(budOffsets[i].Y);
                w.Write(budRotations[i]);
                w.Write(budVariations[i]);
                w.Write(budStages[i]);
            }
        }

        /// <summary>
        /// Lays out the four buds: one corner of a 32-pixel square is dropped at random, the other
        /// three get a jittered, scaled offset, a random rotation and an art row, and the last slot
        /// is the centre bud. For omitted = 2 the slots are (-16,-16), (-16,16) and (16,16),
        /// skipping (16,-16).
        /// </summary>
        private void pickOffsets()
        {
            budOffsets = new Vector2[4];
            budRotations = new float[4];
            budVariations = new int[4];

            int omitted = RANDOM.Next(4);
            int ct = 0;
            int c2 = 0;
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (ct != omitted)
                    {
                        Vector2 offset = new Vector2(-16, -16);
                        offset.X += 32 * i;
                        offset.Y += 32 * j;
                        // Adds a random jitter from getCircleSurfacePoint2(8) before scaling, so
                        // buds do not sit on a perfect grid.
                        offset += RANDOM.getCircleSurfacePoint2(8);
                        budOffsets[c2] = offset * spreadScale;
                        budRotations[c2] = RANDOM.randomRotation();
                        budVariations[c2] = RANDOM.Next(3);
                        c2++;
                    }
                    ct++;
                }
            }
            // c2 is always 3 here because exactly one of the four corners was skipped, so the
            // centre bud takes slot 3 and keeps variation 0.
            budOffsets[c2] = Vector2.Zero;
            budRotations[c2] = RANDOM.randomRotation();
        }

        /// <summary>
        /// Maps each bud's stage to a 128-pixel column and its variation to a row; stage 3 with
        /// variation 2 gives the rectangle at (256, 256). A stage of 0 gives a negative column, but
        /// draw skips those buds.
        /// </summary>
        private void setArt()
        {
            for (int i = 0; i < 4; i++)
            {
                budArtSources[i] = new Rectangle((budStages[i] - 1) * 128, 128 * budVariations[i], 128, 128);
            }
        }

        /// <summary>
        /// Adds one stage to one bud per call. Corner buds fill first, using a random one or else
        /// the first still below 4, and only once all three reach 4 (sum 12) does the centre grow,
        /// up to 12. A full set takes 24 calls, matching the cap of 24 in tick.
        /// </summary>
        private void growVisually()
        {
            stageRenderSize++;
            if (budStages[0] + budStages[1] + budStages[2] >= 12)
            {
                if (budStages[3] < 12)
                {
                    budStages[3]++;
                }
            }
            else
            {
                int ix = RANDOM.Next(3);
                if (budStages[ix] < 4)
                {
                    budStages[ix]++;
                }
                else
                {
                    // The random pick was already full, but a sum below 12 means at least one
                    // corner is below 4, so this loop always grows one.
                    for (int i = 0; i < 3; i++)
                    {
                        if (budStages[i] < 4)
                        {
                            budStages[i]++;
                            break;
                        }
                    }
                }
            }
            setArt();
        }

        /// <summary>
        /// Resets size and branchCount, ticks the genome recursively, then tries to spread; the
        /// pools are capped only after both, so they can briefly exceed 100000 during the tick.
        /// </summary>
        public void tick(MicroCosm cosm)
        {
            canGlow = cosm == PROCESS_REGISTER.currentCosm;
  
            size = 0;
            branchCount = 1;
            tick(genome);

            trySpread(cosm);
            energy = Math.Min(100000, energy);
            minerals = Math.Min(100000, minerals);
        }

        /// <summary>
        /// The genome computes the value on every call; nothing is cached.
        /// </summary>
        public Dictionary<InventoryItemType, int> harvestValue()
        {
            return genome.value();
            
        }

        /// <summary>
        /// Estimates whether the crew inventory can take the harvest. It first counts empty slots
        /// against a best-case stack count, then credits existing stacks of the same type that have
        /// room. A null or empty harvest always fits.
        /// </summary>
        public bool canHarvest(Crew crew)
        {
            Dictionary<InventoryItemType, int> harvest = harvestValue();
            if (harvest == null || harvest.Count == 0)
            {
                return true;
            }

            // get best case usage -- no blank slots, no full slots
            int stacksNeeded = 0;
            foreach (InventoryItemType type in harvest.Keys)
            {
                // Integer division floors, so 250 of an item with stack size 100 counts as 2
                // stacks, and each type needs at least one.
                stacksNeeded += Math.Max(1, harvest[type] / (int)ITEMBAG.getStackSize(type));
            }

            int openSlots = 0;
            for (int i = 0; i < crew.inventory.Length; i++)
            {
                if (crew.inventory[i] == null)
                {
                    openSlots++;
                }
            }

            if (openSlots >= stacksNeeded)
            {
                return true;
            }

            // maybe we take away slots, maybe we don't fill them
            foreach (InventoryItemType type in harvest.Keys)
            {
                // Each partly filled stack of a matching type can lower the need by one, so
                // several such stacks of one type can each lower it.
                for (int i = 0; i < crew.inventory.Length; i++)
                {
                    if (crew.inventory[i] != null && crew.inventory[i].type == type)
                    {
                        uint stackSize = ITEMBAG.getStackSize(type);
                        int space = (int)(stackSize - crew.inventory[i].stackSize);

                        if (space > 0)
                        {
                            int harvestAmount = harvest[type];
                            if (harvestAmount <= space)
                            {
                                // potential win
                                stacksNeeded--;
                            }
                            else
                            {
                                // Example with stack size 100 and 250 to harvest: a stack holding
                                // 40 has 60 space, leaving 190, or one full stack instead of two,
                                // so a slot is saved; a stack holding 70 leaves 220, still two, so
                                // nothing is saved.
                                int stacksUsed = harvestAmount / (int)stackSize;
                                int stacksLeft = (harvestAmount - space) / (int)stackSize;
                                if (stacksLeft < stacksUsed)
                                {
                                    // potential win
                                    stacksNeeded--;
                                }
                            }
                        }
                    }
                }
            }
            return stacksNeeded <= openSlots;
        }

        /// <summary>
        /// Hands the harvest to the crew as stacks no bigger than the type's stack size, so 250
        /// with a stack size of 100 arrives as 100, 100 and 50. A floating text is queued per stack
        /// only when the crystal's map is the one shown.
        /// </summary>
        public void harvest(Crew crew, MicroCosm cosm)
        {
            Dictionary<InventoryItemType, int> harvest = harvestValue();
            if (harvest == null)
            {
                return;
            }

            foreach (InventoryItemType type in harvest.Keys)
            {
                uint ct = (uint)harvest[type];
                while (ct > 0)
                {
                    uint amt = Math.Min(ITEMBAG.getStackSize(type), ct);
                    ct -= amt;
                    InventoryItem item = new InventoryItem(type);
                    item.stackSize = amt;
                    crew.placeInFirstSlot(item);

                    if (cosm == PROCESS_REGISTER.currentCosm)
                    {
                        FloatyText text = new FloatyText("+" + item.stackSize.ToString() + " " + type.ToString(), position + RANDOM.squareVector(32));
                        text.scale = assetScale;
                        cosm.newAnims.Enqueue(text);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the harvest straight to the character's resource totals instead of the inventory,
        /// with one floating text per item type when the map is shown.
        /// </summary>
        public void magicHarvest(MicroCosm cosm)
        {
            Dictionary<InventoryItemType, int> harvest = harvestValue();
            if (harvest == null)
            {
                return;
            }

            foreach (InventoryItemType type in harvest.Keys)
            {
                uint ct = (uint)harvest[type];
                long ct2 = CHARACTER_DATA.getResource(type) + ct;
                CHARACTER_DATA.setResource(type, ct2);

                if (cosm == PROCESS_REGISTER.currentCosm)
                {
                    FloatyText text = new FloatyText("+" + ct.ToString() + " " + type.ToString(), position + RANDOM.squareVector(32));
                    text.scale = assetScale;
                    cosm.newAnims.Enqueue(text);
                }
            }
        }
        

        /// <summary>
        /// Plants a copy of this crystal about doubleRadius away once the seed reserves cover the
        /// spread costs and the retry wait has passed. A genome with no growth, shell or battery
        /// genes has zero costs and never spreads.
        /// </summary>
        private void trySpread(MicroCosm cosm)
        {
            if (seedRetryCounter < 10)
            {
                seedRetryCounter++;
                return;
            }

            if (spreadCostE + spreadCostM <= 0 || seedE < spreadCostE || seedM < spreadCostM)
            {
                return;
            }
            

            //try to spread to one node doubleRadius away, onto a crystal surface
            Vector2 move = SCREEN_MANAGER.AngleToVector((float)(RANDOM.NextDouble() * MathHelper.TwoPi)) * doubleRadius;
            move += position;
            int moveCell = cosm.nodeAt(move);
            // Node index 0 is rejected along with out-of-range ones, and any rejection of the
            // target node resets the wait to ten more calls.
            if (moveCell <= 0 || moveCell >= cosm.smartNodes.Length)
            {
                seedRetryCounter = 0;
                return;
            }

            SmartNode node = cosm.smartNodes[moveCell];
            if (node == null || !node.passable)
            {
                seedRetryCounter = 0;
                return;
            }

            // The node counts as a good surface if any of its four corner tiles uses tile sheet
            // -4.
            bool goodSurface = false;
            if (node.topLeft != null && node.topLeft.tileSheet == -4)
            {
                goodSurface = true;
            }
            if (node.topRight != null && node.topRight.tileSheet == -4)
            {
                goodSurface = true;
            }
            if (node.botLeft != null && node.botLeft.tileSheet == -4)
            {
                goodSurface = true;
            }
            if (node.botRight != null && node.botRight.tileSheet == -4)
            {
                goodSurface = true;
            }

            if (!goodSurface)
            {
                seedRetryCounter = 0;
                return;
            }

            // The point snaps to the node's walking location before the spacing check, and a
            // crowded spot returns without resetting seedRetryCounter, so a new direction is tried
            // on the very next call.
            move = cosm.walkingLocation(moveCell);
            foreach (CrystalMonster c in cosm.crystals)
            {
                if (Vector2.Distance(c.position, move) < doubleRadius)
                {
                    return;
                }
            }

            // The child gets its own genome copy and the parent pays by having its seed reserves
            // emptied, while its energy and minerals are untouched.
            cosm.crystals.Add(new CrystalMonster((CrystalBranch)genome.makeCopy(), move));
            seedE = 0;
            seedM = 0;
            seedRetryCounter = 0;

        }
        
        /// <summary>
        /// Applies each active gene's effect in row order, recursing into smaller sub-branches,
        /// then runs the glow chance and bud growth check. Because this tail runs for every branch
        /// ticked, nested branches add extra glow chances and growth steps per frame, and at that
        /// point size counts only the genes seen so far.
        /// </summary>
        private void tick(CrystalBranch branch)
        {
            for (int i = 0; i < branch.tiles.Length; i++)
            {
                for (int j = 0; j < branch.tiles[i].Length; j++)
                {
                    CrystalGene g = branch.tiles[i][j];
                    if (g != null && g.active)
                    {
                        size++;
                        switch (g.crystalType)
                        {
                            case CrystalType.collector:
                                this.energy++;
                                break;
                            case CrystalType.root:
                                // Roots yield minerals only in the last column of their row.
                                if (j == branch.tiles[i].Length - 1)
                                {
                                    minerals++;
                                }
                                break;
                            case CrystalType.growth:
                                // Each growth gene asks for 4 units per tick; doGrowth trims that
                                // to what the pools can pay.
                                if (energy > 0 && minerals > 0)
                                {
                                    doGrowth(i, j, branch, 4);
                                }
                                break;
                            case CrystalType.flower:
                                // Flowers move up to 8 energy and 8 minerals per tick into the
                                // seed reserves, never past the spread cost. Example: energy 5,
                                // seedE 280 and spreadCostE 290 move 5.
                                if (seedE < spreadCostE)
                                {
                                    int amt = Math.Min(energy, 8);
                                    amt = Math.Min(amt, spreadCostE - seedE);
                                    energy -= amt;
                                    seedE += amt;
                                }
                                if (seedM < spreadCostM)
                                {
                                    int amt = Math.Min(minerals, 8);
                                    amt = Math.Min(amt, spreadCostM - seedM);
                                    minerals -= amt;
                                    seedM += amt;
                                }
                                break;
                            case CrystalType.lense:
                                doLense(i, j, branch);
                                break;
                            case CrystalType.iron_facet:
                                // Each facet soaks up one energy and one mineral per tick until
                                // built reaches 1000.
                                if (energy > 0 && minerals > 0 && g.built < 1000)
                                {
                                    energy--;
                                    minerals--;
                                    g.built++;
                                }
                                break;
                            case CrystalType.gold_facet:
                                if (energy > 0 && minerals > 0 && g.built < 1000)
                                {
                                    energy--;
                                    minerals--;
                                    g.built++;
                                }
                                break;
                            case CrystalType.titanium_facet:
                                if (energy > 0 && minerals > 0 && g.built < 1000)
                                {
                                    energy--;
                                    minerals--;
                                    g.built++;
                                }
                                break;
                            case CrystalType.rhodium_facet:
                                if (energy > 0 && minerals > 0 && g.built < 1000)
                                {
                                    energy--;
                                    minerals--;
                                    g.built++;
                                }
                                break;
                            case CrystalType.mitraxit_facet:
                                if (energy > 0 && minerals > 0 && g.built < 1000)
                                {
                                    energy--;
                                    minerals--;
                                    g.built++;
                                }
                                break;
                            case CrystalType.battery:
                                // Here built acts as a done flag: the 80 bonus is paid once, on
                                // the first tick the battery is active with built at zero.
                                if (g.built == 0)
                                {
                                    g.built++;
                                    this.energy += 80;
                                }
                                break;
                            case CrystalType.shell:
                                if (g.built == 0)
                                {
                                    g.built++;
                                    this.minerals += 80;
                                }
                                break;
                            case CrystalType.resonator:
                                // Turns 8 energy into 1 mineral whenever at least 8 is available.
                                if (energy >= 8)
                                {
                                    energy -= 8;
                                    minerals++;
                                }
                                break;
                            case CrystalType.branch:
                                CrystalBranch bb = g as CrystalBranch;
                                // Requiring a strictly smaller grid means each level of recursion
                                // works on fewer tiles, so it cannot loop forever.
                                if (bb.tiles.Length < branch.tiles.Length)
                                {
                                    tick(bb);
                                }
                                branchCount++;
                                break;
                        }
                    }
                }
            }

            if (canGlow)
            {
                // While the map is shown, half of these calls emit a glow particle.
                if (RANDOM.Next(2) == 0)
                {
                    glow();
                }
            }

            // figure out how many buds to have out right now
            int ttl = 0;
            // The bud target grows slowly with size: 9 active genes give 2 stages, 100 give 7, and
            // the cap of 24 is reached at about 1,620.
            ttl = (int)Math.Pow(size, 0.43);
            ttl = MathHelper.Clamp(ttl, 0, 24);
            if (stageRenderSize < ttl)
            {
                // Only one stage is added per call, so the buds catch up to the target gradually.
                growVisually();
            }
            // At 12 rendered stages offMult is 0.125 + 0.875 * 0.5 = 0.5625.
            offMult = MathHelper.Lerp(growSpreadScale, 1, stageRenderSize / 24f);
        }

        /// <summary>
        /// Steps glowIndex forward by 0 to 2 and emits a particle at that bud if it has a stage.
        /// Overshooting past the last bud clamps to the centre with the stronger alpha of 0.75,
        /// while landing on it exactly keeps 0.35; for example, index 2 plus a roll of 2 gives 4,
        /// clamped to 3. After the centre the index wraps to 0, so every cycle ends on the centre
        /// bud.
        /// </summary>
        public void glow()
        {
            
            float alpha = 0.35f;
            glowIndex += RANDOM.Next(3);
            if (glowIndex >= budStages.Length)
            {
                glowIndex = budStages.Length - 1;
                alpha = 0.75f;
            }
            if (budStages[glowIndex] > 0)
            {
                PARTICLE.systems[21].addParticle(new Vector3(position + budOffsets[glowIndex] * offMult, 0), new Vector3(0.792f, 1, 0.408f), 3.7f, alpha);
            }
            if (glowIndex >= budStages.Length - 1)
            {
                glowIndex = 0;
            }
            
        }

        /// <summary>
        /// Spends up to amount on the nearest unfinished gene: the gene at (x, y), then its eight
        /// neighbours in a fixed order, then a wrapping scan of the whole grid from a random cell.
        /// Each step builds at most one gene and returns. If nothing here needs building and act is
        /// over 1, half of it goes to the centre of an active sub-branch found by the same kind of
        /// scan.
        /// </summary>
        private void doGrowth(int x, int y, CrystalBranch branch, int amount)
        {
            int act = Math.Min(minerals, amount);

            int maxBuild = this.energy / this.buildCost;
            // act is limited by minerals, the requested amount and what energy pays for at
            // buildCost each. Example: minerals 3, energy 10 and amount 4 give min(3, 4, 2) = 2.
            act = Math.Min(act, maxBuild);
            if (act <= 0)
            {
                return;
            }

            CrystalGene g = branch.tiles[x][y];
            if (g != null && !g.active)
            {
                // Never builds past the gene's cost: a gene needing 1 more takes act 1, costs 4
                // energy and 1 mineral, and becomes active.
                act = Math.Min(act, g.cost - g.built);
                g.built += act;
                this.energy -= act * this.buildCost;
                minerals -= act;
                if (g.built >= g.cost)
                {
                    g.active = true;
                }
                return;
            }
            // The neighbour order is (x, y-1), (x, y+1), then (x-1, y), (x-1, y-1), (x-1, y+1),
            // then the same three at x+1; the bounds use tiles.Length as the width of every row.
            if (y > 0)
            {
                g = branch.tiles[x][y - 1];
                if (g != null && !g.active)
                {
                    act = Math.Min(act, g.cost - g.built);
                    g.built += act;
                    this.energy -= act * this.buildCost;
                    minerals -= act;
                    if (g.built >= g.cost)
                    {
                        g.active = true;
                    }
                    return;
                }
            }
            if (y < branch.tiles.Length - 1)
            {
                g = branch.tiles[x][y + 1];
                if (g != null && !g.active)
                {
                    act = Math.Min(act, g.cost - g.built);
                    g.built += act;
                    this.energy -= act * this.buildCost;
                    minerals -= act;
                    if (g.built >= g.cost)
                    {
                        g.active = true;
                    }
                    return;
                }
            }

            if (x > 0)
            {
                g = branch.tiles[x - 1][y];
                if (g != null && !g.active)
                {
                    act = Math.Min(act, g.cost - g.built);
                    g.built += act;
                    this.energy -= act * this.buildCost;
                    minerals -= act;
                    if (g.built >= g.cost)
                    {
                        g.active = true;
                    }
                    return;
                }

                if (y > 0)
                {
                    g = branch.tiles[x - 1][y - 1];
                    if (g != null && !g.active)
                    {
                        act = Math.Min(act, g.cost - g.built);
                        g.built += act;
                        this.energy -= act * this.buildCost;
                        minerals -= act;
                        if (g.built >= g.cost)
                        {
                            g.active = true;
                        }
                        return;
                    }
                }

                if (y < branch.tiles.Length - 1)
                {
                    g = branch.tiles[x - 1][y + 1];
                    if (g != null && !g.active)
                    {
                        act = Math.Min(act, g.cost - g.built);
                        g.built += act;
                        this.energy -= act * this.buildCost;
                        minerals -= act;
                        if (g.built >= g.cost)
                        {
                            g.active = true;
                        }
                        return;
                    }
                }
            }

            if (x < branch.tiles.Length - 1)
            {
                g = branch.tiles[x + 1][y];
                if (g != null && !g.active)
                {
                    act = Math.Min(act, g.cost - g.built);
                    g.built += act;
                    this.energy -= act * this.buildCost;
                    minerals -= act;
                    if (g.built >= g.cost)
                    {
                        g.active = true;
                    }
                    return;
                }

                if (y > 0)
                {
                    g = branch.tiles[x + 1][y - 1];
                    if (g != null && !g.active)
                    {
                        act = Math.Min(act, g.cost - g.built);
                        g.built += act;
                        this.energy -= act * this.buildCost;
                        minerals -= act;
                        if (g.built >= g.cost)
                        {
                            g.active = true;
                        }
                        return;
                    }
                }

                if (y < branch.tiles.Length - 1)
                {
                    g = branch.tiles[x + 1][y + 1];
                    if (g != null && !g.active)
                    {
                        act = Math.Min(act, g.cost - g.built);
                        g.built += act;
                        this.energy -= act * this.buildCost;
                        minerals -= act;
                        if (g.built >= g.cost)
                        {
                            g.active = true;
                        }
                        return;
                    }
                }
            }

            // startJ returns to its starting column after each row, so every row is scanned from
            // the same random column and each cell is visited exactly once.
            int startI = RANDOM.Next(branch.tiles.Length);
            int startJ = RANDOM.Next(branch.tiles.Length);
            for (int i = 0; i < branch.tiles.Length; i++)
            {
                for (int j = 0; j < branch.tiles.Length; j++)
                {
                    g = branch.tiles[startI][startJ];
                    if (g != null && !g.active)
                    {
                        act = Math.Min(act, g.cost - g.built);
                        g.built += act;
                        this.energy -= act * this.buildCost;
                        minerals -= act;
                        if (g.built >= g.cost)
                        {
                            g.active = true;
                        }
                        return;
                    }
                    startJ++;
                    if (startJ >= branch.tiles.Length)
                    {
                        startJ = 0;
                    }
                }
                startI++;
                if (startI >= branch.tiles.Length)
                {
                    startI = 0;
                }

            }

            // After the full scan, startI and startJ are back at their random start, so the
            // sub-branch search begins at the same cell. The halved value is only an upper limit,
            // because the sub-branch recomputes act from its own pools, and the sub-branch needs
            // at least three rows and columns for (2, 2) to exist.
            if (act > 1) // give a break so scraps remain
            {
                act /= 2;
                for (int i = 0; i < branch.tiles.Length; i++)
                {
                    for (int j = 0; j < branch.tiles.Length; j++)
                    {
                        g = branch.tiles[startI][startJ];
                        if (g != null && g.crystalType == CrystalType.branch && g.active)
                        {
                            CrystalBranch b = g as CrystalBranch;
                            doGrowth(2, 2, b, act);
                            return;
                        }
                        startJ++;
                        if (startJ >= branch.tiles.Length)
                        {
                            startJ = 0;
                        }
                    }
                    startI++;
                    if (startI >= branch.tiles.Length)
                    {
                        startI = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one energy for each active collector among the up to eight neighbours, on top of
        /// what each collector earns itself; a lens fully ringed by collectors yields 8 per tick.
        /// </summary>
        private void doLense(int x, int y, CrystalBranch branch)
        {
            CrystalGene g;
            if (x > 0)
            {
                g = branch.tiles[x - 1][y];
                if (g != null && g.active && g.crystalType == CrystalType.collector)
                {
                    energy++;
                }
                if (y > 0)
                {
                    g = branch.tiles[x - 1][y - 1];
                    if (g != null && g.active && g.crystalType == CrystalType.collector)
                    {
                        energy++;
                    }
                }
                if (y < branch.tiles.Length - 1)
                {
                    g = branch.tiles[x - 1][y + 1];
                    if (g != null && g.active && g.crystalType == CrystalType.collector)
                    {
                        energy++;
                    }
                }
            }
            if (y > 0)
            {
                g = branch.tiles[x][y - 1];
                if (g != null && g.active && g.crystalType == CrystalType.collector)
                {
                    energy++;
                }
            }
            if (y < branch.tiles.Length - 1)
            {
                g = branch.tiles[x][y + 1];
                if (g != null && g.active && g.crystalType == CrystalType.collector)
                {
                    energy++;
                }
            }
            if (x < branch.tiles.Length - 1)
            {
                g = branch.tiles[x + 1][y];
                if (g != null && g.active && g.crystalType == CrystalType.collector)
                {
                    energy++;
                }
                if (y > 0)
                {
                    g = branch.tiles[x + 1][y - 1];
                    if (g != null && g.active && g.crystalType == CrystalType.collector)
                    {
                        energy++;
                    }
                }
                if (y < branch.tiles.Length - 1)
                {
                    g = branch.tiles[x + 1][y + 1];
                    if (g != null && g.active && g.crystalType == CrystalType.collector)
                    {
                        energy++;
                    }
                }
            }
        }

        /// <summary>
        /// Centre of a 128 by 128 bud frame, so each bud rotates around its own middle and sits
        /// centred on its offset.
        /// </summary>
        static Vector2 origin = new Vector2(64, 64);

        /// <summary>
        /// Draws each bud with a stage above zero at the position plus its offset times offMult,
        /// tinted and at assetScale; buds still at stage 0 stay invisible.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            // draw small crystals in the shell
            for (int i = 0; i < 4; i++)
            {
                if (budStages[i] > 0)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[23], position + budOffsets[i] * offMult, budArtSources[i], Color.GreenYellow, budRotations[i], origin, assetScale, SpriteEffects.None, 0); 
                }
            }
        }

    }
}
