/*
 * Deferred lighting and compositing passes for the navigation screen, which move data between
 * shared render targets. drawLightMap adds a dominant light and then point lights, four at a time,
 * over normalRT into lightRT. combinePasses extracts light shafts, then composes lightRT with the
 * depth, emission, arc, shield and backdrop textures into diffuseRT. applyToScreen runs
 * reflections from diffuseRT into lightRT and shieldsRT, then adds docking spots, engine burns and
 * thruster jets under a depth test. drawArcs fills arcsRT, which combinePasses reads. Because
 * lightRT and diffuseRT are each both read and written by different passes, their order within a
 * frame decides what each pass sees.
 */
using System;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3 : Screen
    {

		/// <summary>
		/// Value type holding a 3D position with a rotation and its rate of change; the constructor
		/// sets all three.
		/// </summary>
		public struct Field
		{
			public Vector3 position;
			public float rotation;
			public float rotationRate;
			public Field(Vector3 pos, float rot, float rotRate)
			{
				position = pos;
				rotation = rot;
				rotationRate = rotRate;
			}
		}

		struct TooltipMO
		{
			public Texture2D info;
			public Vector2 position;
			public Vector2 origin;
			public Rectangle region;
		}

        static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        /// <summary>
        /// Black at half alpha (128 of 255); colorzero below is fully transparent black.
        /// </summary>
        static Color dim = new Color(0, 0, 0, 128);
        static Color colorzero = new Color(0, 0, 0, 0);

#region Lighting Shadows Post
		private void drawLightMap(SpriteBatch batch)
		{
			// Cleared to black because every later draw in this pass blends additively onto it.
			SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
			SCREEN_MANAGER.Device.Clear(Color.Black);

			//setup shader effects
			SCREEN_MANAGER.lights.Parameters["DepthTexture"].SetValue(depthRT);
			SCREEN_MANAGER.lights.Parameters["DiffuseTexture"].SetValue(diffuseRT);
			SCREEN_MANAGER.lightView.SetValue(view);
			SCREEN_MANAGER.lightProject.SetValue(project);

			// Immediate sort mode applies the effect at each Draw, so technique and parameter
			// changes made between draws take effect on the next one.
			batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.lights);
			SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["DominantLight"];
			SCREEN_MANAGER.lightDomIntense.SetValue(PLAYER.currentSession.lightIntensity);
			SCREEN_MANAGER.lightDomColor.SetValue(PLAYER.currentSession.lightColor.ToVector4());
			SCREEN_MANAGER.lightDomDir.SetValue(lightDirection);
			SCREEN_MANAGER.lightAmbColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());

			//Draw the dominant light as an ambiant light first, using each channel to get orthonormal direction
			batch.Draw(normalRT, Vector2.Zero, Color.White);

			SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["PointLight"];

			// Four slots per array, matching the four lights the PointLight technique takes per
			// draw of normalRT.
			Vector3[] bulbColors = new Vector3[4];
			float[] bulbIntensities = new float[4];
			float[] bulbDecays = new float[4];
			Vector3[] bulbPositions = new Vector3[4];

			int pass = 0;
			for (int i = 0; i < LIGHTBAG.lights.Count; i++)
			{
				bulbColors[pass] = LIGHTBAG.lights[i].color;
				bulbIntensities[pass] = LIGHTBAG.lights[i].intensity;
				bulbDecays[pass] = LIGHTBAG.lights[i].attenuation;
				bulbPositions[pass] = LIGHTBAG.lights[i].position;
				pass++;
				// Draws and starts over each time four lights are loaded; with 8 lights there are
				// two draws and nothing is left over.
				if (pass == 4)
				{
					//there are four lights ready to be drawn
					SCREEN_MANAGER.lightColor.SetValue(bulbColors);
					SCREEN_MANAGER.lightIntense.SetValue(bulbIntensities);
					SCREEN_MANAGER.lightDecay.SetValue(bulbDecays);
					SCREEN_MANAGER.lightPos.SetValue(bulbPositions);
					batch.Draw(normalRT, Vector2.Zero, Color.White);
					pass = 0;
				}
			}
			// Leftover batch example: 10 lights gives two full draws and pass = 2, so slots 2 and
			// 3 are zeroed to drop the previous batch's stale lights and a third draw is made.
			if (pass > 0)
			{
				for (; pass < 4; pass++)
				{
					bulbColors[pass] = Vector3.Zero;
					bulbIntensities[pass] = 0;
					bulbDecays[pass] = 0;
					bulbPositions[pass] = Vector3.Zero;
				}
				//draw the last partial batch
				SCREEN_MANAGER.lightColor.SetValue(bulbColors);
				SCREEN_MANAGER.lightIntense.SetValue(bulbIntensities);
				SCREEN_MANAGER.lightDecay.SetValue(bulbDecays);
				SCREEN_MANAGER.lightPos.SetValue(bulbPositions);
				batch.Draw(normalRT, Vector2.Zero, Color.White);
			}
			batch.End();
		}

		private void combinePasses(SpriteBatch batch)
		{
			// Grid offset to the nearest star, scaled by 200000 world units per grid cell: a grid
			// of (3, 2) with the star at (2, 2) puts the sun at (200000, 0) plus the camera's XY.
			Point curDiff = PLAYER.currentSession.grid - new Point(PLAYER.currentSession.nearStarX, PLAYER.currentSession.nearStarY);
			Vector2 sunPos = curDiff.ToVector2() * 200000f + new Vector2(cameraPos.X, cameraPos.Y);
			float sunDistance = sunPos.Length();

			// World units visible at the camera height with a PiOver4 view angle; multiplied by
			// aspectRatio below for the width.
			float visible = ToolBox.GetVisibleWorldUnits(MathHelper.PiOver4, cameraPos.Z);

			// Light shafts are extracted from the depth, occlusion and cloud textures before
			// diffuseRT is overwritten below.
			SCREEN_MANAGER.postProcessing.extractLightShafts4(depthRT,
				occlusion,
				cloudsRT,
				new Vector2(visible*aspectRatio,visible),
				lightDirPlane,
				BACKDROP.lightShaftSet,
				sunPos,
				sunSpotTimer,
				sunDistance,
				PLAYER.currentSession.lightColor.ToVector4(),
				cloudsColor,speedLSFade);

			SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
			SCREEN_MANAGER.Device.Clear(Color.Black); //should be fully overwritten
			SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT);
			SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
			SCREEN_MANAGER.combine.Parameters["ArcsTexture"].SetValue(arcsRT);
			SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
			SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop);

			// Opaque blending makes the combine shader's output fully replace diffuseRT.
			batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);
			//don't worry about unused pixels in lightRT right now, they will be overdrawn by the backgroundColor
			batch.Draw(lightRT, Vector2.Zero, Color.White);
			batch.End();		
		}
		private void applyToScreen(SpriteBatch batch)
		{
			// Clears sampler slots 1 and 2 so no texture bound by an earlier pass, such as depthRT
			// from drawArcs, stays attached while lightRT and shieldsRT become render targets.
			SCREEN_MANAGER.Device.Textures[1] = null; SCREEN_MANAGER.Device.Textures[2] = null; 
            // Two render targets at once: the reflections shader writes both lightRT and shieldsRT
            // from diffuseRT.
            SCREEN_MANAGER.Device.SetRenderTargets(lightRT, shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.reflections.Parameters["ReflectivitySource"].SetValue(SCREEN_MANAGER.postProcessing.FxaaRT);
            SCREEN_MANAGER.reflections.Parameters["DepthTexture"].SetValue(depthRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            batch.Draw(diffuseRT, Vector2.Zero, screenRect, Color.White);
            batch.End();

			SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);
			batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.depthTest);
			// depthOrder goes to the depthTest shader per group: 1 for station docks, the ship id
			// for its burns and jets, and Int32.MaxValue for ship docking spots.
			SCREEN_MANAGER.depthOrder.SetValue(1);
			//first render the grid outline of any local stations
			foreach (Station s in PLAYER.currentSession.stations)
			{
				if (s.grid == grid && s.bBox.Intersects(PLAYER.viewableArea))
				{
					if (PLAYER.currentShip.dockingActive)
					{
						foreach (DockSpot d in s.docking)
						{
							d.draw(batch,constantScale);
						}
					}
				}
			}
			foreach (Ship shipIns in PLAYER.currentSession.allShips.Values)
			{
				// Ships in the normal state must also be detectable by the player's ship and have
				// optical cloak below 0.4; the visible state below needs only the view check, and
				// a ship matches at most one branch.
				if (shipIns.visibility == VisibilityState.normal && 
					shipIns.bBox.Intersects(PLAYER.viewableArea) && 
					PLAYER.currentShip.canDetect(shipIns) && 
					shipIns.opticalCloak < 0.4f)
				{
					SCREEN_MANAGER.depthOrder.SetValue((int)shipIns.id);

					foreach (EngineBurn burn in shipIns.engineAnims)
					{
						burn.drawAdd(batch);
					}
					foreach (ThrusterJet jet in shipIns.allJets)
					{
						jet.drawAdd(batch);
					}

					//render docking points underneath the hulls
					if (PLAYER.currentShip.dockingActive)
					{
						// Set after the ship's burns and jets are drawn; the next ship's branch
						// sets its own id again before drawing.
						SCREEN_MANAGER.depthOrder.SetValue(Int32.MaxValue);
						foreach (DockSpot ds in shipIns.docking)
						{
							ds.draw(batch, constantScale);
						}
					}
				}
				if (shipIns.visibility == VisibilityState.visible && 
					shipIns.bBox.Intersects(PLAYER.viewableArea))
				{
					SCREEN_MANAGER.depthOrder.SetValue((int)shipIns.id);

					foreach (EngineBurn burn in shipIns.engineAnims)
					{
						burn.drawAdd(batch);
					}
					foreach (ThrusterJet jet in shipIns.allJets)
					{
						jet.drawAdd(batch);
					}

					//render docking points underneath the hulls
					if (PLAYER.currentShip.dockingActive)
					{
						SCREEN_MANAGER.depthOrder.SetValue(Int32.MaxValue);
						foreach (DockSpot ds in shipIns.docking)
						{
							ds.draw(batch, constantScale);
						}
					}
				}
			}
            batch.End();
		}

