/*
 * Draws a lock-on overlay around one target actor: four chamfered corner brackets, a horizontal
 * scan line that sweeps down as the lock builds, and, once locked, panels of figures (shields,
 * integrity, mass, thrust, speed, distance, crew) for ships and stations, or ore and yield figures
 * for ore nodes. Update must run before Draw each frame. Update flips incoming Y values into the
 * space the line batch draws in, builds the corner polylines, steps the animation counters and
 * formats every string. Draw only reads that cached state. The counters isSelectingPhase,
 * isScaningPhase and secondPhase drive all the fades, so their per-call steps set how many frames
 * each animation lasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG {
    /// <summary>
    /// Instance state carries across calls: animation counters, cached strings and layout positions
    /// persist between Update and Draw, so Draw recomputes none of the target data.
    /// </summary>
    public class TargetOverlay {
        /// <summary>
        /// Chosen in Update from the target's exact runtime type and read by both switches to pick
        /// which figures are gathered and which panel is drawn.
        /// </summary>
        private enum TargetType {
            ship, station, orenode
        }

        #region UIconstants

        private int twiceBracketWidth = 0;
        private Rectangle vertSource;

        /// <summary>
        /// Public copy of yPos, the scan line height in the flipped Y-up space, refreshed on every
        /// Update.
        /// </summary>
        public float scanLinePosY;

        private List<Rectangle> ssource;
        private List<Rectangle> dsource;
        private List<Vector2> status;
        private List<Vector2> debuff;
        private List<Vector2> allStatus;
        private bool drawBuffs = false;

        private Vector2 topLeft;
        private Vector2 topRight;
        private Vector2 botLeft;
        private Vector2 botRight;
        private Vector2 leftBar;
        private Vector2 rightBar;
        private Vector2 buffBarTopper;
        private Vector2 massUnder;
        private Vector2 massText;
        private Vector2 blstatsunder;
        private Vector2 turnSpot;
        private Vector2 accelSpot;
        private Vector2 speedSpot;
        private Vector2 distSpot;
        private Vector2 crewSpot;
        private Vector2 crewTextSpot;
        private Vector2 oreVeins;
        private Vector2 miningStats;
        private bool drawMass = false;
        private bool drawName = false;

        /// <summary>
        /// Set on each Update; Draw's ore branch casts it back to OreRock.
        /// </summary>
        public Actor target;
        /// <summary>
        /// Ore yield bonus copied from the player's ship and shown as a percentage; it keeps its
        /// last value while there is no current ship.
        /// </summary>
        private float bonusYield;

        /// <summary>
        /// Display strings are formatted in Update and only read in Draw, so a frame shows the
        /// values from the last Update.
        /// </summary>
        private string massString = "";
        private string accelString = "0";
        private string turnString = "0";
        private string distString = "";
        private string speedString = "";
        private string crewString = "";
        /// <summary>
        /// Average oreYieldRate across the console's turret slots, rebuilt from zero on each Update
        /// while an ore node is targeted.
        /// </summary>
        private float turretsYield = 20f;

        private string playerName = "";

        /// <summary>
        /// Bar widths in pixels from 0 to 102, computed as the fill fraction times 102.
        /// </summary>
        private int shieldBarLength = 0;
        private int integrityBarLength = 0;

        #endregion

        #region dragWindow

        private bool cameraTargetLock;
        private bool nameReady;
        private bool locked = false;

        #endregion

        #region hologram

        private Vector2 bp_thrust_pos;
        private Vector2 bp_info_pos;
        private Vector2 bp_crew_pos;
        private Vector2 bp_playername_pos;

        #endregion

        #region heatsink

        bool red = false;

        #endregion

        const float drawScale = 1.0f;
        private TargetType targetType;

        #region new

        private bool crewStance;
        /// <summary>
        /// Source cells on the MenuArt[260] sheet, each 32 by 32 px. Columns at x 0, 34 and 68 hold
        /// the stance, crew-target and camera-lock icons. Row y 0 (A) is the off state and row y 34
        /// (B) the on state.
        /// </summary>
        private Rectangle crewStanceRecA = new Rectangle(00 * (32), 0, 32, 32);
        private Rectangle crewStanceRecB = new Rectangle(00 * (32), 34, 32, 32);
        private Rectangle crewTargetRecA = new Rectangle(34, 0, 32, 32);
        private Rectangle crewTargetRecB = new Rectangle(34, 34, 32, 32);
        private Rectangle cameraLockRecA = new Rectangle(68, 0, 32, 32);
        private Rectangle cameraLockRecB = new Rectangle(68, 34, 32, 32);
        private bool crewTarget;
        private bool cameraLock;

        /// <summary>
        /// Screen height from the last Update, used to convert Y between line batch space and
        /// sprite batch space as screenHeight - y.
        /// </summary>
        private int screenHeight = 500;

        /// <summary>
        /// Alpha 0.3137255 is 80 of 255; the intro fades currentColor's alpha up to this value.
        /// </summary>
        private Color baseColor = new Color(0.76862746f, 0.98039216f, 1f, 0.3137255f);
        /// <summary>
        /// While isSelecting is true, isSelectingPhase runs from 1 down to 0. Over that run it
        /// pushes the brackets outward and dims them.
        /// </summary>
        public bool isSelecting = true;
        public bool isScanning = true;
        public float isSelectingPhase = 1f;
        /// <summary>
        /// Inverted scan progress: 1 means nothing locked, with the scan line on the top edge. 0
        /// means fully locked, with the line on the bottom edge.
        /// </summary>
        public float isScaningPhase = 1f;
        private float alphaBase;


        Vector2 posTL;
        Vector2 posTR;
        Vector2 posBL;
        Vector2 posBR;
        float yPos;
        /// <summary>
        /// Four-point polylines, one per corner, written in place by UpdateCorners in the flipped
        /// space.
        /// </summary>
        private Vector2[] pointsTL;
        private Vector2[] pointsTR;
        private Vector2[] pointsBL;
        private Vector2[] pointsBR;

        /// <summary>
        /// Post-lock reveal counter. It is 0 while unlocked and rises 0.04 per Update to 2 while
        /// locked. Draw subtracts a different offset per element to stagger the fade-ins.
        /// </summary>
        private float secondPhase;
        float bracketAlpha;
        Color currentColor = new Color(0.76862746f, 0.98039216f, 1f, 0.3137255f);
        /// <summary>
        /// Draw reads only X, the horizontal midpoint between the top corners.
        /// </summary>
        Vector2 center;
        /// <summary>
        /// True when the targeted ship or station's aggroTarget is the player's ship; Draw then
        /// adds the MenuArt[292] overlay on the crew panel.
        /// </summary>
        private bool crewAggressive;
        Vector2 yieldOffset;
        Vector2 statsOffset;
        /// <summary>
        /// Draw overwrites both alphas every frame from the scan phase; Update also resets
        /// scanTextColor from currentColor.
        /// </summary>
        Color scanColor = new Color(0.76862746f, 0.98039216f, 1f, 0.23529412f);
        Color scanTextColor = new Color(0.76862746f, 0.98039216f, 1f, 0.23529412f);

        #endregion

        Color col_massText = new Color(255, 255, 255);
        Color col_thrustText = new Color(0.46117803f, 0.588234f, 0.6f);
        Color col_speedText = new Color(0.5764725f, 0.7352925f, 0.75f);
        Color col_distanceText = new Color(0.3458835f, 0.4411755f, 0.45f);

        /// <summary>
        /// Draw replaces these base alphas from secondPhase, except col_integrity, which keeps its
        /// alpha of 60.
        /// </summary>
        Color col_massUnder = new Color(0, 0, 0, 60);
        Color col_Shield = new Color(116, 235, 250, 60);
        Color col_integrity = new Color(255, 228, 122, 60);

        Color col_thrustUnder = Color.White;
        Color col_speedUnder = Color.White;
        Color col_distanceUnder = Color.White;

        /// <summary>
        /// Two-point segments for the scan line and for a box whose endpoints sit 60 units higher.
        /// Both are rebuilt in each Draw.
        /// </summary>
        Vector2[] scanPoints = new Vector2[2];
        Vector2[] scanBoxPoints = new Vector2[2];

        /// <summary>
        /// Source sizes for the panel art and for the mass underlay drawn from the white texture.
        /// </summary>
        Rectangle bracketInfoRec = new Rectangle(0, 0, 68, 47);
        Rectangle bracketSpeedRec = new Rectangle(0, 0, 119, 69);
        Rectangle bracketMassRec = new Rectangle(0, 0, 100, 18);

        /// <summary>
        /// Text offsets relative to the thrust panel (bp_thrust_pos) and the speed panel
        /// (bp_info_pos). Draw sets bp_crew_offset to (8, 2) before using it.
        /// </summary>
        Vector2 bp_thrust_offset = new Vector2(24, 3);
        Vector2 bp_rotation_offset = new Vector2(24, 28);
        Vector2 bp_speed_offset = new Vector2(52, 14);
        Vector2 bp_distance_offset = new Vector2(28, 40);
        Vector2 bp_crew_offset = new Vector2(28, 40);

        /// <summary>
        /// Reads art widths, so SCREEN_MANAGER.MenuArt must be loaded before construction. The four
        /// point arrays are sized here because UpdateCorners writes into them in place.
        /// </summary>
        public TargetOverlay() {
            this.twiceBracketWidth = (SCREEN_MANAGER.MenuArt[249].Width + (SCREEN_MANAGER.MenuArt[250].Width * 2));


            vertSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[251].Width, 0);


            pointsTL = new Vector2[4];
            pointsTR = new Vector2[4];
            pointsBL = new Vector2[4];
            pointsBR = new Vector2[4];

        }
        /// <summary>
        /// Rebuilds each corner as a chamfered L: two points on the vertical edge at 40 and 20
        /// times scale from the corner, then two on the horizontal edge at 20 and 40. The diagonal
        /// between them cuts 20*scale off each axis. Y grows upward here, so top corners step down
        /// and bottom corners step up. With scale 1 and posTL (100, 400), pointsTL becomes
        /// (100,360), (100,380), (120,400), (140,400). The pos fields must be set first.
        /// </summary>
        public void UpdateCorners(float scale) {

            this.pointsTL[0] = new Vector2(this.posTL.X, this.posTL.Y - (40 * scale));
            this.pointsTL[1] = new Vector2(this.posTL.X, this.posTL.Y - (20 * scale));
            this.pointsTL[2] = new Vector2(this.posTL.X + (20 * scale), this.posTL.Y);
            this.pointsTL[3] = new Vector2(this.posTL.X + (40 * scale), this.posTL.Y);

            this.pointsBL[0] = new Vector2(this.posBL.X, this.posBL.Y + (40 * scale));
            this.pointsBL[1] = new Vector2(this.posBL.X, this.posBL.Y + (20 * scale));
            this.pointsBL[2] = new Vector2(this.posBL.X + (20 * scale), this.posBL.Y);
            this.pointsBL[3] = new Vector2(this.posBL.X + (40 * scale), this.posBL.Y);

            this.pointsBR[0] = new Vector2(this.posBR.X, this.posBR.Y + (40 * scale));
            this.pointsBR[1] = new Vector2(this.posBR.X, this.posBR.Y + (20 * scale));
            this.pointsBR[2] = new Vector2(this.posBR.X - (20 * scale), this.posBR.Y);
            this.pointsBR[3] = new Vector2(this.posBR.X - (40 * scale), this.posBR.Y);

            // Top-right is built horizontal edge first, the reverse order of the other three
            // corners. Draw relies on pointsTR[1] and [2] being the chamfer ends and on
            // pointsTR[3].X being the right edge.
            this.pointsTR[0] = new Vector2(this.posTR.X - (40 * scale), this.posTR.Y);
            this.pointsTR[1] = new Vector2(this.posTR.X - (20 * scale), this.posTR.Y);
            this.pointsTR[2] = new Vector2(this.posTR.X, this.posTR.Y - (20 * scale));
            this.pointsTR[3] = new Vector2(this.posTR.X, this.posTR.Y - (40 * scale));
        }
        /// <summary>
        /// Must be called every frame before Draw. The corner inputs are in screen space with Y
        /// pointing down. The method flips them, runs the intro and lock animations, sizes the
        /// brackets from the smaller of width and height, and gathers target data. Any lockPercent
        /// above 1 counts as a finished scan. target must not be null, since its type is read
        /// directly.
        /// </summary>
        public void Update(Vector2 posTLi, Vector2 posTRi, Vector2 posBLi, Vector2 posBRi, float width, float height, float lockPercent, bool lockState, Actor target, bool crewTarget, bool cameraTargetLock, Rectangle clickPos, int screenWidth, int screenHeight) {
            this.cameraTargetLock = cameraTargetLock;
            this.screenHeight = screenHeight;
            this.crewTarget = crewTarget;
            locked = lockState;

            // Flipping Y as screenHeight - y puts the corners in the Y-up space the line batch
            // uses; sprite positions flip back the same way. A Y of 100 on a 500-high screen
            // becomes 400.
            posTL = new Vector2(posTLi.X + 0, -posTLi.Y + screenHeight);
            posTR = new Vector2(posTRi.X, -posTRi.Y + screenHeight);
            posBL = new Vector2(posBLi.X, -posBLi.Y + screenHeight);
            posBR = new Vector2(posBRi.X, -posBRi.Y + screenHeight);
            // With TL at x 100 and TR at x 300, center.X is (100 - 300) / 2 + 300 = 200.
            center = new Vector2((posTLi.X - posTRi.X) / 2 + posTRi.X, posTLi.Y - posBLi.Y);

            #region intro

            if (isSelecting) {
                // Each corner is pushed outward by 30 units on both axes at phase 1, closing onto
                // the real corner as the phase reaches 0.
                posTL += new Vector2(-1.0f, 1f) * isSelectingPhase * 30f;
                posTR += new Vector2(1.0f, 1f) * isSelectingPhase * 30f;
                posBL += new Vector2(-1.0f, -1f) * isSelectingPhase * 30f;
                posBR += new Vector2(1.0f, -1f) * isSelectingPhase * 30f;
                // Stepping 0.04 per call, the intro lasts about 25 Updates. Alpha rises linearly
                // with it: phase 0.5 gives 80 * 0.5 = 40.
                if (isSelectingPhase > 0f) {
                    isSelectingPhase -= 0.04f;
                    this.bracketAlpha = (this.baseColor.A * (1f - isSelectingPhase));
                    currentColor.A = (byte)bracketAlpha;
                } else {
                    // Once the phase is at or below 0, alpha snaps to the full base value and the
                    // intro stops until isSelecting is set true again.
                    currentColor.A = this.baseColor.A;
                    isSelecting = false;
                }
            }
            scanTextColor = currentColor;
            // lockPercent 0.25 gives phase 0.75, placing the scan line three quarters of the way
            // up from the bottom edge. Any value over 1 ends scanning with the line on the bottom
            // edge.
            if (lockPercent <= 1.0f) {
                isScaningPhase = 1.0f - lockPercent;
                isScanning = true;
            } else {
                isScaningPhase = 0f;
                isScanning = false;
            }

            #endregion

            #region euphoria 

            // While locked, secondPhase reaches 1 after 25 calls and stops at 2. Losing the lock
            // drops it straight to 0, so the figures fade in again on the next lock.
            if (locked) {
                if (secondPhase < 2f) {
                    secondPhase += 0.04f;
                } else {
                    secondPhase = 2.0f;
                }
            } else {
                secondPhase = 0f;
            }

            #endregion

            // Bracket size follows the smaller box side, capped at 200, as scale = min / 200 * 2,
            // giving 0 to 2. Width 150 and height 100 give min 100, scale 1 and 40-unit arms. Both
            // sides at 200 or more give scale 2.
            float max = 200;
            float min = 0;

            if (width > height) {
                min = height;
            } else {
                min = width;
            }

            if (min >= max) {
                min = max;
            }

            float scale = (min / 200f) * 2.0f;
            // Corners must be rebuilt before the panel positions below, which read pointsBR,
            // pointsBL and pointsTL.
            UpdateCorners(scale);


            // Panel anchors are converted back to sprite space with screenHeight - y and offset
            // from bracket points. The thrust panel sits right of the bottom-right corner, the
            // info panel left of it, and the crew panel left of the bottom-left corner.
            bp_thrust_pos = new Vector2(pointsBR[0].X + 7, -pointsBR[0].Y + screenHeight - 20);
            bp_info_pos = new Vector2(pointsBR[1].X - 44, -pointsBR[1].Y + screenHeight - 10);
            bp_crew_pos = new Vector2(pointsBL[0].X - 55, -pointsBL[0].Y + screenHeight + 5);

            // Lerps from the bottom edge to the top edge by isScaningPhase: phase 1 puts the line
            // on the top edge and 0 on the bottom edge.
            yPos = MathHelper.Lerp(pointsBL[3].Y, pointsTL[3].Y, isScaningPhase); //scanning place
            scanLinePosY = this.yPos;
            this.target = target;
            // Compares exact types, so a subclass of OreRock, Ship or Station matches none of
            // these branches.
            if (target.GetType() == typeof(OreRock)) {
                targetType = TargetType.orenode;
            } else if (target.GetType() == typeof(Ship)) {
                targetType = TargetType.ship;
            } else if (target.GetType() == typeof(Station)) {
                targetType = TargetType.station;
            } else {
                crewString = "0";
                massString = "";
                accelString = "0";
                turnString = "0";
            }

            // Fills per-type state that the matching switch in Draw reads.
            switch (targetType) {




                // The station and ship cases gather the same figures from same-named members.
                case TargetType.station:
                    Station ts = target as Station;
                    if (ts != null) {
                        // crewStance selects the B cell of the stance icon when the player's team
                        // lists this faction as a threat.
                        crewStance = PLAYER.currentTeam.threats.Contains(ts.faction);

                        // A shield cap of 0 yields an empty bar instead of a division. Reserve 50
                        // of cap 200 gives (50 / 200) * 102 = 25 px.
                        if (ts.shieldCap != 0) {
                            this.shieldBarLength = (int)((ts.shieldReserve / ts.shieldCap) * 102);
                        } else {
                            this.shieldBarLength = 0;
                        }
                        // Integrity uses the same 102 px scale: 300 of 400 gives 76.5, truncated
                        // to 76 px.
                        this.integrityBarLength = (int)((ts.integrity / ts.integrityCap) * 102);

                        drawMass = ts != null && locked;
                        drawName = ts != null && locked;

                        if (PLAYER.currentShip != null && drawMass) {
                            // Distance and speed are halved before formatting. Without a current
                            // ship or a completed lock, the distance string is cleared and
                            // crewAggressive keeps its previous value.
                            distString = SCREEN_MANAGER.formatDistanceString(Vector2.Distance(PLAYER.currentShip.position, target.position) / 2);
                            if (ts.aggroTarget == PLAYER.currentShip.id) {
                                crewAggressive = true;
                            } else {
                                crewAggressive = false;
                            }
                        } else {
                            distString = "";
                        }

                        if (locked) {
                            speedString = SCREEN_MANAGER.formatSpeedString(target.velocity.Length() / 2);
                        } else {
                            speedString = "";
                        }

                        // The name lookup runs only in a BattleSessionSC. The target's id maps to
                        // an occupant list, and that list's first entry is looked up in
                        // playerNames. A missing name leaves playerName as null from TryGetValue
                        // and nameReady false, so Draw skips it.
                        if (drawName) {
                            playerName = "";
                            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                BattleSessionSC bs = PLAYER.currentSession as BattleSessionSC;
                                List<ushort> occupants;
                                ushort id;

                                if (bs.occupancyMap.TryGetValue(target.id, out occupants)) {
                                    if (occupants.Count > 0) {
                                        id = occupants.First();
                                        if (bs.playerNames.TryGetValue(id, out playerName)) {
                                            Vector2 measure = SCREEN_MANAGER.FF12.MeasureString(playerName);
                                            // The name is centred on center.X by its FF12 width
                                            // and placed 20 px above the top edge. With center.X
                                            // 200 and a 60 px wide name, it starts at x 170.
                                            bp_playername_pos = new Vector2(center.X - measure.X / 2, -pointsTL[2].Y + screenHeight - 20);
                                            nameReady = true;
                                        } else {
                                            nameReady = false;
                                        }
                                    }
                                } else {
                                    nameReady = false;
                                }
                            }
                        }

                        // Readout positions chain off blstatsunder: acceleration sits 61 px right
                        // and 3 px up, turn 19 px below acceleration, and crew 40 px above
                        // acceleration.
                        if (this.drawMass) {
                            massUnder.X = botLeft.X + width / 2 - SCREEN_MANAGER.MenuArt[255].Width / 2;
                            massUnder.Y = botLeft.Y + 4;
                            massText = massUnder;
                            massText.X += 20;
                            massText.Y -= 3;
                            massString = SCREEN_MANAGER.formatCompactNumber(ts.checkMassFast());

                            accelSpot = blstatsunder;
                            accelSpot.X += 61;
                            accelSpot.Y -= 3;
                            turnSpot = accelSpot;
                            turnSpot.Y += 19;
                            crewSpot.X = blstatsunder.X;
                            crewSpot.Y = accelSpot.Y - 40;
                            crewTextSpot.X = blstatsunder.X;
                            crewTextSpot.X += 61;
                            crewTextSpot.Y = crewSpot.Y;
                            crewTextSpot.Y += 3;

                            // The fixed en-US culture keeps the decimal point the same everywhere.
                            // Turn rate is rounded to 4 places and acceleration to 1.
                            this.turnString = Math.Round(ts.turnRate, 4).ToString(CONFIG.culture_en_US);
                            this.accelString = Math.Round(ts.forwardAccel, 1).ToString(CONFIG.culture_en_US);
                            this.crewString = ts.crewCount.ToString(CONFIG.culture_en_US);
                        }
                    }
                    break;
                // Mirrors the station case line for line, reading the Ship's members instead.
                case TargetType.ship:
                    Ship s = target as Ship;
                    if (s != null) {
                        crewStance = PLAYER.currentTeam.threats.Contains(s.faction);

                        if (s.shieldCap != 0) {
                            this.shieldBarLength = (int)((s.shieldReserve / s.shieldCap) * 102);
                        } else {
                            this.shieldBarLength = 0;
                        }

                        this.integrityBarLength = (int)((s.integrity / s.integrityCap) * 102);

                        drawMass = s != null && locked;
                        drawName = s != null && locked;

                        if (PLAYER.currentShip != null && drawMass) {
                            distString = SCREEN_MANAGER.formatDistanceString(Vector2.Distance(PLAYER.currentShip.position, target.position) / 2);
                            if (s.aggroTarget == PLAYER.currentShip.id) {
                                crewAggressive = true;
                            } else {
                                crewAggressive = false;
                            }
                        } else {
                            distString = "";
                        }

                        if (locked) {
                            speedString = SCREEN_MANAGER.formatSpeedString(target.velocity.Length() / 2);
                        } else {
                            speedString = "";
                        }

                        if (drawName) {
                            playerName = "";
                            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                BattleSessionSC bs = PLAYER.currentSession as BattleSessionSC;
                                List<ushort> occupants;
                                ushort id;

                                if (bs.occupancyMap.TryGetValue(target.id, out occupants)) {
                                    if (occupants.Count > 0) {
                                        id = occupants.First();
                                        if (bs.playerNames.TryGetValue(id, out playerName)) {
                                            Vector2 measure = SCREEN_MANAGER.FF12.MeasureString(playerName);
                                            bp_playername_pos = new Vector2(center.X - measure.X / 2, -pointsTL[2].Y + screenHeight - 20);
                                            nameReady = true;
                                        } else {
                                            nameReady = false;
                                        }
                                    }
                                } else {
                                    nameReady = false;
                                }
                            }
                        }

                        if (this.drawMass) {
                            massUnder.X = botLeft.X + width / 2 - SCREEN_MANAGER.MenuArt[255].Width / 2;
                            massUnder.Y = botLeft.Y + 4;
                            massText = massUnder;
                            massText.X += 20;
                            massText.Y -= 3;
                            massString = SCREEN_MANAGER.formatCompactNumber(s.checkMassFast());

                            accelSpot = blstatsunder;
                            accelSpot.X += 61;
                            accelSpot.Y -= 3;
                            turnSpot = accelSpot;
                            turnSpot.Y += 19;
                            crewSpot.X = blstatsunder.X;
                            crewSpot.Y = accelSpot.Y - 40;
                            crewTextSpot.X = blstatsunder.X;
                            crewTextSpot.X += 61;
                            crewTextSpot.Y = crewSpot.Y;
                            crewTextSpot.Y += 3;

                            this.turnString = Math.Round(s.turnRate, 4).ToString(CONFIG.culture_en_US);
                            this.accelString = Math.Round(s.forwardAccel, 1).ToString(CONFIG.culture_en_US);
                            this.crewString = s.crewCount.ToString(CONFIG.culture_en_US);
                        }
                    }
                    break;

                #region--------------------------------------------------------------------------ORE

                // Ore targets gather only the yield figures shown in the stats panel beside the
                // brackets.
                case TargetType.orenode:

                    // Reset to 0 on each call because the loop below accumulates into it.
                    this.turretsYield = 0;
                    if (PLAYER.currentShip != null) {
                        bonusYield = PLAYER.currentShip.tempOreYield;
                    }
                    // Sums oreYieldRate over non-null turret slots, then divides by the slot count
                    // including empty slots. Rates of 0.25 in three slots plus one null slot give
                    // 0.75 / 4 = 0.1875.
                    if (PLAYER.currentShip != null && PLAYER.currentConsole.turrets != null) {
                        for (int i = 0; i < PLAYER.currentConsole.turrets.Count(); i++) {
                            if (PLAYER.currentConsole.turrets[i] != null) {
                                turretsYield += PLAYER.currentConsole.turrets[i].oreYieldRate;
                            }
                        }
                        turretsYield /= PLAYER.currentConsole.turrets.Count();
                    }

                    break;
                #endregion
                default:
                    break;
            }
        }

        public Vector2 test() {
            return Vector2.Zero;
        }

        public Vector3 test(int i) {
            return Vector3.Zero;
        }

        /// <summary>
        /// Draws from the state cached by the last Update in two passes. The line batch draws
        /// brackets and the scan line in Y-up space. An immediate sprite batch then draws icons,
        /// panels and text, converting back with screenHeight - y. Both batches are begun and ended
        /// here, so spriteBatch must not already be inside Begin.
        /// </summary>
        public void Draw(LineBatch lineBatch, SpriteBatch spriteBatch, Color uiAlpha) {

            #region STARFLEET

            // scanStart packs two x values: X is the scan line's left end and Y its right end.
            // Near a corner the ends follow the bracket chamfers.
            Vector2 scanStart = Vector2.Zero;

            // In the top chamfer band, num is how far below the top edge the line sits, as a
            // fraction of the 20*scale chamfer. With scale 1, posTL (100,400), posTR (300,400) and
            // yPos 390, num is 0.5 and the ends are 110 and 290.
            if (this.yPos > this.pointsTL[1].Y) {
                float num = (pointsTL[3].Y - this.yPos) / (pointsTL[2].Y - pointsTL[1].Y);
                scanStart = new Vector2(MathHelper.Lerp(this.pointsTL[2].X, this.pointsTL[1].X, num), MathHelper.Lerp(pointsTR[1].X, pointsTR[2].X, num));
            } else if (this.yPos < this.pointsBL[1].Y) {
                float num = (pointsBL[1].Y - this.yPos) / (pointsTL[2].Y - pointsTL[1].Y);
                scanStart = new Vector2(MathHelper.Lerp(this.pointsTL[1].X, this.pointsTL[2].X, num), MathHelper.Lerp(pointsTR[2].X, pointsTR[1].X, num));
            } else {
                // Between the two chamfer bands the ends are the straight left and right edges.
                scanStart = new Vector2(this.pointsTL[1].X, this.pointsTR[3].X);
            }

            // Both the line and the box segment are inset 2 units from each end.
            this.scanPoints[0] = new Vector2(scanStart.X + 2, this.yPos);
            this.scanPoints[1] = new Vector2(scanStart.Y - 2, this.yPos);

            scanBoxPoints[0] = new Vector2(scanStart.X + 2, this.yPos);
            scanBoxPoints[1] = new Vector2(scanStart.Y - 2, this.yPos);

            // Triangle fade over the sweep: 1 - |2p - 1| peaks at p = 0.5 and is multiplied by 5,
            // then clamped. The line is fully visible for p from 0.1 to 0.9 and fades over the
            // outer tenths; p = 0.05 gives 0.5.
            float selectOpacity = MathHelper.Clamp((1f - Math.Abs((this.isScaningPhase * 2f) - 1f)) * 5, 0, 1);
            float textOpacity;

            // Inside the top chamfer band the text curve drops by 0.2. The label is hidden for p
            // at or above 0.9 and reaches full opacity only once p falls to 0.8.
            if (this.yPos > this.pointsTL[1].Y) {
                textOpacity = MathHelper.Clamp((1f - Math.Abs((this.isScaningPhase * 2f) - 1f) - 0.2f) * 5, 0, 1);
            } else {
                textOpacity = MathHelper.Clamp((1f - Math.Abs((this.isScaningPhase * 2f) - 1f)) * 5, 0, 1);
            }

            // Maximum alpha is 0.3137255 * 198, about 62 of 255.
            scanColor.A = (byte)(0.3137255f * selectOpacity * 198f);
            scanTextColor.A = (byte)(0.3137255f * textOpacity * 198f);
            // Y values are rounded to whole units; the box segment sits 60 units above the line in
            // Y-up space.
            this.scanPoints[0].Y = (int)Math.Round(this.scanPoints[0].Y);
            this.scanPoints[1].Y = (int)Math.Round(this.scanPoints[1].Y);
            scanBoxPoints[0].Y = (int)Math.Round(scanPoints[0].Y + 60);
            scanBoxPoints[1].Y = (int)Math.Round(scanPoints[1].Y + 60);


            // Brackets use the lineBasic technique with phaseContrast 0. The scan line then sets
            // phaseLevel to its alpha times 8. The box segment follows with phaseLevel at the
            // plain alpha, phaseContrast 1 and a fully transparent colour.
            SCREEN_MANAGER.spriteBasic.Parameters["phaseContrast"].SetValue(0.0f);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["lineBasic"];

            lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
            // Each corner polyline is drawn at width 3 in currentColor, whose alpha the intro
            // animates.
            lineBatch.Draw(this.pointsTL, this.currentColor, 3);
            lineBatch.Draw(this.pointsTR, this.currentColor, 3);
            lineBatch.Draw(this.pointsBL, this.currentColor, 3);
            lineBatch.Draw(this.pointsBR, this.currentColor, 3);

            SCREEN_MANAGER.spriteBasic.Parameters["phaseLevel"].SetValue(scanColor.A / 255f * 8);
            lineBatch.DrawSegment(scanPoints, this.scanColor, 1.0f, 60);
            SCREEN_MANAGER.spriteBasic.Parameters["phaseLevel"].SetValue(scanColor.A / 255f);
            SCREEN_MANAGER.spriteBasic.Parameters["phaseContrast"].SetValue(1.0f);

            lineBatch.DrawSegment(scanBoxPoints, new Color(0, 0, 0, 0), 60, 60);

            lineBatch.End();


            #endregion

            // Icon alpha follows the intro: 0 at its start, full once isSelectingPhase reaches 0.
            Color alphaBonus = new Color(1f, 1f, 1f, 1f - isSelectingPhase);
            // Icons sit 38 px above the bottom bracket edge in screen space.
            int heightOffset = 38;


            // NonPremultiplied blending applies the straight alpha values set on each colour below
            // as given; PointClamp keeps the art unfiltered.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, null);

            // Shows (1 - isScaningPhase) * 100, which is lockPercent * 100 while scanning and 100
            // afterwards. It is drawn 19 px above the scan line's left end.
            spriteBatch.DrawString(SCREEN_MANAGER.FF10, "scan: " + Math.Round((1f - isScaningPhase) * 100), new Vector2(scanStart.X + 6, -yPos + screenHeight - 19), this.scanTextColor);

            switch (targetType) {
                case TargetType.station:
                    // Three toggle icons from the MenuArt[260] sheet sit 34 px apart at center.X -
                    // 50, - 16 and + 18. Each switches to its B cell when its flag is set.
                    if (!this.crewStance) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                    new Vector2(center.X - 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                    crewStanceRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                    new Vector2(center.X - 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                    crewStanceRecB, alphaBonus);
                    }
                    if (!this.crewTarget) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                        new Vector2(center.X - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                        crewTargetRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                        new Vector2(center.X - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                        crewTargetRecB, alphaBonus);
                    }
                    if (!this.cameraTargetLock) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                                new Vector2(center.X + 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                                cameraLockRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                                new Vector2(center.X + 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                                cameraLockRecB, alphaBonus);
                    }


                    // Staggered fades from secondPhase: thrust text first, mass 0.1 later, speed
                    // and distance 0.2 later. The mass underlay tops out at 0.4 (102) and the
                    // shield bar at 0.24 (61). At secondPhase 0.5 the alphas are 127, 102, 76, 76,
                    // 102 and 61.
                    this.col_thrustText.A = (byte)(Math.Min(secondPhase, 1) * 255);
                    this.col_massText.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 1) * 255);
                    this.col_speedText.A = (byte)(MathHelper.Clamp(secondPhase - 0.2f, 0, 1) * 255);
                    this.col_distanceText.A = (byte)(MathHelper.Clamp(secondPhase - 0.2f, 0, 1) * 255);
                    this.col_massUnder.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 0.4f) * 255);
                    this.col_Shield.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 0.24f) * 255);


                    // Panel art fades together with its own text.
                    col_thrustUnder.A = col_thrustText.A;
                    col_speedUnder.A = col_speedText.A;

                    spriteBatch.Draw(
                        SCREEN_MANAGER.MenuArt[261], bp_thrust_pos, bracketInfoRec, col_thrustUnder);
                    spriteBatch.Draw(
                        SCREEN_MANAGER.MenuArt[262], bp_info_pos, bracketSpeedRec, col_speedUnder);
                    // Crew panel base. When crewAggressive is set, the MenuArt[292] overlay is
                    // added, tinted by secondPhase.
                    spriteBatch.Draw(SCREEN_MANAGER.MenuArt[291], bp_crew_pos, col_speedUnder);
                    if (crewAggressive) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[292], bp_crew_pos, Color.White * secondPhase);
                    }
                    // The mass underlay is 100 by 18 px, 22 px above the icons. The shield and
                    // integrity bars start 1 px up and left of it, each 10 px tall, with widths
                    // from Update.
                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Vector2((int)(center.X - 34 - 16),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 22)),
                            bracketMassRec, col_massUnder);

                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle((int)(center.X - 34 - 16 - 1),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 22 - 1),
                            this.shieldBarLength, 10),
                            bracketMassRec, col_Shield);

                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle((int)(center.X - 34 - 16 - 1),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 12 - 1),
                            this.integrityBarLength, 10),
                            bracketMassRec, col_integrity);


                    // The name needs both a completed lock and a successful lookup in Update.
                    if (drawName && nameReady) {
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, playerName, bp_playername_pos, CONFIG.iconMpPlayer * secondPhase);
                    }

                    // Mass text sits 28 px into the underlay and 3 px below its top.
                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.massString,
                        new Vector2(center.X - 34 - 16 + 28, -pointsBL[2].Y + this.screenHeight - heightOffset - 22 + 3), col_massText);
                    //right info

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.accelString,
                        bp_thrust_pos + bp_thrust_offset,
                        col_thrustText);


                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.turnString,
                        bp_thrust_pos + bp_rotation_offset,
                        col_thrustText);

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.speedString,
                        bp_info_pos + bp_speed_offset,
                        col_speedText);

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.distString,
                        bp_info_pos + bp_distance_offset,
                        col_distanceText);

                    // The hail prompt sits 74 px above the speed text.
                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, "[H] to Hail",
                        bp_info_pos + bp_speed_offset + new Vector2(0, -74),
                        col_speedText);

                    this.bp_crew_offset = new Vector2(8, 2);
                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, this.crewString,
                        bp_crew_pos + bp_crew_offset,
                        col_distanceText);

                    break;
                // Same layout as the station case; both read the same cached fields.
                case TargetType.ship:
                    if (!this.crewStance) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                    new Vector2(center.X - 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                    crewStanceRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                    new Vector2(center.X - 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                    crewStanceRecB, alphaBonus);
                    }
                    if (!this.crewTarget) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                        new Vector2(center.X - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                        crewTargetRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                        new Vector2(center.X - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                        crewTargetRecB, alphaBonus);
                    }
                    if (!this.cameraTargetLock) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                                new Vector2(center.X + 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                                cameraLockRecA, alphaBonus);
                    } else {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[260],
                                                new Vector2(center.X + 34 - 16, -pointsBL[2].Y + this.screenHeight - heightOffset),
                                                cameraLockRecB, alphaBonus);
                    }


                    this.col_thrustText.A = (byte)(Math.Min(secondPhase, 1) * 255);
                    this.col_massText.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 1) * 255);
                    this.col_speedText.A = (byte)(MathHelper.Clamp(secondPhase - 0.2f, 0, 1) * 255);
                    this.col_distanceText.A = (byte)(MathHelper.Clamp(secondPhase - 0.2f, 0, 1) * 255);
                    this.col_massUnder.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 0.4f) * 255);
                    this.col_Shield.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 0.24f) * 255);


                    col_thrustUnder.A = col_thrustText.A;
                    col_speedUnder.A = col_speedText.A;

                    spriteBatch.Draw(
                        SCREEN_MANAGER.MenuArt[261], bp_thrust_pos, bracketInfoRec, col_thrustUnder);
                    spriteBatch.Draw(
                        SCREEN_MANAGER.MenuArt[262], bp_info_pos, bracketSpeedRec, col_speedUnder);
                    spriteBatch.Draw(SCREEN_MANAGER.MenuArt[291], bp_crew_pos, col_speedUnder);
                    if (crewAggressive) {
                        spriteBatch.Draw(SCREEN_MANAGER.MenuArt[292], bp_crew_pos, Color.White * secondPhase);
                    }
                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Vector2((int)(center.X - 34 - 16),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 22)),
                            bracketMassRec, col_massUnder);

                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle((int)(center.X - 34 - 16 - 1),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 22 - 1),
                            this.shieldBarLength, 10),
                            bracketMassRec, col_Shield);

                    spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle((int)(center.X - 34 - 16 - 1),
                            (int)(-pointsBL[2].Y + this.screenHeight - heightOffset - 12 - 1),
                            this.integrityBarLength, 10),
                            bracketMassRec, col_integrity);


                    if (drawName && nameReady) {
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, playerName, bp_playername_pos, CONFIG.iconMpPlayer * secondPhase);
                    }

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.massString,
                        new Vector2(center.X - 34 - 16 + 28, -pointsBL[2].Y + this.screenHeight - heightOffset - 22 + 3), col_massText);
                    //right info

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.accelString,
                        bp_thrust_pos + bp_thrust_offset,
                        col_thrustText);


                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.turnString,
                        bp_thrust_pos + bp_rotation_offset,
                        col_thrustText);

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.speedString,
                        bp_info_pos + bp_speed_offset,
                        col_speedText);

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, this.distString,
                        bp_info_pos + bp_distance_offset,
                        col_distanceText);

                    spriteBatch.DrawString(SCREEN_MANAGER.FF10, "[H] to Hail",
                        bp_info_pos + bp_speed_offset + new Vector2(0, -74),
                        col_speedText);

                    this.bp_crew_offset = new Vector2(8, 2);
                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, this.crewString,
                        bp_crew_pos + bp_crew_offset,
                        col_distanceText);
                    break;
                #region orenode
                case TargetType.orenode:
                    Color brackColor = Color.White;
                    // Panel art fades in with secondPhase and is full at 1.
                    brackColor.A = (byte)(MathHelper.Clamp(secondPhase, 0, 1) * 255);

                    // The yield panel sits 108 px left of the top-left corner and 40 px below the
                    // top edge. The stats panel sits 5 px right of the top-right chamfer end at
                    // the same height, in screen space.
                    this.yieldOffset = new Vector2(this.pointsTL[0].X - 108, this.screenHeight - this.pointsTL[2].Y + 40);
                    this.statsOffset = new Vector2(this.pointsTR[2].X + 5, this.screenHeight - this.pointsTR[2].Y + 0);
                    // Two regions of GameArt[197]: 108x68 at the top for the yield panel and
                    // 110x44 from y 73 for the stats panel. The yield art is shifted 6 px left and
                    // 4 px up from its text origin.
                    spriteBatch.Draw(SCREEN_MANAGER.GameArt[197], yieldOffset - new Vector2(6, 4), new Rectangle(0, 0, 108, 68), brackColor);
                    spriteBatch.Draw(SCREEN_MANAGER.GameArt[197], statsOffset, new Rectangle(0, 73, 110, 44), brackColor);

                    Color top = new Color(197, 250, 255, 255);
                    Color yieldColor = new Color(230, 230, 230, 255);
                    Color bottom = new Color(140, 140, 140, 255);

                    string amt;
                    Vector2 measurement;
                    int offsetMult = 0;
                    if (target != null) {
                        Vector2 offsetCalc = Vector2.Zero;

                        // The direct cast relies on Update setting orenode only for a target whose
                        // exact type is OreRock.
                        OreRock ores = (OreRock)target;
                        if (ores != null) {
                            // Each vein whose colour key has a name gets a 70 px block: name,
                            // label, yield percentage and amount. Each block fades in 0.2 after
                            // the one above, and each line within it 0.05 later, so the third
                            // vein's name appears at secondPhase 0.4. Unnamed veins are skipped
                            // and do not advance the offset.
                            foreach (KeyValuePair<Color, int> kvp in ores.oreVeins) {
                                if (ORE_BAG.oreName.ContainsKey(kvp.Key)) {
                                    brackColor = top;
                                    brackColor.A = (byte)(MathHelper.Clamp(secondPhase - (0.2f * offsetMult), 0, 1) * 255);
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, ORE_BAG.oreName[kvp.Key], yieldOffset + offsetCalc, brackColor);

                                    brackColor = yieldColor;
                                    brackColor.A = (byte)(MathHelper.Clamp(secondPhase - (0.2f * offsetMult) - 0.05f, 0, 1) * 255);
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, "Base yield: ", yieldOffset + offsetCalc + new Vector2(0, 15), brackColor);

                                    // Yield is shown as oreYeild * 100. measurement.Y is zeroed so
                                    // that subtracting it only right-aligns the text to x 100: a
                                    // 24 px wide value starts at x 76.
                                    amt = (ORE_BAG.oreYeild[kvp.Key] * 100).ToString();
                                    measurement = SCREEN_MANAGER.FF12.MeasureString(amt);
                                    measurement.Y = 0;

                                    brackColor = ORE_BAG.GetYieldColor(ORE_BAG.oreYeild[kvp.Key]);
                                    brackColor.A = (byte)(MathHelper.Clamp(secondPhase - (0.2f * offsetMult) - 0.1f, 0, 1) * 255);
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, amt, yieldOffset + offsetCalc + new Vector2(100, 15) - measurement, brackColor);

                                    brackColor = bottom;
                                    brackColor.A = (byte)(MathHelper.Clamp(secondPhase - (0.2f * offsetMult) - 0.15f, 0, 1) * 255);
                                    // The vein's amount goes on the fourth line in the
                                    // regular-weight font.
                                    spriteBatch.DrawString(SCREEN_MANAGER.FF12reg, kvp.Value.ToString(), yieldOffset + offsetCalc + new Vector2(0, 34), brackColor);

                                    offsetCalc.Y += 70;
                                    offsetMult++;
                                }
                            }
                        }
                        // If no named vein was drawn, offsetCalc.Y is still 0, so "Empty" takes
                        // the first row.
                        if (offsetCalc.Y == 0) {
                            brackColor = top;
                            brackColor.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 1) * 255);
                            spriteBatch.DrawString(SCREEN_MANAGER.FF12, "Empty", yieldOffset + offsetCalc, brackColor);
                        }

                        brackColor = new Color(110, 143, 146, 255);
                        brackColor.A = (byte)(MathHelper.Clamp(secondPhase - 0.1f, 0, 1) * 255);
                        // Labels for the averaged turret yield and the ship's bonus yield.
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, "Turret yield", statsOffset + new Vector2(2, 1), brackColor);
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, "Bonus yield", statsOffset + new Vector2(2, 23), brackColor);

                        brackColor = top;
                        brackColor.A = (byte)(MathHelper.Clamp(secondPhase - 0.25f, 0, 1) * 255);
                        // Both values are shown as percentages rounded to one decimal and
                        // right-aligned at x 107 in the stats panel; 0.1875 becomes 18.75, then
                        // 18.8.
                        double measure = (Math.Round(turretsYield * 100, 1));
                        amt = (measure).ToString();
                        measurement = SCREEN_MANAGER.FF12.MeasureString(amt);
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, amt, statsOffset + new Vector2(107 - measurement.X, 1), brackColor);

                        measure = (Math.Round(bonusYield * 100, 1));
                        amt = (measure).ToString();
                        measurement = SCREEN_MANAGER.FF12.MeasureString(amt);
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, amt, statsOffset + new Vector2(107 - measurement.X, 23), brackColor);
                    }
                    break;
                #endregion
                default:
                    break;
            }
            // Ends the sprite batch opened above, whichever target type was drawn.
            spriteBatch.End();
        }

    }
}
