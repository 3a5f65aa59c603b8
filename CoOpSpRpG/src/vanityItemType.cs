/*
 * Lists vanity items as uint values, captain_shirt 0 to red_shirt 3.
 */
namespace CoOpSpRpG
{
    public enum vanityItemType : uint
    {
        captain_shirt,
        crew_shirt,
        tank_top,
        red_shirt,
    }
}
