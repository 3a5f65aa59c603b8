/*
 * Lists stat groups as bytes; MAX equals 9, the preceding group count.
 */
namespace CoOpSpRpG
{
    public enum StatsType : byte
    {
        Basic,
        Mass,
        InspectedModule,
        Radiators,
        Reactors,
        Shields,
        Engines,
        Cargo,
        Scanners,
        MAX
    }

}
