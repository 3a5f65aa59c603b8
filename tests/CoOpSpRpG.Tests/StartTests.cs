using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

// A MonoGame game owns its window and device: the tests that make one run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// One stop of the tour of the main menu: a screen opened through the menu's own action. Each
    /// subclass in this assembly is visited once, in name order, in the one game the start test runs
    /// (a MonoGame game runs once in a process).
    /// </summary>
    public abstract class MenuVisit
    {
        /// <summary>Opens the screen through the menu's own button action.</summary>
        public abstract void open(RootMenuRev2 menu);

        /// <summary>True once the screen that open leads to is up and running.</summary>
        public abstract bool arrived();

        /// <summary>Frames the screen runs after it has arrived.</summary>
        public virtual int frames { get { return 60; } }

        /// <summary>
        /// How long the stop may take to arrive, in the game's own time (its fixed step, 1/60 s an
        /// update): a slower machine plays the same stop in more of the clock's. A stop that plays a
        /// quest takes longer.
        /// </summary>
        public virtual TimeSpan timeout { get { return TimeSpan.FromMinutes(1); } }

        /// <summary>Goes back to the main menu.</summary>
        public virtual void back() { SCREEN_MANAGER.goto_screen("menu"); }

        /// <summary>The stop's name, and where it stands in its play if it tells.</summary>
        public override string ToString() { return GetType().Name; }

        /// <summary>Calls one of the menu's private button actions, as its button does.</summary>
        protected static void press(RootMenuRev2 menu, string action)
        {
            typeof(RootMenuRev2).GetMethod(action, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(menu, new object[] { null });
        }
    }

    /// <summary>
    /// The start: Program's Game1 loads its content, runs the asset loader and shows the main menu;
    /// the menu's buttons open their screens (the MenuVisit subclasses); the menu's own Exit action
    /// ends the program.
    /// </summary>
    public class StartTests
    {
        /// <summary>Watches the running game from inside its update loop.</summary>
        class MenuWatcher : GameComponent
        {
            readonly Stopwatch clock = Stopwatch.StartNew();
            public TimeSpan? menuAfter;
            public bool timedOut;

            public MenuWatcher(Game game) : base(game) { }

            readonly System.Collections.Generic.Queue<MenuVisit> visits = new System.Collections.Generic.Queue<MenuVisit>(
                System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(typeof(MenuVisit).Assembly.GetTypes(),
                    t => t.IsSubclassOf(typeof(MenuVisit)) && !t.IsAbstract), t => t.Name), t => (MenuVisit)Activator.CreateInstance(t)));
            MenuVisit visit;
            bool visitArrived;
            int framesLeft;
            TimeSpan visitStarted;
            MenuVisit left;
            public string failure;

            public override void Update(GameTime gameTime)
            {
                if (menuAfter == null && SCREEN_MANAGER.ActiveScreen is RootMenuRev2)
                    menuAfter = clock.Elapsed;
                if (menuAfter == null)
                {
                    if (clock.Elapsed > TimeSpan.FromMinutes(2))
                    {
                        timedOut = true;
                        Game.Exit();
                    }
                    return;
                }
                if (visit != null)
                {
                    if (!visitArrived)
                    {
                        visitArrived = visit.arrived();
                        if (!visitArrived && gameTime.TotalGameTime - visitStarted > visit.timeout)
                        {
                            failure = visit + " did not arrive: " + SCREEN_MANAGER.ActiveScreen;
                            Game.Exit();
                        }
                    }
                    else if (--framesLeft == 0)
                    {
                        // Game1 logs a screen's exception and sends it back to the menu.
                        if (!visit.arrived())
                        {
                            failure = visit.GetType().Name + " stopped: " + SCREEN_MANAGER.ActiveScreen;
                            Game.Exit();
                        }
                        visit.back();
                        left = visit;
                        visitStarted = gameTime.TotalGameTime;
                        visit = null;
                    }
                    return;
                }
                // A stop's way back (a world's save and exit) that never reaches the menu fails the tour.
                if (left != null && !(SCREEN_MANAGER.ActiveScreen is RootMenuRev2) && gameTime.TotalGameTime - visitStarted > TimeSpan.FromMinutes(3))
                {
                    failure = left.GetType().Name + " did not return to the menu: " + SCREEN_MANAGER.ActiveScreen;
                    Game.Exit();
                }
                if (SCREEN_MANAGER.ActiveScreen is RootMenuRev2 menu)
                {
                    if (visits.Count > 0)
                    {
                        visit = visits.Dequeue();
                        visitArrived = false;
                        framesLeft = visit.frames;
                        visitStarted = gameTime.TotalGameTime;
                        visit.open(menu);
                    }
                    else if (!SCREEN_MANAGER.exitRequested)
                    {
                        // The Exit button's action: the next update ends the game.
                        typeof(RootMenuRev2).GetMethod("actionExit", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(menu, new object[] { null });
                    }
                }
            }
        }

        [Fact]
        public void TheGameReachesTheMainMenuAndItsExitEndsIt()
        {
            // As `dotnet run` does, the game runs in its output folder, beside Content and Data.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Game1 logs a screen's exception to logs/crashlog<n>.bin and goes on at the menu.
            string logs = Path.Combine(AppContext.BaseDirectory, "logs");
            if (Directory.Exists(logs))
                Directory.Delete(logs, true);
            MenuWatcher watcher;
            using (var game = new Game1())
            {
                watcher = new MenuWatcher(game);
                game.Components.Add(watcher);
                game.Run();
            }
            Assert.False(watcher.timedOut, "no main menu within two minutes: " + SCREEN_MANAGER.ActiveScreen);
            Assert.NotNull(watcher.menuAfter);
            Assert.True(watcher.failure == null, watcher.failure);
            Assert.True(SCREEN_MANAGER.exitRequested);
            // A quest's own failures are logged apart ("Quest update"): the first tutorial's setup
            // finds the start ship's consoles.
            if (Directory.Exists(logs))
                foreach (string log in Directory.GetFiles(logs))
                {
                    string text = File.ReadAllText(log);
                    Assert.DoesNotContain("core game update", text);
                    Assert.False(text.Contains("Quest update") && text.Contains("initialSetupFunc"), text);
                }
        }
    }
}
