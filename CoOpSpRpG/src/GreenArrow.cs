/*
 * Holds a world position, a grid point and a source TriggerEvent.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  public struct GreenArrow
  {
    public Vector2 position;
    public Point grid;
    public TriggerEvent source;
  }
}
