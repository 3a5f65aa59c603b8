/*
 * Holds a name, byte health and Crew for an internal status report.
 */
namespace CoOpSpRpG
{
    struct StatusReport
    {
        public string name;
        public byte health;
        public Crew crew;
    }
}
