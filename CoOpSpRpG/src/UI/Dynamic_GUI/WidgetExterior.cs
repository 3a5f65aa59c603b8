/*
 * Holds the GUI elements drawn over the exterior view; at present its only element is a travel
 * progress bar that starts hidden. Resize positions the bar from the current viewport. Update
 * drives the elements each frame and, while the bar is visible, spawns background cloud particles
 * around it. Callers show, hide, label and fill the bar through the setter methods.
 * SetTravelProgress makes the bar visible, and hiding the bar clears its value.
 */
using System.Collections.Generic;
using System.Linq;
using CoOpSpRpG.UI.Dynamic_GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG.UI.Dynamic_GUI
{
public class WidgetExterior
{
    public List<GuiElement> baseCanvas;
    public ProgressBar travelProgressBar;
    float travelParticleTimer;
    float travelDriveParticleDelay = .2f;

    public WidgetExterior()
    {
        CreateElemenets();
    }
    void CreateElemenets()
    {
        baseCanvas = new List<GuiElement>();
        int wh = 260;
        int height = 34;
        // travelProgressBar below takes whatever element was added last, so this bar must stay the
        // final element added.
        baseCanvas.Add(new ProgressBar("",0, 0, 0, 0, wh, height, SCREEN_MANAGER.FF12, 100, CONFIG.iconCyan * .855f));

        //Set all referenced things
        travelProgressBar = (ProgressBar)baseCanvas.Last();
        travelProgressBar.displayPercentage = false;
        travelProgressBar.isVisible = false;
    }
    public void Resize()
    {
        //All Element Positions

        int width = SCREEN_MANAGER.Device.Viewport.Width;
        int height = SCREEN_MANAGER.Device.Viewport.Height;

        // Centres the bar horizontally, 240 pixels above the bottom edge; for a 260-wide bar on a
        // 1920-wide viewport, x is 830.
        travelProgressBar.reposition(SCREEN_MANAGER.Device.Viewport.Width / 2 - travelProgressBar.width / 2, SCREEN_MANAGER.Device.Viewport.Height - 240, false);
    }
    public void Update(float elapsed,MouseAction clickState,Rectangle mousePos)
    {
        //----------------------------BG CLOUDS----------------
        if (travelProgressBar.isVisible)
        {
            // Counts down between particle spawns, so while the bar is shown one cloud appears
            // every 0.2 seconds at a random point taken from the bar's region.
            travelParticleTimer -= elapsed;
            if (travelParticleTimer <= 0)
            {
                travelParticleTimer = travelDriveParticleDelay;
                PARTICLE.guiSystemsExterior[(int)GUITYPES.BACK_CLOUD].addParticle(new Vector3(RANDOM.getRectanglePoint(travelProgressBar.region,10), 0), new Vector3(.4f, .4f, 0), 6000, 2);
            }
        }
        foreach (GuiElement element in baseCanvas)
        {
            // Mouse input is only checked while the game window is active, but elements still
            // update every frame.
            if (Game1.instance.IsActive)
            {
                element.mouseCheck(mousePos, clickState);
            }
            element.update(elapsed, mousePos, clickState);
        }
    }
    public void Draw(SpriteBatch spriteBatch)
    {
        foreach (GuiElement element in baseCanvas)
            element.Draw(spriteBatch);
    }

    public void SetTravelText(string text)
    {
        travelProgressBar.SetText(text);
    }

    public void SetTravelVisibility(bool visibility)
    {
        travelProgressBar.isVisible = visibility;
        if(visibility == false)
        {
            // Clearing the value on hide means the bar starts empty when it is shown again.
            travelProgressBar.currentValue = 0;
        }
        
    }

    internal void SetTravelProgress(float v)
    {
        travelProgressBar.isVisible = true;
        // Takes a 0–1 fraction and scales it by 100; 0.37 sets the bar to 37.
        travelProgressBar.currentValue = v * 100;
    }
}
}
