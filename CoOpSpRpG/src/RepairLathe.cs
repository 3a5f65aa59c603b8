/*
 * Repairs ship tiles with a held repair gun and shows a status tooltip for the module under the
 * cursor. Local use enters through activate, which checks the gun's timer and then tries the aimed
 * cell and its four neighbours through activateAtIndex. replay applies a repair reported by
 * another client, netActivate only spawns particles and tells the battle session, and the
 * flat-index activate repairs a tile by its index. Every change to tile alpha goes through one of
 * the two repairIfHaveGoo overloads, which size the repair, pay for it from the gun's goo, raise
 * the tile alpha and publish a SpriteUpdate. The gun's timer and goo are shared across calls, and
 * each timed entry point resets the timer before it looks at any tile.
 */
using System;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Repair gun skill: shows module tooltips, repairs hull tiles and module tiles with goo, and
    /// spawns repair particles.
    /// </summary>
    public class RepairLathe : Skill
    {
        /// <summary>
        /// Detail colours for the tooltip: the first marks a working module, the second a damaged
        /// one or a reactor in emergency shutdown.
        /// </summary>
        Color workingColor = new Color(197, 250, 255, 220);
        Color disabledColor = new Color(161, 0, 0, 255);
        /// <summary>
        /// One tooltip and its three stat rows are built once and reused, and aim overwrites their
        /// values each time it runs instead of making new objects.
        /// </summary>
        ToolTip tip;
        TipStatDynamic status;
        TipStatDynamic statEnergy;
        TipStatDynamic statHeat;
        /// <summary>
        /// Particle travel time in seconds; particle speed is the distance divided by this.
        /// </summary>
        const float partDur = 1.5f;
        /// <summary>
        /// The handles returned by addDynamic are kept so that aim can update or hide each row
        /// directly.
        /// </summary>
        public RepairLathe() {

            tip = new ToolTip();
            tip.tip = "Module";
            status = tip.addDynamic("Structure", StatProgressType.structure);
            statEnergy = tip.addDynamic("Energy", StatProgressType.energy);
            statHeat = tip.addDynamic("Temperature", StatProgressType.heat);
            tip.tierIcontype = TierIcon.none;
        }

        /// <summary>
        /// Runs only while the body is pointing; when no module tile is under the cursor, nothing
        /// here touches SCREEN_MANAGER.toolTip.
        /// </summary>
        public override void aim(Crew source, MicroCosm cosm, Vector2 target, Vector2 screenSpot)
        {
            if (source.bodyPointing)
            {
                
                // The tooltip is anchored at the bottom left corner of the screen.
                Vector2 screenCorner = new Vector2(0, (float)SCREEN_MANAGER.Device.Viewport.Height);
                // Pixel to cell by truncating division, e.g. target (40, 70) with width 50 gives
                // cell (2, 4) and flat index 202.
                int gridX = (int)(target.X / 16);
                int gridY = (int)(target.Y / 16);
                int encodedIndex = gridX + gridY * cosm.width;
                // The check bounds the flat index, not the column, so a cell past the right edge
                // lands at the start of the next row.
                if (encodedIndex >= 0 && encodedIndex < cosm.tiles.Length)
                {
                    // Only visible tiles that belong to a module get a tooltip; loose hull tiles
                    // have a null owner and show nothing.
                    if (cosm.tiles[encodedIndex] != null && cosm.tiles[encodedIndex].A > 0 && cosm.tiles[encodedIndex].owner != null)
                    {
                        // Both optional rows start hidden, and only a reactor or a powered module
                        // shows one of them again below.
                        statHeat.visible = false;
                        statEnergy.visible = false;
                        Module mod = cosm.tiles[encodedIndex].owner;
                        // Health is shown as a percentage to one decimal place, e.g. 0.8734
                        // becomes 87.3.
                        status.updateStat((float)Math.Round(mod.checkHealth() * 100, 1), 100);
                        // Starts from the working state; the reactor and damage checks below can
                        // replace the text and colour.
                        tip.botLeftText = "Operational";
                        tip.detailColor = workingColor;
                        // A module with its own tooltip object lends that tooltip's title;
                        // otherwise its plain toolTip string is used.
                        if (mod.tip != null)
                        {
                            tip.tip = mod.tip.tip;
                        }
                        else
                        {
                            tip.tip = mod.toolTip;
                        }
                        // A reactor is found by its type enum and then cast, and because of the
                        // else-if it never shows the energy row.
                        if (mod.type == ModuleType.reactor)
                        {
                            Reactor r = mod as Reactor;
                            // Heat is a fraction of capacity that is compared with maxTemp, so
                            // maxTemp works as a fraction too.
                            float percentHeat = r.heat / r.heatCapacity;
                            // E.g. heat 450 with heatCapacity 600 gives 0.75; with a maxTemp of
                            // 0.7 this reads as an emergency shutdown.
                            if (percentHeat >= r.maxTemp)
                            {
                                tip.botLeftText = "Emergency shutdown";
                                tip.detailColor = disabledColor;
                            }
                            // The row shows heat as a percentage out of 100, e.g. 0.75 is shown as
                            // 75.0, and maxTemp is passed along as well.
                            statHeat.updateStat((float)Math.Round(100 * percentHeat, 1), (float)Math.Round((float)100, 1), r.maxTemp);
                            statHeat.visible = true;
                        }
                        else if (mod.GetType() == typeof(Powered) || mod.GetType().IsSubclassOf(typeof(Powered)))
                        {
                            Powered p = mod as Powered;
                            // Current power is rounded to a whole number and capacity to one
                            // decimal place.
                            statEnergy.updateStat((float)Math.Round(p.currentPower, 0), (float)Math.Round(p.capacity, 1));
                            statEnergy.visible = true;
                        }
                        // A damaged state overrides "Operational" and the reactor shutdown text.
                        if (!mod.functioning)
                        {
                            tip.botLeftText = "Damaged";
                            tip.detailColor = disabledColor;
                        }
                        // The tooltip is handed to the screen manager and then moved to the
                        // corner, on every call while the cursor rests on a module.
                        SCREEN_MANAGER.toolTip = tip;
                        tip.position = screenCorner;
                    }
                }
            }
        }

        
        /// <summary>
        /// Runs another client's repair again on this cosm; this should match activateAtIndex,
        /// except that the use is not reported again.
        /// </summary>
        public override void replay(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
            // Runs only for a repair gun and a non-null cosm; this path neither checks nor resets
            // the gun's timer.
            if (source.heldItem.GetType() == typeof(RepairGun) && cosm != null)
            {
                RepairGun repair = source.heldItem as RepairGun;
                int gridX = (int)(target.X / 16);
                int gridY = (int)(target.Y / 16);
                int encodedIndex = gridX + gridY * cosm.width;
                // Same pixel-to-cell conversion and flat-index bound as in aim.
                if (encodedIndex >= 0 && encodedIndex < cosm.tiles.Length)
                {
                    // Tiles that are not repairable are ignored, whether or not they belong to a
                    // module.
                    if (cosm.tiles[encodedIndex] != null && cosm.tiles[encodedIndex].repairable)
                    {
                        if (cosm.tiles[encodedIndex].owner != null)
                        {
                            // repair a module
                            Module mod = cosm.tiles[encodedIndex].owner;
                            // A module at full hitpoints is skipped without scanning its tiles.
                            if (mod.hitpoints < mod.hitpointsMax)
                            {
                                // The range test passes when any one tile of the module is within
                                // the gun's range of the crew, not only the aimed tile.
                                bool inRangeToRepair = false;
                                // the module is damaged but is it visable to the player
                                foreach (ModTile mt in mod.tiles)
                                {
                                    // mt.X holds a flat tile index; it is split into a cell and
                                    // moved to the cell centre, e.g. index 203 with width 100
                                    // gives (56, 40).
                                    Vector2 pos = new Vector2(8 + (mt.X % cosm.width) * 16, 8 + ((mt.X / cosm.width) * 16));
                                    if (Vector2.Distance(source.position, pos) < repair.range)
                                    {
                                        inRangeToRepair = true;
                                        break;
                                    }
                                }
                                if (inRangeToRepair)
                                {
                                    // The scan starts at a random tile and wraps around, checking
                                    // each tile at most once, so repairs spread across the module.
                                    int toRepair = RANDOM.Next(mod.tiles.Length);
                                    bool canRepair = false;
                                    int attempts = 0;
                                    // Because toRepair is moved forward before it is read, the
                                    // random start is checked last; with 4 tiles and a start of 2
                                    // the order is 3, 0, 1, 2.
                                    while (!canRepair && attempts < mod.tiles.Length)
                                    {
                                        toRepair++;
                                        attempts++;
                                        if (toRepair >= mod.tiles.Length)
                                        {
                                            toRepair = 0;
                                        }
                                        // Tiles already at full alpha are passed over.
                                        if (mod.tiles[toRepair].A < 255)
                                        {
                                            // Neighbours 1, 3, 4 and 6 are read as the four edge
                                            // neighbours; a tile can be rebuilt only next to one
                                            // with any alpha, so repairs grow from what is still
                                            // there.
                                            if (mod.tiles[toRepair].neighbors[1] != null && mod.tiles[toRepair].neighbors[1].A > 0)
                                            {
                                                canRepair = true;
                                                break;
                                            }
                                            else if (mod.tiles[toRepair].neighbors[3] != null && mod.tiles[toRepair].neighbors[3].A > 0)
                                            {
                                                canRepair = true;
                                                break;
                                            }
                                            else if (mod.tiles[toRepair].neighbors[4] != null && mod.tiles[toRepair].neighbors[4].A > 0)
                                            {
                                                canRepair = true;
                                                break;
                                            }
                                            else if (mod.tiles[toRepair].neighbors[6] != null && mod.tiles[toRepair].neighbors[6].A > 0)
                                            {
                                                canRepair = true;
                                                break;
                                            }
                                        }
                                    }
                                    // When no damaged tile has a standing neighbour, the replay
                                    // changes nothing, and the result of repairIfHaveGoo is not
                                    // used either way.
                                    if (canRepair)
                                    {
                                        repairIfHaveGoo(source, cosm, mod, repair, toRepair);
                                    }
                                }
                            }
                        }
                        else if (cosm.tiles[encodedIndex].A < 255)
                        {
                            // only repair if this repairable has adjacent repairable that exists already.
                            if (Vector2.Distance(source.position, target) < repair.range)
                            {
                                // For a loose tile the range runs from the crew to the aimed point
                                // itself, and the same four neighbour slots decide whether it can
                                // be rebuilt.
                                bool canRepair = false;
                                if (cosm.tiles[encodedIndex].neighbors[1] != null && cosm.tiles[encodedIndex].neighbors[1].A > 0)
                                {
                                    canRepair = true;
                                }
                                else if (cosm.tiles[encodedIndex].neighbors[3] != null && cosm.tiles[encodedIndex].neighbors[3].A > 0)
                                {
                                    canRepair = true;
                                }
                                else if (cosm.tiles[encodedIndex].neighbors[4] != null && cosm.tiles[encodedIndex].neighbors[4].A > 0)
                                {
                                    canRepair = true;
                                }
                                else if (cosm.tiles[encodedIndex].neighbors[6] != null && cosm.tiles[encodedIndex].neighbors[6].A > 0)
                                {
                                    canRepair = true;
                                }
                                if (canRepair)
                                {
                                    repairIfHaveGoo(source, cosm, repair, encodedIndex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only visual: particles fly toward the aimed cell for any non-null tile there, with no
        /// repairable, range or damage check and no tile change.
        /// </summary>
        public override void animate(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
            int gridX = (int)(target.X / 16);
            int gridY = (int)(target.Y / 16);
            int encodedIndex = gridX + gridY * cosm.width;
            if (encodedIndex >= 0 && encodedIndex < cosm.tiles.Length)
            {
                if (cosm.tiles[encodedIndex] != null)
                {
                    sendParticle(encodedIndex, cosm, source.position);
                }
            }
        }

        /// <summary>
        /// When the aimed cell gives no repair, the four neighbour cells are tried in turn: left,
        /// right, up, then down.
        /// </summary>
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            // The index bound and the tile checks run inside activateAtIndex for each cell it
            // tries.
            if (source.heldItem.GetType() == typeof(RepairGun))
            {
                RepairGun repair = source.heldItem as RepairGun;
                // The timer is reset before any cell is tried, so a use that repairs nothing still
                // waits a full timePerPoint before the next try.
                if (repair.timer >= repair.timePerPoint)
                {
                    repair.timer = 0;
                    int gridX = (int)(target.X / 16);
                    int gridY = (int)(target.Y / 16);
                    int encodedIndex = gridX + gridY * cosm.width;
                    // Each step adjusts the cell from the step before, e.g. from (5, 5) the order
                    // is (5, 5), (4, 5), (6, 5), (5, 4), (5, 6), and the first step that returns
                    // true ends the search.
                    if (!activateAtIndex(source, cosm, target, encodedIndex, repair))
                    {
                        // Changing gridX moves the flat index, so at a row edge the neighbour
                        // wraps onto the adjacent row.
                        gridX -= 1;
                        encodedIndex = gridX + gridY * cosm.width;
                        // target is passed unchanged to every step, so the loose-tile range and
                        // the reported position refer to the original click, not to the neighbour.
                        if (!activateAtIndex(source, cosm, target, encodedIndex, repair))
                        {
                            gridX += 2;
                            encodedIndex = gridX + gridY * cosm.width;
                            if (!activateAtIndex(source, cosm, target, encodedIndex, repair))
                            {
                                gridX -= 1;
                                gridY -= 1;
                                encodedIndex = gridX + gridY * cosm.width;
                                if (!activateAtIndex(source, cosm, target, encodedIndex, repair))
                                {
                                    gridY += 2;
                                    encodedIndex = gridX + gridY * cosm.width;
                                    activateAtIndex(source, cosm, target, encodedIndex, repair);
                                }
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Returns true once repairIfHaveGoo has been called, even when the goo then runs short;
        /// false lets activate move on to the next neighbour.
        /// </summary>
        private bool activateAtIndex(Crew source, MicroCosm cosm, Vector2 target, int index, RepairGun repair)
        {
            if (index >= 0 && index < cosm.tiles.Length)
            {
                // Use is reported as soon as a repairable tile is found, before it is known
                // whether anything is repaired, so one activate can report several times while it
                // tries the neighbours.
                if (cosm.tiles[index] != null && cosm.tiles[index].repairable) 
                {
                    // tell the other clients the player is trying to repair the area
                    cosm.reportItemUse(source, cosm, target);
                    if (cosm.tiles[index].owner != null)
                    {
                        // repair a module
                        Module mod = cosm.tiles[index].owner;
                        // A fully repaired module ends in false here, which sends activate on to
                        // the next neighbour.
                        if (mod.hitpoints < mod.hitpointsMax)
                        {
                            bool inRangeToRepair = false;
                            // the module is damaged but is it visable to the player
                            foreach (ModTile mt in mod.tiles)
                            {
                                Vector2 pos = new Vector2(8 + (mt.X % cosm.width) * 16, 8 + ((mt.X / cosm.width) * 16));
                                if (Vector2.Distance(source.position, pos) < repair.range)
                                {
                                    inRangeToRepair = true;
                                    break;
                                }
                            }
                            if (inRangeToRepair)
                            {
                                // The scan checks each module tile once, starting just after a
                                // random index and wrapping at the end.
                                int toRepair = RANDOM.Next(mod.tiles.Length);
                                bool canRepair = false;
                                int attempts = 0;
                                while (!canRepair && attempts < mod.tiles.Length)
                                {
                                    toRepair++;
                                    attempts++;
                                    if (toRepair >= mod.tiles.Length)
                                    {
                                        toRepair = 0;
                                    }
                                    if (mod.tiles[toRepair].A < 255)
                                    {
                                        if (mod.tiles[toRepair].neighbors[1] != null && mod.tiles[toRepair].neighbors[1].A > 0)
                                        {
                                            canRepair = true;
                                            break;
                                        }
                                        else if (mod.tiles[toRepair].neighbors[3] != null && mod.tiles[toRepair].neighbors[3].A > 0)
                                        {
                                            canRepair = true;
                                            break;
                                        }
                                        else if (mod.tiles[toRepair].neighbors[4] != null && mod.tiles[toRepair].neighbors[4].A > 0)
                                        {
                                            canRepair = true;
                                            break;
                                        }
                                        else if (mod.tiles[toRepair].neighbors[6] != null && mod.tiles[toRepair].neighbors[6].A > 0)
                                        {
                                            canRepair = true;
                                            break;
                                        }
                                    }
                                }
                                if (canRepair)
                                {
                                    repairIfHaveGoo(source, cosm, mod, repair, toRepair);
                                    return true;
                                }
                            }
                        }
                    }
                    else if (cosm.tiles[index].A < 255)
                    {
                        // only repair if this repairable has adjacent repairable that exists already.
                        if (Vector2.Distance(source.position, target) < repair.range)
                        {
                            // A loose tile needs the click within range and at least one standing
                            // neighbour in slots 1, 3, 4 or 6.
                            bool canRepair = false;
                            if (cosm.tiles[index].neighbors[1] != null && cosm.tiles[index].neighbors[1].A > 0)
                            {
                                canRepair = true;
                            }
                            else if (cosm.tiles[index].neighbors[3] != null && cosm.tiles[index].neighbors[3].A > 0)
                            {
                                canRepair = true;
                            }
                            else if (cosm.tiles[index].neighbors[4] != null && cosm.tiles[index].neighbors[4].A > 0)
                            {
                                canRepair = true;
                            }
                            else if (cosm.tiles[index].neighbors[6] != null && cosm.tiles[index].neighbors[6].A > 0)
                            {
                                canRepair = true;
                            }
                            if (canRepair)
                            {
                                repairIfHaveGoo(source, cosm, repair, index);
                                return true;
                            }
                        }
                    }
                }
            }
            // Indices off the array, tiles that are not repairable, full modules and loose tiles
            // with no standing neighbour all end here.
            return false;
        }

        /// <summary>
        /// Client-side path: it uses the same item and timer checks as activate but tries only the
        /// aimed cell, with no neighbour steps.
        /// </summary>
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            if (source.heldItem.GetType() == typeof(RepairGun))
            {
                RepairGun repair = source.heldItem as RepairGun;
                if (repair.timer >= repair.timePerPoint)
                {
                    repair.timer = 0;
                    int gridX = (int)(target.X / 16);
                    int gridY = (int)(target.Y / 16);
                    int encodedIndex = gridX + gridY * cosm.width;
                    if (encodedIndex >= 0 && encodedIndex < cosm.tiles.Length)
                    {
                        // Unlike the local path, this only spawns particles and never changes
                        // tiles or uses goo; the server applies the repair.
                        if (cosm.tiles[encodedIndex] != null && cosm.tiles[encodedIndex].repairable) // prevent repairing beyond the ship, or repairing unexisting walls, for other modules it does work, but counts as a effect event with a null origin.
                        {
                            if (cosm.tiles[encodedIndex].owner != null)
                            {
                                // repair a module
                                Module mod = cosm.tiles[encodedIndex].owner;
                                // There is no hitpoints check here, so a module in range gets
                                // particles even at full health.
                                bool inRangeToRepair = false;
                                // the module is damaged but is it visable to the player
                                foreach (ModTile mt in mod.tiles)
                                {
                                    Vector2 pos = new Vector2(8 + (mt.X % cosm.width) * 16, 8 + ((mt.X / cosm.width) * 16));
                                    if (Vector2.Distance(source.position, pos) < repair.range)
                                    {
                                        inRangeToRepair = true;
                                        break;
                                    }
                                }
                                if (inRangeToRepair)
                                {
                                    int toRepair = RANDOM.Next(mod.tiles.Length);
                                    // A random module tile is used for the particle, damaged or
                                    // not.
                                    sendParticle(mod.tiles[toRepair].X, cosm, source.position);
                                }
                            }
                            else if(Vector2.Distance(source.position, target) < repair.range)
                            {
                                // A loose tile needs only the range here, not damage or a standing
                                // neighbour.
                                sendParticle(encodedIndex, cosm, source.position);
                            }
                        }
                    }
                    // The session is told about every activation that passed the timer check, even
                    // when no tile was hit.
                    session.itemActivation(target);
                }
            }
        }
        /// <summary>
        /// Repairs by flat tile index. Returns false only when a damaged module has no rebuildable
        /// tile; index 0 is always skipped.
        /// </summary>
        public bool activate(Crew source, MicroCosm cosm, int target)
        {

            // This overload has no range check; it relies on the tile index alone.
            if (source.heldItem.GetType() == typeof(RepairGun))
            {
                RepairGun repair = source.heldItem as RepairGun;
                // When the timer has not run out, or the item is not a repair gun, the method
                // still ends in true.
                if (repair.timer >= repair.timePerPoint)
                {
                    repair.timer = 0;
                    int encodedIndex = target;
                    // The bound is > 0, so the first tile can never be repaired here.
                    if (encodedIndex > 0 && encodedIndex < cosm.tiles.Length)
                    {
                        if (cosm.tiles[encodedIndex] != null)
                        {
                            // Loose tiles must be damaged, while module tiles pass here and the
                            // module's hitpoints decide below.
                            if (cosm.tiles[encodedIndex].repairable && (cosm.tiles[encodedIndex].A < 255 || cosm.tiles[encodedIndex].owner != null))
                            {
                                // The reported position is the tile's top left corner, not its
                                // centre.
                                float posX = (encodedIndex % cosm.width) * 16;
                                float posY = (encodedIndex / cosm.width) * 16;
                                cosm.reportItemUse(source, cosm, new Vector2(posX, posY));
                                // A loose tile here is repaired without the neighbour check that
                                // the other paths use.
                                if (cosm.tiles[encodedIndex].owner == null)
                                {
                                    repairIfHaveGoo(source, cosm, repair, encodedIndex);
                                }
                                else
                                {
                                    // repair a module
                                    Module mod = cosm.tiles[encodedIndex].owner;
                                    // A full module falls through to true without any repair.
                                    if (mod.hitpoints < mod.hitpointsMax)
                                    {
                                        int toRepair = RANDOM.Next(mod.tiles.Length);
                                        bool canRepair = false;
                                        int attempts = 0;
                                        while (!canRepair && attempts < mod.tiles.Length)
                                        {
                                            toRepair++;
                                            attempts++;
                                            if (toRepair >= mod.tiles.Length)
                                            {
                                                toRepair = 0;
                                            }
                                            if (mod.tiles[toRepair].A < 255)
                                            {
                                                if (mod.tiles[toRepair].neighbors[1] != null && mod.tiles[toRepair].neighbors[1].A > 0)
                                                {
                                                    canRepair = true;
                                                    break;
                                                }
                                                else if (mod.tiles[toRepair].neighbors[3] != null && mod.tiles[toRepair].neighbors[3].A > 0)
                                                {
                                                    canRepair = true;
                                                    break;
                                                }
                                                else if (mod.tiles[toRepair].neighbors[4] != null && mod.tiles[toRepair].neighbors[4].A > 0)
                                                {
                                                    canRepair = true;
                                                    break;
                                                }
                                                else if (mod.tiles[toRepair].neighbors[6] != null && mod.tiles[toRepair].neighbors[6].A > 0)
                                                {
                                                    canRepair = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (canRepair)
                                        {
                                            repairIfHaveGoo(source, cosm, mod, repair, toRepair);
                                        }
                                        else
                                        {
                                            // The one false result: a damaged module whose damaged
                                            // tiles all lack a standing neighbour.
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds up to repairAmt alpha to one module tile and clamps at 255, e.g. A 240 with
        /// repairAmt 30 repairs only 15.
        /// </summary>
        private bool repairIfHaveGoo(Crew source, MicroCosm cosm, Module m, RepairGun d, int index)
        {
            // index points into the module's own tile list, and that tile's X holds its flat cosm
            // index, which the particle and the packet use.
            uint repairAmount;
            // E.g. A 100 with repairAmt 30 adds 30, and A 225 also adds 30 through the else
            // branch, since 255 - 225 is 30.
            if (m.tiles[index].A + d.repairAmt < 255)
            {
                repairAmount = d.repairAmt;
            }
            else
            {
                repairAmount = 255 - (uint)m.tiles[index].A;
            }
            // The cost follows the amount actually added, e.g. 15 alpha at a gooRate of 0.5 costs
            // 7.5 goo.
            double gooRequired = repairAmount * d.gooRate;
            bool enoughGoo = true;
            // When short, one grey goo item is tried first, then one unit from the cosm; a single
            // unit may still be too little.
            if (gooRequired > d.goo)
            {
                enoughGoo = false;
                if (source.consumeItemByType(InventoryItemType.grey_goo, 1))
                {
                    // An item adds exactly one goo unit, and enough is assumed without comparing
                    // it with the need.
                    d.goo++;
                    enoughGoo = true;
                }
                else
                {
                    // Whatever the cosm hands over stays in the gun even when it is still too
                    // little, so it counts toward the next try.
                    d.goo += cosm.requestTakeGoo(1);
                    enoughGoo = d.goo >= gooRequired;
                }
            }
            if (enoughGoo)
            {
                // Goo is taken only when the repair goes ahead; on false the gun keeps all the goo
                // it gathered.
                d.goo -= gooRequired;
                sendParticle(m.tiles[index].X, cosm, source.position);
                // announce the tile change on the network
                SpriteUpdate packet = SpriteUpdate.newPooled();
                // The byte addition cannot pass 255 because repairAmount was clamped above.
                m.tiles[index].A += (byte)repairAmount;
                // The packet carries the amount added, not the new alpha, keyed by the tile's flat
                // cosm index.
                packet.add(m.tiles[index].X, false, false, (byte)repairAmount);
                // The local tile is changed before the packet is published.
                cosm.publisher.publishCosm(packet);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same as the module version but for a loose tile addressed by flat index.
        /// </summary>
        private bool repairIfHaveGoo(Crew source, MicroCosm cosm, RepairGun d, int index)
        {
            // Here index is the flat cosm index, used directly for the tile, the particle and the
            // packet.
            uint repairAmount;
            if (cosm.tiles[index].A + d.repairAmt < 255)
            {
                repairAmount = d.repairAmt;
            }
            else
            {
                repairAmount = 255 - (uint)cosm.tiles[index].A;
            }
            // Same cost rule as the module overload, e.g. 30 alpha at a gooRate of 0.2 costs 6
            // goo.
            double gooRequired = repairAmount * d.gooRate;
            bool enoughGoo = true;
            // Same top-up order: one grey goo item first, then one unit asked from the cosm.
            if (gooRequired > d.goo)
            {
                enoughGoo = false;
                if (source.consumeItemByType(InventoryItemType.grey_goo, 1))
                {
                    d.goo++;
                    enoughGoo = true;
                }
                else
                {
                    d.goo += cosm.requestTakeGoo(1);
                    enoughGoo = d.goo >= gooRequired;
                }
            }
            if (enoughGoo)
            {
                d.goo -= gooRequired;
                sendParticle(index, cosm, source.position);
                // announce the tile change on the network
                SpriteUpdate packet = SpriteUpdate.newPooled();
                // The clamp above keeps this byte addition within 255.
                cosm.tiles[index].A += (byte)repairAmount;
                packet.add(index, false, false, (byte)repairAmount);
                cosm.publisher.publishCosm(packet);
                return true;
            }
            return false;
        }

        /// <summary>
        /// destination is a flat cosm tile index, turned into the tile's top-left pixel, e.g. index
        /// 203 with width 100 gives (48, 32).
        /// </summary>
        void sendParticle(int destination, MicroCosm cosm, Vector2 spawnPoint)
        {
            // Particles only appear when rendering is on and this cosm is the one on screen.
            if (CONFIG.rendering && cosm == PROCESS_REGISTER.currentCosm)
            {
                // Particles start at the position passed in, which every caller here sets to the
                // crew's position.
                Vector3 startPos = new Vector3(spawnPoint.X, spawnPoint.Y, 0);
                float posX = (destination % cosm.width) * 16;
                float posY = (destination / cosm.width) * 16;
                // 3 to 5 particle pairs are spawned, each aimed at a random pixel inside the 16 by
                // 16 tile.
                int count = RANDOM.Next(3) + 3;
                for (int n = 0; n < count; n++)
                {
                    Vector3 end = new Vector3(posX + RANDOM.Next(16), posY + RANDOM.Next(16), 0);
                    Vector3 dir = end - startPos;
                    // E.g. an end point 120 pixels away gives a speed of 80 pixels per second.
                    dir /= partDur;
                    PARTICLE.systems[2].addParticle(startPos, dir);
                    // A nearly still partner particle marks the landing point.
                    PARTICLE.systems[2].addParticle(end, -dir * 0.01f);
                }
            }
        }
    }
}
