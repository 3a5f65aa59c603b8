/*
 * Spawns monsters at a point in its cosm on a timer. configure moves spawnPoint from
 * module-relative to cosm pixel coordinates, and animate calls spawn each time spawnFreq elapses.
 * spawn adds a monster unless one already sits on the point, with spawnType choosing between
 * repeated and one-time spawning.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
        public class MonsterSpawner : Module
        {
           public Vector2 spawnPoint;
           /// <summary>
           /// 0 spawns repeatedly and 1 spawns once; other values spawn nothing. The value is also
           /// passed to the Monster constructor.
           /// </summary>
           public int spawnType;
           public float spawnFreq;
           float spawnTimer;

           /// <summary>
           /// Set only after a successful spawn, so a blocked one-time spawn is retried on later
           /// ticks.
           /// </summary>
           bool spawnedOnce; //used for the one-time spawn type... 

           public MonsterSpawner(ModTile[] list)
            {
                type = ModuleType.monster_spawner;
                tiles = list; 
                foreach(ModTile t in tiles){
                    t.owner = this; 
                }
            }
            public MonsterSpawner(){
                type = ModuleType.monster_spawner;
            }
            public void configure()
            {
               
                // Adds the location cell in pixels, 16 per cell; running configure again would
                // shift the point a second time.
                spawnPoint = spawnPoint + new Vector2(location % cosm.width * 16,location / cosm.width * 16);
            }

            public void spawn()
            {
                switch (spawnType)
                {
                    case 0://constant spawn one spawn point
                        {
                            bool pass = true;
                            foreach (Monster m in cosm.monsters)
                            {
                                // A monster closer than 2 to the point blocks this tick's spawn;
                                // once the spawned monster moves away, the next tick can spawn
                                // another.
                                if (Vector2.Distance(m.position, spawnPoint) < 2)
                                {
                                    pass = false;
                                }
                            }
                            if (pass == true)
                            {
                                Monster mnstr = new Monster(spawnType);
                                mnstr.position = spawnPoint;
                                mnstr.spawned = true;
                                cosm.monsters.Add(mnstr);
                            }
                        }
                        break;

                    case 1://one time spawn
                        if (spawnedOnce == false)
                        {
                            bool pass = true;
                            foreach (Monster m in cosm.monsters)
                            {
                                // The one-time case uses a tighter radius of 0.5.
                                if (Vector2.Distance(m.position, spawnPoint) < .5)
                                {
                                    pass = false;
                                }
                            }
                            if (pass == true)
                            {
                                Monster mnstr = new Monster(spawnType);
                                mnstr.position = spawnPoint;
                                mnstr.spawned = true;
                                cosm.monsters.Add(mnstr);
                                spawnedOnce = true;
                            }
                        }
                        break;
                }
            }
            
            public override void animate(float elapsed)
            {
                // A spawnFreq of 0 or less disables spawning. Example: with spawnFreq 5, spawn
                // runs on the first frame the total exceeds 5, and the reset discards any
                // overshoot.
                if (spawnFreq > 0)
                {
                    spawnTimer += elapsed;
                    if (spawnTimer > spawnFreq)
                    {
                        spawnTimer = 0;
                        spawn();
                    }
                }
            }
        }
}
