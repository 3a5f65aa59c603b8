/*
 * Lists tool states as ushort values, with empty as the zero default.
 */
namespace CoOpSpRpG
{
    public enum ToolState : ushort
    {
        empty,
        inspect,
        multiselect,
        eyedropper,
        unlock
    }
}
