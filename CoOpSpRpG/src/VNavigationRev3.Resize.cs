/*
 * Rebuilds the screen's size-dependent layout from the device viewport: caches width and height,
 * recreates the minimap, repositions elements, recenters the quit box and passes the size to the
 * shared shader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3 : Screen
    {
        public override void resize()
        {
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            minimap = new MiniMap();
            positionThings();
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            // The inner rectangle sits 2 pixels inside the outer one on every side; on a 1920x1080
            // viewport the outer spans 860–1060 by 506–566 and the inner 862–1058 by 508–564.
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            SCREEN_MANAGER.baseMat.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));

            base.resize();
        }
    }
}
