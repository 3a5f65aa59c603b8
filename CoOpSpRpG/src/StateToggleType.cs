/*
 * Lists toggleable states as bytes: interior_lights 0, pvp_mode 1.
 */
namespace CoOpSpRpG
{
    public enum StateToggleType : byte
    {
        interior_lights,
        pvp_mode,
    }
}
