/*
 * Feeds missiles from a magazine module into adjacent launcher modules. configure walks the tile
 * grid from chosen edge tiles in a direction set by direction and collects the distinct modules
 * that own those tiles. It keeps the launchers found on one side and a magazine found on the
 * opposite side. animate then looks each frame for a functioning launcher with an empty tube,
 * waits out a reload timer, pulls one missile through the magazine chain and enqueues it.
 * configure must run before animate while functioning, because launchers is only created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class Loader : Module
    {
        /// <summary>
        /// Launchers whose tiles lay within five steps of the launcher-side edge when configure
        /// ran, in the order their first tile was found.
        /// </summary>
        public List<Launcher> launchers;
        /// <summary>
        /// Magazine on the opposite edge; while it is null, animate never reloads.
        /// </summary>
        public MissileMagazine magazine;

        /// <summary>
        /// Chooses which edge tiles and neighbor indices configure walks; a value matching no case
        /// leaves launchers empty.
        /// </summary>
        public ConnectDirection direction;

        /// <summary>
        /// Accumulates elapsed time toward the threshold of 10 in animate; zeroed whenever no
        /// reload can happen.
        /// </summary>
        float reloadTimer;

        public Loader(ModTile[] list)
        {
            type = ModuleType.loader;
            tiles = list;
            foreach (ModTile t in tiles)
            {
                t.owner = this;
            }
        }
        public Loader()
        {
            type = ModuleType.loader;
        }
        public override void setTiles(ref ModTile[] list)
        {
            base.setTiles(ref list);
        }
        /// <summary>
        /// module specific update loop
        /// </summary>
        /// <param name="elapsed"></param>
        public override void animate(float elapsed)
        {
            // Picks the first launcher in list order that is functioning and has nothing queued,
            // so a launcher that already holds a missile is never topped up.
            Launcher l = null;
            if (functioning && launchers.Count > 0)
            {

                //try to load a launcher
                foreach (Launcher t in launchers)
                {
                    if (t.functioning && t.tube.Count == 0)
                    {
                        l = t;
                        break;
                    }
                }
            }

            if (l != null && magazine != null && magazine.functioning)
            {
                // Time only accrues while a launcher needs ammunition and the magazine works; the
                // else branch zeroes it, so a reload needs one unbroken stretch above 10.
                reloadTimer += elapsed;
                if (reloadTimer > 10f)
                {
                    //get a missile

                    Missile missile = magazine.getMissile();
                    if (missile != null)
                    {
                        l.tube.Enqueue(missile);
                        // getMissile sets pulled flags across the magazine chain; clearing them
                        // right away lets the chain serve another request in the same frame.
                        magazine.resetCascade();
                        cosm.ammoSyncNeeded = true;
                    }
                    // The timer restarts even when the chain had nothing to give, so the next
                    // attempt waits a full interval.
                    reloadTimer = 0;
                }
            }
            else
            {
                reloadTimer = 0;
            }

        } //method animate
        /// <summary>
        /// Takes up to depth steps from tile along neighbors[direction], adding each tile reached;
        /// the start tile itself is not added. Once a step hits null nothing more is added, so with
        /// depth 5 and a gap after two tiles only those two are added.
        /// </summary>
        void recurseEdgeTileGet(ModTile tile, int direction, int depth, List<ModTile> list)
        {
            if (tile != null)
            {
                ModTile next = tile.neighbors[direction];
                for (int i = 0; i < depth; i++)
                {
                    if (next != null)
                    {
                        list.Add(next);
                        next = next.neighbors[direction];
                    }
                }
            }
        }
        /// <summary>
        /// Returns each non-null owner once, in the order its first tile appears in the list.
        /// </summary>
        List<Module> getUniqueOwners(List<ModTile> tiles)
        {
            List<Module> owners = new List<Module>();
            foreach (ModTile t in tiles)
            {
                if (t.owner != null && !owners.Contains(t.owner))
                {
                    owners.Add(t.owner);
                }
            }
            return owners;
        }
        public void configure()
        {
            // Rebuilt on every call, while magazine keeps its previous value unless a new magazine
            // is found.
            launchers = new List<Launcher>();
            switch (direction)
            {
                case ConnectDirection.down:
                    {
                        List<ModTile> checkFor = new List<ModTile>();
                        // Down: five steps along neighbor 6 from the last two tiles find
                        // launchers; below, two steps along neighbor 1 from the first two tiles
                        // find the magazine.
                        recurseEdgeTileGet(tiles[tiles.Length - 1], 6, 5, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length - 2], 6, 5, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.launcher)
                            {
                                launchers.Add(mod as Launcher);
                            }
                        }

                        // checkFor still holds the launcher-side tiles, so this owner pass sees
                        // both walks; when several magazines turn up, the last one in order is
                        // kept.
                        recurseEdgeTileGet(tiles[0], 1, 2, checkFor);
                        recurseEdgeTileGet(tiles[1], 1, 2, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.missile_magazine)
                            {
                                magazine = mod as MissileMagazine;
                            }
                        }

                        break;
                    }
                case ConnectDirection.left:
                    {//left = :/
                        List<ModTile> checkFor = new List<ModTile>();
                        // Left pairs tiles[0] with tiles[Length/2] along neighbor 3, then
                        // tiles[Length/2 - 1] with the last tile along neighbor 4; for a four-tile
                        // module that is indices 0 and 2, then 1 and 3.
                        recurseEdgeTileGet(tiles[0], 3, 5, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length / 2], 3, 5, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.launcher)
                                launchers.Add(mod as Launcher);
                        }

                        recurseEdgeTileGet(tiles[tiles.Length / 2 - 1], 4, 2, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length - 1], 4, 2, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.missile_magazine)
                                magazine = mod as MissileMagazine;
                        }
                    } break;
                case ConnectDirection.right:
                    {// right = \:
                        List<ModTile> checkFor = new List<ModTile>();
                        // Right swaps the two sides of left: launchers along neighbor 4 from
                        // indices Length/2 - 1 and Length - 1, the magazine along neighbor 3 from
                        // indices 0 and Length/2.
                        recurseEdgeTileGet(tiles[tiles.Length / 2 - 1], 4, 5, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length - 1], 4, 5, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.launcher)
                                launchers.Add(mod as Launcher);
                        }

                        recurseEdgeTileGet(tiles[0], 3, 2, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length / 2], 3, 2, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.missile_magazine)
                                magazine = mod as MissileMagazine;
                        }
                    } break;
                case ConnectDirection.up:
                    {
                        List<ModTile> checkFor = new List<ModTile>();
                        // Up swaps the two sides of down: launchers along neighbor 1 from the
                        // first two tiles, the magazine along neighbor 6 from the last two.
                        recurseEdgeTileGet(tiles[0], 1, 5, checkFor);
                        recurseEdgeTileGet(tiles[1], 1, 5, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.launcher)
                            {
                                launchers.Add(mod as Launcher);
                            }
                        }

                        recurseEdgeTileGet(tiles[tiles.Length - 1], 6, 2, checkFor);
                        recurseEdgeTileGet(tiles[tiles.Length - 2], 6, 2, checkFor);
                        foreach (Module mod in getUniqueOwners(checkFor))
                        {
                            if (mod.type == ModuleType.missile_magazine)
                            {
                                magazine = mod as MissileMagazine;
                            }
                        }
                    } break;
            } //switch
        }//method configure

    } //class Loader : Module
} //namespace CoOpSpRpG
