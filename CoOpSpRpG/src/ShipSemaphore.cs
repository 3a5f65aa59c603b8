/*
 * Routes per-ship events between three sides, the client, the server and the microcosm, through
 * concurrent queues. Each publish, ignite or explosion method is named for the side an event comes
 * from, and enqueues it onto the queues of the other sides. The server-bound sprite, shard and
 * explosion queues exist only after makeNet, and every isNet branch relies on that call. Sprite
 * updates are compressed and given a users count equal to the number of queues they were placed
 * on. Module activations and animation states go into shared collections that are not split by
 * side.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class ShipSemaphore
    {
        /// <summary>
        /// Stays null until makeNet creates it, and makeNet checks it for null to skip repeat
        /// calls.
        /// </summary>
        public ConcurrentQueue<SpriteUpdate> toServer;
        public ConcurrentQueue<SpriteUpdate> toClient;
        public ConcurrentQueue<SpriteUpdate> toMicroCosm;

        public ConcurrentQueue<UInt32> fireToServer;
        public ConcurrentQueue<UInt32> fireToClient;
        public ConcurrentQueue<UInt32> fireToMicroCosm;
        public ConcurrentQueue<UInt32> fireRemovedToServer;
        public ConcurrentQueue<UInt32> fireRemovedToClient;
        public ConcurrentQueue<UInt32> fireRemovedToMicroCosm;

        public ConcurrentQueue<ModuleActivationUpdate> activations = new ConcurrentQueue<ModuleActivationUpdate>();

        /// <summary>
        /// Null until makeNet, so it is only written to inside isNet branches.
        /// </summary>
        public ConcurrentQueue<ExplosionMessage> explosionToServer;
        public ConcurrentQueue<ExplosionMessage> explosionToClient;
        public ConcurrentQueue<ExplosionMessage> explosionToMicroCosm;

        /// <summary>
        /// shardToServer, on the next line, is also null until makeNet, unlike shardToClient, which
        /// the constructor creates.
        /// </summary>
        public ConcurrentQueue<ShipBreakUpdate> shardToClient;
        public ConcurrentQueue<ShipBreakUpdate> shardToServer;

        public ConcurrentDictionary<Int32, Boolean> animStates = new ConcurrentDictionary<Int32, Boolean>();

        //this bool will be set if this ship.net was created.
        public Boolean isNet;
        public Boolean weightShiftedC;
        public Boolean weightShiftedS;

        public Vector2 origin;
        /// <summary>
        /// Creates every queue except toServer, shardToServer and explosionToServer, which only
        /// makeNet adds; fireToServer is built here, so it can be filled without makeNet.
        /// </summary>
        public ShipSemaphore()
        {
            toClient = new ConcurrentQueue<SpriteUpdate>();
            toMicroCosm = new ConcurrentQueue<SpriteUpdate>();
            fireToServer = new ConcurrentQueue<uint>();
            fireToClient = new ConcurrentQueue<uint>();
            fireToMicroCosm = new ConcurrentQueue<uint>();
            fireRemovedToServer = new ConcurrentQueue<uint>();
            fireRemovedToClient = new ConcurrentQueue<uint>();
            fireRemovedToMicroCosm = new ConcurrentQueue<uint>();
            shardToClient = new ConcurrentQueue<ShipBreakUpdate>();
            explosionToClient = new ConcurrentQueue<ExplosionMessage>();
            explosionToMicroCosm = new ConcurrentQueue<ExplosionMessage>();

        }

        public void flush()
        {

        }

        /// <summary>
        /// The early return keeps a second call from replacing queues that may already hold
        /// updates. Any isNet branch needs this to have run first, because it writes to queues made
        /// here.
        /// </summary>
        public void makeNet()
        {
            if (toServer != null)
            {
                return;
            }

            toServer = new ConcurrentQueue<SpriteUpdate>();
            shardToServer = new ConcurrentQueue<ShipBreakUpdate>();
            explosionToServer = new ConcurrentQueue<ExplosionMessage>();
            isNet = true;
        }
        /// <summary>
        /// Only bundles the module, crew and target point into one update and queues it for
        /// whichever side drains activations.
        /// </summary>
        public void activate(Activateable mod, CoOpSpRpG.Crew source, Vector2 spot)
        {
            ModuleActivationUpdate toAdd = new ModuleActivationUpdate();
            toAdd.module = mod;
            toAdd.crew = source;
            toAdd.target = spot;
            activations.Enqueue(toAdd);
        }
        /// <summary>
        /// Local shards always go to the client, and go to the server as well once the ship is
        /// networked.
        /// </summary>
        public void publishShard(ShipBreakUpdate update)
        {
            shardToClient.Enqueue(update);
            if (isNet)
            {
                shardToServer.Enqueue(update);
            }
        }
        /// <summary>
        /// Only the client queue is fed, so a shard that came from the server is not queued back
        /// toward it.
        /// </summary>
        public void publishShardFromServer(ShipBreakUpdate update)
        {
            shardToClient.Enqueue(update);
        }
        /// <summary>
        /// Users is set after compress and counts the queues the update is put on. For example,
        /// with isNet false it goes only to the microcosm, so users is 1; when networked it also
        /// goes to the server, so users is 2.
        /// </summary>
        public void publishClient(SpriteUpdate update)
        {
            update.compress();
            update.users = 1;
            if (isNet)
            {
                update.users = 2;
                toServer.Enqueue(update);
            }
            toMicroCosm.Enqueue(update);
        }

        /// <summary>
        /// Fire ids from the client skip fireToClient and reach the microcosm, plus the server when
        /// networked.
        /// </summary>
        public void igniteClient(UInt32 update)
        {
            if (isNet)
            {
                fireToServer.Enqueue(update);
            }
            fireToMicroCosm.Enqueue(update);
        }

        public void igniteRemovedClient(UInt32 update)
        {
            if (isNet)
            {
                fireRemovedToServer.Enqueue(update);
            }
            fireRemovedToMicroCosm.Enqueue(update);
        }

        public void publishServer(SpriteUpdate update)
        {
            update.compress();
            // Server updates go to both the client and the microcosm, so the count is 2; they are
            // not sent back to the server.
            update.users = 2;
            toClient.Enqueue(update);
            toMicroCosm.Enqueue(update);
        }

        /// <summary>
        /// Server-side fire ids go to the client and the microcosm and never back to the server.
        /// </summary>
        public void igniteServer(UInt32 update)
        {
            fireToClient.Enqueue(update);
            fireToMicroCosm.Enqueue(update);
        }

        public void igniteRemovedServer(UInt32 update)
        {
            fireRemovedToClient.Enqueue(update);
            fireRemovedToMicroCosm.Enqueue(update);
        }

        public void publishCosm(SpriteUpdate update)
        {
            update.compress();
            update.users = 1;
            if (isNet)
            {
                update.users = 2;
                toServer.Enqueue(update);
            }
            toClient.Enqueue(update);
        }

        /// <summary>
        /// Same destinations as igniteServer.
        /// </summary>
        public void igniteRemote(UInt32 update)
        {
            fireToClient.Enqueue(update);
            fireToMicroCosm.Enqueue(update);
        }

        public void igniteRemovedRemote(UInt32 update)
        {
            fireRemovedToClient.Enqueue(update);
            fireRemovedToMicroCosm.Enqueue(update);
        }

        /// <summary>
        /// Microcosm fire ids go to the client, and to the server only when networked.
        /// </summary>
        public void igniteCosm(UInt32 update)
        {
            fireToClient.Enqueue(update);
            if (isNet)
            {
                fireToServer.Enqueue(update);
            }
        }

        public void igniteRemovedCosm(UInt32 update)
        {
            fireRemovedToClient.Enqueue(update);
            if (isNet)
            {
                fireRemovedToServer.Enqueue(update);
            }
        }

        /// <summary>
        /// Unlike serverExplosion, this leaves out explosionToMicroCosm, the queue for the side the
        /// explosion came from.
        /// </summary>
        public void cosmExplosion(ExplosionMessage expl)
        {
            explosionToClient.Enqueue(expl);
            if (isNet)
            {
                explosionToServer.Enqueue(expl);
            }
        }

        /// <summary>
        /// Feeds the client and the microcosm, and explosionToServer as well when isNet is set.
        /// </summary>
        public void serverExplosion(ExplosionMessage expl)
        {
            explosionToClient.Enqueue(expl);
            explosionToMicroCosm.Enqueue(expl);
            if (isNet)
            {
                explosionToServer.Enqueue(expl);
            }
        }

    }
}
