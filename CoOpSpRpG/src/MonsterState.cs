/*
 * Lists a monster's states as bytes, with idle as the zero default.
 */
namespace CoOpSpRpG
{
    public enum MonsterState : byte
    {
        idle,
        attacking,
        moving,
        dying,
    }
}
