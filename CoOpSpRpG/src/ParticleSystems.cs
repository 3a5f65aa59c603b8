/*
 * Declares one ParticleSystem subclass per visual effect. Each constructor only forwards the
 * content manager and graphics device to the base. Each override of InitializeSettings fills in
 * the texture, pool size, lifetime, velocity, colour, rotation, size and blend settings. None of
 * the classes keeps state of its own, so these numbers are all that tells one effect from another.
 * Several systems share a texture and differ only in these values. Colours are either a fixed tint
 * or white at both ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Railgun impact bloom: a bright additive burst that slows as it spreads.
    /// </summary>
    class RailgunE : ParticleSystem
    {
        public RailgunE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            // Railgunparticle is used by no other system here; the rest share the SmokeSUB_A,
            // glow, fire, SharpParticle, shockwave and vortex textures.
            TextureName = "Railgunparticle";
            MaxParticles = 6000;
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            // Starting speeds run from 0 to 0.5 on each axis, so some particles barely leave the
            // impact point.
            MaxHorizontalVelocity = 0.5f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.5f;
            // A particle ends at a tenth of its starting speed, which turns the spread into a
            // slowing bloom.
            EndVelocity = 0.1f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Starts at 20 to 30 and ends at 4 to 8, so each particle shrinks to roughly a fifth
            // or a quarter of its size.
            MinStartSize = 20;
            MaxStartSize = 30;
            MinEndSize = 4;
            MaxEndSize = 8;
            // Additive blending only adds light, which suits a white flash but could never darken
            // what lies behind it.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Flak burst: dull orange sparks thrown out and slowed hard.
    /// </summary>
    class FlakE : ParticleSystem
    {
        public FlakE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "ClusterParticle";
            // A pool of 4000, two thirds of the railgun bloom's 6000.
            MaxParticles = 4000;
            Duration = TimeSpan.FromSeconds(0.9f);
            DurationRandomness = 0.3f;
            // Starting speeds of 0.5 to 1.5 reach three times the railgun bloom's top speed, and
            // the 0.5 floor means no spark starts at rest.
            MinHorizontalVelocity = 0.5f;
            MaxHorizontalVelocity = 1.5f;
            MinVerticalVelocity = 0.5f;
            MaxVerticalVelocity = 1.5f;
            EndVelocity = 0.1f;
            // Min and max are the two ends of a colour range, not a dim-to-bright order; here the
            // min end is the paler orange.
            MinColor = new Color(255, 190, 120);
            MaxColor = new Color(255, 140, 60);
            // Rotation speeds from -1 to 1 let particles spin either way.
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 10;
            MaxStartSize = 18;
            // Ending at 24 to 36 from a start of 10 to 18, each spark grows to about two to two
            // and a half times its size while it slows.
            MinEndSize = 24;
            MaxEndSize = 36;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Railgun smoke: thin grey haze left along the shot.
    /// </summary>
    class RailgunS : ParticleSystem
    {
        public RailgunS(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 4000;
            // Lasts 1.2 s against the railgun bloom's 1 s, so the haze outlives the flash.
            Duration = TimeSpan.FromSeconds(1.2f);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.3f;
            // EndVelocity 0.3 keeps more drift than the bloom's 0.1, so the haze keeps spreading.
            EndVelocity = 0.3f;
            // Alpha 120 to 160 out of 255 leaves each puff roughly half opaque.
            MinColor = new Color(160, 160, 170, 120);
            MaxColor = new Color(200, 200, 210, 160);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 8;
            MaxStartSize = 14;
            // Grows from 8 to 14 up to 30 to 48, about three and a half times.
            MinEndSize = 30;
            MaxEndSize = 48;
            // AlphaBlend rather than Additive, since grey haze added to the scene would only
            // brighten it instead of covering it.
            Blending = BlendState.AlphaBlend;
        }
    }

    /// <summary>
    /// Outside explosion: large smoke puffs that grow and slow down.
    /// </summary>
    class ExplosionO : ParticleSystem
    {
        public ExplosionO(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            // At 10000 this is the largest pool in the file.
            MaxParticles = 10000;
            Duration = TimeSpan.FromSeconds(1.65f);
            DurationRandomness = 0.4f;
            // Minimum equals maximum on both axes, so every puff gets the same 0.2 speed, and
            // EndVelocity 0.2 brings it down to a fifth of that, 0.04, by the end.
            MinHorizontalVelocity = 0.2f;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0.2f;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.2f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            // Rotation from 0 to 1 turns every puff the same way, at varying rates.
            MaxRotateSpeed = 1;
            // The start range of 36 to 96 is wide: a small puff ending at 144 grows fourfold,
            // while a large one ending at 186 less than doubles.
            MinStartSize = 36;
            MaxStartSize = 96;
            MinEndSize = 144;
            MaxEndSize = 186;
            Blending = BlendState.AlphaBlend;
        }
    }

    /// <summary>
    /// Lingering smoke of burning hulls.
    /// </summary>
    class SmokeP : ParticleSystem
    {
        public SmokeP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 6000;
            // Three seconds, with DurationRandomness 0.5, the most variation of any system here,
            // so puffs fade out unevenly.
            Duration = TimeSpan.FromSeconds(3);
            DurationRandomness = 0.5f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.4f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.4f;
            EndVelocity = 0.3f;
            // Dark grey at alpha 150 to 200 only reads as smoke under AlphaBlend; Additive would
            // lighten the hull beneath instead of darkening it.
            MinColor = new Color(90, 90, 90, 150);
            MaxColor = new Color(140, 140, 140, 200);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 20;
            MaxStartSize = 40;
            // Ends three and a half to four times larger, as 20 to 40 grows to 80 to 140.
            MinEndSize = 80;
            MaxEndSize = 140;
            Blending = BlendState.AlphaBlend;
        }
    }

    /// <summary>
    /// Interior fire: small flickering flames.
    /// </summary>
    class FireI : ParticleSystem
    {
        public FireI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "fire";
            MaxParticles = 4000;
            // Lasts 1.2 s, a little longer than HellboreP and EnergyFireP, which share the fire
            // texture at 1 s.
            Duration = TimeSpan.FromSeconds(1.2f);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            // Vertical speed reaches 0.6 against 0.3 horizontally, so the flames stretch further
            // along one axis.
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.6f;
            EndVelocity = 0.2f;
            // Orange to pale yellow, both at full alpha.
            MinColor = new Color(255, 160, 60);
            MaxColor = new Color(255, 220, 120);
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 8;
            MaxStartSize = 14;
            // Shrinks from 8 to 14 down to 2 to 6, so flames taper as they fade.
            MinEndSize = 2;
            MaxEndSize = 6;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Antimatter flare: violet light that grows as it fades.
    /// </summary>
    class AntimatterP : ParticleSystem
    {
        public AntimatterP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 3000;
            // A 1.5 s lifetime with DurationRandomness 0.3.
            Duration = TimeSpan.FromSeconds(1.5f);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.4f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.4f;
            EndVelocity = 0.2f;
            // Purple to pink; under Additive, overlapping flares brighten toward white.
            MinColor = new Color(180, 80, 255);
            MaxColor = new Color(255, 140, 255);
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 16;
            MaxStartSize = 24;
            // Triples at the low end (16 to 48) and grows about two and two thirds at the high end
            // (24 to 64).
            MinEndSize = 48;
            MaxEndSize = 64;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Exterior shock ring; each ring carries its own radius and duration.
    /// </summary>
    class ShockwaveS : ParticleSystem
    {
        public ShockwaveS(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "shockwave";
            // A small pool of 400, the same as the interior ring system.
            MaxParticles = 400;
            Duration = TimeSpan.FromSeconds(1);
            // With no duration randomness, no velocity and every size fixed at 1, these settings
            // make all rings alike, so any difference between rings comes from what is given with
            // each one.
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 1 leaves whatever motion a ring is given unchanged over its life.
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 1;
            MaxStartSize = 1;
            MinEndSize = 1;
            MaxEndSize = 1;
            // Its interior twin ShockwaveI matches this setting for setting except for a 0.5 s
            // Duration.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Graviton motes drawn in toward the bolt.
    /// </summary>
    class GravitonP : ParticleSystem
    {
        public GravitonP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 4000;
            // A 1 s lifetime with DurationRandomness 0.2.
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.2f;
            // All velocity ranges are zero, so these settings give the motes no drift of their
            // own.
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            // Green tints from (120, 255, 160) to (180, 255, 210).
            MinColor = new Color(120, 255, 160);
            MaxColor = new Color(180, 255, 210);
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Shrinks from 6 to 10 down to 2 to 4.
            MinStartSize = 6;
            MaxStartSize = 10;
            MinEndSize = 2;
            MaxEndSize = 4;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Glowing energy smoke after beam hits.
    /// </summary>
    class EnergySmokeP : ParticleSystem
    {
        public EnergySmokeP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 4000;
            // A two second life; QuarkSmokeP uses the same lifetime, speeds, rotation and sizes,
            // with different colours and a larger pool.
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.3f;
            EndVelocity = 0.2f;
            // XNA's Additive state weights the source by its alpha, so alpha 120 to 180 softens
            // how much each puff adds.
            MinColor = new Color(80, 160, 255, 120);
            MaxColor = new Color(140, 200, 255, 180);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 16;
            MaxStartSize = 28;
            // Grows about three and three quarter times at the low end (16 to 60) and a little
            // over three times at the high end (28 to 90).
            MinEndSize = 60;
            MaxEndSize = 90;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Interior impact sparks: short, fast and shrinking.
    /// </summary>
    class SparksI : ParticleSystem
    {
        public SparksI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";
            MaxParticles = 4000;
            // Lives of 0.4 s keep impact sparks brief.
            Duration = TimeSpan.FromSeconds(0.4f);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 0.2 slows a spark to a fifth of its starting speed; with zero velocity
            // ranges, that speed does not come from these settings.
            EndVelocity = 0.2f;
            MinColor = new Color(255, 220, 150);
            MaxColor = new Color(255, 255, 220);
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 3;
            MaxStartSize = 5;
            // An end size range starting at 0 lets some sparks shrink to nothing.
            MinEndSize = 0;
            MaxEndSize = 1;
            // SparksBI repeats every value here except the colours.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Light splashes on interior floors, such as muzzle flashes.
    /// </summary>
    class LightParticlesI : ParticleSystem
    {
        public LightParticlesI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 2000;
            // 0.2 s with no randomness gives every splash the same short life.
            Duration = TimeSpan.FromSeconds(0.2f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Start and end share the 60 to 80 range, so a splash grows or shrinks little: at most
            // from 60 to 80 or back.
            MinStartSize = 60;
            MaxStartSize = 80;
            MinEndSize = 60;
            MaxEndSize = 80;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Interior muzzle flash, sized and turned by the gun.
    /// </summary>
    class MuzzleFlashI : ParticleSystem
    {
        public MuzzleFlashI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "muzzle_flash";
            MaxParticles = 1000;
            // 80 ms, the shortest life in the file, about five frames at 60 frames per second.
            Duration = TimeSpan.FromSeconds(0.08f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // All sizes fixed at 1, as in the shockwave and beam wave systems.
            MinStartSize = 1;
            MaxStartSize = 1;
            MinEndSize = 1;
            MaxEndSize = 1;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Charge sparks carried with the charging weapon.
    /// </summary>
    class ChargeE : ParticleSystem
    {
        public ChargeE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";
            MaxParticles = 3000;
            // Lives of 0.3 s, with speeds up to 0.3 on each axis.
            Duration = TimeSpan.FromSeconds(0.3f);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.3f;
            // EndVelocity 1 lets each spark keep its starting speed for its whole life.
            EndVelocity = 1;
            // Pale blue at the min end and white at the max.
            MinColor = new Color(150, 220, 255);
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 4;
            MaxStartSize = 8;
            // Shrinks from 4 to 8 down to 0 to 2.
            MinEndSize = 0;
            MaxEndSize = 2;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Personal shield impact flash.
    /// </summary>
    class ShieldImpactI : ParticleSystem
    {
        public ShieldImpactI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 1000;
            // A fixed 0.5 s with no randomness.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = new Color(120, 200, 255);
            MaxColor = new Color(180, 230, 255);
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // The start is fixed at 20 and the end at 30, so every flash grows by exactly half its
            // size.
            MinStartSize = 20;
            MaxStartSize = 20;
            MinEndSize = 30;
            MaxEndSize = 30;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Explosion and fire light on interior floors.
    /// </summary>
    class ExpLightParticlesI : ParticleSystem
    {
        public ExpLightParticlesI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 2000;
            // One second, five times the 0.2 s of LightParticlesI, with DurationRandomness 0.2.
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.2f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Starts at 80 to 120 and halves to 40 to 60, so the light shrinks as it fades.
            MinStartSize = 80;
            MaxStartSize = 120;
            MinEndSize = 40;
            MaxEndSize = 60;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Glow of crystal growths, renewed every frame.
    /// </summary>
    class CrystalLightParticlesI : ParticleSystem
    {
        public CrystalLightParticlesI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 2000;
            // A 0.1 s life with no randomness is about six frames at 60 frames per second, so the
            // glow vanishes that quickly unless particles keep being added.
            Duration = TimeSpan.FromSeconds(0.1f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Fixed at 40 from start to end.
            MinStartSize = 40;
            MaxStartSize = 40;
            MinEndSize = 40;
            MaxEndSize = 40;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Interior shock ring; each ring carries its own radius and duration.
    /// </summary>
    class ShockwaveI : ParticleSystem
    {
        public ShockwaveI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "shockwave";
            MaxParticles = 400;
            // Half the 1 s Duration of ShockwaveS; every other value matches it.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 1;
            MaxStartSize = 1;
            MinEndSize = 1;
            MaxEndSize = 1;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Hellbore plasma motes shed by the shot.
    /// </summary>
    class HellboreP : ParticleSystem
    {
        public HellboreP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "fire";
            // A pool of 6000, half again the size of FireI's, which shares the fire texture.
            MaxParticles = 6000;
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            // Equal 0.4 ranges on both axes, unlike FireI's taller vertical spread.
            MaxHorizontalVelocity = 0.4f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.4f;
            EndVelocity = 0.2f;
            // Deeper orange than FireI, from (255, 120, 40) to (255, 200, 80).
            MinColor = new Color(255, 120, 40);
            MaxColor = new Color(255, 200, 80);
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 10;
            MaxStartSize = 16;
            // Shrinks from 10 to 16 down to 2 to 4.
            MinEndSize = 2;
            MaxEndSize = 4;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Energy fire around overloaded systems.
    /// </summary>
    class EnergyFireP : ParticleSystem
    {
        public EnergyFireP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "fire";
            MaxParticles = 4000;
            // Keeps FireI's taller vertical spread (0.5 against 0.3 horizontally) but lives 1 s
            // instead of 1.2 s.
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.5f;
            EndVelocity = 0.2f;
            // Blue from (80, 180, 255) to (160, 220, 255) in place of FireI's orange.
            MinColor = new Color(80, 180, 255);
            MaxColor = new Color(160, 220, 255);
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 10;
            MaxStartSize = 16;
            MinEndSize = 2;
            MaxEndSize = 6;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Photon motes of warp and pulse effects, tinted by the caller.
    /// </summary>
    class PhotonB : ParticleSystem
    {
        public PhotonB(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            MaxParticles = 6000;
            // A two second life with DurationRandomness 0.3.
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 0.1 slows whatever speed a mote starts with to a tenth; the velocity
            // ranges themselves are zero.
            EndVelocity = 0.1f;
            // White at both ends, so these settings add no tint of their own.
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 6;
            MaxStartSize = 10;
            // Shrinks from 6 to 10 down to 0 to 2.
            MinEndSize = 0;
            MaxEndSize = 2;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Beam charge and hit waves, tinted by the caller.
    /// </summary>
    class BeamWaveE : ParticleSystem
    {
        public BeamWaveE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            // A pool of 2000, five times that of the shockwave systems.
            MaxParticles = 2000;
            // 0.5 s with no randomness, the same timing as ShockwaveI.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Sizes fixed at 1, as in the shockwave systems.
            MinStartSize = 1;
            MaxStartSize = 1;
            MinEndSize = 1;
            MaxEndSize = 1;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Interior sparks of high tier guns.
    /// </summary>
    class SparksBI : ParticleSystem
    {
        public SparksBI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";
            MaxParticles = 4000;
            Duration = TimeSpan.FromSeconds(0.4f);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 0.2f;
            // The only difference from SparksI: pale blue to white in place of warm yellow to
            // white.
            MinColor = new Color(150, 220, 255);
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 3;
            MaxStartSize = 5;
            MinEndSize = 0;
            MaxEndSize = 1;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Directed sparks along beams and warp gates, tinted by the caller.
    /// </summary>
    class SparkDirBeam : ParticleSystem
    {
        public SparkDirBeam(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";
            MaxParticles = 6000;
            // 1.25 s, the longest life of the SharpParticle systems.
            Duration = TimeSpan.FromSeconds(1.25f);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 0.2 slows each spark to a fifth of whatever speed it starts with.
            EndVelocity = 0.2f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Shrinks from 3 to 6 down to 0 to 2.
            MinStartSize = 3;
            MaxStartSize = 6;
            MinEndSize = 0;
            MaxEndSize = 2;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Shrapnel smoke tinted by the caller.
    /// </summary>
    class DynamicEnergySmokeP : ParticleSystem
    {
        public DynamicEnergySmokeP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 6000;
            // A two second life and DurationRandomness 0.4, as in EnergySmokeP.
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.2f;
            // White at both ends, unlike EnergySmokeP's fixed blue.
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            // Grows four times at the low end (12 to 48) and about three and a third times at the
            // high end (24 to 80).
            MinStartSize = 12;
            MaxStartSize = 24;
            MinEndSize = 48;
            MaxEndSize = 80;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Warp gate vortex swirl.
    /// </summary>
    class VortexP : ParticleSystem
    {
        public VortexP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            // The only system drawing the vortex texture.
            TextureName = "vortex";
            MaxParticles = 2000;
            Duration = TimeSpan.FromSeconds(1.7f);
            DurationRandomness = 0.2f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 1 with zero velocity ranges leaves any motion a swirl is given
            // unchanged.
            EndVelocity = 1;
            MinColor = new Color(255, 150, 60);
            MaxColor = new Color(255, 200, 120);
            // Rotation from -1 to 1 spins each swirl either way.
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            // Grows about two and two thirds times, from 60 to 80 up to 160 to 220.
            MinStartSize = 60;
            MaxStartSize = 80;
            MinEndSize = 160;
            MaxEndSize = 220;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Pooled hit bursts, tinted by the caller.
    /// </summary>
    class HitB : ParticleSystem
    {
        public HitB(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";
            MaxParticles = 4000;
            // A 1 s life; otherwise close to SparkDirBeam, with larger starting sizes of 4 to 8.
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            // EndVelocity 0.2 slows each burst particle to a fifth of its starting speed.
            EndVelocity = 0.2f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            MinStartSize = 4;
            MaxStartSize = 8;
            MinEndSize = 0;
            MaxEndSize = 2;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Extinguisher spray.
    /// </summary>
    class FireExtiI : ParticleSystem
    {
        public FireExtiI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 3000;
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.2f;
            // Near-white at alpha 160 to 200.
            MinColor = new Color(220, 230, 240, 160);
            MaxColor = new Color(255, 255, 255, 200);
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 4;
            MaxStartSize = 8;
            // Grows three to four times, from 4 to 8 up to 16 to 24.
            MinEndSize = 16;
            MaxEndSize = 24;
            // AlphaBlend, so the spray hides what is beneath it instead of brightening it.
            Blending = BlendState.AlphaBlend;
        }
    }

    /// <summary>
    /// Quark artillery smoke outside.
    /// </summary>
    class QuarkSmokeP : ParticleSystem
    {
        public QuarkSmokeP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            // The same lifetime, speeds, rotation and sizes as EnergySmokeP, with a 6000 pool.
            MaxParticles = 6000;
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.3f;
            EndVelocity = 0.2f;
            // Violet from (200, 120, 255) to (240, 180, 255) at alpha 150 to 200.
            MinColor = new Color(200, 120, 255, 150);
            MaxColor = new Color(240, 180, 255, 200);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 16;
            MaxStartSize = 28;
            MinEndSize = 60;
            MaxEndSize = 90;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Quark smoke inside.
    /// </summary>
    class QuarkSmokeI : ParticleSystem
    {
        public QuarkSmokeI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            // Matches QuarkSmokeP apart from a 4000 pool and smaller sizes.
            MaxParticles = 4000;
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.4f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.3f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.3f;
            EndVelocity = 0.2f;
            MinColor = new Color(200, 120, 255, 150);
            MaxColor = new Color(240, 180, 255, 200);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            // Starts at 6 to 10 and ends at 20 to 30, a third of the exterior end sizes of 60 to
            // 90.
            MinStartSize = 6;
            MaxStartSize = 10;
            MinEndSize = 20;
            MaxEndSize = 30;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Screen-space clouds behind the travel bar of the exterior widget.
    /// </summary>
    class DisplayG : ParticleSystem
    {
        public DisplayG(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            // A pool of 1000.
            MaxParticles = 1000;
            Duration = TimeSpan.FromSeconds(2);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.3f;
            // White at alpha 80 to 140, the most transparent colours in the file.
            MinColor = new Color(255, 255, 255, 80);
            MaxColor = new Color(255, 255, 255, 140);
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 8;
            MaxStartSize = 14;
            MinEndSize = 20;
            MaxEndSize = 30;
            // AlphaBlend, so the clouds cover what is behind them rather than add light.
            Blending = BlendState.AlphaBlend;
        }
    }

    /// <summary>
    /// Heat signature blobs drawn into the damage and heat map.
    /// </summary>
    class HeatSigS : ParticleSystem
    {
        public HeatSigS(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "glow";
            // A pool of 4000 and lives of 1 s.
            MaxParticles = 4000;
            Duration = TimeSpan.FromSeconds(1);
            DurationRandomness = 0.2f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0;
            EndVelocity = 1;
            // White at both ends and additive, so overlapping blobs build up brightness.
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            // Doubles, from 8 to 12 up to 16 to 24.
            MinStartSize = 8;
            MaxStartSize = 12;
            MinEndSize = 16;
            MaxEndSize = 24;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Gas vented from containers, tinted by the caller.
    /// </summary>
    class ContainerE : ParticleSystem
    {
        public ContainerE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";
            MaxParticles = 3000;
            // Five seconds, the longest life of any system here.
            Duration = TimeSpan.FromSeconds(5);
            DurationRandomness = 0.3f;
            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0;
            MaxVerticalVelocity = 0.2f;
            // EndVelocity 0.1 slows the gas to a tenth of its starting speed, which is at most
            // 0.2, as it spreads.
            EndVelocity = 0.1f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = -0.5f;
            MaxRotateSpeed = 0.5f;
            MinStartSize = 20;
            MaxStartSize = 30;
            // Grows six times, from 20 to 30 up to 120 to 180.
            MinEndSize = 120;
            MaxEndSize = 180;
            // AlphaBlend, so the gas can veil what is behind it.
            Blending = BlendState.AlphaBlend;
        }
    }
}
