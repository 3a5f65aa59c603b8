/*
 * Declares a callback type that takes a scanned icon and a grid point.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  public delegate void IconScannedEvent(WaywardExtensions.POEIcon s, Point grid);
}
