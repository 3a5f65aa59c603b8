/*
 * Runs a missile launcher whose loaded missiles wait in tube, a queue shared with the LaunchPoint
 * that configure creates. configure must therefore precede animate and whenBroken, which read tube
 * directly. On a self-reloading launcher, connect must also precede animate, because it builds the
 * magazine list that reloading reads. connect scans up to three tiles outward in the facing
 * direction and keeps magazines of the same size category. animate advances a reload timer while
 * the tube is empty and loads one missile from the first magazine holding one. It also keeps the
 * tube animation showing the loaded state and missile type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;
namespace CoOpSpRpG
{
    public class Launcher : Module
    {
        public float direction;
        /// <summary>
        /// Shared by reference with point.tube, so the missiles queued here are the ones the launch
        /// point sees.
        /// </summary>
        public ConcurrentQueue<Missile> tube;
        public LaunchPoint point;
        /// <summary>
        /// configure adds the placement to this value rather than replacing it, so a second call
        /// shifts it again.
        /// </summary>
        public Vector2 offset;

        public bool selfReload;
        /// <summary>
        /// Filled by connect with magazines whose size category matches. animate iterates it, so
        /// connect must run before animate on a self-reloading launcher.
        /// </summary>
        private List<MissileMagazine> magazines;
        /// <summary>
        /// Counts up by elapsed divided by sizeCategory while the tube is empty.
        /// </summary>
        private float reloadTimer = 0;
        public int sizeCategory = 1;
        public Launcher(ModTile[] list) : base(list)
        {
            type = ModuleType.launcher;
        }

        public Launcher() : base()
        {
            type = ModuleType.launcher;
        }

        public override void setTiles(ref ModTile[] list)
        {
            base.setTiles(ref list);
        }

        public override void update(float elapsed)
        {
            base.update(elapsed);
        }

        /// <summary>
        /// Converts location into a position centred on the layout. For example, width 10, height 6
        /// and location 23 give column 3 and row 2. Then 3 - 5 = -2 and 2 - 3 = -1 are added to
        /// offset. The launch point takes the resulting offset, direction, the tube, the X of the
        /// first tile as modIndex, and the current functioning state.
        /// </summary>
        public void configure(int width, int height)
        {
            int placeLocationX = location % width;
            int placeLocationY = location / width;
            placeLocationX -= width / 2;
            placeLocationY -= height / 2;
            offset.X += placeLocationX;
            offset.Y += placeLocationY;
            point = new LaunchPoint();
            point.offset = offset;
            point.localRotation = direction;
            tube = new ConcurrentQueue<Missile>();
            point.tube = tube;
            point.modIndex = (uint)tiles[0].X;
            point.healthy = functioning;
        }

        /// <summary>
        /// Only rotations 0, 1, 2 and 6 scan for magazines, walking right, up, left and down
        /// respectively. Any other rotation leaves the rebuilt list empty. Nothing happens unless
        /// selfReload is set.
        /// </summary>
        public void connect(int width, int height)
        {
            if (selfReload)
            {
                magazines = new List<MissileMagazine>();
                switch (rotation)
                {
                    case 0:
                        {
                            List<ModTile> cycled = new List<ModTile>();
                            ModTile corner = null;
                            ModTile limbo = null;
                            int largest = 0;
                            // Tiles whose X meets the running maximum count as matches. The first
                            // match becomes corner; each later one moves the previous limbo into
                            // corner and takes limbo itself. After three or more matches, corner
                            // and limbo are the last two. After exactly two, corner is null, and
                            // after one, limbo is null. recurseEdgeTileGet ignores a null start.
                            foreach (ModTile tile in tiles)
                            {
                                if (tile.X >= largest)
                                {
                                    largest = tile.X;
                                    if (corner == null)
                                    {
                                        corner = tile;
                                    }
                                    else
                                    {
                                        corner = limbo;
                                        limbo = tile;
                                    }
                                }
                            }
                            // Walks up to three tiles outward from each chosen tile.
                            // getUniqueOwners then collapses those tiles to their owning modules,
                            // so a magazine spanning several scanned tiles is added once.
                            recurseEdgeTileGet(corner, (int)TILE_NUMBERS.RIGHT, 3, cycled);
                            recurseEdgeTileGet(limbo, (int)TILE_NUMBERS.RIGHT, 3, cycled);
                            foreach (Module mod in getUniqueOwners(cycled))
                            {
                                if (mod.type == ModuleType.missile_magazine)
                                {
                                    MissileMagazine missileMod = mod as MissileMagazine;
                                    // A magazine is used only when its size category equals this
                                    // launcher's.
                                    if (missileMod.sizeCategory == this.sizeCategory)
                                    {
                                        magazines.Add(missileMod);
                                    }
                                }
                            }
                            break;
                        }
                    case 2:
                        {
                            List<ModTile> cycled = new List<ModTile>();
                            ModTile corner = null;
                            ModTile limbo = null;
                            // Same selection as the rightward case, but on a running minimum
                            // seeded from the first tile's X.
                            int smallest = tiles[0].X;
                            foreach (ModTile tile in tiles)
                            {
                                if (tile.X <= smallest)
                                {
                                    smallest = tile.X;
                                    if (corner == null)
                                    {
                                        corner = tile;
                                    }
                                    else
                                    {
                                        corner = limbo;
                                        limbo = tile;
                                    }
                                }
                            }
                            recurseEdgeTileGet(corner, (int)TILE_NUMBERS.LEFT, 3, cycled);
                            recurseEdgeTileGet(limbo, (int)TILE_NUMBERS.LEFT, 3, cycled);
                            foreach (Module mod in getUniqueOwners(cycled))
                            {
                                if (mod.type == ModuleType.missile_magazine)
                                {
                                    MissileMagazine missileMod = mod as MissileMagazine;
                                    if (missileMod.sizeCategory == this.sizeCategory)
                                    {
                                        magazines.Add(missileMod);
                                    }
                                }
                            }
                            break;
                        }
                    case 1:
                        {
                            List<ModTile> cycled = new List<ModTile>();
                            ModTile corner = null;
                            ModTile limbo = null;
                            int smallest = tiles[0].X;
                            foreach (ModTile tile in tiles)
                            {
                                // Same selection, but comparing X % width rather than X, with <=
                                // so later ties still count as matches.
                                if (tile.X % width <= smallest % width)
                                {
                                    smallest = tile.X;
                                    if (corner == null)
                                    {
                                        corner = tile;
                                    }
                                    else
                                    {
                                        corner = limbo;
                                        limbo = tile;
                                    }
                                }
                            }
                            recurseEdgeTileGet(corner, (int)TILE_NUMBERS.UP, 3, cycled);
                            recurseEdgeTileGet(limbo, (int)TILE_NUMBERS.UP, 3, cycled);
                            foreach (Module mod in getUniqueOwners(cycled))
                            {
                                if (mod.type == ModuleType.missile_magazine)
                                {
                                    MissileMagazine missileMod = mod as MissileMagazine;
                                    if (missileMod.sizeCategory == this.sizeCategory)
                                    {
                                        magazines.Add(missileMod);
                                    }
                                }
                            }
                            break;
                        }
                    case 6:
                        {
                            List<ModTile> cycled = new List<ModTile>();
                            ModTile corner = null;
                            ModTile limbo = null;
                            int biggest = tiles[0].X;
                            foreach (ModTile tile in tiles)
                            {
                                // Same selection as the upward case, but keeping the largest X %
                                // width.
                                if (tile.X % width >= biggest % width)
                                {
                                    biggest = tile.X;
                                    if (corner == null)
                                    {
                                        corner = tile;
                                    }
                                    else
                                    {
                                        corner = limbo;
                                        limbo = tile;
                                    }
                                }
                            }
                            recurseEdgeTileGet(corner, (int)TILE_NUMBERS.DOWN, 3, cycled);
                            recurseEdgeTileGet(limbo, (int)TILE_NUMBERS.DOWN, 3, cycled);
                            foreach (Module mod in getUniqueOwners(cycled))
                            {
                                if (mod.type == ModuleType.missile_magazine)
                                {
                                    MissileMagazine missileMod = mod as MissileMagazine;
                                    if (missileMod.sizeCategory == this.sizeCategory)
                                    {
                                        magazines.Add(missileMod);
                                    }
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// point is null until configure runs, so the flag is synced only when it exists.
        /// </summary>
        public override void checkHealth(bool shardRemoval)
        {
            base.checkHealth(shardRemoval);
            if (point != null)
            {
                point.healthy = functioning;
            }
        }

        /// <summary>
        /// Sets the flag to true directly rather than copying functioning.
        /// </summary>
        public override void whenRepaired()
        {
            base.whenRepaired();
            if (point != null)
            {
                point.healthy = true;
            }
        }

        /// <summary>
        /// Discards the missile at the front of the tube, if there is one, before announcing. A
        /// break is announced only when it is not a shard removal.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            Missile stolenMissile;
            tube.TryDequeue(out stolenMissile);
            if (!shardRemoval)
            {
                if(cosm!=null)
                {
                    cosm.announce("-missile launcher", 1);
                }
            }
            if (point != null)
            {
                point.healthy = false;
            }
        }

        public override void animate(float elapsed)
        {
            // notLoaded starts from the tube's state before any reload and is cleared if this call
            // loads a missile. The animation code below relies on that.
            bool notLoaded = (tube.Count == 0);
            Missile stored = null;
            if (selfReload)
            {
                if (functioning)
                {
                    if (notLoaded)
                    {
                        // The reload period is 15, or 10 when this launcher belongs to the current
                        // cosm and the player's missileReloadSpeed talent is set. Dividing elapsed
                        // by sizeCategory means a size-2 launcher needs 30 units of elapsed time
                        // at the 15 threshold.
                        float threshold = 15;
                        if (cosm == PROCESS_REGISTER.currentCosm)
                        {
                            if (PLAYER.talents.missileReloadSpeed)
                            {
                                threshold = 10;
                            }
                        }
                        reloadTimer += elapsed / (sizeCategory);
                        if (reloadTimer > threshold)
                        {
                            // The timer resets whenever the threshold is crossed, even if no
                            // magazine yields a missile. A launcher with empty magazines therefore
                            // waits a full period before trying again.
                            reloadTimer = 0;
                            // Magazines are tried in the order connect found them, and at most one
                            // missile is loaded per reload. The supplying magazine gets
                            // resetCascade, and the cosm is flagged for an ammo sync.
                            foreach (MissileMagazine mag in magazines)
                            {
                                stored = mag.getMissile();
                                if (stored != null)
                                {
                                    tube.Enqueue(stored);
                                    mag.resetCascade();
                                    cosm.ammoSyncNeeded = true;
                                    notLoaded = false;
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            // A missile loaded in this call sets the animation's type directly; otherwise the type
            // comes from peeking at the front of the tube.
            if (animation != null)
            {
                MissileTubeAnim im = animation as MissileTubeAnim;
                if (notLoaded)
                {
                    im.loaded = false;
                }
                else
                {
                    if (stored != null)
                    {
                        im.loaded = true;
                        im.setType(stored.type);
                    }
                    else
                    {
                        im.loaded = true;
                        if (tube.TryPeek(out stored))
                        {
                            im.setType(stored.type);
                        }
                    }
                }
            }
            base.animate(elapsed);
        }

        /// <summary>
        /// Iterative rather than recursive. The starting tile is not added, and collection stops at
        /// the first missing neighbour. For example, depth 3 with neighbours A, then B, then none
        /// adds A and B.
        /// </summary>
        private void recurseEdgeTileGet(ModTile tile, int direction, int depth, List<ModTile> list)
        {
            if (tile != null)
            {
                ModTile limbo = tile.neighbors[direction];
                for (int i = 0; i < depth; i++)
                {
                    if (limbo != null)
                    {
                        list.Add(limbo);
                        limbo = limbo.neighbors[direction];
                    }
                }
            }
        }
        /// <summary>
        /// Keeps owners in the order first seen and skips tiles that have no owner.
        /// </summary>
        private List<Module> getUniqueOwners(List<ModTile> tiles)
        {
            List<Module> result = new List<Module>();
            foreach (ModTile tile in tiles)
            {
                if (tile.owner != null)
                {
                    if (!result.Contains(tile.owner))
                    {
                        result.Add(tile.owner);
                    }
                }
            }
            return result;
        }
    }
}
