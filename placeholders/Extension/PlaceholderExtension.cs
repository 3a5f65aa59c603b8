// Placeholder sector content, not the game's own: the game's sector art, backdrops and terrain
// generators came as an extension that is not in the repository. This extension registers, for
// every key colour that GridRegion.generateKey paints on the sector map, a generator of blank
// sectors (no terrain, no points of interest), and gives the new game's start sector (280,-200)
// the points its start and first tutorial (Tutorial2) read: "introspawn" at the origin, where
// LoadingWorldScreen places the player's ship, facing up (-Y); "waypoint_1" and "waypoint_2" at
// (0,-1500) and (0,-3000), straight ahead (the start ship has no thruster to turn with), for the
// two location stages; three "badguyspawn" points beyond them, (-2500,-4500), (0,-5500) and
// (2500,-4500), where stages 8 and 10 spawn the attackers; and "pest" at (1500,1000), behind the
// start, where the setup places a ship.
// The market sector (315,-184) that TimeToGoShopping points at holds an "econ_trade_2" trade hub
// and, a short flight from it, an "econ_mall_2" mall (WorldDatabase.makeEconomyStations builds both
// stations). A map data file (Extensions/315_-184.png, one pixel of a preloaded key colour) has the
// market sector generated with the new world, so its stations, icons and economy nodes are there
// from the start.
// The player's home sector (316,-183), where the home base lies at (-40000,40000), holds the two
// derelict stations that DerelictFactionRev2.generateGridStations builds for phase 1's quests: a
// "start_asteroid" mine 6000 east of the base, the station FirstFlightQuest sends the player to,
// and, 50000 east of the base (beyond a ship's scan range of it and of the mine), a dungeon
// station "station_r1_a_#v" with an "ambush_1_#v" point on it, which gives the dungeon its
// centre; the dungeon wakes as a ship's scan range reaches it and ExploreForVat points there.
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace PlaceholderExtension
{
    public class PlaceholderExtensionLoader : ExtensionLoader
    {
        public void load(Dictionary<Color, BackdropExt> backdrops, Dictionary<string, TextureBatch> sectorTextures, Dictionary<Color, TerrainGenerator> sectorGenerators, Dictionary<Color, LightSettings> lightSettings, Dictionary<Color, LightShaftSettings> lightShaftSettings, Dictionary<Color, string[]> audioSettings, List<Color> preloadRequired, Dictionary<Color, IconBatch> mapIcons, Dictionary<Color, string> iconTechniques, List<string> mapDataIncludes, Dictionary<string, POEIcon> interestIcons, Dictionary<Color, BackdropInfo> backdropInfo)
        {
            BlankSectorGenerator generator = new BlankSectorGenerator();
            List<Color> keys = new List<Color> { Color.Black, Color.Yellow, new Color(0, 17, 33), new Color(0, 34, 65), new Color(0, 68, 130),
                new Color(117, 9, 0), new Color(128, 100, 35), new Color(130, 160, 0), new Color(180, 180, 180), new Color(233, 17, 0),
                new Color(255, 200, 70), new Color(45, 45, 45), new Color(90, 90, 90) };
            // (38, 127, B): B is one of GridRegion.pickB's bases plus 0 to 4.
            foreach (int b in new int[] { 0, 20, 30, 40, 50, 60 })
                for (int i = 0; i < 5; i++)
                    keys.Add(new Color(38, 127, b + i));
            foreach (Color key in keys)
                sectorGenerators[key] = generator;
            preloadRequired.Add(new Color(90, 90, 90));
            mapDataIncludes.Add(Path.Combine(Directory.GetCurrentDirectory(), "Extensions", "315_-184.png"));
            // The map icons of the market sector's stations (MenuArt 225 source).
            foreach (string name in new string[] { "econ_trade_2", "econ_mall_2" })
                interestIcons[name] = new POEIcon { artSource = new Rectangle(0, 0, 64, 64), sensorVisible = true };
        }
    }

    public class BlankSectorGenerator : TerrainGenerator
    {
        public SectorTerrainList generate(byte generationFlags, float noiseSample, int gridX, int gridY)
        {
            SectorTerrainList terrain = new SectorTerrainList(0);
            terrain.uniqueSources = new List<string>();
            if (gridX == 280 && gridY == -200)
                terrain.addPointsOInterest(new Vector2[] { Vector2.Zero, new Vector2(0, -1500), new Vector2(0, -3000),
                    new Vector2(-2500, -4500), new Vector2(0, -5500), new Vector2(2500, -4500), new Vector2(1500, 1000) },
                    new string[] { "introspawn", "waypoint_1", "waypoint_2", "badguyspawn", "badguyspawn", "badguyspawn", "pest" });
            if (gridX == 315 && gridY == -184)
                terrain.addPointsOInterest(new Vector2[] { new Vector2(80000, 80000), new Vector2(75000, 80000) }, new string[] { "econ_trade_2", "econ_mall_2" });
            if (gridX == 316 && gridY == -183)
                terrain.addPointsOInterest(new Vector2[] { new Vector2(-34000, 40000), new Vector2(10000, 40000), new Vector2(10000, 40000) },
                    new string[] { "start_asteroid", "station_r1_a_#v", "ambush_1_#v" });
            return terrain;
        }
    }
}
