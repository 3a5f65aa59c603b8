using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Lets crew dig through diggable rock tiles and harvest crystal monsters, and shows a tooltip
    /// describing the crystal under the cursor.
    /// </summary>
    public class Dig : Skill
    {
        Rectangle beamRect = new Rectangle(0, 0, 6, 0);
        Vector2 origin = new Vector2(3, 0);
        ToolTip tip;
        TipStatLarge status;
        TipStatSmall stat0;
        TipStatSmall stat1;
        TipStatSmall stat2;
        TipStatSmall stat3;
        TipCrystalElement diagram;

        /// <summary>
        /// The furthest distance the dig ray travels along empty tiles, in world units.
        /// </summary>
        const float range = 170;

        int harvestTimer;
        public Dig()
        {
            tip = new ToolTip();
            tip.tip = "Crystal";
            diagram = tip.addCrystal();
            status = tip.addStat("Value", "", true) as TipStatLarge;
            stat0 = tip.addStat("Size", "-", false) as TipStatSmall;
            stat1 = tip.addStat("Energy", "-", false) as TipStatSmall;
            stat2 = tip.addStat("Minerals", "-", false) as TipStatSmall;
            stat3 = tip.addStat("Seed", "-", false) as TipStatSmall;
        }

        /// <summary>
        /// Runs every frame while aiming. It fills the tooltip for the first crystal under a 2x2
        /// box at the cursor, and it also drains the harvest timer.
        /// </summary>
        public override void aim(Crew source, MicroCosm cosm, Vector2 target, Vector2 screenSpot)
        {
            diagram.setTarget(null);
            Rectangle targetBox = new Rectangle((int)target.X - 1, (int)target.Y - 1, 2, 2);
            foreach (CrystalMonster c in cosm.crystals)
            {
                if (c.bbox.Intersects(targetBox))
                {
                    //target this monster
                    diagram.setTarget(c);
                    int totalValue = 0;
                    var loot = c.harvestValue();
                    if (loot != null) foreach (int b in loot.Values) { totalValue += b; }
                    status.updateStat(totalValue.ToString());
                    stat0.updateStat(c.size.ToString());
                    stat1.updateStat(c.energy.ToString());
                    stat2.updateStat(c.minerals.ToString());
                    // The seed stat is only written when there is stored seed, so it otherwise
                    // keeps the value shown for an earlier crystal.
                    float tempSeed = c.seedE + c.seedM;
                    if (tempSeed > 0)
                    {
                        tempSeed /= c.spreadCostE + c.spreadCostM;
                        stat3.updateStat(tempSeed.ToString() + "%");
                    }
                    SCREEN_MANAGER.toolTip = tip;
                    tip.position = screenSpot;
                    break;
                }
            }
            //handle the harvest timer that counts how long dig is activated for
            if (harvestTimer > 0)
            {
                // The timer goes up by 2 per activation and down by 1 per aim call, so it only
                // rises while digging continues. Reaching 120 takes about 120 calls with both
                // running.
                harvestTimer--;
            }
        }

        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.bodyPointing && source.heldItem.GetType() == typeof(Digger))
            {
                //find the crystal in the swath and start a harvest or give extra digs past it.
                Digger digger = source.heldItem as Digger;
                digger.active = true;
                CrystalMonster crystal = null;
                Rectangle targetBox = new Rectangle((int)target.X - 1, (int)target.Y - 1, 2, 2);
                foreach (CrystalMonster c in cosm.crystals)
                {
                    if (c.bbox.Intersects(targetBox))
                    {
                        crystal = c;
                        digger.spot = crystal.position;
                        //successful target, start digging
                        break;
                    }
                }
                if (crystal != null)
                {
                    //increment the counter toward harvest
                    harvestTimer += 2;
                    //once enough harvest time has built up, collect the crystal and remove it from the cosm
                    if (harvestTimer >= 120)
                    {
                        // The local player's avatar on the home base ship can always harvest,
                        // without passing canHarvest.
                        bool magic = source == PLAYER.avatar && PLAYER.currentGame != null && cosm.ship.id == PLAYER.currentGame.homeBaseId;
                        if (crystal.canHarvest(source)|| magic)
                        {
                            //remove crystal
                            cosm.crystals.Remove(crystal);
                            harvestTimer = 0;
                            if (magic)
                            {crystal.magicHarvest(cosm);}
                            else
                            {crystal.harvest(source, cosm);}
                            //8% chance to get a spore
                            if (RANDOM.chance(0.08) && source.countSpaceForItem(InventoryItemType.crystal_spore) > 0)
                            {
                                source.placeInFirstSlot(new InventoryItem(InventoryItemType.crystal_spore));
                            }
                        }
                    }
                }
                else
                {
                    //there is no crystal, keep digging if the digging is active

                    if (digger.timer >= digger.timePerPoint)
                    {
                        //digging is active and the refresh timer is done
                        digger.timer = 0;
                        int col = 0;
                        int row = 0;
                        //the direction that the digger is facing:
                        Vector2 perpetrate = source.position;
                        // The ray moves in steps of 4 units from the crew position toward the
                        // target. If the target equals the position, Normalize returns NaN.
                        Vector2 dir = Vector2.Normalize(target - perpetrate);
                        dir *= 4;
                        float dist = 0;
                        //for the duration of the range of the digger
                        while (dist < range)
                        {
                            //find the tile that is being dug
                            col = (int)perpetrate.X / 16;
                            row = (int)perpetrate.Y / 16;
                            //check to see if it is inside the room
                            if (col < 0 || row < 0 ||
                                col >= cosm.width ||
                                row >= cosm.height)
                            {//out side
                                break;
                            }
                            else
                            {//inside
                                int index = col + row * cosm.width;
                                // The first tile that blocks air stops the ray. It is dug only
                                // when its owner is diggable; otherwise digging simply ends.
                                if (cosm.tiles[index].airBlocking)
                                {//digging start
                                    //check if it can be dug
                                    if (cosm.tiles[index].owner == null
                                        || cosm.tiles[index].owner.type != ModuleType.diggable)
                                    {
                                        break;//end digging
                                    }
                                    //update the value of the hit spot                                
                                    hitSpot(index, source, cosm);
                                    break;
                                }
                                else
                                {//digging continue
                                    // Distance only counts across open tiles.
                                    dist += 4;
                                }
                            }
                            //move the digger further along its axis
                            perpetrate += dir;
                        }
                        // The beam endpoint is drawn at the point where the ray stopped.
                        digger.spot = perpetrate;//if its not acivated the spot won't be drawn
                    }
                }

            }
        }


        /// <summary>
        /// Draws the dig beam as a stretched 6-pixel-wide strip from the crew position to the dig
        /// spot.
        /// </summary>
        public override void draw(SpriteBatch batch, Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem != null)
            {
                if (source.heldItem.GetType() == typeof(Digger))
                {
                    Digger digger = source.heldItem as Digger;
                    if (digger.active)
                    {
                        beamRect.Height = (int)Vector2.Distance(source.position, digger.spot);
                        //rotation is equal to the difference between location and target
                        Vector2 drawMid = source.position + (Vector2.Normalize(target - source.position) * (beamRect.Height / 2));
                        origin.Y = beamRect.Height / 2;

                        batch.Draw(SCREEN_MANAGER.GameArt[13], drawMid,
                            beamRect, Color.Aqua,SCREEN_MANAGER.VectorToAngle(target - source.position), origin, 1, SpriteEffects.None, 0);
                        //set the Digger inactive when this is done since the next draw might not come


                        digger.active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Damages a diggable tile by 16 each hit. Once it reaches 64 or less, the loot is given
        /// and the tile becomes its result tile. If the inventory is full, the tile stays at low
        /// health.
        /// </summary>
        private void hitSpot(int index, Crew source, MicroCosm cosm)
        {
            Diggable hitTile = cosm.tiles[index].owner as Diggable;
            SpriteUpdate tileUpdate = SpriteUpdate.newPooled();
            // Starting from 255, this threshold is reached after 12 hits, since 255 - 12*16 = 63.
            if (cosm.tiles[index].A <= 64)
            {
                InventoryItem loot = new InventoryItem(hitTile.lootType);
                //store the loot or delete it
                if (source.placeInFirstSlot(loot))
                {
                    Module result = TILEBAG.getModule(hitTile.resultTile);
                    //change tile into it's result
                    cosm.tiles[index].artSource = new Rectangle(result.tiles[0].U, result.tiles[0].V, 16, 16);
                    cosm.tiles[index].Y = 0;
                    cosm.tiles[index].inside = result.tiles[0].inside;
                    cosm.tiles[index].blocking = result.tiles[0].blocking;
                    cosm.tiles[index].airBlocking = result.tiles[0].airBlocking;
                    cosm.tiles[index].connectUp = result.tiles[0].connectUp;
                    cosm.tiles[index].connectDown = result.tiles[0].connectDown;
                    cosm.tiles[index].connectLeft = result.tiles[0].connectLeft;
                    cosm.tiles[index].connectRight = result.tiles[0].connectRight;
                    cosm.tiles[index].repairable = result.tiles[0].repairable;
                    cosm.tiles[index].tileSheet = result.tileSheet;
                    cosm.tiles[index].rotation = result.rotation;
                    cosm.tiles[index].A = 255;
                    cosm.tiles[index].owner = null;
                    tileUpdate.add(index, false, hitTile.resultTile);
                }
            }
            else
            {
                //reduce the tile's health by 16
                cosm.tiles[index].A -= 16;
                tileUpdate.add(index, false, true, (byte)16);
            }
            // The change is published and paths are rebuilt even when nothing changed because the
            // inventory was full.
            cosm.publisher.publishCosm(tileUpdate);
            cosm.healthCheckUrgency++;
            cosm.preparePaths();
        }
    }
}
