/*
 * Draws two fighter-bay sprites for an attached DroneLauncher, one on each side of the module's
 * centre. A bay appears only when its slot has full armament and is not deployed. update checks
 * mod and both of its arrays together and sets drawit. The two draw passes then trust that flag,
 * so update has to run before they do.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class GoliathWebFighterBays : ModuleAnimation
	{
        public float stepDuration = 1f/60f;
        float stepTimer = 0f;
        public int maxStep = 120;
        public int step = 0;

		public Rectangle artSource;
		public Texture2D art;
		public Texture2D emit;

		Vector2 homeOffset;
        Vector2 artOrigin;

        public DroneLauncher mod;
        
        public int animColumns;
        public int animHeight;
        public int animWidth;
        
        public bool drawit = false;
        
		public GoliathWebFighterBays(Rectangle bounding)
		{
			artSource = new Rectangle(0,0,150,116);
			art = SCREEN_MANAGER.AnimSheets[37]; 
			emit = SCREEN_MANAGER.AnimSheets[38];
			
			// Centre of the bounding rectangle; the two bays sit 65 units above it at x offsets
			// -168 and 164.
			homeOffset = new Vector2((bounding.X) + (bounding.Width / 2f), (bounding.Y) + (bounding.Height / 2f));
			artOrigin = new Vector2(artSource.Width / 2f, artSource.Height / 2f);
			
			maxStep = 60*2; //60 per second
            stepDuration = 1f/60f;
            
            animColumns = 10;
            animHeight = 116;
            animWidth = 150;
		}
		
        /// <summary>
        /// Unlike the heavy bays, the array null checks live here, so the draw passes index mod
        /// without testing it again.
        /// </summary>
        public override void update(float elapsed)
        {
            if (mod != null && mod.armament != null && mod.deployed != null)
            {
                drawit = true;
            }
            else
            {
                drawit = false;
            }
        }
		
		/// <summary>
		/// Base pass using AnimSheets[52]. Slot 0 is on the left, unflipped. Both arrays need at
		/// least two entries.
		/// </summary>
		public override void drawUnder(SpriteBatch batch)
		{
			if (drawit)
            {
				if(mod.armament[0] >= 1.0f && ! mod.deployed[0])
					batch.Draw(SCREEN_MANAGER.AnimSheets[52], homeOffset + new Vector2(-168f, -65f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);

				// Slot 1 is the right-hand bay, mirrored with FlipHorizontally so it faces the
				// left one.
				if(mod.armament[1] >= 1.0f && ! mod.deployed[1])
					batch.Draw(SCREEN_MANAGER.AnimSheets[52], homeOffset + new Vector2(164f, -65f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
			}
		}
        
		/// <summary>
		/// Second pass with the same slot tests and placement, drawing AnimSheets[55].
		/// </summary>
		public override void drawUnderAdd(SpriteBatch batch)
		{
			if (drawit)
            {
				if(mod.armament[0] >= 1.0f && ! mod.deployed[0])
					batch.Draw(SCREEN_MANAGER.AnimSheets[55], homeOffset + new Vector2(-168f, -65f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.None, 0);

				if(mod.armament[1] >= 1.0f && ! mod.deployed[1])
					batch.Draw(SCREEN_MANAGER.AnimSheets[55], homeOffset + new Vector2(164f, -65f), null, Color.White, 0, artOrigin, 1f, SpriteEffects.FlipHorizontally, 0);
			}
		}
	}
}
