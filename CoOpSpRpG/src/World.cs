using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// The world the player explores. On its own it is a single-session world (test arenas and
    /// debug sessions): every grid shows defaultBackdrop and the only session is the current one.
    /// WorldRev3 adds the database-backed galaxy. It holds what all worlds share: the seed, the
    /// factions, the economy, the gauntlet and the unique id supply.
    /// </summary>
    public class World
    {
        public float seed;
        public List<FactionControllerRev2> factions = new List<FactionControllerRev2>();
        public Economy economy = new Economy();
        public PlanetGauntlet gauntlet;
        public Color defaultBackdrop = new Color(0, 0, 0, 0);

        /// <summary>
        /// The last id handed out fresh; ids free for reuse wait in availableIDs, and ids of actors
        /// that left the world wait in returnedIDs.
        /// </summary>
        public ulong lastID = 0;
        public ConcurrentQueue<ulong> availableIDs = new ConcurrentQueue<ulong>();
        public ConcurrentQueue<ulong> returnedIDs = new ConcurrentQueue<ulong>();

        public World()
        {
        }

        /// <summary>
        /// Reuses a free id first, then a returned one, else counts up. Zero is never handed out.
        /// </summary>
        public ulong getUID()
        {
            lock (this)
            {
                ulong id;
                if (availableIDs.TryDequeue(out id) || returnedIDs.TryDequeue(out id))
                    return id;
                lastID++;
                if (lastID == 0)
                    lastID++;
                return lastID;
            }
        }

        public virtual void update(float elapsed)
        {
        }

        public virtual void asyncUpdate(float elapsed)
        {
        }

        public virtual void draw(SpriteBatch batch)
        {
        }

        public virtual void shutdown()
        {
        }

        public virtual void loadGame()
        {
        }

        public virtual void triggerPlayerSpawn()
        {
        }

        public virtual void globalPlaceShip(Ship s)
        {
        }

        public virtual Puppet spawnActor(WorldActor s)
        {
            return null;
        }

        public virtual void requestBackup(WorldActor w)
        {
        }

        public virtual void requestBackup(Ship s)
        {
        }

        public virtual void returnShip(Ship s)
        {
            returnedIDs.Enqueue(s.id);
        }

        public virtual void returnShip(Puppet s)
        {
            returnedIDs.Enqueue(s.id);
        }

        public virtual void purgeStationData(ulong id)
        {
        }

        /// <summary>
        /// A single-session world has only the current session.
        /// </summary>
        public virtual BattleSession getSession(Point p)
        {
            return PLAYER.currentSession;
        }

        public virtual Color getBackdropKey(Point p)
        {
            return defaultBackdrop;
        }

        /// <summary>
        /// The per-grid noise sample, on the same scale as the one terrain is generated with.
        /// </summary>
        public float getNoise(Point p)
        {
            return (float)NOISE.GetNoise(p.X * 0.1, p.Y * 0.1, seed);
        }

        public virtual List<POEIcon> getIcons(Point grid)
        {
            return null;
        }

        public virtual void setIcons(Point grid, List<POEIcon> c)
        {
        }

        private Point lastSector;

        /// <summary>
        /// Makes the session the one being played: its lighting and post processing are set up
        /// from the world.
        /// </summary>
        public void enterSession(BattleSession session)
        {
            getSessionObjects(session, lastSector);
            lastSector = session.grid;
        }

        public virtual void getSessionObjects(BattleSession session, Point oldSector)
        {
            applySessionLight(session);
        }

        /// <summary>
        /// Lights the session and the post processing from the backdrop of its grid, falling back
        /// to the default bloom when the backdrop defines none.
        /// </summary>
        public void applySessionLight(BattleSession session)
        {
            Color key = getBackdropKey(session.grid);
            LightSettings a = BACKDROP.getLightSettings(key);
            session.fogColor = a.fogColor;
            session.lightColor = a.lightColor;
            session.ambLightColor = a.ambLightColor;
            session.lightIntensity = a.lightIntensity;
            if (SCREEN_MANAGER.postProcessing != null)
            {
                if (a.bloomSettings != null)
                    SCREEN_MANAGER.postProcessing.Settings = a.bloomSettings;
                else
                    SCREEN_MANAGER.postProcessing.Settings = BACKDROP.defaultLight.bloomSettings;
                SCREEN_MANAGER.postProcessing.ShaftSettings = BACKDROP.getLightShaftSettings(key);
            }
        }

        /// <summary>
        /// Generates the terrain of the session's grid from the backdrop key's generator and places
        /// it in the session, without the database. Returns null when the key has no generator.
        /// </summary>
        public SectorTerrainList getSimpleSessionTerrain(BattleSession session, Color key)
        {
            TerrainGenerator generator = BACKDROP.getGenerator(key);
            if (generator == null)
                return null;
            SectorTerrainList terrain = generator.generate(key.A, getNoise(session.grid), session.grid.X, session.grid.Y);
            terrain.grid = session.grid;
            session.terrainInfo = terrain;
            foreach (string s in terrain.uniqueSources)
            {
                if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                    BACKDROP.sectorArt[s].load();
            }
            session.terrainBatches = terrain.textureIndex.Length;
            for (int q = 0; q < terrain.textureIndex.Length; q++)
            {
                TextureBatch batch = BACKDROP.sectorArt[terrain.textureSources[q]];
                int index = terrain.textureIndex[q];
                Texture2D bump = batch.assetBumps != null ? batch.assetBumps[index] : null;
                Texture2D spec = batch.assetSpecs != null ? batch.assetSpecs[index] : null;
                Texture2D emit = batch.assetEmits != null ? batch.assetEmits[index] : null;
                foreach (TerrainItemTeplate it in terrain.items[q])
                {
                    session.terrain.Add(new SpaceTerrain(terrain.textureSources[q], batch.assetDifs[index], bump, spec, emit, batch.assetCollides[index], it.position, it.rotation, batch.assetRadius[index], batch.assetDiggable[index], batch.assetChunks[index], q));
                }
            }
            session.pointsOfInterest = terrain.interestPoints;
            session.valuesOfInterest = terrain.interestValues;
            return terrain;
        }
    }
}
