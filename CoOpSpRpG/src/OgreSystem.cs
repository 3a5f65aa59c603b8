/*
 * Lays out and tracks the ammo bay of a tactical module whose constructors fix its module type and
 * spellID. configure turns the module's flat tile index into grid-centred coordinates and writes
 * 17 loading spots in three rows. loaded holds ammoStorage flags, which getData and readData pass
 * through an OgreSystemData without copying the array.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;

    public class OgreSystem : TacticalSystem
    {
        public Vector2[] spots;
        public bool[] loaded;
        private const float constructCost = 50;
        private const int ammoStorage = 34;
        private const int volleyCount = 12;

        public OgreSystem(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.OgreM42;
            this.spellID = 11;
        }

        public OgreSystem() 
        {
            this.type = ModuleType.OgreM42;
            this.spellID = 11;
        }

        public void configure(int width, int height)
        {
            int rooX = this.location % width;
            int rooY = this.location / width;
            rooX -= width / 2;
            rooY -= height / 2;

            // write loading points for ammo bay.
            // three rows of depths 6,5,6.
            Vector2 first = new Vector2(rooX + 4.5f, rooY + 2);  // near end, but most left.
            // Rows of 6, 5 and 6 fill indices 0-5, 6-10 and 11-16, with each spot 1.33 to the
            // right of the one before. The middle row starts half a step further right and one row
            // lower: with rooX 0 the first row sits at x 4.5, 5.83, 7.16 and the second at x 5,
            // 6.33.
            this.spots = new Vector2[17];
            // loaded is sized by ammoStorage, not by the number of spots, so the two arrays are
            // not indexed one to one.
            this.loaded = new bool[ammoStorage];

            for (int i = 0; i < 6; i++)
            {
                this.spots[i] = first;
                first.X += 1.33f;
            }
            first = new Vector2(rooX + 5, rooY + 3);
            for (int i = 6; i < 11; i++)
            {
                this.spots[i] = first;
                first.X += 1.33f;
            }
            first = new Vector2(rooX + 4.5f, rooY + 4);
            for (int i = 11; i < 17; i++)
            {
                this.spots[i] = first;
                first.X += 1.33f;
            }
        }

        public override void whenBroken(bool shardRemoval)
        {
            base.whenBroken(shardRemoval);
        }

        public override SystemData getData()
        {
            OgreSystemData data = new OgreSystemData();
            data.loaded = this.loaded;

            return data;
        }

        public override void readData(SystemData data)
        {
            OgreSystemData local = data as OgreSystemData;
            this.loaded = local.loaded;
        }
    }
}
