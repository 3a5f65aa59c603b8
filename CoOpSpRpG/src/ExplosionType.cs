/*
 * Declares an explosion template's size, origin and byte map, and the list of explosion kinds.
 */
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
  public struct ExplosionTemplate
  {
    public int width, height, originX, originY;
    public byte[] map;
  }
  /// <summary>
  /// none is 2, not 0, so a default or zeroed ExplosionType is standard_reactor.
  /// </summary>
  public enum ExplosionType : byte
  {
    standard_reactor,
    missile,
    none,
    large_artillary,
    small_reactor,
    tiny_reactor,
    huge_explosion,
    small_missile,
    antimatter_standard,
    antimatter_tiny,
    antimatter_medium,
    blood_death,
    sinidal_pulse,
    lance_impact,
    antimatter_large,
    graviton_missile,
    ap_missile,
    mini_explode,
    fission_torpedo,
    quarkSmall,
    quarkMedium,
    quarkLarge,
    quarkHuge,
  }
}