#endregion
        public void updateEmitterArcStats()
		{
			foreach(var arc in PLAYER.currentShip.emitters){
				
			}
		}


		private void drawArcs()
		{

            // Arcs are drawn only while the UI is fading in or shown and a console is open;
            // otherwise the code at the end just clears arcsRT so combinePasses reads no stale
            // arcs.
            if (uiAlphaPhase > 0 && PLAYER.currentConsole != null)
			{
				SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[0];
				SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);
				SCREEN_MANAGER.Device.Clear(backgroundClear);
				SCREEN_MANAGER.Device.Textures[1] = depthRT;
				SCREEN_MANAGER.Device.BlendState = SCREEN_MANAGER.lightenBlend;

				//draw the turret cone crescents
				arcBatch.Begin(SCREEN_MANAGER.arcShader);
				if (PLAYER.currentConsole != null && PLAYER.currentConsole.turrets != null)
				{
					foreach (Turret turret in PLAYER.currentConsole.turrets)
					{
						if (turret != null && turret.visible && turret.energy >= turret.shotCost)
						{
                            // Beam turrets with near-zero inaccuracy get a cone width of at least
                            // 0.01; other turrets use their inaccuracy as it is.
                            if (turret.isBeam && turret.inaccuracy < 0.01f)
							{
								arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(turret.position,0), coneActiveColor, turret.rotationAngle, 0.01f, turret.range, 1);
							}
							else
							{
								arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(turret.position,0), coneActiveColor, turret.rotationAngle, turret.inaccuracy, turret.range, 1);
							}
						}
					}
				}
				// Flushes the cone draws under technique 0 before technique 1 is chosen for the
				// emitter arcs.
				arcBatch.Flush();


				//draw the arc cast if a beam weapon is charging
				SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[1];
				SCREEN_MANAGER.arcCameraScale.SetValue(constantScale);
				if (PLAYER.currentConsole != null && PLAYER.currentConsole != null)
				{
					//draw the system of arcs
					float shipHug = PLAYER.currentShip.bot.Width * .9f;
					shipHug = shipHug.Gethypotenuse(PLAYER.currentShip.bot.Height * .9f);
					if (PLAYER.currentConsole.activeBeam != null)
					{
						// One arc per emitter slot with stored energy, drawn only while a beam is
						// active.
						for (int i = 0; i < PLAYER.currentConsole.emitterStorage.Length; i++)
						{
							if (PLAYER.currentConsole.emitterStorage[i] > 0)
							{
								// Passes uiAlphaPhase and this emitter's beamArcArrayAlpha entry
								// to the arc shader through the color channels.
								Color beamArcArrayColor = new Color(uiAlphaPhase, 1, 1, beamArcArrayAlpha[i]);
								arcBatch.Draw(diffuseRT, new Vector3(PLAYER.currentShip.position,0) /*position*/, beamArcArrayColor /*color*/,
									PLAYER.currentConsole.getArcFromIndex(i) /*angle*/,
									7.85398185253143E-1f /*arcWidth*/,
									shipHug/*radius*/,
									PLAYER.currentConsole.emitterStorage[i] /*energy*/,
									PLAYER.currentConsole.emitterEnergy[i] /*maxShotEnergy*/,
									PLAYER.currentConsole.shipMaxEmitterStorage/*maxStored*/,
									PLAYER.currentConsole.emitterNeighbor[i].X,
									PLAYER.currentConsole.emitterNeighbor[i].Y,
									1/*1 = path, 0 = circuit*/);
							}
						}
					}
				}
				arcBatch.End();


				// Returns early so the fallback clear below does not wipe the arcs just drawn.
				return;
			}

			SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);	
			SCREEN_MANAGER.Device.Clear(backgroundClear);
			
		}
    }
}
