/*
 * Inventory use handler for log items. A LogEntry is looked up by its lootId to find a file name,
 * converted to the newer LogEntryRev2 form, and recorded in character data if it is not there yet.
 * A LogEntryRev2 is recorded directly. Either way it opens in the log reader overlay. Any other
 * item goes to the base Skill handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ReadLog : Skill
    {
        public override bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (item.GetType() == typeof(LogEntry))
            {
                try
                {
                    LogEntry l = item as LogEntry;
                    // If the lootId is unknown, nothing opens, but the sound still plays and the
                    // use still counts as handled.
                    if (LOGBAG.fnames.ContainsKey(l.lootId))
                    {
                        string file = LOGBAG.fnames[l.lootId];

                        // Logs are recorded only during an active game and only once per file
                        // name.
                        if (PLAYER.currentGame != null && !CHARACTER_DATA.hasLog(file))
                        {
                            LogEntryRev2 n = LOGBAG.getNewFormatLogItem(l.lootId);
                            if (n != null)
                                CHARACTER_DATA.addLog(n);
                        }

                        SCREEN_MANAGER.popupOverlay = new LogReaderOverlay(file);
                    }
                }
                catch
                {
                }

                SCREEN_MANAGER.GameSounds[(int)SoundCue.display_navigate].play();
                return true;
            }
            else
            {
                if (item.GetType() == typeof(LogEntryRev2))
                {
                    try
                    {
                        LogEntryRev2 l = item as LogEntryRev2;

                        if (PLAYER.currentGame != null && !CHARACTER_DATA.hasLog(l.file))
                            CHARACTER_DATA.addLog(l);
 
                        SCREEN_MANAGER.popupOverlay = new LogReaderOverlay(l.file);
                    }
                    catch
                    {
                    }

                    SCREEN_MANAGER.GameSounds[(int)SoundCue.display_navigate].play();
                    return true;
                }
            }

            // Any item that is neither log type falls back to the base Skill handling.
            return base.useFromInventory(source, cosm, slot, item, session);
        }
    }
}
