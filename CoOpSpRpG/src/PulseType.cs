/*
 * Lists pulse kinds as bytes: normal 0, lightning 1.
 */
namespace CoOpSpRpG
{
    public enum PulseType : byte
    {
        normal,
        lightning,
    }
}
