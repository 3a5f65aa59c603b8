/*
 * Lists progress save formats as uint values 0 to 6, revisions appended last.
 */
namespace CoOpSpRpG
{
    public enum ProgressSaveFormat : uint
    {       
        guns,
        modules,
        ships,
        gunsRev2,
        modulesRev2,
        gunsRev3,
        modulesRev3,
    }
}
