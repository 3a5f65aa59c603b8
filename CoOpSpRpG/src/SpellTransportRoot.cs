/*
 * Requires one method reporting spell bytes with a Ship and SystemSpell.
 */
namespace CoOpSpRpG
{
    public interface SpellTransportRoot
    {
        void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell);
    }
}
