/*
 * A Module subtype that adds no members or behaviour of its own.
 */
namespace CoOpSpRpG
{
    public class AmmoMagazine : Module
    {
    }
}
