/*
 * Tracks up to maxCrew crew members and shows up to five of them in a follow-team panel, each with
 * an icon, a health bar and a name. Crew report their status through reportStatus into a
 * ConcurrentQueue. update drains that queue, puts unseen crew in the first free crew slot, maps
 * each report to a display slot by name and removes anyone whose state is dead. The crew array is
 * separate from the five-entry names, iconSources and healthScalers arrays: names decides which
 * display slots are drawn, and purgeGarbage pairs crew[i] with names[i] by index. hasCrew, kill,
 * randomCrewName and select find members by name, and the first three ignore dead members.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class CrewTeamWidget
    {
        /// <summary>
        /// Pixel height of a full health bar; health values are scaled into 0..barHeight.
        /// </summary>
        const int barHeight = 30;
        Vector2 _position;
        /// <summary>
        /// Unscaled layout offsets from position: 0 is the name drawer, 1–5 the member frames and
        /// icons, 6–10 the health bars and 11–15 the name text, each group stepping 54 units down;
        /// e.g. the frames sit at Y 36, 90, 144, 198 and 252.
        /// </summary>
        Vector2[] offsets;
        /// <summary>
        /// One source rectangle into the health art per display slot, 6 wide, whose height crops
        /// the bar to the member's last reported health.
        /// </summary>
        Rectangle[] healthScalers;
        /// <summary>
        /// Display slot drawn as selected, or -1 for none.
        /// </summary>
        int selected = -1;
        public Rectangle followCollide;
        /// <summary>
        /// Display slot names; a null entry marks an empty slot that draw skips.
        /// </summary>
        public string[] names;
        public Crew[] crew;
        /// <summary>
        /// Agent whose tiny portrait is drawn in each display slot; putData unloads the old agent
        /// when a slot is reassigned.
        /// </summary>
        NPCAgent[] iconSources;
        /// <summary>
        /// Being a ConcurrentQueue, it can be filled by reportStatus on another thread while update
        /// drains it.
        /// </summary>
        ConcurrentQueue<StatusReport> reports;
        Color nameColor;
        /// <summary>
        /// Setting the position also rebuilds followCollide: a box the size of the scaled
        /// active-widget art, placed just left of position and 7 scaled units down.
        /// </summary>
        public Vector2 position
        {
            get { return _position; }
            set
            {
                _position = value;
                followCollide = new Rectangle(
                    (int) value.X - (int) (SCREEN_MANAGER.MenuArt[(int)MenuArts.followWidgetActive].Width * CONFIG.uiScale),
                    (int) value.Y + (int) (7f * CONFIG.uiScale),
                    (int) (SCREEN_MANAGER.MenuArt[(int)MenuArts.followWidgetActive].Width * CONFIG.uiScale),
                    (int) (SCREEN_MANAGER.MenuArt[(int)MenuArts.followWidgetActive].Height * CONFIG.uiScale)
                );
            }
        }
        /// <summary>
        /// Agents found by crew name through the game's agent tracker; matchNPCList brings this
        /// list in line with crew before grantExp uses it.
        /// </summary>
        List<NPCAgent> agentsSelected = new List<NPCAgent>();

        /// <summary>
        /// Only the crew array is sized by maxCrew; the display arrays always hold five entries, so
        /// at most five members appear in the panel at once.
        /// </summary>
        public CrewTeamWidget(int maxCrew)
        {
            int hPad = 20;
            crew = new Crew[maxCrew];
            healthScalers = new Rectangle[5];
            names = new string[5];
            iconSources = new NPCAgent[5];
            reports = new ConcurrentQueue<StatusReport>();
            nameColor = new Color(94, 99, 112, 255);
            for (int i = 0; i < 5; i++)
            {
                // A bar starts at height 0 and stays empty until the first report for its slot
                // arrives.
                healthScalers[i] = new Rectangle(0, 0, 6, 0);
                names[i] = null;
                iconSources[i] = null;
            }
            offsets = new Vector2[16];
            // The negative X equal to the drawer's width puts the name drawer entirely left of
            // position.
            offsets[0] = new Vector2(-SCREEN_MANAGER.MenuArt[(int)MenuArts.followNameDrawer].Width, 0);
            offsets[1] = new Vector2(-40, 16 + hPad);
            offsets[2] = new Vector2(-40, offsets[1].Y+54);
            offsets[3] = new Vector2(-40, offsets[2].Y+54);
            offsets[4] = new Vector2(-40, offsets[3].Y+54);
            offsets[5] = new Vector2(-40, offsets[4].Y+54);

            offsets[6] = new Vector2(-12, 17 + hPad);
            offsets[7] = new Vector2(-12, offsets[6].Y+54);
            offsets[8] = new Vector2(-12, offsets[7].Y+54);
            offsets[9] = new Vector2(-12, offsets[8].Y+54);
            offsets[10] = new Vector2(-12, offsets[9].Y+54);

            offsets[11] = new Vector2(-34, 43 + hPad);
            offsets[12] = new Vector2(-34, offsets[11].Y+54);
            offsets[13] = new Vector2(-34, offsets[12].Y+54);
            offsets[14] = new Vector2(-34, offsets[13].Y+54);
            offsets[15] = new Vector2(-34, offsets[14].Y+54);
        }

        /// <summary>
        /// If any listed agent no longer matches a living crew member by name, the whole list is
        /// dropped. Each crew member is then checked against the list by name, and a missing one is
        /// looked up in the tracker and added if found.
        /// </summary>
        private void matchNPCList()
        {
            // The agent tracker belongs to the current game, so without one there is nothing to
            // match.
            if(PLAYER.currentGame == null) { return; }
            bool clear = false;
            foreach (NPCAgent a in agentsSelected)
            {
                bool miss = true;
                foreach (Crew c in crew)
                {
                    if (c != null && c.name == a.name && c.state != CrewState.dead) { miss = false; break; }
                }
                if (miss) { clear = true; break; }
            }

            if (clear) { agentsSelected.Clear(); }

            foreach (Crew c in crew)
            {
                if (c == null) { continue; }
                bool miss = true;
                if (c.state != CrewState.dead)
                {
                    foreach (NPCAgent n in agentsSelected)
                    {
                        if (n.name == c.name) { miss = false; break; }
                    }
                }
                if (miss)
                {
                    NPCAgent na = PLAYER.currentGame.agentTracker.getAgent(c.name);
                    if (na != null) { agentsSelected.Add(na); }
                }
            }
        }


        /// <summary>
        /// Each agent in the refreshed list gets the full exp amount. Level is read before the exp
        /// is added and again after, and any rise posts an alert naming the new level.
        /// </summary>
        public void grantExp(uint exp)
        {
            if(PLAYER.currentGame == null) { return; }
            matchNPCList();
            foreach (NPCAgent n in agentsSelected)
            {
                uint level = n.level;
                n.exp += exp;
                if (n.level > level)
                {
                    SCREEN_MANAGER.alerts.Enqueue(n.name + " has leveled up and is now level " + n.level.ToString());
                }
            }
        }

        /// <summary>
        /// Calls kill on every non-null member; the members leave the arrays later, when update
        /// finds them dead.
        /// </summary>
        public void killAll()
        {
            foreach (Crew c in crew)
            {
                if (c != null) { c.kill(); }
            }
        }

        /// <summary>
        /// Picks uniformly among living members; returns null when the array is empty or no member
        /// is present and alive.
        /// </summary>
        public string randomCrewName()
        {
            List<String> names = new List<String>();
            if (crew == null || crew.Length == 0) { return null; }
            for (int i = 0; i < crew.Length; i++)
            {
                if (crew[i] != null && crew[i].state != CrewState.dead) { names.Add(crew[i].name); }
            }
            if (names.Count == 0) { return null; }

            return names[RANDOM.Next(names.Count)];
        }

        /// <summary>
        /// True as soon as one present member is found that is not dead.
        /// </summary>
        public Boolean hasCrew()
        {
            if (crew == null || crew.Length == 0) { return false; }
            for (int i = 0; i < crew.Length; i++)
            {
                if (crew[i] != null && crew[i].state != CrewState.dead) { return true; }
            }
            return false;
        }

        public Boolean hasCrew(string name)
        {
            if (crew == null || crew.Length == 0) { return false; }
            for (int i = 0; i < crew.Length; i++)
            {
                if (crew[i] != null && crew[i].name == name && crew[i].state != CrewState.dead) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Kills only the first living member with this name and reports whether one was found; a
        /// name that is only held by dead members returns false.
        /// </summary>
        public Boolean kill(string name)
        {
            if (crew == null || crew.Length == 0) { return false; }
            for (int i = 0; i < crew.Length; i++)
            {
                if (crew[i] != null && crew[i].name == name && crew[i].state != CrewState.dead)
                {
                    crew[i].kill();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hit-tests each occupied display slot against a box at its icon offset (offsets[i+1]),
        /// sized like the scaled default letter art. The first hit becomes the selection and its
        /// name is returned; with no hit, null is returned and the selection stays as it was.
        /// </summary>
        public string select(Rectangle clickCollide)
        {
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] != null)
                    {
                        Rectangle nR = new Rectangle(
                            (int)(_position.X + offsets[i + 1].X * CONFIG.uiScale),
                            (int)(_position.Y + offsets[i + 1].Y * CONFIG.uiScale),
                            (int)(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default].Width * CONFIG.uiScale),
                            (int)(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default].Height * CONFIG.uiScale)
                        );
                        if (clickCollide.Intersects(nR))
                        {
                            selected = i;
                            return names[i];
                        }
                    }
                }
            }
            return null;
        }

        public void clearSelect()
        {
            selected = -1;
        }

        /// <summary>
        /// selects a member of the crew
        /// </summary>
        /// <param name="name">name to select, or null to deselect</param>
        public void select(string name)
        {
            // A name that matches no display slot leaves the previous selection in place.
            if (name == null) { selected = -1; return; }
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] != null && names[i] == name)
                    {
                        selected = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of open slots for new characters to join the crew
        /// </summary>
        public int openSlots
        {
            // Purges dead and duplicate entries first, so they count as open; reading this
            // property therefore changes crew and names.
            get
            {
                int open = 0;
                purgeGarbage();
                for (int i = 0; i < crew.Length; i++)
                {
                    if (crew[i] == null) { open++; }
                }
                return open;
            }
        }

        /// <summary>
        /// Counts non-null crew slots without purging, so dead members still count until update or
        /// openSlots removes them.
        /// </summary>
        public int activeSlots
        {
            get
            {
                int active = 0;
                for (int i = 0; i < crew.Length; i++)
                {
                    if (crew[i] != null) { active++; }
                }
                return active;
            }
        }

        /// <summary>
        /// A slot whose crew member is dead is cleared in both arrays. A name held by more than one
        /// slot survives only in its highest-numbered slot; e.g. names [A, B, A] clears slot 0 and
        /// keeps slot 2. Lastly, crew slots below five whose name slot is empty are cleared, and
        /// crew beyond index 4 is left alone.
        /// </summary>
        private void purgeGarbage()
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null)
                {
                    string checkname = names[i];
                    int found = 0;
                    if (crew != null && i < crew.Length && crew[i] != null && crew[i].state == CrewState.dead)
                    {
                        crew[i] = null;
                        names[i] = null;
                        found++;
                    }
                    for (int k = 0; k < names.Length; k++)
                    {
                        // Lower-numbered copies are already cleared when slot i is checked, so the
                        // first match is slot i itself and any later copy clears slot i.
                        if (names[k] == checkname)
                        {
                            if (found > 0)
                            {
                                if (i < crew.Length) { crew[i] = null; }
                                names[i] = null;
                            }
                            found++;
                        }
                    }
                }
            }
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == null && i < crew.Length) { crew[i] = null; }
            }
        }

        /// <summary>
        /// Growing copies every member into the larger array. Shrinking keeps only the first
        /// newsize slots; e.g. going from 6 to 4 keeps slots 0–3 and drops the rest.
        /// </summary>
        public void upgradeSize(int newsize)
        {
            if (newsize >= crew.Length)
            {
                Crew[] nCrew = new Crew[newsize];
                for (int i = 0; i < crew.Length; i++)
                {
                    nCrew[i] = crew[i];
                }
                crew = nCrew;
            }
            else
            {
                Crew[] nCrew = new Crew[newsize];
                for (int i = 0; i < nCrew.Length; i++)
                {
                    nCrew[i] = crew[i];
                }
                crew = nCrew;
            }
        }

        /// <summary>
        /// Drains every queued report. A report from an unseen member takes the first empty crew
        /// slot and is then read, and it is dropped when no crew slot is free. Dead members are
        /// removed afterwards.
        /// </summary>
        public void update()
        {
            StatusReport sr;
            while (reports.TryDequeue(out sr))
            {
                if (crew.Contains(sr.crew))
                {
                    readReport(sr);
                }
                else
                {
                    bool set = false;
                    for (int i = 0; i < crew.Length; i++)
                    {
                        if (crew[i] == null)
                        {
                            set = true;
                            crew[i] = sr.crew;
                            break;
                        }
                    }
                    if(set) { readReport(sr); }
                }
            }

            // Dead members are cleared from both crew and names in the same pass that finds them.
            foreach (Crew c in crew)
            {
                if (c != null)
                {
                    if (c.state == CrewState.dead)
                    {
                        handleDeath(c);
                    }
                }
            }
        }

        /// <summary>
        /// A name already on display only refreshes its health bar. A new name takes the first
        /// empty display slot and loads its icon. With all five display slots full, the report
        /// changes nothing on screen.
        /// </summary>
        private void readReport(StatusReport r)
        {
            bool set = false;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == r.name)
                {
                    updateData(r, i);
                    set = true;
                    break;
                }
            }
            if (!set)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] == null)
                    {
                        names[i] = r.name;
                        putData(r, i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// removes the crew member from the member display widget
        /// </summary>
        public void handleDeath(Crew dead)
        {                         
            // Clears every display slot showing this name, then every crew slot that holds the
            // same object or has the same name, so same-named members are removed too.
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == dead.name)
                {
                    names[i] = null;
                }
            }

            for (int i = 0; i < crew.Length; i++)
            {
                if (crew[i] != null)
                {
                    if (crew[i] == dead || crew[i].name == dead.name) { crew[i] = null; }
                }
            }
        }

        /// <summary>
        /// Needs a running game, since it reads the agent tracker. The new agent is loaded before
        /// the slot's previous agent is unloaded. Health is scaled from 0..255 to 0..barHeight,
        /// e.g. 128 gives (int)(128 / 255 × 30) = 15.
        /// </summary>
        private void putData(StatusReport r, int i)
        {
            NPCAgent n = PLAYER.currentGame.agentTracker.getAgent(r.name);
            if (n != null) { n.load(); }
            if (iconSources[i] != null) { iconSources[i].unload(); }
            iconSources[i] = n;
            healthScalers[i].Height = (int)((float)r.health / 255f * (float)barHeight);
        }

        private void updateData(StatusReport r, int i)
        {
            healthScalers[i].Height = (int)((float)r.health / 255f * (float)barHeight);
        }

        /// <summary>
        /// Copies name and health as they are at call time; once ten reports are waiting, further
        /// ones are dropped until update drains the queue.
        /// </summary>
        public void reportStatus(Crew c)
        {
            if (reports.Count < 10)
            {
                StatusReport sr = new StatusReport();
                sr.name = c.name;
                sr.health = c.health;
                sr.crew = c;
                reports.Enqueue(sr);
            }
        }


        /// <summary>
        /// Draws five member frames and lays the simulacrum art over any slot beyond the crew
        /// array's length; e.g. maxCrew 3 covers frames 4 and 5. Each occupied display slot then
        /// gets its icon, cropped health bar and name, and the follow widget is drawn last.
        /// </summary>
        public void draw(SpriteBatch batch, Color color)
        {
            // Names keep their own colour but take the alpha of the passed colour, so they fade
            // along with the panel.
            nameColor.A = color.A;
            
            //name
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followNameDrawer],
                _position + (offsets[0]*CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
                        
            //base members
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followMemberHud],
                _position + (offsets[1] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
            // Only the following statement depends on this check, which marks a frame the crew
            // array cannot hold.
            if (crew == null || crew.Length < 1)
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followSimulacrum],
                _position + (offsets[1] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followMemberHud],
                _position + (offsets[2] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
            if (crew == null || crew.Length < 2)
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followSimulacrum],
                _position + (offsets[2] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followMemberHud],
                _position + (offsets[3] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
            if (crew == null || crew.Length < 3)
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followSimulacrum],
                _position + (offsets[3] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followMemberHud],
                _position + (offsets[4] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
            if (crew == null || crew.Length < 4)
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followSimulacrum],
                _position + (offsets[4] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followMemberHud],
                _position + (offsets[5] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );
            if (crew == null || crew.Length < 5)
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followSimulacrum],
                _position + (offsets[5] * CONFIG.uiScale),
                null,
                color,
                0f,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0f
            );

            //Members
            Color nameC = color;
            if (names[0] != null)
            {
                if (selected == 0) { nameC = new Color(0, 128, 0, (int)color.A); }
                else { nameC = color; }
                // Falls back to the default letter art when there is no agent or it has no tiny
                // portrait.
                if (iconSources[0] != null && iconSources[0].pTiny != null)
                    batch.Draw(iconSources[0].pTiny, _position + (offsets[1] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default], _position + (offsets[1] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                // healthScalers[0] is the source rectangle, so only the top Height pixels of the
                // health art are drawn.
                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followHealth], _position + (offsets[6] * CONFIG.uiScale), healthScalers[0], color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
              
                batch.DrawString(SCREEN_MANAGER.FFSmall, names[0], _position + (offsets[11] * CONFIG.uiScale), nameColor, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
            if (names[1] != null)
            {
                if (selected == 1) { nameC = new Color(0, 128, 0, (int)color.A); }
                else { nameC = color; }
                if (iconSources[1] != null && iconSources[1].pTiny != null)
                    batch.Draw(iconSources[1].pTiny, _position + (offsets[2] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default], _position + (offsets[2] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followHealth], _position + (offsets[7] * CONFIG.uiScale), healthScalers[1], color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.DrawString(SCREEN_MANAGER.FFSmall, names[1], _position + (offsets[12] * CONFIG.uiScale), nameColor, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
            if (names[2] != null)
            {
                if (selected == 2) { nameC = new Color(0, 128, 0, (int)color.A); }
                else { nameC = color; }
                if (iconSources[2] != null && iconSources[2].pTiny != null)
                    batch.Draw(iconSources[2].pTiny, _position + (offsets[3] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default], _position + (offsets[3] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followHealth], _position + (offsets[8] * CONFIG.uiScale), healthScalers[2], color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.DrawString(SCREEN_MANAGER.FFSmall, names[2], _position + (offsets[13] * CONFIG.uiScale), nameColor, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
            if (names[3] != null)
            {
                if (selected == 3) { nameC = new Color(0, 128, 0, (int)color.A); }
                else { nameC = color; }
                if (iconSources[3] != null && iconSources[3].pTiny != null)
                    batch.Draw(iconSources[3].pTiny, _position + (offsets[4] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default], _position + (offsets[4] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followHealth], _position + (offsets[9] * CONFIG.uiScale), healthScalers[3], color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.DrawString(SCREEN_MANAGER.FFSmall, names[3], _position + (offsets[14] * CONFIG.uiScale), nameColor, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
            if (names[4] != null)
            {
                if (selected == 4) { nameC = Color.Green; }
                else { nameC = color; }
                if (iconSources[4] != null && iconSources[4].pTiny != null)
                    batch.Draw(iconSources[4].pTiny, _position + (offsets[5] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                else
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GameArts.letter_default], _position + (offsets[5] * CONFIG.uiScale), null, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followHealth], _position + (offsets[10] * CONFIG.uiScale), healthScalers[4], color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                batch.DrawString(SCREEN_MANAGER.FFSmall, names[4], _position + (offsets[15] * CONFIG.uiScale), nameColor, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }

            //collider
            if (PLAYER.currentTeam.orderid == 0)
                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followWidgetActive], followCollide, nameC);
            else
                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.followWidgetHidden], followCollide, nameC);
        }
    }
}
