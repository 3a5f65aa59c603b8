using Microsoft.Xna.Framework;

namespace CoOpSpRpG.Ai.Combat
{
    /// <summary>
    /// None is 0, so an unset field of this type reads as None.
    /// </summary>
    public enum AimingBehaviorType
    {
        None,
        Randomized,
        TargetWeapons,
        TargetPropulsion,
        FocusFire,
    }
}
