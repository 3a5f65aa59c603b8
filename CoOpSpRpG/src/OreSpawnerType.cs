/*
 * Lists ore spawner layouts; starter_cluster is 0, large_crescent 8.
 */
namespace CoOpSpRpG
{
    public enum OreSpawnerType : uint
    {
        starter_cluster = 0,
        small_cluster,
        small_crescent,
        small_line,
        medium_cluster,
        medium_line,
        medium_circle,
        large_cluster,
        large_crescent,
    }
}
