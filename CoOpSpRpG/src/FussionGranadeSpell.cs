/*
 * Declares FussionGranadeSpell as a SystemSpell subclass that adds no members of its own.
 */
namespace CoOpSpRpG {
    public class FussionGranadeSpell : SystemSpell{
    }
}
