/*
 * Lists item affixes as a ushort enum numbered from 0 in declaration order.
 */
namespace CoOpSpRpG
{
    public enum ItemAffix : ushort
    {
        reach,
        kite,
        sniper,
        deadly,
        violent,
        repeater,
        berserk,
        lumen,
        sturdy,
        shield,
        ironclad,
        naked,
        bubble,
        castle,
        aegis,
        bunker,
        bull,
        agile,
        fast,
        quick,
        feather,
        /// <summary>
        /// reach is 0 and sponge is 21.
        /// </summary>
        sponge,
    }
}
