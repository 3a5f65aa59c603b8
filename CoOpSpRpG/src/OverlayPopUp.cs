/*
 * Declares a callback signature that receives a ScreenOverlay.
 */
namespace CoOpSpRpG
{
    public delegate void OverlayPopUp(ScreenOverlay overlay);
}
