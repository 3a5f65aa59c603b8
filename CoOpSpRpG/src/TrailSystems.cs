/*
 * Defines one trail particle system per weapon or beam, each a TrailSystem subclass that only
 * overrides InitializeSettings to choose a texture asset and a lifetime. Every class uses additive
 * blending and a DurationRandomness of 0, so they differ only by texture (Trail02 or Trail05) and
 * by Duration. The two-layer effects pair a longer lived Trail05 outer trail with a shorter lived
 * Trail02 core.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Standard shot trail.
    /// </summary>
    class TrailS : TrailSystem
    {
        public TrailS(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            // Trail02 is shared with most single-layer shot trails; Trail05 goes to the outer
            // layers, the tethers and the cryo, lance and distortion trails.
            TextureName = "Trail02";
            // 0.35 s falls between the pulse trail (0.3 s) and the lance trail (0.4 s).
            Duration = TimeSpan.FromSeconds(0.35f);
            DurationRandomness = 0f;
            // Additive blending adds the trail's colour onto whatever lies behind it, so
            // overlapping trails brighten instead of hiding each other.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Mass driver trail, a little longer lived.
    /// </summary>
    class TrailMassS : TrailSystem
    {
        public TrailMassS(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Same texture and lifetime as TrailWDM and TrailSpinalLanceInner; changing one class
            // leaves the others as they are.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Cryo shot trail.
    /// </summary>
    class TrailCryo : TrailSystem
    {
        public TrailCryo(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            // 0.6 s, which ties with TrailSpinalLance and TrailQuarkArtilleryOuter as the longest
            // lifetime after the distortion trail's 0.8 s.
            Duration = TimeSpan.FromSeconds(0.6f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Lance shot trail.
    /// </summary>
    class TrailLance : TrailSystem
    {
        public TrailLance(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            // Trail05 for 0.4 s; the spinal lance outer layer uses the same texture but lasts 0.2
            // s longer.
            TextureName = "Trail05";
            Duration = TimeSpan.FromSeconds(0.4f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Pulse shot trail.
    /// </summary>
    class TrailPulse : TrailSystem
    {
        public TrailPulse(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // 0.3 s; the turret version below lasts 0.05 s less.
            Duration = TimeSpan.FromSeconds(0.3f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Pulse turret shot trail.
    /// </summary>
    class TrailPulseTurret : TrailSystem
    {
        public TrailPulseTurret(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // 0.25 s, the shortest lifetime of any shot trail in this file.
            Duration = TimeSpan.FromSeconds(0.25f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Spinal lance trail, outer layer.
    /// </summary>
    class TrailSpinalLance : TrailSystem
    {
        public TrailSpinalLance(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            // Outer layer at 0.6 s against the inner core's 0.5 s, so if both are emitted
            // together, each point of the core fades 0.1 s before the matching point of this
            // layer.
            Duration = TimeSpan.FromSeconds(0.6f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Spinal lance trail, inner core.
    /// </summary>
    class TrailSpinalLanceInner : TrailSystem
    {
        public TrailSpinalLanceInner(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Shares Trail02 and 0.5 s with TrailQuarkArtilleryInner, TrailMassS and TrailWDM.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Distortion left behind spinal lance and hellbore shots.
    /// </summary>
    class TrailSpinalDistort : TrailSystem
    {
        public TrailSpinalDistort(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            // 0.8 s, the longest lifetime in this file.
            Duration = TimeSpan.FromSeconds(0.8f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Charged railgun trail.
    /// </summary>
    class TrailChargerRail : TrailSystem
    {
        public TrailChargerRail(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // 0.45 s, between the lance trail (0.4 s) and the mass driver trail (0.5 s).
            Duration = TimeSpan.FromSeconds(0.45f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Gravity web tether, redrawn every frame between its two ends.
    /// </summary>
    class TrailGravWeb : TrailSystem
    {
        public TrailGravWeb(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            // 0.1 s, the shortest here: at 60 frames per second a segment is gone within about six
            // frames, so the tether drawn at earlier positions does not linger.
            Duration = TimeSpan.FromSeconds(0.1f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// AMP shot trail.
    /// </summary>
    class TrailAMP : TrailSystem
    {
        public TrailAMP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Same lifetime as TrailLance but drawn with Trail02 instead of Trail05.
            Duration = TimeSpan.FromSeconds(0.4f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Tractor beam tether, redrawn every frame between its two ends.
    /// </summary>
    class TrailTractorBeam : TrailSystem
    {
        public TrailTractorBeam(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            // Identical to TrailGravWeb: Trail05 for 0.1 s.
            Duration = TimeSpan.FromSeconds(0.1f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// WDM shot trail.
    /// </summary>
    class TrailWDM : TrailSystem
    {
        public TrailWDM(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Identical to TrailMassS.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Quark artillery trail, outer layer.
    /// </summary>
    class TrailQuarkArtilleryOuter : TrailSystem
    {
        public TrailQuarkArtilleryOuter(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            // Same settings as TrailSpinalLance, but kept as a separate class.
            TextureName = "Trail05";
            Duration = TimeSpan.FromSeconds(0.6f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Quark artillery trail, inner core.
    /// </summary>
    class TrailQuarkArtilleryInner : TrailSystem
    {
        public TrailQuarkArtilleryInner(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Same as TrailSpinalLanceInner, so this core also fades 0.1 s ahead of its outer
            // layer.
            Duration = TimeSpan.FromSeconds(0.5f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }
    }
}
