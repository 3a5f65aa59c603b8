/*
 * Lists design screen types; Undefined is explicitly 0, the default.
 */
namespace CoOpSpRpG
{
    public enum ShipDesignScreenType
    {
        Undefined = 0,
        SinglePlayer = 1,
    }
}
