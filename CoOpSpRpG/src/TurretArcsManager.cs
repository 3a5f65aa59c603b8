/*
 * Matches turret-track modules to the locator cells of each powered turret mount and turns each
 * turret's track coverage into firing-arc wedges for display. Turrets and tracks can be added in
 * either order, because adding one side checks it against everything already registered on the
 * other, by grid index. Whenever a turret's set of tracks changes, rebuildTurretFiringArcs
 * recomputes every turret's arcs from TurretTracks and replaces TurretFiringArcs. width must equal
 * the row width the design grid uses for module locations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class TurretArcsManager
    {
        /// <summary>
        /// Maps each turret to the tracks on its locator cells; one track can appear under several
        /// turrets.
        /// </summary>
        public Dictionary<PoweredTurretMount, HashSet<Module>> TurretTracks;
        /// <summary>
        /// Every registered track, whether or not any turret uses it.
        /// </summary>
        public HashSet<Module> Tracks;
        private int width;
        public Dictionary<PoweredTurretMount, List<FiringArcSegment>> TurretFiringArcs;

        public TurretArcsManager(int designWidth)
        {
            width = designWidth;
            TurretTracks = new Dictionary<PoweredTurretMount, HashSet<Module>>();
            Tracks = new HashSet<Module>();
            TurretFiringArcs = new Dictionary<PoweredTurretMount, List<FiringArcSegment>>();
        }

        public void addTurret(PoweredTurretMount turret)
        {
            if (turret == null) { return; }

            if (!TurretTracks.ContainsKey(turret))
            {
                TurretTracks.Add(turret, new HashSet<Module>());
                foreach(Module track in Tracks)
                    foreach(TurretTrackLocator locator in turret.track)
                        if (isTrackOnLocator(track, turret, locator))
                            TurretTracks[turret].Add(track);
                rebuildTurretFiringArcs();
            }
        }
        public void addTurretTrack(Module track)
        {
            if (track == null || track.type != ModuleType.Turret_Track) { return; }

            if (!Tracks.Contains(track))
            {
                Tracks.Add(track);
                bool change = false;
                foreach (PoweredTurretMount turret in TurretTracks.Keys)
                    foreach(TurretTrackLocator locator in turret.track)
                        if (isTrackOnLocator(track, turret, locator))
                        {
                            TurretTracks[turret].Add(track);
                            change = true;
                        }
                if (change) { rebuildTurretFiringArcs(); }
            }
        }
        /// <summary>
        /// Drops the turret's entry and its arcs directly; each turret's arcs come only from its
        /// own tracks, so the others need no rebuild.
        /// </summary>
        public void removeTurret(PoweredTurretMount turret)
        {
            if (turret == null) { return; }

            if (TurretTracks.Remove(turret))
                TurretFiringArcs.Remove(turret);
        }
        /// <summary>
        /// Rebuilds only when some turret actually lost this track.
        /// </summary>
        public void removeTurretTrack(Module track)
        {
            if (track == null || track.type != ModuleType.Turret_Track) { return; }

            if (Tracks.Remove(track))
            {
                bool change = false;
                foreach (PoweredTurretMount turret in TurretTracks.Keys)
                    if (TurretTracks[turret].Remove(track))
                        change = true;
                if (change) { rebuildTurretFiringArcs(); }
            }
        }
        /// <summary>
        /// The locator offset becomes a row-major grid index: with width 20, a turret at 45 and
        /// locator X 1, Y 2, the cell is 45 + 40 + 1 = 86.
        /// </summary>
        private bool isTrackOnLocator(Module track, PoweredTurretMount turret, TurretTrackLocator locator)
        {
            if (track == null || track.type != ModuleType.Turret_Track || turret == null || locator == null) { return false; }

            return track.location == (turret.location + (locator.Y * width) + locator.X);
        }

        private void rebuildTurretFiringArcs()
        {
            TurretFiringArcs = new Dictionary<PoweredTurretMount, List<FiringArcSegment>>(TurretTracks.Count);

            foreach (PoweredTurretMount turret in TurretTracks.Keys)
            {
                #region calculate the start and size of the arc
                // touchingMount is true when any track is attached. The scan leaves
                // firstLocatorMissingATrackIndex at the highest locator index with no track, or -1
                // when every locator is covered.
                bool touchingMount = false;
                int firstLocatorMissingATrackIndex = -1;
                if (TurretTracks[turret].Count > 0)
                    touchingMount = true;
                for (int i = 0; i < turret.track.Count(); i++)
                {
                    TurretTrackLocator locator = turret.track[i];
                    int loc = turret.location + (locator.Y * width) + locator.X;
                    Module foundMatch = null;
                    foreach( Module m in TurretTracks[turret])
                        if(m.location == loc)
                        {
                            foundMatch = m;
                        }
                    if (foundMatch == null)
                    {
                        firstLocatorMissingATrackIndex = i;
                    }
                }

                float globalStartAngle = 0f;
                float globalArcSize = 0f;

                // No tracks gives an empty arc, and tracks on every locator give a full circle.
                if (!touchingMount)
                {
                    globalStartAngle = 0f;
                    globalArcSize = 0f;
                }
                else if (firstLocatorMissingATrackIndex == -1)
                {
                    globalStartAngle = 0f;
                    globalArcSize = MathHelper.TwoPi;
                }
                else
                {
                    float StartAngle = 0;
                    int trackCount = 0;
                    bool finished = false;
                    bool foundFirst = false;
                    // Walks the locators circularly, starting just after that gap. It skips empty
                    // cells until the first tracked one, whose U becomes StartAngle, counts
                    // consecutive tracked cells, and stops at the next empty cell. Since at least
                    // one locator is tracked and one is empty, the walk always ends. Only this one
                    // run is counted.
                    while (!finished)
                    {
                        firstLocatorMissingATrackIndex += 1;
                        if (firstLocatorMissingATrackIndex >= turret.track.Count())
                            firstLocatorMissingATrackIndex = 0;

                        TurretTrackLocator locator = turret.track[firstLocatorMissingATrackIndex];
                        int loc = turret.location + (locator.Y * width) + locator.X;
                        Module foundMatch = null;
                        foreach (Module m in TurretTracks[turret])
                            if (m.location == loc)
                            {
                                foundMatch = m;
                            }
                        if (foundMatch != null)
                        {
                            trackCount += 1;
                            if (!foundFirst)
                            {
                                StartAngle = turret.track[firstLocatorMissingATrackIndex].U;
                            }
                            foundFirst = true;
                        }
                        else
                        {
                            if (foundFirst)
                                finished = true;
                        }
                    }

                    // Each track is worth 2π/16 of arc, and the start moves on by half the arc,
                    // which the wedges below are placed around as the arc's middle. Four tracks
                    // give an arc of π/2 centred π/4 past StartAngle.
                    globalStartAngle = StartAngle + (trackCount * (MathHelper.TwoPi / 32f));
                    globalArcSize = trackCount * (MathHelper.TwoPi / 16f);
                }
                #endregion
                #region create the debug object to show the player where they can fire
                List<FiringArcSegment> segments = new List<FiringArcSegment>();

                // Wedges are centred on the turret's bounding-box centre, in grid units.
                Point globalTurretCoord = turret.getBoundingBox(width).Center;
                Vector2 globalTurretCenter = new Vector2((float)globalTurretCoord.X, (float)globalTurretCoord.Y);

                if (globalArcSize >= MathHelper.TwoPi)
                {
                    // it's a 360* circle.
                    // add a ray every 90 degrees.
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle, globalArcSize / 4f));
                    // The other three quarter wedges sit at -π/2, +π/2 and +π from the first.
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle - (globalArcSize / 4f), globalArcSize / 4f));
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle + (globalArcSize / 4f), globalArcSize / 4f));
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle + (globalArcSize / 2f), globalArcSize / 4f));
                }
                else if (globalArcSize > MathHelper.PiOver2)
                {
                    // it's huge
                    // it's wider than 90 degrees.
                    // make a main wedge and two smaller wedges on the ends
                    float smallwedgeSize = (globalArcSize - MathHelper.PiOver2) / 2f;
                    // A π/2 main wedge is flanked by two equal side wedges centred just beyond its
                    // edges. Six tracks give an arc of 3π/4 and side wedges of π/8, centred π/4 +
                    // π/16 to either side.
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle, MathHelper.PiOver2));

                    float smallwedgeStart = globalStartAngle - (MathHelper.PiOver4 + (smallwedgeSize / 2f));
                    segments.Add(new FiringArcSegment(globalTurretCenter, smallwedgeStart, smallwedgeSize));

                    smallwedgeStart = globalStartAngle + (MathHelper.PiOver4 + (smallwedgeSize / 2f));
                    segments.Add(new FiringArcSegment(globalTurretCenter, smallwedgeStart, smallwedgeSize));
                }
                else
                {
                    // it's smaller than 90 degrees. Only make one wedge.
                    segments.Add(new FiringArcSegment(globalTurretCenter, globalStartAngle, globalArcSize));
                }
                TurretFiringArcs.Add(turret, segments);
                #endregion
            }
        }

        /// <summary>
        /// Clears all three collections in place; width keeps the value set at construction.
        /// </summary>
        internal void reset()
        {
            TurretTracks.Clear();
            Tracks.Clear();
            TurretFiringArcs.Clear();
        }
    }
}
