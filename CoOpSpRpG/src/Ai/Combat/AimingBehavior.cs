using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoOpSpRpG.Actors;
using CoOpSpRpG.Actors.Misc;
using CoOpSpRpG.Static;
using Microsoft.Xna.Framework.Input.Touch;

namespace CoOpSpRpG.Ai.Combat
{
    /// <summary>
    /// This class handles Aiming behaviors for turrets, beams and missile launchers whenever the ship has a target so that the ship does not instantly hit or miss everything every time.
    /// </summary>
    public class AimingBehavior
    {
        #region Public Fields

        /// <summary>
        /// The object that I am aiming at.
        /// </summary>
        public Ship Target;

        /// <summary>
        /// what style of aiming do I use?
        /// </summary>
        public AimingBehaviorType Type = AimingBehaviorType.Randomized;

        /// <summary>
        /// How long does it take for me to change aim
        /// </summary>
        public float MixUpPeriod = 4;

        /// <summary>
        /// How frequently I check if I should be shooting elsewhere
        /// </summary>
        public float AimCheckPeriod = 1;


        /// <summary>
        /// How far off the aim will be from the desired offset. 1=Perfect 0=Horrendous
        /// </summary>
        private float Accuracy = 1;

        /// <summary>
        /// the ship that owns me.
        /// </summary>
        public Ship Parent = null;

        /// <summary>
        /// The final aiming point offset
        /// </summary>
        private Vector2 CurrentOffset = Vector2.Zero;

        /// <summary>
        /// The target aiming point offset
        /// </summary>
        private Vector2 DesiredOffset = Vector2.Zero;

        /// <summary>
        /// do I slide the aim towards the desired point, or is it instant?
        /// </summary>
        public bool bSlideAiming = true;

        /// <summary>
        /// the speed at which I slide the aim towards the desired point.
        /// </summary>
        public float AimSlidingSpeed = 20;

        /// <summary>
        /// How many random kill points do I find for focus fire
        /// </summary>
        public int DesiredKillPointCount = 5;


        #endregion

        #region Private Fields

        /// <summary>
        /// Used for Target Weapons, Target Propulsion aiming behaviors, to determine what we want to target after sorting.
        /// Point = x,y Importance = z
        /// </summary>
        private List<Vector3> KillPoints = new List<Vector3>(5);

        /// <summary>
        /// the timer used to keep track of when mix it up hits.
        /// </summary>
        private float MixUpTimer = 0;

        /// <summary>
        /// The timer used to keep track of when to check if the bot should stop paying attention to the current target.
        /// </summary>
        private float AimCheckTimer = 0;

        /// <summary>
        /// How much more important missile launchers are than turrets
        /// </summary>
        public float LauncherPriority = 1f;

        /// <summary>
        /// How much more important turrets are than other weapons
        /// </summary>
        public float TurretPriority = 0.95f;

        /// <summary>
        /// How much more important engines are than thrusters
        /// </summary>
        public float EnginePriority = 0.8f;

        /// <summary>
        /// How much more important thrusters are than other movement systems
        /// </summary>
        public float ThrusterPriority = 1f;
        #endregion

        #region construction

        /// <summary>
        /// Construct a AimingBehavior using a targeting behavior type.
        /// </summary>
        /// <param name="type">How I aim my weapons</param>
        /// <param name="crewOwner">The crew whose accuracy I use</param>
        /// <param name="parent">The ship that owns me</param>
        public AimingBehavior(AimingBehaviorType type, Crew crewOwner, Ship parent)
        {
            // Only the crew's accuracy is copied here, so later changes to the crew object do not
            // reach this behavior.
            Type = type;
            Parent = parent;
            Accuracy = crewOwner.accuracy;
        }

        #endregion

        #region Updating

