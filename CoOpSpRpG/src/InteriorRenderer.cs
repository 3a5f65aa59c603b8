/*
 * Declares interior lighting and quality enums and a render-job struct that ties a ship to a
 * lifespan, a texture and tiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace CoOpSpRpG
{
  public enum InteriorLightType : byte
  {
    normal,
    battlestations,
  }
  /// <summary>
  /// high is 0, so a default InteriorQuality is high, not normal.
  /// </summary>
  public enum InteriorQuality : ushort
  {
    high = 0,
    normal = 1,
    off = 2,
  }
  struct InteriorRenderJob
  {
    public Ship ship;
    public float lifespan;
    public Texture2D texture;
    public ModTile[] tiles;
  }
}
