/*
 * Draws the fire-mode panel of the player's current console: a base panel, a card below it, and
 * indicator overlays for ammo conservation and for salvo versus barrage. All offsets are computed
 * once in the constructor from CONFIG.uiScale and the panel art's height. Later uiScale changes
 * are not reflected until a new widget is built. Nothing is drawn while there is no current
 * console.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class FireModeWidget
    {

        public Vector2 position = new Vector2();

        Vector2 salvoOffset;
        Vector2 barrageOffset;
        Vector2 conserveOffset;
        Vector2 primaryCardSpot;

        public FireModeWidget()
        {
            // The card sits directly below the scaled base panel, and the indicators sit 19 scaled
            // pixels below the card's top. With uiScale 2 and a base 30 high, the card is at Y 60
            // and the indicators at Y 98.
            primaryCardSpot = new Vector2(0, SCREEN_MANAGER.MenuArt[135].Height*CONFIG.uiScale);
            salvoOffset = new Vector2(21*CONFIG.uiScale, primaryCardSpot.Y+19*CONFIG.uiScale);
            barrageOffset = new Vector2(47*CONFIG.uiScale, primaryCardSpot.Y + 19 * CONFIG.uiScale);
            conserveOffset = new Vector2(79*CONFIG.uiScale, primaryCardSpot.Y + 19 * CONFIG.uiScale);
        }

        public void draw( SpriteBatch batch, Color color)
        {
            if (PLAYER.currentConsole != null)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[135], position,null,color,0f,Vector2.Zero, CONFIG.uiScale,SpriteEffects.None,0f);

                batch.Draw(SCREEN_MANAGER.MenuArt[137], position + primaryCardSpot,null, color,0f,Vector2.Zero, CONFIG.uiScale,SpriteEffects.None,0f);
                if (PLAYER.currentConsole.ammoConservation)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[140], position + conserveOffset, null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
                }

                // Exactly one of the salvo or barrage indicators is drawn, chosen by salvoMode.
                if (PLAYER.currentConsole.salvoMode)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[141], position + salvoOffset, null,color,0f,Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
                }
                else
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[139], position + barrageOffset, null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);  
                }
                
            }
        }



    }
}
