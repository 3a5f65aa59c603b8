/*
 * Holds the tile art, launch points and per-slot build, armament and deployment arrays of a
 * tactical module that launches drones. Either constructor that takes tiles, or setTiles, copies
 * each tile's art source into baseAnim. configure turns the module's flat tile index into
 * grid-centred coordinates and shifts the template launch points by the centre of the bounding
 * box. getData and readData carry the construction and armament arrays through a DroneSystemData,
 * and readData rebuilds deployed to the same length, so deployed exists only after readData has
 * run.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using System.Linq;

    /** Controls events relating to the drones it makes. */
    public class DroneLauncher : TacticalSystem
    {
        public Rectangle[] loadedAnim;
        public Rectangle[] baseAnim;
        public bool loaded;
        public uint droneID;
        public float batterySize;  // capacity
        public float chargeRate;  // how fast is the drone charged
        public float buildRate;
        public float lifeDuration;  // how long it stays out
        public float buildCost;  // cost to pull from droneshed
        public Vector2[] launchPoints;  // where drones go to, relative to launcher
        public float[] construction;  // amount of time before it can be deployed
        public float[] armament;  // amount of weapon energy on board
        public bool[] deployed;
        private float launchSpeed;
        private bool animState = false;  // animation

        /// <summary>
        /// Reads tiles after the base constructor has filled them, copying each artSource so
        /// baseAnim holds the resting art for every tile.
        /// </summary>
        public DroneLauncher(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.drone_launcher;
            this.baseAnim = new Rectangle[this.tiles.Length];
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.baseAnim[i] = this.tiles[i].artSource;
            }
        }

        public DroneLauncher() 
        {
            this.type = ModuleType.drone_launcher;
        }

        /// <summary>
        /// Copies the art again after the base class takes the new tile list, so baseAnim is
        /// rebuilt at the new list's length.
        /// </summary>
        public override void setTiles(ref ModTile[] list)
        {
            base.setTiles(ref list);
            this.baseAnim = new Rectangle[this.tiles.Length];
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.baseAnim[i] = this.tiles[i].artSource;
            }
        }

        public void configure(int width, int height, Vector2[] templateLaunchPoints)
        {
            // location is a flat index into a grid width tiles wide: the remainder gives x and the
            // quotient gives y, then both shift so the grid centre is 0. Example: width 10, height
            // 8 and location 23 give (3,2), which becomes (-2,-2).
            int rooX = this.location % width;
            int rooY = this.location / width;
            rooX -= width / 2;
            rooY -= height / 2;

            // configure launch points relative to manufacturing spots.
            this.launchPoints = new Vector2[templateLaunchPoints.Length];
            Rectangle boundBox = this.getBoundingBox(width);
            // Half of each bounding-box side is divided by 16 with integer division, so a box 48
            // wide adds 1 to x (48/2 = 24, 24/16 = 1), and so does a box 40 wide.
            Vector2 offSet = new Vector2(rooX + (boundBox.Width / 2 / 16), rooY + (boundBox.Height / 2 / 16));
            for (int i = 0; i < templateLaunchPoints.Length; i++)
            {
                this.launchPoints[i] = templateLaunchPoints[i] + offSet;
            }
        }

        public override void animate(float elapsed)
        {
            base.animate(elapsed);
        }

        public override SystemData getData()
        {
            // With no construction slots there is nothing to send, and callers get null rather
            // than an empty record.
            if (this.construction == null)
            {
                return null;
            }
            DroneSystemData data = new DroneSystemData();
            data.loaded = this.construction;
            data.armed = this.armament;

            return data;
        }

        public override void readData(SystemData data)
        {
            DroneSystemData local = data as DroneSystemData;
            this.construction = local.loaded;
            this.armament = local.armed;
            // deployed is not carried in the data; it gets one entry per construction slot, and
            // each entry starts undeployed.
            this.deployed = new bool[this.construction.Length];
            for (int i = 0; i < this.deployed.Length; i++)
            {
                this.deployed[i] = false;
            }
        }
    }
}
