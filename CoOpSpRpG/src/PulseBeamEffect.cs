/*
 * Names pulse beam effects as ushort values 0 to 14 in declaration order.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public enum PulseBeamEffect : ushort
    {
        tinyRed,
        smallRed,
        mediumRed,
        largeRed,
        heavyRed,
        /// <summary>
        /// Reds take 0 to 4, so smallCyan is 5.
        /// </summary>
        smallCyan,
        mediumCyan,
        largeCyan,
        largeDesintegrator,
        heavyDesintegrator,
        superheavyDesintegrator,
        smallOrange,
        mediumOrange,
        largeOrange,
        largeOrangePlus,
    }
}
