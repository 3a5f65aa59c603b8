/*
 * Declares a callback signature taking a single ulong id.
 */
namespace CoOpSpRpG
{
    public delegate void TargetSelected(ulong id);
}
