/*
 * Fixes research categories to explicit ushort codes 0 to 5.
 */
namespace CoOpSpRpG
{
    public enum ResearchType : ushort
    {
        module = 0,
        ship = 1,
        station = 2,
        turret = 3,
        all = 4,
        ship_hash = 5,
    }
}
