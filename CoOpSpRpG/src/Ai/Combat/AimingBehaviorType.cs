using Microsoft.Xna.Framework;

namespace CoOpSpRpG.Ai.Combat
{
    /// <summary>
    /// How an AI ship picks the spot on an enemy hull to aim at. None is 0, so an unset field of
    /// this type reads as None.
    /// </summary>
    public enum AimingBehaviorType
    {
        None,
        Randomized /* Random Pixel of the target with a healthy pixel value, refresh every few seconds */,
        TargetWeapons /* Aim at turrets and launchers, engage the most dangerous guns first*/,
        TargetPropulsion /* Target engines and attitude jets, cancel the ship's ability to run */,
        FocusFire /* Randomized, but keep shooting at the same pixel while it stays healthy */,
    }
}
