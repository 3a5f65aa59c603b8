/*
 * Lists visibility states as bytes, with normal as the zero default.
 */
namespace CoOpSpRpG
{
    public enum VisibilityState : byte
    {
        normal,
        hidden,
        visible,
    }
}