        /// <summary>
        /// start aiming at the first target, clear out all of the extras.
        /// </summary>
        /// <param name="target"></param>
        public void Start(Ship target)
        {
            // Start clears the kill points so that none from a previous target survive. The random
            // fill appends rather than clears, so without this clear it would add to stale points.
            Target = target;
            KillPoints.Clear();

            // Kill points are sorted so that the preferred point ends up last. Each branch below
            // therefore reads the final element. If the list is empty, it falls back to a random
            // healthy pixel with up to 21 sampling rounds.
            if ( Type == AimingBehaviorType.FocusFire )
            {
                FillKillPoints_Random();
                SortKillPoints();
                if (KillPoints.Count > 0)
                    DesiredOffset = UTILITIES.SliceVector(KillPoints[KillPoints.Count-1]);
                else
                    PickRandomHealthyPointOnTarget(out DesiredOffset, 20);
            }
            else if (Type == AimingBehaviorType.TargetWeapons)
            {
                FillKillPoints_Weapons();
                SortKillPoints();
                if (KillPoints.Count > 0)
                    DesiredOffset = UTILITIES.SliceVector(KillPoints[KillPoints.Count - 1]);
                else
                    PickRandomHealthyPointOnTarget(out DesiredOffset, 20);
            }
            else if (Type == AimingBehaviorType.TargetPropulsion)
            {
                FillKillPoints_Propulsion();
                SortKillPoints();
                if (KillPoints.Count > 0)
                    DesiredOffset = UTILITIES.SliceVector(KillPoints[KillPoints.Count - 1]);
                else
                    PickRandomHealthyPointOnTarget(out DesiredOffset, 20);
            }
            else
                MixItUp();

            // With sliding off, the aim snaps at once. Otherwise CurrentOffset keeps its old value
            // and moves toward DesiredOffset over later updates.
            if ( !bSlideAiming )
                CurrentOffset = DesiredOffset;
        }

        /// <summary>
        /// run the mix up timer and aim checking timer, and then slide the aim towards the desired point.
        /// </summary>
        /// <param name="elapsed"></param>
        public void Update(float elapsed)
        {
            // The slide runs before the timers, so an aim point picked in this update only starts
            // moving the aim on the next update.
            SlideAim(elapsed);

            MixUpTimer += elapsed;
            AimCheckTimer += elapsed;
            
            // A mix-up takes priority over an aim check. Because of the else-if, at most one
            // re-aim happens per update.
            if (MixUpTimer >= MixUpPeriod)
            {
                MixUpTimer = 0;
                MixItUp();
                // This also restarts the aim check clock, so a check does not fire right after a
                // mix-up.
                AimCheckTimer = 0; //Mix it up counts as an aim check.
            }
            else if (AimCheckTimer >= AimCheckPeriod)
            {
                AimCheckTimer = 0;
                CheckAiming();
            }
        }

        /// <summary>
        /// slide the current aim towards the desired point.
        /// </summary>
        /// <param name="elapsed"></param>
        private void SlideAim(float elapsed)
        {
            // InterpVector2 moves CurrentOffset toward DesiredOffset at AimSlidingSpeed, scaled by
            // elapsed time.
            if ( bSlideAiming )
                CurrentOffset = UTILITIES.InterpVector2(ref CurrentOffset, ref DesiredOffset, AimSlidingSpeed, elapsed);
        }

