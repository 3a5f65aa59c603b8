/*
 * Declares two delegate types with identical signatures and an anchor's four states. Because the
 * delegates are distinct types, one cannot be assigned to the other without wrapping.
 */
using Microsoft.Xna.Framework;
using CoOpSpRpG.Actors.Misc;

namespace CoOpSpRpG
{
  public delegate void AnchorActivateInternalDelegate(MicroCosm cosm, EnergyUseActivate module, Vector2 target);
  public delegate void EnergyUseActivateInternalDelegate(MicroCosm cosm, EnergyUseActivate module, Vector2 target);
  public enum AnchorState : byte
  {
    standby,
    deploying,
    active,
    packing,
  }
}
