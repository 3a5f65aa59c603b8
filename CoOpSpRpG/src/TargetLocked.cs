/*
 * Declares a callback signature taking a single ulong id.
 */
namespace CoOpSpRpG
{
    public delegate void TargetLocked(ulong id);
}
