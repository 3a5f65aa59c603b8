/*
 * Keeps a static catalogue of AI ship designs and builds ships, stations and enemy groups from it.
 * loadShips fills a set of dictionaries that all share the design index as key: spawn value, top,
 * bottom, normal, specular and emissive textures, turret loadout, missile type and empty flag.
 * From those tables it derives the spawn lists used by enemyOfValue and a score-ordered
 * allSpawnableDesigns array, where each score comes from the modules named by the design's
 * bottom-texture pixels. loadShipFlotillas separately stores raw template bytes, and the
 * index-based builders prefer such a template over the table entry with the same index. The table
 * and profile builders share one order: construct the ship, create turrets and point each at its
 * owner, then build a MicroCosm and take its centre of mass as the art origin. loadShips has to
 * run before the index-based builders, enemyOfValue and getCost, since they read tables it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using ProjectFrankenstein;
    using System.Collections.Concurrent;
    using System.IO;

    /// <summary>
    /// All state lives in static fields shared by every caller. Apart from aiTemplates, each table
    /// starts out null and is created inside loadShips. A later loadShips call swaps in fresh
    /// tables, while aiTemplates keeps whatever loadShipFlotillas stored.
    /// </summary>
    public static class SHIPBAG
    {
        /// <summary>
        /// Turret types per design index, handed to TURRET_BAG.makeTurrets when a table design is
        /// built. A design with no entry gets a zero-length turret array. Having an entry, even an
        /// empty one, is also one of the conditions for a computed spawn score in loadShips.
        /// </summary>
        public static Dictionary<int, TurretType[]> aiLoadouts;

        /// <summary>
        /// Spawn cost per design index as used by enemyOfValue. Entries under 4 put a non-empty
        /// design on validCheapEnemies. For example, design 12 at 1.0 and designs 19 and 20 at 2.0
        /// land there, while design 67 at 1.0 does not because it is flagged empty.
        /// </summary>
        public static Dictionary<int, float> aiValues;
        /// <summary>
        /// Score per design, derived from its bottom texture in loadShips. It is filled only for
        /// designs that pass the filter there and contain an engine tile, and its contents, sorted
        /// ascending, become allSpawnableDesigns.
        /// </summary>
        public static Dictionary<int, float> aiComputedValues;
        /// <summary>
        /// Design indices ordered from lowest to highest computed score. Its length always equals
        /// the number of entries in aiComputedValues when loadShips returns.
        /// </summary>
        public static int[] allSpawnableDesigns;
        /// <summary>
        /// Per-design cache for getCost. It is created only inside loadShips, so calling getCost
        /// with rendering enabled needs loadShips to have run first.
        /// </summary>
        private static Dictionary<int, ulong> shipCost;
        /// <summary>
        /// Top texture per design. Its width and height are the reference that every other layer is
        /// measured against in the makeEnemy checks and in validateAllDesigns.
        /// </summary>
        public static Dictionary<int, Texture2D> aiTops;
        /// <summary>
        /// Bottom texture per design. Each pixel colour names a module through TILEBAG, and getCost
        /// and the spawn scoring in loadShips read it tile by tile.
        /// </summary>
        public static Dictionary<int, Texture2D> aiBots;
        /// <summary>
        /// The normal, specular and emissive tables are optional per design. makeEnemy and
        /// validateAllDesigns treat a missing entry as a null texture, and a null texture fails
        /// their size check.
        /// </summary>
        public static Dictionary<int, Texture2D> aiNorms;
        public static Dictionary<int, Texture2D> aiSpecs;
        public static Dictionary<int, Texture2D> aiEmits;
        /// <summary>
        /// Missile type per design. Only makeEnemy(int) copies it into the new ship metadata;
        /// makeEnemy(int, CosmMetaData) and makeShip(int, byte) do not read it.
        /// </summary>
        public static Dictionary<int, MissileType> aiMissiles;
        /// <summary>
        /// Marks designs that may exist without crew. A true flag removes the design from
        /// validEnemies and from the spawn scoring. A false flag makes both makeEnemy overloads add
        /// one crew member when the MicroCosm comes out empty. makeShip(int, byte) indexes this
        /// table directly, so every index built there needs an entry.
        /// </summary>
        public static Dictionary<int, bool> aiEmpty;
        /// <summary>
        /// Every design whose aiEmpty flag is false, rebuilt on each loadShips call. enemyOfValue
        /// draws from it while at least 4 value remains to be filled.
        /// </summary>
        public static List<int> validEnemies;
        /// <summary>
        /// Subset of validEnemies whose aiValues entry is below 4, used for the final picks in
        /// enemyOfValue. Because each entry is also in validEnemies and is worth under 4, it is the
        /// set of draws that can always be accepted.
        /// </summary>
        public static List<int> validCheapEnemies;
        /// <summary>
        /// Raw template bytes keyed by integer id. It is the only table created at declaration, so
        /// loadShipFlotillas can fill it before or after loadShips, and loadShips never clears it.
        /// </summary>
        public static Dictionary<int, byte[]> aiTemplates = new Dictionary<int, byte[]>();
        /// <summary>
        /// Lookup from a key to a ShipBots slot, filled with a fixed set of entries near the end of
        /// loadShips. It is replaced on each loadShips call like the other tables.
        /// </summary>
        public static Dictionary<int, int> bestMatchBot;
        /// <summary>
        /// Shader layer number per key, written throughout loadShips. Most keys are ShipTops slot
        /// numbers, while the spawn filter in loadShips tests it with design indices.
        /// </summary>
        public static Dictionary<int, int> shaderLayers;
        /// <summary>
        /// Display names keyed by the strings GetName receives. It is filled with Add in loadShips,
        /// so the key list there must stay free of duplicates.
        /// </summary>
        public static Dictionary<string, string> shipNameDic;
        /// <summary>
        /// Each call deserializes the stored bytes again, so every returned actor is a fresh
        /// object. Only the first actor in the flotilla is returned. An id with no template returns
        /// null.
        /// </summary>
        public static WorldActor makeTemplate(int id)
        {
            WorldActor act;
            // The key is checked first because the dictionary indexer throws on a missing id. The
            // else branch turns that case into a null result, and the builders that call this
            // method avoid it by checking aiTemplates themselves.
            if (aiTemplates.ContainsKey(id))
            {
                using (MemoryStream ms = new MemoryStream(aiTemplates[id]))
                {
                    // The MemoryStream is disposed as soon as the using block ends, so everything
                    // the actor needs has to be read from it while the FlotillaCache constructor
                    // runs. The stored byte array itself is untouched, so the next call parses the
                    // same bytes again.
                    act = new FlotillaCache(ms).actors[0];
                }
            }
            else
            {
                return null;
            }
            return act;
        }
        /// <summary>
        /// Only files named as a plain integer with a .flt extension are loaded, keyed by that
        /// integer. A later file with the same id replaces the earlier bytes. The Templates folder
        /// is created when missing, so an empty folder simply loads nothing.
        /// </summary>
        public static void loadShipFlotillas(ConcurrentQueue<string> messages)
        {
            // The folder is resolved against the process working directory, so starting the
            // program from another directory reads, and may create, a different Templates folder.
            string searchDir = Directory.GetCurrentDirectory();
            searchDir = Path.Combine(searchDir, "Templates");
            if (!Directory.Exists(searchDir))
            {
                Directory.CreateDirectory(searchDir);
            }
            // Only the top level of Templates is searched; files inside subfolders are never found
            // by this call.
            string[] fnames = Directory.GetFiles(searchDir, "*.flt");
            foreach (string fname in fnames)
            {
                // A message is queued for every matching file before its name is checked, so files
                // that are later skipped for a non-numeric name still appear in the messages.
                messages.Enqueue("Found " + fname);
                int id;
                // int.TryParse with its default settings accepts a leading sign, so 42.flt loads
                // as id 42 and -3.flt as id -3. A name such as alpha.flt fails to parse and is
                // skipped with no further message.
                if (int.TryParse(Path.GetFileNameWithoutExtension(fname), out id))
                {
                    FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
                    MemoryStream ms = new MemoryStream();
                    // CopyTo reads from the current position to the end, and the stream was just
                    // opened at position zero, so the byte array holds the entire file.
                    fs.CopyTo(ms);
                    // The whole file is kept as raw bytes and parsed only when a ship is made from
                    // it.
                    aiTemplates[id] = ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds a station from a profile. When the profile has no collision mask, an all-false
        /// mask sized width * height of the top texture is used instead.
        /// </summary>
        public static Station makeStation(Profile prof)
        {
            Station s;
            // A supplied collision mask is passed through unchanged; only a null mask is replaced.
            if (prof.collide != null)
            {
                s = new Station(prof.top, prof.bot, prof.bump, prof.spec, prof.emit, prof.collide);
            }
            else
            {
                // Worked size: a 64 by 32 top texture gives a 2048-entry mask, all false. The top
                // texture must be non-null on this path, since its dimensions are read to size the
                // mask.
                s = new Station(prof.top, prof.bot, prof.bump, prof.spec, prof.emit, new bool[prof.top.Height * prof.top.Width]);
            }

            // Each non-null turret gets its owning station set before the MicroCosm is built from
            // the station.
            s.turrets = TURRET_BAG.makeTurrets(prof.turrets);
            // makeTurrets can hand back null, which leaves the station with a null turret array;
            // only a non-null array is walked to set owners.
            if (s.turrets != null)
            {
                foreach (Turret b in s.turrets)
                {
                    if (b != null)
                    {
                        b.ship = s;
                    }
                }
            }
            // topD and botD are taken from the freshly built station, so the MicroCosm has to come
            // after the Station constructor. The crew count comes from the profile, as in
            // makeShip(Profile).
            MicroCosm m = new MicroCosm(s, s.topD, s.botD, prof.crew);
            s.cosm = m;
            // The art origin is set to the MicroCosm centre of mass, so the cosm must exist before
            // this line.
            s.artOrigin = m.centerOfMass;
            return s;
        }

        /// <summary>
        /// Crew count comes from the profile. The overload below takes it as an argument instead.
        /// </summary>
        public static Ship makeShip(Profile prof)
        {
            // All five textures come straight from the profile, and unlike the makeEnemy overloads
            // no size check is run on them.
            Ship ship = new Ship(prof.top, prof.bot, prof.bump, prof.spec, prof.emit);

            // Turrets are created and tied to this ship before the MicroCosm exists, the same
            // order used by every non-template builder here.
            ship.turrets = TURRET_BAG.makeTurrets(prof.turrets);
            if (ship.turrets != null)
            {
                foreach (Turret b in ship.turrets)
                {
                    if (b != null)
                    {
                        b.ship = ship;
                    }
                }
            }
            // The cosm is built from the ship's own topD and botD with the profile's crew count,
            // attached to the ship, and only then read for its centre of mass.
            MicroCosm m = new MicroCosm(ship, ship.topD, ship.botD, prof.crew);
            ship.cosm = m;
            ship.artOrigin = m.centerOfMass;
            return ship;
        }

        /// <summary>
        /// Runs exactly the same steps as makeShip(Profile), except that numCrew replaces prof.crew
        /// when the MicroCosm is built, so a caller can crew a profile differently from its stored
        /// value.
        /// </summary>
        public static Ship makeShip(Profile prof, byte numCrew)
        {

            Ship ship = new Ship(prof.top, prof.bot, prof.bump, prof.spec, prof.emit);

            ship.turrets = TURRET_BAG.makeTurrets(prof.turrets);
            if (ship.turrets != null)
            {
                foreach (Turret b in ship.turrets)
                {
                    if (b != null)
                    {
                        b.ship = ship;
                    }
                }
            }
            MicroCosm m = new MicroCosm(ship, ship.topD, ship.botD, numCrew);
            ship.cosm = m;
            ship.artOrigin = m.centerOfMass;
            return ship;
        }

        /// <summary>
        /// Normal, specular and emissive layers are passed as null for downloaded profiles. This
        /// loop sets the owner on every turret without a null check.
        /// </summary>
        public static Ship makeShip(ProfileDownload prof)
        {

            Ship ship = new Ship(prof.top, prof.bot, null, null, null);

            ship.turrets = TURRET_BAG.makeTurrets(prof.turrets);
            if (ship.turrets != null)
            {
                foreach (Turret b in ship.turrets)
                {
                    b.ship = ship;
                }
            }
            // The one-argument MicroCosm constructor is used here, so no crew count is passed,
            // unlike the two Profile overloads that hand a count to the four-argument constructor.
            MicroCosm m = new MicroCosm(ship);
            ship.cosm = m;
            ship.artOrigin = m.centerOfMass;
            // Applies the downloaded profile id to the ship.
            ship.setID(prof.id);
            return ship;
        }

        /// <summary>
        /// Builds a random group of design indices whose aiValues sum reaches at least value and
        /// stays below value + 4. A value of zero or less returns an empty list.
        /// </summary>
        public static List<int> enemyOfValue(float value)
        {
            // Indices may repeat in the result, since every draw is independent and nothing
            // removes a design from either list once it has been picked.
            List<int> returnList = new List<int>();
            float currentAmt = 0;
            // The loop ends with probability one as long as validCheapEnemies is non-empty. A
            // cheap entry is worth under 4 and also sits in validEnemies, so while at least 4
            // remains it always satisfies the acceptance test below.
            while (currentAmt < value)
            {
                // Once less than 4 remains, any design from the cheap list is taken
                // unconditionally. Every cheap entry is worth under 4, so the total stays under
                // value + 4. For example, value 10: a 7-point design leaves 3, then cheap picks of
                // 2 and 1 finish at exactly 10.
                if (value - currentAmt < 4.0)
                {
                    // The count of the list bounds the random position, so RANDOM.Next has to
                    // return a value from zero up to one less than that count for the indexing
                    // below to succeed.
                    int index = RANDOM.Next(validCheapEnemies.Count);
                    // The random number picks a position in the list, and the entry at that
                    // position is the design index that is returned.
                    index = validCheapEnemies[index];
                    returnList.Add(index);
                    currentAmt += aiValues[index];
                }
                else
                {
                    // Worked example with value 5: drawing design 4 (29) fails because 29 + 0
                    // exceeds 9 and another draw is made; drawing design 0 (5) passes, the total
                    // reaches 5 and the loop stops with that single pick.
                    int index = RANDOM.Next(validEnemies.Count);
                    index = validEnemies[index];
                    // loadShips has already read aiValues for each index it put in validEnemies,
                    // so this lookup succeeds for lists that loadShips built.
                    float candidateVal = aiValues[index];
                    // While at least 4 remains, candidates that would push the total past value +
                    // 4 are rejected and another random pick is drawn. A rejected draw leaves
                    // currentAmt unchanged.
                    if (candidateVal + currentAmt <= value + 4)
                    {
                        // Accepted picks raise the total by their full value. For value 12, an
                        // accepted 9-point design leaves 3, which switches the next draw to the
                        // cheap list.
                        currentAmt += candidateVal;
                        returnList.Add(index);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// A null texture counts as wrong dimensions. In makeEnemy, any design lacking a normal,
        /// specular or emissive map is therefore treated as invalid.
        /// </summary>
        private static bool wrongDimensions(int width, int height, Texture2D tex)
        {
            if (tex == null) { return true; }
            // Width is compared before height. For example, with a 128 by 96 top, a 128 by 64
            // layer passes the width test and is rejected on height.
            if (tex.Width != width)
            {
                return true;
            }
            if (tex.Height != height)
            {
                return true;
            }
            return false;
        }
        //note that this will perform an implict AI loadout
        public static Ship makeEnemy(int index)
        {
            Ship ship;
            // A template with this index takes priority over the table entry with the same index,
            // so a file named 5.flt replaces design 5 for this builder.
            if (aiTemplates.ContainsKey(index))
            {
                // The missing-id null case of makeTemplate cannot arise here, since the key was
                // just checked.
                WorldActor act = makeTemplate(index);
                // getShip(0) is called with a crew argument of 0 here, while makeShip(int, byte)
                // passes its crew count through.
                Ship s = act.getShip(0);
                // rearm is switched on for the template's cosm; every template path in this class
                // does the same.
                s.cosm.rearm = true;
                foreach (Crew c in s.cosm.crew.Values)
                {
                    c.factionless = true;
                }
                // Spawn and unlock indices are both the requested design index, including for
                // templates.
                s.spawnIndex = index;
                s.unlockIndex = index;
                return s;
            }
            Texture2D norm = null, spec = null, emit = null;
            // A layer missing from its table stays null, which wrongDimensions counts as a
            // mismatch, so the build goes to the fallback design.
            if (aiNorms.ContainsKey(index))
            {
                norm = aiNorms[index];
            }
            if (aiSpecs.ContainsKey(index))
            {
                spec = aiSpecs[index];
            }
            if (aiEmits.ContainsKey(index))
            {
                emit = aiEmits[index];
            }
            // aiTops and aiBots are indexed directly, so an index known neither to the templates
            // nor to the tables throws KeyNotFoundException here; only size mismatches reach the
            // fallback.
            int width = aiTops[index].Width;
            int height = aiTops[index].Height;
            // The bottom, normal, specular and emissive textures must all match the top texture
            // exactly in width and height.
            if (wrongDimensions(width, height, aiBots[index]) || wrongDimensions(width, height, norm) ||
                wrongDimensions(width, height, spec) || wrongDimensions(width, height, emit))
            {
                // The alert goes on the shared queue and building carries on, so the caller
                // receives a ship of the fallback design rather than an error. Any single failing
                // layer is enough to get here, because the checks are joined with ||.
                SCREEN_MANAGER.alerts.Enqueue("Spawn id [" + index + "] invalid. Please tell the devs.");
                // Design 33 replaces any design that fails the check. The returned ship then
                // reports 33 as its spawn and unlock index. Layers missing from 33 would keep the
                // values found for the rejected design.
                index = 33;//fall back
                // The fallback's layers are looked up but its textures are not put through the
                // size check again, so design 33 has to keep matching layer sizes for the fallback
                // to hold.
                if (aiNorms.ContainsKey(index))
                {
                    norm = aiNorms[index];
                }
                if (aiSpecs.ContainsKey(index))
                {
                    spec = aiSpecs[index];
                }
                if (aiEmits.ContainsKey(index))
                {
                    emit = aiEmits[index];
                }
            }
            // From here index may be 33, so every later table lookup, including loadout, missile
            // type and empty flag, uses the fallback design's entries.
            ship = new Ship(aiTops[index], aiBots[index], norm, spec, emit);
            ship.spawnIndex = index;
            ship.unlockIndex = index;
            // A design with no loadout entry gets a zero-length turret array rather than null.
            if(aiLoadouts.ContainsKey(index))
            {
                // A null result from makeTurrets is stored as the ship's turret array as it is;
                // only a non-null array is walked to set owners.
                ship.turrets = TURRET_BAG.makeTurrets(aiLoadouts[index]);
                if (ship.turrets != null)
                {
                    foreach (Turret b in ship.turrets)
                    {
                        if (b != null)
                        {
                            b.ship = ship;
                        }
                    }
                }
            }
            else
            {
                ship.turrets = new Turret[0];
            }
            // Fresh metadata is created on each call, so enemies built from the same design never
            // share a metadata object.
            ship.data = new CosmMetaData();
            // Requests a reload on the new metadata.
            ship.data.reload = true;
            if (aiMissiles.ContainsKey(index))
            {
                // Only designs with an aiMissiles entry change missileType; the others keep
                // whatever a new CosmMetaData starts with.
                ship.data.missileType = aiMissiles[index];
            }
            // The cosm is built from the ship after turrets and metadata are in place, and it is
            // attached to the ship only after the crew check below.
            MicroCosm mc = new MicroCosm(ship);
            bool isEmpty = false;
            // A design missing from aiEmpty is treated as not empty.
            if(aiEmpty.TryGetValue(index,out bool candidate))
            {
                isEmpty = candidate;
            }
            // A design that should carry crew but whose MicroCosm produced none gets exactly one
            // crew member. Designs flagged empty may stay uncrewed.
            if(mc.crew.Count == 0 && !isEmpty)
            {
                mc.addOneCrew();
            }
            ship.cosm = mc;
            ship.artOrigin = mc.centerOfMass;
            return ship;
        }

        /// <summary>
        /// Throws on the first design whose layer textures do not all match the top texture, or
        /// whose normal, specular or emissive map is missing.
        /// </summary>
        private static void validateAllDesigns()
        {

            // Every key of aiTops is checked. aiBots must also hold that key, or the lookup throws
            // KeyNotFoundException instead of the descriptive exception below.
            foreach (int index in aiTops.Keys)
            {
                //Textures should be same size
                Texture2D norm = null, spec = null, emit = null;
                if (aiNorms.ContainsKey(index))
                {
                    norm = aiNorms[index];
                }
                if (aiSpecs.ContainsKey(index))
                {
                    spec = aiSpecs[index];
                }
                if (aiEmits.ContainsKey(index))
                {
                    emit = aiEmits[index];
                }
                int width = aiTops[index].Width;
                int height = aiTops[index].Height;
                // With the tables loadShips builds, designs 0 to 12 and 9011 have no normal map,
                // so each of them fails this check.
                if (wrongDimensions(width, height, aiBots[index]) || wrongDimensions(width, height, norm) ||
                    wrongDimensions(width, height, spec) || wrongDimensions(width, height, emit))
                {
                    throw new Exception("Ship index " + index + " is invalid");
                }
            }
        }
        //note that this is any enemy
        public static Ship makeEnemy(int index, CosmMetaData data)
        {
            // As in makeEnemy(int), a template with this index wins over the table entry of the
            // same index.
            if (aiTemplates.ContainsKey(index))
            {
                WorldActor act = makeTemplate(index);
                // The crew is copied before act.data is replaced, because the replacement would
                // otherwise lose it.
                data.crew = act.data.crew;
                act.data = data;
                // Template crew here are not marked factionless, unlike in makeEnemy(int).
                Ship templateShip = act.getShip(0);
                // Both spawn indices are the requested index on this path, so a template build
                // never reports the fallback design.
                templateShip.cosm.rearm = true;
                templateShip.spawnIndex = index;
                templateShip.unlockIndex = index;
                return templateShip;
            }
            // The table path matches makeEnemy(int), with the same size check and fallback to
            // design 33. The difference is that the caller's metadata is used as it is: aiMissiles
            // is not applied and reload is not set.
            Texture2D norm = null, spec = null, emit = null;
            if (aiNorms.ContainsKey(index))
            {
                norm = aiNorms[index];
            }
            if (aiSpecs.ContainsKey(index))
            {
                spec = aiSpecs[index];
            }
            if (aiEmits.ContainsKey(index))
            {
                emit = aiEmits[index];
            }
            int width = aiTops[index].Width;
            int height = aiTops[index].Height;
            if (wrongDimensions(width, height, aiBots[index]) || wrongDimensions(width, height, norm) ||
                wrongDimensions(width, height, spec) || wrongDimensions(width, height, emit))
            {
                SCREEN_MANAGER.alerts.Enqueue("Spawn id [" + index + "] invalid. Please tell the devs.");
                index = 33;//fall back
                if (aiNorms.ContainsKey(index))
                {
                    norm = aiNorms[index];
                }
                if (aiSpecs.ContainsKey(index))
                {
                    spec = aiSpecs[index];
                }
                if (aiEmits.ContainsKey(index))
                {
                    emit = aiEmits[index];
                }
            }
            Ship ship = new Ship(aiTops[index], aiBots[index], norm, spec, emit);
            ship.spawnIndex = index;
            ship.unlockIndex = index;
            //AI_loadout
            if (aiLoadouts.ContainsKey(index))
            {
                ship.turrets = TURRET_BAG.makeTurrets(aiLoadouts[index]);
                if (ship.turrets != null)
                {
                    foreach (Turret b in ship.turrets)
                    {
                        if (b != null)
                        {
                            b.ship = ship;
                        }
                    }
                }
            }
            else
            {
                ship.turrets = new Turret[0];
            }
            // The caller's metadata object is attached directly, so changes made to it through the
            // ship are visible to the caller.
            ship.data = data;
            MicroCosm mc = new MicroCosm(ship);
            bool isEmpty = false;
            if (aiEmpty.TryGetValue(index, out bool candidate))
            {
                isEmpty = candidate;
            }
            if (mc.crew.Count == 0 && !isEmpty)
            {
                mc.addOneCrew();
            }
            ship.cosm = mc;
            ship.artOrigin = mc.centerOfMass;
            return ship;
        }

        //note that this will perform an implict AI loadout
        public static Ship makeShip(int index, byte crew)
        {
            // Same priority rule as the makeEnemy overloads: a template with this index replaces
            // the table design.
            if (aiTemplates.ContainsKey(index))
            {
                WorldActor act = makeTemplate(index);
                // Template ships get fresh metadata with reload set, replacing whatever the
                // template stored.
                act.data = new CosmMetaData();
                act.data.reload = true;
                Ship s = act.getShip(crew);
                s.cosm.rearm = true;
                foreach(Crew c in s.cosm.crew.Values)
                {
                    c.factionless = true;
                }
                s.spawnIndex = index;
                s.unlockIndex = index;
                return s;
            }
            // No size check follows, unlike makeEnemy, so missing or mismatched layers reach the
            // Ship constructor unchanged and there is no fallback to design 33.
            Texture2D norm = null, spec = null, emit = null;
            if (aiNorms.ContainsKey(index))
            {
                norm = aiNorms[index];
            }
            if (aiSpecs.ContainsKey(index))
            {
                spec = aiSpecs[index];
            }
            if (aiEmits.ContainsKey(index))
            {
                emit = aiEmits[index];
            }

            // The lookup is kept only for its side effect: an index missing from aiEmpty throws
            // KeyNotFoundException before any ship is built.
            _ = aiEmpty[index];
            // aiTops and aiBots are indexed directly; an index with no table entries has normally
            // already thrown at the aiEmpty lookup above.
            Ship ship = new Ship(aiTops[index], aiBots[index], norm, spec, emit);
            ship.spawnIndex = index;
            ship.unlockIndex = index;
            //AI_loadout
            if (aiLoadouts.ContainsKey(index))
            {
                ship.turrets = TURRET_BAG.makeTurrets(aiLoadouts[index]);
                // This loop sets the owner on every entry without a null check.
                foreach (Turret b in ship.turrets)
                {
                    b.ship = ship;
                }
            }
            else
            {
                ship.turrets = new Turret[0];
            }
            // aiMissiles is not consulted here, so missileType stays at whatever new metadata
            // starts with, even for a design such as 87 that has an entry.
            ship.data = new CosmMetaData();
            ship.data.reload = true;
            // Crew count comes from the argument, not from aiEmpty, so no extra crew member is
            // added.
            MicroCosm mc = new MicroCosm(ship, ship.topD, ship.botD, crew);
            ship.cosm = mc;
            ship.artOrigin = mc.centerOfMass;
            return ship;
        }

        /// <summary>
        /// Returns the sum of module costs over every tile of the bottom texture. When rendering is
        /// off, it returns 0 without touching the texture or the cache.
        /// </summary>
        public static ulong getCost(int index)
        {
            // With rendering off, the texture data is never read and nothing is cached, so a
            // design costed after rendering is turned on is computed from scratch.
            if (CONFIG.rendering)
            {
                // Results are cached per design until loadShips creates a new cache.
                if (shipCost.ContainsKey(index))
                {
                    return shipCost[index];
                }
                // aiBots is indexed directly, so an unknown index throws KeyNotFoundException on a
                // cache miss; templates are not consulted.
                Texture2D bTex = aiBots[index];
                // One Color per pixel is read in full. A 64 by 64 bottom texture means 4096 module
                // lookups on the first call for that design.
                Color[] bots = new Color[bTex.Width * bTex.Height];
                bTex.GetData<Color>(bots);
                // The total accumulates here and is returned undivided.
                ulong avg = 0;
                for (int j = 0; j < bots.Length; j++)
                {
                    // The exact tile colour is looked up, so a rotated module must resolve under
                    // its rotated colour to be costed.
                    Module mod = TILEBAG.getModule(bots[j]);
                    if (mod != null)
                    {
                        // Costs are cast to ulong and summed, so a negative module cost would wrap
                        // around.
                        avg += (ulong)mod.cost;
                    }
                }
                // Worked example: three tiles costing 100, 250 and 50, with the rest resolving to
                // no module, store and return 400.
                shipCost[index] = avg;
                return avg;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Fills all static tables in one pass: design rows first, then the externally loaded
        /// profiles, then the spawn lists, the ShipBots map and the name table, and finally the
        /// computed scores. Later stages read what earlier ones wrote, so this order has to be
        /// kept. SCREEN_MANAGER's texture arrays must already hold every slot referenced below, or
        /// the indexing throws.
        /// </summary>
        public static void loadShips(List<Profile> externallyLoaded)
        {
            // Every table is replaced with a new instance here. Anything holding the old
            // dictionaries keeps stale data, and calling this again clears the shipCost cache.
            shipCost = new Dictionary<int, ulong>();
            shaderLayers = new Dictionary<int, int>();
            aiValues = new Dictionary<int, float>();
            aiComputedValues = new Dictionary<int, float>();
            aiTops = new Dictionary<int, Texture2D>();
            aiBots = new Dictionary<int, Texture2D>();
            aiNorms = new Dictionary<int, Texture2D>();
            aiSpecs = new Dictionary<int, Texture2D>();
            aiEmits = new Dictionary<int, Texture2D>();
            aiMissiles = new Dictionary<int, MissileType>();
            aiEmpty = new Dictionary<int, bool>();
            aiLoadouts = new Dictionary<int, TurretType[]>();
            // Designs 0 to 12 set no normal, specular or emissive maps, so they always fail the
            // layer check in makeEnemy and are replaced by design 33.
            aiValues[0] = 5.0f;
            aiTops[0] = SCREEN_MANAGER.ShipTops[0];
            aiBots[0] = SCREEN_MANAGER.ShipBots[0];
            aiEmpty[0] = false;
            // Designs 0 to 12 each give a value, a top, a bottom, an empty flag of false and a
            // loadout, which is enough for enemyOfValue to draw them.
            aiLoadouts[0] = new TurretType[] { TurretType.s_e_basicblaster, TurretType.t_e_blaster };

            aiValues[1] = 4.0f;
            aiTops[1] = SCREEN_MANAGER.ShipTops[1];
            aiBots[1] = SCREEN_MANAGER.ShipBots[1];
            aiEmpty[1] = false;
            aiLoadouts[1] = new TurretType[] { TurretType.t_e_blaster, TurretType.t_e_blaster};

            aiValues[2] = 7.0f;
            // Top and bottom slots are chosen independently for each design, so the design index,
            // ShipTops slot and ShipBots slot usually differ; here design 2 pairs ShipTops[5] with
            // ShipBots[3].
            aiTops[2] = SCREEN_MANAGER.ShipTops[5];
            aiBots[2] = SCREEN_MANAGER.ShipBots[3];
            aiEmpty[2] = false;
            aiLoadouts[2] = new TurretType[] { TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster };

            aiValues[3] = 9.0f;
            aiTops[3] = SCREEN_MANAGER.ShipTops[10];
            aiBots[3] = SCREEN_MANAGER.ShipBots[4];
            aiEmpty[3] = false;
            aiLoadouts[3] = new TurretType[] { TurretType.s_e_fastblaster, TurretType.s_e_fastblaster };


            // At 29, design 4 can be accepted by enemyOfValue from an empty total only when value
            // is at least 25, since 29 must not exceed value + 4.
            aiValues[4] = 29.0f;
            aiTops[4] = SCREEN_MANAGER.ShipTops[8];
            aiBots[4] = SCREEN_MANAGER.ShipBots[6];
            aiEmpty[4] = false;
            aiLoadouts[4] = new TurretType[] { TurretType.s_e_fastblaster, TurretType.s_e_fastblaster, TurretType.t_e_blaster, TurretType.t_e_blaster};

            aiValues[5] = 5.0f;
            aiTops[5] = SCREEN_MANAGER.ShipTops[3];
            aiBots[5] = SCREEN_MANAGER.ShipBots[7];
            aiEmpty[5] = false;
            aiLoadouts[5] = new TurretType[] { TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster };

            aiValues[6] = 15.0f;
            aiTops[6] = SCREEN_MANAGER.ShipTops[4];
            aiBots[6] = SCREEN_MANAGER.ShipBots[5];
            aiEmpty[6] = false;
            aiLoadouts[6] = new TurretType[] { TurretType.s_e_advancedblaster, TurretType.s_e_advancedblaster };

            aiValues[7] = 23.0f;
            aiTops[7] = SCREEN_MANAGER.ShipTops[6];
            aiBots[7] = SCREEN_MANAGER.ShipBots[8];
            aiEmpty[7] = false;
            aiLoadouts[7] = new TurretType[] { TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster};

            aiValues[8] = 19.0f;
            aiTops[8] = SCREEN_MANAGER.ShipTops[9];
            aiBots[8] = SCREEN_MANAGER.ShipBots[9];
            aiEmpty[8] = false;
            aiLoadouts[8] = new TurretType[] { TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster, TurretType.t_e_blaster };

            //Prisoner ships
            aiValues[9] = 4.0f;
            aiTops[9] = SCREEN_MANAGER.ShipTops[20];
            aiBots[9] = SCREEN_MANAGER.ShipBots[14];
            aiEmpty[9] = false;
            aiLoadouts[9] = new TurretType[] { TurretType.t_e_pulser, TurretType.t_e_pulser };

            aiValues[10] = 6.0f;
            // Designs 9 and 10 share ShipTops[20] but use different bottoms and turret counts.
            // Design 62 later reuses this top with ShipBots[13] and adds layer textures, a higher
            // value and another loadout.
            aiTops[10] = SCREEN_MANAGER.ShipTops[20];
            aiBots[10] = SCREEN_MANAGER.ShipBots[13];
            aiEmpty[10] = false;
            aiLoadouts[10] = new TurretType[] { TurretType.t_e_pulser, TurretType.t_e_pulser, TurretType.t_e_pulser, TurretType.t_e_pulser };

            aiValues[11] = 8.0f;
            aiTops[11] = SCREEN_MANAGER.ShipTops[19];
            aiBots[11] = SCREEN_MANAGER.ShipBots[12];
            aiEmpty[11] = false;
            aiLoadouts[11] = new TurretType[] { TurretType.s_e_basicblaster };

            // At 1.0, design 12 is one of the entries that ends up on validCheapEnemies.
            aiValues[12] = 1.0f;
            aiTops[12] = SCREEN_MANAGER.ShipTops[22];
            aiBots[12] = SCREEN_MANAGER.ShipBots[15];
            aiEmpty[12] = false;
            aiLoadouts[12] = new TurretType[] { TurretType.t_e_peashooter };

            // Designs 13 to 16 set no loadout, so makeEnemy gives them zero-length turret arrays
            // and the spawn scoring in loadShips passes over them.
            aiValues[13] = 10.0f;
            aiTops[13] = SCREEN_MANAGER.ShipTops[25];
            aiBots[13] = SCREEN_MANAGER.ShipBots[17];
            // Here shaderLayers is keyed by the ShipTops slot (25), not the design index (13), and
            // maps to the shader layer set used alongside it.
            shaderLayers[25] = 0;
            aiNorms[13] = SCREEN_MANAGER.ShipNorms[0];
            aiSpecs[13] = SCREEN_MANAGER.ShipSpecs[0];
            aiEmits[13] = SCREEN_MANAGER.ShipEmits[0];
            aiEmpty[13] = false;

            aiValues[14] = 10.0f;
            aiTops[14] = SCREEN_MANAGER.ShipTops[26];
            aiBots[14] = SCREEN_MANAGER.ShipBots[18];
            shaderLayers[26] = 1;
            aiNorms[14] = SCREEN_MANAGER.ShipNorms[1];
            aiSpecs[14] = SCREEN_MANAGER.ShipSpecs[1];
            aiEmits[14] = SCREEN_MANAGER.ShipEmits[1];
            aiEmpty[14] = false;

            aiValues[15] = 10.0f;
            aiTops[15] = SCREEN_MANAGER.ShipTops[27];
            aiBots[15] = SCREEN_MANAGER.ShipBots[19];
            shaderLayers[27] = 2;
            aiNorms[15] = SCREEN_MANAGER.ShipNorms[2];
            aiSpecs[15] = SCREEN_MANAGER.ShipSpecs[2];
            aiEmits[15] = SCREEN_MANAGER.ShipEmits[2];
            aiEmpty[15] = false;

            aiValues[16] = 10.0f;
            aiTops[16] = SCREEN_MANAGER.ShipTops[28];
            aiBots[16] = SCREEN_MANAGER.ShipBots[20];
            shaderLayers[28] = 3;
            aiNorms[16] = SCREEN_MANAGER.ShipNorms[3];
            aiSpecs[16] = SCREEN_MANAGER.ShipSpecs[3];
            aiEmits[16] = SCREEN_MANAGER.ShipEmits[3];
            aiEmpty[16] = false;

            aiValues[17] = 10.0f;
            aiTops[17] = SCREEN_MANAGER.ShipTops[29];
            aiBots[17] = SCREEN_MANAGER.ShipBots[21];
            shaderLayers[29] = 4;
            aiNorms[17] = SCREEN_MANAGER.ShipNorms[4];
            aiSpecs[17] = SCREEN_MANAGER.ShipSpecs[4];
            aiEmits[17] = SCREEN_MANAGER.ShipEmits[4];
            // Design 17 is the first in the table with both a loadout and, through
            // shaderLayers[17] set further down, a shaderLayers key equal to its own index, which
            // lets the spawn scoring consider it.
            aiLoadouts[17] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };
            aiEmpty[17] = false;

            aiValues[18] = 15.0f;
            aiTops[18] = SCREEN_MANAGER.ShipTops[32];
            aiBots[18] = SCREEN_MANAGER.ShipBots[22];
            aiNorms[18] = SCREEN_MANAGER.ShipNorms[7];
            aiSpecs[18] = SCREEN_MANAGER.ShipSpecs[7];
            aiEmits[18] = SCREEN_MANAGER.ShipEmits[7];
            aiEmpty[18] = false;
            aiLoadouts[18] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.s_b_220mmautocannon,
                                                TurretType.m_b_machinegun1, TurretType.t_b_150mmautocannon,
                                                TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon,
                                                TurretType.s_b_machinegun1, TurretType.s_b_220mmautocannon,
                                                TurretType.m_b_380mmautocannon, TurretType.t_b_machinegun1,
                                                TurretType.t_b_150mmautocannon, TurretType.t_b_150mmautocannon,
                                                TurretType.s_b_machinegun1, TurretType.s_b_220mmautocannon };

            // Design 19 has no loadout entry; with its value of 2.0 it still joins
            // validCheapEnemies, and makeEnemy builds it with no turrets.
            aiValues[19] = 2.0f;
            aiTops[19] = SCREEN_MANAGER.ShipTops[33];
            aiBots[19] = SCREEN_MANAGER.ShipBots[24];
            aiNorms[19] = SCREEN_MANAGER.ShipNorms[8];
            aiSpecs[19] = SCREEN_MANAGER.ShipSpecs[8];
            aiEmits[19] = SCREEN_MANAGER.ShipEmits[8];
            aiEmpty[19] = false;

            aiValues[20] = 2.0f;
            aiTops[20] = SCREEN_MANAGER.ShipTops[31];
            aiBots[20] = SCREEN_MANAGER.ShipBots[23];
            aiNorms[20] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[20] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[20] = SCREEN_MANAGER.ShipEmits[6];
            aiLoadouts[20] = new TurretType[] { TurretType.t_b_machinegun1 };
            aiEmpty[20] = false;

            aiValues[21] = 5.0f;
            aiTops[21] = SCREEN_MANAGER.ShipTops[36];
            aiBots[21] = SCREEN_MANAGER.ShipBots[25];
            aiNorms[21] = SCREEN_MANAGER.ShipNorms[11];
            aiSpecs[21] = SCREEN_MANAGER.ShipSpecs[11];
            aiEmits[21] = SCREEN_MANAGER.ShipEmits[11];
            aiEmpty[21] = false;

            // This block assigns further shaderLayers entries. Some keys, such as 13, 17 and 18,
            // are also design indices, and key 30 is assigned again below.
            shaderLayers[13] = 31;
            shaderLayers[17] = 27;
            shaderLayers[18] = 28;
            shaderLayers[44] = 5;
            shaderLayers[45] = 6;
            shaderLayers[35] = 10;
            shaderLayers[38] = 13;
            shaderLayers[39] = 14;
            shaderLayers[40] = 15;
            shaderLayers[41] = 16;
            shaderLayers[42] = 17;
            shaderLayers[46] = 18;
            shaderLayers[47] = 19;
            shaderLayers[48] = 20;
            shaderLayers[49] = 21;
            shaderLayers[50] = 7;
            shaderLayers[51] = 23;
            shaderLayers[52] = 24;
            shaderLayers[53] = 29;

            //enemy won't spawn in
            aiValues[9011] = 1.0f;
            aiTops[9011] = SCREEN_MANAGER.ShipTops[18];
            aiBots[9011] = SCREEN_MANAGER.ShipBots[11];
            // Flagged empty, design 9011 is left out of validEnemies and so cannot come from
            // enemyOfValue; it also has no loadout and no layer textures.
            aiEmpty[9011] = true;

            // Enemy skins
            int i = 22;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[33];
            aiBots[i] = SCREEN_MANAGER.ShipBots[28];
            // Key 33 here is a ShipTops slot, but it also equals the index of the fallback design,
            // so design 33 meets the shaderLayers test of the spawn scoring.
            shaderLayers[33] = 8;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[8];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[8];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[8];
            aiEmpty[i] = false;

            i = 23;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[30];
            aiBots[i] = SCREEN_MANAGER.ShipBots[36];

            shaderLayers[30] = 5;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[5];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[5];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[5];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_150mmautocannon, TurretType.t_b_150mmautocannon };

            i = 24;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[31];
            aiBots[i] = SCREEN_MANAGER.ShipBots[27];

            shaderLayers[31] = 6;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1, TurretType.s_b_machinegun1 };

            i = 25;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[32];
            aiBots[i] = SCREEN_MANAGER.ShipBots[35];
            shaderLayers[32] = 7;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[7];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[7];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[7];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 26;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[34];
            aiBots[i] = SCREEN_MANAGER.ShipBots[33];
            shaderLayers[34] = 9;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[9];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[9];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[9];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1,  TurretType.s_b_machinegun1,
                                               TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon };

            i = 27;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[37];
            aiBots[i] = SCREEN_MANAGER.ShipBots[34];
            shaderLayers[37] = 12;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[12];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[12];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[12];
            aiEmpty[i] = false;
            // Design 68 repeats this exact 17-entry loadout with a different bottom texture.
            aiLoadouts[i] = new TurretType[] { TurretType.l_b_railgun, TurretType.l_b_railgun,
                                               TurretType.m_b_cluster, TurretType.m_b_cluster,
                                               TurretType.m_b_cluster, TurretType.l_b_railgun,
                                               TurretType.l_b_railgun, TurretType.m_b_cluster,
                                               TurretType.m_b_cluster, TurretType.l_b_railgun,
                                               TurretType.l_b_railgun, TurretType.s_b_railrepeater,
                                               TurretType.s_b_railrepeater, TurretType.s_b_railrepeater,
                                               TurretType.s_b_railrepeater, TurretType.m_b_railgun,
                                               TurretType.m_b_railgun};

            i = 28;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[29];
            aiBots[i] = SCREEN_MANAGER.ShipBots[29];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[4];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[4];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[4];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_e_smallpulsebeam };

            i = 29;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[28];
            aiBots[i] = SCREEN_MANAGER.ShipBots[30];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[3];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[3];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[3];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1,  TurretType.t_b_machinegun1};

            i = 30;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[27];
            aiBots[i] = SCREEN_MANAGER.ShipBots[31];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[2];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[2];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[2];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.m_e_medpulsebeam, TurretType.m_e_medpulsebeam };

            i = 31;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[25];
            aiBots[i] = SCREEN_MANAGER.ShipBots[32];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[0];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[0];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[0];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_e_smallpulsebeam, TurretType.s_e_smallpulsebeam,
                                               TurretType.l_e_lrgpulsebeam, TurretType.l_e_lrgpulsebeam };

            i = 32;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[39];
            aiBots[i] = SCREEN_MANAGER.ShipBots[26];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[14];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[14];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[14];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_e_basicblaster, TurretType.s_e_basicblaster, TurretType.s_e_fastblaster,
                                               TurretType.s_e_fastblaster, TurretType.s_e_superheavyplasma };

            i = 33;
            // Design 33 is the fallback in both makeEnemy overloads, so changes to its textures or
            // loadout affect every design that fails the size check.
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[40];
            aiBots[i] = SCREEN_MANAGER.ShipBots[37];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[15];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[15];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[15];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1 };

            i = 34;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[41];
            aiBots[i] = SCREEN_MANAGER.ShipBots[38];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[16];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[16];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[16];
            // The missile entry holds the enum's default value, which differs from having no
            // entry: makeEnemy(int) then overwrites the ship's missile type with that default.
            aiMissiles[i] = default(MissileType);
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1 };

            i = 35;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[43];
            aiBots[i] = SCREEN_MANAGER.ShipBots[39];
            shaderLayers[43] = 8;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[8];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[8];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[8];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_65mmmassdriver };

            i = 36;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[44];
            aiBots[i] = SCREEN_MANAGER.ShipBots[40];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[5];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[5];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[5];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.s_b_65mmmassdriver, TurretType.s_b_65mmmassdriver };

            i = 37;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[45];
            aiBots[i] = SCREEN_MANAGER.ShipBots[41];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1, TurretType.s_b_machinegun1, TurretType.t_b_150mmautocannon, TurretType.t_b_150mmautocannon, TurretType.t_b_150mmautocannon, TurretType.s_b_machinegun1 };

            i = 38;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[14];
            aiBots[i] = SCREEN_MANAGER.ShipBots[25];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[11];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[11];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[11];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 39;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[36];
            aiBots[i] = SCREEN_MANAGER.ShipBots[43];
            shaderLayers[36] = 11;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[11];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[11];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[11];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.s_b_rocket, TurretType.s_b_rocket };

            i = 40;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[30];
            aiBots[i] = SCREEN_MANAGER.ShipBots[44];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[5];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[5];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[5];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.s_b_machinegun1 };

            i = 41;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[36];
            aiBots[i] = SCREEN_MANAGER.ShipBots[42];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[11];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[11];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[11];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 42;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[30];
            aiBots[i] = SCREEN_MANAGER.ShipBots[44];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[5];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[5];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[5];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.s_b_machinegun1 };

            i = 43;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[40];
            aiBots[i] = SCREEN_MANAGER.ShipBots[45];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[15];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[15];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[15];
            aiEmpty[i] = false;

            i = 44;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[35];
            aiBots[i] = SCREEN_MANAGER.ShipBots[46];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[10];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[10];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[10];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.m_b_380mmautocannon, TurretType.m_b_380mmautocannon,
                                               TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon };

            i = 45;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[46];
            aiBots[i] = SCREEN_MANAGER.ShipBots[47];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[18];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[18];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[18];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,TurretType.f_b_machinegun1,
                TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,TurretType.f_b_machinegun1 };

            i = 46;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[47];
            aiBots[i] = SCREEN_MANAGER.ShipBots[48];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[19];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[19];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[19];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1 };


            i = 47;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[48];
            aiBots[i] = SCREEN_MANAGER.ShipBots[49];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[20];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[20];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[20];
            aiEmpty[i] = false;

            i = 48;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[49];
            aiBots[i] = SCREEN_MANAGER.ShipBots[50];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[21];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[21];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[21];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 49;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[46];
            aiBots[i] = SCREEN_MANAGER.ShipBots[47];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[18];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[18];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[18];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,
                                               TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,
                                               TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,
                                               TurretType.f_b_machinegun1 };

            i = 50;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[47];
            aiBots[i] = SCREEN_MANAGER.ShipBots[48];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[19];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[19];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[19];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            // Design 51 pairs ShipTops[49] with ShipBots[7], which design 5 also uses. It is
            // flagged empty, so it stays out of the spawn lists and may be built without crew.
            i = 51;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[49];
            aiBots[i] = SCREEN_MANAGER.ShipBots[7];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[21];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[21];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[21];
            aiEmpty[i] = true;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 52;
            aiValues[i] = 15.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[34];
            aiBots[i] = SCREEN_MANAGER.ShipBots[54];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[9];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[9];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[9];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_rocket, TurretType.s_b_rocket, TurretType.s_b_rocket, TurretType.s_b_rocket };

            i = 53;
            aiValues[i] = 25.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[50];
            aiBots[i] = SCREEN_MANAGER.ShipBots[55];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[7];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[7];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[22];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1,  TurretType.t_b_machinegun1,
                                               TurretType.t_b_machinegun1,  TurretType.t_b_machinegun1,
                                               TurretType.t_b_machinegun1,  TurretType.t_b_machinegun1,
                                               TurretType.l_b_vulcancutthroat};
            i = 54;
            aiValues[i] = 15.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[45];
            aiBots[i] = SCREEN_MANAGER.ShipBots[56];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1, TurretType.s_b_machinegun1,
                                               TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon,
                                               TurretType.s_b_machinegun1, TurretType.s_b_machinegun1};
            i = 55;
            aiValues[i] = 10.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[44];
            aiBots[i] = SCREEN_MANAGER.ShipBots[57];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[5];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[5];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[5];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,
                                               TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,
                                               TurretType.s_b_220mmautocannon,TurretType.s_b_220mmautocannon};
            i = 56;
            aiValues[i] = 10.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[23];
            aiBots[i] = SCREEN_MANAGER.ShipBots[16];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[25];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[25];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[25];
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_220mmautocannon };
            aiEmpty[i] = false;

            i = 57;
            aiValues[i] = 10.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[23];
            aiBots[i] = SCREEN_MANAGER.ShipBots[16];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[25];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[25];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[25];
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1 };
            aiEmpty[i] = false;

            i = 58;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[24];
            aiBots[i] = SCREEN_MANAGER.ShipBots[17];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[26];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[26];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[26];
            aiLoadouts[i] = new TurretType[] { TurretType.l_b_620mmautocannon };
            aiEmpty[i] = false;

            i = 59;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[24];
            aiBots[i] = SCREEN_MANAGER.ShipBots[17];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[26];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[26];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[26];
            aiLoadouts[i] = new TurretType[] { TurretType.h_b_620mmautocannonx2 };
            aiEmpty[i] = false;

            i = 60;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[21];
            aiBots[i] = SCREEN_MANAGER.ShipBots[14];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[20];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[20];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[20];
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1 };
            aiEmpty[i] = false;

            i = 61;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[22];
            aiBots[i] = SCREEN_MANAGER.ShipBots[15];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[21];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[21];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[21];
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1,TurretType.f_b_machinegun1,
                                               TurretType.t_b_150mmautocannon, TurretType.t_b_150mmautocannon };
            aiEmpty[i] = false;

            i = 62;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[20];
            aiBots[i] = SCREEN_MANAGER.ShipBots[13];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[19];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[19];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[19];
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_rocket, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1} ;
            aiEmpty[i] = false;

            i = 63;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[19];
            aiBots[i] = SCREEN_MANAGER.ShipBots[12];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[18];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[18];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[18];
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1, TurretType.f_b_machinegun1 };
            aiEmpty[i] = false;

            i = 64;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[42];
            aiBots[i] = SCREEN_MANAGER.ShipBots[11];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[17];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[17];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[17];
            aiLoadouts[i] = new TurretType[] {TurretType.t_b_railrepeater, TurretType.t_b_railrepeater, TurretType.m_b_railgun, TurretType.m_b_railgun, TurretType.m_b_railarray, TurretType.m_b_railarray, TurretType.h_b_railgun, TurretType.h_b_railgun, TurretType.l_b_railgun, TurretType.l_b_railgun, TurretType.h_b_railgun, TurretType.h_b_railgun, TurretType.m_b_railarray, TurretType.m_b_railarray, TurretType.t_b_railrepeater, TurretType.t_b_railrepeater };
            aiEmpty[i] = false;

            i = 65;
            aiValues[i] = 4.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[18];
            aiBots[i] = SCREEN_MANAGER.ShipBots[10];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[28];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[28];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[28];
            aiLoadouts[i] = new TurretType[] {TurretType.f_b_machinegun1, TurretType.f_b_machinegun1};
            aiEmpty[i] = false;

            i = 66;
            aiValues[i] = 20.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[17];
            aiBots[i] = SCREEN_MANAGER.ShipBots[9];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[27];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[27];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[27];
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.t_b_machinegun1, TurretType.s_b_rocket, TurretType.s_b_rocket, TurretType.s_b_rocket, TurretType.s_b_rocket};
            aiEmpty[i] = false;

            i = 67;
            aiValues[i] = 1.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[16];
            aiBots[i] = SCREEN_MANAGER.ShipBots[8];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[7];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[7];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[7];
            // An empty array still counts as having a loadout. With aiEmpty true and value 1.0,
            // design 67 is kept off both spawn lists even though it is cheap.
            aiLoadouts[i] = new TurretType[] { };
            aiEmpty[i] = true;

            i = 68;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[37];
            aiBots[i] = SCREEN_MANAGER.ShipBots[62];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[12];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[12];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[12];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.l_b_railgun, TurretType.l_b_railgun,
                                               TurretType.m_b_cluster, TurretType.m_b_cluster,
                                               TurretType.m_b_cluster, TurretType.l_b_railgun,
                                               TurretType.l_b_railgun, TurretType.m_b_cluster,
                                               TurretType.m_b_cluster, TurretType.l_b_railgun,
                                               TurretType.l_b_railgun, TurretType.s_b_railrepeater,
                                               TurretType.s_b_railrepeater, TurretType.s_b_railrepeater,
                                               TurretType.s_b_railrepeater, TurretType.m_b_railgun,
                                               TurretType.m_b_railgun};
            i = 69;
            aiValues[i] = 1.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[31];
            aiBots[i] = SCREEN_MANAGER.ShipBots[63];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            aiLoadouts[i] = new TurretType[] { TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };
            aiEmpty[i] = false;

            i = 70;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[14];
            aiBots[i] = SCREEN_MANAGER.ShipBots[5];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[11];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[11];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[11];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.m_b_380mmautocannon, TurretType.m_b_380mmautocannon};

            i = 71;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[15];
            aiBots[i] = SCREEN_MANAGER.ShipBots[6];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[9];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[9];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[9];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_150mmrepeater1, TurretType.s_b_150mmrepeater1,
                                               TurretType.s_b_150mmrepeater1, TurretType.s_b_150mmrepeater1 };

            i = 72;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[12];
            aiBots[i] = SCREEN_MANAGER.ShipBots[3];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[30];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[30];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[30];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1, TurretType.s_b_machinegun1,
                                               TurretType.s_b_machinegun1, TurretType.s_b_machinegun1};
            i = 73;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[13];
            aiBots[i] = SCREEN_MANAGER.ShipBots[4];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[31];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[31];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[31];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon };

            i = 74;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[31];
            aiBots[i] = SCREEN_MANAGER.ShipBots[74];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            // Design 74 is flagged empty, so the makeEnemy overloads do not add a crew member if
            // its MicroCosm produces none.
            aiEmpty[i] = true;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_machinegun1, TurretType.s_b_machinegun1 };

            i = 75;
            aiValues[i] = 4.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[18];
            aiBots[i] = SCREEN_MANAGER.ShipBots[10];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[28];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[28];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[28];
            // A two-element array whose entries both have TurretType's default value, unlike the
            // empty loadouts used elsewhere.
            aiLoadouts[i] = new TurretType[2];
            aiEmpty[i] = true;

            i = 76;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[40];
            aiBots[i] = SCREEN_MANAGER.ShipBots[37];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[15];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[15];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[15];
            aiEmpty[i] = true;
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1, TurretType.f_b_machinegun1 };

            i = 77;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[54];
            aiBots[i] = SCREEN_MANAGER.ShipBots[79];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[32];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[32];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[32];
            aiEmpty[i] = false;
            // Design 77 has an empty loadout but still has an entry, so makeEnemy passes an empty
            // array to makeTurrets rather than taking the zero-length default.
            aiLoadouts[i] = new TurretType[] {};

            i = 78;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[11];
            aiBots[i] = SCREEN_MANAGER.ShipBots[80];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[33];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[33];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[33];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.h_b_620mmautocannonx2 };

            i = 79;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[10];
            aiBots[i] = SCREEN_MANAGER.ShipBots[2];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[34];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[34];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[34];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { };

            i = 80;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[9];
            aiBots[i] = SCREEN_MANAGER.ShipBots[1];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[35];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[35];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[35];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.l_b_620mmautocannon };

            i = 81;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[15];
            aiBots[i] = SCREEN_MANAGER.ShipBots[81];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[9];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[9];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[9];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {};


            i = 82;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[8];
            aiBots[i] = SCREEN_MANAGER.ShipBots[85];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[36];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[36];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[36];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_flak,TurretType.s_b_flak,
                                               TurretType.m_b_95mmmassdriver, TurretType.m_b_95mmmassdriver,
            TurretType.m_b_95mmmassdriver, TurretType.m_b_95mmmassdriver
            };

            i = 83;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[45];
            aiBots[i] = SCREEN_MANAGER.ShipBots[86];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[6];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[6];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[6];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_65mmmassdriver, TurretType.s_b_65mmmassdriver,
            TurretType.t_b_machinegun1, TurretType.t_b_machinegun1 };

            i = 84;
            aiValues[i] = 5.0f;
            // This design takes its layers from backdrop art instead of ship art, so those
            // textures must still match the bottom texture's size.
            aiTops[i] = SCREEN_MANAGER.BackdropArt[0][20];
            aiBots[i] = SCREEN_MANAGER.ShipBots[83];
            aiNorms[i] = SCREEN_MANAGER.BackdropBump[0][20];
            aiSpecs[i] = SCREEN_MANAGER.BackdropSpec[0][20];
            aiEmits[i] = SCREEN_MANAGER.BackdropEmit[0][20];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { };


            //87: dervish 
            i = 87;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[43];
            aiBots[i] = SCREEN_MANAGER.ShipBots[0];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[8];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[8];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[8];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { };
            // Design 87 is the only design here with a named missile type, which makeEnemy(int)
            // copies into the ship metadata.
            aiMissiles[i] = MissileType.mt_t_machinelaunchedhunter;

            //88: trapezohedron
            i = 88;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[55];
            aiBots[i] = SCREEN_MANAGER.ShipBots[87];
            // From here most newly used tops register a shaderLayers entry whose key is the
            // ShipTops slot and whose value matches the layer texture slot, for example
            // ShipTops[55] with layer 37 and ShipNorms[37].
            shaderLayers[55] = 37;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[37];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[37];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[37];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,
              TurretType.m_b_railgun,TurretType.m_b_railgun, TurretType.m_b_railgun,TurretType.m_b_railgun,
              TurretType.s_b_flak,TurretType.s_b_flak
            };

            //89: limitor
            i = 89;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[56];
            aiBots[i] = SCREEN_MANAGER.ShipBots[88];
            shaderLayers[56] = 38;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[38];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[38];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[38];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,
              TurretType.m_b_cluster,TurretType.m_b_cluster,
              TurretType.m_b_graviton,TurretType.m_b_graviton,
              TurretType.l_b_bola
            };


            //90: parergon
            i = 90;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[57];
            aiBots[i] = SCREEN_MANAGER.ShipBots[89];
            shaderLayers[57] = 39;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[39];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[39];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[39];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {};

            //91: Grael
            i = 91;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[58];
            aiBots[i] = SCREEN_MANAGER.ShipBots[90];
            shaderLayers[58] = 40;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[40];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[40];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[40];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster,
              TurretType.l_b_cluster,TurretType.l_b_cluster,TurretType.l_b_cluster,TurretType.l_b_cluster
            };

            //92: gnomon
            i = 92;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[59];
            aiBots[i] = SCREEN_MANAGER.ShipBots[91];
            shaderLayers[59] = 41;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[41];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[41];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[41];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,
              TurretType.l_b_vortex,TurretType.l_b_vortex ,TurretType.l_b_vortex,TurretType.l_b_vortex,TurretType.l_b_vortex,
              TurretType.l_b_vortex,
              TurretType.m_b_cluster, TurretType.m_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster
            };

            //93: Foothold
            i = 93;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[60];
            aiBots[i] = SCREEN_MANAGER.ShipBots[92];
            shaderLayers[60] = 42;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[42];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[42];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[42];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.s_b_cluster,TurretType.s_b_cluster,
                TurretType.m_b_cluster,TurretType.l_b_vortex,
                TurretType.m_b_cluster,
                TurretType.s_b_cluster, TurretType.s_b_cluster
            };

            //94: carillion
            i = 94;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[61];
            aiBots[i] = SCREEN_MANAGER.ShipBots[93];
            shaderLayers[61] = 43;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[43];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[43];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[43];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.m_b_cluster, TurretType.m_b_cluster,
              TurretType.s_b_cluster, TurretType.s_b_cluster
            };

            //95: sabot
            i = 95;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[63];
            aiBots[i] = SCREEN_MANAGER.ShipBots[95];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[40];
            // Specular and emissive maps come from GameArt slots here, not from the ship layer
            // arrays.
            aiSpecs[i] = SCREEN_MANAGER.GameArt[133];
            aiEmits[i] = SCREEN_MANAGER.GameArt[132];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.m_b_flak, TurretType.s_b_flak, TurretType.l_b_vulcancutthroat, TurretType.s_b_flak,
              TurretType.l_b_vulcancutthroat,TurretType.s_b_flak, TurretType.l_b_vulcancutthroat
            };

            //96 rhythm section
            i = 96;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[64];
            aiBots[i] = SCREEN_MANAGER.ShipBots[95];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[40];
            // Design 96 shares ShipBots[95], ShipNorms[40] and the GameArt emissive slot with
            // design 95, but takes a different GameArt slot for its specular map.
            aiSpecs[i] = SCREEN_MANAGER.GameArt[134];
            aiEmits[i] = SCREEN_MANAGER.GameArt[132];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {};

            //97 opera
            i = 97;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[65];
            aiBots[i] = SCREEN_MANAGER.ShipBots[96];
            shaderLayers[65] = 45;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[45];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[45];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[45];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.t_b_railrepeater,TurretType.t_b_railrepeater,
              TurretType.m_b_cluster, TurretType.m_b_cluster,
              TurretType.l_b_vortex,TurretType.l_b_vortex,TurretType.l_b_vortex,
              TurretType.l_b_vortex,TurretType.l_b_vortex,TurretType.l_b_vortex,
              TurretType.h_b_vortex,
              TurretType.s_b_cluster, TurretType.s_b_cluster, TurretType.s_b_cluster,
              TurretType.s_b_cluster
            };

            //98: fano
            i = 98;
            aiValues[i] = 8.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[46];
            aiBots[i] = SCREEN_MANAGER.ShipBots[97];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[18];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[18];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[18];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
              TurretType.s_b_220mmautocannon, TurretType.s_b_220mmautocannon
            };

            // 99: veiled warehouse
            i = 99;
            aiValues[i] = 4.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[18];
            aiBots[i] = SCREEN_MANAGER.ShipBots[98];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[28];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[28];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[28];
            aiLoadouts[i] = new TurretType[] { TurretType.f_b_machinegun1 };
            aiEmpty[i] = false;


            //100: tempest
            i = 100;
            aiValues[i] = 5f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[10];
            aiBots[i] = SCREEN_MANAGER.ShipBots[99];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[34];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[34];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[34];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
                TurretType.s_b_railgun,TurretType.s_b_railgun
            };

            //101: perilence
            i = 101;
            aiValues[i] = 5f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[66];
            aiBots[i] = SCREEN_MANAGER.ShipBots[100];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[46];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[46];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[46];
            aiEmpty[i] = false;

            aiLoadouts[i] = new TurretType[] {
              TurretType.m_b_flak, TurretType.m_b_flak, TurretType.h_b_hellbore, TurretType.l_b_vulcancutthroat,
              TurretType.l_b_vulcancutthroat, TurretType.h_b_hellbore, TurretType.h_b_hellhammer,
              TurretType.h_b_hellhammer, TurretType.m_b_flak, TurretType.m_b_flak
            };

            //102: frozen web
            i = 102;
            aiValues[i] = 5f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[23];
            aiBots[i] = SCREEN_MANAGER.ShipBots[101];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[25];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[25];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[25];
            // Design 102 has no loadout entry and is flagged empty, so it gets a zero-length
            // turret array and can be built uncrewed.
            aiEmpty[i] = true;

            //103: hornet
            i = 103;
            aiValues[i] = 5f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[37];
            aiBots[i] = SCREEN_MANAGER.ShipBots[102];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[12];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[12];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[12];
            aiEmpty[i] = true;
            aiLoadouts[i] = new TurretType[] {TurretType.s_b_flak, TurretType.s_b_flak, TurretType.s_b_flak,
                TurretType.s_b_flak, TurretType.h_b_620mmautocannonx2, TurretType.h_b_620mmautocannonx2,
            TurretType.s_b_flak, TurretType.s_b_flak, TurretType.h_b_620mmautocannonx2, TurretType.h_b_620mmautocannonx2,
            TurretType.s_b_flak,TurretType.s_b_flak, TurretType.s_b_flak, TurretType.s_b_flak};

            //104: cupboard
            i = 104;
            aiValues[i] = 10f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[23];
            aiBots[i] = SCREEN_MANAGER.ShipBots[16];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[25];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[25];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[25];
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_toygun };
            aiEmpty[i] = false;

            //105: portcullis
            i = 105;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[62];
            aiBots[i] = SCREEN_MANAGER.ShipBots[94];
            shaderLayers[62] = 44;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[44];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[44];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[44];
            aiEmpty[i] = false;

            aiLoadouts[i] = new TurretType[]{ TurretType.m_b_cluster,TurretType.m_b_cluster,
                TurretType.m_b_cluster,TurretType.m_b_cluster, TurretType.h_b_vortex,TurretType.h_b_vortex,
                TurretType.h_b_vortex,TurretType.h_b_vortex, TurretType.h_b_vortex,TurretType.h_b_vortex,
            TurretType.s_b_cluster,TurretType.s_b_cluster,TurretType.m_b_cluster, TurretType.m_b_cluster,
            TurretType.m_b_cluster,TurretType.m_b_cluster};

            //106: carousel
            i = 106;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[67];
            aiBots[i] = SCREEN_MANAGER.ShipBots[103];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[40];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[40];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[40];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[]{ TurretType.m_b_cluster,TurretType.m_b_cluster,
                TurretType.s_b_cluster,TurretType.s_b_cluster, TurretType.l_b_railgun,TurretType.l_b_railgun,
                TurretType.l_b_railgun,TurretType.l_b_railgun};
            //107: extabilishing
            i = 107;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[58];
            aiBots[i] = SCREEN_MANAGER.ShipBots[104];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[40];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[40];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[40];
            aiEmpty[i] = false;

            aiLoadouts[i] = new TurretType[]{ TurretType.m_b_cluster,TurretType.m_b_cluster,
                TurretType.s_b_cluster,TurretType.s_b_cluster, TurretType.l_b_cluster,TurretType.l_b_cluster,
                TurretType.l_b_cluster,TurretType.l_b_cluster};

            //108 sphaerolite
            i = 108;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[68];
            aiBots[i] = SCREEN_MANAGER.ShipBots[105];
            shaderLayers[68] = 47;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[47];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[47];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[47];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[]{ TurretType.s_b_cluster,TurretType.s_b_cluster,
                TurretType.l_b_cluster,TurretType.l_b_cluster, TurretType.s_b_cluster,TurretType.s_b_cluster

            };

            //109 steatopygia
            i = 109;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[69];
            aiBots[i] = SCREEN_MANAGER.ShipBots[106];
            shaderLayers[69] = 48;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[48];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[48];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[48];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[]{ TurretType.s_b_cluster,TurretType.s_b_cluster,TurretType.s_b_cluster,
                TurretType.s_b_cluster};

            //110 granite way
            i = 110;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[15];
            aiBots[i] = SCREEN_MANAGER.ShipBots[108];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[9];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[9];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[9];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { };

            //111 mineralscape
            i = 111;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[70];
            aiBots[i] = SCREEN_MANAGER.ShipBots[109];
            shaderLayers[70] = 49;
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[49];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[49];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[49];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[]{ TurretType.m_b_cluster,TurretType.m_b_cluster,TurretType.m_b_cluster,
                TurretType.m_b_cluster,TurretType.m_b_cluster, TurretType.m_b_cluster,TurretType.h_b_railgun,
                TurretType.h_b_railgun,TurretType.h_b_railgun,TurretType.h_b_railgun
            };
            //112 candescence
            i = 112;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.BackdropArt[0][15];
            aiBots[i] = SCREEN_MANAGER.ShipBots[70];
            aiNorms[i] = SCREEN_MANAGER.BackdropBump[0][15];
            aiSpecs[i] = SCREEN_MANAGER.BackdropSpec[0][15];
            aiEmits[i] = SCREEN_MANAGER.BackdropEmit[0][15];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { };

            //113 apocrine
            i = 113;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[71];
            aiBots[i] = SCREEN_MANAGER.ShipBots[110];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[42];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[42];
            // Emissive slots stop tracking the normal and specular slots here: design 113 uses
            // ShipEmits[50] with ShipNorms[42], and from design 115 on the emissive slot is one
            // higher, so each table's slot must be checked on its own when adding a design.
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[50];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_e_t2pulse,TurretType.s_e_t2pulse,TurretType.m_e_t2pulse,
                TurretType.m_e_t2pulse,TurretType.s_e_t2pulse,TurretType.s_e_t2pulse};

            //114 hypermutable
            i = 114;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[68];
            // Repeats the key-68 assignment from design 108 with the same value, so the order of
            // the two has no effect.
            shaderLayers[68] = 47;
            aiBots[i] = SCREEN_MANAGER.ShipBots[111];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[47];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[47];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[47];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.l_e_t2pulse,TurretType.l_e_t2pulse,TurretType.l_e_t2pulse,
                TurretType.l_e_t2pulse,TurretType.l_e_t2pulse,TurretType.l_e_t2pulse,TurretType.s_b_cluster,
                TurretType.s_b_cluster,TurretType.l_e_t2pulse,TurretType.l_e_t2pulse,TurretType.s_b_cluster,
                TurretType.s_b_cluster};

            //115 supernacula
            i = 115;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[72];
            aiBots[i] = SCREEN_MANAGER.ShipBots[112];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[50];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[50];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[51];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.s_b_seismic,TurretType.s_b_seismic,TurretType.s_b_seismic,
                TurretType.s_b_seismic,TurretType.t_b_railrepeater,TurretType.t_b_railrepeater};

            //116 torturite
            i = 116;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[73];
            aiBots[i] = SCREEN_MANAGER.ShipBots[113];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[51];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[51];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[52];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] { TurretType.m_b_seismic,TurretType.m_b_seismic,TurretType.m_b_seismic,
                TurretType.m_b_seismic,TurretType.m_b_seismic,TurretType.m_b_seismic,TurretType.s_b_railrepeater,
                TurretType.s_b_railrepeater,TurretType.s_b_railrepeater,TurretType.s_b_railrepeater};

            // 117  Boson
            i = 117;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[74];
            aiBots[i] = SCREEN_MANAGER.ShipBots[114];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[52];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[52];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[53];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {TurretType.s_b_cluster,TurretType.s_b_cluster,
                TurretType.s_b_cluster,TurretType.s_b_cluster};

            // 118  quarzian
            i = 118;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[75];
            aiBots[i] = SCREEN_MANAGER.ShipBots[115];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[53];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[53];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[54];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {TurretType.s_b_railarray,TurretType.s_b_railarray,TurretType.l_b_vortex,
                TurretType.l_b_vortex,TurretType.s_b_railarray ,TurretType.s_b_railarray};

            // 119   Belmulch
            i = 119;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[76];
            aiBots[i] = SCREEN_MANAGER.ShipBots[116];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[54];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[54];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[55];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {TurretType.m_b_cluster,TurretType.m_b_cluster,TurretType.m_b_cluster,
                TurretType.m_b_cluster,TurretType.m_b_cluster,TurretType.m_b_cluster,TurretType.h_b_vortex2,
                TurretType.h_b_vortex2,TurretType.h_b_vortex2,TurretType.h_b_vortex2};

            // 120 Strata
            i = 120;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[77];
            aiBots[i] = SCREEN_MANAGER.ShipBots[117];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[55];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[55];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[56];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {TurretType.l_e_striplaser,TurretType.l_e_striplaser,TurretType.t_b_am_machinegun,
                TurretType.t_b_am_machinegun,TurretType.l_e_striplaser,TurretType.l_e_striplaser,TurretType.l_e_striplaser,
                TurretType.l_e_striplaser,TurretType.m_b_railarray,TurretType.m_b_railarray,TurretType.l_b_2x_am_canon,
                TurretType.l_b_2x_am_canon,TurretType.m_b_railarray,TurretType.m_b_railarray};

            // 121  TeknAlcia
            i = 121;
            aiValues[i] = 5.0f;
            aiTops[i] = SCREEN_MANAGER.ShipTops[78];
            aiBots[i] = SCREEN_MANAGER.ShipBots[118];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[56];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[56];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[57];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {TurretType.l_b_2x_am_canon,TurretType.l_b_2x_am_canon,TurretType.l_b_2x_am_canon,
                TurretType.l_b_2x_am_canon,TurretType.l_b_2x_am_canon,TurretType.l_b_2x_am_canon,TurretType.h_b_aegis,
                TurretType.h_b_am_artillery ,TurretType.h_b_am_artillery ,TurretType.h_b_am_artillery ,TurretType.h_b_am_artillery};


            // 122  Convergence
            i = 122;
            aiValues[i] = 5.0f;
            // Design 122 reuses the top, bottom and layer textures of design 78 with a different
            // single-turret loadout.
            aiTops[i] = SCREEN_MANAGER.ShipTops[11];
            aiBots[i] = SCREEN_MANAGER.ShipBots[80];
            aiNorms[i] = SCREEN_MANAGER.ShipNorms[33];
            aiSpecs[i] = SCREEN_MANAGER.ShipSpecs[33];
            aiEmits[i] = SCREEN_MANAGER.ShipEmits[33];
            aiEmpty[i] = false;
            aiLoadouts[i] = new TurretType[] {
            TurretType.sh_b_quarkArtillery}; 

            // Externally loaded profiles get consecutive indices from 90012 up, in list order.
            // Their values, textures and turrets come straight from the profile, and they are
            // always marked non-empty.
            for (i = 90012; i < 90012 + externallyLoaded.Count; i++)
            {
                // External profiles supply no normal, specular or emissive textures, so makeEnemy
                // finds them missing and substitutes design 33, while makeShip(int, byte) builds
                // them without that check.
                aiValues[i] = externallyLoaded[i - 90012].value;
                aiTops[i] = externallyLoaded[i - 90012].top;
                aiBots[i] = externallyLoaded[i - 90012].bot;
                aiEmpty[i] = false;
                // The profile's own turret array is stored rather than a copy, so a change made
                // through either reference is seen through both.
                aiLoadouts[i] = externallyLoaded[i - 90012].turrets;
            }
            // Both lists are rebuilt from aiEmpty, so only designs flagged non-empty can spawn
            // through enemyOfValue. That excludes 9011, 51, 67, 74, 75, 76, 102 and 103. Every key
            // in aiEmpty must also have an aiValues entry, or the value lookup below throws.
            validEnemies = new List<int>();
            validCheapEnemies = new List<int>();
            foreach (int m in aiEmpty.Keys)
            {
                if (!aiEmpty[m])
                {
                    validEnemies.Add(m);
                    // The cutoff of 4 matches the remaining-value threshold in enemyOfValue.
                    // Changing one without the other lets the final cheap pick overshoot value +
                    // 4.
                    if (aiValues[m] < 4)
                    {
                        validCheapEnemies.Add(m);
                    }
                }
            }


                // bestMatchBot maps a key to a ShipBots slot for the entries listed. Keys not
                // listed have no entry, so indexing them throws.
                bestMatchBot = new Dictionary<int, int>();
            //non-enemies
            //0-26ish
            bestMatchBot[0] = 0;
            bestMatchBot[1] = 1;
            bestMatchBot[5] = 3;//test entry Average ship
            bestMatchBot[10] = 4;//test entry Average ship
            bestMatchBot[8] = 6;//test Disposable Soldiers
            bestMatchBot[3] = 7;//test Disposable Soldiers
            bestMatchBot[4] = 5;//test entry Pirate ship
            bestMatchBot[6] = 8;//test Robotic Arms Trader
            //objectives
            bestMatchBot[9] = 9;//Prisioner pods
                                //enemies
            bestMatchBot[20] = 14;//red breaker
            bestMatchBot[19] = 12;//white dragon
            bestMatchBot[23] = 15;//silver thunder

            // Names are keyed by exact hash string. Add throws on a duplicate key, so every key in
            // this list must be unique, although the names may repeat.
            shipNameDic = new Dictionary<string, string>();
            // Lookups match only the exact string in the same letter case, since the dictionary
            // uses the default string comparer.
            shipNameDic.Add("EB48EFBCA76D4D533D222C611ECC1D16", "Wayfarer");
            shipNameDic.Add("A6C2580651DF7BD8BB0F1FD44FEB3061", "Exile");
            shipNameDic.Add("CB36DAE747C1D986EFE817A2AEE4915A", "Wanderer");
            shipNameDic.Add("B2CB2CFA851B18EF13D1D6B0B4082719", "Nomad");
            shipNameDic.Add("B91F54AAF2C386CA08F2AA1820DF2B86", "Hauler");
            shipNameDic.Add("46D3A42F14F9A449D39EE84008D0FD4F", "Runner");
            shipNameDic.Add("F925AAEB55495CEA25B993E2792040AB", "Courier");
            shipNameDic.Add("798C89680A020C60674A358772C3EA3A", "Dagger");
            shipNameDic.Add("7FB4B3D1E9BE0E4AD6977F6893A3620D", "Messager");
            shipNameDic.Add("5A19B52E5232C940E34ABB9140A1EA1B", "Courier");
            shipNameDic.Add("142F0CB17DBB1A9FCF9CDC909B6F262A", "Glaive");
            shipNameDic.Add("FF8664DAD4E97446AD82A293BC016C91", "Broadsword");
            shipNameDic.Add("15E0AEB00AE6E86693DC7AC16AEB7C2A", "Emissary");
            shipNameDic.Add("E40B7F21976B37F814238970FB341B3C", "Avorsus");
            shipNameDic.Add("6A458785DF8DAE431E097A8D7630161F", "Stilleto");
            shipNameDic.Add("335A548BA21AD1BF249F68D3D93C9E25", "Sling");
            shipNameDic.Add("684F8D182F2B798F18F4A51A68176132", "Runner R");
            shipNameDic.Add("CA15A9B4273BF7B420A44ADB94A7162D", "Messager R");
            shipNameDic.Add("57F8335478038831F504ABEC6B4F6794", "Courier R");
            shipNameDic.Add("04E905D14C5FBABB615A735EF5FBF576", "Dagger");
            shipNameDic.Add("DF21AF6A8FBE83FBF34A1D5AF4535D7D", "Rapier");
            shipNameDic.Add("F7403591E0C6CAB32811F3D8E9C29438", "Vulture");
            shipNameDic.Add("FD74ACA70898E61C19856E0DE03F6A3E", "Welder");
            shipNameDic.Add("1B705699E2631A49BD8E98C3CAC532AA", "Pilgrim");
            shipNameDic.Add("4F2F5D0E6E2CCDF5EBDC98F9A1641D8F", "Dragonfly");
            shipNameDic.Add("6DF8DB4DB629AF700FBE1BCD8A8F173A", "Hauler R");
            shipNameDic.Add("1FFDF48BF039EFD7CED694B694360D7B", "turretS");
            shipNameDic.Add("61622F1433D4F338CEFC0D65B4BDBF90", "turretL");
            shipNameDic.Add("969BE8742EDE79FD2A49D7FA42FC71A1", "Pilgrim R");
            shipNameDic.Add("7E165E56406410320C458140881E909C", "Dragonfly R");
            shipNameDic.Add("A7A13FA0CD29C384C6780AF5AA568346", "Welder R");
            shipNameDic.Add("2A492ABF3E1E25CF56ECA5A133FDC19C", "Vulture R");
            shipNameDic.Add("801A293BC27C9A8082830D3B4FBA2D15", "Claymore");
            shipNameDic.Add("49ABA63540BDB1B63EF36C73F30500D8", "Rat");
            shipNameDic.Add("999E474FB7A20C8D574E29F4529B3270", "Boulder");
            shipNameDic.Add("DD4F66ADC2183CB4F4D665A00FFC6959", "Dragonfly T");
            shipNameDic.Add("F6782E6E30000E28DACB78565EE16F21", "Glaive");
            shipNameDic.Add("A29ACDCA3847C0211983F3840239F3F0", "Hammer");
            shipNameDic.Add("D6256C3F72FB56B8BC20FC2F3BE4AFDA", "Eagle");
            shipNameDic.Add("DDEB7C68D306C348053541013481A36A", "InterdictTop");
            shipNameDic.Add("860E3F214FB95BE1420AF9FE16061008", "TurretL2");
            shipNameDic.Add("C4741D910FCED5F87CE19180D40604C5", "spysatTop");
            shipNameDic.Add("1AE7862FE14439F50F8F4BC36E316687", "turretT2MedTop");
            shipNameDic.Add("C0D5D0ACACA895F68DA2D5D4D94B4004", "Everett");
            shipNameDic.Add("216C6F5AD37EED53BACE14EAF06CA9CC", "shop_pcTop");
            shipNameDic.Add("A9AD339BEF4D14D7B9282412BD05B7D5", "Rapier");
            shipNameDic.Add("F5E8037CE78FF1540F800DC8167220C8", "Rapier B");
            shipNameDic.Add("D947A78CFDEBFC0E240F47A2176BA952", "Claymore B");
            shipNameDic.Add("EC3EEAACEF865FCE8D7817D30C17FCC0", "Arbalest");
            shipNameDic.Add("64C176D10E5FB02331DE53D5DF83D4FB", "Inquisitor");
            shipNameDic.Add("6D1F44CCFCFE65BC6A70034B2EF4027F", "Exorcist");
            shipNameDic.Add("CFDFD1A0C52047ABED2F3BFEB723467E", "Longbow");
            shipNameDic.Add("858938EC2672BBC07E9A6182CCD356F3", "Arbalest w");
            shipNameDic.Add("795134BA0026ED80937FF4E17D7A42D3", "Arbalest w");
            shipNameDic.Add("AE246483B23F3A269AF442C1F7E9D563", "Inquisitor mk.II");
            shipNameDic.Add("9F34809FDD28355223672F46545530ED", "Torment");
            shipNameDic.Add("3523457BF3B00D861061EFE43F9BE8B5", "Seraphim");
            shipNameDic.Add("D22CDFC01A384DDBA2071A3F1336D395", "Arbalest D");
            shipNameDic.Add("44562F74107CAEAC15ABCD35769EC768", "Pike");
            shipNameDic.Add("DA9AB59E6273E59AF1923A38CB6EB86F", "Spear");
            shipNameDic.Add("F56253DD37E43115E463B6952E140A6C", "Halberd");
            // This running minimum is updated in the loop below.
            float assumedMinimumComputedValue = 100000000000000000000f;
            // Only aiBots keys are visited, so a design that had a top but no bottom texture would
            // never be scored.
            foreach (int index in aiBots.Keys)
            {
                // A design enters the spawn ranking only if all of these hold: it has a non-null
                // bottom and top texture, a shaderLayers entry under its own design index, a
                // loadout entry, and an aiEmpty flag of false. Above, shaderLayers is mostly keyed
                // by ShipTops slot (for example 25 goes with ShipTops[25]), so the key tested here
                // does not always mean the same thing as in those blocks.
                if (aiBots[index] != null && aiTops.ContainsKey(index) && aiTops[index] != null && shaderLayers.ContainsKey(index) && aiLoadouts.ContainsKey(index) && aiEmpty.ContainsKey(index) && !aiEmpty[index])
                {
                    Texture2D bTex = aiBots[index];
                    // These pixels are read directly from the texture; the getCost cache is
                    // neither read nor filled here.
                    Color[] botD = new Color[bTex.Width * bTex.Height];
                    aiBots[index].GetData<Color>(botD);
                    bool hasEngine = false;
                    // The first tile whose module is an Engine is enough. Designs with no engine
                    // tile are skipped and never get a computed value.
                    foreach (Color c in botD)
                    {
                        Module m = TILEBAG.getModule(c);
                        // A null module means the colour maps to no module and is passed over.
                        if (m != null && m.type == ModuleType.Engine)
                        {
                            hasEngine = true;
                            break;
                        }
                    }
                    if (!hasEngine)
                    {
                        continue;
                    }
                    // If no module counts toward the tech average, 0 divided by 0 gives NaN and
                    // the score becomes NaN. float.CompareTo orders NaN below every number, so
                    // such a design would sort first in allSpawnableDesigns.
                    float averageTechLevel = assessTechTierScore(botD);
                    ulong totalVolume = checkMass(botD);
                    // The score grows with both size and tech. For example, an average tier of 1.5
                    // and a volume of 201 give 1.5 * 201 * 4 + 201 = 1407. A design made of tier-1
                    // modules only scores its bare volume.
                    float candidateValue = (averageTechLevel * totalVolume * 4f) + totalVolume;
                    if (candidateValue < assumedMinimumComputedValue)
                    {
                        assumedMinimumComputedValue = candidateValue;
                    }
                    // aiComputedValues was replaced at the start of loadShips, so only scores from
                    // this call are present.
                    aiComputedValues[index] = candidateValue;
                }
            }
            // The sort is ascending, so allSpawnableDesigns runs from the lowest score to the
            // highest. List.Sort is not stable, so designs with equal scores can come out in any
            // order.
            List<KeyValuePair<int, float>> sortedSpawners = aiComputedValues.ToList();
            sortedSpawners.Sort(delegate (KeyValuePair<int, float> pair1, KeyValuePair<int, float> pair2)
            {
                // Worked order: scores 1407, 201 and 603 come out as 201, 603 and 1407.
                return pair1.Value.CompareTo(pair2.Value);
            });
            // This array holds only the designs that passed the filter above, not every key in
            // aiBots.
            allSpawnableDesigns = new int[sortedSpawners.Count];
            for (i = 0; i < sortedSpawners.Count; i++)
            {
                // Only the keys are kept; the scores stay reachable through aiComputedValues.
                allSpawnableDesigns[i] = sortedSpawners[i].Key;
            }
        }

        /// <summary>
        /// Supplies the size term of the spawn score from the bottom-texture pixels.
        /// </summary>
        private static ulong checkMass(Color[] botD)
        {
            // Volume starts at 1 and adds 2 for each tile that is not pure black and has nonzero
            // alpha. For example, 100 such tiles give 201. A design with no such tiles still
            // yields 1.
            ulong returnVal = 1;
            // The loop visits every pixel once, so volume grows linearly with the tile count: a
            // full 64 by 64 texture of coloured opaque tiles gives 1 + 2 * 4096 = 8193.
            for (int x = 0; x < botD.Length; x++)
            {
                // Pure black tiles count as empty whatever their alpha. Coloured tiles count only
                // if alpha is above zero.
                if (botD[x].R != 0 || botD[x].G != 0 || botD[x].B != 0)
                {
                    if (botD[x].A > 0)
                    {
                        returnVal += 2;
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns average extra tier per counted module. Tier 1 adds 0, tier 2 adds 1 (but
        /// conduits add 0), tier 3 adds 2, tier 4 adds 3, and launchers add 1 more. For example,
        /// one tier-3 launcher and one tier-1 module give (2 + 1 + 0) / 2 = 1.5.
        /// </summary>
        private static float assessTechTierScore(Color[] botD)
        {
            float totalModules = 0;
            float currentAccruedTiers = 0;
            for (int x = 0; x < botD.Length; x++)
            {
                // Only pure black is skipped and alpha is not checked, so a coloured tile with
                // zero alpha adds to the tech average even though checkMass leaves it out of the
                // volume.
                if (botD[x].R != 0 || botD[x].G != 0 || botD[x].B != 0)
                {
                    // The base-rotation lookup is used here, unlike the module lookup in getCost.
                    // Rotated variants of a module therefore score the same as the unrotated one.
                    Module mod = TILEBAG.getBaseRotationModule(botD[x]);
                    // Structure modules count toward neither the sum nor the module count, so hull
                    // size does not dilute the average.
                    if (mod != null && mod.type != ModuleType.structure)
                    {
                        // Modules with a tech level outside 1 to 4 are not counted in
                        // totalModules. A launcher among them still adds its extra 1 to the
                        // accrued tiers.
                        switch (mod.techLevel)
                        {
                            // Tier-1 modules raise the module count but add nothing to the sum, so
                            // they pull the average toward zero.
                            case 1:
                                totalModules += 1;
                                currentAccruedTiers += 0;
                                break;
                            // Tier-2 conduits still count toward the module total, so they lower
                            // the average instead of being ignored like structure.
                            case 2:
                                if (mod.type == ModuleType.conduit)
                                {
                                    totalModules += 1;
                                    currentAccruedTiers += 0;
                                }
                                else
                                {
                                    totalModules += 1;
                                    currentAccruedTiers += 1;
                                }
                                break;
                            case 3:
                                totalModules += 1;
                                currentAccruedTiers += 2;
                                break;
                            case 4:
                                totalModules += 1;
                                currentAccruedTiers += 3;
                                break;
                        }
                        // Worked example: a tier-2 conduit, a tier-2 non-conduit and a tier-4
                        // launcher give (0 + 1 + 3 + 1) / 3 = 5/3, about 1.67.
                        if (mod.type == ModuleType.launcher)
                        {
                            currentAccruedTiers += 1;
                        }
                    }
                }
            }
            // Float division, so a design with no counted modules gives a non-finite result
            // instead of an exception.
            return currentAccruedTiers / totalModules;
        }

        /// <summary>
        /// Returns the stored display name for a known key. Otherwise it returns the first three
        /// characters of the key, and Substring throws for keys shorter than three characters.
        /// </summary>
        public static string GetName(string md5)
        {
            // A null argument makes ContainsKey throw ArgumentNullException before the fallback is
            // reached.
            if (shipNameDic.ContainsKey(md5))
            {
                return shipNameDic[md5];
            }

            // A key missing from the table, for example ABCDEF, is shown as ABC, so two unknown
            // keys that share their first three characters get the same name.
            return md5.Substring(0, 3);
        }
    }
}
