/*
 * Stores and loads server-side persistent state in the SQLite file serverdata.sqlite through one
 * connection that the constructor opens and shutdown closes. The constructor makes sure every
 * table exists, and most public methods then run a single SQL statement against a table keyed by a
 * player guid string, a grid point or both. Storages, crew, ships and session wrecks go into BLOB
 * columns written with BinaryWriter and are rebuilt by constructors that take a BinaryReader. Ship
 * ids pass through an in-memory reservation list shared by the ship and session loaders, so a
 * saved id is kept on load only when it was saved during the current run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Missing rows are answered with defaults rather than exceptions: zero, an empty string, a
    /// sentinel string, a fresh object, a start grid or null, depending on the method.
    /// </summary>
    public class DatabaseHandler
    {
        /// <summary>
        /// Opened once in the constructor and used by every query until shutdown closes it; nothing
        /// reopens it, so all other methods must run between construction and shutdown.
        /// </summary>
        SQLiteConnection dBCon;

        /// <summary>
        /// Ids of ships saved through either storeLastShip overload during this run. A loaded ship
        /// or wreck whose id is listed keeps it and one matching entry is removed; any other id is
        /// replaced from IDBAG.getUID. The list starts empty and is never written to the database,
        /// so after a restart every loaded ship gets a new id. Duplicates are allowed: saving the
        /// same id twice and loading once leaves one entry behind.
        /// </summary>
        List<ulong> reservationChecker = new List<ulong>();

        public DatabaseHandler()
        {
            // The file is created only when absent, so existing data survives restarts;
            // createAllTables then adds any tables that are missing.
            if (!File.Exists("serverdata.sqlite"))
                SQLiteConnection.CreateFile("serverdata.sqlite");

            // The path is relative, so it resolves against the process working directory, the same
            // place File.Exists just checked.
            dBCon = new SQLiteConnection("Data Source=serverdata.sqlite;Version=3;");
            dBCon.Open();
            // Must follow Open, because each CREATE TABLE runs on this connection.
            createAllTables();
        }

        public void shutdown()
        {
             // Close failures are printed to the console and swallowed, so shutdown does not throw
             // from Close.
             try
             {
                dBCon.Close();
             }
             catch (Exception q)
             {
                 System.Console.WriteLine(q.Message);
                 System.Console.WriteLine(q.Source);
                 System.Console.WriteLine(q.TargetSite);
                 System.Console.WriteLine(q.StackTrace);
             }
        }

        /// <summary>
        /// IF NOT EXISTS makes each statement a no-op for a table already present, so this runs on
        /// every start without touching data; a table that already exists with other columns is
        /// left as it is.
        /// </summary>
        private void createAllTables()
        {
            SQLiteCommand commandcharacter = new SQLiteCommand("create table IF NOT EXISTS characters (guid varchar(36) PRIMARY KEY, name varchar(20), ship BLOB)", dBCon);
            commandcharacter.ExecuteNonQuery();

            SQLiteCommand commandlootpos = new SQLiteCommand("create table IF NOT EXISTS loot (xval INT, yval INT, idval INT, PRIMARY KEY (xval, yval))", dBCon);
            commandlootpos.ExecuteNonQuery();

            SQLiteCommand lootcommand = new SQLiteCommand("create table IF NOT EXISTS progress (guid varchar(36), idval INT, exp INT, PRIMARY KEY (guid, idval))", dBCon);
            lootcommand.ExecuteNonQuery();

            SQLiteCommand command = new SQLiteCommand("create table IF NOT EXISTS users (guid varchar(36), name varchar(20), PRIMARY KEY (guid))", dBCon);
            command.ExecuteNonQuery();

            SQLiteCommand command2 = new SQLiteCommand("create table IF NOT EXISTS level (guid varchar(36), exp INT, glory BIGINT, PRIMARY KEY (guid))", dBCon);
            command2.ExecuteNonQuery();

            SQLiteCommand command3 = new SQLiteCommand("create table IF NOT EXISTS wallet (guid varchar(36), credits INT, PRIMARY KEY (guid))", dBCon);
            command3.ExecuteNonQuery();

            SQLiteCommand commandCrew = new SQLiteCommand("create table IF NOT EXISTS crew (guid varchar(36) PRIMARY KEY, data BLOB)", dBCon);
            commandCrew.ExecuteNonQuery();

            // Holds one configuration row: every reader and writer of serverdata in this class
            // uses preset = 0.
            SQLiteCommand command4 = new SQLiteCommand("create table IF NOT EXISTS serverdata (preset INT PRIMARY KEY, seed REAL, specialfreq INT, tradecd INT, deathcost INT, pvplevelcost INT, friendfire INT, deathdrop INT, ids BLOB)", dBCon);
            command4.ExecuteNonQuery();

            SQLiteCommand commandx = new SQLiteCommand("create table IF NOT EXISTS grid2 (guid varchar(36), x INT, y INT, PRIMARY KEY (guid))", dBCon);
            commandx.ExecuteNonQuery();

            SQLiteCommand command5 = new SQLiteCommand("create table IF NOT EXISTS admins (guid varchar(36), PRIMARY KEY (guid))", dBCon);
            command5.ExecuteNonQuery();

            SQLiteCommand command6 = new SQLiteCommand("create table IF NOT EXISTS played (guid varchar(36), seconds BIGINT, PRIMARY KEY (guid))", dBCon);
            command6.ExecuteNonQuery();

            SQLiteCommand command7 = new SQLiteCommand("create table IF NOT EXISTS storage (guid varchar(36) PRIMARY KEY, data BLOB)", dBCon);
            command7.ExecuteNonQuery();

            SQLiteCommand command8 = new SQLiteCommand("create table IF NOT EXISTS shop (guid varchar(36) PRIMARY KEY, data BLOB)", dBCon);
            command8.ExecuteNonQuery();

            SQLiteCommand command9 = new SQLiteCommand("create table IF NOT EXISTS pos (guid varchar(36) PRIMARY KEY, hash varchar(36), gridx INT, gridy INT, positionx REAL, positiony REAL)", dBCon);
            command9.ExecuteNonQuery();

            // Keyed by grid cell, so each cell has at most one saved session, overwritten by
            // storeSession.
            SQLiteCommand command10 = new SQLiteCommand("create table IF NOT EXISTS sessions (gridx INT, gridy INT, terrain BLOB, ore BLOB, stations BLOB, wrecks BLOB, PRIMARY KEY (gridx, gridy))", dBCon);
            command10.ExecuteNonQuery();

            // The three-column key keeps one trade time per player per grid cell.
            SQLiteCommand command11 = new SQLiteCommand("create table IF NOT EXISTS trades (time BIGINT, gridx INT, gridy INT, guid varchar(36), PRIMARY KEY (gridx, gridy, guid))", dBCon);
            command11.ExecuteNonQuery();

            SQLiteCommand command12 = new SQLiteCommand("create table IF NOT EXISTS faction (guid varchar(36) PRIMARY KEY, fac INT)", dBCon);
            command12.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one POSData per pos row in the order SQLite yields them; an empty table gives an
        /// empty list.
        /// </summary>
        public List<POSData> allStations()
        {
            List<POSData> stations = new List<POSData>();
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT * FROM pos", dBCon);
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            while (reader.Read())
            {
                POSData d = new POSData();
                d.guid = reader["guid"].ToString();
                d.hash = reader["hash"].ToString();
                // These are unboxing casts, so they must match the exact CLR types the reader
                // gives for the INT and REAL columns; positions come back as double and are
                // narrowed to float.
                d.grid = new Point((int)reader["gridx"], (int)reader["gridy"]);
                d.position = new Vector2((float)((double)reader["positionx"]), (float)((double)reader["positiony"]));
                stations.Add(d);
            }
            return stations;
        }

        /// <summary>
        /// On a miss the freshly constructed POSData is returned with none of these fields
        /// assigned, so a caller can only recognise a miss by its default field values.
        /// </summary>
        public POSData findStation(string guid)
        {
            POSData pos = new POSData();
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT * FROM pos where guid = @guid", dBCon);
            requestCommand.Parameters.Add("@guid", System.Data.DbType.String).Value = guid;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                pos.guid = reader["guid"].ToString();
                pos.hash = reader["hash"].ToString();
                pos.grid = new Point((int)reader["gridx"], (int)reader["gridy"]);
                pos.position = new Vector2((float)((double)reader["positionx"]), (float)((double)reader["positiony"]));
            }
            return pos;
        }

        public void storeStation(POSData data)
        {
            // Keyed on guid: storing a station whose guid exists overwrites its hash, grid and
            // position in one step.
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into pos (guid, hash, gridx, gridy, positionx, positiony) values (@guidname, @hash, @gridx, @gridy, @positionx, @positiony)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = data.guid;
            cmd.Parameters.Add("@hash", System.Data.DbType.String).Value = data.hash;
            cmd.Parameters.Add("@gridx", System.Data.DbType.Int32).Value = data.grid.X;
            cmd.Parameters.Add("@gridy", System.Data.DbType.Int32).Value = data.grid.Y;
            // Written as Single; allStations and findStation read it back as double and narrow it
            // again.
            cmd.Parameters.Add("@positionx", System.Data.DbType.Single).Value = data.position.X;
            cmd.Parameters.Add("@positiony", System.Data.DbType.Single).Value = data.position.Y;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A missing row, or any exception while querying or deserializing, falls through to a new
        /// default shop. On both paths owner is assigned here after construction, so the returned
        /// shop always carries guidname. The default is not written back; it reaches the database
        /// only through storePlayerShop.
        /// </summary>
        public Storage getPlayerShop(string guidname)
        {
            try
            {
                SQLiteCommand requestCommand = new SQLiteCommand("SELECT data FROM shop WHERE guid = @guidname", dBCon);
                requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
                using (SQLiteDataReader myReader = requestCommand.ExecuteReader())
                {
                    if (myReader.Read())
                    {
                        // The reader is positioned on the found row; the Storage constructor
                        // consumes the BinaryReader built over the returned stream.
                        using (MemoryStream ms = CHARACTER_DATA.GetStream(myReader))
                        using (BinaryReader reader = new BinaryReader(ms))
                        {
                            return new Storage(reader) { owner = guidname };
                        }
                    }
                }
            }
            catch
            {
            }
            // Default shop built from 2, 2, 1 with a two-entry prices array.
            return new Storage(2, 2, 1) { prices = new int[2], owner = guidname };
        }

        /// <summary>
        /// Overwrites the player's whole shop blob with the output of store.writeData;
        /// getPlayerShop rebuilds it with the Storage(BinaryReader) constructor, so both must agree
        /// on the layout.
        /// </summary>
        public void storePlayerShop(string guidname, Storage store)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into shop (guid, data) values (@guidname, @blob)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            MemoryStream ops = new MemoryStream();
            byte[] bytes;
            using (BinaryWriter write = new BinaryWriter(ops))
            {
                store.writeData(write);
            }
            // Taken after the using block has disposed the writer, which flushes it;
            // MemoryStream.ToArray still returns the contents of a closed stream.
            bytes = ops.ToArray();
            cmd.Parameters.Add("@blob", System.Data.DbType.Binary, bytes.Length).Value = bytes;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Same lookup as getPlayerShop against the storage table, with a different default and no
        /// owner assignment on either path.
        /// </summary>
        public Storage getSecureStorage(string guidname)
        {
            try
            {
                SQLiteCommand requestCommand = new SQLiteCommand("SELECT data FROM storage WHERE guid = @guidname", dBCon);
                requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
                using (SQLiteDataReader myReader = requestCommand.ExecuteReader())
                {
                    if (myReader.Read())
                    {
                        using (MemoryStream ms = CHARACTER_DATA.GetStream(myReader))
                        using (BinaryReader reader = new BinaryReader(ms))
                        {
                            return new Storage(reader);
                        }
                    }
                }
            }
            catch
            {
            }

            // Default storage built from 54, 6, 9; it is not saved until storeSecureStorage is
            // called.
            return new Storage(54, 6, 9);
        }

        /// <summary>
        /// Records age for this player at this grid cell; because of the table key the latest call
        /// replaces the earlier value. tradeCooldown reads it back.
        /// </summary>
        public void setTradeCooldown(Point grid, string guid, long age)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into trades (time, gridx, gridy, guid) values (@time, @x, @y, @guidname)", dBCon);
            cmd.Parameters.Add("@x", System.Data.DbType.Int32).Value = grid.X;
            cmd.Parameters.Add("@y", System.Data.DbType.Int32).Value = grid.Y;
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.Parameters.Add("@time", System.Data.DbType.Int64).Value = age;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns 0 when the player has no trade record at that cell; the value goes in as Int64
        /// into a BIGINT column and is unboxed as long.
        /// </summary>
        public long tradeCooldown(Point grid, string guid)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT time FROM trades where gridx = @x and gridy = @y and guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@x", System.Data.DbType.Int32).Value = grid.X;
            requestCommand.Parameters.Add("@y", System.Data.DbType.Int32).Value = grid.Y;
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                return (long)(myReader["time"]);
            }
            return 0;
        }

        /// <summary>
        /// Same serialization as storePlayerShop, written to the storage table that
        /// getSecureStorage reads.
        /// </summary>
        public void storeSecureStorage(string guidname, Storage store)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into storage (guid, data) values (@guidname, @blob)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            MemoryStream ops = new MemoryStream();
            byte[] bytes;
            using (BinaryWriter write = new BinaryWriter(ops))
            {
                store.writeData(write);
            }
            bytes = ops.ToArray();
            cmd.Parameters.Add("@blob", System.Data.DbType.Binary, bytes.Length).Value = bytes;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Matches the name exactly. With no match it returns the text "player not found" rather
        /// than null, so callers must compare against that string. If several users rows share a
        /// name, the first row the query yields wins.
        /// </summary>
        public string findGUID(string playerName)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT guid FROM users where name = @name", dBCon);
            requestCommand.Parameters.Add("@name", System.Data.DbType.String).Value = playerName;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                return reader["guid"].ToString();
            }
            return "player not found";
        }

        /// <summary>
        /// Returns the total saved by storePlayed, or 0 for a guid without a row, so a new player
        /// starts at zero.
        /// </summary>
        public long getPlayed(string guid)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT seconds FROM played where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                return (long)(reader["seconds"]);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the stored total rather than adding to it, so callers pass the full running
        /// count.
        /// </summary>
        public void storePlayed(string guid, long total)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into played (guid, seconds) values (@guidname, @duration)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.Parameters.Add("@duration", System.Data.DbType.Int64).Value = total;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns 0 when the guid has no faction row.
        /// </summary>
        public int getFaction(string guid)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT fac FROM faction where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                return (int)(reader["fac"]);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the player's faction row; the value is bound as UInt64 and getFaction unboxes
        /// it as int.
        /// </summary>
        public void storeFaction(string guid, ulong faction)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into faction (guid, fac) values (@guidname, @fac)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.Parameters.Add("@fac", System.Data.DbType.UInt64).Value = faction;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Admin status is just the presence of a row for the guid.
        /// </summary>
        public bool isAdmin(string guid)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT guid FROM admins where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// insert or ignore makes storing an existing admin a silent no-op instead of a key
        /// conflict.
        /// </summary>
        public void storeAdmin(string guid)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or ignore into admins (guid) values (@guidname)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deleting a guid that is not an admin changes nothing and raises no error.
        /// </summary>
        public void clearAdmin(string guid)
        {
            SQLiteCommand cmd = new SQLiteCommand("delete from admins where guid = @guidname", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Keyed on guid, so calling it again renames the player; findGUID then finds the player
        /// only under the new name.
        /// </summary>
        public void storeName(string guid, string name)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into users (guid, name) values (@guidname, @name)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guid;
            cmd.Parameters.Add("@name", System.Data.DbType.String).Value = name;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns an empty string when the guid has no users row; the loop returns on its first
        /// row.
        /// </summary>
        public string getName(string guid)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT name FROM users where guid = @guid", dBCon);
            requestCommand.Parameters.Add("@guid", System.Data.DbType.String).Value = guid;
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            while (reader.Read())
            {
                return reader["name"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Neither this query nor the one in allClientGuid sets an order, so the two lists come
        /// from separate scans.
        /// </summary>
        public List<string> allClientNames()
        {
            List<string> names = new List<string>();
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT name FROM users", dBCon);
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            while (reader.Read())
            {
                names.Add(reader["name"].ToString());
            }
            return names;
        }

        public List<string> allClientGuid()
        {
            List<string> guid = new List<string>();
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT guid FROM users", dBCon);
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            while (reader.Read())
            {
                guid.Add(reader["guid"].ToString());
            }
            return guid;
        }

        /// <summary>
        /// Reads the ids blob written by the list overload of storeServerData: a 32-bit count
        /// followed by that many 64-bit ids. Example: a 20-byte blob holds count 2 and then two
        /// ulongs, 4 + 8 + 8 bytes. With no preset 0 row the result is an empty list.
        /// </summary>
        public List<ulong> getReservedIDS()
        {
            using (SQLiteDataReader myReader = new SQLiteCommand("SELECT ids FROM serverdata WHERE preset = 0", dBCon).ExecuteReader())
            {
                if (myReader.Read())
                {
                    using (MemoryStream ms = CHARACTER_DATA.GetStream(myReader))
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        int count = reader.ReadInt32();
                        // Capacity is preallocated from the stored count.
                        List<ulong> data = new List<ulong>(count);
                        for (int i = 0; i < count; i++)
                        {
                            data.Add(reader.ReadUInt64());
                        }
                        return data;
                    }
                }
            }
            return new List<ulong>();
        }

        /// <summary>
        /// Writes the single preset 0 row, replacing it whole, including the reserved id list in
        /// the ids column.
        /// </summary>
        public void storeServerData(float seed, int specialfreq, int tradecd, int deathcost, int pvplevelcost, bool friendfire, int deathdrop, List<ulong> res)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into serverdata (preset, seed, specialfreq, tradecd, deathcost, pvplevelcost, friendfire, deathdrop, ids) values (@preset, @seed, @specialfreq, @tradecd, @deathcost, @pvplevelcost, @friendfire, @deathdrop, @ids)", dBCon);
            cmd.Parameters.Add("@preset", System.Data.DbType.Int32).Value = 0;
            cmd.Parameters.Add("@seed", System.Data.DbType.Single).Value = seed;
            cmd.Parameters.Add("@specialfreq", System.Data.DbType.Single).Value = specialfreq;
            cmd.Parameters.Add("@tradecd", System.Data.DbType.Int32).Value = tradecd;
            cmd.Parameters.Add("@deathcost", System.Data.DbType.Int32).Value = deathcost;
            cmd.Parameters.Add("@pvplevelcost", System.Data.DbType.Int32).Value = pvplevelcost;
            // The INT column holds 1 or 0; getServerConfig treats any non-zero value as true.
            if (friendfire)
                cmd.Parameters.Add("@friendfire", System.Data.DbType.Int32).Value = 1;
            else
                cmd.Parameters.Add("@friendfire", System.Data.DbType.Int32).Value = 0;
            cmd.Parameters.Add("@deathdrop", System.Data.DbType.Int32).Value = deathdrop;
            MemoryStream ms = new MemoryStream();
            byte[] data;
            using (BinaryWriter write = new BinaryWriter(ms))
            {
                // Layout read by getReservedIDS: the count as Int32, then each id as UInt64; an
                // empty list stores only the four-byte count.
                write.Write(res.Count);
                foreach (ulong id in res)
                    write.Write(id);
            }
            data = ms.ToArray();
            cmd.Parameters.Add("@ids", System.Data.DbType.Binary, data.Length).Value = data;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// insert or replace deletes the existing preset 0 row before inserting, so the new row's
        /// ids column is left NULL and a list saved by the other overload is not carried over.
        /// </summary>
        public void storeServerData(float seed, int specialfreq, int tradecd, int deathcost, int pvplevelcost, bool friendfire, int deathdrop)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into serverdata (preset, seed, specialfreq, tradecd, deathcost, pvplevelcost, friendfire, deathdrop) values (@preset, @seed, @specialfreq, @tradecd, @deathcost, @pvplevelcost, @friendfire, @deathdrop)", dBCon);
            cmd.Parameters.Add("@preset", System.Data.DbType.Int32).Value = 0;
            cmd.Parameters.Add("@seed", System.Data.DbType.Single).Value = seed;
            cmd.Parameters.Add("@specialfreq", System.Data.DbType.Single).Value = specialfreq;
            cmd.Parameters.Add("@tradecd", System.Data.DbType.Int32).Value = tradecd;
            cmd.Parameters.Add("@deathcost", System.Data.DbType.Int32).Value = deathcost;
            cmd.Parameters.Add("@pvplevelcost", System.Data.DbType.Int32).Value = pvplevelcost;
            if (friendfire)
                cmd.Parameters.Add("@friendfire", System.Data.DbType.Int32).Value = 1;
            else
                cmd.Parameters.Add("@friendfire", System.Data.DbType.Int32).Value = 0;
            cmd.Parameters.Add("@deathdrop", System.Data.DbType.Int32).Value = deathdrop;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The seven outputs start at fixed defaults and are used as such when no preset 0 row
        /// exists; when a row exists all seven are overwritten from it.
        /// </summary>
        public void getServerConfig(out float seed, out int specialFreq, out int tradecd, out ulong deathcost, out ulong pvplevelcost, out bool friendfire, out int deathdrop)
        {
            seed = 0.0f;
            specialFreq = 1;
            tradecd = 3600;
            deathcost = 10000;
            pvplevelcost = 512;
            friendfire = false;
            deathdrop = 0;
            SQLiteCommand requestCommand = new SQLiteCommand("SELECT * FROM serverdata WHERE preset = 0", dBCon);
            SQLiteDataReader reader = requestCommand.ExecuteReader();
            if (reader.Read())
            {
                seed = (float)(double)reader["seed"];
                specialFreq = (int)(reader["specialfreq"]);
                tradecd = (int)(reader["tradecd"]);
                // Read as int from the INT column and then widened to ulong for the out parameter.
                deathcost = (ulong)((int)(reader["deathcost"]));
                pvplevelcost = (ulong)((int)(reader["pvplevelcost"]));
                friendfire = ((int)(reader["friendfire"])) != 0;
                deathdrop = (int)(reader["deathdrop"]);
            }
        }

        /// <summary>
        /// Returns the stored crew for guidname. If no row exists, or anything throws while
        /// reading, makeCrew builds a new crew and saves it with insert or replace, so an
        /// unreadable blob is overwritten by the fresh crew.
        /// </summary>
        public Crew getCrew(string guidname)
        {
            try
            {
                SQLiteCommand requestCommand = new SQLiteCommand("SELECT data FROM crew WHERE guid = @guidname", dBCon);
                requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
                using (SQLiteDataReader myReader = requestCommand.ExecuteReader())
                {
                    if (myReader.Read())
                    {
                        using (MemoryStream ms = CHARACTER_DATA.GetStream(myReader))
                        using (BinaryReader reader = new BinaryReader(ms))
                        {
                            Crew ret = new Crew(reader);
                            // A crew loaded with zero health or in the dead state comes back with
                            // health 255 and idle; the change exists only in the returned object
                            // until writeCrew saves it.
                            if (ret.health == 0 || ret.state == CrewState.dead)
                            {
                                ret.health = 255;
                                ret.state = CrewState.idle;
                            }
                            return ret;
                        }
                    }
                }
            }
            catch
            {
                return makeCrew(guidname);
            }

            return makeCrew(guidname);
        }

        /// <summary>
        /// Builds a player crew holding an Extinguisher in its first slot and saves it at once,
        /// replacing any row for guidname, then returns the same object.
        /// </summary>
        public Crew makeCrew(string guidname)
        {
            Crew c = new Crew();
            c.isPlayer = true;
            c.placeInFirstSlot(new Extinguisher());

            SQLiteCommand cmd = new SQLiteCommand("insert or replace into crew (guid, data) values (@guidname, @blob)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            MemoryStream ms = new MemoryStream();
            byte[] data;
            using (BinaryWriter write = new BinaryWriter(ms))
            {
                c.writeData(write);
            }
            data = ms.ToArray();
            cmd.Parameters.Add("@blob", System.Data.DbType.Binary, data.Length).Value = data;
            cmd.ExecuteNonQuery();
            return c;
        }

        /// <summary>
        /// UPDATE changes only an existing row, so for a guid without one nothing is saved;
        /// getCrew, through makeCrew, is what creates the row, and it must run first for a new
        /// guid.
        /// </summary>
        public void writeCrew(Crew c, string guidname)
        {
            SQLiteCommand cmd = new SQLiteCommand("UPDATE crew SET data = (@blob) where guid = @guidname", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            MemoryStream ms = new MemoryStream();
            byte[] data;
            using (BinaryWriter write = new BinaryWriter(ms))
            {
                c.writeData(write);
            }
            data = ms.ToArray();
            cmd.Parameters.Add("@blob", System.Data.DbType.Binary, data.Length).Value = data;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// firstTime is false only when a level row exists. The stored exp is raised to at least
        /// 21500: 500 returns 21500, 30000 returns 30000, and a missing row returns 21500.
        /// </summary>
        public ulong getCharacterLevel(string guidname, out bool firstTime)
        {
            firstTime = true;
            SQLiteCommand requestCommand = new SQLiteCommand("select exp from level where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                firstTime = false;
                return (ulong)Math.Max((int)myReader["exp"], 21500);
            }
            return 21500;
        }

        /// <summary>
        /// Same lookup and 21500 floor as the other overload, without reporting whether the row
        /// existed.
        /// </summary>
        public ulong getCharacterLevel(string guidname)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("select exp from level where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                return (ulong)Math.Max((int)myReader["exp"], 21500);
            }
            return 21500;
        }

        /// <summary>
        /// Returns 0 when the guid has no level row; glory is unboxed as long from the BIGINT
        /// column and then converted to ulong.
        /// </summary>
        public ulong getCharacterGlory(string guidname)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("select glory from level where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                return (ulong)((long)myReader["glory"]);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the whole level row, so callers must pass the current glory along with the new
        /// capacity; capacity lands in the exp column that getCharacterLevel reads.
        /// </summary>
        public void storeCharacterLevel(string guidname, ulong capacity, ulong glory)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into level (guid, exp, glory) values (@guid, @exp, @glory)", dBCon);
            cmd.Parameters.Add("@guid", System.Data.DbType.String).Value = guidname;
            cmd.Parameters.Add("@exp", System.Data.DbType.Int32).Value = capacity;
            cmd.Parameters.Add("@glory", System.Data.DbType.UInt64).Value = glory;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Read, add, write: 100 stored plus 50 writes 150. UPDATE touches only an existing row, so
        /// this call stores nothing for a player without a level row. The ulong addition wraps on
        /// overflow under default unchecked arithmetic.
        /// </summary>
        public void updateCharacterGlory(string guidname, ulong gloryAdded)
        {
            ulong glory = getCharacterGlory(guidname);
            glory += gloryAdded;
            SQLiteCommand cmd = new SQLiteCommand("update level SET glory = (@glory) where guid = @guid", dBCon);
            cmd.Parameters.Add("@glory", System.Data.DbType.UInt64).Value = glory;
            cmd.Parameters.Add("@guid", System.Data.DbType.String).Value = guidname;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns 0 when the guid has no wallet row.
        /// </summary>
        public ulong getCharacterCredits(string guidname)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("select credits from wallet where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                return (ulong)(int)(myReader["credits"]);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the balance, so callers pass the new total rather than a difference.
        /// </summary>
        public void storeCharacterCredits(string guidname, ulong credits)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into wallet (guid, credits) values (@guid, @credits)", dBCon);
            cmd.Parameters.Add("@guid", System.Data.DbType.String).Value = guidname;
            cmd.Parameters.Add("@credits", System.Data.DbType.Int32).Value = credits;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// loot is cast to int here and in storeLootProgress, so both build the same idval key; a
        /// pair with no row returns 0.
        /// </summary>
        public int getLootProgress(string guidname, uint loot)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("select exp from progress where guid = @guidname and idval = @idval", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            requestCommand.Parameters.Add("@idval", System.Data.DbType.Int32).Value = (int)loot;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                return (int)myReader["exp"];
            }
            return 0;
        }

        /// <summary>
        /// Keyed on guid plus item id, so each call replaces the previous progress for that pair.
        /// </summary>
        public void storeLootProgress(string guidname, uint loot, int progress)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into progress (guid, idval, exp) values (@guid, @idval, @exp)", dBCon);
            cmd.Parameters.Add("@guid", System.Data.DbType.String).Value = guidname;
            cmd.Parameters.Add("@idval", System.Data.DbType.Int32).Value = (int)loot;
            cmd.Parameters.Add("@exp", System.Data.DbType.Int32).Value = progress;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The table key allows one item per position, and storing at an occupied position replaces
        /// it. item is cast to int here and back to uint in getStoredLoot, so under default
        /// unchecked casts 4294967295 is stored as -1 and read back as 4294967295.
        /// </summary>
        public void storeLootItem(Point position, uint item)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into loot (xval, yval, idval) values (@x, @y, @item)", dBCon);
            cmd.Parameters.Add("@x", System.Data.DbType.Int32).Value = position.X;
            cmd.Parameters.Add("@y", System.Data.DbType.Int32).Value = position.Y;
            cmd.Parameters.Add("@item", System.Data.DbType.Int32).Value = (int)item;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Loads every loot row into a dictionary keyed by position; the key guarantees one row per
        /// position, so the indexer never meets a duplicate.
        /// </summary>
        public Dictionary<Point, uint> getStoredLoot()
        {
            Dictionary<Point, uint> loot = new Dictionary<Point, uint>();
            SQLiteCommand requestCommand = new SQLiteCommand("select * from loot", dBCon);
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            while (myReader.Read())
            {
                Point position = new Point((int)myReader["xval"], (int)myReader["yval"]);
                uint id = (uint)((int)myReader["idval"]);
                loot[position] = id;
            }
            return loot;
        }

        /// <summary>
        /// Returns null when the guid has no characters row, for example after clearLastShip.
        /// Otherwise the ship is rebuilt and its id checked against reservationChecker.
        /// </summary>
        public WorldActor getLastShip(string guidname)
        {
            byte[] worldObj = null;
            SQLiteCommand requestCommand = new SQLiteCommand("select ship from characters where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                worldObj = (byte[])myReader["ship"];
            }
            if (worldObj != null)
            {
                using (MemoryStream ms = new MemoryStream(worldObj))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    WorldActor w = new WorldActor(reader);
                    // An id saved during this run is kept and its entry consumed, so a second load
                    // of the same ship gets a fresh id unless it was saved again in between.
                    if (!reservationChecker.Contains(w.id))
                        w.id = IDBAG.getUID();
                    else
                        reservationChecker.Remove(w.id);
                    return w;
                }
            }
            return null;
        }

        /// <summary>
        /// A null ship returns before anything is reserved. Otherwise the id is reserved in IDBAG
        /// and recorded in reservationChecker before serialization, and both stay in place when
        /// writeData or the insert throws, because the empty catch does not undo them.
        /// </summary>
        public void storeLastShip(WorldActor ship, string guidname, string name)
        {
            if (ship == null)
            {
                return;
            }

            IDBAG.reserveUID(ship.id);
            reservationChecker.Add(ship.id);

            byte[] ship_bytes = null;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter write = new BinaryWriter(ms))
            {
                try
                {
                    ship.writeData(write);
                    ship_bytes = ms.ToArray();
                    // Replacing by guid stores the name alongside the ship blob, so each player
                    // keeps one last ship.
                    SQLiteCommand cmd = new SQLiteCommand("insert or replace into characters (guid, name, ship) values (@guidname, @name, @ship)", dBCon);
                    cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
                    cmd.Parameters.Add("@name", System.Data.DbType.String).Value = name;
                    cmd.Parameters.Add("@ship", System.Data.DbType.Binary, ship_bytes.Length).Value = ship_bytes;
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The id is reserved and recorded before the null check, so a null dat still reserves it
        /// while writing nothing. dat is stored as given, so it must already have the layout the
        /// WorldActor(BinaryReader) constructor reads in getLastShip.
        /// </summary>
        public void storeLastShip(byte[] dat, string guidname, string name, ulong id)
        {
            IDBAG.reserveUID(id);
            reservationChecker.Add(id);

            if (dat == null)
            {
                return;
            }
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into characters (guid, name, ship) values (@guidname, @name, @ship)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            cmd.Parameters.Add("@name", System.Data.DbType.String).Value = name;
            cmd.Parameters.Add("@ship", System.Data.DbType.Binary, dat.Length).Value = dat;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// After this, getLastShip returns null for the guid; reservations made when the ship was
        /// stored are left in place.
        /// </summary>
        public void clearLastShip(string guidname)
        {
            SQLiteCommand cmd = new SQLiteCommand("delete from characters where guid = @guidname", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// One grid per guid; each call replaces the previous one.
        /// </summary>
        public void storeLastGrid(Point grid, string guidname)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into grid2 (guid, x, y) values (@guidname, @x, @y)", dBCon);
            cmd.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            cmd.Parameters.Add("@x", System.Data.DbType.Int32).Value = grid.X;
            cmd.Parameters.Add("@y", System.Data.DbType.Int32).Value = grid.Y;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Starts from GridRegion.MPStartGrid, so a guid with no saved grid gets the start grid.
        /// </summary>
        public Point getLastGrid(string guidname)
        {
            SQLiteCommand requestCommand = new SQLiteCommand("select * from grid2 where guid = @guidname", dBCon);
            requestCommand.Parameters.Add("@guidname", System.Data.DbType.String).Value = guidname;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            Point ret = GridRegion.MPStartGrid;
            if (myReader.Read())
            {
                ret.X = (int)myReader["x"];
                ret.Y = (int)myReader["y"];
            }
            return ret;
        }

        /// <summary>
        /// Of the four blobs storeSession saves, only wrecks is read back here. With no row for the
        /// session's grid the session is left unchanged.
        /// </summary>
        public void getSessionContents(BattleSession session)
        {
            byte[] worldObj = null;
            SQLiteCommand requestCommand = new SQLiteCommand("select * from sessions where gridx = @gridx and gridy = @gridy", dBCon);
            requestCommand.Parameters.Add("@gridx", System.Data.DbType.String).Value = session.grid.X;
            requestCommand.Parameters.Add("@gridy", System.Data.DbType.String).Value = session.grid.Y;
            SQLiteDataReader myReader = requestCommand.ExecuteReader();
            if (myReader.Read())
            {
                worldObj = (byte[])myReader["wrecks"];
            }
            if (worldObj != null)
            {
                using (MemoryStream ms = new MemoryStream(worldObj))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // storeSession writes the wrecks one after another.
                    while (ms.Position < ms.Length)
                    {
                        WorldActor w = new WorldActor(reader);
                        // storeSession does not add wreck ids to reservationChecker, so a wreck
                        // keeps its id only if the same id was saved through storeLastShip during
                        // this run.
                        if (!reservationChecker.Contains(w.id))
                            w.id = IDBAG.getUID();
                        else
                            reservationChecker.Remove(w.id);
                        Ship s = w.getShip();
                        // Each wreck joins the session as preexisting before its cosm.init call
                        // runs.
                        session.addLocalShip(s, SessionEntry.preexisting);
                        s.cosm.init();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the grid cell's row with four blobs. Terrain is always serialized; ore,
        /// stations and wrecks stay empty byte arrays when there is nothing to write.
        /// </summary>
        public void storeSession(BattleSession session)
        {
            byte[] terrain_bytes = new byte[0];
            byte[] ore_bytes = new byte[0];
            byte[] stations_bytes = new byte[0];
            byte[] wreck_bytes = new byte[0];

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter write = new BinaryWriter(ms))
            {
                session.terrainInfo.writeData(write);
                terrain_bytes = ms.ToArray();
            }

            // A null or empty ore list leaves ore_bytes as the empty array, which is still stored.
            if (session.ore != null && session.ore.Count > 0)
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter write = new BinaryWriter(ms))
                {
                    foreach (OreRock o in session.ore)
                    {
                        WorldActor.nondestructWriteOre(o, write);
                    }
                    ore_bytes = ms.ToArray();
                }
            }

            // Same null and empty handling as ore, for stations.
            if (session.stations != null && session.stations.Count > 0)
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter write = new BinaryWriter(ms))
                {
                    foreach (Station o in session.stations)
                    {
                        WorldActor.nondestructWriteStation(o, write);
                    }
                    stations_bytes = ms.ToArray();
                }
            }

            // allShips is only checked for Count, not for null as ore and stations are.
            if (session.allShips.Count > 0)
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter write = new BinaryWriter(ms))
                {
                    foreach (Ship o in session.allShips.Values)
                    {
                        // Only ships in CONFIG.deadShipFaction are written, so when allShips has
                        // ships but none in that faction wreck_bytes ends up empty.
                        if (o.faction == CONFIG.deadShipFaction)
                        {
                            WorldActor.nondestructWriteShip(o, write);
                        }
                    }
                    wreck_bytes = ms.ToArray();
                }
            }

            // Keyed on gridx and gridy, so saving a session replaces every blob previously stored
            // for that cell.
            SQLiteCommand cmd = new SQLiteCommand("insert or replace into sessions (gridx, gridy, terrain, ore, stations, wrecks) values (@gridx, @gridy, @terrain, @ore, @stations, @wrecks)", dBCon);
            cmd.Parameters.Add("@gridx", System.Data.DbType.Int32).Value = session.grid.X;
            cmd.Parameters.Add("@gridy", System.Data.DbType.Int32).Value = session.grid.Y;
            cmd.Parameters.Add("@terrain", System.Data.DbType.Binary, terrain_bytes.Length).Value = terrain_bytes;
            cmd.Parameters.Add("@ore", System.Data.DbType.Binary, ore_bytes.Length).Value = ore_bytes;
            cmd.Parameters.Add("@stations", System.Data.DbType.Binary, stations_bytes.Length).Value = stations_bytes;
            cmd.Parameters.Add("@wrecks", System.Data.DbType.Binary, wreck_bytes.Length).Value = wreck_bytes;
            cmd.ExecuteNonQuery();
        }
    }
}
