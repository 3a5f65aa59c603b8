/*
 * Builds and runs a combined beam weapon from up to five fire types. The constructors sum each
 * type's template stats, then average and scale them into damage, cost, width, range and charge
 * time, pick one or two render templates, and derive effects such as zaps, shards, graviton
 * slowing and travelling pulses. A caller keeps the beam alive by calling maintain before each
 * step: maintain sets the aim and pays energy, and step moves through charging, firing and
 * decaying, then clears spool. While firing, sweep finds the first terrain or enemy ship on the
 * line, and timed ticks either stamp the damage map into the hit ship's pixels, batching changes
 * per ship in updates, or report the hit line through the session. animateOnly and effectsOnly
 * instances run reduced cycles off netTimer, and the draw and light methods read the state the
 * steps leave behind.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
             ///<summary>On Server, controls attack (charging only) and sends updates. On client, controls attack and visual</summary>
             public class BeamParticleRev3 : Animation
        {
            
            /// <summary>
            /// Aim point set by maintain, and sweep casts toward it. In netStep, when hit is set,
            /// it is read as an offset from the hit ship's position, matching the relative end that
            /// step sends with reportBeamActive.
            /// </summary>
            public Vector2 destination;
            /// <summary>
            /// Energy debt. step adds cost while charging, firing and decaying, and maintain
            /// subtracts the charge supplied. The beam stays in charge or fire only while this is
            /// at most a tenth of maintainCost, and it is zeroed whenever chargePhase ends a step
            /// at 0.
            /// </summary>
            public float energyNeeded;
            /// <summary>
            /// Length of each sample step in sweep; with 1 the line is tested at every unit of its
            /// range.
            /// </summary>
            public const int precision = 1;
            int additerations = 1;
            /// <summary>
            /// When false the beam only mimics firing: shards go to netBullets instead of
            /// localFireShot, and sweep, damage ticks, graviton slowing and active reports are
            /// skipped. Pending updates are cleared instead of published.
            /// </summary>
            public bool realBeam = true;
            /// <summary>
            /// Square damage pattern stamped around the beam end on each damage tick. Its width
            /// comes from the combined beam width and its strength from damageOut / 20.
            /// </summary>
            ProceduralDamageMap map;
            private float armorMultiplier = 1f, shieldMultiplier = 1f;
            Vector2 source, end, artOriginIn, artOriginOut, hitOrigin, emitOrigin;
            float pulseTime = 0;
            int pulseCount = 0;
            public float maintainCost = 0;
            public bool spool = false;
            /// <summary>
            /// Reused buffer for the terrain pieces overlapping the beam's bounding box; sweep
            /// allocates it on first use and refills it through GetItems.
            /// </summary>
            List<SpaceTerrain> obstructions;
            public float rotationAngle = 0;
            float hitRot = 0;
            float hitScale = 0;
            float partScale = 0;
            uint hitParticle = 0;
            float hitParticleVelocity = 0;
            Vector2 wideScaleIn, wideScaleOut, hitGlowAtten, chargeGlowAtten;
            Rectangle artScalerIn, artScalerOut;
            float inRate, outRate, intensityOut, intensityOut2, inTimer, outTimer;
            int intensityOutLinear;
            float beamTexIdA, beamTexIdB;
            public Texture2D beamInner, beamOuter, beamHit, beamEmit;
            /// <summary>
            /// Pixel changes per hit ship collected by doDamage. applyUpdates publishes and empties
            /// it, and remote clients and mimic beams simply clear it. The SpriteUpdate for a ship
            /// is created the first time that ship is hit.
            /// </summary>
            public Dictionary<Ship, SpriteUpdate> updates;
            public Ship origin, hit;
            /// <summary>
            /// Used only in netStep to recompute source from the origin ship on every call.
            /// </summary>
            public EmitPoint emitter;
            Color inCol, outCol, hitCol;
            Vector3 colorVec;
            /// <summary>
            /// When set, step runs serverStep only: charge timing and graviton slowing, with no
            /// drawing state, sweep or damage. animateOnly is checked first, so it takes precedence
            /// if both flags are true.
            /// </summary>
            public bool effectsOnly = false;
            /// <summary>
            /// When set, step runs netStep only, showing a beam for as long as netTimer stays
            /// positive.
            /// </summary>
            public bool animateOnly = false;

            /// <summary>
            /// Passed unchanged to DAMAGE.compute for every damaged pixel.
            /// </summary>
            public float explosivePercent = 0f;

            /// <summary>
            /// Predicts range without building a beam. It averages the template ranges of at most
            /// the first five types, then scales the result by the same Lerp(1, 2, (count - 1) / 4)
            /// the constructor uses for intensityOut. Three lasers with template range R average to
            /// R and scale by 1.5, giving 1.5R. A null list returns 0.
            /// </summary>
            public static float estimateRange(List<FireType> types)
            {
                if (types == null)
                    return 0f;
                float collectiveRange = 0f;
                int count = 0;
                foreach (var type in types)
                {
                    count++;
                    // Maps each FireType to its template slot. Unknown values fall through default
                    // into the laser case and use slot 0.
                    switch ((int)type)
                    {
                        case (int)FireType.big_red:
                            collectiveRange += BULLETBAG.beamTemplates[3].range;
                            break;
                        default:
                        case (int)FireType.laser:
                            collectiveRange += BULLETBAG.beamTemplates[0].range;
                            break;
                        case (int)FireType.cyan_beam:
                            collectiveRange += BULLETBAG.beamTemplates[1].range;
                            break;
                        case (int)FireType.quark:
                            collectiveRange += BULLETBAG.beamTemplates[5].range;
                            break;
                        case (int)FireType.ion:
                            collectiveRange += BULLETBAG.beamTemplates[2].range;
                            break;

                    }
                    // The fifth type is counted and added before this break, so at most five types
                    // contribute.
                    if (count >= 5)
                        break;
                }
                collectiveRange /= (float)count;
                float scale = MathHelper.Lerp(1f, 2f, (count - 1) / 4f);
                collectiveRange *= scale;
                return collectiveRange;
            }

            /// <summary>
            /// Set by addEffect. It decides whether a finished pulse spawns plasma fire on the hit
            /// ship (normal) or lightning bolts (lightning).
            /// </summary>
            PulseType pulseType;

            /// <summary>
            /// Number of types the constructor consumed, capped at five. It divides every averaged
            /// stat and sets the exponent of the damage and cost multipliers.
            /// </summary>
            int controllerCount;
            /// <summary>
            /// Set when decay finishes with no shard still active.
            /// </summary>
            bool freeRetarget;
            /// <summary>
            /// Passed to the render templates' Update. It is raised near the end of a strong charge
            /// and when a pulse starts, and cleared on entering fire or decay.
            /// </summary>
            bool flashScheduled;
            /// <summary>
            /// Render templates for the dominant types. domContAid is set whenever at least one
            /// type was given. domContBid exists only when two slots share dominance. bid and
            /// drawBeam use domContAid without a null check.
            /// </summary>
            public BeamRenderTemplate domContAid, domContBid;

            Vector3 colorXYZ;

            /// <summary>
            /// Phase written by the step methods and read by the draw methods: charging, firing or
            /// decaying.
            /// </summary>
            BeamState state;
            /// <summary>
            /// chargeTimer / chargeDuration. It rises from 0 to 1 while charging and falls back
            /// during decay.
            /// </summary>
            float chargePhase;

            /// <summary>
            /// Pool of shard animations, and shardInactiveStack holds the idle ones for reuse. Both
            /// exist only when a shattered effect gave a positive spawn rate. A shard is idle
            /// exactly when it sits in the stack, and decay relies on this to tell when all shards
            /// have finished.
            /// </summary>
            List<ShardAnim> shardAnimList;
            Stack<ShardAnim> shardInactiveStack;
            EffectTechnique currentTechnique;

            /// <summary>
            /// chargeAdd, fireChance and energyNuked feed an IonizedParticleBuildup on the hit ship
            /// on each damage tick when chargeAdd is positive. energyNuked is also queued to the
            /// origin's energy changes on a zap.
            /// </summary>
            public float chargeAdd;
            public float fireChance;
            public float energyNuked;
            /// <summary>
            /// Shards per second, set by addEffect for the shattered effect; 0 means no shards.
            /// </summary>
            float shardSpawnRate = 0f;
            /// <summary>
            /// Rate at which shard timers run. It is 1 while firing or decaying and 0.75 /
            /// chargeDuration while charging. With a 1.5 second charge the rate is 0.5, so a shard
            /// needs 1.7 seconds to reach shardChargeDur.
            /// </summary>
            float shardChargeRateMulti = 1f;
            public float chargeDuration = 0f;
            /// <summary>
            /// Shard life in timer units. A shard fires its bullet at 80% (0.68) and returns to the
            /// pool after 0.85.
            /// </summary>
            float shardChargeDur = 0.85f;
            float spawnShardTimer = 0;
            /// <summary>
            /// Seconds between shard spawns, 1 / shardSpawnRate. When the rate is 0 this is
            /// positive infinity, so the spawn checks never pass and createShards is not reached
            /// while the shard collections are null.
            /// </summary>
            float spawnShardFrequency;
            /// <summary>
            /// Graviton strength, 100 per controller. It sizes the GravitonSlowEffect stacks added
            /// to the hit ship.
            /// </summary>
            public float massAdded;
            /// <summary>
            /// Chance per damage tick that doDamage zaps a random pixel of the hit ship.
            /// </summary>
            public float zapChance;
            public float explodeChance, explodeSlow;
            /// <summary>
            /// Average pulse charge rate per second. A pulse starts when pulseChargePhase reaches
            /// 1, so at 0.5 pulses come roughly every two seconds.
            /// </summary>
            public float pulseCharge;
            float pulseChargePhase;
            float chargeTimer;
            /// <summary>
            /// Advanced with each graviton application and capped at 10.
            /// </summary>
            float costReductionCounter;

            /// <summary>
            /// Shader parameters. The rendering constructor averages them over controllers, and
            /// drawBeam pushes them to the beam effect.
            /// </summary>
            float noiseScaleOut = 0;
            float noiseLengthMultiOut = 0;
            float noiseSpeedOut = 0;
            float coreClampOut = 0;
            float coreIntensityOut = 0;

            /// <summary>
            /// Has two roles. For a local real beam it counts down to the next reportBeamActive and
            /// is reset to 0.2 seconds. For animateOnly and effectsOnly beams it is the remaining
            /// lifetime, after which they hide.
            /// </summary>
            public float netTimer = 0f;
            /// <summary>
            /// Both indices arrive through maintain and are sent with every active report and hit
            /// report.
            /// </summary>
            public byte directionIndex;
            public byte emitterIndex;
            /// <summary>
            /// Combined stats. addController sums them and the constructor averages and scales
            /// them. chargeOut stays a plain sum and becomes chargeDuration.
            /// </summary>
            public float damageOut, widthOut, chargeOut, rangeOut, energyOut, realignmentOut;
            /// <summary>
            /// The type list exactly as passed in, including entries past the fifth, which the
            /// constructor ignores.
            /// </summary>
            public List<FireType> controllers;
            /// <summary>
            /// Builds a renderable beam. addController sums each type's template stats while
            /// controllerDic counts how often each slot appears. Those counts pick the render
            /// templates, and the sums are then averaged and scaled by controller count. Effects
            /// are applied only after intensityOut2 and intensityOutLinear are set, because
            /// addEffect reads them.
            /// </summary>
            public BeamParticleRev3(List<FireType> types)
            {
                controllers = types;
                maintainCost = 0;
                rangeOut = 0;
                chargeDuration = 1;
                colorXYZ = Vector3.Zero;
                widthOut = 0;
                foreach (FireType type in types)
                {
                    controllerCount++;
                    // Each case maps a FireType to its slot (big_red 3, laser 0, cyan_beam 1,
                    // quark 5, ion 2) and counts that slot. none and unknown values use slot 0,
                    // the same slot as laser.
                    switch ((int)type)
                    {
                        case (int)FireType.big_red:
                            int finalSlot = 3;
                            addController(finalSlot);
                            int t;
                            controllerDic.TryGetValue(finalSlot, out t);
                            // TryGetValue leaves t at 0 for a new slot, so this line either starts
                            // or increments the count.
                            controllerDic[finalSlot] = t + 1;
                            break;
                        case (int)FireType.laser:
                            int finalSlot1 = 0;
                            addController(finalSlot1);
                            int t1;
                            controllerDic.TryGetValue(finalSlot1, out t1);
                            controllerDic[finalSlot1] = t1 + 1;
                            break;
                        case (int)FireType.cyan_beam:
                            int finalSlot2 = 1;
                            addController(finalSlot2);
                            int t2;
                            controllerDic.TryGetValue(finalSlot2, out t2);
                            controllerDic[finalSlot2] = t2 + 1;
                            break;
                        case (int)FireType.quark:
                            int finalSlot5 = 5;
                            addController(finalSlot5);
                            int t5;
                            controllerDic.TryGetValue(finalSlot5, out t5);
                            controllerDic[finalSlot5] = t5 + 1;
                            break;
                        case (int)FireType.ion:
                            int finalSlot3 = 2;
                            addController(finalSlot3);
                            int t3;
                            controllerDic.TryGetValue(finalSlot3, out t3);
                            controllerDic[finalSlot3] = t3 + 1;
                            break;
                        default:
                        case (int)FireType.none:
                            addController(0);
                            int t4;
                            controllerDic.TryGetValue(0, out t4);
                            controllerDic[0] = t4 + 1;
                            break;

                    }
                    // The fifth type is processed before this break, so later entries are ignored.
                    if (controllerCount >= 5)
                        break;
                }
                // Two dominant templates blend at 0.75 each, and a single dominant one renders at
                // full strength.
                float domScale = 1f;
                float weakScale = .75f;
                // With three or more distinct slots, the counts are sorted from high to low. If
                // the top three tie, the base template is used alone. If the top two tie, both
                // render at 0.75. If there is a clear leader and the next two tie, the leader
                // renders alone at 1. Otherwise the top two render at 0.75. For laser, laser, ion,
                // cyan the counts are 2, 1, 1, so the laser template renders alone.
                if (controllerDic.Count > 2)
                {
                    var controllerPriorities = controllerDic.ToList();
                    controllerPriorities.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
                    // With laser, laser, ion, ion, cyan the counts are 2, 2, 1, so the laser and
                    // ion templates share the beam.
                    if (controllerPriorities[0].Value == controllerPriorities[1].Value)
                    {
                        if (controllerPriorities[1].Value == controllerPriorities[2].Value)
                        {
                            // A three-way tie falls back to the base template from
                            // createEmitter(0), with no second template.
                            domContAid = createEmitter(0);
                            domContBid = null;
                        }
                        else
                        {
                            domContAid = createEmitter(controllerPriorities[0].Key);
                            domContBid = createEmitter(controllerPriorities[1].Key);
                            domContAid.setBlendingMultiplier(weakScale);
                            domContBid.setBlendingMultiplier(weakScale);
                            beamTexIdA = domContAid.primTexID;
                            beamTexIdB = domContBid.primTexID;
                        }
                    }
                    else if (controllerPriorities[1].Value == controllerPriorities[2].Value)
                    {
                        domContAid = createEmitter(controllerPriorities[0].Key);
                        domContAid.setBlendingMultiplier(domScale);
                        domContBid = null;
                        beamTexIdA = domContAid.primTexID;
                        beamTexIdB = domContAid.primTexID;
                    }
                    else
                    {
                        domContAid = createEmitter(controllerPriorities[0].Key);
                        domContBid = createEmitter(controllerPriorities[1].Key);
                        domContAid.setBlendingMultiplier(weakScale);
                        domContBid.setBlendingMultiplier(weakScale);
                        beamTexIdA = domContAid.primTexID;
                        beamTexIdB = domContBid.primTexID;
                    }
                }
                else if (controllerDic.Count == 2)
                {
                    domContAid = createEmitter(controllerDic.ElementAt(0).Key);
                    domContBid = createEmitter(controllerDic.ElementAt(1).Key);
                    domContAid.setBlendingMultiplier(weakScale);
                    domContBid.setBlendingMultiplier(weakScale);
                    beamTexIdA = domContAid.primTexID;
                    beamTexIdB = domContBid.primTexID;
                }
                else if (controllerDic.Count == 1)
                {
                    domContAid = createEmitter(controllerDic.ElementAt(0).Key);
                    domContAid.setBlendingMultiplier(domScale);
                    beamTexIdA = domContAid.primTexID;
                    beamTexIdB = domContAid.primTexID;
                }
                // Colour and noise values were sums; dividing by controllerCount turns them into
                // means.
                colorXYZ /= controllerCount;
                noiseScaleOut /= controllerCount;
                noiseLengthMultiOut /= controllerCount;
                noiseSpeedOut /= controllerCount;
                coreClampOut /= controllerCount;
                coreIntensityOut /= controllerCount;
                // The colour goes from the mean XYZ to RGB, then to HSV with its Y component
                // raised to at least 0.5, then back to RGB. After the HSVtoRGB call hsvTmp holds
                // that RGB vector, which feeds the three colours, colorVec and both templates'
                // setColor.
                inCol = new Color(ToolBox.XYZtoRGB(colorXYZ));
                var hsvTmp = ToolBox.RGBtoHSV(inCol);
                if (hsvTmp.Y < .5f)
                    hsvTmp.Y = .5f;
                hsvTmp = ToolBox.HSVtoRGB(hsvTmp);
                inCol = new Color(hsvTmp);
                outCol = inCol;
                hitCol = inCol;
                colorVec = hsvTmp;
                // Width is the square root of the summed template widths: two templates of width 4
                // give sqrt(8) ≈ 2.83. The damage map uses this value (6 × 2.83 rounds to 17
                // cells), and drawing later multiplies it by 5, giving about 14.1.
                widthOut = (float)Math.Sqrt(widthOut);
                // Mean template damage times 480 · 2^(n-1): 480 for one type, 960 for two and 7680
                // for five. The int cast of Math.Pow is exact for n from 1 to 5.
                damageOut /= controllerCount;
                damageOut *= 80 * (int)Math.Pow(2, controllerCount - 1) * 6;
                // An empty type list yields zero damage.
                if (types.Count == 0)
                    damageOut = 0;
                // Mean cost times 6 · 2^(n-1). Three types averaging cost 10 give 10 × 4 × 6 =
                // 240, which becomes maintainCost, the debt added per second of firing.
                energyOut /= controllerCount;
                energyOut *= (int)Math.Pow(2, controllerCount - 1) * 6;
                maintainCost = energyOut;
                // The map is built before width is multiplied by 5, so it tracks the square-root
                // width, not the drawn width.
                map = new ProceduralDamageMap((int)Math.Round(widthOut * 6), damageOut / 20);
                // Intensity grows with controller count. intensityOut goes from 1 for one type to
                // 2 for five, and intensityOut2 from 0.4 to 2; with three types they are 1.5 and
                // 1.2.
                intensityOut = MathHelper.Lerp(1f, 2f, (float)(controllerCount - 1) / 4f);
                intensityOut2 = MathHelper.Lerp(.4f, 2f, (float)(controllerCount - 1) / 4f);
                intensityOutLinear = controllerCount;
                // Mean template range scaled by intensityOut, the same result estimateRange
                // predicts.
                rangeOut /= controllerCount;
                rangeOut *= intensityOut;
                if (domContAid != null)
                    domContAid.setColor(hsvTmp);
                if (domContBid != null)
                    domContBid.setColor(hsvTmp);
                // Runs before addEffect so that a volatil and lightning pair is upgraded to
                // volatileLightning before its values are applied.
                ResolveEffectInteraction();
                if (domContAid != null)
                    addEffect(domContAid.effect);
                if (domContBid != null)
                    addEffect(domContBid.effect);
                // Shard collections exist only for a positive spawn rate; step, createShards and
                // drawAdd depend on that.
                if (shardSpawnRate > 0)
                {
                    shardAnimList = new List<ShardAnim>();
                    shardInactiveStack = new Stack<ShardAnim>();
                }
                spawnShardFrequency = 1f / shardSpawnRate;
                // Charge time is the sum of the template charges, not their mean, so each added
                // type lengthens the charge. GetChargeTimeEstimate uses the same sum.
                chargeDuration = chargeOut;
                // From here on widthOut is the drawn width, used for line width, sprite origins
                // and scalers.
                widthOut *= 5;
                hitParticle = 14;
                hitParticleVelocity = 90;
                inRate = 120f;
                outRate = 30f;
                beamInner = SCREEN_MANAGER.GameArt[64];
                beamOuter = SCREEN_MANAGER.GameArt[65];
                beamHit = SCREEN_MANAGER.AnimSheets[6];
                beamEmit = SCREEN_MANAGER.AnimSheets[6];
                // Sprite origins and scalers come from the final drawn width. The scaler heights
                // are set to the beam length in every firing frame.
                artOriginIn = new Vector2(widthOut, 0);
                artOriginOut = new Vector2(widthOut / 2, 0);
                emitOrigin = new Vector2(beamEmit.Width / 2f, beamEmit.Height / 2f);
                hitOrigin = new Vector2(beamHit.Width / 2f, beamHit.Height / 2f);
                artScalerIn = new Rectangle(0, 0, (int)widthOut, 0);
                artScalerOut = new Rectangle(0, 0, (int)widthOut, 0);
                wideScaleIn = new Vector2(widthOut, 1);
                wideScaleOut = new Vector2(widthOut, 1);
                updates = new Dictionary<Ship, SpriteUpdate>();
                hitGlowAtten = new Vector2(1.6f, 50);
                chargeGlowAtten = new Vector2(1.6f, 50);
                pulseTime = 0;
                additerations++;
            }
            /// <summary>
            /// Builds the combined stats without colour, noise averaging, intensity values,
            /// textures, sprite setup or shard collections. Controller counting, template choice,
            /// damage, energy and effect resolution follow the same steps as the rendering
            /// constructor.
            /// </summary>
            public BeamParticleRev3(List<FireType> types, bool noRender)
            {
                controllers = types;
                maintainCost = 0;
                rangeOut = 0;
                chargeDuration = 1;
                widthOut = 0;
                foreach (FireType type in types)
                {
                    controllerCount++;
                    switch ((int)type)
                    {
                        case (int)FireType.big_red:
                            int finalSlot = 3;
                            addController(finalSlot);
                            int t;
                            controllerDic.TryGetValue(finalSlot, out t);
                            controllerDic[finalSlot] = t + 1;
                            break;
                        case (int)FireType.laser:
                            int finalSlot1 = 0;
                            addController(finalSlot1);
                            int t1;
                            controllerDic.TryGetValue(finalSlot1, out t1);
                            controllerDic[finalSlot1] = t1 + 1;
                            break;
                        case (int)FireType.cyan_beam:
                            int finalSlot2 = 1;
                            addController(finalSlot2);
                            int t2;
                            controllerDic.TryGetValue(finalSlot2, out t2);
                            controllerDic[finalSlot2] = t2 + 1;
                            break;
                        case (int)FireType.quark:
                            int finalSlot5 = 5;
                            addController(finalSlot5);
                            int t5;
                            controllerDic.TryGetValue(finalSlot5, out t5);
                            controllerDic[finalSlot5] = t5 + 1;
                            break;
                        case (int)FireType.ion:
                            int finalSlot3 = 2;
                            addController(finalSlot3);
                            int t3;
                            controllerDic.TryGetValue(finalSlot3, out t3);
                            controllerDic[finalSlot3] = t3 + 1;
                            break;
                        default:
                        case (int)FireType.none:
                            addController(0);
                            int t4;
                            controllerDic.TryGetValue(0, out t4);
                            controllerDic[0] = t4 + 1;
                            break;

                    }
                    if (controllerCount >= 5)
                        break;
                }
                float domScale = 1f;
                float weakScale = .75f;
                if (controllerDic.Count > 2)
                {
                    var controllerPriorities = controllerDic.ToList();
                    controllerPriorities.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
                    if (controllerPriorities[0].Value == controllerPriorities[1].Value)
                    {
                        if (controllerPriorities[1].Value == controllerPriorities[2].Value)
                        {
                            domContAid = createEmitter(0);
                            domContBid = null;
                        }
                        else
                        {
                            domContAid = createEmitter(controllerPriorities[0].Key);
                            domContBid = createEmitter(controllerPriorities[1].Key);
                            domContAid.setBlendingMultiplier(weakScale);
                            domContBid.setBlendingMultiplier(weakScale);
                            beamTexIdA = domContAid.primTexID;
                            beamTexIdB = domContBid.primTexID;
                        }
                    }
                    else if (controllerPriorities[1].Value == controllerPriorities[2].Value)
                    {
                        domContAid = createEmitter(controllerPriorities[0].Key);
                        domContAid.setBlendingMultiplier(domScale);
                        domContBid = null;
                        beamTexIdA = domContAid.primTexID;
                        beamTexIdB = domContAid.primTexID;
                    }
                    else
                    {
                        domContAid = createEmitter(controllerPriorities[0].Key);
                        domContBid = createEmitter(controllerPriorities[1].Key);
                        domContAid.setBlendingMultiplier(weakScale);
                        domContBid.setBlendingMultiplier(weakScale);
                        beamTexIdA = domContAid.primTexID;
                        beamTexIdB = domContBid.primTexID;
                    }
                }
                else if (controllerDic.Count == 2)
                {
                    domContAid = createEmitter(controllerDic.ElementAt(0).Key);
                    domContBid = createEmitter(controllerDic.ElementAt(1).Key);
                    domContAid.setBlendingMultiplier(weakScale);
                    domContBid.setBlendingMultiplier(weakScale);
                    beamTexIdA = domContAid.primTexID;
                    beamTexIdB = domContBid.primTexID;
                }
                else if (controllerDic.Count == 1)
                {
                    domContAid = createEmitter(controllerDic.ElementAt(0).Key);
                    domContAid.setBlendingMultiplier(domScale);
                    beamTexIdA = domContAid.primTexID;
                    beamTexIdB = domContAid.primTexID;
                }
                damageOut /= controllerCount;
                damageOut *= 80 * (int)Math.Pow(2, controllerCount - 1) * 6;
                if (types.Count == 0)
                    damageOut = 0;
                energyOut /= controllerCount;
                energyOut *= (int)Math.Pow(2, controllerCount - 1) * 6;
                maintainCost = energyOut;
                // Here widthOut is still the summed template width, so the map size is six times
                // that sum.
                map = new ProceduralDamageMap((int)Math.Round(widthOut * 6), damageOut / 20);
                ResolveEffectInteraction();
                if (domContAid != null)
                    addEffect(domContAid.effect);
                if (domContBid != null)
                    addEffect(domContBid.effect);
                spawnShardFrequency = 1f / shardSpawnRate;
                chargeDuration = chargeOut;
                inRate = 120f;
                outRate = 30f;
                updates = new Dictionary<Ship, SpriteUpdate>();
                pulseTime = 0;
                additerations++;
            }
            /// <summary>
            /// Turns a template effect into beam parameters scaled by intensity. With two templates
            /// it runs once for each, and a later call for the same effect overwrites the earlier
            /// value rather than adding to it. leeching, distrupting and charging set nothing here.
            /// </summary>
            void addEffect(BeamEffect effect)
            {
                switch (effect)
                {
                    case BeamEffect.lightning:
                        // With three types intensityOut2 is 1.2, giving a 0.3 zap chance per
                        // damage tick.
                        zapChance = intensityOut2 * 1f / 4f;
                        break;
                    case BeamEffect.shattered:
                        // With three types this is 1.2 × 5 = 6 shards per second.
                        shardSpawnRate = intensityOut2 * 5f;
                        break;
                    case BeamEffect.graviton:
                        // 100 per controller, so 300 with three types.
                        massAdded = 100 * intensityOutLinear;
                        break;
                    case BeamEffect.volatil:
                        pulseType = PulseType.normal;
                        // A quarter per controller: 0.75 with three types, or a pulse about every
                        // 1.33 seconds on average.
                        pulseCharge = 1f / 4f * intensityOutLinear;
                        break;
                    case BeamEffect.volatileLightning:
                        pulseType = PulseType.lightning;
                        pulseCharge = 1f / 4f * intensityOutLinear;
                        break;
                    case BeamEffect.leeching:
                    case BeamEffect.distrupting:
                    case BeamEffect.charging:
                        break;
                }
            }

            /// <summary>
            /// Acts only when both templates exist. If one is volatil and the other lightning, the
            /// volatil one becomes volatileLightning, so addEffect then selects lightning pulses.
            /// The lightning template keeps its own effect and still sets zapChance.
            /// </summary>
            void ResolveEffectInteraction()
            {
                if (domContAid == null || domContBid == null)
                    return;
                if (domContAid.effect == BeamEffect.volatil && domContBid.effect == BeamEffect.lightning)
                {
                    domContAid.effect = BeamEffect.volatileLightning;
                }
                if (domContBid.effect == BeamEffect.volatil && domContAid.effect == BeamEffect.lightning)
                {
                    domContBid.effect = BeamEffect.volatileLightning;
                }
            }

            /// <summary>
            /// Maps a template slot to its render class. Slot 0 and any unlisted value, including
            /// 4, give the base BeamRenderTemplate.
            /// </summary>
            BeamRenderTemplate createEmitter(int id)
            {
                switch (id)
                {
                    case 0:
                        return new BeamRenderTemplate();
                    case 1:
                        return new BeamGraviton();
                    case 2:
                        return new BeamIon();
                    case 3:
                        return new BeamHadron();
                    case 5:
                        return new BeamQuark();
                    default:
                        return new BeamRenderTemplate();
                }
            }

            /// <summary>
            /// Maps each slot to the number of types using it. The number of keys decides how many
            /// render templates the beam gets.
            /// </summary>
            Dictionary<int, int> controllerDic = new Dictionary<int, int>();

            /// <summary>
            /// Adds one template's stats to the running sums, which the constructor divides or
            /// transforms afterwards. id must be a valid index into BULLETBAG.beamTemplates.
            /// </summary>
            void addController(int id)
            {
                damageOut += BULLETBAG.beamTemplates[id].damage;
                rangeOut += BULLETBAG.beamTemplates[id].range;
                realignmentOut += BULLETBAG.beamTemplates[id].realignment;
                energyOut += BULLETBAG.beamTemplates[id].cost;
                widthOut += BULLETBAG.beamTemplates[id].width;
                chargeOut += BULLETBAG.beamTemplates[id].charge;
                colorXYZ += BULLETBAG.beamTemplates[id].baseColor;
                noiseScaleOut += BULLETBAG.beamTemplates[id].noiseScaleMulti;
                noiseLengthMultiOut += BULLETBAG.beamTemplates[id].noiseLengthMulti;
                noiseSpeedOut += BULLETBAG.beamTemplates[id].noiseSpeedMulti;
                coreClampOut += BULLETBAG.beamTemplates[id].coreClamp;
                coreIntensityOut += BULLETBAG.beamTemplates[id].coreIntensity;
            }

            /// <summary>
            /// Mirrors the constructor's energy formula: the mean cost of up to five types times 6
            /// · 2^(n-1). Two types with costs 8 and 12 give a mean of 10, then 10 × 2 × 6 = 120.
            /// </summary>
            public static float GetBeamCostEstimate(List<FireType> types)
            {
                float tmpCost = float.PositiveInfinity;
                int controllerCount = 0;
                if (types != null && types.Count > 0)
                {
                    tmpCost = 0;
                    for (int i = 0; i < types.Count; i++)
                    {
                        controllerCount++;
                        switch ((int)types[i])
                        {
                            case (int)FireType.big_red:
                                int finalSlot = 3;
                                tmpCost += BULLETBAG.beamTemplates[finalSlot].cost;
                                break;
                            case (int)FireType.laser:
                                int finalSlot1 = 0;
                                tmpCost += BULLETBAG.beamTemplates[finalSlot1].cost;
                                break;
                            case (int)FireType.cyan_beam:
                                int finalSlot2 = 1;
                                tmpCost += BULLETBAG.beamTemplates[finalSlot2].cost;
                                break;
                            case (int)FireType.quark:
                                int finalSlot5 = 5;
                                tmpCost += BULLETBAG.beamTemplates[finalSlot5].cost;
                                break;
                            case (int)FireType.ion:
                                int finalSlot3 = 2;
                                tmpCost += BULLETBAG.beamTemplates[finalSlot3].cost;
                                break;
                            default:
                            case (int)FireType.none:
                                tmpCost += BULLETBAG.beamTemplates[0].cost;
                                break;

                        }
                        if (controllerCount >= 5)
                            break;
                    }
                }
                tmpCost /= controllerCount;
                tmpCost *= (int)Math.Pow(2, controllerCount - 1) * 6;
                return tmpCost;
            }

            /// <summary>
            /// Sums the charge of up to five types, exactly as chargeDuration is formed. It returns
            /// 1 for a null or empty list.
            /// </summary>
            public static float GetChargeTimeEstimate(List<FireType> types)
            {
                float retval = 1f;
                int controllerCount = 0;
                if (types != null && types.Count > 0)
                {
                    retval = 0;
                    for (int i = 0; i < types.Count; i++)
                    {
                        controllerCount++;
                        switch ((int)types[i])
                        {
                            case (int)FireType.big_red:
                                int finalSlot = 3;
                                retval += BULLETBAG.beamTemplates[finalSlot].charge;
                                break;
                            case (int)FireType.laser:
                                int finalSlot1 = 0;
                                retval += BULLETBAG.beamTemplates[finalSlot1].charge;
                                break;
                            case (int)FireType.cyan_beam:
                                int finalSlot2 = 1;
                                retval += BULLETBAG.beamTemplates[finalSlot2].charge;
                                break;
                            case (int)FireType.quark:
                                int finalSlot5 = 5;
                                retval += BULLETBAG.beamTemplates[finalSlot5].charge;
                                break;
                            case (int)FireType.ion:
                                int finalSlot3 = 2;
                                retval += BULLETBAG.beamTemplates[finalSlot3].charge;
                                break;
                            default:
                            case (int)FireType.none:
                                retval += BULLETBAG.beamTemplates[0].charge;
                                break;

                        }
                        if (controllerCount >= 5)
                            break;
                    }
                }
                return retval;
            }

            /// <summary>
            /// Visual-only cycle for animateOnly beams. Each call recomputes source from the
            /// emitter, and end from destination relative to hit when there is one. It then runs
            /// the visible part of the charge and fire cycle: template updates, shard bullets into
            /// netBullets, pulses and shard spawning. It never sweeps, damages or reports.
            /// </summary>
            private void netStep(float elapsed, BattleSession session)
            {
                netTimer -= elapsed;
                // Once the lifetime runs out the beam hides and stops, so netTimer must be
                // refreshed from outside to keep it shown.
                if (netTimer <= 0)
                {
                    visible = false;
                    return;
                }
                if (emitter != null)
                {
                    emitter.findTranslation(origin);
                    source = emitter.position;
                }
                // destination is an offset from the hit ship here, so the drawn end follows the
                // ship as it moves between reports.
                if (hit != null)
                    end = hit.position + destination;
                else
                    end = destination;
                if (netTimer > 0)
                {
                    if (domContAid != null)
                        domContAid.Update(elapsed, chargePhase, state, intensityOut, flashScheduled);
                    if (domContBid != null)
                        domContBid.Update(elapsed, chargePhase, state, intensityOut, flashScheduled);
                    if (shardAnimList != null)
                    {
                        foreach (var shard in shardAnimList)
                        {
                            if (shard.isActive)
                                shard.timer += elapsed * shardChargeRateMulti;
                            // A shard fires its bullet once, at 80% of its life. fired prevents
                            // repeats until the shard is recycled.
                            if (shard.timer > shardChargeDur * .8f && !shard.fired)
                            {
                                shard.fired = true;
                                Bullet bul = BULLETBAG.makeBullet(TurretType.b_e_beamshard);
                                bul.damageMod = 1f;
                                bul.aim = end;
                                bul.rotationAngle = rotationAngle;
                                bul.velocity = new Vector2();
                                // Velocity follows rotationAngle, which maintain derives from
                                // source minus destination. A lifespan of rangeOut / speed makes
                                // the shard travel about the beam's range.
                                bul.velocity.X = -(float)Math.Sin(bul.rotationAngle) * bul.speed;
                                bul.velocity.Y = -(float)Math.Cos(bul.rotationAngle + Math.PI) * bul.speed;
                                bul.lifespan = rangeOut / bul.speed;
                                bul.grid = grid;
                                bul.sourceFaction = origin.faction;
                                bul.sourceID = origin.id;
                                bul.position = source + shard.offest;
                                bul.color = inCol;
                                var anim = new BeamShardEmitter(PARTICLE.tSystems[5], 3.4f, inCol);
                                bul.anim = anim;
                                anim.visible = true;
                                session.netBullets.Add(bul);
                            }
                            // Past its full life the shard is reset and pushed back for reuse by
                            // createShards.
                            if (shard.timer > shardChargeDur)
                            {
                                shard.isActive = false;
                                shard.timer = 0;
                                shard.fired = false;
                                shardInactiveStack.Push(shard);
                            }

                        }
                    }
                    // Fully charged: enter the fire phase and run pulses and shard spawning.
                    if (chargeTimer >= chargeDuration)
                    {
                        flashScheduled = false;
                        state = BeamState.firing;
                        Vector2 beamDir = end - source;
                        beamDir.Normalize();
                        shardChargeRateMulti = 1f;
                        if (pulseCharge > 0)
                        {
                            // Each frame adds pulseCharge plus a random amount within
                            // ±pulseCharge, so the phase grows at between 0 and twice the rate. A
                            // new pulse can start only after the previous one has finished.
                            pulseChargePhase += (pulseCharge + (float)RANDOM.getRandomNumber(-pulseCharge, pulseCharge)) * elapsed;
                            if (pulseChargePhase >= 1 && !pulseLive)
                            {
                                flashScheduled = true;
                                pulseLive = true;
                                pulsePosition = 0f;
                                pulseChargePhase = 0;
                            }
                            switch (pulseType)
                            {
                                case PulseType.normal:
                                    if (pulseLive)
                                    {
                                        // The pulse travels 1600 units per second along the beam,
                                        // so an 800-unit beam takes half a second. At the end it
                                        // spawns PlasmaFire on the hit ship, if any, and parks at
                                        // -100.
                                        pulsePosition += elapsed * 1600f;
                                        if (pulsePosition > (end - source).Length())
                                        {
                                            if (hit != null)
                                            {
                                                var anim = new PlasmaFire(end, beamDir, intensityOut, colorVec, intensityOutLinear, hit);
                                                session.newAnims.Enqueue(anim);
                                            }
                                            pulsePosition = -100;
                                            pulseLive = false;
                                        }
                                    }
                                    break;
                                case PulseType.lightning:
                                    if (pulseLive)
                                    {
                                        // In this replay a lightning pulse is one bolt from source
                                        // to end, with no PlasmaFire.
                                        PARTICLE.ligSystems[0].CreateBolt(new Vector3(source, 0), new Vector3(end, 0), 60, hitCol);
                                        pulseLive = false;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        artScalerIn.Height = (int)Vector2.Distance(source, end);
                        artScalerOut.Height = artScalerIn.Height;
                        inTimer += elapsed * inRate;
                        outTimer += elapsed * outRate;
                        if (inTimer >= 1)
                        {
                            inTimer = 0;
                        }
                        if (outTimer >= 1)
                        {
                            outTimer = 0;
                        }
                        spawnShardTimer += elapsed;
                        if (spawnShardTimer > spawnShardFrequency)
                        {
                            // Each whole interval that has passed becomes one spawn, and the
                            // remainder carries over. With a frequency of 0.2 and a timer of 0.45,
                            // two shards spawn and 0.05 remains.
                            int spawnCount = (int)Math.Floor(spawnShardTimer / spawnShardFrequency);
                            float left = spawnShardTimer - spawnCount * spawnShardFrequency;
                            spawnShardTimer = left;
                            for (; spawnCount > 0; spawnCount--)
                            {
                                createShards();
                            }
                        }
                    }
                    else
                    {
                        // Still charging: advance the phase, ramp the debt and run shards at the
                        // slower charging rate.
                        state = BeamState.charging;
                        chargeTimer += elapsed;
                        chargePhase = chargeTimer / chargeDuration;
                        energyNeeded += maintainCost * elapsed * chargePhase;
                        shardChargeRateMulti = (1 / chargeDuration) * .75f;
                        // The flash near the end of a charge happens only when intensityOut is at
                        // least 1.5, which means three or more types.
                        if (chargePhase > .9f && intensityOut >= 1.5f)
                            flashScheduled = true;
                        spawnShardTimer += elapsed * shardChargeRateMulti;
                        if (spawnShardTimer > spawnShardFrequency)
                        {
                            int spawnCount = (int)Math.Floor(spawnShardTimer / spawnShardFrequency);
                            float left = spawnShardTimer - spawnCount * spawnShardFrequency;
                            spawnShardTimer = left;
                            for (; spawnCount > 0; spawnCount--)
                            {
                                createShards();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Cycle for effectsOnly beams. It counts netTimer down as a lifetime, advances the
            /// charge, and once charged runs pulse timing and the ten-tick cycle. Its only effect
            /// on other objects is adding GravitonSlowEffect stacks to hit.
            /// </summary>
            private void serverStep(float elapsed, BattleSession session)
            {
                netTimer -= elapsed;
                if (netTimer <= 0)
                {
                    visible = false;
                    return;
                }
                if (chargeTimer >= chargeDuration)
                {
                    flashScheduled = false;
                    state = BeamState.firing;
                    Vector2 beamDir = end - source;
                    beamDir.Normalize();
                    shardChargeRateMulti = 1f;
                    if (pulseCharge > 0)
                    {
                        pulseChargePhase += (pulseCharge + (float)RANDOM.getRandomNumber(-pulseCharge, pulseCharge)) * elapsed;
                        if (pulseChargePhase >= 1 && !pulseLive)
                        {
                            flashScheduled = true;
                            pulseLive = true;
                            pulsePosition = 0f;
                            pulseChargePhase = 0;
                        }
                        // This cycle has no pulseType switch, so every finished pulse adds a
                        // GravitonSlowEffect of (massAdded × 4, 6) to the hit ship when massAdded
                        // is positive.
                        if (pulseLive)
                        {
                            pulsePosition += elapsed * 1600f;
                            if (pulsePosition > (end - source).Length())
                            {
                                if (hit != null)
                                {
                                    if (massAdded > 0)
                                    {
                                        hit.status.Add(new GravitonSlowEffect(massAdded * 4, 6));
                                    }
                                }
                                pulsePosition = -100;
                                pulseLive = false;
                            }
                        }
                    }
                    hitScale = partScale;
                    pulseTime += elapsed;
                    // Ticks every 0.05 × rateMod seconds as in step, but only to count toward the
                    // graviton application on every tenth tick.
                    if (pulseTime >= 0.05 * rateMod)
                    {
                        
                        pulseTime = 0f;
                        pulseCount++;
                    }
                    if (pulseCount >= 10)
                    {
                        pulseCount = 0;
                        if (hit != null)
                        {
                            if (massAdded > 0)
                            {
                                hit.status.Add(new GravitonSlowEffect(massAdded, 3));
                                if (costReductionCounter < 10)
                                {
                                    costReductionCounter++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    state = BeamState.charging;
                    chargeTimer += elapsed;
                    chargePhase = chargeTimer / chargeDuration;
                }
            }

            /// <summary>
            /// Main cycle for a locally driven beam. It first advances the render templates and
            /// shards in any state. Then it runs charge or fire when spooled and the energy debt is
            /// within a tenth of maintainCost, and decays otherwise. spool is cleared at the end,
            /// so maintain must be called before every step to keep the beam active; a single
            /// missed call starts decay for that frame.
            /// </summary>
            public override void step(float elapsed, BattleSession session)
            {
                if (animateOnly)
                {
                    netStep(elapsed, session);
                    return;
                }
                if (effectsOnly)
                {
                    serverStep(elapsed, session);
                    return;
                }
                if (domContAid != null)
                    domContAid.Update(elapsed, chargePhase, state, intensityOut, flashScheduled);
                if (domContBid != null)
                    domContBid.Update(elapsed, chargePhase, state, intensityOut, flashScheduled);
                if (shardAnimList != null)
                {
                    foreach (var shard in shardAnimList)
                    {
                        if (shard.isActive)
                            shard.timer += elapsed * shardChargeRateMulti;
                        if (shard.timer > shardChargeDur * .8f && !shard.fired)
                        {
                            shard.fired = true;
                            Bullet bul = BULLETBAG.makeBullet(TurretType.b_e_beamshard);
                            bul.damageMod = 1f;
                            bul.aim = end;
                            bul.rotationAngle = rotationAngle;
                            bul.velocity = new Vector2();
                            bul.velocity.X = -(float)Math.Sin(bul.rotationAngle) * bul.speed;
                            bul.velocity.Y = -(float)Math.Cos(bul.rotationAngle + Math.PI) * bul.speed;
                            bul.lifespan = rangeOut / bul.speed;
                            bul.grid = grid;
                            bul.sourceFaction = origin.faction;
                            bul.sourceID = origin.id;
                            bul.position = source + shard.offest;
                            bul.color = inCol;
                            var anim = new BeamShardEmitter(PARTICLE.tSystems[5], 3.4f, inCol);
                            bul.anim = anim;
                            anim.visible = true;
                            // Real beams fire shards through localFireShot; mimic beams only add
                            // them to netBullets.
                            if (realBeam)
                                session.localFireShot(bul);
                            else
                                session.netBullets.Add(bul);
                        }
                        if (shard.timer > shardChargeDur)
                        {
                            shard.isActive = false;
                            shard.timer = 0;
                            shard.fired = false;
                            shardInactiveStack.Push(shard);
                        }

                    }
                }
                // With maintainCost 240 the beam stays in charge or fire only while the unpaid
                // energy is at most 24; a larger debt sends it to decay even when spooled.
                if (spool && energyNeeded <= maintainCost * 0.1f)
                {
                    if (chargeTimer >= chargeDuration)
                    {
                        flashScheduled = false;
                        state = BeamState.firing;
                        // Firing costs the full maintainCost per second.
                        energyNeeded += maintainCost * elapsed;
                        if (realBeam)
                        {
                            // hit is cleared before sweep, so a beam that loses its target stops
                            // damaging it. sweep sets hit again only when an enemy ship lies on
                            // the line.
                            hit = null;
                            sweep(session);//reset all state before here
                        }
                        Vector2 beamDir = end - source;
                        beamDir.Normalize();
                        shardChargeRateMulti = 1f;
                        if (pulseCharge > 0)
                        {
                            pulseChargePhase += (pulseCharge + (float)RANDOM.getRandomNumber(-pulseCharge, pulseCharge)) * elapsed;
                            if (pulseChargePhase >= 1 && !pulseLive)
                            {
                                flashScheduled = true;
                                pulseLive = true;
                                pulsePosition = 0f;
                                pulseChargePhase = 0;
                            }
                            switch (pulseType)
                            {
                                case PulseType.normal:
                                    if (pulseLive)
                                    {
                                        pulsePosition += elapsed * 1600f;
                                        if (pulsePosition > (end - source).Length())
                                        {
                                            if (hit != null)
                                            {
                                                var anim = new PlasmaFire(end, beamDir, intensityOut, colorVec, intensityOutLinear, hit);
                                                session.newAnims.Enqueue(anim);
                                            }
                                            pulsePosition = -100;
                                            pulseLive = false;
                                        }
                                    }
                                    break;
                                case PulseType.lightning:
                                    if (pulseLive)
                                    {
                                        // On a hit, the bolt and a PlasmaFire land at end shifted
                                        // by the offset RANDOM.getCircleSlicePoint returns for the
                                        // beam angle, π and 50. Without a hit, the bolt goes
                                        // straight to end.
                                        if (hit != null)
                                        {
                                            var deltaV = RANDOM.getCircleSlicePoint(SCREEN_MANAGER.VectorToAngle(beamDir), (float)Math.PI, 50);
                                            var anim = new PlasmaFire(end + deltaV, beamDir, intensityOut, colorVec, intensityOutLinear, hit);
                                            session.newAnims.Enqueue(anim);
                                            PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(source, 0), new Vector3(end + deltaV, 0), 52, hitCol);
                                        }
                                        else
                                        {
                                            PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(source, 0), new Vector3(end, 0), 52, hitCol);
                                        }
                                        pulseLive = false;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // The scaler heights follow the current beam length from sweep.
                        artScalerIn.Height = (int)Vector2.Distance(source, end);
                        artScalerOut.Height = artScalerIn.Height;
                        inTimer += elapsed * inRate;
                        outTimer += elapsed * outRate;
                        if (inTimer >= 1)
                        {
                            inTimer = 0;
                        }
                        if (outTimer >= 1)
                        {
                            outTimer = 0;
                        }
                        // hitScale is reset to partScale in each firing frame, and applyDamage
                        // then grows it per damaged pixel.
                        hitScale = partScale;
                        pulseTime += elapsed;
                        // Damage ticks come every 0.05 × rateMod seconds, 20 per second at rateMod
                        // 1. applyDamage also multiplies damage by rateMod, so rateMod 2 halves
                        // the tick rate but doubles each hit, keeping damage per second about the
                        // same. hitRot is rerolled on every tick.
                        if (pulseTime >= 0.05 * rateMod)
                        {
                            hitRot = (float)(RANDOM.NextDouble() * (Math.PI * 2));
                            if (realBeam)
                            {
                                // Remote clients only report the hit line through syncHit; other
                                // sessions stamp the damage map locally.
                                if (session.isRemoteClient())
                                {
                                    syncHit(session);
                                }
                                else
                                {
                                    doDamage(session);
                                }
                            }
                            pulseTime = 0f;
                            pulseCount++;
                        }
                        // Every tenth tick, half a second at rateMod 1, real beams outside remote
                        // clients publish the pending pixel updates, and other beams discard them.
                        // Graviton slowing is then reapplied to the hit ship when massAdded is
                        // positive.
                        if (pulseCount>=10)
                        {
                            if (realBeam && !session.isRemoteClient())
                            {
                                applyUpdates();
                            }
                            else
                            {
                                updates.Clear();
                            }
                            pulseCount = 0;
                            if (hit != null)
                            {
                                if (massAdded > 0)
                                {
                                    // BattleSessionSC sessions skip the slow effect but still
                                    // advance costReductionCounter.
                                    if (session.GetType() != typeof(BattleSessionSC))
                                    {
                                        if (realBeam)
                                            hit.status.Add(new GravitonSlowEffect(massAdded, 3));
                                    }
                                    if (costReductionCounter<10)
                                    {
                                        costReductionCounter++;
                                    }
                                }
                            }
                        }
                        spawnShardTimer += elapsed;
                        if (spawnShardTimer > spawnShardFrequency)
                        {
                            int spawnCount = (int)Math.Floor(spawnShardTimer / spawnShardFrequency);
                            float left = spawnShardTimer - spawnCount * spawnShardFrequency;
                            spawnShardTimer = left;
                            for (; spawnCount > 0; spawnCount--)
                            {
                                createShards();
                            }
                        }
                    }
                    else
                    {
                        state = BeamState.charging;
                        chargeTimer += elapsed;
                        chargePhase = chargeTimer / chargeDuration;
                        // Charging cost ramps with chargePhase: at half charge the debt grows at
                        // half of maintainCost per second.
                        energyNeeded += maintainCost * elapsed * chargePhase;
                        if (energyNeeded < 0)
                            energyNeeded *= 1.000001f;
                        // Shards run at 0.75 / chargeDuration during charging, so they grow in
                        // step with the charge.
                        shardChargeRateMulti = (1 / chargeDuration) * .75f;
                        if (chargePhase>.9f && intensityOut>=1.5f)
                            flashScheduled = true;
                        spawnShardTimer += elapsed * shardChargeRateMulti;
                        if (spawnShardTimer > spawnShardFrequency)
                        {
                            int spawnCount = (int)Math.Floor(spawnShardTimer / spawnShardFrequency);
                            float left = spawnShardTimer - spawnCount * spawnShardFrequency;
                            spawnShardTimer = left;
                            for (; spawnCount > 0; spawnCount--)
                            {
                                createShards();
                            }
                        }
                    }
                    
                    // Every 0.2 seconds a real beam reports itself. With a hit, the end is sent
                    // relative to the hit ship's position, and netStep adds that position back.
                    if (realBeam)
                    {
                        netTimer -= elapsed;
                        if (netTimer <= 0)
                        {
                            if (hit != null)
                            {
                                var renderEnd = end - hit.position;
                                session.reportBeamActive(directionIndex, emitterIndex, renderEnd, origin, hit, this);
                            }
                            else
                                session.reportBeamActive(directionIndex, emitterIndex, end, origin, hit, this);
                            netTimer = .2f;
                        }
                    }
                }
                else
                {
                    // Not spooled or not paid for: the charge drains three times faster than it
                    // built, so a 1.5 second charge empties in 0.5 seconds. Pending updates are
                    // published or discarded, any pulse in flight is cancelled, and cost keeps
                    // accruing at the full rate.
                    state = BeamState.decaying;
                    shardChargeRateMulti = 1f;
                    flashScheduled = false;
                    pulseCount = 0;
                    chargeTimer -= elapsed*3;
                    if (chargeTimer < 0)
                        chargeTimer = 0;
                    if (!session.isRemoteClient())
                    {
                        applyUpdates();
                    }
                    else
                    {
                        updates.Clear();
                    }
                    if (pulseCharge > 0)
                    {
                        pulseLive = false;
                        pulsePosition = -100;
                    }
                    chargePhase = chargeTimer / chargeDuration;
                    energyNeeded += maintainCost * elapsed;
                    // The beam hides and allows retargeting only when the charge is gone and every
                    // shard is back in the inactive stack, so shards that are still active finish
                    // first.
                    if (chargeTimer <= 0)
                    {
                        chargeTimer = 0;
                        chargePhase = 0;
                        if (shardAnimList != null)
                        {
                            if (shardAnimList.Count() == shardInactiveStack.Count())
                            {
                                freeRetarget = true;
                                visible = false;
                            }
                        }
                        else
                        {
                            freeRetarget = true;
                            visible = false;
                        }
                    }

                }
                // A step that leaves chargePhase at 0 wipes the energy debt.
                if (chargePhase == 0)
                {
                    energyNeeded = 0;
                }
                // Cleared on every step, so the next step needs a fresh maintain call.
                spool = false;
            }
            public void serverReplay()
            { }

            /// <summary>
            /// Publishes each ship's accumulated SpriteUpdate through that ship's publisher, then
            /// empties the dictionary. With nothing pending it does nothing.
            /// </summary>
            void applyUpdates()
            {
                foreach (Ship ship in updates.Keys)
                {
                    SpriteUpdate update = updates[ship];
                    ship.publisher.publishClient(update);
                }
                updates.Clear();
            }

            /// <summary>
            /// Activates one shard at a random offset within ±8 × intensityOut of the source on
            /// both axes, ±12 with three types. It reuses the top of the inactive stack before
            /// allocating a new shard, and needs the shard collections, which exist only when
            /// shardSpawnRate is positive.
            /// </summary>
            void createShards()
            {
                float valMax = 8 * intensityOut;
                if (shardInactiveStack.Count == 0)
                {
                    shardAnimList.Add(new ShardAnim());
                    shardAnimList.Last().offest = new Vector2((float)RANDOM.getRandomNumber(-valMax, valMax), (float)RANDOM.getRandomNumber(-valMax, valMax));
                    shardAnimList.Last().isActive = true;
                    shardAnimList.Last().timer = 0;
                }
                else
                {
                    // First() on a Stack enumerates from the top, so these lines edit the same
                    // shard that Pop then removes.
                    shardInactiveStack.First().offest = new Vector2((float)RANDOM.getRandomNumber(-valMax, valMax), (float)RANDOM.getRandomNumber(-valMax, valMax));
                    shardInactiveStack.First().isActive = true;
                    shardInactiveStack.First().timer = 0;
                    shardInactiveStack.Pop();
                }
            }

            /// <summary>
            /// Marches from source toward destination in precision-sized steps up to rangeOut. At
            /// each point it tests the terrain pieces inside the beam's bounding box, then every
            /// ship whose faction differs from origin's. The first terrain contact ends the beam
            /// there and leaves hit as it was; the first ship contact also sets hit.
            /// </summary>
            void sweep(BattleSession session)
            {
                // end is preset to full range, so a miss leaves the beam at its maximum length.
                // The box spanning source and end limits the terrain query.
                end = source + Vector2.Normalize(destination - source) * rangeOut;
                Rectangle area = new Rectangle((int)Math.Min(end.X, source.X), (int)Math.Min(end.Y, source.Y), (int)Math.Abs(source.X - end.X), (int)Math.Abs(source.Y - end.Y));
                if (obstructions == null)
                    obstructions = new List<SpaceTerrain>();
                PLAYER.currentSession.terrain.GetItems(area, ref obstructions);
                Vector2 norm = Vector2.Normalize(destination - source) * precision;
                Vector2 nextP = source + norm;
                // One precision step per iteration, so with precision 1 a range of 500 tests 499
                // points.
                for (float timeOffset = 1; timeOffset < rangeOut; timeOffset += 1)
                {
                    // Terrain is checked before ships at each point, so terrain wins when both
                    // occupy the same sample.
                    foreach (SpaceTerrain ter in obstructions)
                    {
                        if (ter.testCollision(nextP, session))
                        {
                            end = nextP;
                            return;
                        }
                    }
                    foreach (Ship ship in PLAYER.currentSession.allShips.Values)
                    {
                        if (ship.faction != origin.faction)
                        {
                            if (ship.testCollision(nextP, session))
                            {
                                hit = ship;
                                end = nextP;
                                return;
                            }
                        }
                    }
                    nextP += norm;
                }
            }
            /// <summary>
            /// Applies one damage tick to hit. It builds the map-to-ship transform, adds ion
            /// charge, may zap a random pixel, classifies the material under the end point and
            /// stamps the damage map. Every pixel change goes into the SpriteUpdate kept for that
            /// ship in updates, which applyUpdates later publishes.
            /// </summary>
            void doDamage(BattleSession session)
            {
                if (hit != null)
                {
                    // The chain centres the damage map on its own origin, places it at the world
                    // end point without rotation, and maps it into the hit ship's pixel space.
                    // stepX and stepY are how far one map cell moves in ship pixels, and
                    // damageMapPosY is where cell (0,0) lands.
                    Matrix trans = Matrix.CreateTranslation(new Vector3(-map.width / 2, -map.width / 2, 0)) * Matrix.CreateRotationZ(0) * Matrix.CreateTranslation(new Vector3(end, 0)) * Matrix.Invert(hit.transform);
                    Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, trans);
                    Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, trans);
                    Vector2 damageMapPosY = Vector2.Transform(Vector2.Zero, trans);
                    if (chargeAdd > 0 && session.GetType() != typeof(BattleSessionSC))
                    {
                        IonizedParticleBuildup buildup = null;
                        // The last IonizedParticleBuildup found in the status list is reused; a
                        // new one is added if none exists.
                        foreach (var item in hit.status)
                        {
                            if (item.GetType() == typeof(IonizedParticleBuildup))
                                buildup = item as IonizedParticleBuildup;
                        }
                        if (buildup == null)
                        {
                            buildup = new IonizedParticleBuildup();
                            hit.status.Add(buildup);
                        }
                        // This local source is the map centre in ship space and shadows the field
                        // only inside this block. The bolts further down use the beam's world
                        // source.
                        Vector2 source = Vector2.Transform(new Vector2(map.width / 2, map.width / 2), trans);
                        buildup.addCharge(source, chargeAdd, inCol, .25f, fireChance, -energyNuked);
                    }
                    SpriteUpdate Update;
                    if (updates.ContainsKey(hit))
                        Update = updates[hit];
                    else
                    {
                        Update = SpriteUpdate.newPooled();
                        updates[hit] = Update;
                    }//key context relevant, as the same beam may hit multiple ships
                    if (zapChance > 0)
                    {
                        if (RANDOM.chance(zapChance))
                        {
                            Matrix trans2 = Matrix.CreateRotationZ(hit.rotationAngle);
                            int spot = hit.randomValidPixel();
                            // Removes 200 plus RANDOM.Next(50) alpha from one randomly chosen
                            // layer of a random valid pixel, or whatever remains if it is less.
                            // The update records exactly the amount removed.
                            byte ammount = (byte)(200 + RANDOM.Next(50));
                            if (RANDOM.Next(2) == 0)
                            {
                                if (hit.topD[spot].A > ammount)
                                {
                                    hit.topD[spot].A -= ammount;
                                    Update.add(spot, true, true, ammount);
                                }
                                else
                                {
                                    Update.add(spot, true, true, hit.topD[spot].A);
                                    hit.topD[spot].A = 0;
                                }
                                hit.dataChangedT = true;
                            }
                            else
                            {
                                if (hit.botD[spot].A > ammount)
                                {
                                    hit.botD[spot].A -= ammount;
                                    Update.add(spot, false, true, ammount);
                                }
                                else
                                {
                                    Update.add(spot, false, true, hit.botD[spot].A);
                                    hit.botD[spot].A = 0;
                                }
                                hit.dataChangedB = true;
                            }
                            // World position of the zapped pixel: pixel coordinates from the
                            // linear index, minus the ship's art origin, rotated by the ship's
                            // angle and offset by its position.
                            Vector2 lightSource = Vector2.Transform(new Vector2(spot % hit.Width, spot / hit.Width) - hit.artOrigin, trans2) + hit.position;
                            PARTICLE.ligSystems[0].CreateBolt(new Vector3(source, 0), new Vector3(end, 0), 20, hitCol);
                            PARTICLE.ligSystems[0].CreateBolt(new Vector3(end, 0), new Vector3(lightSource, 0), 20, hitCol);
                            if (energyNuked > 0)
                            {
                                if (origin.cosm != null)
                                {
                                    origin.cosm.energyChanges.Enqueue(energyNuked);
                                }
                            }
                        }
                    }
                    // The unibody and fortified talents count only when the hit ship is the
                    // player's current ship.
                    bool unibody = hit == PLAYER.currentShip && PLAYER.talents.unibody;
                    bool fortified = hit == PLAYER.currentShip && PLAYER.talents.fortified;
                    Color onHit = hit.botHitColor(end);
                    DamageImpactedMaterialType damageType = DamageImpactedMaterialType.hull;
                    // The exact colour read from the bottom layer under the end point picks the
                    // material passed to DAMAGE.compute; any other colour counts as hull.
                    if (onHit.R == 10 && onHit.B == 116 && onHit.G == 255)
                    {
                        damageType = DamageImpactedMaterialType.shield;
                    }
                    else if (onHit.R == 51 && onHit.B == 51 && onHit.G == 51)
                    {
                        damageType = DamageImpactedMaterialType.armor1;
                    }
                    else if (onHit.R == 52 && onHit.B == 52 && onHit.G == 52)
                    {
                        damageType = DamageImpactedMaterialType.armor2;
                    }
                    applyDamage(hit, stepX, stepY, damageMapPosY, unibody, fortified, map, Update, ref hitScale, damageType);
                    hit.aggro(origin.faction, session);
                    hit.dataChangedT = true;
                    hit.dataChangedB = true;
                    // Status effects get onDamageTaken except in BattleSessionSC sessions.
                    if (session.GetType() != typeof(BattleSessionSC))
                    {
                        foreach (StatusEffect effect in hit.status)
                        {
                            effect.onDamageTaken(hit);
                        }
                    }
                }
            }
            /// <summary>
            /// Recomputes one damage tick on hit at a given world position and returns the changes
            /// in a new SpriteUpdate. Unlike doDamage it rotates the map by rotationAngle and adds
            /// no ion charge or zaps. A null hit or session returns an empty update without
            /// touching anything.
            /// </summary>
            public SpriteUpdate serverReplayDamage(Ship hit, Vector2 position, BattleSession session)
            {
                SpriteUpdate upd = new SpriteUpdate();
                if (hit == null || session == null)
                    return upd;
                Matrix trans = Matrix.CreateTranslation(new Vector3(-map.width / 2, -map.width / 2, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0)) * Matrix.Invert(hit.transform);
                Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, trans);
                Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, trans);
                Vector2 damageMapPosY = Vector2.Transform(Vector2.Zero, trans);
                Color onHit = hit.botHitColor(position);
                DamageImpactedMaterialType damageType = DamageImpactedMaterialType.hull;
                if (onHit.R == 10 && onHit.B == 116 && onHit.G == 255)
                {
                    damageType = DamageImpactedMaterialType.shield;
                }
                else if (onHit.R == 51 && onHit.B == 51 && onHit.G == 51)
                {
                    damageType = DamageImpactedMaterialType.armor1;
                }
                else if (onHit.R == 52 && onHit.B == 52 && onHit.G == 52)
                {
                    damageType = DamageImpactedMaterialType.armor2;
                }
                bool unibody = hit == PLAYER.currentShip && PLAYER.talents.unibody;
                bool fortified = hit == PLAYER.currentShip && PLAYER.talents.fortified;
                applyDamage(hit, stepX, stepY, damageMapPosY, unibody, fortified, map, upd, ref hitScale, damageType);
                hit.aggro(origin.faction, session);
                hit.dataChangedT = true;
                hit.dataChangedB = true;
                if (session.GetType() != typeof(BattleSessionSC))
                {
                    foreach (StatusEffect effect in hit.status)
                    {
                        effect.onDamageTaken(hit);
                    }
                }
                return upd;
            }
            /// <summary>
            /// Walks every cell of the square damage map, moving through ship pixel space by stepX
            /// per column and stepY per row, with each row restarting from its row origin. A map 17
            /// cells wide visits 289 cells per tick. Cells that land outside the sprite, or on
            /// pixels with no alpha in either layer, are skipped.
            /// </summary>
            void applyDamage(Ship hit, Vector2 stepX, Vector2 stepY, Vector2 damageMapPosY, bool unibody, bool fortified, ProceduralDamageMap map, SpriteUpdate Update, ref float hitScale, DamageImpactedMaterialType hitype)
            {
                if (hit == null)
                {
                    return;
                }
                Vector2 damageMapPos = damageMapPosY;
                for (int YY = 0; YY < map.width; YY++)
                {
                    damageMapPos = damageMapPosY;
                    for (int XX = 0; XX < map.width; XX++)
                    {
                        // Damage is scaled by rateMod and the ship's tempBeamHard, then truncated,
                        // so a cell worth 0.9 after scaling does nothing.
                        int damage = (int)((float)map.getDamage(XX, YY) * rateMod * hit.tempBeamHard);
                        if (damage > 0)
                        {
                            int xTrans = (int)Math.Round(damageMapPos.X);
                            int yTrans = (int)Math.Round(damageMapPos.Y);
                            if (0 <= xTrans && xTrans < hit.Width && 0 <= yTrans && yTrans < hit.Height)
                            {
                                // Row-major pixel index shared by topD and botD.
                                int data = (xTrans + (yTrans * hit.Width));
                                Color col1 = hit.topD[data];
                                Color col2 = hit.botD[data];
                                if (col1.A + col2.A > 0)
                                {
                                    // hitScale grows by 0.004 per damaged pixel, so 50 pixels add
                                    // 0.2.
                                    hitScale += .004f;
                                    DAMAGE.compute(ref hit.topD, ref hit.botD, data, damage, hit.tempArmorHardness, hit.tempShieldHardness, hit.tempHardness, Update, unibody, fortified, hitype, armorMultiplier, shieldMultiplier, hit.integrity > 0, explosivePercent);
                                }
                            }
                        }
                        damageMapPos += stepX;
                    }
                    damageMapPosY += stepY;
                }
            }
            /// <summary>
            /// Used on remote clients in place of doDamage. It turns the beam into a start and an
            /// end pixel index on hit's sprite and sends them with reportBeamHit. It does nothing
            /// outside BattleSessionSC, without a hit, or when the line cannot be brought onto the
            /// sprite's bounds.
            /// </summary>
            void syncHit(BattleSession session)
            {
                BattleSessionSC session2 = (session as BattleSessionSC);
                if (session2 == null)
                    return;
                if (hit == null)
                {
                    return;
                }
                else
                {
                    Matrix trans = Matrix.CreateTranslation(new Vector3(source, 0));
                    Matrix endTrans = Matrix.CreateTranslation(new Vector3(end, 0));
                    Matrix trans2 = Matrix.Invert(hit.transform);
                    Matrix lineOnT = trans * trans2;//trans2, lineOnT in object space
                    Matrix lineOnTEnd = endTrans * trans2;
                    int startPos = 0;
                    int endPos = 0;
                    if (source != end)
                    {
                        Vector2 trueEnd = end;
                        Vector2 lineStart = Vector2.Transform(source, trans2);
                        Vector2 lineEnd = Vector2.Transform(end, trans2);
                        Rectangle hitBounds = new Rectangle(0, 0, hit.Width, hit.Height);
                        // A start point outside the sprite is moved to where the line meets the
                        // sprite rectangle.
                        if (!hitBounds.Contains(lineStart.ToPoint()))
                        {
                            if (!UTILITIES.ProjectLineOnRectangleBounds(lineStart, lineEnd - lineStart, hitBounds, out lineStart))
                                return;//no bounds found

                        }
                        // A beam that stops short is extended to full range, so the reported
                        // segment continues through the hull. A hit at 300 of range 500 is pushed
                        // out 200 more units, and the extended end is clipped back to the sprite
                        // edge when it falls outside.
                        float dis = Vector2.Distance(trueEnd, source);
                        if (dis < rangeOut)
                        {
                            trueEnd += Vector2.Normalize(trueEnd - source) * (rangeOut - dis);
                            lineEnd = Vector2.Transform(trueEnd, trans2);
                            if (!hitBounds.Contains(lineEnd.ToPoint()))
                            {
                                if (!UTILITIES.ProjectLineOnRectangleBounds(lineEnd, lineStart - lineEnd, hitBounds, out lineEnd))
                                {
                                    return;//no bounds found
                                }
                            }
                        }
                        //set indexes
                        startPos = ((int)Math.Round(lineStart.X)) + ((int)Math.Round(lineStart.Y)) * hit.Width;
                        endPos = ((int)Math.Round(lineEnd.X)) + ((int)Math.Round(lineEnd.Y)) * hit.Width;
                    }
                    else
                    {
                        // Zero-length beam: both indices point at the pixel under the end point.
                        Vector2 lineStart = Vector2.Transform(end, trans2);
                        startPos = ((int)Math.Round(lineStart.X)) + ((int)Math.Round(lineStart.Y)) * hit.Width;
                        endPos = startPos;
                    }
                    session2.reportBeamHit(directionIndex, emitterIndex, startPos, endPos, origin, hit, this);

                }
            }
            /// <summary>
            /// Queues one hit particle at end, pushed back toward source at hitParticleVelocity and
            /// rotated to face its velocity. A hitParticle of 0 spawns nothing.
            /// </summary>
            void spawnHitParticles()
            {
                if (hitParticle != 0)
                {
                    CoOpSpRpG.SimplePointAnim anim = ANIMBAG.getSimpleAnim(hitParticle);
                    anim.velocity += Vector2.Normalize(source - end) * hitParticleVelocity;
                    anim.position = end;
                    anim.rotationAngle = SCREEN_MANAGER.VectorToAngle(anim.velocity);
                    PLAYER.currentSession.newAnims.Enqueue(anim);
                }
            }
            /// <summary>
            /// Per-frame keep-alive. It records the emitter indices, source and aim, pays charge
            /// off the energy debt and sets spool for the next step. rotationAngle points from
            /// destination back to source and is used for shards and sprites. The indices are
            /// stored as bytes, so only values from 0 to 255 come back unchanged.
            /// </summary>
            public void maintain(Vector2 s, Vector2 d, float charge, int dir, int dex)
            {
                directionIndex = (byte)dir;
                emitterIndex = (byte)dex;
                rotationAngle = SCREEN_MANAGER.VectorToAngle(s - d);
                energyNeeded -= charge;
                source = s;
                destination = d;
                spool = true;
            }
            /// <summary>
            /// Requests lights for this frame. The charge glow at the source grows with
            /// chargePhase, the flash spike and intensityOut; at chargePhase 0.5, no flash and
            /// intensity 1 its attenuation is (2.15 × 0.75, 15 × 0.85) = (1.61, 12.75). The hit
            /// glow at end is requested only while firing short of full range. Requires domContAid.
            /// </summary>
            public override void bid()
            {
                float flashAttenation = ToolBox.spikeFunction(domContAid.flashPhase);
                // The first term stops growing once chargePhase reaches 2/3.
                chargeGlowAtten.X = (2.15f * MathHelper.Clamp(chargePhase * 1.5f, 0f, 1f) + 4.95f * flashAttenation) * intensityOut;
                chargeGlowAtten.Y = (15f * (chargePhase + .35f) + 3f * flashAttenation) * intensityOut;
                LIGHTBAG.bid(source, outCol, chargeGlowAtten);
                // An end closer than rangeOut - 8 counts as a hit on something, since a miss
                // leaves end at full range.
                if (Vector2.Distance(end, source) < rangeOut - 8 && state == BeamState.firing)
                    LIGHTBAG.bid(end, outCol, hitGlowAtten);
            }
            /// <summary>
            /// Scales both the damage tick interval and the per-tick damage, keeping damage per
            /// second roughly constant.
            /// </summary>
            public float rateMod = 1f;
            /// <summary>
            /// True while a pulse travels; it blocks a new pulse from starting.
            /// </summary>
            bool pulseLive;//lightning
            /// <summary>
            /// Distance of the pulse from source. It is parked at -100 when idle, which drawBeam
            /// passes to the shader as 164.
            /// </summary>
            float pulsePosition;
            /// <summary>
            /// Loads this beam's shader values, then draws the segment only when firing at full
            /// charge. The segment is flushed at once, while these values are still in place.
            /// </summary>
            public override void drawBeam(LineBatch lineBatch)
            {
                SCREEN_MANAGER.spriteBasicBeamLength.SetValue(Vector2.Distance(source, end));
                SCREEN_MANAGER.spriteBasicBeamMaxLength.SetValue(rangeOut);
                SCREEN_MANAGER.spriteBasicBeamNoiseLength.SetValue(noiseLengthMultiOut);
                SCREEN_MANAGER.spriteBasicBeamNoiseScale.SetValue(noiseScaleOut);
                SCREEN_MANAGER.spriteBasicBeamNoiseSpeed.SetValue(noiseSpeedOut);
                SCREEN_MANAGER.spriteBasicBeamCoreClamp.SetValue(coreClampOut);
                SCREEN_MANAGER.spriteBasicBeamCoreInt.SetValue(coreIntensityOut);
                SCREEN_MANAGER.spriteBasicBeamType.SetValue(domContAid.beamType);
                SCREEN_MANAGER.spriteBasic.Parameters["pulsePos"].SetValue(-(pulsePosition - 64));
                SCREEN_MANAGER.spriteBasic.Parameters["texture01"].SetValue(SCREEN_MANAGER.GameArt[152]);
                if (state == BeamState.firing && chargeTimer >= chargeDuration)
                {
                    lineBatch.DrawSegment(source, end, inCol, widthOut);
                    lineBatch.Flush();
                }
            }
            /// <summary>
            /// While charging, each template draws its charge glow and muzzle. While firing, each
            /// template draws its muzzle and, when end is short of full range, its hit flare. Decay
            /// draws no template sprites. Active shards are drawn at their offsets from the source
            /// in every state.
            /// </summary>
            public override void drawAdd(SpriteBatch batch)
            {
                switch (state)
                {
                    case BeamState.charging:
                        if (domContAid != null)
                        {
                            domContAid.DrawCharge(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                            domContAid.DrawMuzzle(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                        }
                        if (domContBid != null)
                        {
                            domContBid.DrawCharge(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                            domContBid.DrawMuzzle(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                        }
                        break;
                    case BeamState.firing:
                        if (domContAid != null)
                        {
                            domContAid.DrawMuzzle(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                            if (Vector2.Distance(end, source) < rangeOut - 8)
                            {
                                domContAid.DrawHit(batch, new Vector3(end.X, end.Y, 0), widthOut, rotationAngle, intensityOut, end - source);
                            }
                        }
                        if (domContBid != null)
                        {
                            domContBid.DrawMuzzle(batch, new Vector3(source.X, source.Y, 0), chargePhase, intensityOut, rotationAngle);
                            if (Vector2.Distance(end, source) < rangeOut - 8)
                            {
                                domContBid.DrawHit(batch, new Vector3(end.X, end.Y, 0), widthOut, rotationAngle, intensityOut, end - source);
                            }
                        }
                        break;
                }
                // Source cell at column 3, row 1 of a 128-pixel grid, drawn around its centre.
                Rectangle area = new Rectangle(128 * 3, 128 * 1, 128, 128);
                Vector2 orig = new Vector2(64, 64);
                if (shardAnimList != null)
                {
                    foreach (var shard in shardAnimList)
                    {
                        if (shard.isActive)
                        {
                            // Scale grows with the shard's life ratio. The spike term's argument
                            // stays 0 until the ratio passes 0.75 (timer 0.6375), just before the
                            // shard fires at 0.8.
                            float ratio = shard.timer / shardChargeDur;
                            float assist = ToolBox.spikeFunction(Math.Max((ratio * 2) - 1.5f, 0));
                            batch.Draw(SCREEN_MANAGER.GameArt[138], source + shard.offest, area, inCol, rotationAngle, orig, .175f * (ratio + assist * .75f), SpriteEffects.None, 0);
                        }
                    }
                }
            }
        }
}
