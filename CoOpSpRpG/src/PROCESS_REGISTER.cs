/*
 * Schedules simulation of MicroCosms. The main thread's update drives a state machine, a pool of
 * worker threads updates cosms taken from concurrent queues, and a separate world thread runs the
 * world, map and flow-field updates. Registered cosms cycle through waiting, active and finished:
 * parallelUpdateAll dispatches every waiting cosm with the time gathered since the last dispatch,
 * and workers move each one to finished. Once all are back, finishAll returns survivors to waiting
 * and retires dead or removal-marked ones. The player cosm (realtime) stays out of that cycle and
 * is updated on the main thread when watched, or as a single worker job otherwise. A switch to an
 * already registered player cosm waits in transition until that cosm comes back from a pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{ 
    //all processing for the C# Movement, Physics, AI, Scripting Layers of the game affecting any MicroCosm passes through here
    //handles registration of Processes
    //all procs are updated on thread(s) after calling this.parallelUpdateAll()
    //if a "transition" cosm is chosen, the existing player cosm is finished updating and made waiting while the new cosm becomes the player cosm
    public static class PROCESS_REGISTER
    {
        /// <summary>
        /// While this is set, currentCosm returns it instead of the player cosm, the setter ignores
        /// every assignment, and realtimeUpdate does nothing.
        /// </summary>
        public static MicroCosm multi_cosm = null;
        public static FlowField flowField = new FlowField();

        public static bool autoSaveSuggested = false;
        public static bool quickSaveSuggested = false;
        private static System.Threading.Thread worldThread;
        const float minimumUpdateDuration = .02f;



        /// <summary>
        /// Id of the ship of the last non-null cosm that the currentCosm setter switched to.
        /// </summary>
        static ulong lastId = 0;
        public static MicroCosm currentCosm 
        { 
            get 
            {
                if (multi_cosm != null)
                    return multi_cosm;
                return realtime;
            }
            // Setting null parks the player cosm in waiting, so it joins the next worker pass. A
            // cosm not yet in all is registered and takes over at once. A cosm already in all may
            // be out on a worker, so it is only stored in transition and swapped in later.
            set
            {
                if (multi_cosm != null) return;
                if (value == null)
                {
                    if(realtime != null)
                        waiting.Enqueue(realtime);
                    realtime = null;
                }
                else if (value != realtime)
                {
                    if (value.ship != null)
                        lastId = value.ship.id;

                    if (!all.Contains(value))
                    {
                        all.Add(value);
                        //If we had an old player avatar's current cosm, put it in the waiting queue for threaded update
                        if (realtime != null)
                            waiting.Enqueue(realtime);

                        //set the new player's current cosm, this may not be anything at initialization
                        realtime = value;
                        realtime.alive = true;
                        // Clearing here stops an older pending swap from replacing this new player
                        // cosm when that older cosm comes back.
                        transition = null;
                    }
                    else
                    {
                        //other wise we need to place this in a much later position
                        transition = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Registered cosm waiting to become the player cosm. While it is non-null, an unwatched
        /// player cosm is not sent out again, and finishAll or pauseTransitionCheck completes the
        /// swap when the cosm leaves a queue.
        /// </summary>
        public static MicroCosm transition = null;

        public static UNavigationRev2 mapScreen = null;

        /// <summary>
        /// New cosms waiting to be registered. initStuff drains it in the running and paused
        /// states, while the saving state shuts them down instead.
        /// </summary>
        public static ConcurrentQueue<MicroCosm> initQueue = new ConcurrentQueue<MicroCosm>();

        /// <summary>
        /// Removal requests are drained into toMurder at the top of update, and each cosm is
        /// enqueued on murderCompleted once it has been handled: saved and unregistered, or simply
        /// dropped in the stopped state.
        /// </summary>
        public static ConcurrentQueue<MicroCosm> murderRequested = new ConcurrentQueue<MicroCosm>();
        public static ConcurrentQueue<MicroCosm> murderCompleted = new ConcurrentQueue<MicroCosm>();
        /// <summary>
        /// Pending removals, used only on the main thread and compared against each cosm as it
        /// leaves a queue.
        /// </summary>
        static List<MicroCosm> toMurder = new List<MicroCosm>();

        /// <summary>
        /// Keeps the worker and world threads looping; makeThreadsGo starts new threads only while
        /// it is false.
        /// </summary>
        static bool alive = false;
        
        static List<Thread> workers = new List<Thread>();
        static GameState state = GameState.stopped;
        /// <summary>
        /// The player's cosm. It is in all but is never in waiting, active or finished while it
        /// holds this role.
        /// </summary>
        static MicroCosm realtime = null;
        /// <summary>
        /// Every registered cosm, including the player cosm. Membership decides whether the
        /// currentCosm setter registers or defers, and whether finishMurders saves a cosm before
        /// reporting it.
        /// </summary>
        static List<MicroCosm> all = new List<MicroCosm>();
        /// <summary>
        /// waiting holds cosms between passes, active holds cosms dispatched but not yet picked up
        /// by a worker, and finished holds cosms a worker has updated.
        /// </summary>
        static ConcurrentQueue<MicroCosm> waiting = new ConcurrentQueue<MicroCosm>();
        static ConcurrentQueue<MicroCosm> active = new ConcurrentQueue<MicroCosm>();
        static ConcurrentQueue<MicroCosm> finished = new ConcurrentQueue<MicroCosm>();

        //JOBS BEING RUN ON MULTIPLE THREADS - FOREVER
        static ConcurrentQueue<MicroCosm> realJobs = new ConcurrentQueue<MicroCosm>();
        /// <summary>
        /// realJobs carries the player cosm out to a worker and realReturn brings it back.
        /// outForUpdate keeps at most one trip in flight.
        /// </summary>
        static ConcurrentQueue<MicroCosm> realReturn = new ConcurrentQueue<MicroCosm>();

        /// <summary>
        /// Number of cosms from the last dispatch not yet taken back out of finished. Every dequeue
        /// from finished decrements it, and pauseTransitionCheck increments it again for each cosm
        /// it puts back.
        /// </summary>
        static int processingCount = 0;
        static bool updating = false;

        public static void handleInit(MicroCosm cosm)
        {
            initQueue.Enqueue(cosm);
        }
        /// <summary>
        /// True once the whole pass is back, for example 4 dispatched with 4 in finished. With
        /// nothing dispatched the count is 0, so the first running update dispatches at once.
        /// </summary>
        static bool syncTime()
        {
            return finished.Count >= processingCount;
        }
        /// <summary>
        /// Same test, used where the caller needs every pool cosm off the workers before touching
        /// cosms or toMurder.
        /// </summary>
        static bool syncSafe()
        {
            return finished.Count >= processingCount;
        }
        /// <summary>
        /// Selects the player cosm's update path: on the main thread every frame when true, as a
        /// worker job otherwise.
        /// </summary>
        public static bool watched = false;
        /// <summary>
        /// Time step given to every cosm in a worker pass; it is fixed at dispatch.
        /// </summary>
        static float passElapsed = 0;
        /// <summary>
        /// Time step for the current player-cosm job: the frame's elapsed time plus whatever
        /// accumulated while the previous job was out.
        /// </summary>
        static float realElapsed = 0;
        /// <summary>
        /// Time gathered since the last dispatch, so a pass that takes several frames still
        /// advances cosms by the full span.
        /// </summary>
        static float timeAccumulator = 0;

        /// <summary>
        /// Frames skipped while the player cosm's job was still out, folded into the next job's
        /// step.
        /// </summary>
        static float realtimeAccumulator = 0;
        /// <summary>
        /// Called once per frame on the main thread. Removal requests are collected first so every
        /// state branch sees them.
        /// </summary>
        public static void update(float elapsed)
        {
            MicroCosm todelete;
            while (murderRequested.TryDequeue(out todelete))
            {
                toMurder.Add(todelete);
            }


            switch (state)
            {
                case GameState.stopped:
                    //destory queues
                    MicroCosm item = null;
                    while (waiting.TryDequeue(out item)) ;
                    while (finished.TryDequeue(out item)) ;
                    // Resetting the count makes syncTime true at once after the next start.
                    processingCount = 0;
                    foreach(var cosm in toMurder)
                    {
                        murderCompleted.Enqueue(cosm);
                    }
                    toMurder.Clear();
                    break;
                case GameState.running:
                    realtimeUpdate(elapsed);
                    // Cosms registered here land in waiting and join the next dispatch.
                    initStuff();
                    // For example, a pass lasting three frames of 0.016 seconds leaves 0.048 for
                    // the next dispatch.
                    timeAccumulator += elapsed;
                    // Nothing is dispatched until every cosm of the previous pass is back, so at
                    // most one pass is in flight.
                    if (syncTime())
                    {
                        performSyncAll();
                        
                    }
                    break;
                case GameState.paused:
                    initStuff();
                    // A paused game does no updates; it only finishes pending swaps and removals.
                    if (transition != null || toMurder.Count > 0)
                    {
                        pauseTransitionCheck();
                        // Removals that no queue holds are finished only once no worker holds a
                        // pool cosm.
                        if (syncSafe())
                            finishMurders();
                    }
                    break;
                case GameState.saving:
                    //update everything that was dead but still has data, then murder the loose ends
                    MicroCosm check = null;
                    while (initQueue.TryDequeue(out check))
                    {
                        saveDataShutdown(check);
                    }
                    while (waiting.TryDequeue(out check))
                    {
                        saveDataShutdown(check);
                    }
                    while (finished.TryDequeue(out check))
                    {
                       saveDataShutdown(check);
                    }

                    // Queued cosms are gone, so no pass is left to wait for.
                    processingCount = 0;
                    // saveDataShutdown removes from "all", so this loop enumerates a copy of it.
                    foreach (var checkk in all.ToList())
                    {
                        saveDataShutdown(checkk);
                    }
                    foreach(var todel in toMurder)
                    {
                        murderCompleted.Enqueue(todel);
                    }
                    toMurder.Clear();
                     break;
            }
        }

        
        /// <summary>
        /// Removal requests, applied to processes only when takeOutGarbage runs, so
        /// deRegisterProcess never edits the list itself.
        /// </summary>
        public static ConcurrentQueue<Process> garbage = new ConcurrentQueue<Process>();
        public static List<Process> processes = new List<Process>();
        

        /// <summary>
        /// A process already listed is not added a second time.
        /// </summary>
        public static void registerProcess(Process proc)
        {
            if(!processes.Contains(proc))
                processes.Add(proc);
        }
        public static void deRegisterProcess(Process proc)
        {
            garbage.Enqueue(proc);
        }
        public static void takeOutGarbage()
        {
            if (garbage.Count > 0)
            {
                Process p;
                while (garbage.TryDequeue(out p))
                {
                    processes.Remove(p);
                }
            }
        }

        /// <summary>
        /// Stops the scheduler, then clears the alive flag of each registered process and of the
        /// other named subsystems.
        /// </summary>
        public static void shutDown()
        {
            stop();
            foreach (var p in processes)
            {
                p.alive = false;
            }
            STATECONTROLSERVER.alive = false;
            ART_THREAD.alive = false;
            BACKDROP.alive = false;
        }

        /// <summary>
        /// Returns the ship's cosm, creating one if it has none. For a registered cosm it waits
        /// until the whole pool pass is back, so it is never returned while a worker is updating
        /// the pool.
        /// </summary>
        public static MicroCosm getCosm(Ship ship)
        {
            var cosm = ship.cosm;
            if (cosm != null)
            {
                
                if (all.Contains(cosm))
                {
                    // Polls every 100 ms; in the running state the wait usually ends when the
                    // current pass completes.
                    while (!syncSafe())
                        System.Threading.Thread.Sleep(100);
                }
            }
            else
            {
                // A new cosm is not registered here; storing it on the ship makes later calls
                // return the same instance.
                cosm = new MicroCosm(ship, ship.topD, ship.botD, 0);
            }

            ship.cosm = cosm;
            return cosm;
        }
        /// <summary>
        /// Sorting returned cosms into waiting must come first, because parallelUpdateAll
        /// dispatches whatever is in waiting.
        /// </summary>
        private static void performSyncAll()
        {
                finishAll();
                
                parallelUpdateAll();
            
        }

        /// <summary>
        /// Detaches a cosm from its ship, airlocks and crew, stores its snapshot on the ship and
        /// actor, and unregisters it.
        /// </summary>
        private static void saveDataShutdown(MicroCosm cosm)
        {
            //this may have been an active megacosm that did not update this cycle (death), we need to finish it here
            
            if (cosm.ship != null)
            {
                foreach (var y in cosm.airlocks)
                    y.cosm = null;
                cosm.ship.cleanThisUp = true;
            }


            if (cosm.ship != null || cosm.actor != null)
            {
                var data = cosm.getData();
                // Only a significant snapshot is kept; otherwise the ship's and actor's data are
                // set to null.
                if (data.significant())
                {
                    if (cosm.ship != null)
                    {
                        cosm.ship.data = data;
                        cosm.ship.cosm = null;
                    }
                    // writeFinished ensures the actor's data is written once, so a later shutdown
                    // of the same actor cannot overwrite it.
                    if (cosm.actor != null && !cosm.actor.writeFinished)
                    {
                        cosm.actor.data = data;
                        cosm.actor.writeFinished = true;
                    }

                    if (cosm.crew.Count > 0)
                    {
                        foreach (var y in cosm.crew.Values)
                            y.currentCosm = null;
                    }
                }
                else
                {
                    if (cosm.ship != null)
                    {
                        cosm.ship.data = null;
                        cosm.ship.cosm = null;
                    }
                    if (cosm.actor != null && !cosm.actor.writeFinished)
                    {
                        cosm.actor.data = null;
                        cosm.actor.writeFinished = true;
                    }

                    if (cosm.crew.Count > 0)
                    {
                        foreach (var y in cosm.crew.Values)
                            y.currentCosm = null;
                    }
                }

            }
            all.Remove(cosm);
        }


        /// <summary>
        /// Threads are started before the state changes, so the first running update already has
        /// workers to take jobs.
        /// </summary>
        public static void start()
        {
            makeThreadsGo();
            state = GameState.running;
        }

        /// <summary>
        /// Returns the scheduler to an empty stopped state. The threads see alive as false and
        /// leave their loops after their current iteration.
        /// </summary>
        public static void stop()
        {//empty out queues
            alive = false;
            state = GameState.stopped;
            realtime = null;
            multi_cosm = null;
            transition = null;
            //clear all queues by dequeueing them out
            all.Clear();
            MicroCosm rm;
            while (initQueue.TryDequeue(out rm));
            while (waiting.TryDequeue(out rm));
            while (finished.TryDequeue(out rm));
            while (active.TryDequeue(out rm));
            while (realJobs.TryDequeue(out rm));
            while (realReturn.TryDequeue(out rm));
            // The list is cleared without waiting for the threads to exit.
            workers.Clear();
            processingCount = 0;
            // Reset so the player cosm can be dispatched again after the next start.
            outForUpdate = false;
        }

        public static void pause()
        {
            state = GameState.paused;
        }
        /// <summary>
        /// Snapshots the player cosm at once; the next update call in the saving state then shuts
        /// down every queued and registered cosm.
        /// </summary>
        public static void saveCommitAll()
        {
            state = GameState.saving;
            
            if (realtime != null)
            {
                if (realtime.ship != null || realtime.actor != null)
                {
                    
                    var data = realtime.getData();
                    if (data.significant())
                    {
                        if (realtime.ship != null)
                        {
                            realtime.ship.data = data;
                            realtime.ship.cosm = null;
                        }
                        if (realtime.actor != null && !realtime.actor.writeFinished)
                        {
                            realtime.actor.data = data;
                            realtime.actor.writeFinished = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same queue drain as the saving state, but it leaves all and toMurder untouched.
        /// </summary>
        public static void checkSaveState()
        {
            MicroCosm check = null;
            while (initQueue.TryDequeue(out check))
            {
                saveDataShutdown(check);
            }
            while (waiting.TryDequeue(out check))
            {
                saveDataShutdown(check);
            }
            while (finished.TryDequeue(out check))
            {
                saveDataShutdown(check);
            }

            processingCount = 0;
        }


        /// <summary>
        /// Started at most once per run, because alive stays true until stop.
        /// </summary>
        private static void makeThreadsGo()
        {
            if (!alive)
            {
                // At least two workers, for example 8 on an 8-core machine and 2 on a single core.
                int N = Math.Max(Environment.ProcessorCount, 2);

                alive = true;
                //Start up the MicroCosm worker threads
                for (int i = 0; i < N; i++)
                {
                    Thread t = new Thread(threadLoop);
                    workers.Add(t);
                    t.Start();
                }
                worldThread = new System.Threading.Thread(worldLoop);
                worldThread.Start();
            }
        }
        static void worldLoop()
        {
            float elapsed = 0;//totalElapsed inside thread
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            

            while (alive)
            {
                // Measures the real time of the previous loop, including the 1 ms sleep.
                elapsed = (float)sw.Elapsed.TotalSeconds;
                sw.Restart();

                if (PLAYER.currentWorld != null)
                    PLAYER.currentWorld.asyncUpdate(elapsed);
                if (mapScreen != null && mapScreen.alive)
                    mapScreen.asyncUpdate();

                flowField.threadUpdate();
                
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The thread sleeps only when updateOne found no job, so a busy worker moves straight to
        /// the next one.
        /// </summary>
        static void threadLoop()
        {
            while (alive)
            {
                var slept = updateOne();

                
                if (slept)
                    Thread.Sleep(1);
            }
        }
        /// <summary>
        /// True while the player cosm is on realJobs or realReturn.
        /// </summary>
        static bool outForUpdate = false;

        
        /// <summary>
        /// A watched player cosm is updated synchronously on the main thread. An unwatched one is
        /// sent to a worker through realJobs, with at most one job out at a time, and none while a
        /// transition waits, so that finishAll can swap it out once it is back.
        /// </summary>
        private static void realtimeUpdate(float elapsed)
        {
            if (multi_cosm == null)
            {
            if (watched)
            {
                // A job sent while unwatched has to return before the main thread touches the
                // cosm, so no update happens on that frame.
                if (outForUpdate)
                {
                    //pull in the returned cosm
                    MicroCosm back;
                    if (realReturn.TryDequeue(out back))
                    {
                        outForUpdate = false;
                    }

                }
                else
                {
                    if (realtime != null)
                    {
                        realtime.watched = true;
                        // Updated with this frame's own step, with no accumulation.
                        realtime.update(elapsed);
                        realtime.updateTiles(elapsed);

                        // The team conditions pick a full flow-field build; any other team gets a
                        // single-point build.
                        if (PLAYER.currentTeam == null || PLAYER.currentTeam.orderid > 0 || PLAYER.currentTeam.homeid == 0)
                        {
                            flowField.submitBuild(realtime, PLAYER.avatar.position);
                        }
                        else
                        {
                            flowField.submitSinglepointBuild(realtime, PLAYER.avatar.position);
                        }
                    }
                }
            }
            else
            {
                // Collecting a returned job first lets the player cosm go out again on the same
                // frame.
                MicroCosm back;
                if (realReturn.TryDequeue(out back))
                {
                        outForUpdate = false;
                }
                // While the job is out, each frame's time is saved so no simulated time is lost.
                if (outForUpdate)
                {
                    realtimeAccumulator += elapsed;
                    return;
                }
                // Holding the player cosm back while a swap is pending lets finishAll replace it
                // without waiting for a job.
                if (realtime != null && transition == null)
                {
                    realtime.watched = false;
                    // For example, two skipped frames of 0.016 plus this frame's 0.016 give a step
                    // of 0.048.
                    realElapsed = realtimeAccumulator + elapsed;
                    realtimeAccumulator = 0;
                    
                    outForUpdate = true;
                    if (PLAYER.currentTeam == null || PLAYER.currentTeam.orderid > 0 || PLAYER.currentTeam.homeid == 0)
                    {
                        flowField.submitBuild(realtime, PLAYER.avatar.position);
                    }
                    else
                    {
                        flowField.submitSinglepointBuild(realtime, PLAYER.avatar.position);
                    }
                    realJobs.Enqueue(realtime);
                }
            }
            }
        }
        /// <summary>
        /// Paused-state version of finishAll's sorting. It handles removals and the pending swap in
        /// finished and in waiting, and puts every other cosm back where it was.
        /// </summary>
        static void pauseTransitionCheck()
        {
            MicroCosm curr = null;
            Queue<MicroCosm> requeue = new Queue<MicroCosm>();
            while (finished.TryDequeue(out curr))
            {
                // For example, with 5 dispatched, 3 in finished and one of them removed, the count
                // ends at 4 with 2 in finished, so syncSafe still waits for the 2 cosms on
                // workers.
                processingCount--;
                if (toMurder.Contains(curr))//this is a dead one
                {
                    if (curr.ship != null)
                    {
                        //turn off all airlocks
                        //turn off all npcs and players
                        foreach (var y in curr.airlocks)
                            y.cosm = null;
                        foreach (var y in curr.crew.Values)
                            y.currentCosm = null;
                        curr.ship.cleanThisUp = true;
                    }

                    if (curr.ship != null || curr.actor != null)
                    {

                        var data = curr.getData();
                        if (data.significant())
                        {
                            if (curr.ship != null)
                            {
                                curr.ship.data = data;
                                curr.ship.cosm = null;
                            }
                            if (curr.actor != null && !curr.actor.writeFinished)
                            {
                                curr.actor.data = data;
                                curr.actor.writeFinished = true;
                            }
                        }
                    }
                    all.Remove(curr);
                    murderCompleted.Enqueue(curr);
                    toMurder.Remove(curr);

                }
                else if (curr == transition)
                {
                    if (realtime != null)
                        waiting.Enqueue(realtime);
                    // The new player cosm leaves the cycle here and is not put back.
                    realtime = transition;
                    transition = null;
                }
                else
                {
                    requeue.Enqueue(curr);
                }
            }
            // Putting untouched cosms back with their count keeps processingCount matched to what
            // is still out.
            while (requeue.Count > 0)
            {
                processingCount++;
                finished.Enqueue(requeue.Dequeue());
            }
            // Cosms in waiting are not counted in processingCount, so only finished needs the
            // recount.
            while (waiting.TryDequeue(out curr))
            {
                if (toMurder.Contains(curr))//this is a dead one
                {
                    if (curr.ship != null)
                    {
                        //turn off all airlocks
                        //turn off all npcs and players
                        foreach (var y in curr.airlocks)
                            y.cosm = null;
                        foreach (var y in curr.crew.Values)
                            y.currentCosm = null;
                        curr.ship.cleanThisUp = true;
                    }

                    if (curr.ship != null || curr.actor != null)
                    {

                        var data = curr.getData();
                        if (data.significant())
                        {
                            if (curr.ship != null)
                            {
                                curr.ship.data = data;
                                curr.ship.cosm = null;
                            }
                            if (curr.actor != null && !curr.actor.writeFinished)
                            {
                                curr.actor.data = data;
                                curr.actor.writeFinished = true;
                            }
                        }
                    }
                    all.Remove(curr);
                    murderCompleted.Enqueue(curr);
                    toMurder.Remove(curr);

                }else if (curr == transition)
                {
                    if (realtime != null)
                        waiting.Enqueue(realtime);
                    realtime = transition;
                    transition = null;
                }
                else
                {
                    requeue.Enqueue(curr);
                }
            }
            while (requeue.Count > 0)
            {
                waiting.Enqueue(requeue.Dequeue());
            }
        }

        /// <summary>
        /// Registers each new cosm once, skipping the player cosm and the pending transition, which
        /// are handled elsewhere.
        /// </summary>
        private static void initStuff()
        {
            MicroCosm check = null;
            while (initQueue.TryDequeue(out check))
            {
                if (check != transition && check != realtime)
                {
                    if (!all.Contains(check))
                    {
                        check.alive = true;
                        all.Add(check);
                        waiting.Enqueue(check);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches the whole waiting queue as one pass; the workers take cosms from active one
        /// by one.
        /// </summary>
        private static void parallelUpdateAll()
        {
            //enqueue all waiting items to active queue
            passElapsed = timeAccumulator;
            // Resetting here starts timing the next pass from this dispatch.
            timeAccumulator = 0;
            processingCount = 0;
            MicroCosm pool = null;
            while (waiting.TryDequeue(out pool))
            {
                
                // Only non-null cosms are counted, so the count matches what workers will put into
                // finished.
                if (pool != null)
                {

                    active.Enqueue(pool);
                    processingCount++;
                }
            }
        }

        

        ///<summary>
        ///check all of the "done" flags off the decks, move complete cycles to waiting, then finish the cosms marked for removal
        ///</summary>
        private static void finishAll()
        {

            // Sorts every cosm of the finished pass: the pending player swap, retirements, or back
            // to waiting.
            while (finished.TryDequeue(out MicroCosm done))
            {

                processingCount--;
                if (done != null)
                {
                    // The old player cosm is still on a worker, so the swap is put off and this
                    // cosm waits for another pass.
                    if (done == transition && outForUpdate)
                    {
                        //the old player cosm is still out on a worker, swap on a later pass
                        waiting.Enqueue(done);
                    }
                    else if (done == transition)
                    {
                        //place the old cosm in, set the new cosm
                        if(realtime != null)
                        waiting.Enqueue(realtime);
                        // The old player cosm joins the pool and the new one leaves it.
                        realtime = transition;
                        transition.alive = true;
                        transition = null;

                    }
                    else
                    {
                        // A station with no crew member of faction 2 that is not dead is marked
                        // not alive and retired below.
                        if (done.isStation)
                        {
                            bool stationLonely = true;
                            foreach (var crew in done.crew.Values)
                            {
                                if (crew.faction == 2ul && crew.state != CrewState.dead)
                                {
                                    stationLonely = false;
                                }
                            }
                            if(stationLonely)
                            {
                                done.alive = false;
                            }
                        }
                        if (!done.alive || toMurder.Contains(done))
                        {

                            // A cosm with crew still to add is revived and kept instead of
                            // retired.
                            if (done.crewToAdd.Count == 0)
                            {
                                //this may have been an active megacosm that did not update this cycle (death), we need to finish it here

                                if (done.ship != null)
                                {
                                    foreach (var y in done.airlocks)
                                        y.cosm = null;
                                    foreach (var y in done.crew.Values)
                                        y.currentCosm = null;
                                    done.ship.cleanThisUp = true;
                                }


                                if (done.ship != null || done.actor != null)
                                {
                                    var data = done.getData();
                                    if (data.significant())
                                    {
                                        if (done.ship != null)
                                        {
                                            done.ship.data = data;
                                            done.ship.cosm = null;
                                        }
                                        if (done.actor != null && !done.actor.writeFinished)
                                        {
                                            done.actor.data = data;
                                            done.actor.writeFinished = true;
                                        }
                                    }
                                }
                                
                                all.Remove(done);
                                if (toMurder.Contains(done))
                                {
                                    murderCompleted.Enqueue(done);
                                    toMurder.Remove(done);
                                }
                            }
                            else
                            {
                                done.alive = true;
                                waiting.Enqueue(done);

                            }


                        }
                        else
                        {
                            waiting.Enqueue(done);
                        }
                    }
                }
            }
            // Removals for cosms that no queue holds, such as the player cosm, are finished after
            // the sorting loop.
            finishMurders();
        }

        /// <summary>
        /// Hands back every cosm still marked for removal, saving those that are registered. The
        /// paused state uses it too, once no worker holds a cosm, for what no queue holds (the
        /// player's own cosm).
        /// </summary>
        static void finishMurders()
        {
            //moved down here to prevent the cosm being immediately dead, we need the first update to finish before handling this
            foreach (var z in toMurder)
            {
                

                // Only registered cosms are saved; unregistered ones are just reported as
                // completed.
                if (all.Contains(z))
                {
                    if (z.ship != null)
                    {
                        foreach (var y in z.airlocks)
                            y.cosm = null;
                        foreach (var y in z.crew.Values)
                            y.currentCosm = null;
                        z.ship.cleanThisUp = true;
                    }

                    if (z.ship != null || z.actor != null)
                    {
                        var data = z.getData();
                        if (data.significant())
                        {
                            if (z.ship != null)
                            {
                                z.ship.data = data;
                                z.ship.cosm = null;
                            }
                            if (z.actor != null && !z.actor.writeFinished)
                            {
                                z.actor.data = data;
                                z.actor.writeFinished = true;
                            }
                        }
                    }
                    all.Remove(z);
                }
                murderCompleted.Enqueue(z);
            }
            toMurder.Clear();
        }

        /// <summary>
        /// Worker step. The player-cosm job is taken before any pool cosm, so a pass of many cosms
        /// cannot delay it. Returns true only when both queues were empty.
        /// </summary>
        private static bool updateOne()
        {
            MicroCosm todo = null;
            if (realJobs.TryDequeue(out todo))
            {
                // With debugCosm on, exceptions are not caught and reach the worker thread.
                if (CONFIG.debugCosm)
                {
                    todo.watched = false;
                    todo.update(realElapsed);
                    todo.updateTiles(realElapsed);
                }
                else
                {
                    // Exceptions are swallowed, and the cosm is still handed back below, so the
                    // main thread's count of returns still completes.
                    try
                    {
                        todo.watched = false;
                        todo.update(realElapsed);
                        todo.updateTiles(realElapsed);
                    }
                    catch
                    {
                    }
                }
                // Returning the cosm clears outForUpdate on the main thread's next frame.
                realReturn.Enqueue(todo);
                return false;
            }
            if (active.TryDequeue(out todo))
            {
                if (todo == null) return false;
                if (CONFIG.debugCosm)
                {
                    todo.watched = false;
                    todo.update(passElapsed);
                    todo.updateTiles(passElapsed);
                }
                else
                {
                    try
                    {
                        todo.watched = false;
                        todo.update(passElapsed);
                        todo.updateTiles(passElapsed);
                    }
                    catch
                    {
                    }
                }
                // Every dispatched non-null cosm reaches finished, which is what syncTime counts.
                finished.Enqueue(todo);
                return false;
            }
            return true;
        }
    }
}
