/*
 * Stores each player profile in a SQLite database: stats, research, unlocks, hulls and designs,
 * map markers, logs, cargo and layout preferences. init opens the database file for the current
 * mode and creates any missing tables. After that, select sets the static profile name that nearly
 * every query binds as @name, so a profile must be selected before per-profile reads and writes.
 * Credits, capacity and exp are cached in static fields that reload when select sets their check
 * flags. Their writes are delayed and done by update, which has to be called every frame. Hull
 * art, designs and ship research move as RGBA byte blobs, and several unlock paths normalise the
 * layers in the same way before hashing them into a hull id.
 */
using CoOpSpRpG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WaywardExtensions;

namespace CoOpSpRpG {
    /// <summary>
    /// Handles saving and loading.
    /// </summary>
    public class CHARACTER_DATA {

        /// <summary>
        /// Seconds left before the on-screen credit counter takes its next step. update counts it
        /// down by elapsed and sets it again from the step band it picks, so larger gaps move more
        /// often.
        /// </summary>
        private static float creditsTimer = 0f;
        /// <summary>
        /// update returns at once while this is false, so research, play-time counting, the credit
        /// animation and the delayed writes do not advance.
        /// </summary>
        public static bool loaded = false;
        /// <summary>
        /// Profile database connection shared by every profile query in this class. init opens it
        /// and shutdown closes it. None of the methods below open it themselves.
        /// </summary>
        private static SQLiteConnection dBCon;
        /// <summary>
        /// Connection to the shared art cache. It is opened only in multiplayer, so artInventory,
        /// storeArt and getArt need init to have run with CONFIG.openMP set.
        /// </summary>
        private static SQLiteConnection artCon;
        /// <summary>
        /// One-shot flag, so the profile fixup in update runs on the first loaded frame only and
        /// not again during this run.
        /// </summary>
        private static bool fixStuff = true;
        /// <summary>
        /// Research that update advances each frame. When its update call reports it finished, it
        /// is passed to removeResearch and this field goes back to null.
        /// </summary>
        public static ResearchProgress currentResearch = null;
        public static string selected;

