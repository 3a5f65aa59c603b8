using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// A standardized interface to a backdrop providing initialization, shutdown, and easy access
    /// </summary>
    public class UniversalBackdrop
    {
        public BackdropExt backdrop;
        public bool isReady;

        /// <summary>
        /// isPreparing is never set to true here, so init gates only on isReady.
        /// </summary>
        bool isPreparing = false;
        bool resizeNeeded = false;

        /// <summary>
        /// Requres localization before passing it to the constructor
        /// </summary>
        public UniversalBackdrop(BackdropExt rop)
        {
            backdrop = rop;
        }

        /// <summary>
        /// Called once when this is first loaded
        /// </summary>
        public void onFirstLoad(Color c, GraphicsDevice device, TextureFinder finder)
        {
            backdrop.onFirstLoad(c, device, finder);
        }

        /// <summary>
        /// Called when this is about to be used for the first time, or if we changed backdrop detail
        /// </summary>
        public void init()
        {
            // Runs synchronously despite the name; once ready, later calls do nothing until
            // onShutdown clears isReady.
            if (!isPreparing && !isReady)
            {
                threadProc();
            }
        }

        void threadProc()
        {
            try
            {
                backdrop.onPrepare(CONFIG.backdropQuality);
                isReady = true;
                isPreparing = false;
            }
            catch (Exception e)
            {
                // On failure the broken backdrop is shut down with its errors ignored, then
                // swapped for the black backdrop. That one is prepared without a guard, so an
                // exception from it propagates. isReady stays false, so the next init prepares the
                // replacement again.
                SCREEN_MANAGER.alerts.Enqueue("A backdrop failed to load:\n" + e.Message);
                try { backdrop.onShutdown(); } catch { }
                backdrop = BACKDROP.getBackdrop(Color.Black).backdrop;
                backdrop.onPrepare(CONFIG.backdropQuality);

                isReady = false;
                isPreparing = false;
            }
        }

        /// <summary>
        /// Called when this is finished using this backdrop
        /// </summary>
        public void onShutdown()
        {
            isReady = false;
            backdrop.onShutdown();
        }

        /// <summary>
        /// Get the backdrop image
        /// </summary>
        public BackdropInstance getInstance(byte density, float noise)
        {
            // A resize that threw earlier is retried lazily on the next instance request.
            if (resizeNeeded)
            {
                resizeNeeded = false;
                resize();
            }
            return backdrop.getInstance(density, noise);
        }

        /// <summary>
        /// Requests a resize at an unknown time
        /// </summary>
        public void resize()
        {
            // Failures are recorded rather than thrown, so the resize is retried at the next
            // getInstance.
            try { backdrop.resize(); }
            catch { resizeNeeded = true; }
        }
    }
}
