using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// The robot barkeep's conversation as the bar's talk button starts it (startConvo): its
    /// dialogue opens on the greeting, and a drink ordered leads back to the greeting.
    /// </summary>
    [Collection("Graphics")]
    public class RobotBarkeepTests
    {
        readonly GraphicsFixture gfx;

        public RobotBarkeepTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
        }

        [Fact]
        public void ADrinkOrderedLeadsBackToTheGreeting()
        {
            Texture2D[] oldArt = SCREEN_MANAGER.GameArt;
            SpriteFont old14 = SCREEN_MANAGER.FF14, old16 = SCREEN_MANAGER.FF16;
            DialogueSelectRev2 oldDialogue = SCREEN_MANAGER.dialogue;
            // The dialogue box measures its lines in the game's fonts and sizes the portrait by
            // GameArt[1].
            SCREEN_MANAGER.GameArt = new[] { null, new Texture2D(gfx.Device, 1, 1) };
            SCREEN_MANAGER.FF14 = gfx.Content.Load<SpriteFont>("Forgotten14");
            SCREEN_MANAGER.FF16 = gfx.Content.Load<SpriteFont>("Forgotten16");
            RobotBarkeep barkeep = new RobotBarkeep();
            // His portraits count as loaded: their content manager is the running game's.
            typeof(NPCAgent).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(barkeep, true);
            try
            {
                barkeep.startConvo();
                DialogueTree greeting = (DialogueTree)typeof(DialogueSelectRev2).GetField("tree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SCREEN_MANAGER.dialogue);
                Assert.Equal("WOULD YOU LIKE A DRINK?", greeting.text);
                // The drink's reply: its first option ("..." or a sass line) is thanked, and that
                // line's one option is the greeting.
                DialogueTree reply = greeting.options["Yes"].options["Beer"];
                Assert.Same(greeting, reply.options.Values.First().options.Values.Single());
            }
            finally
            {
                SCREEN_MANAGER.GameArt = oldArt;
                SCREEN_MANAGER.FF14 = old14;
                SCREEN_MANAGER.FF16 = old16;
                SCREEN_MANAGER.dialogue = oldDialogue;
            }
        }

        [Fact]
        public void APassengerLoadedFromASaveOpensItsPitch()
        {
            // Guards GenericPassenger(BinaryReader): a loaded passenger had no convoRandomizer, so
            // the first talk threw a NullReferenceException instead of opening the dialogue.
            Texture2D[] oldArt = SCREEN_MANAGER.GameArt;
            SpriteFont old14 = SCREEN_MANAGER.FF14, old16 = SCREEN_MANAGER.FF16;
            DialogueSelectRev2 oldDialogue = SCREEN_MANAGER.dialogue;
            BattleSession oldSession = PLAYER.currentSession;
            SCREEN_MANAGER.GameArt = new[] { null, new Texture2D(gfx.Device, 1, 1) };
            SCREEN_MANAGER.FF14 = gfx.Content.Load<SpriteFont>("Forgotten14");
            SCREEN_MANAGER.FF16 = gfx.Content.Load<SpriteFont>("Forgotten16");
            // The pitch pauses the session the bar is in.
            PLAYER.currentSession = new BattleSession();
            // A saved passenger's record as writeData stores it, read back as a game load does.
            MemoryStream save = new MemoryStream();
            BinaryWriter w = new BinaryWriter(save);
            w.Write("Passenger");
            w.Write("Ada");
            w.Write(false);
            save.Position = 0;
            NPCAgent passenger = AGENTBAG.readAgent(new BinaryReader(save));
            typeof(NPCAgent).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(passenger, true);
            try
            {
                SCREEN_MANAGER.dialogue = null;
                passenger.startConvo();
                Assert.NotNull(SCREEN_MANAGER.dialogue);
                Assert.True(PLAYER.currentSession.paused);
            }
            finally
            {
                SCREEN_MANAGER.GameArt = oldArt;
                SCREEN_MANAGER.FF14 = old14;
                SCREEN_MANAGER.FF16 = old16;
                SCREEN_MANAGER.dialogue = oldDialogue;
                PLAYER.currentSession = oldSession;
            }
        }
    }
}