        public static void init() {
            // The profile database file depends on the mode: mcharacters for multiplayer,
            // bcharacters for beta and characters otherwise. A missing file is created before it
            // is opened.
            if (CONFIG.openMP) {
                if (!File.Exists("mcharacters.sqlite")) {
                    SQLiteConnection.CreateFile("mcharacters.sqlite");
                    dBCon = new SQLiteConnection("Data Source=mcharacters.sqlite;Version=3;");
                    dBCon.Open();
                }
                else {
                    dBCon = new SQLiteConnection("Data Source=mcharacters.sqlite;Version=3;");
                    dBCon.Open();
                }
            }
            else {
                if (CONFIG.betaDB) {
                    if (!File.Exists("bcharacters.sqlite")) {
                        SQLiteConnection.CreateFile("bcharacters.sqlite");
                        dBCon = new SQLiteConnection("Data Source=bcharacters.sqlite;Version=3;");
                        dBCon.Open();
                    }
                    else {
                        dBCon = new SQLiteConnection("Data Source=bcharacters.sqlite;Version=3;");
                        dBCon.Open();
                    }
                }
                else {
                    if (!File.Exists("characters.sqlite")) {
                        SQLiteConnection.CreateFile("characters.sqlite");
                        dBCon = new SQLiteConnection("Data Source=characters.sqlite;Version=3;");
                        dBCon.Open();
                    }
                    else {
                        dBCon = new SQLiteConnection("Data Source=characters.sqlite;Version=3;");
                        dBCon.Open();
                    }
                }
            }


            // Tables are created right after the profile connection opens and before the art cache
            // is set up, so they exist before any other method here queries dBCon.
            createAllTables();
            // The shared ship-art cache exists only in multiplayer. It is keyed by art hash, and
            // its file is separate from the profile database.
            if (CONFIG.openMP) {
                if (!File.Exists("mp_art_cache.sqlite")) {
                    SQLiteConnection.CreateFile("mp_art_cache.sqlite");
                }
                artCon = new SQLiteConnection("Data Source=mp_art_cache.sqlite;Version=3;");
                artCon.Open();

                // hash is the primary key, so the cache holds one row per art hash. Because the
                // table is only created when missing, cached art stays from one run to the next.
                string command = "create table IF NOT EXISTS art (hash varchar(32), data BLOB, PRIMARY KEY (hash))";
                SQLiteCommand sqlCommand = new SQLiteCommand(command, artCon);
                sqlCommand.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// For every profile that already excludes all research ids 400600 to 400614, this also
        /// unlocks modules 400480, 400481 and 400222 unless they are already excluded. It walks
        /// profiles by calling select, then deselects and selects again the profile that was
        /// selected before.
        /// </summary>
        private static void fixupMissing() {
            // The current name is saved because the loop below selects every profile in turn. It
            // is restored at the end, and if no profile was selected before, the selection ends as
            // null.
            string previous = selected;
            // Each select sets the check flags, so any stat read during the loop reloads for the
            // profile being checked rather than returning the previous profile's cached value.
            foreach (string s in getCharacterList()) {
                select(s);
                bool fix = true;
                // The loop stops at the first missing exclusion. fix stays true only when all
                // fifteen ids from 400600 to 400614 are present for this profile.
                for (uint i = 400600u; i <= 400614u; i++) {
                    if (!hasResearchExclusion(i)) {
                        fix = false;
                        break;
                    }
                }
                if (fix) {
                    // Each id is tested before it is unlocked. When the id is in LOOTBAG.modules,
                    // unlockMod also records the exclusion, so a later run of the fixup skips that
                    // module.
                    if (!hasResearchExclusion(400480u)) {
                        unlockMod(400480u);
                    }
                    if (!hasResearchExclusion(400481u)) {
                        unlockMod(400481u);
                    }
                    if (!hasResearchExclusion(400222u)) {
                        unlockMod(400222u);
                    }
                }
            }
            // deselect clears the check flags, and select then sets them again, so the stats of
            // the restored profile are read fresh from the database on next access.
            deselect();
            select(previous);
        }

        private static void createAllTables() {
            // Every per-profile table is keyed by the profile name. Tables are only created when
            // missing, so existing data is kept.
            string command = "create table IF NOT EXISTS characters (name varchar(20) PRIMARY KEY, credits BIG INT, capacity BIG INT, crew INT, nodes BIG INT, seconds BIG INT, exp BIG INT, character BLOB, genome BLOB, talents BLOB)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // A module is identified by its RGB colour. The key is the profile name plus the three
            // bytes, so each colour appears at most once per profile.
            command = "create table IF NOT EXISTS modules (name varchar(20), red TINYINT , green TINYINT , blue TINYINT , PRIMARY KEY (name, red, green, blue))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // type holds the ushort value of TurretType. unlockTurret writes it and
            // unlockedTurrets and hasTurret read it back through int.
            command = "create table IF NOT EXISTS turrets (name varchar(20), type int, PRIMARY KEY (name, type))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // guid is INTEGER PRIMARY KEY, so SQLite assigns it when addResearch inserts without
            // it. removeResearch and storeResearchProgress then address single rows by guid alone.
            command = "create table IF NOT EXISTS research (guid INTEGER PRIMARY KEY, name varchar(20), id int, paid int, cost int)";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // One row per finished research id per profile, with its tier. researchTierProgress
            // and removeResearch count rows by tier to measure progress.
            command = "create table IF NOT EXISTS unlocks (name varchar(20), id int, tier int, PRIMARY KEY (name, id))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Records which reward index of which tier a profile has already been paid. Having
            // tier in the key lets the same index be granted once per tier.
            command = "create table IF NOT EXISTS rewardsgranted (name varchar(20), id int, tier int, PRIMARY KEY (name, id, tier))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Research ids that are not to be offered again. excludeResearch adds to it, and
            // hasResearchExclusion, exclusionsCount and allResearchExclusions read it.
            command = "create table IF NOT EXISTS exclusives (name varchar(20), id int, PRIMARY KEY (name, id))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Links a profile to the checksum of each hull it owns. The hull art itself is kept
            // once in hullart, so this table holds only the link.
            command = "create table IF NOT EXISTS hulls (name varchar(20), checksum varchar(32), PRIMARY KEY (name, checksum))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Because path is part of the key and addLog uses a plain insert, storing the same
            // path twice for one profile breaks the key. hasLog can test for an entry first.
            command = "create table IF NOT EXISTS logs (name varchar(20), path varchar(32), title varchar(32), description varchar(140), PRIMARY KEY (name, path))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Hull art is keyed only by checksum and is shared by every profile that has unlocked
            // that hull.
            command = "create table IF NOT EXISTS hullart (checksum varchar(32), width INT, height INT, top BLOB, emit BLOB, spec BLOB, bump BLOB, PRIMARY KEY (checksum))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Each design is a named bottom layer of one hull for one profile. cost is computed
            // from that layer when the design is stored.
            command = "create table IF NOT EXISTS designs (name varchar(20), design varchar(20), checksum varchar(32), cost INT, bot BLOB, PRIMARY KEY (name, design, checksum))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // One GUID string per profile, created on first read by getGuid or set through the
            // guid property.
            command = "create table IF NOT EXISTS globalid (name varchar(20), idval varchar(36), PRIMARY KEY (name))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Ship research is keyed by the five layer hashes per profile. The art blobs are kept
            // in the row so that completeShipHashResearch can build the hull later without the
            // source ship.
            command = "create table IF NOT EXISTS shipresearch (name varchar(20), tophash varchar(32), bothash varchar(32), emithash varchar(32), spechash varchar(32), bumphash varchar(32), paid int, cost int, width int, height int, top BLOB, bot BLOB, emit BLOB, spec BLOB, bump BLOB, PRIMARY KEY (name, tophash, bothash, emithash, spechash, bumphash))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // A gates table from before gameid was part of its key is rebuilt with the current key.
            command = "select sql from sqlite_master where name = 'gates'";
            sqlCommand = new SQLiteCommand(command, dBCon);
            // On a fresh database there is no gates row in sqlite_master, so ExecuteScalar gives
            // null. Convert.ToString turns that into an empty string, and the check is false.
            bool oldGates = Convert.ToString(sqlCommand.ExecuteScalar()).Contains("PRIMARY KEY (name, gridx, gridy)");
            if (oldGates) {
                sqlCommand = new SQLiteCommand("ALTER TABLE gates RENAME TO oldgates", dBCon);
                sqlCommand.ExecuteNonQuery();
            }
            command = "create table IF NOT EXISTS gates (name varchar(20), gameid INT, gridx INT, gridy INT, positionx INT, positiony INT, PRIMARY KEY (name, gameid, gridx, gridy))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();
            if (oldGates) {
                // INSERT ... SELECT * copies by column position, so oldgates must have the same
                // six columns in the same order as the new gates table.
                sqlCommand = new SQLiteCommand("INSERT INTO gates SELECT * FROM oldgates", dBCon);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SQLiteCommand("DROP TABLE oldgates", dBCon);
                sqlCommand.ExecuteNonQuery();
            }

            // The key has no name column, so a marker at the same grid cell and position is one
            // row across profiles. storeIcon's insert or replace then overwrites it with the later
            // profile's name and art.
            command = "create table IF NOT EXISTS icons (name varchar(20), gridx INT, gridy INT, positionx INT, positiony INT, artx INT, arty INT, PRIMARY KEY (gridx, gridy, positionx, positiony))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // One quantity per profile and item type. setResource replaces the value, so it always
            // holds the current total.
            command = "create table IF NOT EXISTS resources (name varchar(20), type INT, quantity BIGINT, PRIMARY KEY (name, type))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // name is the only key, so each profile has at most one continue entry, and
            // continueFileName's setter overwrites it.
            command = "create table IF NOT EXISTS continues (name varchar(20) PRIMARY KEY, game TEXT)";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // name is the only key, so a profile keeps one turret preference row. Saving under a
            // new hash replaces the row stored under the previous hash.
            command = "create table IF NOT EXISTS turretprefs (name varchar(20) PRIMARY KEY, hash TEXT, turrets BLOB)";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Same single row per profile as turretprefs, holding the serialised route lists
            // together with the hash they belong to.
            command = "create table IF NOT EXISTS routeprefs (name varchar(20) PRIMARY KEY, hash TEXT, routes BLOB)";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

            // Cargo tabs are keyed by profile and tab index. The label is stored beside the
            // serialised storage so getCargoNames can list tabs without reading the blobs.
            command = "create table IF NOT EXISTS cargo (name varchar(20), tab INT, label TEXT, storage BLOB, PRIMARY KEY (name, tab))";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();
        }

        private static void upgradeCharacterTable() {
            getCharacterList();
            // The old table is renamed first so createAllTables can create characters with the
            // current schema, and the rows are then copied across.
            string command = "ALTER TABLE characters RENAME TO oldcharacters";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();
            // characters was just renamed, so the create-if-missing statement now builds a fresh
            // characters table. Every other table already exists and is left unchanged.
            createAllTables();
            // WHERE true copies every row. Columns not named in the list get their default, which
            // is NULL for the new columns.
            command = "INSERT INTO characters (name, credits, capacity, crew, nodes, seconds, character, genome) SELECT name, credits, capacity, crew, nodes, seconds, character, genome FROM oldcharacters WHERE true";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.ExecuteNonQuery();

        }

        /// <summary>
        /// Called each frame with elapsed seconds. It runs the one-time fixup, advances research,
        /// counts play time, animates displayed credits and flushes delayed writes. Passing 0 also
        /// works as a flush without advancing time.
        /// </summary>
        public static void update(float elapsed) {
            if (!loaded) {
                return;
            }
            // Runs once, on the first update after a profile is loaded, and only in single player.
            // If debugProfiles is off, a failure is shown as an alert instead of being thrown.
            if (fixStuff) {
                // The flag is cleared before the fixup runs. A failed fixup is therefore not
                // retried on every following frame, only reported once through the alert.
                fixStuff = false;
                if (!CONFIG.openMP) {
                    if (CONFIG.debugProfiles) {
                        fixupMissing();
                    }
                    else {
                        try {
                            fixupMissing();
                        }
                        catch {
                            SCREEN_MANAGER.alerts.Enqueue("Failed to upgrade an old profile");
                        }
                    }

                }
            }
            // In debug mode research advances a fixed 0.5 per frame instead of by real time.
            // Finished research is removed and turned into an unlock.
            if (currentResearch != null) {
                float amount = elapsed;
                if (PLAYER.debugMode) {
                    amount = 0.5f;
                }
                if (currentResearch.update(amount)) {
                    // removeResearch deletes the row, records the unlock and pays any tier reward
                    // before the field is cleared, so the reward code runs while currentResearch
                    // still refers to this research.
                    removeResearch(currentResearch);
                    currentResearch = null;
                }

            }
            // Seconds are counted in memory while a session runs. They are added into playTime,
            // which writes the database, once no session exists or when update is called with
            // elapsed 0.
            if (PLAYER.currentSession != null) {
                // Only one second is counted per frame, and the rest carries over. With elapsed
                // 0.4 on three frames the timer reads 0.4, 0.8 and then 1.2, which gives
                // secondsPlayed 1 and leaves 0.2.
                secondsTimer += elapsed;
                if (secondsTimer >= 1) {
                    secondsTimer -= 1;
                    secondsPlayed += 1;
                }
            }
            else {
                // With no session this runs every frame. playTime's setter writes only when the
                // value changes, so adding 0 to it costs a cached read and no write.
                playTime += secondsPlayed;
                secondsPlayed = 0;
            }
            // elapsed 0 is used as a "flush now" signal for play time, the credit animation and
            // the pending writes below.
            if (elapsed == 0) {
                playTime += secondsPlayed;
                secondsPlayed = 0;
            }


            // The timer can go below zero after a long frame. The animation treats any value of 0
            // or less as ready for the next step.
            if (creditsTimer > 0) {
                creditsTimer -= elapsed;
                if (elapsed == 0) {
                    creditsTimer = 0;
                }
            }
            // Animates the on-screen credit counter toward the real balance, one step per timer
            // expiry, with a sound for gains (95) and for losses (96).
            if (creditsTimer <= 0 && displayCredits != credits) {
                // mult keeps the direction of the gap, and diff is its size, always taken as the
                // larger minus the smaller so the unsigned subtraction stays non-negative.
                int mult = 0;
                ulong diff = 0;
                if (credits > displayCredits) {
                    mult = 1;
                    diff = credits - displayCredits;
                }
                if (credits < displayCredits) {
                    mult = -1;
                    diff = displayCredits - credits;
                }

                // Every step is smaller than the lower bound of its band, so the displayed value
                // never passes the real one and the ulong subtraction never wraps. For example, a
                // gap of 250 falls in the ">100" band: the display moves 97 now and re-checks
                // after 0.14 s. Large gaps move in big, fast steps and small gaps tick by 1 every
                // 0.3 s.
                ulong increment = 0;
                if (diff > 100000) {
                    increment = 99970;
                    creditsTimer = 0.06f;
                }
                else if (diff > 10000) {
                    increment = 9991;
                    creditsTimer = 0.06f;
                }
                else if (diff > 1000) {
                    increment = 980;
                    creditsTimer = 0.06f;
                }
                else if (diff > 300) {
                    increment = 280;
                    creditsTimer = 0.10f;
                }
                else if (diff > 100) {
                    increment = 97;
                    creditsTimer = 0.14f;
                }
                else if (diff > 45) {
                    increment = 42;
                    creditsTimer = 0.18f;
                }
                else if (diff > 10) {
                    increment = 8;
                    creditsTimer = 0.22f;
                }
                else if (diff > 5) {
                    increment = 4;
                    creditsTimer = 0.26f;
                }
                else if (diff >= 1) {
                    increment = 1;
                    creditsTimer = 0.30f;
                }

                // The outer check ensures credits and displayCredits differ, so diff is at least 1
                // and a band always sets an increment above zero here.
                if (increment > 0) {
                    if (mult > 0) {
                        displayCredits += increment;
                        SCREEN_MANAGER.GameSounds[95].play();
                    }
                    else {
                        displayCredits -= increment;
                        SCREEN_MANAGER.GameSounds[96].play();
                    }
                }
                // Once the gap is closed the timer is zeroed, so the next change to credits starts
                // animating on the following frame without waiting out the last delay.
                if (credits == displayCredits) {
                    creditsTimer = 0;
                }


            }




            // Debounced database write. Each setter of credits, capacity or exp resets timer to 5,
            // so only the last value is written, about 5 s after the changes stop. A frame with
            // elapsed 0 forces the flush at once.
            if (timer > 0f) {
                timer -= elapsed;
                if (elapsed == 0) {
                    timer = 0f;
                }
                if (timer <= 0) {
                    // One flag per field, so an expiry writes only the values that changed. Each
                    // flag is cleared before its command is queued, and a change during the write
                    // sets it again.
                    if (syncCred) {
                        syncCred = false;
                        string command = "update characters set credits = @credits where name = @name";
                        SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                        // The ulong is sent with DbType.UInt64. The getters read the column back
                        // as a long and cast it to ulong, so values above long.MaxValue would not
                        // round-trip.
                        sqlCommand.Parameters.Add("@credits", DbType.UInt64, 64).Value = _credits;
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        // ExecuteNonQueryAsync returns a Task that is not awaited. update carries
                        // on at once, and any error from the write is not seen here.
                        sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    if (syncCap) {
                        syncCap = false;
                        string command = "update characters set capacity = @capacity where name = @name";
                        SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                        sqlCommand.Parameters.Add("@capacity", DbType.UInt64, 64).Value = _capacity;
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    if (syncExp) {
                        syncExp = false;
                        string command = "update characters set exp = @exp where name = @name";
                        SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                        sqlCommand.Parameters.Add("@exp", DbType.UInt64, 64).Value = _exp;
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    if (syncNode) {
                        syncNode = false;
                        string command = "update characters set nodes = @nodes where name = @name";
                        SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                        sqlCommand.Parameters.Add("@nodes", DbType.UInt64, 64).Value = _nodes;
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
            }


        }

        /// <summary>
        /// Closes the profile connection. Any later query on dBCon fails until init opens it again.
        /// </summary>
        public static void shutdown() {
            dBCon.Close();
        }

        /// <summary>
        /// Builds a map from item type to stored quantity for the selected profile. Types with no
        /// row are left out rather than given 0. Convert.ToInt32 throws OverflowException for a
        /// quantity outside the int range.
        /// </summary>
        public static Dictionary<InventoryItemType, int> getAllResources() {
            Dictionary<InventoryItemType, int> usage = new Dictionary<InventoryItemType, int>();

            SQLiteCommand sqlCommand = new SQLiteCommand("select * from resources where name = @name", dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            SQLiteDataReader r = sqlCommand.ExecuteReader();

            while (r.Read()) {
                int quantity = Convert.ToInt32(r["quantity"]);
                // type is declared INT, so the provider returns it as Int32. The cast through int
                // then gives the enum value.
                InventoryItemType type = (InventoryItemType)(int)r["type"];
                usage[type] = quantity;
            }

            return usage;
        }

        /// <summary>
        /// Returns 0 when the profile has no row for this type, which reads the same as an empty
        /// stock.
        /// </summary>
        public static long getResource(InventoryItemType type) {
            long usage = 0;

            SQLiteCommand sqlCommand = new SQLiteCommand("select quantity from resources where name = @name and type = @type", dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@type", DbType.Int32).Value = (int)type;
            SQLiteDataReader r = sqlCommand.ExecuteReader();

            if (r.Read()) {
                usage = Convert.ToInt64(r["quantity"]);
            }
            return usage;
        }

        /// <summary>
        /// insert or replace on the (name, type) key overwrites the quantity. Callers pass the new
        /// total and not a change. The event is raised after the write, so handlers reading
        /// getResource see the new value.
        /// </summary>
        public static void setResource(InventoryItemType type, long amount) {

            SQLiteCommand sqlCommand = new SQLiteCommand("insert or replace into resources (name, type, quantity) values (@name, @type, @quantity)", dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@type", DbType.Int32).Value = (int)type;
            sqlCommand.Parameters.Add("@quantity", DbType.Int64).Value = amount;
            sqlCommand.ExecuteNonQuery();

            EVENTS.resourceChange();
        }

        /// <summary>
        /// Lists every hash held in the shared art cache, whichever profile is selected. It needs
        /// artCon, which exists only in multiplayer.
        /// </summary>
        public static List<string> artInventory() {
            List<string> ret = new List<string>();
            SQLiteCommand sqlCommand = new SQLiteCommand("select hash from art", artCon);

            SQLiteDataReader r = sqlCommand.ExecuteReader();

            while (r.Read()) {
                ret.Add(r["hash"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// Replaces any art already stored under the same hash.
        /// </summary>
        public static void storeArt(string hash, Color[] art) {
            SQLiteCommand sqlCommand = new SQLiteCommand("insert or replace into art (hash, data) values (@hash, @data)", artCon);
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            // The bytes come from CRYPTO.colorsToBytes and getArt decodes them with
            // CRYPTO.bytesToColor, so those two must stay in step. The private colorsToBytes below
            // is not used for this cache.
            byte[] colorBytes = CRYPTO.colorsToBytes(art);
            sqlCommand.Parameters.Add("@data", DbType.Binary, colorBytes.Length).Value = colorBytes;


            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns null when no art is cached under the hash, so callers can tell a miss from empty
        /// art.
        /// </summary>
        public static Color[] getArt(string hash) {
            Color[] ret = null;

            SQLiteCommand sqlCommand = new SQLiteCommand("select data from art where hash = @hash", artCon);
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            SQLiteDataReader r = sqlCommand.ExecuteReader();
            if (r.Read()) {

                ret = CRYPTO.bytesToColor((byte[])r["data"]);
            }
            return ret;
        }

        /// <summary>
        /// Removes the profile's rows from the tables listed here. If the deleted profile was
        /// selected, the selection is cleared.
        /// </summary>
        public static void deleteCharacter(string name) {
            // The statements run one after another. The shared hullart rows and this profile's
            // designs, gates, icons and other preference tables are not among those cleared here.
            string command = "DELETE from characters where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from modules where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from turrets where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from research where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from unlocks where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from rewardsgranted where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from exclusives where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from hulls where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            command = "DELETE from logs where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = name;
            sqlCommand.ExecuteNonQuery();

            // After this, later per-profile queries bind a null name, and they match no rows until
            // select is called again.
            if (selected == name) {
                selected = null;
            }

        }

        public static void createCharacter(string name) {
            // Selected first, so every write below goes to the new name.
            select(name);
            // The name is selected before the check, so on a duplicate the method returns with the
            // existing profile selected and writes nothing.
            string command = "select count(name) from characters where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            try {
                if (Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0) {
                    SCREEN_MANAGER.alerts.Enqueue("Character name already exists");
                    return;
                }
            }
            catch {
                // Any database error during the check clears the selection with select(null) and
                // stops before anything is written.
                select(null);
                SCREEN_MANAGER.alerts.Enqueue("Character name error");

                return;
            }
            // The player crew record is built in memory, serialised with writeData and stored in
            // the character column of the new row.
            Crew c = new Crew();
            c.faction = CONFIG.playerFaction;
            c.name = name;
            c.isPlayer = true;
            c.vanityItem = new Shirt(vanityItemType.captain_shirt);

            // Multiplayer places an extinguisher in the first slot. Single player instead calls
            // consumeItemByType for one repair gun, so the starting items differ by mode.
            if (CONFIG.openMP) {
                c.placeInFirstSlot(new Extinguisher());
            }
            else {
                c.consumeItemByType(InventoryItemType.repair_gun, 1);
            }
            // Single player starts with 7500 credits and 25000 capacity. Multiplayer starts at
            // zero.
            if (!CONFIG.openMP) {
                command = "insert into characters (name, credits, capacity, crew, nodes, seconds, exp) values (@name, 7500, 25000, 0, 0, 0, 0)";
            }
            else {
                command = "insert into characters (name, credits, capacity, crew, nodes, seconds, exp) values (@name, 0, 0, 0, 0, 0, 0)";
            }
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.ExecuteNonQuery();


            // The UPDATEs below match on name, so they rely on the insert above having created the
            // row. Without it they would change no rows.
            command = "UPDATE characters SET character = (@blob) where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            MemoryStream ms = new MemoryStream();
            // Disposing the writer flushes it before ms.ToArray reads the bytes. ToArray still
            // works after the MemoryStream is closed.
            using (BinaryWriter stream = new BinaryWriter(ms)) {
                c.writeData(stream);
            }
            byte[] bytes = ms.ToArray();
            sqlCommand.Parameters.Add("@blob", DbType.Binary, bytes.Length).Value = bytes;
            sqlCommand.ExecuteNonQuery();


            // Starting genome. Index 2 gets five genes at positions 0 to 4, and positions [1][3]
            // and [3][3] get one gene each. getGenome builds the same layout when a profile has no
            // row.
            CrystalBranch b = new CrystalBranch(5);

            b.tiles[2][0] = new CrystalGene(CrystalType.flower);
            b.tiles[2][1] = new CrystalGene(CrystalType.iron_bulk);
            b.tiles[2][2] = new CrystalGene(CrystalType.collector);
            b.tiles[2][3] = new CrystalGene(CrystalType.growth);
            b.tiles[2][4] = new CrystalGene(CrystalType.root);

            b.tiles[1][3] = new CrystalGene(CrystalType.battery);
            b.tiles[3][3] = new CrystalGene(CrystalType.shell);

            command = "UPDATE characters SET genome = (@blob) where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            ms = new MemoryStream();
            using (BinaryWriter stream = new BinaryWriter(ms)) {
                b.writeData(stream);
            }
            bytes = ms.ToArray();
            sqlCommand.Parameters.Add("@blob", DbType.Binary, bytes.Length).Value = bytes;
            sqlCommand.ExecuteNonQuery();
            // Every profile starts with the single-player starting modules, the basic machine
            // guns, the starting ores, AI hull 47 and the first log entry.
            foreach (Color color in TILEBAG.spStartMods) {
                unlockModule(color);
            }

            unlockTurret(TurretType.f_b_machinegun1);
            unlockTurret(TurretType.s_b_machinegun1);
            unlockTurret(TurretType.t_b_machinegun1);
            unlockTurret(TurretType.m_b_machinegun1);
            // The autocannons and the whole research setup below are single player only.
            // Multiplayer profiles start with just the four machine guns.
            if (!CONFIG.openMP) {
                unlockTurret(TurretType.t_b_150mmautocannon);
                unlockTurret(TurretType.s_b_220mmautocannon);
                unlockTurret(TurretType.m_b_380mmautocannon);

                // Single-player starting research. Items that are already unlocked or offered are
                // also recorded as excluded, so they are not offered again.
                excludeResearch(48);
                excludeResearch(47);
                excludeResearch(50);
                excludeResearch(51);
                excludeResearch(100000);
                excludeResearch(100001);
                excludeResearch(100002);
                excludeResearch(100003);
                excludeResearch(100004);
                excludeResearch(100005);
                excludeResearch(100006);

                // addResearch runs first. When LOOTBAG marks the id exclusive, addResearch has
                // already stored the exclusion and this insert or ignore changes nothing.
                addResearch(new ResearchProgress(400100));
                excludeResearch(400100);

                addResearch(new ResearchProgress(400102));
                excludeResearch(400102);

                addResearch(new ResearchProgress(400103));
                excludeResearch(400103);

                // unlockMod records an exclusion only for ids found in LOOTBAG.modules. The
                // explicit excludeResearch after it also covers ids that are not there.
                unlockMod(400300);
                excludeResearch(400300);
                unlockMod(400301);
                excludeResearch(400301);
                unlockMod(400302);
                excludeResearch(400302);
                unlockMod(400303);
                excludeResearch(400303);
                unlockMod(400304);
                excludeResearch(400304);
                unlockMod(400305);
                excludeResearch(400305);
                unlockMod(400306);
                excludeResearch(400306);
                unlockMod(400307);
                excludeResearch(400307);

                // This module is unlocked without an exclusion, so it can still come up as
                // research.
                unlockMod(400308);

                addResearch(new ResearchProgress(400309));
                excludeResearch(400309);
                addResearch(new ResearchProgress(400310));
                excludeResearch(400310);

                addResearch(new ResearchProgress(400500));
                excludeResearch(400500);
                addResearch(new ResearchProgress(400501));
                excludeResearch(400501);
                addResearch(new ResearchProgress(400502));
                excludeResearch(400502);
                addResearch(new ResearchProgress(400508));
                excludeResearch(400508);
                addResearch(new ResearchProgress(400505));
                excludeResearch(400505);
                addResearch(new ResearchProgress(400000));
                excludeResearch(400000);
                addResearch(new ResearchProgress(400001));
                excludeResearch(400001);
                addResearch(new ResearchProgress(400002));
                excludeResearch(400002);
                addResearch(new ResearchProgress(400003));
                excludeResearch(400003);
            }


            // Each setResource writes a row and raises EVENTS.resourceChange, so these two calls
            // raise two events during creation.
            setResource(InventoryItemType.iron_ore, 8000);
            setResource(InventoryItemType.gold_ore, 1000);
            // Hull 47 goes through the SHIPBAG overload, which stores its art, the hull link and a
            // default design for the new profile.
            unlockHull(47);

            // The first log entry is added last, with a plain insert on the (name, path) key.
            addLog(LOGBAG.getNewFormatLogItem(1));
        }

        /// <summary>
        /// Returns every profile name in the database, sorted by name, whichever profile is
        /// selected.
        /// </summary>
        public static List<string> getCharacterList() {
            List<string> ret = new List<string>();
            string command = "select * from characters order by name";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

            SQLiteDataReader reader = sqlCommand.ExecuteReader();

            while (reader.Read()) {
                ret.Add(reader["name"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// Every per-profile query binds to selected. Setting the check flags makes the next read
        /// of credits, capacity, crew, play time, exp and core nodes reload from the database for
        /// this name.
        /// </summary>
        public static void select(string name) {
            selected = name;
            expCheck = true;
            nodeCheck = true;
            creditCheck = true;
            capCheck = true;
            crewCheck = true;
            playCheck = true;
        }

        /// <summary>
        /// Sets the name to an empty string and clears the check flags, so cached values are not
        /// reread from the database until select is called.
        /// </summary>
        private static void deselect() {
            selected = "";
            creditCheck = false;
            capCheck = false;
            crewCheck = false;
            playCheck = false;
        }

        /// <summary>
        /// Reading goes through getGuid, so the first read creates and saves an id. The setter
        /// overwrites the stored id with any string, with no format check.
        /// </summary>
        public static string guid {
            get { return getGuid(); }
            set {
                string command = "insert or replace into globalid (name, idval) values (@name, @guid)";

                SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand.Parameters.Add("@guid", DbType.String).Value = value;
                sqlCommand.ExecuteNonQuery();


            }
        }

        public static string getGuid() {
            SQLiteCommand sqlCommand = new SQLiteCommand("select idval from globalid where name = @name", dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            string ret;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            // The first read for a profile creates a new GUID and saves it, so later reads return
            // the same value.
            if (reader.Read()) {
                ret = reader["idval"].ToString();
            }
            else {
                // Guid.ToString gives the 36-character hyphenated form, which fits the varchar(36)
                // column.
                ret = Guid.NewGuid().ToString();
                string command = "insert or replace into globalid (name, idval) values (@name, @guid)";

                SQLiteCommand sqlCommand1 = new SQLiteCommand(command, dBCon);
                sqlCommand1.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand1.Parameters.Add("@guid", DbType.String).Value = ret;
                sqlCommand1.ExecuteNonQuery();
                //make one
            }


            return ret;
        }

        /// <summary>
        /// True means _playTime may be stale, and the next get reloads it from the database. select
        /// sets it again for each profile.
        /// </summary>
        private static bool playCheck = true;
        private static long _playTime;
        public static long playTime {
            get {
                if (playCheck) {
                    string command = "select seconds from characters where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;


                    SQLiteDataReader reader = sqlCommand.ExecuteReader();
                    if (reader.Read()) {
                        // If no row matches, _playTime keeps its previous value, but playCheck is
                        // still cleared, so the stale value is returned until the next select.
                        _playTime = (long) reader["seconds"];
                    }
                    playCheck = false;
                }
                return _playTime;
            }
            set {
                // Play time and crew are written at once, without the delayed write used for
                // credits, capacity and exp.
                if (value != _playTime) {
                    _playTime = value;
                    string command = "update characters set seconds = @seconds where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@seconds", DbType.Int64, 64).Value = _playTime;
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Same reload-on-select flag for the crew limit as playCheck is for play time.
        /// </summary>
        private static bool crewCheck = true;

        private static int _maxCrew;
        /// <summary>
        /// Whole seconds counted by update during a session that have not yet been added to
        /// playTime.
        /// </summary>
        private static int secondsPlayed = 0;
        /// <summary>
        /// Fraction of a second carried between frames toward the next secondsPlayed tick.
        /// </summary>
        private static float secondsTimer = 0f;
        public static int maxCrew {
            get {
                if (crewCheck) {
                    string command = "select crew from characters where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;


                    SQLiteDataReader reader = sqlCommand.ExecuteReader();
                    if (reader.Read()) {
                        // As with play time, a missing row keeps the cached value, and the flag is
                        // still cleared.
                        _maxCrew = (int) reader["crew"];

                    }
                    crewCheck = false;
                }
                return _maxCrew;
            }
            set {
                if (value != _maxCrew) {
                    _maxCrew = value;
                    string command = "update characters set crew = @crew where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@crew", DbType.Int32, 32).Value = _maxCrew;
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Value shown on screen. update steps it toward credits, and the credits getter sets it
        /// when reloading. It is never written to the database.
        /// </summary>
        private static ulong _displayCredits = 0;
        public static ulong displayCredits {
            get { return _displayCredits; }
            set { _displayCredits = value; }
        }

        private static bool creditCheck = true;
        private static ulong _credits = 0;
        /// <summary>
        /// The getter reloads from the database only after select. The setter only caches the value
        /// and flags it, so until update flushes, the database still holds the older balance.
        /// </summary>
        public static ulong credits {
            get {
                if (creditCheck) {
                    string command = "select credits from characters where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

                    SQLiteDataReader reader = sqlCommand.ExecuteReader();
                    if (reader.Read()) {
                        // Reading credits also snaps the animated counter to the stored value, so
                        // a newly selected profile does not count up from 0.
                        _credits = (ulong) (long) reader["credits"];
                        displayCredits = _credits;
                    }
                    creditCheck = false;
                }
                return _credits;
            }
            set {
                if (value != _credits) {
                    _credits = value;
                    timer = 5;
                    syncCred = true;
                }
            }
        }

        private static ulong _capacity = 0;
        /// <summary>
        /// Countdown shared by the credits, capacity and exp setters. When it reaches zero, update
        /// writes every flagged field in one pass.
        /// </summary>
        private static float timer = 0f;
        /// <summary>
        /// Dirty flags for the delayed write. A setter sets its flag, and update clears it before
        /// queuing the matching UPDATE.
        /// </summary>
        private static bool syncCred = false;
        private static bool syncCap = false;
        private static bool syncExp = false;
        private static bool syncNode = false;
        private static bool capCheck = true;
        public static ulong capacity {
            get {
                if (capCheck) {
                    string command = "select capacity from characters where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

                    SQLiteDataReader reader = sqlCommand.ExecuteReader();
                    if (reader.Read()) {
                        _capacity = (ulong) (long) reader["capacity"];
                    }
                    capCheck = false;
                }
                return _capacity;
            }
            set {
                if (value != _capacity) {
                    _capacity = value;
                    timer = 5;
                    syncCap = true;
                }
            }
        }

        /// <summary>
        /// Experience needed to reach level 1. Each further level needs expExponentBase times the
        /// amount of the one before.
        /// </summary>
        private const ulong levelCost = 5000;
        /// <summary>
        /// Growth factor per level. level, GetLevelXP, NextLevelReqXP and CurrentPhaseXP all use
        /// it, so changing it moves every level boundary at once.
        /// </summary>
        private static float expExponentBase = 1.20f;

        public static uint level {
            get {
                // Worked example with levelCost 5000 and base 1.2: minValue = log1.2(5000) ≈
                // 46.72, so level = floor(log1.2(exp) − 45.72). At exp 6000 that gives floor(2.0)
                // = 2. At exp 7200 it gives 3. At exp 1000 it gives −8, which Max clamps to 0. At
                // exp 0, Log returns −infinity and the result is also 0. This must stay the
                // inverse of GetLevelXP.
                double minValue = Math.Log(levelCost, expExponentBase);
                return (uint) Math.Max(Math.Floor(Math.Log(_exp, expExponentBase) - (minValue - 1)), 0);
            }
        }

        /// <summary>
        /// Level n starts at 5000 × 1.2^(n−1) XP. Level 1 is 5000, level 2 is 6000 and level 3 is
        /// 7200. Level 0 starts at 0.
        /// </summary>
        public static ulong GetLevelXP(uint level) {
            if (level == 0)
                return 0;
            else
                return (ulong) (levelCost * Math.Pow(expExponentBase, level - 1));
        }

        /// <summary>
        /// XP between the start of the current level and the next. At level 2 this is 7200 − 6000 =
        /// 1200.
        /// </summary>
        public static ulong NextLevelReqXP {
            get {
                return GetLevelXP(level + 1) - GetLevelXP(level);
            }
        }

        /// <summary>
        /// XP earned since the current level began. Before the first level this is the whole of
        /// _exp, because GetLevelXP(0) is 0.
        /// </summary>
        public static ulong CurrentPhaseXP {
            get {
                return _exp - GetLevelXP(level);
            }
        }

        private static bool expCheck = true;
        private static ulong _exp = 0;
        public static ulong exp {
            get {
                if (expCheck) {
                    // Errors during the read are swallowed and expCheck is still cleared. exp then
                    // returns the cached value, 0 if nothing was loaded, instead of throwing.
                    try {
                        SQLiteCommand sqlCommand = new SQLiteCommand("select exp from characters where name = @name", dBCon);
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                            if (reader.Read()) {
                                _exp = (ulong) (long) reader["exp"];
                            }
                        }
                    }
                    catch (Exception) {
                    }
                    expCheck = false;
                }
                return _exp;
            }
            set {
                if (value != _exp) {
                    // The old level is taken before _exp changes, because level is computed from
                    // _exp.
                    uint oldLevel = level;
                    _exp = value;
                    timer = 5;
                    syncExp = true;
                    // The level-up alert fires only when the new value crosses a level boundary.
                    if (oldLevel != level) {
                        // Only one alert is queued even when a large gain crosses several levels,
                        // and it shows the final level. For example, going from 5000 to 7200 exp
                        // reports level 3 once.
                        SCREEN_MANAGER.alerts.Enqueue("Level up! You are now level " + level);
                    }
                }
            }
        }

        private static bool nodeCheck = true;
        private static ulong _nodes = 0;
        public static ulong coreNodes {
            get {
                if (nodeCheck) {
                    // Older databases may lack the nodes column, so it is added on first read and
                    // the selected profile is set to 0.
                    if (dBCon.GetSchema("Columns").Select("COLUMN_NAME='nodes' AND TABLE_NAME='characters'").Count() <= 0) {
                        string command = "alter table characters add column nodes BIG INT";
                        SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                        sqlCommand.ExecuteNonQuery();

                        command = "update characters SET nodes = 0 WHERE name = @name";
                        sqlCommand = new SQLiteCommand(command, dBCon);
                        sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                        sqlCommand.ExecuteNonQuery();
                    }
                    string command1 = "select nodes from characters where name = @name";
                    SQLiteCommand sqlCommand1 = new SQLiteCommand(command1, dBCon);
                    sqlCommand1.Parameters.Add("@name", DbType.String).Value = selected;

                    SQLiteDataReader reader = sqlCommand1.ExecuteReader();
                    if (reader.Read()) {
                        _nodes = (ulong) (long) reader["nodes"];
                    }
                    nodeCheck = false;
                }
                return _nodes;
            }
            set {
                if (value != _nodes) {
                    // Unlike credits, nodes are written at once with an ExecuteNonQueryAsync call
                    // that is not awaited, not through the delayed write in update.
                    _nodes = value;
                    string command = "update characters set nodes = @nodes where name = @name";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@nodes", DbType.UInt64, 64).Value = _nodes;
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Null when this profile has no continue entry.
        /// </summary>
        public static string continueFileName {
            get {
                string command = "select game from continues where name = @name";
                SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
                SQLiteDataReader reader = sqlCommand.ExecuteReader();
                if (reader.Read()) {
                    // Returns whatever text was stored, which may be an empty string. Only a
                    // missing row gives null.
                    return reader["game"].ToString();
                }
                else {
                    return null;
                }
            }
            // insert or replace keyed on name, so a new value replaces the profile's previous
            // continue entry.
            set {
                string command = "insert or replace into continues (name, game) values (@name, @game)";

                SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;

                sqlCommand.Parameters.Add("@game", DbType.String, 32).Value = value;
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds this profile's gate for one grid cell of one game. It returns true with the stored
        /// world position, or false with Vector2.Zero when none is stored.
        /// </summary>
        public static bool gateLookup(Point grid, out Vector2 location, int gameID) {
            string command = "select positionx, positiony from gates where name = @name and gameid = @gameid and gridx = @gridx and gridy = @gridy";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
            sqlCommand.Parameters.Add("@gameid", DbType.Int32, 32).Value = gameID;

            sqlCommand.Parameters.Add("@gridx", DbType.Int32, 32).Value = grid.X;
            sqlCommand.Parameters.Add("@gridy", DbType.Int32, 32).Value = grid.Y;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                location = new Vector2();
                // Positions are stored as INT by storeGate, so they come back as Int32 and convert
                // to float exactly.
                location.X = (int) reader["positionx"];
                location.Y = (int) reader["positiony"];
                return true;
            }
            location = Vector2.Zero;
            return false;
        }
        public static void storeGate(Point grid, Vector2 location, int gameID) {
            // "insert or ignore" keeps the first position recorded for a grid cell in a game. Later
            // calls for the same cell and game do not move the gate.
            string command = "insert or ignore into gates (name, gameid, gridx, gridy, positionx, positiony) values (@name, @gameid, @gridx, @gridy, @positionx, @positiony)";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
            sqlCommand.Parameters.Add("@gameid", DbType.Int32, 32).Value = gameID;

            sqlCommand.Parameters.Add("@gridx", DbType.Int32, 32).Value = grid.X;
            sqlCommand.Parameters.Add("@gridy", DbType.Int32, 32).Value = grid.Y;

            // Casting to int truncates toward zero, so 100.9 is stored as 100 and −3.7 as −3.
            // gateLookup returns these truncated values.
            sqlCommand.Parameters.Add("@positionx", DbType.Int32, 32).Value = (int)location.X;
            sqlCommand.Parameters.Add("@positiony", DbType.Int32, 32).Value = (int)location.Y;

            sqlCommand.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns minimap pixel positions for every gate of this profile in the given game, not
        /// world positions. The scaling is explained below.
        /// </summary>
        public static List<Vector2> unlockedGates(int gameID) {
            List<Vector2> ret = new List<Vector2>();
            string command = "select gridx, gridy, positionx, positiony from gates where name = @name and gameid = @gameid";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
            sqlCommand.Parameters.Add("@gameid", DbType.Int32, 32).Value = gameID;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                Point grid = new Point();
                grid.X = (int) reader["gridx"];
                grid.Y = (int) reader["gridy"];

                Vector2 pos = new Vector2();
                pos.X = (int) reader["positionx"];
                pos.Y = (int) reader["positiony"];
                // 781.25 × 256 = 200000, so one grid sector of 200000 world units maps to 256
                // minimap pixels. For example, grid (2,1) with position (100000, 50000) gives
                // (128,64) + (512,256) = (640,320).
                pos /= 781.25f;
                Vector2 sectorMinimap = new Vector2();
                sectorMinimap.X = grid.X * 256;
                sectorMinimap.Y = grid.Y * 256;

                pos += sectorMinimap;
                ret.Add(pos);
            }

            return ret;
        }

        /// <summary>
        /// Removes every marker of this profile in one grid cell.
        /// </summary>
        public static void purgeIcons(Point grid) {
            string command = "delete from icons where name = @name and gridx = @gridx and gridy = @gridy";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
            sqlCommand.Parameters.Add("@gridx", DbType.Int32, 32).Value = grid.X;
            sqlCommand.Parameters.Add("@gridy", DbType.Int32, 32).Value = grid.Y;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Only the art rectangle's X and Y are saved. getIcons rebuilds it as 64 by 64, so any
        /// other width or height is lost.
        /// </summary>
        public static void storeIcon(Point grid, Vector2 location, Rectangle art) {
            string command = "insert or replace into icons (name, gridx, gridy, positionx, positiony, artx, arty) values (@name, @gridx, @gridy, @positionx, @positiony, @artx, @arty)";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;
            sqlCommand.Parameters.Add("@gridx", DbType.Int32, 32).Value = grid.X;
            sqlCommand.Parameters.Add("@gridy", DbType.Int32, 32).Value = grid.Y;

            sqlCommand.Parameters.Add("@positionx", DbType.Int32, 32).Value = (int) location.X;
            sqlCommand.Parameters.Add("@positiony", DbType.Int32, 32).Value = (int) location.Y;
            sqlCommand.Parameters.Add("@artx", DbType.Int32, 32).Value = art.X;
            sqlCommand.Parameters.Add("@arty", DbType.Int32, 32).Value = art.Y;

            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads this profile's markers and converts each to a minimap position with its art
        /// rectangle.
        /// </summary>
        public static List<POEIcon> getIcons() {
            List<POEIcon> ret = new List<POEIcon>();
            string command = "select gridx, gridy, positionx, positiony, artx, arty from icons where name = @name";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 32).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                Point grid = new Point();
                grid.X = (int) reader["gridx"];
                grid.Y = (int) reader["gridy"];

                Vector2 pos = new Vector2();
                pos.X = (int) reader["positionx"];
                pos.Y = (int) reader["positiony"];
                // Same world-to-minimap scaling as in unlockedGates: divide the position by 781.25
                // and offset by 256 pixels per grid sector.
                pos /= 781.25f;
                Vector2 sectorMinimap = new Vector2();
                sectorMinimap.X = grid.X * 256;
                sectorMinimap.Y = grid.Y * 256;

                pos += sectorMinimap;
                POEIcon icon = new POEIcon();
                icon.position = pos;
                // Icon art is a 64×64 cell of the icon sheet, with its top-left corner stored in
                // artx and arty.
                icon.artSource = new Rectangle((int) reader["artx"], (int) reader["arty"], 64, 64);
                ret.Add(icon);
            }

            return ret;
        }

        public static void unlockTurret(TurretType type) {
            // The type number is written into the SQL text, and only the name is a parameter.
            // insert or ignore means unlocking a type twice leaves one row.
            string command = "insert or ignore into turrets (name, type) values (@name, " + ((ushort) type) + ")";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Counts the saved rows only. The debug list added by unlockedTurrets is not included.
        /// </summary>
        public static int turretCount() {
            string command = "select count(type) from turrets where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            return Convert.ToInt32(sqlCommand.ExecuteScalar());
        }

        public static List<TurretType> unlockedTurrets() {
            List<TurretType> ret = new List<TurretType>();
            // In debug mode a fixed list of turrets is offered on top of the saved ones. Saved
            // types already in the list are not added twice.
            if (CONFIG.debugGuns) {
                ret.Add(TurretType.t_b_bulletfuel);
                ret.Add(TurretType.t_b_bulletfuel2);
                ret.Add(TurretType.t_b_bulletspeed);
                ret.Add(TurretType.t_b_bulletspeed2);
                ret.Add(TurretType.t_b_bulletrange);
                ret.Add(TurretType.t_b_bulletrange2);
                ret.Add(TurretType.t_b_bulletdmg);

                ret.Add(TurretType.t_b_firefuel);
                ret.Add(TurretType.t_b_firefuel2);
                ret.Add(TurretType.t_b_fireratio);
                ret.Add(TurretType.t_b_firerate);
                ret.Add(TurretType.t_b_firerange);
                ret.Add(TurretType.t_b_firerate2);
                ret.Add(TurretType.t_b_firerange2);

                ret.Add(TurretType.t_b_machinegun1);
                ret.Add(TurretType.t_b_machinegun2);
                ret.Add(TurretType.t_b_machinegun3);

                ret.Add(TurretType.t_s_machinegun);
                ret.Add(TurretType.t_m_machinegun);

                ret.Add(TurretType.t_b_150mmautocannon);

                ret.Add(TurretType.f_b_machinegun1);
                ret.Add(TurretType.f_b_machinegun2);


                ret.Add(TurretType.f_b_220mmcannon);
                ret.Add(TurretType.f_b_150mmautocannon);
                ret.Add(TurretType.f_b_380mmautocannon);
                ret.Add(TurretType.s_b_machinegun1);
                ret.Add(TurretType.s_b_machinegun2);
                ret.Add(TurretType.s_b_machinegun3);
                ret.Add(TurretType.s_b_220mmautocannon);

                ret.Add(TurretType.m_b_machinegun1);
                ret.Add(TurretType.m_b_machinegun2);
                ret.Add(TurretType.m_b_machinegun3);
                ret.Add(TurretType.m_b_550mmautocannon);
                ret.Add(TurretType.m_b_380mmautocannon);
                ret.Add(TurretType.m_b_380mmcannon);


                ret.Add(TurretType.t_b_cannon);


                ret.Add(TurretType.f_t_laser2);
                ret.Add(TurretType.f_t_laserTriple);
                ret.Add(TurretType.f_t_laserBeam);
                ret.Add(TurretType.f_t_laseralpha);
                ret.Add(TurretType.f_t_laseralphaTriple);
                ret.Add(TurretType.f_t_laseralphaDouble);


                ret.Add(TurretType.f_t_plasmatriple);
                ret.Add(TurretType.f_t_plasmadouble);
                ret.Add(TurretType.s_t_plasmatriple);
                ret.Add(TurretType.s_t_plasmadouble);
                ret.Add(TurretType.m_t_plasmatriple);
                ret.Add(TurretType.m_t_plasmadouble);

                ret.Add(TurretType.f_t_mass);
                ret.Add(TurretType.f_t_mass2);
                ret.Add(TurretType.f_t_mass3);
                ret.Add(TurretType.s_t_mass);
                ret.Add(TurretType.s_t_mass2);
                ret.Add(TurretType.s_t_mass3);
                ret.Add(TurretType.m_t_mass);
                ret.Add(TurretType.m_t_mass2);
                ret.Add(TurretType.m_t_mass3);

                ret.Add(TurretType.f_c_shld);
                ret.Add(TurretType.f_c_shld2);
                ret.Add(TurretType.f_c_shld3);
                ret.Add(TurretType.m_c_shld);
                ret.Add(TurretType.m_c_shld2);
                ret.Add(TurretType.m_c_shld3);
                ret.Add(TurretType.s_c_shld);
                ret.Add(TurretType.s_c_shld2);
                ret.Add(TurretType.s_c_shld3);

                ret.Add(TurretType.f_c_repair);
                ret.Add(TurretType.f_c_repair2);
                ret.Add(TurretType.f_c_repair3);
                ret.Add(TurretType.m_c_repair);
                ret.Add(TurretType.m_c_repair2);
                ret.Add(TurretType.m_c_repair3);
                ret.Add(TurretType.s_c_repair);
                ret.Add(TurretType.s_c_repair2);
                ret.Add(TurretType.s_c_repair3);


                ret.Add(TurretType.f_t_stun);
                ret.Add(TurretType.s_t_stun);
                ret.Add(TurretType.m_t_stun);

                ret.Add(TurretType.f_t_heal);
                ret.Add(TurretType.s_t_heal);
                ret.Add(TurretType.m_t_heal);

                ret.Add(TurretType.f_t_mine);
                ret.Add(TurretType.s_t_mine);
                ret.Add(TurretType.m_t_mine);

                ret.Add(TurretType.f_t_flak);
                ret.Add(TurretType.s_t_flak);
                ret.Add(TurretType.m_t_flak);
                ret.Add(TurretType.f_t_missile);
                ret.Add(TurretType.s_t_missile);
            }
            string command = "select * from turrets where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                // Types are stored as the ushort value of TurretType, widened to int.
                TurretType type = (TurretType) (ushort) (int) reader["type"];
                // The debug entries keep their place at the front, and saved types are appended in
                // the order the database returns them.
                if (!ret.Contains(type)) {
                    ret.Add(type);
                }
            }
            return ret;
        }

        public static bool hasTurret(TurretType c) {
            string command = "select count(type) from turrets where name = @name and type = @type";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            // Bound as the same int produced by converting the TurretType to ushort, which matches
            // the value unlockTurret wrote.
            sqlCommand.Parameters.Add("@type", DbType.Int32, 32).Value = (int) (ushort) c;

            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// A plain insert. A second entry with the same path for this profile breaks the (name,
        /// path) key, so hasLog exists to check first.
        /// </summary>
        public static void addLog(LogEntryRev2 log) {
            string command = "insert into logs (name, path, title, description) values (@name, @path, @title, @description)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            sqlCommand.Parameters.Add("@path", DbType.String, 32).Value = log.file;
            sqlCommand.Parameters.Add("@title", DbType.String, 32).Value = log.name;
            sqlCommand.Parameters.Add("@description", DbType.String, 32).Value = log.description;
            sqlCommand.ExecuteNonQuery();
        }

        public static bool hasLog(string file) {
            string command = "select count(path) from logs where name = @name and path = @path";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;


            sqlCommand.Parameters.Add("@path", DbType.String, 32).Value = file;


            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Rebuilds every log entry of this profile from its path, title and description columns.
        /// </summary>
        public static List<LogEntryRev2> logEntries() {
            List<LogEntryRev2> ret = new List<LogEntryRev2>();
            string command = "select * from logs where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {


                LogEntryRev2 entry = new LogEntryRev2(reader["path"].ToString(), reader["title"].ToString(), reader["description"].ToString());
                ret.Add(entry);
            }
            return ret;
        }

        public static Storage getLogs(int page) {
            List<LogEntryRev2> entries = logEntries();

            // The storage is created with 15 as its first argument, the same 15 entries per page
            // used below.
            Storage ret = new Storage(15, 5, 3);


            // 15 log entries per page. The requested page is lowered until it is in range. With 20
            // entries and page 3, the check 20 < 45 gives page 2, 20 < 30 gives page 1, and page 1
            // shows entries 15 to 19. With no entries, page 0 stays 0 and stays empty. A negative
            // page is never raised, so nothing is added.
            while (entries.Count < page * 15) {
                page--;
            }
            if (page >= 0) {
                int start = page * 15;
                int finish = start + 15;


                for (int i = start; i < finish && i < entries.Count; i++) {
                    ret.addLoot(entries[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Counts finished research rows in one tier for this profile. removeResearch uses the same
        /// count to choose which reward index to pay.
        /// </summary>
        public static int researchTierProgress(int tier) {
            string command = "select count(tier) from unlocks where name = @name and tier = @tier ";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@tier", DbType.Int32, 1).Value = tier;

            return Convert.ToInt32(sqlCommand.ExecuteScalar());
        }

        /// <summary>
        /// True when the reward at this index of this tier has already been recorded as granted for
        /// this profile.
        /// </summary>
        public static bool receivedTierReward(int tier, int id) {
            string command = "select count(id) from rewardsgranted where name = @name and id = @id and tier = @tier";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@id", DbType.Int32, 1).Value = id;
            sqlCommand.Parameters.Add("@tier", DbType.Int32, 1).Value = tier;
            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }
        public static void removeResearch(ResearchProgress research) {
            // Ship research is kept in the shipresearch table, not in research or unlocks, so
            // there is nothing to delete or count here.
            if (research.researchType == ResearchType.ship_hash) {
                return;
            }
            string command = "delete from research where guid = @guid";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            // guid is unique across the whole table, so the row is found without the profile name.
            sqlCommand.Parameters.Add("@guid", DbType.UInt32, 32).Value = research.guid;
            sqlCommand.ExecuteNonQuery();

            // Tier −1 means the research belongs to no tier. Only tiered research is counted
            // toward tier rewards.
            if (research.tier != -1) {
                command = "insert or ignore into unlocks (name, id, tier) values (@name, @id, @tier )";
                sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand.Parameters.Add("@id", DbType.Int32, 1).Value = research.id;
                sqlCommand.Parameters.Add("@tier", DbType.Int32, 1).Value = research.tier;
                sqlCommand.ExecuteNonQuery();

                // Because of "insert or ignore" above, finishing the same id again does not raise
                // this count. The count after the insert is the key of the reward to grant.
                command = "select count(tier) from unlocks where name = @name and tier = @tier ";
                sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand.Parameters.Add("@tier", DbType.Int32, 1).Value = research.tier;
                // For example, when this is the third distinct id finished in tier 2, the count is
                // 3 and LOOTBAG.tierRewards[2][3] is the reward checked.
                int index = Convert.ToInt32(sqlCommand.ExecuteScalar());
                // rewardsgranted is written before the reward is invoked. If the reward code
                // itself completes research, this prevents the same reward from being paid twice.
                if (LOOTBAG.tierRewards.ContainsKey(research.tier) && LOOTBAG.tierRewards[research.tier].ContainsKey(index) && !receivedTierReward(research.tier, index)) {
                    command = "insert or ignore into rewardsgranted (name, id, tier) values (@name, @id, @tier )";
                    sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.Parameters.Add("@id", DbType.Int32, 1).Value = index;
                    sqlCommand.Parameters.Add("@tier", DbType.Int32, 1).Value = research.tier;
                    sqlCommand.ExecuteNonQuery();

                    LOOTBAG.tierRewards[research.tier][index].Invoke();
                }
            }
            // Raised for every research that is not ship research, whether or not it was tiered or
            // paid a reward.
            EVENTS.researchCompleted(research);
        }

        /// <summary>
        /// Saves only the paid amount. Ship research rows are found by profile name and the five
        /// layer hashes, and other research by guid.
        /// </summary>
        public static void storeResearchProgress(ResearchProgress research) {
            if (research.researchType == ResearchType.ship_hash) {
                string command = "update shipresearch set paid = @paid where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
                SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@paid", DbType.UInt32, 32).Value = research.paid;
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand.Parameters.Add("@tophash", DbType.String).Value = research.topHash;
                sqlCommand.Parameters.Add("@bothash", DbType.String).Value = research.botHash;
                sqlCommand.Parameters.Add("@emithash", DbType.String).Value = research.emitHash;
                sqlCommand.Parameters.Add("@spechash", DbType.String).Value = research.specHash;
                sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = research.bumpHash;

                sqlCommand.ExecuteNonQuery();
                return;
            }
            string command2 = "update research set paid = @paid where guid = @guid";
            SQLiteCommand sqlCommand2 = new SQLiteCommand(command2, dBCon);
            // guid must be the row's value. availableResearch copies it from the database into
            // each object it returns.
            sqlCommand2.Parameters.Add("@guid", DbType.Int32, 32).Value = research.guid;
            sqlCommand2.Parameters.Add("@paid", DbType.UInt32, 32).Value = research.paid;
            sqlCommand2.ExecuteNonQuery();
        }

        public static void addResearch(ResearchProgress research) {
            // Research flagged exclusive in LOOTBAG is recorded as excluded when it is added, so
            // it is not offered again.
            if (LOOTBAG.exclusive.ContainsKey(research.id) && LOOTBAG.exclusive[research.id] && !hasResearchExclusion(research.id)) {
                excludeResearch(research.id);
            }
            // guid is left out so SQLite assigns it. The research object passed in is not given
            // that value, so saving or removing it later needs an object loaded through
            // availableResearch.
            string command = "insert into research (name, id, paid, cost) values (@name, @id, @paid, @cost)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@id", DbType.UInt32, 32).Value = research.id;
            sqlCommand.Parameters.Add("@paid", DbType.UInt32, 32).Value = research.paid;
            sqlCommand.Parameters.Add("@cost", DbType.UInt32, 32).Value = research.cost;
            sqlCommand.ExecuteNonQuery();
            // Only announce when no other alert is queued, so adding many research entries at once
            // (for example in createCharacter) shows one message.
            if (SCREEN_MANAGER.alerts.Count == 0) {
                SCREEN_MANAGER.alerts.Enqueue("New research available. Press " + CONFIG.keyBindings[30].tip + " to open research");
            }
        }

        /// <summary>
        /// Looks up ship research by profile and the five layer hashes. A found unfinished entry
        /// has its cost cut by discountMult, and a finished one is left as it is. With no entry, a
        /// new unpaid one is inserted with all art layers and announced.
        /// </summary>
        public static void startOrDiscountShipResearch(string top, string bot, string emit, string spec, string bump, Color[] topD, Color[] botD, Color[] emitD, Color[] specD, Color[] bumpD, int width, int height, float initMult, float discountMult) {
            string command = "select paid, cost from shipresearch where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
            sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
            sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
            sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
            sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                int paid = (int) reader["paid"];
                int cost = (int) reader["cost"];
                // Only unfinished research is discounted. The cost never drops below 1. For
                // example, 1000 × 0.8 gives 800, and 1 × 0.5 stays 1.
                if (paid < cost) {
                    cost = Math.Max(1, (int) (cost * discountMult));
                    command = "update shipresearch set cost = @cost where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
                    sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@cost", DbType.UInt32, 32).Value = cost;

                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
                    sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
                    sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
                    sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
                    sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;

                    sqlCommand.ExecuteNonQuery();
                }
            }
            else {
                command = "insert into shipresearch (name, tophash, bothash, emithash, spechash, bumphash, paid, cost, width, height, top, bot, emit, spec, bump) values (@name, @tophash, @bothash, @emithash, @spechash, @bumphash, @paid, @cost, @width, @height, @top, @bot, @emit, @spec, @bump)";
                sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                sqlCommand.Parameters.Add("@paid", DbType.UInt32, 32).Value = 0;
                // New ship research starts unpaid, and its cost is the hull cost of its bottom
                // layer scaled by initMult.
                sqlCommand.Parameters.Add("@cost", DbType.UInt32, 32).Value = (float) Hull.getCost(botD) * initMult;
                sqlCommand.Parameters.Add("@width", DbType.Int32, 32).Value = width;
                sqlCommand.Parameters.Add("@height", DbType.Int32, 32).Value = height;

                sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
                sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
                sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
                sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
                sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;

                // Blobs use the RGBA layout of colorsToBytes, which getShipHashPreview and
                // completeShipHashResearch decode with bytesToColor.
                byte[] colorBytes = colorsToBytes(topD);
                sqlCommand.Parameters.Add("@top", DbType.Binary, top.Length).Value = colorBytes;

                colorBytes = colorsToBytes(botD);
                sqlCommand.Parameters.Add("@bot", DbType.Binary, top.Length).Value = colorBytes;

                colorBytes = colorsToBytes(emitD);
                sqlCommand.Parameters.Add("@emit", DbType.Binary, top.Length).Value = colorBytes;

                colorBytes = colorsToBytes(specD);
                sqlCommand.Parameters.Add("@spec", DbType.Binary, top.Length).Value = colorBytes;

                colorBytes = colorsToBytes(bumpD);
                sqlCommand.Parameters.Add("@bump", DbType.Binary, top.Length).Value = colorBytes;

                sqlCommand.ExecuteNonQuery();

                SCREEN_MANAGER.alerts.Enqueue("New ship research available");
            }
        }

        /// <summary>
        /// Only ids are stored in unlocks, so the other fields of each ResearchProgress come from
        /// its ResearchProgress(uint) constructor.
        /// </summary>
        public static List<ResearchProgress> finishedResearch() {
            List<ResearchProgress> ret = new List<ResearchProgress>();
            string command = "select id from unlocks where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                // id is declared int, so it reads as Int32 and is widened to uint.
                ResearchProgress p = new ResearchProgress((uint) (int) reader["id"]);
                ret.Add(p);
            }
            return ret;
        }

        /// <summary>
        /// Merges this profile's normal research rows with its unpaid ship research into one list.
        /// </summary>
        public static List<ResearchProgress> availableResearch() {
            List<ResearchProgress> ret = new List<ResearchProgress>();
            string command = "select * from research where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                ResearchProgress p = new ResearchProgress((uint) (int) reader["id"]);
                // guid is INTEGER PRIMARY KEY, so it comes back as Int64. The columns declared int
                // come back as Int32, hence the different casts.
                p.guid = (int) (long) reader["guid"];
                p.paid = (uint) (int) reader["paid"];
                p.cost = (uint) (int) reader["cost"];
                ret.Add(p);
            }
            command = "select * from shipresearch where name = @name";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                int paid = (int) reader["paid"];
                uint cost = (uint) (int) reader["cost"];
                // Ship research appears as available only while it is unpaid.
                // completeShipHashResearch sets paid to cost, which removes it from this list.
                if (paid < cost) {
                    // Ship entries get id 1 and the ship_hash type with their five hashes.
                    // storeResearchProgress and removeResearch tell them apart by that type.
                    ResearchProgress p = new ResearchProgress(1, cost);
                    p.researchType = ResearchType.ship_hash;
                    p.paid = (uint) (int) reader["paid"];

                    p.topHash = reader["topHash"].ToString();
                    p.botHash = reader["botHash"].ToString();
                    p.emitHash = reader["emitHash"].ToString();
                    p.specHash = reader["specHash"].ToString();
                    p.bumpHash = reader["bumpHash"].ToString();
                    ret.Add(p);
                }
            }

            return ret;
        }

        public static void unlockMod(uint id) {
            // Ids with no module entry are ignored. A module in a rotation group unlocks every
            // rotation, skipping Transparent placeholders. The id is also recorded as excluded
            // from research.
            if (LOOTBAG.modules.ContainsKey(id)) {
                excludeResearch(id);
                Color color = LOOTBAG.modules[id];
                if (TILEBAG.rotationGroups.ContainsKey(color)) {
                    foreach (Color c in TILEBAG.rotationGroups[color]) {
                        if (c != Color.Transparent) {
                            unlockModule(c);
                        }
                    }
                    // After a rotation group is handled, the colour looked up for the id is
                    // unlocked only if it appears in its own group.
                    return;
                }
                unlockModule(color);
            }
        }

        public static void unlockModule(Color c) {
            string command = "insert or ignore into modules (name, red, green, blue) values (@name, @R, @G, @B )";
            // Modules are keyed by RGB only. Alpha is not stored, so two colours that differ only
            // in alpha count as the same module. Repeated unlocks are ignored.
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            sqlCommand.Parameters.Add("@R", DbType.Byte, 1).Value = c.R;
            sqlCommand.Parameters.Add("@G", DbType.Byte, 1).Value = c.G;
            sqlCommand.Parameters.Add("@B", DbType.Byte, 1).Value = c.B;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Matches on RGB only, like unlockModule, so the alpha of c does not affect the answer.
        /// </summary>
        public static bool hasModule(Color c) {
            string command = "select count(red) from modules where name = @name and red = @R and green = @G and blue = @B";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;


            sqlCommand.Parameters.Add("@R", DbType.Byte, 1).Value = c.R;
            sqlCommand.Parameters.Add("@G", DbType.Byte, 1).Value = c.G;
            sqlCommand.Parameters.Add("@B", DbType.Byte, 1).Value = c.B;

            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Colours come back with full alpha, because the three-byte Color constructor sets A to
        /// 255.
        /// </summary>
        public static List<Color> unlockedModules() {
            List<Color> ret = new List<Color>();
            string command = "select * from modules where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                Color c = new Color((byte) reader["red"], (byte) reader["green"], (byte) reader["blue"]);
                ret.Add(c);
            }
            return ret;
        }

        /// <summary>
        /// Turns a ship into an unlocked hull. It normalises copies of the ship's layers and hashes
        /// them. It then either stores a new hull with a default design, or adds the bottom layout
        /// as a variant of a hull already owned.
        /// </summary>
        public static void unlockHull(Ship ship) {
            Color[] bot = new Color[ship.botD.Length];
            // Both arrays are sized from botD, and the loop runs over topD.Length, so the ship's
            // top and bottom layers are expected to have the same length.
            Color[] top = new Color[ship.botD.Length];

            Color transparent = new Color(0, 0, 0, 0);

            // Copies into new arrays, so the ship's own data is left untouched. Pure white in the
            // bottom layer is treated as an empty cell. Filled cells get full alpha. Top pixels
            // over shield tiles are cleared.
            for (int i = 0; i < ship.topD.Length; i++) {
                Color c = ship.botD[i];
                // A cell counts as filled when any RGB channel is non-zero, whatever its alpha.
                // For example, (0,0,0,255) is empty and (10,0,0,0) is filled.
                bool closed = (c.R + c.G + c.B > 0);
                if (c.R == 255 && c.G == 255 && c.B == 255) {//special case! This will be special indeed
                    bot[i] = transparent;
                    closed = false;
                }
                else if (closed) {
                    bot[i] = ship.botD[i];
                    bot[i].A = 255;
                }
                else {
                    bot[i] = transparent;
                }
                if (closed) {
                    if (!TILEBAG.isShieldTileColor(ref c)) {
                        top[i] = ship.topD[i];
                        top[i].A = 255;
                    }
                    else {
                        top[i] = transparent;
                    }
                    bot[i].A = 255;
                }
            }
            // The hull id is a hash of the top, emit, spec and bump layers only. The bottom layer
            // is not part of it, so different bottom layouts of one hull are stored as designs
            // under the same id.
            string ckMD5 = Hull.makeShipHash(top, ship.emitD, ship.specD, ship.bumpD);
            if (!hasHull(ckMD5)) {
                // Order: art first, then the default design, then the profile link. After this,
                // hasHull is true for the checksum.
                storeHull(ckMD5, top, ship.emitD, ship.specD, ship.bumpD, ship.Width, ship.Height);
                storeDesign(ckMD5, "default", bot);
                unlockHull(ckMD5);
                SCREEN_MANAGER.alerts.Enqueue("Ship hull unlocked");
                // Only this overload grants 250 exp for a new hull.
                exp += 250;
            }
            else {
                // For a hull the player already has, a new bottom layout is saved as a numbered
                // variant unless an identical one exists.
                storeDesign(ckMD5, ship.botD);
            }
        }
        /// <summary>
        /// Stores a hull from raw layer arrays. Unlike the Ship overload, the profile link is
        /// written before the default design, and no exp is given.
        /// </summary>
        public static void unlockHull(Color[] topD, Color[] botD, Color[] emitD, Color[] specD, Color[] bumpD, int width, int height) {
            Color transparent = new Color(0, 0, 0, 0);
            // Normalises the passed arrays in place, so callers see their topD and botD changed
            // after this call.
            for (int i = 0; i < topD.Length; i++) {

                // White is cleared first, so the filled test below treats that cell as empty and
                // also clears its top pixel. For example, bottom (255,255,255,255) becomes
                // (0,0,0,0), and its top pixel becomes transparent.
                if (botD[i].R == 255 && botD[i].G == 255 && botD[i].B == 255) {//special case! This will be special indeed
                    botD[i] = transparent;
                }
                if (botD[i].R != 0 || botD[i].G != 0 || botD[i].B != 0) {
                    if (!TILEBAG.isShieldTileColor(ref botD[i])) {
                        // Only alpha is forced, and the top pixel keeps its RGB.
                        topD[i].A = 255;
                    }
                    else {
                        topD[i] = transparent;
                    }
                }
                else {
                    topD[i] = transparent;
                }
                if (botD[i].R != 0 || botD[i].G != 0 || botD[i].B != 0) {
                    botD[i].A = 255;
                }
            }
            // As in the other overloads, the bottom layer is not part of the hash.
            string ckMD5 = Hull.makeShipHash(topD, emitD, specD, bumpD);
            if (!hasHull(ckMD5)) {
                storeHull(ckMD5, topD, emitD, specD, bumpD, width, height);
                unlockHull(ckMD5);
                storeDesign(ckMD5, "default", botD);
                SCREEN_MANAGER.alerts.Enqueue("Ship hull unlocked");
            }
            else {
                storeDesign(ckMD5, botD);
            }
        }

        /// <summary>
        /// Used to unlock the ai hulls held in SHIPBAG
        /// </summary>
        public static void unlockHull(int index) {
            // Reads the AI hull textures of SHIPBAG at this index into colour arrays, then
            // normalises and stores them like the other overloads.
            Color[] top = new Color[SHIPBAG.aiTops[index].Width * SHIPBAG.aiTops[index].Height];
            SHIPBAG.aiTops[index].GetData<Color>(top);

            Color[] emit = new Color[SHIPBAG.aiEmits[index].Width * SHIPBAG.aiTops[index].Height];
            SHIPBAG.aiEmits[index].GetData<Color>(emit);

            Color[] spec = new Color[SHIPBAG.aiSpecs[index].Width * SHIPBAG.aiTops[index].Height];
            SHIPBAG.aiSpecs[index].GetData<Color>(spec);

            Color[] norm = new Color[SHIPBAG.aiNorms[index].Width * SHIPBAG.aiTops[index].Height];
            SHIPBAG.aiNorms[index].GetData<Color>(norm);

            Color[] bot = new Color[SHIPBAG.aiBots[index].Width * SHIPBAG.aiTops[index].Height];
            SHIPBAG.aiBots[index].GetData<Color>(bot);

            Color transparent = new Color(0, 0, 0, 0);
            // Same normalisation as the raw-array overload, applied to the colour arrays just read
            // from the SHIPBAG textures.
            for (int i = 0; i < top.Length; i++) {

                if (bot[i].R == 255 && bot[i].G == 255 && bot[i].B == 255) {//special case! This will be special indeed
                    bot[i] = transparent;
                }
                if (bot[i].R != 0 || bot[i].G != 0 || bot[i].B != 0) {
                    if (!TILEBAG.isShieldTileColor(ref bot[i])) {
                        top[i].A = 255;
                    }
                    else {
                        top[i] = transparent;
                    }
                }
                else {
                    top[i] = transparent;
                }
                if (bot[i].R != 0 || bot[i].G != 0 || bot[i].B != 0) {
                    bot[i].A = 255;
                }
            }
            // The normal-map texture is passed as the bump layer for both the hash and the stored
            // art.
            string ckMD5 = Hull.makeShipHash(top, emit, spec, norm);
            if (!hasHull(ckMD5)) {
                storeHull(ckMD5, top, emit, spec, norm, SHIPBAG.aiTops[index].Width, SHIPBAG.aiTops[index].Height);
                unlockHull(ckMD5);
                storeDesign(ckMD5, "default", bot);
                SCREEN_MANAGER.alerts.Enqueue("Ship hull unlocked");
            }
            else {
                storeDesign(ckMD5, bot);
            }


        }

        /// <summary>
        /// Counts this profile's hull links, not its designs.
        /// </summary>
        public static int shipsUnlocked() {
            string command = "select count(checksum) from hulls where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String, 1).Value = selected;
            return Convert.ToInt32(sqlCommand.ExecuteScalar());
        }

        /// <summary>
        /// Removes one named design of a hull for this profile. The hull art and the profile's link
        /// stay, even when the last design is removed.
        /// </summary>
        public static void deleteDesign(string md5, string design) {
            string command = "delete from designs where name = @selected and checksum = @check and design = @design";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@selected", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@design", DbType.String).Value = design;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Saves or overwrites a design under the given name for this profile and hull.
        /// </summary>
        public static void storeDesign(string md5, string name, Color[] botD) {

            string command = "insert or replace into designs (name, design, checksum, cost, bot) values (@name, @design, @check, @cost, @bot)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            // Pure white cells are turned to black, which is an empty cell, before the cost is
            // computed and the data saved. The caller's array is changed in place.
            for (int i = 0; i < botD.Length; i++) {
                if (botD[i].R == 255 && botD[i].G == 255 && botD[i].B == 255) {//special case! This will be special indeed
                    botD[i].R = 0;
                    botD[i].G = 0;
                    botD[i].B = 0;
                }
            }
            // Cost is computed after the white cells are cleared, so the stored cost matches the
            // stored blob.
            ulong cost = Hull.getCost(botD);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@design", DbType.String).Value = name;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.Parameters.Add("@cost", DbType.UInt64).Value = cost;
            byte[] bytes = colorsToBytes(botD);
            sqlCommand.Parameters.Add("@bot", DbType.Binary, bytes.Length).Value = bytes;

            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds the bottom layout as "variant N" unless a design of this hull already has the same
        /// RGB in every cell.
        /// </summary>
        public static void storeDesign(string md5, Color[] botD){
            //what design do we have that matches this bot?
            int variant = 1;
            string command = "select bot from designs where name = @name and checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                // variant ends as the number of rows read plus one. With "default" and "variant 2"
                // stored, a new layout is named "variant 3". For a hull with no designs, it is
                // named "variant 1".
                variant++;
                Color[] match = bytesToColor((byte[]) reader["bot"]);
                if (match.Length != botD.Length) {
                    return;
                }

                bool matches = true;
                for (int i = 0; i < match.Length; i++) {
                    // Alpha is not compared, so layouts that differ only in alpha count as the
                    // same and no variant is added.
                    if (botD[i].R != match[i].R || botD[i].G != match[i].G || botD[i].B != match[i].B) {
                        matches = false;
                        break;
                    }
                }
                if (matches) {
                    return;
                }

            }
            string name = "variant " + variant;

            command = "insert or replace into designs (name, design, checksum, cost, bot) values (@name, @design, @check, @cost, @bot)";
            sqlCommand = new SQLiteCommand(command, dBCon);
            ulong cost = Hull.getCost(botD);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@design", DbType.String).Value = name;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.Parameters.Add("@cost", DbType.UInt64).Value = cost;
            byte[] bytes = colorsToBytes(botD);
            sqlCommand.Parameters.Add("@bot", DbType.Binary, bytes.Length).Value = bytes;

            sqlCommand.ExecuteNonQuery();
            SCREEN_MANAGER.alerts.Enqueue("Ship design added");
        }

        /// <summary>
        /// True when this profile already has a design with this name for the hull, so callers can
        /// avoid overwriting one.
        /// </summary>
        public static bool hasDesignName(string md5, string design) {
            string command = "select count(cost) from designs where design = @design and name = @name and checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@design", DbType.String).Value = design;
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// The old design must exist, because getBot returns null for a missing one, and
        /// storeDesign cannot loop over a null array.
        /// </summary>
        public static void cloneDesign(string md5, string oldDesign, string newDesign) {
            Color[] bytes = getBot(md5, oldDesign);
            storeDesign(md5, newDesign, bytes);
        }

        /// <summary>
        /// Writes hull art keyed only by checksum, shared by every profile. Null emit, spec or bump
        /// layers are not bound here, and spawnDesign treats those columns as possibly null.
        /// </summary>
        public static void storeHull(string md5, Color[] topD, Color[] emitD, Color[] specD, Color[] bumpD, int width, int height) {
            string command = "insert or replace into hullart (checksum, width, height, top, emit, spec, bump) values (@check, @width, @height, @top, @emit, @spec, @bump)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.Parameters.Add("@width", DbType.Int32).Value = width;
            sqlCommand.Parameters.Add("@height", DbType.Int32).Value = height;
            byte[] colorBytes = colorsToBytes(topD);
            sqlCommand.Parameters.Add("@top", DbType.Binary, colorBytes.Length).Value = colorBytes;
            if (emitD != null) {
                colorBytes = colorsToBytes(emitD);
                sqlCommand.Parameters.Add("@emit", DbType.Binary, colorBytes.Length).Value = colorBytes;
            }
            if (specD != null) {
                colorBytes = colorsToBytes(specD);
                sqlCommand.Parameters.Add("@spec", DbType.Binary, colorBytes.Length).Value = colorBytes;
            }
            if (bumpD != null) {
                colorBytes = colorsToBytes(bumpD);
                sqlCommand.Parameters.Add("@bump", DbType.Binary, colorBytes.Length).Value = colorBytes;
            }

            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Recomputes the cost from the stored bottom layer instead of reading the cost column. It
        /// returns 0 when the design is missing.
        /// </summary>
        public static ulong designCost(string md5, string design) {
            Color[] colors = getBot(md5, design);
            if (colors != null) {
                return Hull.getCost(colors);
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when no art is stored for the checksum. hullHeight does the same for the
        /// height.
        /// </summary>
        public static int hullWidth(string md5) {
            string command = "select width from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                return (int) reader["width"];
            }
            return 0;
        }
        public static int hullHeight(string md5) {
            string command = "select height from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                return (int) reader["height"];
            }
            return 0;
        }

        /// <summary>
        /// Builds a texture from the top layer of a matching ship research entry, or returns null
        /// when no entry matches. SetData needs the decoded pixel count to equal width times
        /// height.
        /// </summary>
        public static Texture2D getShipHashPreview(string top, string bot, string emit, string spec, string bump) {
            Color[] tops = null;
            int width = 100;
            int height = 100;
            string command = "select top, width, height from shipresearch where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
            sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
            sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
            sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
            sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                tops = bytesToColor((byte[])reader["top"]);
                width = (int)reader["width"];
                height = (int)reader["height"];
            }
            if (tops != null) {
                Texture2D ret = new Texture2D(SCREEN_MANAGER.Device, width, height);
                ret.SetData(tops);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Finishes a ship research entry. It decodes the stored layers, normalises them, stores
        /// the hull art and the profile link, adds the bottom layer as a design, and then marks the
        /// row paid.
        /// </summary>
        public static void completeShipHashResearch(string top, string bot, string emit, string spec, string bump) {
            Color[] tops = null;
            Color[] bots = null;
            Color[] emits = null;
            Color[] specs = null;
            Color[] bumps = null;
            int cost = 0;
            int width=100;
            int height=100;
            string command = "select * from shipresearch where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
            sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
            sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
            sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
            sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                cost = (int)reader["cost"];
                tops = bytesToColor((byte[])reader["top"]);
                bots = bytesToColor((byte[])reader["bot"]);
                emits = bytesToColor((byte[])reader["emit"]);
                specs = bytesToColor((byte[])reader["spec"]);
                bumps = bytesToColor((byte[])reader["bump"]);
                width = (int)reader["width"];
                height = (int)reader["height"];
            }
            // The bottom-layer normalisation below is the same as in the unlockHull overloads. All
            // of them must agree, because the hash taken from the result is what identifies a
            // hull.
            if (tops != null && bots != null && emits != null && specs != null && bumps != null) {
                Color transparent = new Color(0, 0, 0, 0);
                for (int i = 0; i < tops.Length; i++) {
                    if (bots[i].R == 255 && bots[i].G == 255 && bots[i].B == 255) {//special case! This will be special indeed
                        bots[i] = transparent;
                    }
                    if (bots[i].R != 0 || bots[i].G != 0 || bots[i].B != 0) {
                        if (!TILEBAG.isShieldTileColor(ref bots[i])) {
                            tops[i].A = 255;
                        }
                        else {
                            tops[i] = transparent;
                        }
                    }
                    else {
                        tops[i] = transparent;
                    }
                    if (bots[i].R != 0 || bots[i].G != 0 || bots[i].B != 0) {
                        bots[i].A = 255;
                    }
                }
                string ckMD5 = Hull.makeShipHash(tops, emits, specs, bumps);
                // insert or replace overwrites any art already stored under this checksum with the
                // art decoded here.
                storeHull(ckMD5, tops, emits, specs, bumps, width, height);
                unlockHull(ckMD5);
                // The variant overload is used here, so a hull new to the profile gets its layout
                // as "variant 1" and no "default" design.
                storeDesign(ckMD5, bots);
            }

            // Setting paid to cost marks the entry finished. If no row matched, cost stays 0.
            command = "update shipresearch set paid = @paid where name = @name and tophash = @tophash and bothash = @bothash and emithash = @emithash and spechash = @spechash and bumphash = @bumphash";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@paid", DbType.UInt32, 32).Value = cost;
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@tophash", DbType.String).Value = top;
            sqlCommand.Parameters.Add("@bothash", DbType.String).Value = bot;
            sqlCommand.Parameters.Add("@emithash", DbType.String).Value = emit;
            sqlCommand.Parameters.Add("@spechash", DbType.String).Value = spec;
            sqlCommand.Parameters.Add("@bumphash", DbType.String).Value = bump;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Four bytes per pixel in R, G, B, A order. This is the layout stored in every blob of
        /// hull, design and research art.
        /// </summary>
        private static byte[] colorsToBytes(Color[] colors) {
            // One pixel (10,20,30,255) becomes the four bytes 10, 20, 30 and 255, and each further
            // pixel adds four more.
            byte[] bytes = new byte[colors.Length * 4];
            int ci = 0;
            foreach (Color c in colors) {
                bytes[ci] = c.R;
                ci++;
                bytes[ci] = c.G;
                ci++;
                bytes[ci] = c.B;
                ci++;
                bytes[ci] = c.A;
                ci++;
            }
            return bytes;
        }

        /// <summary>
        /// Reverse of colorsToBytes. Any trailing bytes that do not fill a whole pixel are dropped.
        /// </summary>
        private static Color[] bytesToColor(byte[] bytes) {
            // Integer division, so 10 bytes give 2 colours and the last 2 bytes are ignored.
            Color[] colors = new Color[bytes.Length / 4];
            int ci = 0;
            for (int i = 0; i < colors.Length; i++) {
                colors[i].R = bytes[ci];
                ci++;
                colors[i].G = bytes[ci];
                ci++;
                colors[i].B = bytes[ci];
                ci++;
                colors[i].A = bytes[ci];
                ci++;
            }
            return colors;
        }


        /// <summary>
        /// Only links the checksum to this profile, and repeats are ignored. The art itself is
        /// stored separately by storeHull.
        /// </summary>
        public static void unlockHull(string md5) {

            string command = "insert or ignore into hulls (name, checksum) values (@name, @check)";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.ExecuteNonQuery();
        }
        public static bool hasHull(string md5) {
            string command = "select count(checksum) from hulls where name = @name and checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Returns the checksum of every hull linked to this profile.
        /// </summary>
        public static List<string> unlockedHulls() {
            List<string> ret = new List<string>();
            string command = "select * from hulls where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                ret.Add(reader["checksum"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// Returns the design names of one hull for this profile, sorted with the rule below.
        /// </summary>
        public static List<string> storedDesigns(string md5) {
            List<string> ret = new List<string>();
            string command = "select design from designs where name = @name and checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                ret.Add(reader["design"].ToString());
            }
            // "default" always sorts first, then the "variant" names, then all others. Variant
            // numbers are compared as text, so "variant 10" sorts before "variant 2".
            ret.Sort((string a, string b) => {
                // a being "default" returns −1 even if b is also "default", but design names are
                // unique per profile and hull, so that pair does not come up.
                if (a == "default") return -1;
                if (b == "default") return 1;
                if (a.ToLower().StartsWith("variant") && b.ToLower().StartsWith("variant")) {
                    // Substring(7) drops the seven letters of "variant" and keeps the rest, such
                    // as " 2" or " 10", for the comparison.
                    return a.Substring(7).CompareTo(b.Substring(7));
                }
                if (a.ToLower().StartsWith("variant")) {
                    return -1;
                }
                if (b.ToLower().StartsWith("variant")) {
                    return 1;
                }
                // Any two other names compare as equal, and List.Sort is not stable, so their
                // relative order is not fixed.
                return 0;
            });
            return ret;
        }

        /// <summary>
        /// Returns the decoded bottom layer of one named design, or null when no such design
        /// exists.
        /// </summary>
        public static Color[] getBot(string md5, string design) {
            Color[] ret = null;
            string command = "select bot from designs where name = @name and checksum = @check and design = @design";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.Parameters.Add("@design", DbType.String).Value = design;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                ret = bytesToColor((byte[]) reader["bot"]);
            }
            return ret;
        }

        /// <summary>
        /// Reads one layer of the shared hull art by checksum, not tied to the selected profile,
        /// and returns null when no row exists. getEmiss, getRoughness and getNormal do the same
        /// for the other layers.
        /// </summary>
        public static Color[] getTop(string md5) {
            Color[] ret = null;
            string command = "select top from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                ret = bytesToColor((byte[]) reader["top"]);
            }
            return ret;
        }
        public static Color[] getEmiss(string md5) {
            Color[] ret = null;
            string command = "select emit from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                ret = bytesToColor((byte[]) reader["emit"]);
            }
            return ret;
        }
        public static Color[] getRoughness(string md5) {
            Color[] ret = null;
            string command = "select spec from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                ret = bytesToColor((byte[]) reader["spec"]);
            }
            return ret;
        }
        public static Color[] getNormal(string md5) {
            Color[] ret = null;
            string command = "select bump from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                ret = bytesToColor((byte[]) reader["bump"]);
            }
            return ret;
        }
        /// <summary>
        /// Builds a WorldActor from the shared hull art and this profile's named design. A missing
        /// row leaves its arrays null and sizes 0, and the actor is returned anyway.
        /// </summary>
        public static WorldActor spawnDesign(string md5, string design) {
            Color[] tops = null;
            Color[] bots = null;
            Color[] emit = null;
            Color[] spec = null;
            Color[] bump = null;
            int width = 0;
            int height = 0;
            TurretType[] lastTurrets = null;
            CosmMetaData data = new CosmMetaData();
            data.reload = true;

            string command = "select * from hullart where checksum = @check";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                tops = bytesToColor((byte[]) reader["top"]);
                // Indices 4, 5 and 6 are emit, spec and bump in hullart column order. Those layers
                // may be null, and then they stay null in the result.
                if (!reader.IsDBNull(4)) {
                    emit = bytesToColor((byte[]) reader["emit"]);
                }
                if (!reader.IsDBNull(5)) {
                    spec = bytesToColor((byte[]) reader["spec"]);
                }
                if (!reader.IsDBNull(6)) {
                    bump = bytesToColor((byte[]) reader["bump"]);
                }
                height = (int) reader["height"];
                width = (int) reader["width"];
            }

            command = "select bot from designs where name = @name and checksum = @check and design = @design";
            sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@check", DbType.String).Value = md5;
            sqlCommand.Parameters.Add("@design", DbType.String).Value = design;
            reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                bots = bytesToColor((byte[]) reader["bot"]);
            }

            // Turret and route layouts from the current game are reused for this bottom layer when
            // a game is running.
            if (PLAYER.currentGame != null) {
                lastTurrets = PLAYER.currentGame.getLastTurrets(bots);
                data.routeLists = PLAYER.currentGame.getLastRoutes(bots);
            }
            WorldActor ret = new WorldActor();
            ret.top = tops;
            ret.bot = bots;
            ret.emit = emit;
            ret.spec = spec;
            ret.bump = bump;
            ret.width = width;
            ret.height = height;
            if (lastTurrets != null) {
                // Turrets are built only when the current game returned a saved turret layout for
                // this bottom layer.
                ret.turrets = TURRET_BAG.makeTurrets(lastTurrets);
            }
            ret.data = data;
            return ret;
        }

        /// <summary>
        /// insert or ignore on the (name, id) key, so excluding an id twice is harmless.
        /// </summary>
        public static void excludeResearch(uint id) {
            string command = "insert or ignore into exclusives (name, id) values (@name, @id )";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@id", DbType.UInt32, 32).Value = id;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// True when this profile has already excluded the id.
        /// </summary>
        public static bool hasResearchExclusion(uint id) {
            string command = "select count(id) from exclusives where name = @name and id = @id";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;


            sqlCommand.Parameters.Add("@id", DbType.UInt32, 32).Value = id;


            return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Counts all exclusions of this profile.
        /// </summary>
        public static int exclusionsCount() {
            string command = "select count(id) from exclusives where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            return Convert.ToInt32(sqlCommand.ExecuteScalar());
        }

        /// <summary>
        /// id is declared int, so it reads as Int32 and is cast through int to uint.
        /// </summary>
        public static List<uint> allResearchExclusions() {
            List<uint> ret = new List<uint>();
            string command = "select * from exclusives where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read()) {
                ret.Add((uint) (int) reader["id"]);
            }
            return ret;
        }

        /// <summary>
        /// Replaces the genome blob in the selected profile's row. When that row is missing, the
        /// UPDATE matches nothing and nothing is saved.
        /// </summary>
        public static void writeGenome(CrystalBranch c) {
            string command = "UPDATE characters SET genome = (@blob) where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter stream = new BinaryWriter(ms)) {
                c.writeData(stream);
            }
            byte[] bytes = ms.ToArray();
            sqlCommand.Parameters.Add("@blob", DbType.Binary, bytes.Length).Value = bytes;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Same as writeGenome, for the crew blob in the character column.
        /// </summary>
        public static void writeCrew(Crew c) {
            string command = "UPDATE characters SET character = (@blob) where name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter stream = new BinaryWriter(ms)) {
                c.writeData(stream);
            }
            byte[] bytes = ms.ToArray();
            sqlCommand.Parameters.Add("@blob", DbType.Binary, bytes.Length).Value = bytes;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Any exception while reading or decoding is swallowed and null is returned. A missing row
        /// instead gives the default genome below.
        /// </summary>
        public static CrystalBranch getGenome() {
            try {
                SQLiteCommand sqlCommand = new SQLiteCommand("SELECT genome FROM characters WHERE name = @name", dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                    if (reader.Read()) {
                        // GetStream reads column 0, which here is genome, the only selected
                        // column.
                        using (MemoryStream ms = GetStream(reader)) {
                            using (BinaryReader stream = new BinaryReader(ms)) {
                                CrystalBranch b = new CrystalBranch(stream);
                                return b;
                            }
                        }
                    } else {
                        // No saved profile row: return the same starting genome that
                        // createCharacter writes. Keep the two layouts in sync.
                        CrystalBranch b = new CrystalBranch(5);

                        b.tiles[2][0] = new CrystalGene(CrystalType.flower);
                        b.tiles[2][1] = new CrystalGene(CrystalType.iron_bulk);
                        b.tiles[2][2] = new CrystalGene(CrystalType.collector);
                        b.tiles[2][3] = new CrystalGene(CrystalType.growth);
                        b.tiles[2][4] = new CrystalGene(CrystalType.root);


                        b.tiles[1][3] = new CrystalGene(CrystalType.battery);
                        b.tiles[3][3] = new CrystalGene(CrystalType.shell);
                        return b;
                    }
                }
            } catch {
            }
            return null;
        }

        public static void writeTalent(List<uint> build) {
            try {
                string command = "UPDATE characters SET talents = (@blob) where name = @name";
                SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                MemoryStream ms = new MemoryStream();
                using (BinaryWriter stream = new BinaryWriter(ms)) {
                    // Format is an int32 count followed by that many uint32 values. getTalent must
                    // read the same format.
                    stream.Write(build.Count);
                    foreach (uint u in build) {
                        stream.Write(u);
                    }
                }
                byte[] bytes = ms.ToArray();
                sqlCommand.Parameters.Add("@blob", DbType.Binary, bytes.Length).Value = bytes;
                sqlCommand.ExecuteNonQuery();
            } catch {
                // A failed write is taken to mean an older characters table. upgradeCharacterTable
                // rebuilds it with the current columns, copying only name, credits, capacity,
                // crew, nodes, seconds, character and genome, so exp and talents start empty.
                upgradeCharacterTable();
            }
        }

        public static List<uint> getTalent() {
            List<uint> ret = new List<uint>();
            try {
                SQLiteCommand sqlCommand = new SQLiteCommand("SELECT talents FROM characters WHERE name = @name", dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                    if (reader.Read()) {
                        using (MemoryStream ms = GetStream(reader)) {
                            using (BinaryReader stream = new BinaryReader(ms)) {
                                // Reads the format written by writeTalent. If the profile has no
                                // talents, the error is swallowed and the list is returned empty.
                                int max = stream.ReadInt32();
                                for (int i = 0; i < max; i++) {
                                    ret.Add(stream.ReadUInt32());
                                }
                            }
                        }
                    }
                }
            } catch {
            }
            return ret;
        }

        /// <summary>
        /// Decodes the crew blob of the selected profile. It returns null when there is no row or
        /// any step of the read fails.
        /// </summary>
        public static Crew getCrew() {
            try {
                SQLiteCommand sqlCommand = new SQLiteCommand("SELECT character FROM characters WHERE name = @name", dBCon);
                sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                    if (reader.Read()) {
                        using (MemoryStream ms = GetStream(reader)) {
                            using (BinaryReader stream = new BinaryReader(ms)) {
                                Crew c = new Crew(stream);
                                return c;
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Serialises one tab and saves it with its label under (name, tab), replacing any earlier
        /// save of that index.
        /// </summary>
        public static void storeCargoTab(int index, string label, Storage storage) {
            using (MemoryStream memory = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(memory)) {
                    storage.writeData(writer);
                    byte[] bytes = memory.ToArray();


                    string command = "insert or replace into cargo (name, tab, label, storage) values (@name, @tab, @label, @storage)";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.Parameters.Add("@tab", DbType.Int32).Value = index;
                    sqlCommand.Parameters.Add("@label", DbType.String).Value = label;
                    sqlCommand.Parameters.Add("@storage", DbType.Binary, bytes.Length).Value = bytes;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// There is no ORDER BY, so tabs come back in the database's row order rather than by the
        /// tab column.
        /// </summary>
        public static List<Storage> getCargoTabs() {
            string command = "SELECT storage FROM cargo WHERE name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            List<Storage> ret = new List<Storage>();
            using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                while (reader.Read()) {
                    using (MemoryStream ms = GetStream(reader)) {
                        using (BinaryReader stream = new BinaryReader(ms)) {
                            Storage s = new Storage(stream);
                            ret.Add(s);
                        }
                    }
                }
            }
            // A profile with no saved cargo gets six empty 64-slot tabs, each 8 by 8. They are not
            // written until storeCargoTab is called.
            if (ret.Count == 0) {//create six fresh storages if need be.
                for (int i = 0; i < 6; i++) {
                    Storage s = new Storage(64, 8, 8);
                    ret.Add(s);
                }
            }
            return ret;
        }

        /// <summary>
        /// Labels are returned in the same unordered row order as getCargoTabs. The list is empty
        /// when nothing is saved, even though getCargoTabs then returns six fresh tabs.
        /// </summary>
        public static List<string> getCargoNames() {
            string command = "SELECT label FROM cargo WHERE name = @name";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            List<string> ret = new List<string>();
            using (SQLiteDataReader reader = sqlCommand.ExecuteReader()) {
                while (reader.Read()) {
                    ret.Add(reader["label"].ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null when this profile has no preference row for the hash.
        /// </summary>
        public static TurretType[] getTurretPreference(string hash) {
            byte[] bytes = null;
            string command = "select turrets from turretprefs where hash = @hash and name = @name";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                bytes = (byte[]) reader["turrets"];
            }
            if (bytes != null) {
                using (MemoryStream ms = new MemoryStream(bytes)) {
                    using (BinaryReader stream = new BinaryReader(ms)) {
                        // Format is an int32 count followed by one ushort per turret type, as
                        // written by storeTurretPreference.
                        int count = stream.ReadInt32();
                        TurretType[] ret = new TurretType[count];
                        for (int i = 0; i < count; i++) {
                            ret[i] = (TurretType) stream.ReadUInt16();
                        }

                        return ret;
                    }
                }
            }
            return null;
        }

        public static void storeTurretPreference(string hash, TurretType[] turrets) {
            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriter gw = new BinaryWriter(ms)) {

                    // The count is written as an int32, then each type as a 2-byte ushort, which
                    // is the layout getTurretPreference reads.
                    gw.Write(turrets.Length);
                    foreach (TurretType s in turrets) {
                        gw.Write((ushort) s);
                    }
                    byte[] bytes = ms.ToArray();


                    // name is the table's only key, so saving for this hash replaces a layout
                    // saved for any other hash by this profile.
                    string command = "insert or replace into turretprefs (name, hash, turrets) values (@name, @hash, @turrets)";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
                    sqlCommand.Parameters.Add("@turrets", DbType.Binary, bytes.Length).Value = bytes;
                    sqlCommand.ExecuteNonQuery();

                }
            }

        }

        /// <summary>
        /// Deletes the row only when both the profile and the hash match, so a layout saved for a
        /// different hash stays.
        /// </summary>
        public static void clearTurretPreference(string hash) {
            string command = "delete from turretprefs where name = @name and hash = @hash";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            sqlCommand.ExecuteNonQuery();
        }


        public static List<List<Point>[]> getRoutePreference(string hash) {
            byte[] bytes = null;
            string command = "select routes from routeprefs where hash = @hash and name = @name";

            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;

            SQLiteDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read()) {
                bytes = (byte[])reader["routes"];
            }
            if (bytes != null) {
                using (MemoryStream ms = new MemoryStream(bytes)) {
                    using (BinaryReader gw = new BinaryReader(ms)) {

                        // Format is an int32 entry count, then for each entry three lists, each
                        // given as an int32 count followed by X,Y int32 pairs. A stored count of 0
                        // returns null, not an empty list.
                        int count = gw.ReadInt32();
                        if (count > 0) {
                            List<List<Point>[]> ret = new List<List<Point>[]>(count);
                            for (int i = 0; i < count; i++) {
                                // The three lists are always read in the order 0, 1, 2, each sized
                                // from its own stored count.
                                List<Point>[] l = new List<Point>[3];//for subtypes
                                int m = gw.ReadInt32();
                                l[0] = new List<Point>(m);
                                for (int j = 0; j < m; j++) {
                                    l[0].Add(new Point(gw.ReadInt32(), gw.ReadInt32()));
                                }
                                m = gw.ReadInt32();
                                l[1] = new List<Point>(m);
                                for (int j = 0; j < m; j++) {
                                    l[1].Add(new Point(gw.ReadInt32(), gw.ReadInt32()));
                                }
                                m = gw.ReadInt32();
                                l[2] = new List<Point>(m);
                                for (int j = 0; j < m; j++) {
                                    l[2].Add(new Point(gw.ReadInt32(), gw.ReadInt32()));
                                }
                                ret.Add(l);
                            }
                            return ret;
                        }
                    }
                }
            }
            return null;
        }

        public static void storeRoutePreference(string hash, List<List<Point>[]> routeLists) {
            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriter gw = new BinaryWriter(ms)) {
                    // Must stay in the layout read by getRoutePreference. Each entry is expected
                    // to hold exactly three lists.
                    gw.Write(routeLists.Count);
                    foreach (List<Point>[] lists in routeLists) {
                        gw.Write(lists[0].Count);
                        foreach (Point p in lists[0]) {
                            gw.Write(p.X);
                            gw.Write(p.Y);
                        }
                        gw.Write(lists[1].Count);
                        foreach (Point p in lists[1]) {
                            gw.Write(p.X);
                            gw.Write(p.Y);
                        }
                        gw.Write(lists[2].Count);
                        foreach (Point p in lists[2]) {
                            gw.Write(p.X);
                            gw.Write(p.Y);
                        }
                    }
                    byte[] bytes = ms.ToArray();
                    // Same single row per profile as turret preferences, so a new hash replaces
                    // the stored routes.
                    string command = "insert or replace into routeprefs (name, hash, routes) values (@name, @hash, @routes)";
                    SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);
                    sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
                    sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
                    sqlCommand.Parameters.Add("@routes", DbType.Binary, bytes.Length).Value = bytes;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the route row only when the hash matches the one stored for this profile.
        /// </summary>
        public static void clearRoutePreference(string hash) {
            string command = "delete from routeprefs where name = @name and hash = @hash";
            SQLiteCommand sqlCommand = new SQLiteCommand(command, dBCon);

            sqlCommand.Parameters.Add("@name", DbType.String).Value = selected;
            sqlCommand.Parameters.Add("@hash", DbType.String).Value = hash;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Always reads column 0, so it only suits queries whose first selected column is the blob.
        /// The blob is copied in 2 KiB chunks, and the stream is rewound before it is returned.
        /// </summary>
        public static MemoryStream GetStream(SQLiteDataReader reader) {
            const int Index = 0;
            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            MemoryStream stream = new MemoryStream();

            // GetBytes returns how many bytes it copied, and 0 at the end of the blob stops the
            // loop. A 5000-byte blob reads 2048, then 2048, then 904, then 0.
            while ((bytesRead = reader.GetBytes(Index, fieldOffset, buffer, 0, buffer.Length)) > 0) {
                stream.Write(buffer, 0, (int) bytesRead);
                fieldOffset += bytesRead;
            }
            // Rewinding lets the BinaryReader the caller builds on this stream start at the first
            // byte.
            stream.Position = 0;
            return stream;
        }
    }
}
