/*
 * Slot numbers that item update methods compare against their slot argument.
 */
namespace CoOpSpRpG
{
    public enum EquipMap
    {
        held = 32,
        utility = 33,
        armor = 34,
        vanity = 35,
    }
}
