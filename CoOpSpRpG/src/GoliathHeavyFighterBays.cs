/*
 * Draws eight fighter-bay sprites for an attached DroneLauncher, placed around the centre of the
 * module's bounding rectangle. Drawing happens in two passes, drawUnder and drawUnderAdd, each
 * using its own pair of AnimSheets entries. A bay is shown only while the launcher holds a full
 * charge in that slot and the slot is not deployed. The caller sets mod. update turns that into
 * the drawit flag, which both draw passes read, so update must run before either draw shows
 * anything.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class GoliathHeavyFighterBays : ModuleAnimation
	{
        public float stepDuration = 1f/60f;
        float stepTimer = 0f;
        public int maxStep = 120;
        public int step = 0;

		public Rectangle artSource;
		public Texture2D art;
		public Texture2D emit;

		/// <summary>
		/// Centre of the bounding rectangle passed to the constructor; each bay's offset is added
		/// to this point.
		/// </summary>
		Vector2 homeOffset;
        Vector2 artOrigin;

        /// <summary>
        /// Launcher whose armament and deployed arrays decide which bays are drawn. It is assigned
        /// from outside this class, and both draw passes index slots 0 to 7, so both arrays need at
        /// least eight entries.
        /// </summary>
        public DroneLauncher mod;
        
        public int animColumns;
        public int animHeight;
        public int animWidth;
        
        /// <summary>
        /// Set by update and read by both draw passes; it stays false until update has run with mod
        /// assigned.
        /// </summary>
        public bool drawit = false;
        
		public GoliathHeavyFighterBays(Rectangle bounding)
		{
			artSource = new Rectangle(0,0,150,116);
			art = SCREEN_MANAGER.AnimSheets[37]; 
			emit = SCREEN_MANAGER.AnimSheets[38];
			
			// For example, bounding (10, 20, 100, 40) gives homeOffset (10 + 50, 20 + 20) = (60,
			// 40).
			homeOffset = new Vector2((bounding.X) + (bounding.Width / 2f), (bounding.Y) + (bounding.Height / 2f));
			// (75, 58) for the 150 by 116 source; it is used as the pivot for every bay sprite
			// drawn below.
			artOrigin = new Vector2(artSource.Width / 2f, artSource.Height / 2f);
			
			maxStep = 60*2; //60 per second
            stepDuration = 1f/60f;
            
            animColumns = 10;
            animHeight = 116;
            animWidth = 150;
		}
		
        /// <summary>
        /// Only records whether a launcher is attached. The null checks on its arrays happen in the
        /// draw passes.
        /// </summary>
        public override void update(float elapsed)
        {
            if (mod != null)
            {
                drawit = true;
            }
            else
            {
                drawit = false;
            }
        }
		
		/// <summary>
		/// Base pass. Slots 0 to 3 use AnimSheets[50] and slots 4 to 7 use AnimSheets[51]. A null
		/// source rectangle draws the whole texture.
		/// </summary>
		public override void drawUnder(SpriteBatch batch)
		{
			if (drawit && mod.deployed != null && mod.armament != null)
            {
				// A bay shows only when its armament value is at least 1.0 and the slot is not
				// deployed; a partly charged slot draws nothing.
				if(mod.armament[0] >= 1.0f && ! mod.deployed[0])
					batch.Draw(SCREEN_MANAGER.AnimSheets[50], homeOffset + new Vector2(-216f, -193f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[1] >= 1.0f && ! mod.deployed[1])
					batch.Draw(SCREEN_MANAGER.AnimSheets[50], homeOffset + new Vector2(-216f, 73f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				// Slots 2 and 3 sit on the opposite side at x offset 254 and are mirrored with
				// FlipHorizontally; the two rows share y offsets -193 and 73.
				if(mod.armament[2] >= 1.0f && ! mod.deployed[2])
					batch.Draw(SCREEN_MANAGER.AnimSheets[50], homeOffset + new Vector2(254f, -193f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				if(mod.armament[3] >= 1.0f && ! mod.deployed[3])
					batch.Draw(SCREEN_MANAGER.AnimSheets[50], homeOffset + new Vector2(254f, 73f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				// Slots 4 to 7 form an inner column pair at x offsets -135 and 166, with the same
				// row offsets and the same mirroring of the right-hand pair.
				if(mod.armament[4] >= 1.0f && ! mod.deployed[4])
					batch.Draw(SCREEN_MANAGER.AnimSheets[51], homeOffset + new Vector2(-135f, -193), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[5] >= 1.0f && ! mod.deployed[5])
					batch.Draw(SCREEN_MANAGER.AnimSheets[51], homeOffset + new Vector2(-135f, 73), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[6] >= 1.0f && ! mod.deployed[6])
					batch.Draw(SCREEN_MANAGER.AnimSheets[51], homeOffset + new Vector2(166f, -193), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				if(mod.armament[7] >= 1.0f && ! mod.deployed[7])
					batch.Draw(SCREEN_MANAGER.AnimSheets[51], homeOffset + new Vector2(166f, 73), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
			}
		}
        
		/// <summary>
		/// Second pass with the same slot tests and positions as drawUnder, using AnimSheets[53]
		/// and [54] in place of [50] and [51].
		/// </summary>
		public override void drawUnderAdd(SpriteBatch batch)
		{
			if (drawit && mod.deployed != null && mod.armament != null)
            {
				if(mod.armament[0] >= 1.0f && ! mod.deployed[0])
					batch.Draw(SCREEN_MANAGER.AnimSheets[53], homeOffset + new Vector2(-216f, -193f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[1] >= 1.0f && ! mod.deployed[1])
					batch.Draw(SCREEN_MANAGER.AnimSheets[53], homeOffset + new Vector2(-216f, 73f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[2] >= 1.0f && ! mod.deployed[2])
					batch.Draw(SCREEN_MANAGER.AnimSheets[53], homeOffset + new Vector2(254f, -193f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				if(mod.armament[3] >= 1.0f && ! mod.deployed[3])
					batch.Draw(SCREEN_MANAGER.AnimSheets[53], homeOffset + new Vector2(254f, 73f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				if(mod.armament[4] >= 1.0f && ! mod.deployed[4])
					batch.Draw(SCREEN_MANAGER.AnimSheets[54], homeOffset + new Vector2(-135f, -193), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[5] >= 1.0f && ! mod.deployed[5])
					batch.Draw(SCREEN_MANAGER.AnimSheets[54], homeOffset + new Vector2(-135f, 73), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);
				if(mod.armament[6] >= 1.0f && ! mod.deployed[6])
					batch.Draw(SCREEN_MANAGER.AnimSheets[54], homeOffset + new Vector2(166f, -193), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
				if(mod.armament[7] >= 1.0f && ! mod.deployed[7])
					batch.Draw(SCREEN_MANAGER.AnimSheets[54], homeOffset + new Vector2(166f, 73), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
			}
		}
	}
}