        /// <summary>
        /// mix up my aiming point.
        /// </summary>
        private void MixItUp()
        {
            switch ( Type )
            {
                default:
                    CurrentOffset = Vector2.Zero; //should be impossible, but it's better to always have something, than nothing
                    break;
                case AimingBehaviorType.Randomized:
                    // With 3 retries, up to 4 rounds of 10 random samples are taken before giving
                    // up. On failure the aim becomes Vector2.Zero, which is the art origin.
                    PickRandomHealthyPointOnTarget(out DesiredOffset, 3);
                    break;
                case AimingBehaviorType.TargetWeapons:
                    // The weapon kill points are rebuilt on every mix-up, so destroyed or newly
                    // visible weapons are picked up.
                    FillKillPoints_Weapons();
                    SortKillPoints();

                    // The walk runs from the end because the sort leaves the best candidate last.
                    // Removing index i while walking backward leaves the indices still to be
                    // visited unchanged.
                    bool foundViableWeaponPoint = false;
                    for (int i = KillPoints.Count - 1; i >= 0; i--)
                    {
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[i]);
                        if (CheckBotPixelIsHealthy(DesiredOffset))
                        {
                            foundViableWeaponPoint = true;
                            break;
                        }
                        else
                            KillPoints.RemoveAt(i);
                    }

                    // If every weapon point is damaged, the aim falls back to a random healthy
                    // pixel with up to 3 rounds.
                    if (!foundViableWeaponPoint)
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    break;
                case AimingBehaviorType.TargetPropulsion:
                    // Propulsion points are not health-checked when they are collected, so the
                    // loop below is the only filter that drops destroyed engines or jets.
                    FillKillPoints_Propulsion();
                    SortKillPoints();

                    bool foundViablePropulsionPoint = false;
                    for (int i = KillPoints.Count - 1; i >= 0; i--)
                    {
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[i]);
                        if (CheckBotPixelIsHealthy(DesiredOffset))
                        {
                            foundViablePropulsionPoint = true;
                            break;
                        }
                        else
                            KillPoints.RemoveAt(i);
                    }

                    if (!foundViablePropulsionPoint)
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    break;
                case AimingBehaviorType.FocusFire:
                    // This appends random points until DesiredKillPointCount is reached. Points
                    // left from earlier calls stay in the list and compete in the sort.
                    FillKillPoints_Random();
                    SortKillPoints();
                    // Focus fire keeps shooting the same last point for as long as it stays
                    // healthy. Only when it is damaged is that point dropped and a new random one
                    // chosen.
                    if ( KillPoints.Count > 0 )
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[KillPoints.Count - 1]);
                    
