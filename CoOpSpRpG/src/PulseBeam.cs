/*
 * Instant-hit pulse beam whose visual style is set per effect type in the constructor. activate
 * traces the beam through the base sweep to find where it stops, then applies damage. drawAdd
 * emits the whole visual on its first call: a trail from start to end, optional lightning,
 * optional particles along the line, a muzzle burst and, when the beam stopped short of full
 * range, an impact burst. step then fades the hit glow over durationMultiplier and hides the beam
 * when that time runs out, while bid submits the hit light only for impacts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class PulseBeam : BulletBeam
    {

        /// <summary>
        /// Light values for the hit point; step recomputes X from glowIntense as the beam fades,
        /// and bid passes the pair along with the glow colour.
        /// </summary>
        Vector2 hitGlowAtten;

        Color color;
        float timer;
        /// <summary>
        /// Lifetime of the visual, in the same units as elapsed; step divides the timer by it to
        /// get progress, and the trail receives it too.
        /// </summary>
        float durationMultiplier;
        float startWidth;
        float endWidth;
        float trailIntensity;
        float glowIntense;

        /// <summary>
        /// Set after the first drawAdd, so the trail and particles are emitted once per beam rather
        /// than every frame.
        /// </summary>
        bool fired;

        Vector3 vecColor;
        Color glowColor;

        float effectRadius;
        /// <summary>
        /// A nonzero value turns on particles scattered along the beam; their spacing is fixed at 5
        /// units in drawAdd, not taken from this value.
        /// </summary>
        float particleDistance;
        int alongLineSteps;
        
        float maxLength;

        /// <summary>
        /// Number of lightning bolts drawn along the beam.
        /// </summary>
        ushort lightningCount;

        bool hasDistortionHit;
        float distortionSize;

        public PulseBeam(PulseBeamEffect type)
        {
            timer = 0;
            lightningCount = 0;
            alongLineSteps = 0;
            particleDistance = 0;
            // Each effect type sets widths, colour, glow and particle parameters; a type without a
            // case here leaves these fields at their defaults.
            switch (type)
            {
                case PulseBeamEffect.tinyRed:
                    durationMultiplier = .4f;
                    startWidth = 3f;
                    endWidth = 0f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.2f, 30);
                    glowIntense = 1.2f;
                    trailIntensity = 1.85f;
                    effectRadius = 6;
                    break;

                case PulseBeamEffect.smallRed:
                    durationMultiplier = .45f;
                    startWidth = 3.5f;
                    endWidth = 0f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.3f, 35);
                    glowIntense = 1.3f;
                    trailIntensity = 1.85f;
                    effectRadius = 8;
                    break;

                case PulseBeamEffect.mediumRed:
                    durationMultiplier = .5f;
                    startWidth = 4f;
                    endWidth = 0f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.4f, 40);
                    glowIntense = 1.4f;
                    trailIntensity = 1.85f;
                    effectRadius = 10;
                    break;

                case PulseBeamEffect.largeRed:
                    durationMultiplier = .55f;
                    startWidth = 5f;
                    endWidth = 0f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.5f, 45);
                    glowIntense = 1.5f;
                    trailIntensity = 1.85f;
                    effectRadius = 15;
                    break;

                case PulseBeamEffect.heavyRed:
                    durationMultiplier = .6f;
                    startWidth = 6.5f;
                    endWidth = .5f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.6f, 50);
                    glowIntense = 1.65f;
                    trailIntensity = 1.85f;
                    effectRadius = 20;
                    particleDistance = 5;
                    break;

                case PulseBeamEffect.smallCyan:
                    durationMultiplier = .43f;
                    startWidth = 3f;
                    endWidth = 0f;
                    color = new Color(.25f, 1f, 1f);
                    hitGlowAtten = new Vector2(1.3f, 35);
                    glowIntense = 1.1f;
                    trailIntensity = 1.85f;
                    effectRadius = 4;
                    break;

                case PulseBeamEffect.mediumCyan:
                    durationMultiplier = .46f;
                    startWidth = 3.25f;
                    endWidth = 0f;
                    color = new Color(.25f, 1f, 1f);
                    hitGlowAtten = new Vector2(1.4f, 40);
                    glowIntense = 1.1f;
                    trailIntensity = 1.85f;
                    effectRadius = 6;
                    break;

                case PulseBeamEffect.largeCyan:
                    durationMultiplier = .51f;
                    startWidth = 3.75f;
                    endWidth = 0f;
                    color = new Color(.25f, 1f, 1f);
                    hitGlowAtten = new Vector2(1.5f, 45);
                    glowIntense = 1.2f;
                    trailIntensity = 1.85f;
                    effectRadius = 10;
                    break;

                case PulseBeamEffect.largeDesintegrator:
                    durationMultiplier = .5f;
                    startWidth = 4.5f;
                    endWidth = 1.5f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.6f, 50);
                    glowIntense = 1.35f;
                    trailIntensity = 3f;
                    effectRadius = 10;
                    lightningCount = 2;
                    break;
                case PulseBeamEffect.heavyDesintegrator:
                    durationMultiplier = .5f;
                    startWidth = 6f;
                    endWidth = 2f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.6f, 50);
                    glowIntense = 1.35f;
                    trailIntensity = 3f;
                    effectRadius = 14;
                    lightningCount = 3;
                    break;
                case PulseBeamEffect.superheavyDesintegrator:
                    durationMultiplier = .5f;
                    startWidth = 8f;
                    endWidth = 2.5f;
                    color = new Color(1f, .2f, .2f);
                    hitGlowAtten = new Vector2(1.6f, 50);
                    glowIntense = 1.35f;
                    trailIntensity = 3f;
                    effectRadius = 18;
                    lightningCount = 3;
                    break;
                case PulseBeamEffect.mediumOrange:
                    durationMultiplier = .55f;
                    startWidth = 4.25f;
                    endWidth = 0f;
                    color = new Color(1f, .5f, 0);
                    hitGlowAtten = new Vector2(1.4f, 40);
                    glowIntense = 1.1f;
                    trailIntensity = 1.85f;
                    effectRadius = 6;
                    break;
                case PulseBeamEffect.largeOrangePlus:
                    durationMultiplier = .55f;
                    startWidth = 5.55f;
                    endWidth = 0f;
                    color = new Color(1f, .5f, 0);
                    hitGlowAtten = new Vector2(1.4f, 40);
                    glowIntense = 1.3f;
                    trailIntensity = 1.95f;
                    particleDistance = 6;
                    hasDistortionHit = true;
                    distortionSize = 150;
                    effectRadius = 10;
                    break;
            }

			// Particle colour is passed as 0-255 channels, so (1, .2, .2) becomes (255, 51, 51).
			vecColor = color.ToVector3 () * 255;
			glowColor = color;
        }

        public override void activate(BattleSession session)
        {
            // The sweep must run first, because it fixes end and hit, which doDamage and all the
            // visuals rely on.
            sweep(session);

            doDamage(session);
        }


        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;
            // Progress from 0 to 1; 0.2 elapsed of a 0.4 duration gives 0.5.
            float precent = timer / durationMultiplier;

            if (precent >= 1)
            {
                visible = false;
                return;
            }

            // Multiplies the stored colour each frame, so the glow decays compounding rather than
            // linearly; at 0.5 progress, an already dimmed colour is halved again.
            glowColor *= 1 - precent;
            hitGlowAtten.X = glowIntense * (1 - precent);
        }

        public override void bid()
        {
            // An end point short of full range means the sweep stopped on something, so only then
            // is a light placed at the hit; the one-unit margin keeps a full-length beam from
            // counting as a hit.
            if (Vector2.Distance(end, position) < (range - 1))
                LIGHTBAG.bid(end, glowColor, hitGlowAtten);
        }
			
		public override void drawAdd(SpriteBatch batch){
			if (!fired) {
				Vector3 start = new Vector3 (position, 0);
				Vector3 last = new Vector3 (end, 0);
				float rot = rotationAngle;
				float dist = Vector2.Distance (end, position);
				// The brightness boost grows as the beam stops closer to the muzzle; with range
				// 600 it is 4 at full length, 12 when stopped 100 short, and 600 once 150 or more
				// short.
				float addBrightness = (range/MathHelper.Clamp (150 - (range - dist), 1, 150));

				PARTICLE.tSystems [6].newTrail (start, last, rot, trailIntensity, color, startWidth, endWidth, durationMultiplier,addBrightness);

				// Unit vector from start to end, used to space the particles along the beam and to
				// build the sideways axis.
				Vector3 forward = new Vector3 (end - position, 0);
				forward.Normalize ();
				bool isImpact = false;
				if (dist < range - 1) {
					isImpact = true;
				}

				// Perpendicular to the beam in the plane; its Z of 1 means the sideways offsets
				// also get a random Z of the same size.
				Vector3 right = new Vector3 (-forward.Y, forward.X, 1);

				if (lightningCount > 0) {
					for (int i = 0; i < lightningCount; i++) {
						PARTICLE.ligSystems[1].CreatePropagatedBolt(start,last,30, color);
					}
				}

				if (particleDistance > 0) {
					// One particle per 5 units of beam, skipping the first; a 100-unit beam gives
					// 20 steps, with particles at i from 1 to 19.
					alongLineSteps = (int)((Vector2.Distance (end, position)) / 5);
					for (int i = 1; i < alongLineSteps; i++) {
						// A random sideways offset of up to 20.5 each way; the particle starts
						// pulled back by half of it and moves outward with the full offset as its
						// velocity.
						Vector3 offset = right * (float)RANDOM.getRandomNumber (-20.5, 20.5);                               
						PARTICLE.systems [25].addParticle (start + forward * i * (5 + (float)RANDOM.getRandomNumber (-.5, .5)) - (offset *.5f),
							offset,//velocity
                            vecColor
                            ,2.1f,
                            .65f * (float)RANDOM.getRandomNumber (.5, 1.5)
						);
					}
				}

				// Burst size grows with the square of the radius over 3; radius 6 gives 4 passes,
				// and radius 10 gives 12 because i runs while below 11.1.
				for (int i = 0; i < (effectRadius / 3) * (effectRadius / 3); i++) {
					// This offset feeds only the impact particle; the muzzle particle draws its
					// own circle point.
					Vector3 offset = RANDOM.getCirclePoint3 (effectRadius * 2);
					PARTICLE.systems [25].addParticle (start, RANDOM.getCirclePoint3 (effectRadius * 2), vecColor, 1.2f, effectRadius / 10);
					if (isImpact) {
						// Impact particles start half an offset back and fly outward by the
						// offset, spreading around the hit point.
						PARTICLE.systems [25].addParticle (last - (offset * .5f), offset, vecColor, 1, effectRadius / 3);
					}
				}	

				if (isImpact) {
					PARTICLE.systems [25].addParticle (last, Vector3.UnitZ,vecColor, 3.1f, effectRadius/3);

					if (hasDistortionHit) {
						// Types with a distortion hit also add one particle to a separate system
						// at the impact, sized by distortionSize.
						PARTICLE.systems [10].addParticle (last, .4f, 1.65f, 0, distortionSize, .2f, 0, 4);
					}
				}


				// A final glow particle at the muzzle is added whether or not the beam hit
				// anything.
				PARTICLE.systems[25].addParticle (start, Vector3.UnitZ,vecColor, 2.1f, effectRadius/4);
				fired = true;
			}
		}
    }
}
