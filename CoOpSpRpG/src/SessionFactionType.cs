/*
 * Lists session faction rules as bytes; cooperative is 0, the default.
 */
namespace CoOpSpRpG
{
    public enum SessionFactionType : byte
    {
        cooperative,
        anarchy,
        factions_allowed,
    }
}