                    if (!CheckBotPixelIsHealthy(DesiredOffset))
                    {
                        KillPoints.RemoveAt(KillPoints.Count-1);
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    }
                    break;
            }

            if ( !bSlideAiming )
                CurrentOffset = DesiredOffset;
        }

        /// <summary>
        /// check that the aiming is still proper and possibly pick a new point.
        /// </summary>
        private void CheckAiming()
        {
            // A separate variable is used because a failed pick writes Vector2.Zero to its out
            // parameter. Using newAim means a failure leaves the current aim unchanged.
            Vector2 newAim;
            switch (Type)
            {
                case AimingBehaviorType.Randomized:
                    // With 1 retry there are up to 20 samples. Any success replaces the aim, so
                    // the Randomized style moves its aim on every check.
                    if (PickRandomHealthyPointOnTarget(out newAim, 1))
                        DesiredOffset = newAim;
                    break;
                case AimingBehaviorType.TargetWeapons:
                    // Checks only re-sort and never refill, because ship movement changes the
                    // distances. New weapons are only picked up on the next mix-up.
                    SortKillPoints();
                    bool foundViableWeaponPoint = false;
                    for (int i = KillPoints.Count - 1; i >= 0; i--)
                    {
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[i]);
                        if (CheckBotPixelIsHealthy(DesiredOffset))
                        {
                            foundViableWeaponPoint = true;
                            break;
                        }
                        else
                            KillPoints.RemoveAt(i);
                    }

                    if ( !foundViableWeaponPoint )
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    break;
                case AimingBehaviorType.TargetPropulsion:
                    SortKillPoints();
                    bool foundViablePropulsionPoint = false;
                    for (int i = KillPoints.Count - 1; i >= 0; i--)
                    {
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[i]);
                        if (CheckBotPixelIsHealthy(DesiredOffset))
                        {
                            foundViablePropulsionPoint = true;
                            break;
                        }
                        else
                            KillPoints.RemoveAt(i);
                    }

                    if (!foundViablePropulsionPoint)
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    break;
                // This is the same rule as in the mix-up: keep the last point while it is healthy,
                // otherwise drop it and pick a random one.
                case AimingBehaviorType.FocusFire:
                    SortKillPoints();
                    if (KillPoints.Count > 0)
                        DesiredOffset = UTILITIES.SliceVector(KillPoints[KillPoints.Count - 1]);

                    if (!CheckBotPixelIsHealthy(DesiredOffset))
                    {
                        KillPoints.RemoveAt(KillPoints.Count - 1);
                        PickRandomHealthyPointOnTarget(out DesiredOffset, 2);
                    }
                    break;
            }
            
            if ( !bSlideAiming )
                CurrentOffset = DesiredOffset;
        }

        /// <summary>
        /// Use the active aimingBehavior to determine and return an aim location.
        /// </summary>
        /// <returns>Aim Location in world coordinates.</returns>
        public Vector2 GetAimLoc()
        {
            // Offsets are kept in the target's unrotated local space, relative to its art origin.
            // They are rotated by the target's heading and then moved to its position to give
            // world coordinates.
            Matrix rotation = Matrix.CreateRotationZ(Target.rotationAngle);
            return Vector2.Transform(CurrentOffset, rotation) + Target.position;
        }

        #endregion

        #region Miscellaneous Targeting

        #region KillPointHandling
        /// <summary>
        /// Find a list of random points to pick from.
        /// </summary>
        private void FillKillPoints_Random()
        {
            // The attempt budget allows DesiredKillPointCount + 1 passes. A failed pick still adds
            // a point at Vector2.Zero with weight 1.
            int attempts = DesiredKillPointCount;
            // List.Capacity throws if it is set below the current Count. Callers must keep Count
            // at or below DesiredKillPointCount when they get here.
            KillPoints.Capacity = DesiredKillPointCount;
            Vector2 newpoint;

            while (KillPoints.Count < DesiredKillPointCount && attempts >= 0)
            {
                PickRandomHealthyPointOnTarget(out newpoint, 3);
                KillPoints.Add(new Vector3(newpoint, 1));//with a base importance of 1
                attempts--;
            }
        }

        /// <summary>
        /// Fill the list of kill craft points with launchers and turrets
        /// </summary>
        private void FillKillPoints_Weapons()
        {
            // Without a target the list is left as it is, not cleared.
            if (Target == null)
                return;

            // The list is rebuilt from scratch, so weapons lost since the last fill disappear.
            KillPoints.Clear();
            Vector2 artPoint;
            Vector3 newPoint;

            if (Target.launchers != null)
            {
                for (int i = 0; i < Target.launchers.Length; i++)
                {
                    if (Target.launchers[i] != null)
                    {
                        // This converts the launcher offset into the same art-origin-relative
                        // space that CheckBotPixelIsHealthy and GetAimLoc expect.
                        artPoint = Target.launchers[i].offset - (Target.artOrigin - Target.artCenter);
                        if (CheckBotPixelIsHealthy(artPoint))
                        {
                            newPoint = new Vector3(artPoint, LauncherPriority);
                            // Contains uses exact Vector3 equality. Only entries with the same
                            // position and the same weight count as duplicates.
                            if ( !KillPoints.Contains(newPoint) )
                                KillPoints.Add(newPoint);
                        }
                    }
                }
            }
            if (Target.turrets != null)
            {
                float dangerFactor = 1;
                for (int i = 0; i < Target.turrets.Length; i++)
                {
                    if (Target.turrets[i] != null && Target.turrets[i].visible )
                    {
                        artPoint = Target.turrets[i].offset - (Target.artOrigin - Target.artCenter);
                        if (CheckBotPixelIsHealthy(artPoint))
                        {
                            // The sort prefers the lowest weight, so dividing by the cube root of
                            // the threat makes dangerous turrets win. For example, threat 8 gives
                            // 0.95 / 2 = 0.475, while threat 1 keeps 0.95. A launcher at weight 1
                            // loses to an equally near turret.
                            dangerFactor = TurretPriority / (float)Math.Pow(UTILITIES.AI.GetTurretTypeThreat(Target.turrets[i].type), 1d/3d);

                            newPoint = new Vector3(artPoint, dangerFactor);
                            if (!KillPoints.Contains(newPoint))
                                KillPoints.Add(newPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fill the list of kill craft points with engines and thrusters
        /// </summary>
        private void FillKillPoints_Propulsion()
        {
            if (Target == null)
                return;

            KillPoints.Clear();
            Vector2 artPoint;
            Vector3 newPoint;

            if (Target.engineAnims != null)
            {
                for (int i = 0; i < Target.engineAnims.Count; i++)
                {
                    if (Target.engineAnims[i] != null)
                    {
                        // Engine and jet points subtract only artOrigin, unlike weapon points.
                        // They are not health-checked here.
                        artPoint = Target.engineAnims[i].offset - Target.artOrigin;
                        newPoint = new Vector3(artPoint, EnginePriority);
                        if (!KillPoints.Contains(newPoint))
                            KillPoints.Add(newPoint);
                    }
                }
            }
            if (Target.allJets != null)
            {
                for (int i = 0; i < Target.allJets.Count; i++)
                {
                    // Only animating jets are considered.
                    if (Target.allJets[i] != null && Target.allJets[i].animate)
                    {
                        artPoint = Target.allJets[i].offset - Target.artOrigin;
                        newPoint = new Vector3(artPoint, ThrusterPriority);
                        if (!KillPoints.Contains(newPoint))
                            KillPoints.Add(newPoint);
                    }
                }
            }
        }
       
        /// <summary>
        /// Sort the kill craft points by world space distance from me, weighted by importance, farthest first.
        /// </summary>
        private void SortKillPoints()
        {
            // The score is squared world distance from our ship times weight, sorted largest
            // first, so the last element is the preferred one. For example, a point 100 away with
            // weight 0.5 scores 5000, and one 80 away with weight 1 scores 6400. The first point
            // sorts last and is chosen.
            Matrix rotation = Matrix.CreateRotationZ(Target.rotationAngle);
            Vector2 OurPos = Parent.position;

            KillPoints.Sort(
              delegate(Vector3 a, Vector3 b)
              {
                  Vector2 vmemAkaPointA = Vector2.Transform(UTILITIES.SliceVector(a), rotation) + Target.position;
                  Vector2 vmemAkaPointB = Vector2.Transform(UTILITIES.SliceVector(b), rotation) + Target.position;

                  float LengthA = (vmemAkaPointA - OurPos).LengthSquared() * a.Z;
                  float LengthB = (vmemAkaPointB - OurPos).LengthSquared() * b.Z;
                  // List.Sort is not stable, so points with equal scores may end up in any order.
                  if (LengthA == LengthB)
                      return 0;
                  if ( LengthA < LengthB )
                      return 1;
                  return -1;
              }
            );
        }
        #endregion

        /// <summary>
        /// Choose a random pixel on the target, the pixel must have a healthy color and not be a shield tile shade.
        /// </summary>
        /// <param name="NewOffset">the healthy spot on the target, closest to here</param>
        /// <param name="retries">On failure how many times to re-attempt</param>
        /// <returns>True if a healthy pixel was found</returns>
        public bool PickRandomHealthyPointOnTarget(out Vector2 NewOffset, int retries)
        {
            // Every failure path returns with the offset at zero.
            NewOffset = Vector2.Zero;
            
            if (retries < 0)
                return false;

            if (Target == null || Parent == null)
                return false;

            if (Target.botD == null)
                return false;

            int dx;
            int dy;
            int index;
            double randX;
            double randY;
            List<Vector2> Retval = new List<Vector2>(10);
            // Each round takes 10 samples, so a retries value of n allows at most n + 1 rounds. A
            // negative value returns false immediately.
            const int tryCount = 10;//it is assumed that the ship must have some healthy pixels, therefore 10 attempts to find one each retry should suffice.

            Matrix rotation = Matrix.CreateRotationZ(Target.rotationAngle);
            while (retries >= 0)
            {
                for (int i = 0; i < tryCount; i++)
                {
                    randX = RANDOM.getRandomNumber(0d, (double)Target.Width);
                    randY = RANDOM.getRandomNumber(0d, (double)Target.Height);
                    dx = (int)(Math.Round(randX));
                    dy = (int)(Math.Round(randY));
                    // Pixels are stored row-major with row length Target.Width. Only the array
                    // length bounds the index.
                    index = dx + dy * Target.Width;

                    //first ensure that it is an acceptable index then continue
                    if (index < Target.botD.Length && index >= 0)
                    {
                        // A pixel counts as healthy when its alpha is nonzero and its color is not
                        // a shield tile shade. This is the same test CheckBotPixelIsHealthy uses.
                        if (Target.botD[index].A > 0 && !TILEBAG.isShieldTileColor(ref Target.botD[index]))
                        {
                            Retval.Add(new Vector2(dx, dy));
                        }
                    }
                }

                // The loop stops at the first round that found any healthy pixel, so later rounds
                // are never used to widen the choice.
                if (Retval.Count > 0)
                    break;

                retries--; ;
            }

            if (Retval.Count == 0)
                return false;

            Vector2 vmemMyShipAkaOurPos = Parent.position;
            // Candidates are sorted nearest to our ship first, using the same pixel-to-world
            // transform as GetAimLoc. Of all the sampled hits, the closest one is returned.
            Retval.Sort(
                delegate(Vector2 A, Vector2 B)
                {
                    Vector2 vmemPointAloc = Vector2.Transform(A - Target.artOrigin, rotation) + Target.position;
                    Vector2 vmemPointBloc = Vector2.Transform(B - Target.artOrigin, rotation) + Target.position;

                    float LengthA = (vmemPointAloc - vmemMyShipAkaOurPos).LengthSquared();
                    float LengthB = (vmemPointBloc - vmemMyShipAkaOurPos).LengthSquared();
                    if (LengthA == LengthB)
                        return 0;
                    else if (LengthA < LengthB)
                        return -1;
                    return 1;
                }
                );

                // This converts pixel coordinates to an offset from the art origin, which is the
                // space used everywhere else in this class.
                NewOffset = Retval[0] - Target.artOrigin;
            return true;
        }

        /// <summary>
        /// Check if the bot layer pixel of the target is healthy
        /// </summary>
        /// <param name="offsetRelative">Offset from center</param>
        /// <returns>True if the pixel is ready to harmed.</returns>
        public bool CheckBotPixelIsHealthy(Vector2 offsetRelative)
        {
            if (Target.botD == null)
                return false;

            // This is the inverse of the offset conversion: adding artOrigin back gives pixel
            // coordinates, rounded to the nearest pixel.
            int x = (int)(Math.Round(offsetRelative.X + Target.artOrigin.X));
            int y = (int)(Math.Round(offsetRelative.Y + Target.artOrigin.Y));
            if ( x < 0 || x > Target.Width)
                return false;

            if (y < 0 || y > Target.Height)
                return false;

            // The index uses the same row-major layout as the random picker, and the check below
            // guards against reading past the array.
            int botIndex = x + y * Target.Width;
            if (botIndex >= Target.botD.Length || botIndex < 0)
                return false;

            if (Target.botD[botIndex].A > 0 && !TILEBAG.isShieldTileColor(ref Target.botD[botIndex]))
                return true;

            return false;
        }
        #endregion
    }
}
