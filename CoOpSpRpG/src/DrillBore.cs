/*
 * Tactical drill whose tile art shows whether it is loaded. Each tile's artSource is cached in
 * baseAnim during construction with tiles or in setTiles. animate swaps to loadedAnim when loaded
 * turns true and back when it turns false. getData and readData carry loaded in and out through a
 * DrillBoreSystemData.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class DrillBore : TacticalSystem
    {
        public float direction;
        public Vector2 offset;

        public Rectangle[] loadedAnim;
        public Rectangle[] baseAnim;
        public bool loaded;
        bool animState;
        public DrillBore(ModTile[] list)
            : base(list)
        {
            type = ModuleType.drill_bore;
            baseAnim = new Rectangle[tiles.Length];
            for (int i = 0; i < tiles.Length; i++)
            {
                baseAnim[i] = tiles[i].artSource;
            }
        }
        public DrillBore()
        {
            type = ModuleType.drill_bore;
        }

        public override void setTiles(ref ModTile[] list)
        {
            base.setTiles(ref list);
            baseAnim = new Rectangle[tiles.Length];
            for (int i = 0; i < tiles.Length; i++)
            {
                baseAnim[i] = tiles[i].artSource;
            }            
        }

        /// <summary>
        /// animState records which art is showing, so the swap runs only on a change; loadedAnim
        /// must hold an entry for every tile.
        /// </summary>
        public override void animate(float elapsed)
        {
            if (!loaded && animState)
            {
                animState = false;
                for (int i = 0; i < tiles.Length; i++)
                {
                    tiles[i].artSource = baseAnim[i];
                    // When unloading, vacuum spreads from tiles[18] once per tile in the loop, so
                    // the bore needs at least 19 tiles.
                    cosm.spreadVaccume((uint)tiles[18].X);
                }
            }
            if (loaded && !animState)
            {
                animState = true;
                for (int i = 0; i < tiles.Length; i++)
                {
                    tiles[i].artSource = loadedAnim[i];
                }
            }
            base.animate(elapsed);
        }
        public void configure(int width, int height)
        {
           
        }

        public override SystemData getData()
        {
            return new DrillBoreSystemData() { loaded = this.loaded };
        }

        /// <summary>
        /// data is expected to be a DrillBoreSystemData; any other type makes the as cast yield
        /// null.
        /// </summary>
        public override void readData(SystemData data)
        {
            DrillBoreSystemData derived = data as DrillBoreSystemData;
            this.loaded = derived.loaded;
        }
    }
}
