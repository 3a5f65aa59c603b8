/*
 * Declares a callback signature that receives a generated Station.
 */
namespace CoOpSpRpG
{
    public delegate void StationDungeonGeneration(Station generated);
}
