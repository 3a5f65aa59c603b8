/*
 * Declares a parameterless callback signature with no return value.
 */
namespace CoOpSpRpG
{
    public delegate void RecentlyPlacedModulesChangedDelegate();
}
