/*
 * Chooses linear or inverse-square falloff, with linear at 0 as the default.
 */
namespace CoOpSpRpG
{
  public enum FallOffType : byte
  {
    linear,
    inverseSquare,
  }
}
