/*
 * Lists progress stats as ushort values: heat, structure, energy.
 */
namespace CoOpSpRpG
{
    public enum StatProgressType : ushort
    {
        heat,
        structure,
        energy,
    }
}
