/*
 * Builds navigation data for a battle session and answers pathfinding requests on background
 * tasks, with Update on the calling thread acting as the scheduler. ProcessTerrain clears
 * everything and starts a TerrainProcessingPass, which Update advances a few steps per call until
 * it hands over the nav areas and obstacles. A background pass then adds the grid areas and prunes
 * and merges them. After that, graph edges are built per nav section on demand, or for the whole
 * map in one task when UseNavSections is off. Callers submit Pathfind, keep the returned ID and
 * poll TakeRequest. In section mode, section builds only start while no pathfinding task runs, and
 * searches only start while no section build runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using QuikGraph;
using QuikGraph.Algorithms.ShortestPath;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Search;
using QuikGraph.Algorithms.Services;
using CoOpSpRpG.Static;

namespace CoOpSpRpG.Gameplay_Management
{
    public class NavigationManager
    {
        /// <summary>
        /// Phases Update cycles through in section mode, in the order NavSections, then
        /// PeekPathfind, then Pathfind, then back to NavSections.
        /// </summary>
        enum NextActionType { NavSections, PeekPathfind, Pathfind};

        /// <summary>
        /// Counts the turns spent in the current phase. NavSections hands over after one turn, and
        /// Pathfind after MaxConcurrentPathfindingTasks turns. A turn only counts when the phase
        /// could act, so a phase that is blocked by running tasks stays put.
        /// </summary>
        int actionCounter = 0;

        NextActionType nextAction = NextActionType.NavSections;
        internal BattleSession ParentBattleSession;        
        /// <summary>
        /// Null until a finished TerrainPass hands over its lists, which is why CleanUp checks for
        /// null before clearing.
        /// </summary>
        List<NavObstacle> navObstacles;
        List<NavArea> navAreas;
        internal List<NavArea> NavAreas { get { return navAreas; } }
        /// <summary>
        /// Spatial indexes over sessionArea, each keyed by the square that bounds an item's circle
        /// (side of twice the radius, truncated to int). These are the indexes the graph and
        /// section tasks query for neighbours and blocking obstacles.
        /// </summary>
        internal RectangleTree<NavArea> navTree;
        internal RectangleTree<NavObstacle> obstacleTree;
        internal float TerrainPairingDistance = 500f;
        /// <summary>
        /// Minimum share of the smaller circle's area that two overlapping circles must have in
        /// common before SimpleMergePass_AreaBased merges them.
        /// </summary>
        internal float CrossAreaMergeRatio = .75f;
        /// <summary>
        /// Areas whose centres are within this distance get merged. It is compared squared, so 50
        /// becomes 2500.
        /// </summary>
        internal float AreaMergeDistance = 50f;
        /// <summary>
        /// Number of steps TerrainPass.Advance is given on each Update while a terrain pass is
        /// running.
        /// </summary>
        internal int TerrainProcessingUpdateSteps = 10;

        /// <summary>
        /// Sections per side of the square grid, giving NavSectionCount × NavSectionCount sections
        /// indexed x + y × NavSectionCount. With 20 that is 400 sections, and section (3, 2) is
        /// index 43.
        /// </summary>
        public int NavSectionCount = 20;
        /// <summary>
        /// Grid areas per side generated in each section, spaced sectionLength /
        /// (SectionNavAreaCount - 1) apart, so it must be at least 2. With 3, the areas sit at 0,
        /// half and the full section length, so each border row is shared with the next section and
        /// removed later as a duplicate.
        /// </summary>
        public int SectionNavAreaCount = 3;

        /// <summary>
        /// The two flags drive the build order. Dirty terrain starts a terrain pass, and its
        /// completion sets the terrain clean and the areas not ready. The nav-data task then runs,
        /// and areas become ready when it finishes.
        /// </summary>
        bool areNavAreasReady = false;
        bool isTerrainDirty = true;
        /// <summary>
        /// Non-null only while a terrain pass is running. Update uses it to tell whether to start a
        /// pass or advance the current one.
        /// </summary>
        TerrainProcessingPass TerrainPass;

        /// <summary>
        /// Removals are deferred through these queues. Update takes at most one item from each per
        /// call, and only while no pathfinding or section task is reading the lists.
        /// </summary>
        readonly Queue<NavArea> areaRemovalQueue;
        readonly Queue<NavObstacle> terrainRemovalQueue;

        /// <summary>
        /// FIFO of section indices waiting to be built. It may hold duplicates or sections that are
        /// already built or locked, and ProcessNavSection skips those.
        /// </summary>
        Queue<int> pendingNavSections = new Queue<int>();
        /// <summary>
        /// Background build order filled by Init. Update moves one index from its end into
        /// pendingNavSections on each NavSections turn in which it does not dispatch a build.
        /// </summary>
        List<int> pendingNavSections2 = new List<int>();
        /// <summary>
        /// Sections whose construction task is running. An index is added before its task starts
        /// and removed once the task is seen completed.
        /// </summary>
        HashSet<int> lockedNavSections = new HashSet<int>();
        Task navDataProcessingTask = null;       
        List<Task> navSectionConstructionTasks = new List<Task>(MaxConcurrentNavSectionTasks);
        /// <summary>
        /// Section index → built flag. It stays empty until Init runs, and the indexer used by
        /// EnqueueNavSection needs the key to exist.
        /// </summary>
        readonly Dictionary<int, bool> NavSectionMap;

        public bool UseNavSections = true;
        /// <summary>
        /// QuikGraph adjacency graph of nav areas joined by NavEdge, created with parallel edges
        /// disallowed. In section mode it grows one section at a time.
        /// </summary>
        public readonly AdjacencyGraph<NavArea, NavEdge> NavGraph;
        /// <summary>
        /// Used only when UseNavSections is off, where the whole graph is built once by a single
        /// task before any search is dispatched.
        /// </summary>
        Task<GraphConstructionResult> graphConstructionTask = null;
        bool IsGraphReady = false;        

        TaskFactory<PathfindingResult> taskFactory_Pathfinding = new TaskFactory<PathfindingResult>();
        Queue<PathfindingRequest> pendingPathfindingRequests = new Queue<PathfindingRequest>();
        /// <summary>
        /// Request ID → request. The entry holds null from submission until a task finishes and
        /// stores the request, which is how TakeRequest tells finished requests from waiting ones.
        /// </summary>
        Dictionary<int, PathfindingRequest> pathfindingRequestsMap = new Dictionary<int, PathfindingRequest>();        
        List<Task<PathfindingResult>> pathfindingTasks = new List<Task<PathfindingResult>>(MaxConcurrentPathfindingTasks);
        /// <summary>
        /// Caps how many searches run at once, and also how many Pathfind turns pass before Update
        /// switches back to building sections.
        /// </summary>
        const int MaxConcurrentPathfindingTasks = 2;
        const int MaxConcurrentNavSectionTasks = 1;

        //used to check distances to non ship objects for terrain generation
        public const float MaxShipRadius = 724.07733f;        

        /// <summary>
        /// Seconds a request may wait in the pending queue before RemoveOldPathfindingRequests
        /// drops it. Requests already running are not aged.
        /// </summary>
        public const double MaxPathfindingRequestAge = 2;
        private int pathfindingID = 0;
        /// <summary>
        /// Returns the current counter and then increments it, so IDs run 0, 1, 2 and so on. If the
        /// increment ever wraps past int.MaxValue to a negative value, the next read restarts at 0,
        /// which keeps IDs apart from the -1 that Pathfind returns.
        /// </summary>
        protected int PathfindingID
        {
            get
            {
                if (pathfindingID < 0)
                {
                    pathfindingID = 0;
                }

                int id = pathfindingID;
                pathfindingID++;

                return id;
            }
        }
        /// <summary>
        /// True once the nav-data task has finished for the current terrain. It turns false again
        /// as soon as a new terrain pass completes.
        /// </summary>
        public bool AreNavAreasReady { get { return areNavAreasReady; } }

        /// <summary>
        /// Creates empty trees, graph and queues only. navAreas and navObstacles stay null until a
        /// terrain pass finishes, and sections are not set up until Init is called.
        /// </summary>
        public NavigationManager(BattleSession bs)
        {
            ParentBattleSession = bs;

            //setup data structures
            navTree = new RectangleTree<NavArea>((n) => { return UTILITIES.MakeRectangle(n.Position.ToPoint(), (int)(n.Radius * 2)); }, BattleSession.sessionArea);
            obstacleTree = new RectangleTree<NavObstacle>((n) => { return UTILITIES.MakeRectangle(n.Position.ToPoint(), (int)(n.Radius * 2)); }, BattleSession.sessionArea);
            NavGraph = new AdjacencyGraph<NavArea, NavEdge>(false);
            areaRemovalQueue = new Queue<NavArea>();
            terrainRemovalQueue = new Queue<NavObstacle>();
            NavSectionMap = new Dictionary<int, bool>();
        }
        /// <summary>
        /// Wraps the terrain in a new NavObstacle and queues it. The later List.Remove in
        /// RemoveNavObstacle_Internal only finds the stored obstacle if the two compare equal.
        /// </summary>
        public void RemoveTerrain(SpaceTerrain t)
        {
            if (t != null)
            {
                terrainRemovalQueue.Enqueue(new NavObstacle(t));
            }
        }
        /// <summary>
        /// Removes the area from the list, the spatial index and the graph. In QuikGraph,
        /// RemoveVertex also drops the edges touching that vertex.
        /// </summary>
        private void RemoveNavArea_Internal(NavArea a)
        {
            this.NavAreas.Remove(a);
            this.navTree.Remove(a);
            this.NavGraph.RemoveVertex(a);
        }
        private void RemoveNavObstacle_Internal(NavObstacle o)
        {
            this.navObstacles.Remove(o);
            this.obstacleTree.Remove(o);
        }
        /// <summary>
        /// Marks every section as unbuilt and appends the clockwise spiral build order to
        /// pendingNavSections2. It does not clear that list first, so callers clear it first, as
        /// CleanUp does.
        /// </summary>
        public void Init()
        {
            NavSectionMap.Clear();
            if (NavSectionCount <= 0)
            {
                return;
            }

            //set up the dictionaries 
            for (int r = 0; r < NavSectionCount; r++) { for (int c = 0; c < NavSectionCount; c++)  { NavSectionMap[r * NavSectionCount + c] = false; } }

            // set up the tile stack
            int elemsLeft = NavSectionCount * NavSectionCount;
            // "right" starts at column 0 and "left" at the last column, so they bound the spiral's
            // unvisited columns from the low and high side. Each pass walks one edge and then
            // shrinks the bound it walked.
            int elem = 0;
            int top = 0;
            int right = 0;
            int bottom = NavSectionCount - 1;
            int left = NavSectionCount - 1;
            byte direction = 0;
            //0 - Right
            //1 - Down
            //2 - Left
            //3 - Up            

            while (elem < elemsLeft)
            {
                // Trace for 3 sections per side: row 0 gives 0, 1, 2; the right column gives 5, 8;
                // the bottom row gives 7, 6; the left column gives 3; the centre gives 4. The
                // result is 0, 1, 2, 5, 8, 7, 6, 3, 4.
                switch (direction)
                {
                    case 0:
                        for (int c = right; c <= left; c++)
                        {
                            pendingNavSections2.Add(c + top * NavSectionCount);
                            elem++;
                        }
                        top = top + 1;
                        direction = 1;
                        break;
                    case 1:
                        for (int r = top; r <= bottom; r++)
                        {
                            pendingNavSections2.Add(left + r * NavSectionCount);
                            elem++;
                        }
                        left = left - 1;
                        direction = 2;
                        break;
                    case 2:
                        for (int c = left; c >= right; c--)
                        {
                            pendingNavSections2.Add(c + bottom * NavSectionCount);
                            elem++;
                        }
                        bottom = bottom - 1;
                        direction = 3;
                        break;
                    case 3:
                        for (int r = bottom; r >= top; r--)
                        {
                            pendingNavSections2.Add(right + r * NavSectionCount);
                            elem++;
                        }
                        right = right + 1;
                        direction = 0;
                        break;
                }
            }

            //sections are generated from back to front, but the builds popped from front to back
            pendingNavSections2.Reverse();
            
        }
        /// <summary>
        /// Blocks until every running task finishes, then empties the areas, obstacles, both trees,
        /// the graph and the section queues. Pending pathfinding requests and their map entries are
        /// kept.
        /// </summary>
        public void CleanUp()
        {            
            FinishAllTasks();
            if (navAreas != null)
            {
                this.navAreas.Clear();
            }
            if (navObstacles != null)
            {
                this.navObstacles.Clear();
            }

            //setup data structures
            navTree.Clear();            
            // Init only runs again if it had run before, meaning the map is non-empty. It resets
            // every section to unbuilt and rebuilds the spiral order from scratch.
            obstacleTree.Clear();      
            NavGraph.Clear();

            this.pendingNavSections.Clear();
            this.lockedNavSections.Clear();

            //the graph is empty again, so every section must be rebuilt
            if (NavSectionMap.Count > 0)
            {
                this.pendingNavSections2.Clear();
                Init();
            }
        }
        /// <summary>
        /// Driver for the whole pipeline, called once per frame. The blocks run in this order:
        /// scheduling when the areas are ready, then the nav-data task, then the terrain pass.
        /// Because of that order, a terrain pass that finishes in this call only gets its nav-data
        /// task started on the next call.
        /// </summary>
        public void Update(float elapsed)
        {
            if (this.UseNavSections)
            {                
                // Completed tasks are collected first, so the task counts that the phase logic
                // below tests are current for this call.
                if(this.areNavAreasReady)
                {
                    //resolve completed task                  
                    UpdatePathfindingTasks();
                    RemoveOldPathfindingRequests();
                    UpdateNavSectionContructionTasks();

                    // While any removal is queued, section and pathfinding scheduling pause
                    // completely. Removals only happen once every task has finished, because those
                    // tasks read the same lists, trees and graph.
                    if (areaRemovalQueue.Count > 0 || terrainRemovalQueue.Count > 0)
                    {
                        if (pathfindingTasks.Count == 0 && navSectionConstructionTasks.Count == 0)
                        {
                            if (areaRemovalQueue.Count > 0)
                            {
                                RemoveNavArea_Internal(areaRemovalQueue.Dequeue());
                            }
                            if (terrainRemovalQueue.Count > 0)
                            {
                                RemoveNavObstacle_Internal(terrainRemovalQueue.Dequeue());
                            }
                        }
                    }
                    else
                    {

                        switch (this.nextAction)
                        {
                            // Nothing starts while searches run. With a free slot, queued sections
                            // are dequeued until one build actually starts, since
                            // ProcessNavSection silently skips built or locked indices. When the
                            // queue is empty or the slot is busy, one index instead moves from the
                            // end of the spiral list into the queue.
                            case NextActionType.NavSections:
                                if (pathfindingTasks.Count == 0)
                                {
                                    if (pendingNavSections.Count > 0 && this.navSectionConstructionTasks.Count < MaxConcurrentNavSectionTasks)
                                    {
                                        while (pendingNavSections.Count > 0 && this.navSectionConstructionTasks.Count < MaxConcurrentNavSectionTasks)
                                        {
                                            ProcessNavSection(pendingNavSections.Dequeue());
                                        }
                                    }
                                    else if (pendingNavSections2.Count > 0)
                                    {
                                        int newIndex = pendingNavSections2[pendingNavSections2.Count - 1];
                                        pendingNavSections2.RemoveAt(pendingNavSections2.Count - 1);
                                        pendingNavSections.Enqueue(newIndex);
                                    }

                                    this.actionCounter++;
                                }

                                // One counted turn is enough to hand over to PeekPathfind.
                                if (this.actionCounter >= 1)
                                {
                                    this.actionCounter = 0;
                                    nextAction = NextActionType.PeekPathfind;

                                }

                                break;
                            // Looks at the oldest request without taking it and queues the unbuilt
                            // sections on its grid route, with no neighbours, so they get built on
                            // the coming NavSections turns. This phase always passes to Pathfind
                            // after one call.
                            case NextActionType.PeekPathfind:

                                //queue up next request's required navsections
                                if (this.pendingPathfindingRequests.Count > 0)
                                {                                    
                                    PathfindingRequest request = this.pendingPathfindingRequests.Peek();
                                    List<int> sections = new List<int>(NavSectionCount * 2);
                                    this.GetNavSectionsBetween(request.StartPos, request.TargetPos, ref sections, false);
                                    for (int s = 0; s < sections.Count; s++)
                                    {
                                        this.EnqueueNavSection(sections[s], false);
                                    }
                                }
                                this.actionCounter = 0;
                                nextAction = NextActionType.Pathfind;
                                
                                break;
                            // Searches only start while no section is being built, so searches and
                            // section builds never touch NavGraph at the same time in this mode.
                            // Each turn dispatches at most one request.
                            case NextActionType.Pathfind:
                                if (this.navSectionConstructionTasks.Count == 0)
                                {
                                    if (this.pendingPathfindingRequests.Count > 0 && pathfindingTasks.Count < MaxConcurrentPathfindingTasks)
                                    {
                                        PathfindingRequest request = this.pendingPathfindingRequests.Dequeue();

                                        //queue up required navsections, though they should be already ready                                    
                                        List<int> sections = new List<int>(NavSectionCount * 2);
                                        this.GetNavSectionsBetween(request.StartPos, request.TargetPos, ref sections, false);
                                        for (int s = 0; s < sections.Count; s++)
                                        {
                                            this.EnqueueNavSection(sections[s], false);
                                        }

                                        //process request                        
                                        if (!ProcessPathfindingRequest(request))
                                        {
                                            this.pathfindingRequestsMap[request.ID] = request;
                                        }
                                    }
                                    this.actionCounter++;
                                }

                                if (this.actionCounter >= MaxConcurrentPathfindingTasks)
                                {
                                    this.actionCounter = 0;
                                    nextAction = NextActionType.NavSections;
                                }
                                break;
                        }
                    }
                }
            }
            else if (this.areNavAreasReady )
            {
                // Non-section mode: once the full graph exists, each call either removes one
                // queued area while no search runs, or dispatches one pending request if a slot is
                // free.
                if (this.IsGraphReady)
                {                                        
                    UpdatePathfindingTasks();
                    RemoveOldPathfindingRequests();
                    if (areaRemovalQueue.Count > 0 && pathfindingTasks.Count == 0)
                    {
                        RemoveNavArea_Internal(areaRemovalQueue.Dequeue());
                    }
                    else if (this.pendingPathfindingRequests.Count > 0 && pathfindingTasks.Count < MaxConcurrentPathfindingTasks )
                    {
                        //dispatch new pathfinding tasks
                        PathfindingRequest request = this.pendingPathfindingRequests.Dequeue();
                        if (!ProcessPathfindingRequest(request))
                        {
                            this.pathfindingRequestsMap[request.ID] = request;
                        }
                    }
                }
                else
                {
                    //we should now be ready to construct our navgraph                    
                    if (graphConstructionTask == null)
                    {
                        ConstructNavGraph();
                    }
                    else if (graphConstructionTask.IsCompleted)
                    {
                        var state = (GraphConstructionTaskState)graphConstructionTask.AsyncState;
                        graphConstructionTask = null;

                        IsGraphReady = true;
                    }
                }
            }

            // Runs only between the end of a terrain pass and the moment the areas are ready. One
            // call starts the task, and a later call that finds it completed flips
            // areNavAreasReady.
            if (!isTerrainDirty && !areNavAreasReady)
            {
                //keep processing previous jobs first
                if (navDataProcessingTask == null)
                {
                    StartNavDataProcessingPass();
                }
                else if (navDataProcessingTask.IsCompleted)
                {
                    navDataProcessingTask = null;
                    areNavAreasReady = true;
                }
            }


            // isTerrainDirty starts out true, so the very first Update starts the whole pipeline
            // from here.
            if (this.isTerrainDirty == true && TerrainPass == null)
            {
                //detected terrain change, run through the terrain progressive process
                ProcessTerrain();
            }

            // On completion the pass's lists become the manager's own. The areas are marked not
            // ready so the nav-data task processes them next; until then each call advances the
            // pass by TerrainProcessingUpdateSteps.
            if (TerrainPass != null)
            {
                if (TerrainPass.IsFinished())
                {
                    this.navAreas = TerrainPass.NavAreas;
                    this.navObstacles = TerrainPass.NavObstacles;
                    TerrainPass = null;
                    isTerrainDirty = false;
                    this.areNavAreasReady = false;
                }
                else
                {
                    TerrainPass.Advance(this.TerrainProcessingUpdateSteps);
                }
            }
        }
        /// <summary>
        /// Moves every finished search's result onto its request, which is the task's AsyncState,
        /// and stores the request in the map so TakeRequest can return it. The t-- keeps the loop
        /// index right after RemoveAt. Reading Result on a faulted task rethrows its exception
        /// here.
        /// </summary>
        private void UpdatePathfindingTasks()
        {
            if (this.pathfindingTasks.Count > 0)
            {
                for (int t = 0; t < this.pathfindingTasks.Count; t++)
                {
                    Task<PathfindingResult> task = this.pathfindingTasks[t];
                    if (task.IsCompleted)
                    {
                        PathfindingRequest state = (PathfindingRequest)task.AsyncState;
                        PathfindingResult result = task.Result;

                        state.Result = result;
                        this.pathfindingRequestsMap[state.ID] = state;
                        this.pathfindingTasks.RemoveAt(t);
                        t--;
                    }
                }
            }
        }
        /// <summary>
        /// The pending queue is in submission order, so it is scanned from the front and stops at
        /// the first request that is young enough. For example, a request made at 0 s and still
        /// queued at 2.5 s is dequeued, and its placeholder removed, so HasPathfindingRequest
        /// reports false for it.
        /// </summary>
        private void RemoveOldPathfindingRequests()
        {
            if (pendingPathfindingRequests.Count == 0)
            {
                return;
            }

            bool stop = false;
            PathfindingRequest p = null;
            while (!stop && this.pendingPathfindingRequests.Count > 0)
            {
                p = pendingPathfindingRequests.Peek();
                if (p == null)
                {
                    break;
                }
                if ((DateTime.Now - p.TimeRequested).TotalSeconds > MaxPathfindingRequestAge)
                {
                    pendingPathfindingRequests.Dequeue();
                    pathfindingRequestsMap.Remove(p.ID);
                }
                else
                {
                    stop = true;
                }
            }
        }
        /// <summary>
        /// For each completed build, the section is marked built (the task has already done this
        /// itself), unlocked and dropped from the list. Once unlocked, ProcessNavSection's built
        /// check keeps it from being rebuilt.
        /// </summary>
        private void UpdateNavSectionContructionTasks()
        {
            if (this.navSectionConstructionTasks.Count > 0)
            {
                for (int t = 0; t < this.navSectionConstructionTasks.Count; t++)
                {
                    Task task = this.navSectionConstructionTasks[t];
                    if (task.IsCompleted)
                    {
                        NavSectionConstructionTaskState state = (NavSectionConstructionTaskState)task.AsyncState;
                        MarkNavSectionReady(state.SectionIndex);
                        this.lockedNavSections.Remove(state.SectionIndex);
                        this.navSectionConstructionTasks.RemoveAt(t);
                        t--;
                    }
                }
            }
        }
        /// <summary>
        /// In section mode, queues every unbuilt section on the grid route plus its four
        /// neighbours. Indices below 0 or past the last section fail the NavSectionMap check and
        /// are skipped. The search then starts on a pool task with the request as its state, and
        /// the method returns true.
        /// </summary>
        private bool ProcessPathfindingRequest(PathfindingRequest r)
        {
            //check to see if we need navsections if we are using them
            if (UseNavSections)
            {
                List<int> SectionsToBuild = new List<int>(1 + this.NavSectionCount);
                GetNavSectionsBetween(r.StartPos, r.TargetPos, ref SectionsToBuild, true);
                for (int i = 0; i < SectionsToBuild.Count; i++)
                {
                    if (NavSectionMap.ContainsKey(SectionsToBuild[i]))
                    {
                        if (!NavSectionMap[SectionsToBuild[i]])
                        {
                            pendingNavSections.Enqueue(SectionsToBuild[i]);
                        }
                    }
                }
            }

            pathfindingTasks.Add(this.taskFactory_Pathfinding.StartNew(pathfindFunc, r));
            return true;
        }
        /// <summary>
        /// Queues the unbuilt section containing pos, and its four neighbours, so the graph near a
        /// ship is ready before a search there needs it. Passing pos as both ends makes the route a
        /// single section.
        /// </summary>
        public void NotifyShipPosition(Vector2 pos)
        {
            List<int> SectionsToQueue = new List<int>(5);
            this.GetNavSectionsBetween(pos, pos, ref SectionsToQueue, true);
            for (int i = 0; i < SectionsToQueue.Count; i++)
            {
                if (NavSectionMap.ContainsKey(SectionsToQueue[i]))
                {
                    if (!NavSectionMap[SectionsToQueue[i]])
                    {
                        pendingNavSections.Enqueue(SectionsToQueue[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Section mode needs only the areas to be ready; otherwise the full graph must also be
        /// built.
        /// </summary>
        public bool CanPathfind()
        {
            return (this.IsGraphReady || UseNavSections) && this.areNavAreasReady;
        }
        /// <summary>
        /// Returns false with a default NavArea when there are no areas. With testCollision, a copy
        /// of all areas is sorted by squared distance and the nearest one reachable in a straight
        /// line is returned: a swept sphere of traceSize when it is positive, otherwise a line. If
        /// every area is blocked, the result is false. Without the test, a linear scan returns the
        /// closest area, keeping the earliest one on ties, and always succeeds.
        /// </summary>
        internal bool FindNearestNavArea(Vector2 pos, float traceSize, out NavArea result, bool testCollision = true)
        {
            //fail if no nav areas                       
            if (this.navAreas.Count == 0)
            {
                result = new NavArea();
                return false;
            }

            //return closest nav area whose center we can draw to without hitting a terrain or obstacle nav area
            int index = -1;
            if (testCollision)
            {
                //sort by distance
                List<NavArea> sorted = new List<NavArea>(this.navAreas);
                sorted.Sort((NavArea a, NavArea b) =>
                {
                    return Vector2.DistanceSquared(a.Position, pos).CompareTo(Vector2.DistanceSquared(b.Position, pos));
                });

                if (traceSize > 0)
                {
                    for (int sIndex = 0; sIndex < sorted.Count; sIndex++)
                    {
                        if (!UTILITIES.SphereTrace(pos, sorted[sIndex].Position, traceSize, this.navObstacles))
                        {
                            index = sIndex;
                            break;
                        }
                    }
                }
                else
                {
                    //check from the closest one
                    for (int sIndex = 0; sIndex < sorted.Count; sIndex++)
                    {
                        if (!UTILITIES.LineTrace(pos, sorted[sIndex].Position, this.navObstacles))
                        {
                            index = sIndex;
                            break;
                        }
                    }
                }
                if (index >= 0)
                {
                    result = sorted[index];
                    return true;
                }
            }
            else
            {
                //otherwise, just find the closest one
                index = 0;
                float shortestDist = Vector2.DistanceSquared(pos, this.navAreas[index].Position);
                float dist = shortestDist;
                if (this.navAreas.Count >= 2)
                {
                    for (int i = 1; i < this.navAreas.Count; i++)
                    {
                        dist = Vector2.DistanceSquared(pos, this.navAreas[i].Position);
                        if (dist < shortestDist)
                        {
                            shortestDist = dist;
                            index = i;
                        }
                    }
                }
                result = this.navAreas[index];
                return true;
            }
            result = new NavArea();
            return false;
        }       
        /// <summary>
        /// Before the areas are ready, returns false and pos unchanged. A point outside every
        /// obstacle is returned as it is. A point inside one is moved to the centre of the plain
        /// nearest area, with no line test, and that only fails when there are no areas.
        /// </summary>
        public bool FindNearestPathableLocation(Vector2 pos, out Vector2 result)
        {
            if (this.areNavAreasReady)
            {
                //if the position is in a navobstacle, try to find the closest unblocked nav area to that                
                if (UTILITIES.PointTrace(ref pos, this.navObstacles))
                {
                    NavArea pathableArea = new NavArea();
                    if (FindNearestNavArea(pos, 0, out pathableArea, false))
                    {
                        result = pathableArea.Position;
                        return true;
                    }
                }
                else//otherwise, just return the same location
                {
                    result = pos;
                    return true;
                }
            }
            result = pos;
            return false;
        }
        /// <summary>
        /// CleanUp blocks until all running tasks end, so the new pass never starts while a task is
        /// still reading the old data.
        /// </summary>
        public void ProcessTerrain()
        {
            CleanUp();
            
            this.TerrainPass = new TerrainProcessingPass(this);
        }
        /// <summary>
        /// Blocks the calling thread on each task in turn. Wait rethrows any exception a task ended
        /// with.
        /// </summary>
        private void FinishAllTasks()
        {
            foreach (Task t in this.navSectionConstructionTasks)
            {                
                t.Wait();
            }
            navSectionConstructionTasks.Clear();
            foreach (Task<PathfindingResult> t in this.pathfindingTasks)
            {                
                t.Wait();
            }
            pathfindingTasks.Clear();

            if (this.navDataProcessingTask != null)
            {                
                this.navDataProcessingTask.Wait();
                this.navDataProcessingTask = null;
            }

            if (this.graphConstructionTask != null)
            {
                this.graphConstructionTask.Wait();
                this.graphConstructionTask = null;
            }
        }
        /// <summary>
        /// The task is created and then started on the default scheduler. Update polls its
        /// IsCompleted to find out when the areas are ready.
        /// </summary>
        private void StartNavDataProcessingPass()
        {
            TaskFactory taskFactory = new TaskFactory();

            var state = new NavDataProcessingTaskState(this);
            navDataProcessingTask = new Task(navDataProcessingFunc,state);
            this.navDataProcessingTask.Start();            
        }
        /// <summary>
        /// With no areas the graph is marked ready at once, so searches can be dispatched and will
        /// find nothing. Otherwise one task connects every area from index 0 to the last.
        /// </summary>
        private void ConstructNavGraph()
        {
            if (this.navAreas.Count == 0)
            {
                this.IsGraphReady = true;
                return;
            }

            TaskFactory<GraphConstructionResult> taskFactory = new TaskFactory<GraphConstructionResult>();
                        
            var state = new GraphConstructionTaskState(this, 0, this.navAreas.Count - 1);
            graphConstructionTask = taskFactory.StartNew(constructGraphFunc, state);
        }
        /// <summary>
        /// Skips sections that are built or already locked. The task is added to the list and its
        /// index locked before Start, so the next Update never sees a running build that is missing
        /// from either collection.
        /// </summary>
        private void ProcessNavSection(int Index)
        {
            if (IsNavSectionReady(Index) || this.lockedNavSections.Contains(Index)) { return; }
                        
            TaskFactory taskFactory = new TaskFactory();

            var state = new NavSectionConstructionTaskState(this, Index);
            var task = new Task(constructNavSectionFunc, state);
            this.navSectionConstructionTasks.Add(task);

            this.lockedNavSections.Add(Index);
            task.Start();
        }
        /// <summary>
        /// Out-of-range indices return false. bForce queues the index even if it is built or
        /// locked, though ProcessNavSection will still skip it. Otherwise only unbuilt, unlocked
        /// sections are queued. Init must have run first, because the map indexer needs the key to
        /// exist.
        /// </summary>
        public bool EnqueueNavSection(int Index, bool bForce = false)
        {
            if(Index < 0 || Index > this.NavSectionCount * this.NavSectionCount - 1)
            {
                return false;
            }
            if (bForce)
            {
                this.pendingNavSections.Enqueue(Index);
                return true;
            }
            else if (!this.NavSectionMap[Index] && !this.lockedNavSections.Contains(Index))
            {
                this.pendingNavSections.Enqueue(Index);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clamps both points into the session and walks the grid from the start section to the end
        /// one. Each step goes to the neighbour with the smallest taxicab distance to the end, so
        /// the route has taxi distance + 1 entries. bGetNeighbors then appends four neighbour
        /// indices for every route entry; these can repeat, go below 0 or pass the last index, and
        /// callers filter them.
        /// </summary>
        private void GetNavSectionsBetween(Vector2 Start, Vector2 End, ref List<int> OutNavSections, bool bGetNeighbors = false)
        {
            if(!BattleSession.sessionArea.Contains(Start))
            {
                Start = UTILITIES.ClampPositionToRectangle(Start, ref BattleSession.sessionArea);
            }
            if(!BattleSession.sessionArea.Contains(End))
            {
                End = UTILITIES.ClampPositionToRectangle(End, ref BattleSession.sessionArea);
            }
            Point StartPoint = GetNavSectionIndex(Start);
            Point EndPoint = GetNavSectionIndex(End);                        
            OutNavSections.Clear();
            OutNavSections.Add(StartPoint.X + (StartPoint.Y * NavSectionCount));
            Point lastPoint = StartPoint;


            Point tempUpPoint;
            Point tempRightPoint;
            Point tempDownPoint;
            Point tempLeftPoint;
            int upTaxi;
            int rightTaxi;
            int downTaxi;
            int leftTaxi;
            while(!lastPoint.Equals(EndPoint))
            {
                tempUpPoint = lastPoint;
                tempUpPoint.Y = tempUpPoint.Y - 1;
                tempRightPoint = lastPoint;
                tempRightPoint.X = tempRightPoint.X + 1;
                tempDownPoint = lastPoint;
                tempDownPoint.Y = tempDownPoint.Y + 1;
                tempLeftPoint = lastPoint;
                tempLeftPoint.X = tempLeftPoint.X - 1;
                upTaxi = UTILITIES.TaxiDistance(ref EndPoint, ref tempUpPoint);
                rightTaxi = UTILITIES.TaxiDistance(ref EndPoint, ref tempRightPoint);
                downTaxi = UTILITIES.TaxiDistance(ref EndPoint, ref tempDownPoint);
                leftTaxi = UTILITIES.TaxiDistance(ref EndPoint, ref tempLeftPoint);
                // Ties are resolved as follows: up beats right and down beats left only when
                // strictly closer, and the up/right pick beats the down/left pick only when
                // strictly closer. From (0,0) to (2,1) with 20 sections per side, the route is
                // (0,1), (1,1), (2,1), giving indices 0, 20, 21, 22.
                if(upTaxi < rightTaxi)
                {
                    rightTaxi = upTaxi;
                    tempRightPoint = tempUpPoint;
                }
                if(downTaxi < leftTaxi)
                {
                    leftTaxi = downTaxi;
                    tempLeftPoint = tempDownPoint;
                }
                if(rightTaxi < leftTaxi)
                {
                    lastPoint = tempRightPoint;
                }
                else
                {
                    lastPoint = tempLeftPoint;
                }
                OutNavSections.Add(lastPoint.X + (lastPoint.Y * NavSectionCount));
            }
            if(bGetNeighbors)
            {
                // size is captured before the loop, so only the route entries get neighbours, not
                // the neighbours that were just appended.
                int size = OutNavSections.Count;
                int up, down, right, left;
                int curr;
                for (int i = 0; i < size; i++)
                {
                    curr = OutNavSections[i];
                    up = curr - NavSectionCount;
                    down = curr + NavSectionCount;
                    right = curr + 1;
                    left = curr - 1;
                    OutNavSections.Add(up);
                    OutNavSections.Add(down);
                    OutNavSections.Add(right);
                    OutNavSections.Add(left);
                }
            }
        }
        /// <summary>
        /// The session is centred on the origin, so coordinates are shifted by half the session
        /// size before dividing by the section width and flooring. For example, with a session
        /// 20000 wide and 20 sections, each section is 1000 wide: x = -9500 maps to floor(500 /
        /// 1000) = 0, and x = 0 maps to 10.
        /// </summary>
        private Point GetNavSectionIndex(Vector2 Location)
        {
            float nsWidth = BattleSession.sessionSize / NavSectionCount;
            float xIndex = (Location.X + (BattleSession.sessionSize / 2f)) / nsWidth;
            float yIndex = (Location.Y + (BattleSession.sessionSize / 2f)) / nsWidth;
            return new Point((int)Math.Floor(xIndex), (int)Math.Floor(yIndex));
        }
        /// <summary>
        /// Positions outside the session report ready, so anything that waits on this check never
        /// blocks on them.
        /// </summary>
        public bool IsNavSectionReady(Vector2 Location)
        {
            //if an object (like a ship) is outside of the map, disable pathfinding
            if (!BattleSession.sessionArea.Contains(Location))
            {
                return true;
            }
            Point p = GetNavSectionIndex(Location);
            return IsNavSectionReady(p.X + (p.Y * NavSectionCount));
        }
        /// <summary>
        /// With sections off, or with an index outside the grid, this reports ready. Otherwise it
        /// returns the map's flag, which is false for a key the map does not hold.
        /// </summary>
        public bool IsNavSectionReady(int Index)
        {
            if (!this.UseNavSections)
            {
                return true;
            }
            if (Index > this.NavSectionCount * this.NavSectionCount - 1 || Index < 0)
            {
                return true;
            }
            return NavSectionMap.ContainsKey(Index) && NavSectionMap[Index];
        }
        /// <summary>
        /// Called by the construction task itself and again from UpdateNavSectionContructionTasks.
        /// Indices outside the grid are ignored.
        /// </summary>
        private void MarkNavSectionReady(int Index)
        {
            if (Index > this.NavSectionCount * this.NavSectionCount - 1 || Index < 0)
            {
                return;
            }

            NavSectionMap[Index] = true;
        }        
        /// <summary>
        /// Starts at the session's top-left corner (-sessionSize/2, -sessionSize/2), adds the
        /// section's offset, then the area's offset inside it. With NavAreaCount 2, area (0,0) is
        /// the section's top-left corner and (1,1) its bottom-right, which is how
        /// constructNavSectionFunc finds a section's bounds.
        /// </summary>
        public static Vector2 GetNavAreaLocationForNavSection(int sectionX, int sectionY, int areaX, int areaY, int NavSectionCount, int NavAreaCount)
        {
            float sectionLength = BattleSession.sessionSize / NavSectionCount;
            Vector2 SessionTopLeft = new Vector2(BattleSession.sessionSize / -2f);
            SessionTopLeft.X += sectionX * sectionLength;
            SessionTopLeft.Y += sectionY * sectionLength;
            SessionTopLeft += GetNavAreaLocationInSection(areaX, areaY, NavSectionCount, NavAreaCount);

            return SessionTopLeft;
        }
        /// <summary>
        /// Spacing is the section length split into NavAreaCount - 1 gaps, so area indices 0
        /// through NavAreaCount - 1 cover the section edge to edge, both borders included.
        /// </summary>
        public static Vector2 GetNavAreaLocationInSection(int areaX, int areaY, int NavSectionCount, int NavAreaCount)
        {
            float delta = BattleSession.sessionSize / NavSectionCount / (NavAreaCount - 1);
            return new Vector2(areaX * delta, areaY * delta);
        }

        /// <summary>
        /// Builds a throwaway QuikGraph graph over the current areas, runs A* from the first area
        /// to the middle one, and counts the path edges. No manager state is changed, and it needs
        /// at least one area.
        /// </summary>
        private void PathfindingTest()
        {
            AdjacencyGraph<NavArea, Edge<NavArea>> graph = new AdjacencyGraph<NavArea, Edge<NavArea>>(false);
            for (int i = 0; i < this.navAreas.Count(); i++)
            {
                graph.AddVertex(this.navAreas[i]);
            }
            for (int i = 0; i < this.navAreas.Count(); i++)
            {
                for (int j = i + 1; j < this.navAreas.Count(); j++)
                {
                    Edge<NavArea> edge = new Edge<NavArea>(this.navAreas[i], this.navAreas[j]);
                    graph.AddEdge(edge);
                    if (i + 5 > j)
                    {
                        break;
                    }
                }
            }
            NavArea target = this.navAreas[this.navAreas.Count() / 2];

            Func<Edge<NavArea>, double> edgeDist = (e) => { return Vector2.Distance(e.Source.Position, e.Target.Position); };
            Func<NavArea, double> areaHeuristic = (e) => { return Vector2.Distance(e.Position, target.Position); };
            var pathFinder = new AStarShortestPathAlgorithm<NavArea, Edge<NavArea>>(graph, edgeDist, areaHeuristic);
            
            TryFunc<NavArea, IEnumerable<Edge<NavArea>>> pathGetter = graph.ShortestPathsAStar(edgeDist, areaHeuristic, this.navAreas[0]);

            IEnumerable<Edge<NavArea>> path = new List<Edge<NavArea>>();
            if (pathGetter(this.navAreas[this.navAreas.Count() / 2], out path))
            {
                int edgeCount = 0;                
                foreach (Edge<NavArea> e in path)
                {
                    edgeCount++;
                }
            }
        }
        /// <summary>
        /// Like PathfindingTest but with NavEdge built through MakeNavEdge. Only edges with a
        /// positive Size go in, and searching needs a clearance of 50.
        /// </summary>
        private void GraphConstructionTest()
        {            
            AdjacencyGraph<NavArea, NavEdge> graph = new AdjacencyGraph<NavArea, NavEdge>();
            for (int i = 0; i < this.navAreas.Count(); i++)
            {
                graph.AddVertex(this.navAreas[i]);
            }

            List<int> cache = new List<int>(this.navObstacles.Count);
            for (int i = 0; i < this.navAreas.Count(); i++)
            {
                for (int j = i + 1; j < this.navAreas.Count(); j++)
                {
                    NavEdge edge = NavEdge.MakeNavEdge(this.navAreas[i], this.navAreas[j], this.navObstacles, cache);
                    if (edge.Size > 0)
                    {
                        graph.AddEdge(edge);
                    }
                    if (i + 5 > j)
                    {
                        break;
                    }
                }
            }

            float size = 50f;
            NavArea target = this.navAreas[this.navAreas.Count() / 2];

            // An edge narrower than the required size gets an infinite cost, which keeps A* from
            // routing through it.
            Func<NavEdge, double> edgeDist = (e) => { return (size > e.Size ? double.PositiveInfinity : e.Distance); };
            Func<NavArea, double> areaHeuristic = (e) => { return Vector2.Distance(e.Position, target.Position); };
            TryFunc<NavArea, IEnumerable<NavEdge>> pathGetter = graph.ShortestPathsAStar(edgeDist, areaHeuristic, this.navAreas[0]);

            IEnumerable<NavEdge> path = new List<NavEdge>();

            if (pathGetter(this.navAreas[this.navAreas.Count() / 2], out path))
            {
                int edgeCount = 0;
                foreach (NavEdge e in path)
                {
                    edgeCount++;
                }
            }
        }

        #region pathfinding functions
        /// <summary>
        /// Runs on a pool thread while Update schedules nothing, because the areas are not ready
        /// yet. It rebuilds the obstacle index, adds the section grid areas to the terrain-pass
        /// areas, drops duplicates, areas fully inside an obstacle and areas inside other areas,
        /// merges close pairs, and finally rebuilds navTree from what remains.
        /// </summary>
        private static void navDataProcessingFunc(Object state)
        {
            NavDataProcessingTaskState taskState = (NavDataProcessingTaskState)state;
            NavigationManager nManager = taskState.navManager;

            //build obstacle tree
            nManager.obstacleTree.Clear();

            for (int i = 0; i < nManager.navObstacles.Count; i++)
            {
                nManager.obstacleTree.Add(nManager.navObstacles[i]);
            }

            //get nav areas from nav sections             
            if (nManager.UseNavSections)
            {
                // Every section contributes SectionNavAreaCount² areas of radius 20. With 20
                // sections and 3 per side that is 3600 areas, but shared borders leave only 41 ×
                // 41 = 1681 distinct positions once duplicates are removed.
                float sectionLength = BattleSession.sessionSize / nManager.NavSectionCount;
                for (int cIndex = 0; cIndex < nManager.NavSectionCount; cIndex++)
                {
                    for (int rIndex = 0; rIndex < nManager.NavSectionCount; rIndex++)
                    {
                        for (int c = 0; c < nManager.SectionNavAreaCount; c++)
                        {
                            for (int r = 0; r < nManager.SectionNavAreaCount; r++)
                            {                                
                                Vector2 areaPos = GetNavAreaLocationForNavSection(cIndex, rIndex, c, r, nManager.NavSectionCount, nManager.SectionNavAreaCount);
                                
                                nManager.navAreas.Add(new NavArea(areaPos, 20, NavArea.AreaType.Main));                                
                            }

                        }
                    }
                }                
            }

            List<int> areaRemovalQueue = new List<int>(nManager.navAreas.Count);
            HashSet<int> usedIndices = new HashSet<int>();

            //first remove duplicates of navAreas
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {                
                Vector2 mPos = nManager.navAreas[i].Position;
                float mRad = nManager.navAreas[i].Radius;

                for (int j = 0; j < nManager.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    Vector2 oPos = nManager.navAreas[j].Position;
                    float oRad = nManager.navAreas[j].Radius;

                    //check to see if they're the same circle at all
                    if (mPos == oPos && mRad == oRad)
                    {
                        nManager.navAreas[i] = nManager.navAreas[nManager.navAreas.Count - 1];
                        nManager.navAreas.RemoveAt(nManager.navAreas.Count - 1);
                        i--;

                        break;
                    }
                }
            }

            
            List<NavObstacle> results = new List<NavObstacle>();
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {
                Vector2 mPos = nManager.navAreas[i].Position;
                float mRad = nManager.navAreas[i].Radius;

                // Only obstacles whose bounding squares meet this area's square are candidates,
                // which avoids testing every obstacle.
                nManager.obstacleTree.GetItems(UTILITIES.MakeRectangle(mPos.ToPoint(), 1 + mRad  * 2), ref results);
                for (int j = 0; j < results.Count; j++)
                {
                    Vector2 oPos = results[j].Position;
                    float oRad = results[j].Radius;

                    //check for collisions
                    if (Vector2.Distance(mPos, oPos) + mRad <= oRad)
                    {
                        // usedIndices keeps an index from being queued twice across this pass and
                        // the containment pass below. A duplicate index would remove an extra
                        // element.
                        if (usedIndices.Contains(i))
                        {
                            break;
                        }
                        areaRemovalQueue.Add(i);
                        usedIndices.Add(i);

                        break;
                    }
                }
            }

            //actually remove all the bad circles
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {
                Vector2 mPos = nManager.navAreas[i].Position;
                float mRad = nManager.navAreas[i].Radius;

                for (int j = 0; j < nManager.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    Vector2 oPos = nManager.navAreas[j].Position;
                    float oRad = nManager.navAreas[j].Radius;

                    //check to see if a circle contains all of another circle (or if they're literally identical-kind of bad)
                    float dist = Vector2.Distance(mPos, oPos);
                    // Queues area i when it lies strictly inside area j, or when the two share a
                    // centre.
                    if (dist + mRad < oRad || dist == 0) //this here to remove circles positioned inside other circles
                    {
                        if (usedIndices.Contains(i))
                        {
                            break;
                        }
                        areaRemovalQueue.Add(i);
                        usedIndices.Add(i);

                        break;
                    }
                }
            }
            
            // Removing from the highest queued index down means the last element swapped into a
            // hole is never itself still queued. Every queued index left is lower than the hole,
            // and the moved element came from at or above it.
            areaRemovalQueue.Sort();
            for (int i = areaRemovalQueue.Count - 1; i >= 0; i--)
            {
                nManager.navAreas[areaRemovalQueue[i]] = nManager.navAreas[nManager.navAreas.Count - 1];
                nManager.navAreas.RemoveAt(nManager.navAreas.Count - 1);
            }
            

            //merge or remove circles that are too close together
            float distanceSquared = nManager.AreaMergeDistance * nManager.AreaMergeDistance;
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {
                //setup stuff
                Vector2 mPos = nManager.navAreas[i].Position;
                float mRad = nManager.navAreas[i].Radius;

                for (int j = 0; j < nManager.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    bool stop = false;
                    Vector2 oPos = nManager.navAreas[j].Position;
                    float oRad = nManager.navAreas[j].Radius;

                    //if they are too close
                    if (Vector2.DistanceSquared(mPos, oPos) <= distanceSquared)
                    {
                        //construct a new circle
                        NavArea newArea = new NavArea();
                        if(nManager.navAreas[i].Type == NavArea.AreaType.Main || nManager.navAreas[j].Type == NavArea.AreaType.Main)
                        {
                            newArea.Type = NavArea.AreaType.Main;
                        }

                        // normal of vector between the two circles
                        Vector2 norm = Vector2.Normalize(oPos - mPos);
                                                
                        // points outside of the circles on each side (between the two circles)
                        Vector2 m = mPos - norm * mRad;
                        Vector2 o = oPos + norm * oRad;

                        //new stuff
                        newArea.Position = m + norm * Vector2.Distance(m, o) / 2f;
                        newArea.Radius = Vector2.Distance(newArea.Position, m);

                        nManager.navAreas[i] = newArea;

                        //cut down the list
                        nManager.navAreas[j] = nManager.navAreas[nManager.navAreas.Count - 1];
                        nManager.navAreas.RemoveAt(nManager.navAreas.Count - 1);

                        i--;

                        stop = true;
                    }
                    if (stop)
                    {
                        break;
                    }
                }
            }
            

            //update tree
            nManager.navTree.Clear();
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {
                nManager.navTree.Add(nManager.navAreas[i]);
            }                        
        }
        /// <summary>
        /// Builds the graph for one section on a pool thread. It takes the areas whose squares meet
        /// the section rectangle, links each to nearby areas through MakeNavEdge, and drops any
        /// area that gains no edge from the index and the graph.
        /// </summary>
        private static void constructNavSectionFunc(Object state)
        {
            NavSectionConstructionTaskState taskState = (NavSectionConstructionTaskState)state;
            NavigationManager nManager = taskState.navManager;

            //find rect of nav section            
            int sectionX = taskState.SectionIndex % nManager.NavSectionCount;
            int sectionY = taskState.SectionIndex / nManager.NavSectionCount;
            Vector2 SectionTopLeft = GetNavAreaLocationForNavSection(sectionX, sectionY, 0, 0, nManager.NavSectionCount, 2);
            Vector2 SectionBottomRight = GetNavAreaLocationForNavSection(sectionX, sectionY, 1, 1, nManager.NavSectionCount, 2);
            // The union of two zero-sized rectangles at the section's corners gives the section's
            // own rectangle.
            Rectangle SectionRect = Rectangle.Union(UTILITIES.MakeRectangle(SectionTopLeft.ToPoint(), 0), UTILITIES.MakeRectangle(SectionBottomRight.ToPoint(), 0));

            List<NavArea> AreaQueue = new List<NavArea>();

            nManager.navTree.GetItems(SectionRect, ref AreaQueue);
            for (int i = 0; i < AreaQueue.Count; i++)
            {
                nManager.NavGraph.AddVertex(AreaQueue[i]);
            }

            List<NavArea> localAreas = new List<NavArea>();
            List<NavObstacle> localObstacles = new List<NavObstacle>();
            List<int> cache = new List<int>(nManager.navObstacles.Count);
            bool bNavEdgeAdded = false;
            for (int i = 0; i < AreaQueue.Count; i++)
            {
                bNavEdgeAdded = false;
                NavArea A = AreaQueue[i];

                //for each element in that list, find nav areas that are within X distance and add an edge                
                float dist = BattleSession.sessionSize / nManager.NavSectionCount / (nManager.SectionNavAreaCount - 1);
                nManager.navTree.GetItems(UTILITIES.MakeRectangle(A.Position.ToPoint(), 2 * dist), ref localAreas);
                for (int j = 0; j < localAreas.Count; j++)
                {
                    NavArea B = localAreas[j];
                    if (!A.Equals(B))//should be unique
                    {
                        Vector2 midPoint = Vector2.Lerp(B.Position, A.Position, .5f);
                        // The obstacle query box is centred between A and B and grows with both
                        // radii, the largest ship radius and the gap between them, so any obstacle
                        // that could narrow the passage is included.
                        float MidRad = 2 * (A.Radius + B.Radius + MaxShipRadius) + Vector2.Distance(B.Position, A.Position);
                        SectionRect = UTILITIES.MakeRectangle(midPoint.ToPoint(), MidRad);
                        nManager.obstacleTree.GetItems(SectionRect, ref localObstacles);
                        NavEdge edge = NavEdge.MakeNavEdge(A, B, localObstacles, cache);
                        if (edge.Size > 0)
                        {
                            // B may lie in a section not built yet: its vertex comes in with the edge.
                            nManager.NavGraph.AddVerticesAndEdge(edge);
                            bNavEdgeAdded = true;
                        }
                    }
                }

                //if the area has no neighbors, toss it out and go back an index
                if (!bNavEdgeAdded)
                {

                    nManager.navTree.Remove(AreaQueue[i]);
                    nManager.NavGraph.RemoveVertex(AreaQueue[i]);
                    if (AreaQueue.Count > 0)
                    {
                        AreaQueue[i] = AreaQueue[AreaQueue.Count - 1];
                    }
                    AreaQueue.RemoveAt(AreaQueue.Count - 1);
                    i--;
                }
            }

            //mark index as built
            nManager.MarkNavSectionReady(taskState.SectionIndex);
        }
        /// <summary>
        /// Adds every area as a vertex, then for each area from startIndex to endIndex queries a
        /// box one section long and adds a NavEdge to each neighbour whose edge has a positive
        /// Size. This relies on both spatial indexes having been built by the nav-data task.
        /// </summary>
        private static GraphConstructionResult constructGraphFunc(Object state)
        {
            GraphConstructionTaskState taskState = (GraphConstructionTaskState)state;
            NavigationManager nManager = taskState.navManager;
            GraphConstructionResult result = new GraphConstructionResult();
            result.Edges = new List<Edge<NavArea>>();

            //the obstacle tree should already be built
                                         
            //add all of the navareas as nodes
            for (int i = 0; i < nManager.navAreas.Count; i++)
            {
                nManager.NavGraph.AddVertex(nManager.navAreas[i]);
            }
                        
            //for each navigation area:
            List<NavArea> localAreas = new List<NavArea>();
            List<NavObstacle> localObstacles = new List<NavObstacle>();
            Rectangle localObstacleRect = new Rectangle();
            List<int> cache = new List<int>(nManager.navObstacles.Count);
            for (int i = taskState.startIndex; i <= taskState.endIndex; i++)
            {
                NavArea A = nManager.navAreas[i];
                
                //for each element in that list, find nav areas that are within X distance and add an edge                
                float dist = BattleSession.sessionSize / nManager.NavSectionCount;
                nManager.navTree.GetItems(UTILITIES.MakeRectangle(A.Position.ToPoint(), dist), ref localAreas);
                for (int j = 0; j < localAreas.Count; j++)
                {
                    NavArea B = localAreas[j];
                    if (!A.Equals(B))//should be unique
                    {
                        Vector2 midPoint = Vector2.Lerp(B.Position, A.Position, .5f);
                        float MidRad =  2 * (A.Radius + B.Radius + MaxShipRadius) + Vector2.Distance(B.Position, A.Position);
                        localObstacleRect = UTILITIES.MakeRectangle(midPoint.ToPoint(), MidRad);
                        nManager.obstacleTree.GetItems(localObstacleRect, ref localObstacles);
                        NavEdge edge = NavEdge.MakeNavEdge(A, B, localObstacles, cache);
                        if (edge.Size > 0)
                        {
                            nManager.NavGraph.AddEdge(edge);
                        }
                    }
                }
            }          

            taskState.state = GraphConstructionTaskState.State.Completed;
            return result;
        }
        /// <summary>
        /// Runs on a pool thread with the request as its state. It maps start and target to nav
        /// areas, runs A* over NavGraph, and turns the area path into waypoints. The request's
        /// state ends as Completed, or as Aborted when no start area exists or the area path is
        /// empty.
        /// </summary>
        private static PathfindingResult pathfindFunc(Object state)
        {
            PathfindingRequest taskState = (PathfindingRequest)state;

            PathfindingResult result = new PathfindingResult();

            NavigationManager nManager = taskState.navManager;

            //get path points by trying to build the navsection
            NavArea startArea, endArea;
            bool bStartArea = false;
            bool bTargetArea = false;

            //find nearest navarea that doesn't collide with the nav obstacles(terrain, ports, etc)
            bStartArea = nManager.FindNearestNavArea(taskState.StartPos, taskState.AgentSize, out startArea);
            if (!bStartArea)
            {
                bStartArea = nManager.FindNearestNavArea(taskState.StartPos, taskState.AgentSize, out startArea, false);
            }

            bTargetArea = nManager.FindNearestNavArea(taskState.TargetPos, taskState.AgentSize, out endArea);
            if (!bTargetArea)
            {
                bTargetArea = nManager.FindNearestNavArea(taskState.TargetPos, taskState.AgentSize, out endArea, false);
            }
            
            if (bStartArea)
            {
                if (!bTargetArea && !taskState.AllowPartialPath)
                {
                    taskState.state = PathfindingRequest.State.Aborted;
                    return result;
                }
                taskState.StartArea = startArea;
                taskState.EndArea = endArea;
            }
            else
            {
                taskState.state = PathfindingRequest.State.Aborted;
                return result;
            }


            AStarPathfinding pathfinding = new AStarPathfinding(taskState.navManager.NavGraph);
            pathfinding.AgentSize = taskState.AgentSize;
            if (pathfinding.setStartAndEnd(taskState.StartArea, taskState.EndArea))                 
            {
                // The path found is copied in reverse order of CurrentPath. With NoPathFound, or
                // when the start and end cannot be set, the path is empty.
                pathfinding.advancePath(0);

                if (pathfinding.RequestState == PathingRequestState.PathFound)
                {
                    result.Path = new List<NavArea>();
                    int j = 0;
                    for (int i = pathfinding.CurrentPath.Count - 1; i >= 0; i--)
                    {
                        result.Path.Add(pathfinding.CurrentPath[i]);
                        j++;
                    }
                }
                else if (pathfinding.RequestState == PathingRequestState.NoPathFound)
                {
                    result.Path = new List<NavArea>();
                }
            }
            else
            {
                result.Path = new List<NavArea>();
            }            

            //we now have a path
            //build points from nav areas
            List<Vector2> points = new List<Vector2>(2 + (taskState.SubdividePath == true ? result.Path.Count * 3 : result.Path.Count));
            
            //we will add in points every X distance
            float divergence = Math.Max(taskState.AgentSize * 4, 100);

            points.Add(taskState.StartPos);
            if (taskState.SubdividePath)
            {
                if (result.Path.Count > 0)
                {
                    SubdivideSegment(taskState.StartPos, result.Path[0].Position, divergence, points);
                    points.Add(result.Path[0].Position);

                    for (int i = 1; i < result.Path.Count; i++)
                    {
                        SubdivideSegment(result.Path[i - 1].Position, result.Path[i].Position, divergence, points);
                        points.Add(result.Path[i].Position);
                    }
                    SubdivideSegment(result.Path[result.Path.Count - 1].Position, taskState.TargetPos, divergence, points);
                }
                else
                {
                    SubdivideSegment(taskState.StartPos, taskState.TargetPos, divergence, points);
                }
            }
            else
            {
                for(int i = 0; i < result.Path.Count; i++)
                {
                    points.Add(result.Path[i].Position);
                }
            }

            points.Add(taskState.TargetPos);

            // Waypoints are stored even for an aborted empty path. They then run straight from the
            // start to the target, subdivided.
            taskState.Path = points.ToArray();             
            if (result.Path.Count == 0)
            {
                taskState.state = PathfindingRequest.State.Aborted;
                return result;
            }

            taskState.state = PathfindingRequest.State.Completed;
            taskState.Result = result;
            return result;
        }
        /// <summary>
        /// Appends floor(length / SubdivideDistance) evenly spaced interior points, leaving out
        /// both endpoints. For example, a length of 250 with distance 100 gives 2 points at one
        /// third and two thirds of the way, while a length of 90 gives none. Equal endpoints or a
        /// non-positive distance add nothing.
        /// </summary>
        private static void SubdivideSegment(Vector2 start, Vector2 end, float SubdivideDistance, List<Vector2> outPath)
        {
            if (outPath == null)
                return;
            if (start == end)
                return;
            if (SubdivideDistance <= 0)
                return;
            Vector2 distVect = end - start;
            float dist = (float)Math.Floor(distVect.Length() / SubdivideDistance);
            if (dist > 0)            
            {
                Vector2 div = distVect / (dist + 1);
                for (float c = 1; c <= dist; c++)
                {
                    outPath.Add(start + c * div);
                }
            }   
        }
        /// <summary>
        /// Marks the request completed at once, then holds a pool thread for five seconds and
        /// returns an empty result.
        /// </summary>
        private static PathfindingResult pathfindTestFunc(Object state)
        {
            ((PathfindingRequest)state).state = PathfindingRequest.State.Completed;
            System.Threading.Thread.Sleep(5000);
            return new PathfindingResult();
        }
        /// <summary>
        /// Starts ten sleeping test tasks and spins on the calling thread until each has been
        /// collected.
        /// </summary>
        private void ThreadingTest()
        {
            List<Task<PathfindingResult>> tasks = new List<Task<PathfindingResult>>();
            TaskFactory<PathfindingResult> taskFactory = new TaskFactory<PathfindingResult>();
            for (int i = 0; i < 10; i++)
            {                
                Object stateObj = new PathfindingRequest();
                tasks.Add(taskFactory.StartNew(pathfindTestFunc, stateObj));
            }

            while (tasks.Count() > 0)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].IsCompleted)
                    {
                        ((PathfindingRequest)tasks[i].AsyncState).Result = tasks[i].Result;
                        tasks.RemoveAt(i);
                    }
                }
            }
        }        
        /// <summary>
        /// Runs the duplicate and containment pruning from navDataProcessingFunc directly on this
        /// manager. It checks every obstacle linearly instead of going through obstacleTree, and
        /// does no merging.
        /// </summary>
        private void SimplePrunePass()
        {            
            List<int> removalQueue = new List<int>(this.navAreas.Count);
            HashSet<int> usedIndices = new HashSet<int>();

            //first remove duplicates of navAreas
            for (int i = 0; i < this.navAreas.Count; i++)
            {
                Vector2 mPos = this.navAreas[i].Position;
                float mRad = this.navAreas[i].Radius;

                for (int j = 0; j < this.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    Vector2 oPos = this.navAreas[j].Position;
                    float oRad = this.navAreas[j].Radius;

                    //check to see if they're the same circle at all
                    if (mPos == oPos && mRad == oRad)
                    {                        
                        this.navAreas[i] = this.navAreas[this.navAreas.Count - 1];
                        this.navAreas.RemoveAt(this.navAreas.Count - 1);
                        i--;

                        break;
                    }
                }
            }

            for (int i = 0; i < this.navAreas.Count; i++)
            {
                Vector2 mPos = this.navAreas[i].Position;
                float mRad = this.navAreas[i].Radius;

                for (int j = 0; j < this.navObstacles.Count; j++)
                {
                    Vector2 oPos = this.navObstacles[j].Position;
                    float oRad = this.navObstacles[j].Radius;

                    //check for collisions
                    if (Vector2.Distance(mPos, oPos) + mRad <= oRad)
                    {
                        if (usedIndices.Contains(i))
                        {
                            break;
                        }
                        removalQueue.Add(i);
                        usedIndices.Add(i);

                        break;
                    }
                }
            }

            //actually remove all the bad circles
            for (int i = 0; i < this.navAreas.Count; i++)
            {
                Vector2 mPos = this.navAreas[i].Position;
                float mRad = this.navAreas[i].Radius;

                for (int j = 0; j < this.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    Vector2 oPos = this.navAreas[j].Position;
                    float oRad = this.navAreas[j].Radius;

                    //check to see if a circle contains all of another circle (or if they're literally identical-kind of bad)
                    float dist = Vector2.Distance(mPos, oPos);
                    if (dist + mRad < oRad || dist == 0) //this here to remove circles positioned inside other circles
                    {
                        if (usedIndices.Contains(i))
                        {
                            break;
                        }
                        removalQueue.Add(i);
                        usedIndices.Add(i);

                        break;
                    }
                }
            }

            removalQueue.Sort();
            for (int i = removalQueue.Count - 1; i >= 0; i--)
            {
                this.navAreas[removalQueue[i]] = this.navAreas[this.navAreas.Count - 1];
                this.navAreas.RemoveAt(this.navAreas.Count - 1);
            }
        }
        /// <summary>
        /// Only pairs that actually overlap, with centre distance at most the sum of the radii, are
        /// considered. They merge when the overlap divided by the smaller circle's area reaches
        /// CrossAreaMergeRatio; for example, 0.8 against 0.75 merges. The pair is then replaced by
        /// the bounding circle from mergeCircles, if that call succeeds.
        /// </summary>
        private void SimpleMergePass_AreaBased()
        {
            //merge circles that are too close together            
            for (int i = 0; i < this.navAreas.Count; i++)
            {
                //setup stuff
                Vector2 mPos = this.navAreas[i].Position;
                float mRad = this.navAreas[i].Radius;
                float mArea = UTILITIES.circleArea(mRad);

                for (int j = 0; j < this.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    bool stop = false;
                    Vector2 oPos = this.navAreas[j].Position;
                    float oRad = this.navAreas[j].Radius;
                    float oArea = UTILITIES.circleArea(oRad);

                    //distance between the two centers
                    if (Vector2.DistanceSquared(mPos, oPos) > (mRad + oRad) * (mRad + oRad))
                    {
                        //they aren't close enough to merge, continue
                        continue;
                    }

                    //if they are close enough to effectively merge into one:
                    //1: find the relative size of the area of overlap between the two circles
                    //2: check if % is greater than the required threshold
                    //3: if it is, try to build a new circle
                    //4: discard the other circle 

                    //find the relative size of the overlap between the two circles                    
                    int ratio = UTILITIES.crossAreaOfCircles(ref mPos, ref oPos, mRad, oRad) / Math.Min(mArea, oArea) >= this.CrossAreaMergeRatio ? 1 : 0;

                    //if it's big enough, we'll start the process of merging the two circles
                    if (ratio == 1)
                    {
                        //build a new bounding circle
                        NavArea newArea = new NavArea();
                        if (UTILITIES.mergeCircles(ref mPos, ref oPos, mRad, oRad, out newArea.Position, out newArea.Radius))
                        {
                            if (this.navAreas[i].Type == NavArea.AreaType.Main || this.navAreas[j].Type == NavArea.AreaType.Main)
                            {
                                newArea.Type = NavArea.AreaType.Main;
                            }
                            this.navAreas[i] = newArea;
                            this.navAreas[j] = this.navAreas[this.navAreas.Count - 1];
                            this.navAreas.RemoveAt(this.navAreas.Count - 1);
                            i--;
                            stop = true;
                        }
                    }
                    if (stop)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same distance test and centre placement as the merge in navDataProcessingFunc, but the
        /// new radius is the larger of the two instead of half the span. For example, radii 20 and
        /// 30 give 30.
        /// </summary>
        private void SimpleMergePass_DistanceBased()
        {            
            //merge or remove circles that are too close together
            float distanceSquared = this.AreaMergeDistance * this.AreaMergeDistance;
            for (int i = 0; i < this.navAreas.Count; i++)
            {
                //setup stuff
                Vector2 mPos = this.navAreas[i].Position;
                float mRad = this.navAreas[i].Radius;

                for (int j = 0; j < this.navAreas.Count; j++)
                {
                    if (i == j)
                        continue;

                    bool stop = false;
                    Vector2 oPos = this.navAreas[j].Position;
                    float oRad = this.navAreas[j].Radius;

                    //if they are too close
                    if (Vector2.DistanceSquared(mPos, oPos) <= distanceSquared)
                    {
                        //construct a new circle
                        NavArea newArea = new NavArea();
                        if (this.navAreas[i].Type == NavArea.AreaType.Main || this.navAreas[j].Type == NavArea.AreaType.Main)
                        {
                            newArea.Type = NavArea.AreaType.Main;
                        }

                        // normal of vector between the two circles
                        Vector2 norm = Vector2.Normalize(oPos - mPos);

                        // points outside of the circles on each side (between the two circles)
                        Vector2 m = mPos - norm * mRad;
                        Vector2 o = oPos + norm * oRad;

                        newArea.Position = m + norm * Vector2.Distance(m, o) / 2f;
                        newArea.Radius = Math.Max(this.navAreas[i].Radius, this.navAreas[j].Radius);

                        this.navAreas[i] = newArea;
                        //cut down the list
                        this.navAreas[j] = this.navAreas[this.navAreas.Count - 1];
                        this.navAreas.RemoveAt(this.navAreas.Count - 1);

                        i--;

                        stop = true;
                    }
                    if (stop)
                    {
                        break;
                    }
                }
            }
        }
        #endregion
                
        /// <summary>
        /// Submits a request to find a path from the start location to the target location.  Returns the request ID or -1 if navigation isn't ready.  Query this ID once complete to get the pathfinding results.
        /// </summary>
        public int Pathfind(Vector2 start, Vector2 destination, float agentSize, bool allowPartialPath = false)
        {
            if (!CanPathfind())
            {
                return -1;
            }
            
            PathfindingRequest request = new PathfindingRequest();
            request.navManager = this;
            request.TimeRequested = DateTime.Now;            
            request.AllowPartialPath = allowPartialPath;            
            request.SubdividePath = true;
            request.StartPos = start;
            request.TargetPos = destination;
            request.AgentSize = agentSize;
            // The null placeholder makes HasPathfindingRequest true at once, before any task runs.
            // Dictionary.Add throws if the ID is already present.
            request.ID = this.PathfindingID;

            this.pathfindingRequestsMap.Add(request.ID, null);
            this.pendingPathfindingRequests.Enqueue(request);

            return request.ID;

        }
        /// <summary>
        /// True from submission until the request is taken, or dropped for waiting longer than
        /// MaxPathfindingRequestAge.
        /// </summary>
        public bool HasPathfindingRequest(int requestID)
        {
            return this.pathfindingRequestsMap.ContainsKey(requestID);
        }
        /// <summary>
        /// Returns the completed pathfinding request.  If it isn't ready, or if the navigation manager isn't ready, this will return null.
        /// </summary>
        public PathfindingRequest TakeRequest(int requestID)
        {
            if (!CanPathfind())
            {
                return null;
            }

            //get the completed request
            if (this.pathfindingRequestsMap.ContainsKey(requestID))
            {
                PathfindingRequest request = this.pathfindingRequestsMap[requestID];
                if (request != null && request.state != PathfindingRequest.State.Computing)
                {
                    this.pathfindingRequestsMap.Remove(requestID);
                    return request;
                }
            }
            return null;
        }
    }
}
