/*
 * Lists crew gun types and gun spawn flags.
 */
using System;

namespace CoOpSpRpG
{
  public enum CrewGunType : int
  {
    heavy_rifle,
    repeater_rifle,
    shotgun,
    auto_shotgun,
    assault_rifle,
    smg,
    mini_gun,
    hand_gun,
    railgun,
  }
  /// <summary>
  /// Each flag is a separate bit, so for example force_pistol | no_oneshot is 129.
  /// </summary>
  [Flags]
  public enum GunSpawnFlags : uint
  {
    none = 0,
    force_pistol = 1,
    force_smg = 2,
    force_assault_rifle = 4,
    force_shotgun = 8,
    force_auto_shotgun = 16,
    force_rifle = 32,
    force_special = 64,
    no_oneshot = 128,
  }
}
