/*
 * Holds the shared state of a non-player character: its name, roaming timers, portrait asset names
 * and their loaded textures, a crew template, and experience from which a level is derived.
 * Portrait textures live in a private ContentManager that load and unload manage by reference
 * count. Every load call therefore needs a matching unload before the textures are released.
 * Subclasses override the conversation, quest, save and template hooks, whose base versions do
 * nothing or report no quest.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using WaywardExtensions;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

using System.IO;
using ProjectFrankenstein;

namespace CoOpSpRpG
{
    public class NPCAgent
    {
        #region Fields
        /// <summary>
        /// Growth factor between levels: each level needs about 1.2 times the experience of the one
        /// below.
        /// </summary>
        private static float expExponentBase = 1.2f;
        #endregion
        #region Props
        public uint level
        {
            get
            {
                // level = floor(log_1.2(exp) - log_1.2(5000) + 1), never below 0. With exp = 5000
                // both logs are equal and the level is 1, and each further factor of about 1.2
                // adds one level. Any exp below 5000 gives 0. exp = 0 makes the log negative
                // infinity, which Math.Max also turns into 0.
                double baseInc = Math.Log(levelCost, expExponentBase);
                return (uint)Math.Max(Math.Floor(Math.Log(exp, expExponentBase) - (baseInc - 1)), 0);
            }
        }
        #endregion
        #region Members

        public string name;
        public float roamingTimer;
        public float timeTillRoam;
        public float stayDuration;

        /// <summary>
        /// Number of load calls not yet matched by unload; textures are released only when it
        /// returns to 0.
        /// </summary>
        private int referenceCounter;
        /// <summary>
        /// True while the ContentManager and portrait textures exist; stops repeated load calls
        /// from loading twice.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Experience that gives level 1; see level.
        /// </summary>
        const ulong levelCost = 5000;

        private ContentManager content;
        /// <summary>
        /// Content asset names for the three portrait sizes; a null name leaves the matching
        /// texture untouched by load.
        /// </summary>
        public string portraitLarge;
        public string portraitSmall;
        public string portraitTiny;
        public Texture2D pLarge;
        public Texture2D pSmall;
        public Texture2D pTiny;

        public Crew crewTemplate;

        public bool canJoin;
        public bool hasShop;

        public ulong exp;

        #endregion
        #region Methods

        public virtual void getStayDuration()
        {
            // Picks a stay between 80% and 120% of stayDuration: 0.8 × stayDuration plus a random
            // share of 0.4 × stayDuration, so stayDuration 100 gives 80 to 120.
            timeTillRoam = stayDuration - ((stayDuration * 0.2f)) + (float)(RANDOM.NextDouble() * (stayDuration * 0.4));
        }

        /// <summary>
        /// Called when the agent gets focus and the game sets the dialogue
        /// </summary>
        public virtual void startConvo()
        {
        }

        public virtual bool hasQuest()
        {
            return false;
        }
        /// <summary>
        /// Agents need to then send notice that they have completed their dialogue;
        /// </summary>
        public virtual bool finishConvo(float elapsed)
        {
            // The conversation counts as finished once no dialogue is open or the open one is
            // marked for removal.
            return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe;
        }

        public virtual void writeData(BinaryWriter w)
        {
        }

        public void animateCard(float elapsed)
        {
        }

        protected virtual void makeTemplate()
        {
        }

        public Crew getCrew()
        {
            // The template is captured before makeTemplate runs. If an override replaces
            // crewTemplate, the previously held object is the one returned.
            Crew template = crewTemplate;
            if (template != null)
            {
                makeTemplate();
                return template;
            }
            else
            {
                // Without a template, a new default Crew is returned on each call.
                return new Crew();
            }
        }

        #region Prep
        public void load()
        {
            // Every call counts, even when already loaded, so each load must be paired with an
            // unload.
            referenceCounter++;
            if (!loaded)
            {
                loaded = true;

                // A ContentManager per agent lets unload free just this agent's portraits.
                content = new ContentManager(Game1.instance.Services);
                content.RootDirectory = "Content";

                if (portraitLarge != null)
                {
                    try
                    {
                        pLarge = content.Load<Texture2D>(portraitLarge);
                    }
                    catch
                    {
                        // A missing or unloadable asset falls back to shared game art: index 1 for
                        // the large and small portraits, index 0 for the tiny one.
                        pLarge = SCREEN_MANAGER.GameArt[1];
                    }
                }
                if (portraitSmall != null)
                {
                    try
                    {
                        pSmall = content.Load<Texture2D>(portraitSmall);
                    }
                    catch
                    {
                        pSmall = SCREEN_MANAGER.GameArt[1];
                    }
                }
                if (portraitTiny != null)
                {
                    try
                    {
                        pTiny = content.Load<Texture2D>(portraitTiny);
                    }
                    catch
                    {
                        pTiny = SCREEN_MANAGER.GameArt[0];
                    }
                }
            }
        }

        public void unload()
        {
            referenceCounter--;
            // Extra unload calls are clamped at 0 rather than going negative, so a later single
            // load still loads again.
            if (referenceCounter < 0)
            {
                referenceCounter = 0;
            }
            if (referenceCounter == 0 && loaded)
            {
                loaded = false;

                // Drops the texture references before unloading and disposing the ContentManager
                // that owns them.
                pLarge = null;
                pSmall = null;
                pTiny = null;

                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        #endregion Prep
        #endregion
    }
}
