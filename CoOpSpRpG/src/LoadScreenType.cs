/*
 * Enumerates eight load-screen modes as uint values 0 to 7, make_new_game first.
 */
namespace CoOpSpRpG
{
    public enum LoadScreenType : uint
    {
        make_new_game,
        load_game,
        load_quick_save,
        load_backup,
        load_assets,
        nuke_load_game,
        database_continue,
        database_shutdown,
    }
}
