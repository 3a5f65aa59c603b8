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
    /// The start: Program's Game1 loads its content, runs the asset loader and shows the main menu;
    /// the menu's own Exit action ends the program.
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

            public override void Update(GameTime gameTime)
            {
                if (menuAfter == null && SCREEN_MANAGER.ActiveScreen is RootMenuRev2 menu)
                {
                    menuAfter = clock.Elapsed;
                    // The Exit button's action: the next update ends the game.
                    typeof(RootMenuRev2).GetMethod("actionExit", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(menu, new object[] { null });
                }
                else if (menuAfter == null && clock.Elapsed > TimeSpan.FromMinutes(2))
                {
                    timedOut = true;
                    Game.Exit();
                }
            }
        }

        [Fact]
        public void TheGameReachesTheMainMenuAndItsExitEndsIt()
        {
            // As `dotnet run` does, the game runs in its output folder, beside Content and Data.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            MenuWatcher watcher;
            using (var game = new Game1())
            {
                watcher = new MenuWatcher(game);
                game.Components.Add(watcher);
                game.Run();
            }
            Assert.False(watcher.timedOut, "no main menu within two minutes: " + SCREEN_MANAGER.ActiveScreen);
            Assert.NotNull(watcher.menuAfter);
            Assert.True(SCREEN_MANAGER.exitRequested);
        }
    }
}
