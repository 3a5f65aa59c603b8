/*
 * Handles ship-designer input: it turns mouse positions into grid cells, picks and rotates the
 * module brush, erases modules on right click and lays conduit trails as the mouse drags. Cells
 * are addressed by the row-major index x + y * designWidth, and each tile spans 16 world units, so
 * a mouse position goes through the projection and view matrices to world space and is then
 * divided by 16. pickModuleByColor and clearSelectedModuleBrush set or reset the shared brush
 * state together (brushColor, brushMod, rotations, currentRotation, the multi-tile brushes), and
 * both end with updateCursor so the cursor sprite matches. Conduit drawing keeps a three-cell
 * history and a trail length, so each new cell can rewrite the piece behind it to join the new
 * one.
 */
using System;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public partial class ShipDesignRev4 : Screen
	{

		/// <summary>
		/// Handles a right click and returns true when the click was consumed: either a conduit
		/// pathing run was cancelled, or at least one module was removed. Shift+right click removes
		/// the footprint of the current brush (the multi-tile brush if set, otherwise the single
		/// module brush). A plain right click deletes the module under the cursor. When symmetry is
		/// on, both variants repeat the removal at the mirrored position. leftClickProcessed is
		/// written only on the multi-tile brush path.
		/// </summary>
		bool processRightClick( ref KeyboardState newState, int gridX, int gridY
               ,ref bool leftClickProcessed )
		{
			// First we look for any special modes of operation other than normal shipdesigner usage and process those ( conduit pathfinding )

			// we were pathing and user right clicked to cancel the pathing
			if (isPathingConduits())
			{
				// cancel the pathing operation
				endPathingConduits();
				// signal we took care of the right click already
				return true;
			}

			// No special right click modes active we go through with the normal right click handling

			bool markUndoSave = false;

			// Removal is skipped while a multi-tile selection exists, or while the cursor is off
			// the design.
			if (selectedIndices.Count == 0 && gridX < designWidth && gridY < designHeight && !outOfBounds)
			{
				if (newState.IsKeyDown(Keys.LeftShift) || newState.IsKeyDown(Keys.RightShift))
				{
					if (currentModuleBrush != null)
					{
						// Marks the left click as handled, so the same frame does not also stamp
						// the brush it is erasing.
						leftClickProcessed = true;
						// The undo step is saved before any tile is removed, whether or not
						// something is actually removed.
						saveUndoStep();
						int newTileStartX=-1, newTileStartY=-1;
						// Converts the hovered tile index back to grid coordinates; the brush
						// footprint is laid out from this top-left cell.
						TILE_HELPERS.getTileXY(mouseIndex, designWidth, out newTileStartX, out newTileStartY);
						int ind = -1;
						for (int i = 0; i < this.currentModuleBrush.Width; ++i)
						{
							for (int j = 0; j < this.currentModuleBrush.Height; ++j)
							{
								TILE_HELPERS.getTileIndex(i, j, this.designWidth, out ind);
								// Footprint cells are read in the unrotated (R0) layout; cells
								// with no module are holes in the brush and are skipped.
								Module brushModule = currentModuleBrush.GetModuleForIndex(DesignRotationDegree.R0, ind);
								if (brushModule != null)
								{
									// Each brush cell is offset by the hover cell, so brush cell
									// (i, j) maps to design cell (newTileStartX + i, newTileStartY
									// + j).
									if (antiPlaceModTiles(brushModule, i+newTileStartX, j+newTileStartY))
									{
										markUndoSave = true;
									}
								}
							}
						}
						// The mirrored footprint is erased only when it does not overlap the
						// primary one (see figureOutModuleBrushOverlaps), so overlapping tiles are
						// not processed twice.
						if (this.mirrorModuleBrush != null && this.mirrorOn && !areBrushesOverlapping)
						{
							// Mirrors the left column, then shifts it left by width - 1 so the
							// mirrored brush's right edge lands on the mirrored column. For
							// example, if findMirrorX gives 40 for a 3-wide brush, the mirror
							// starts at 38.
							newTileStartX = this.findMirrorX(newTileStartX, this.reflectionPoint);
							newTileStartX -= mirrorModuleBrush.Width - 1;
							for (int i = 0; i < this.mirrorModuleBrush.Width; ++i)
							{
								for (int j = 0; j < this.mirrorModuleBrush.Height; ++j)
								{
									TILE_HELPERS.getTileIndex(i, j, this.designWidth, out ind);
									Module mirrorBrushModule = mirrorModuleBrush.GetModuleForIndex(DesignRotationDegree.R0, ind);
									if (mirrorBrushModule != null)
									{
										if (antiPlaceModTiles(mirrorBrushModule, i+newTileStartX, j+newTileStartY))
										{
											markUndoSave = true;
										}
									}
								}
							}
						}
					}
					else if (this.brushMod != null)
					{
						// Without a multi-tile brush, only the single module brush is removed at
						// the clicked cell.
						if (antiPlaceModTiles(brushMod, gridX, gridY))
						{
							markUndoSave = true;
						}
						// The mirrored removal uses the mirrorMod module and the altX value held
						// on the instance.
						if (symmetryMode.glow)
						{
							if (antiPlaceModTiles(mirrorMod, altX, gridY))
							{
								markUndoSave = true;
							}
						}
					}
				}
				else
				{
					// A plain right click deletes whichever module covers the clicked cell; the
					// result says whether anything was there.
					if (deleteModuleOn(gridX, gridY))
					{
						markUndoSave = true;
					}
					if (symmetryMode.glow)
					{
						// Computes the mirror column on the spot, because only the clicked cell is
						// known on this path.
						int altX = this.findMirrorX(gridX, this.reflectionPoint);
						// The mirrored column can fall outside the design, so it is bounds-checked
						// before deleting.
						if (altX < designWidth && gridY < designHeight && !outOfBounds)
						{
							if (deleteModuleOn(altX, gridY))
							{
								markUndoSave = true;
							}
						}
					}
				}
			}
			// The removal sound plays only when audio is enabled and something was actually
			// removed.
			if (isAudioEnabled)
			{
				if (markUndoSave)
				{
					SCREEN_MANAGER.GameSounds[99].play();
				}
			}
			// Returns true when something was removed, so the caller can tell the click had an
			// effect.
			return markUndoSave;

		}



		/// <summary>
		/// Keeps the screen-center point of the camera within 60% of the design's longest side,
		/// measured from the design center, by clamping the length of the offset vector. For a
		/// 100×60 design, the center is (800, 480) and the limit is 100 * 16 * 0.6 = 960 world
		/// units. A camera center 2000 units to the right is therefore pulled back to x = 1760.
		/// </summary>
		void ClampCamera()
		{
			// The design center is in world units, because each grid tile is 16 units wide.
			Vector2 designCenter = new Vector2((16 * this.designWidth) / 2, (16 * this.designHeight) / 2);
			Vector2 cameraCenter = cameraPos + screenCenter;  // camera position is world position at top left corner of screen, we calculate center so we can constrain center instead

			// lets keep the center of the camera from ever getting further from the design center than 60% of the max design length
			Vector2 displacementVector = cameraCenter - designCenter;
			// Keeps the raw offset, because displacementVector is normalized in place below and
			// loses its length.
			Vector2 necessaryForClamping = displacementVector;
			// A zero offset cannot be normalized, so the camera is left alone when it sits exactly
			// on the design center.
			if ( necessaryForClamping.X != 0 || necessaryForClamping.Y != 0)
			{
				displacementVector.Normalize();
				float maxLength = Math.Max(this.designHeight, this.designWidth) * 16 * 0.6f;
				// Scales the unit direction back up to the original length, capped at maxLength;
				// offsets inside the limit come out unchanged.
				displacementVector *= MathHelper.Clamp(necessaryForClamping.Length(), 0, maxLength);
				// Converts the clamped center back to the top-left cameraPos the rest of the
				// screen uses.
				cameraPos = displacementVector + designCenter - screenCenter;
			}
		}

		/// <summary>
		/// Truncates the camera position to whole units. The cast truncates toward zero, so -3.7
		/// becomes -3.
		/// </summary>
		void SnapCamera()
		{
			cameraPos.X = (int)(cameraPos.X);
			cameraPos.Y = (int)(cameraPos.Y);
		}


		/// <summary>
		/// Sets areBrushesOverlapping, which tells the placement and removal code whether the
		/// primary and mirrored multi-tile brushes would cover shared cells at the current mouse
		/// cell. With mirroring off or either brush missing, the flag is false.
		/// </summary>
		private void figureOutModuleBrushOverlaps()
		{
			if (currentModuleBrush != null && this.mirrorOn && this.mirrorModuleBrush != null)
			{
				int mouseX, mouseY;
				TILE_HELPERS.getTileXY(mouseIndex, this.designWidth, out mouseX, out mouseY);
				// first get a rectangle for the brush based on where the mouse currently is
				Rectangle brushRectA = new Rectangle( mouseX, mouseY, currentModuleBrush.Width, currentModuleBrush.Height);
				Rectangle brushRectB;
				// The mirrored rectangle is built the same way as in processRightClick: mirror the
				// column, then shift left by the brush width minus one.
				int altNewX = this.findMirrorX(mouseX, this.reflectionPoint);
				altNewX -= mirrorModuleBrush.Width - 1;
				brushRectB = new Rectangle(altNewX, mouseY, mirrorModuleBrush.Width, mirrorModuleBrush.Height);

				// Rectangle.Intersect returns an empty rectangle when the two do not intersect.
				// Rectangles that only touch edges give zero width, so they do not count as
				// overlapping.
				Rectangle overlapRect = Rectangle.Intersect(brushRectA, brushRectB);
				this.areBrushesOverlapping = overlapRect.Width > 0 && overlapRect.Height > 0;
			}
			else
			{
				this.areBrushesOverlapping = false;
			}
		}

		private void startMouseDrag()
		{
		}

		/// <summary>
		/// Converts world units to grid cells by flooring. Negative positions map to negative
		/// cells: -8 gives -1.
		/// </summary>
		private void snapToGrid(float inX, float inY, out float X, out float Y)
		{
			X = (float)Math.Floor(inX / 16f);
			Y = (float)Math.Floor(inY / 16f);
		}

		/// <summary>
		/// Integer variant that truncates toward zero instead of flooring. -8 gives 0 here, while
		/// the float overload gives -1.
		/// </summary>
		private void snapToGrid(float inX, float inY, out int X, out int Y)
		{
			X = (int)(inX / 16f);
			Y = (int)(inY / 16f);
		}

		/// <summary>
		/// Integer grid cell built on the float overload. The value is already floored there, so
		/// the cast only changes its type.
		/// </summary>
		private void calculateGridCoordinate(ref MouseState mState, ref Matrix viewMatrix, out int X, out int Y)
		{
			float fX, fY;
			this.calculateGridCoordinate(ref mState, ref viewMatrix, out fX, out fY);
			X = (int)fX;
			Y = (int)fY;
		}

		/// <summary>
		/// Mouse to grid: unprojects the mouse to world space, then snaps with the flooring
		/// overload of snapToGrid.
		/// </summary>
		private void calculateGridCoordinate(ref MouseState mState, ref Matrix viewMatrix, out float X, out float Y)
		{
			Vector3 worldLocation = new Vector3();
			this.calculateWorldCoordinate(ref mState, ref viewMatrix, out worldLocation.X, out worldLocation.Y);
			snapToGrid(worldLocation.X, worldLocation.Y, out X, out Y);
		}
		/// <summary>
		/// Unprojects the mouse position through the current projection and the supplied view
		/// matrix; the z component is discarded.
		/// </summary>
		private void calculateWorldCoordinate(ref MouseState mState, ref Matrix viewMatrix, out float X, out float Y)
		{
			// Uses the same projection that getCurrentProjectionMatrix builds for drawing, so
			// picking lines up with what is rendered.
			Vector3 worldLocation = WaywardExtensions.ToolBox.GetMouseWorld( this.screenHeight, mState, SCREEN_MANAGER.Device, this.getCurrentProjectionMatrix(), viewMatrix );
			X = worldLocation.X;
			Y = worldLocation.Y;
		}

		private void calculateScreenCoordinate(Vector2 worldPos, ref Matrix viewMatrix, out int X, out int Y)
		{
			float fX, fY;
			this.calculateScreenCoordinate(worldPos, ref viewMatrix, out fX, out fY);
			X = (int)fX;
			Y = (int)fY;
		}
		private void calculateScreenCoordinate(Vector2 worldPos, ref Matrix viewMatrix, out float X, out float Y)
		{
			Vector3 screenLocation = WaywardExtensions.ToolBox.GetDesignToScreen(SCREEN_MANAGER.Device, worldPos, this.getCurrentProjectionMatrix(), viewMatrix);
			X = screenLocation.X;
			Y = screenLocation.Y;
		}
		/// <summary>
		/// Builds the 45° perspective projection from the current viewport and also stores the
		/// aspect ratio in the aspectRatio field as a side effect. A 1920×1080 viewport gives about
		/// 1.778.
		/// </summary>
		private Matrix getCurrentProjectionMatrix()
		{
			// Calculate projection space
			aspectRatio = SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
			// The near plane is 1 and the far plane is 40000 world units; geometry outside this
			// range is clipped.
			return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1.0f, 40000.0f);
		}

		/// <summary>
		/// Works out where the mirrored copy of a single-module brush would go. It reports the
		/// mirrored column, its row-major index and whether the mirror module fits there. Both
		/// outputs default to -1; canPlaceAlt is false when symmetry is off or no mirror column is
		/// found.
		/// </summary>
		void figureOutMirrorPlacement(Module brush, bool symmetryModeOn, int gridX, int gridY,
			out int altPlacementIndex, out int altPlacementX, out bool canPlaceAlt)
		{
			altPlacementIndex = -1;
			altPlacementX = -1;
			// is the second placement currently available
			if (symmetryModeOn)
			{
				// findAltPlaceX returns -1 when no mirrored column exists; that case is handled in
				// the else branch.
				altPlacementX = findAltPlaceX(brush, mirrorMod, gridX, gridY, reflectionPoint);
				if (altPlacementX != -1)
				{
					// canPlaceAlt is decided before the bounds check below. It can therefore be
					// true while altPlacementIndex stays -1.
					canPlaceAlt = testPlacement(this.mirrorMod, altPlacementX, gridY);
					if (altPlacementX < this.designWidth && gridY < this.designHeight && gridY >= 0 && altPlacementX >= 0)
					{
						// Row-major index: with designWidth 50, column 10 and row 3 give 10 + 3 *
						// 50 = 160.
						altPlacementIndex = altPlacementX + (gridY * this.designWidth);
					}
				}
				else
				{
					canPlaceAlt = false;
				}
			}
			else
			{
				canPlaceAlt = false;
			}
		}

        /// <summary>
        /// True when the current brush color is one of the two simple conduit key colors (T1 or
        /// T3).
        /// </summary>
        bool isConduitDrawingSelected()
        {
            return TILEBAG.isSimpleT1ConduitTileColor(ref brushColor) || TILEBAG.isSimpleT3ConduitTileColor(ref brushColor);
        }

		/// <summary>
		/// Any request state other than Waiting counts as an active pathing run. Right click
		/// cancels such a run first.
		/// </summary>
		bool isPathingConduits()
		{
            return this.conduitPathingRequest.RequestState != PathingRequestState.Waiting;
		}

        /// <summary>
        /// Starts a pathing request whose start and end are both the clicked cell; the end is
        /// expected to move later. The tier comes from the key color. Non-conduit colors return
        /// false without touching the request.
        /// </summary>
        bool startPathingConduits(ref Color moduleKey, int gridX, int gridY)
        {
			if ( TILEBAG.isSimpleT1ConduitTileColor(ref moduleKey ) )
			{
				this.conduitPathingRequest.ConduitTier = ConduitTier.T1;
				return this.conduitPathingRequest.setStartAndEnd(gridX, gridY, gridX, gridY);
			}
			else if (TILEBAG.isSimpleT3ConduitTileColor(ref moduleKey))
			{
				this.conduitPathingRequest.ConduitTier = ConduitTier.T3;
				return this.conduitPathingRequest.setStartAndEnd(gridX, gridY, gridX, gridY);
			}
			return false;
        }

		/// <summary>
		/// Resets the request, which returns isPathingConduits to false.
		/// </summary>
		void endPathingConduits()
		{
			this.conduitPathingRequest.reset();
		}

		/// <summary>
		/// Selects the brush for a color and highlights the matching palette entry. It searches
		/// every category and subcategory for a ModSelector whose color equals the color's base
		/// rotation. The first match wins and also sets currentCategory; if nothing matches, the
		/// palette selection is unchanged.
		/// </summary>
		void selectModSelectorByColor(ref Color color)
		{
            if (TILEBAG.isEmptyTileColor(ref color) || color == Color.Transparent)
            {
                this.clearSelectedModuleBrush();
            }
            // Called even for empty colors; in that case pickModuleByColor clears the brush again
            // and returns early.
            this.pickModuleByColor(ref color);
            // Rotated variants share a base rotation color, so any rotation finds the same palette
            // entry.
            Color baseColor = TILEBAG.getBaseRotationColor(color);
            foreach (string catkey in this.categories.Keys)
            {
                foreach (string subkey in this.categories[catkey].Keys)
                {
                        foreach (ModSelector qs in this.categories[catkey][subkey])
                        {
                            if (qs.color == baseColor)
                            {
                                this.selected = qs;
                                this.currentCategory = catkey;
                                return;
                            }
                        }
                }
            }
		}

		/// <summary>
		/// Loads a color as the brush. The multi-tile brushes are dropped, the module and its
		/// rotation group are looked up, and the starting rotation index comes from the module. An
		/// empty or transparent color clears the brush instead.
		/// </summary>
		void pickModuleByColor(ref Color color)
		{
			if (TILEBAG.isEmptyTileColor(ref color) || color == Color.Transparent)
			{
				this.clearSelectedModuleBrush();
				updateCursor();
				return;
			}
			// Stored before the module lookup, so brushColor keeps the color even when no module
			// is registered for it.
			this.brushColor = color;

			this.brushMod = TILEBAG.getModule(this.brushColor);
			this.currentModuleBrush = null;
			this.mirrorModuleBrush = null;
			// Without a module, the rotation index falls back to 0.
			currentRotation = brushMod != null ? brushMod.rotation : 0;
			Color baseColor = TILEBAG.getBaseRotationColor(color);
			// Colors without a rotation group leave rotations null, and nextRotation and
			// prevRotation then do nothing.
			if (TILEBAG.rotationGroups.ContainsKey(baseColor))
			{
				rotations = TILEBAG.rotationGroups[baseColor];
			}
			else
			{
				rotations = null;
			}
			// Armor and shield brushes need extra setup once the new brush is in place.
			if (isArmorShieldBrushCurrent())
			{
				this.InitArmorShieldBrushes();
			}
			updateCursor();
		}

		/// <summary>
		/// Resets all brush state to no brush and refreshes the cursor. The glow of the previous
		/// palette entry is switched off before the reference is dropped.
		/// </summary>
		void clearSelectedModuleBrush()
		{
			// if we already had a selection, deselect it
			if (selected != null)
			{
				selected.glow = false;
			}
			selected = null;
			brushColor = Color.Transparent;
			brushMod = null;
			rotations = null;
			currentRotation = 0;
			this.currentModuleBrush = null;
			this.mirrorModuleBrush = null;
			updateCursor();
		}

		/// <summary>
		/// Picks the cursor sprite source and origin. With any brush active, the normal cursor is
		/// used; otherwise the cursor follows the tool state.
		/// </summary>
		void updateCursor()
		{
			// selection with mouse cursor
			if (currentModuleBrush != null || brushColor != Color.Transparent || brushMod != null)
			{
				this.currentMouseSrc = cursorNormalSrc;
				this.currentMouseOrg = cursorNormalOrg;
			}
			else
			{
				switch (currentToolState)
				{
					case ToolState.empty:
						this.currentMouseSrc = cursorNormalSrc;
						this.currentMouseOrg = cursorNormalOrg;
						break;
					case ToolState.inspect:
						this.currentMouseSrc = cursorInspectSrc;
						this.currentMouseOrg = cursorInspectOrg;
						break;
					case ToolState.multiselect:
						this.currentMouseSrc = cursorSelectSrc;
						this.currentMouseOrg = cursorSelectOrg;
						break;
					case ToolState.eyedropper:
						this.currentMouseSrc = cursorEyedropperSrc;
						this.currentMouseOrg = cursorEyedropperOrg;
						break;
					case ToolState.unlock:
						this.currentMouseSrc = cursorUnlockSrc;
						this.currentMouseOrg = cursorUnlockOrg;
						break;
					// An unlisted tool state leaves the cursor as it was.
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Returns the module owning the tile at a row-major index, or null when the index is off
		/// the design.
		/// </summary>
		Module getModuleOn(int index)
		{
			return this.isInBounds(index) ? tiles[index].owner : null ;
		}
		/// <summary>
		/// Grid-coordinate overload: converts to a row-major index and defers to the index version,
		/// which does the bounds check.
		/// </summary>
		Module getModuleOn(int gridX, int gridY)
		{
			int indexCalc = -1;
			TILE_HELPERS.getTileIndex(gridX, gridY, this.designWidth, out indexCalc);
			return this.getModuleOn(indexCalc);
		}
		/// <summary>
		/// Returns the Module key color if that module is found on the module index
		/// and the same key color which a gridX,gridY coordinate would return
		/// </summary>
		Color getModuleColorOn(int index)
		{
			Color retVal = Color.Transparent;
			Module module = this.getModuleOn(index);
			if (module == null)
			{
				return retVal;
			}
			// The module's first tile holds the index of its key cell. That cell's design color is
			// returned, so every tile of a multi-tile module yields the same key color.
			int keyIndex = module.tiles[0].X;
			if (this.isInBounds(keyIndex))
			{
				// The key index is bounds-checked too; an out-of-range key gives Transparent.
				return this.design[keyIndex];
			}
			return retVal;
		}
		Color getModuleColorOn(int gridX, int gridY)
		{
			int indexCalc = -1;
			TILE_HELPERS.getTileIndex(gridX, gridY, this.designWidth, out indexCalc);
			return this.getModuleColorOn(indexCalc);
		}

		/// <summary>
		/// Eyedropper: selects the brush for the module under a grid cell and returns whether a
		/// pick was made. It returns false off the board, on an empty cell, or in single player
		/// when the color is not unlocked. Conduits of any shape pick the plain T1 or T3 conduit
		/// brush, so drawing continues with the pathing brush.
		/// </summary>
		bool tryPickModuleColorOn(int gridX, int gridY)
		{
			int indexCalc;
			TILE_HELPERS.getTileIndex(gridX, gridY, this.designWidth, out indexCalc);
			// This spot is not on the board it doesn't "have" a module on it
			if (!this.isInBounds(indexCalc))
			{
				return false;
            }
            Color colorOn = this.getModuleColorOn(gridX, gridY);
			if (TILEBAG.isEmptyTileColor(ref colorOn) || colorOn == Color.Transparent)
			{
				return false;
			}
			// Outside single player, any color can be picked; in single player, only unlocked
			// module colors can.
			if ( this.ScreenType != ShipDesignScreenType.SinglePlayer ||
				 allUnlockedMod.Contains(colorOn)			  )
			{
				// The specific conduit piece is replaced by its tier's generic key color before
				// selection.
				if (TILEBAG.isSimpleT1ConduitTileColor(ref colorOn))
				{
					Color keyColor = TILEBAG.getSimpleT1ConduitTileColor();
					this.selectModSelectorByColor(ref keyColor);
					return true;
				}
				else if (TILEBAG.isSimpleT3ConduitTileColor(ref colorOn))
				{
					Color keyColor = TILEBAG.getSimpleT3ConduitTileColor();
					this.selectModSelectorByColor(ref keyColor);
					return true;
				}
				else if (colorOn != TILEBAG.getEmptyTileColor())
				{
					this.selectModSelectorByColor(ref colorOn);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Advances to the next rotation, wrapping at the end of the group and skipping Transparent
		/// slots. In [A, Transparent, C, D] at index 0, the next rotation is C at index 2. If the
		/// rotation reached is not unlocked, the index resets to 0 and brushColor keeps its old
		/// value.
		/// </summary>
		void nextRotation()
		{
			if (rotations != null)
			{
				currentRotation++;
				if (currentRotation >= rotations.Length) currentRotation = 0;
				// Transparent entries are gaps in the rotation group and are stepped over.
				while (rotations[currentRotation] == Color.Transparent)
				{
					currentRotation++;
					if (currentRotation >= rotations.Length) currentRotation = 0;
				}
				if (allUnlockedMod.Contains(rotations[currentRotation]))
				{
					brushColor = rotations[currentRotation];
				}
				else
				{
					// A locked rotation is not applied, and only the index is reset.
					currentRotation = 0;
				}
			}
			else
			{
				// nothing to rotate
			}
		}

		/// <summary>
		/// Mirror of nextRotation going backwards: in [A, Transparent, C, D] from index 2, it skips
		/// index 1 and lands on A at index 0. A locked rotation also resets the index to 0.
		/// </summary>
		void prevRotation()
		{
			if (rotations != null)
			{
				currentRotation--;
				if (currentRotation < 0) currentRotation = rotations.Length - 1;
				while (rotations[currentRotation] == Color.Transparent)
				{
					currentRotation--;
					if (currentRotation < 0) currentRotation = rotations.Length - 1;
				}
				if (allUnlockedMod.Contains(rotations[currentRotation]))
				{
					brushColor = rotations[currentRotation];
				}
				else
				{
					currentRotation = 0;
				}
			}
			else
			{
				// nothing to rotate
			}
		}

		/// <summary>
		/// Lays conduit as the mouse moves from cell to cell. It acts only when the cell changes,
		/// shifting current, oneBehind and twoBehind along. trailLen counts the cells seen so far
		/// (0, 1, or 2 and above), and freshConduit records whether the last cell got a new piece.
		/// Each step can re-pick the piece at the previous cell so it also connects toward the new
		/// one. Flags are passed to smartPickConduit as left, right, up, down.
		/// </summary>
		void placeConduits(bool canplace, int gridX, int gridY)
		{
			Point mousePos = new Point(gridX, gridY);
            // Repeated calls on the same cell do nothing, so holding the mouse still adds no undo
            // steps.
            if (this.current != mousePos)
            {
                // Each new cell adds its own undo step, before any tile changes.
                saveUndoStep();
                // The history shifts by one cell: the old oneBehind becomes twoBehind, and the old
                // current becomes oneBehind.
                twoBehind = oneBehind;
                oneBehind = current;
                current = mousePos;
				switch (trailLen)
				{
					// First cell: a piece open on all four sides is placed if the cell is free,
					// and freshConduit records whether that happened.
					case 0:
						{
							if (canplace)
							{
								placeModTiles(this.smartPickConduit(true, true, true, true), gridX, gridY, true);
								this.freshConduit = true;
							}
							else
							{
								this.freshConduit = false;
							}
						}
						break;
					// Second cell: when the previous cell holds a single-tile conduit, it is
					// re-picked with a connection toward the new cell. The new cell gets a
					// straight piece if free; otherwise an existing single-tile conduit there
					// gains a connection back toward the previous cell.
					case 1:
						{
							// Row-major index of the previous cell; with designWidth 40, the cell
							// (3, 2) is index 83.
							if (this.isInBounds(oneBehind.X + (oneBehind.Y * designWidth)))
							{
								Module oneBehindModule = TILEBAG.getModule(this.design[oneBehind.X + (oneBehind.Y * designWidth)]);
								// Only orthogonal neighbours are handled; a diagonal or longer
								// jump changes no existing piece.
								if (oneBehind.X == current.X)
								{
									if (oneBehind.Y == (current.Y - 1))
									{
										// Only single-tile conduits are re-picked, so multi-tile
										// modules are never overwritten.
										if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Length == 1)
										{
											Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, oneBehindModule.tiles[0].connectRight, oneBehindModule.tiles[0].connectUp, true);
											placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
										}
										// A free cell reached vertically gets a vertical straight
										// (up and down open).
										if (canplace)
										{
											placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
                                            // When the cell is occupied, only an existing
                                            // single-tile conduit is adjusted; other modules are
                                            // left untouched and freshConduit keeps its value.
                                            Module current = this.moduleAt(gridX, gridY);
											if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
											{
                                                Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, true, current.tiles[0].connectDown);
                                                this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                this.freshConduit = false;
                                            }
                                        }
                                    }
                                    if (oneBehind.Y == (current.Y + 1))
									{
										if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
										{
											Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, oneBehindModule.tiles[0].connectRight, true, oneBehindModule.tiles[0].connectDown); 
											placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                        }
                                        if (canplace)
										{
											placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
                                            Module current = this.moduleAt(gridX, gridY);
											if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
											{
                                                Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, current.tiles[0].connectUp, true);
                                                this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                this.freshConduit = false;
                                            }
                                        }
                                    }
                                }
                                // Horizontal steps mirror the vertical ones, using the left and
                                // right flags and a horizontal straight for the new cell.
                                if (oneBehind.Y == current.Y)
                                {
									if (oneBehind.X == (current.X - 1))
									{
										if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
										{
											Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, true, oneBehindModule.tiles[0].connectUp, oneBehindModule.tiles[0].connectDown);
											placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                        }
                                        if (canplace)
										{
											placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
                                            Module current = this.moduleAt(gridX, gridY);
											if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
											{
                                                Color conduitpipe = this.smartPickConduit(true, current.tiles[0].connectRight, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                this.freshConduit = false;
                                            }
                                        }
                                    }
                                    if (oneBehind.X == (current.X + 1))
                                    {
										if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
										{
											Color conduitpipe = this.smartPickConduit(true, oneBehindModule.tiles[0].connectRight, oneBehindModule.tiles[0].connectUp, oneBehindModule.tiles[0].connectDown);
											placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                        }
                                        if (canplace)
										{
											placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
                                            Module current = this.moduleAt(gridX, gridY);
											if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
											{
                                                Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, true, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                this.freshConduit = false;
                                            }
                                        }
                                    }
                                }
                            }
						}
						break;
					// Third cell onward: the path depends on whether the previous cell received a
					// freshly placed piece.
					case 2:
						{
							// The previous cell was not freshly placed, so it is handled like the
							// second-cell case: the previous conduit gains a connection toward the
							// new cell.
							if (!this.freshConduit)
							{
								if (this.isInBounds(oneBehind.X + (oneBehind.Y * designWidth)))
								{
									Module oneBehindModule = TILEBAG.getModule(this.design[oneBehind.X + (oneBehind.Y * designWidth)]);
									if (oneBehind.X == current.X)
									{
										if (oneBehind.Y == (current.Y - 1))
										{
											if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
											{
												Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, oneBehindModule.tiles[0].connectRight, oneBehindModule.tiles[0].connectUp, true);
												placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                            if (canplace)
											{
												placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
												this.freshConduit = true;
											}
											else
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, true, current.tiles[0].connectDown);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                        if (oneBehind.Y == (current.Y + 1))
										{
											if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
											{
												Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, oneBehindModule.tiles[0].connectRight, true, oneBehindModule.tiles[0].connectDown);
												placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
											}
                                            if (canplace)
											{
												placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
												this.freshConduit = true;
											}
											else
											{
												if (this.isInBounds(gridX + (gridY * this.designWidth)))
												{
                                                    Module current = this.moduleAt(gridX, gridY);
													if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
													{
                                                        Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, current.tiles[0].connectUp, true);
                                                        this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                        this.freshConduit = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (oneBehind.Y == current.Y)
                                    {
										if (oneBehind.X == (current.X - 1))
										{
											if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
											{
												Color conduitpipe = this.smartPickConduit(oneBehindModule.tiles[0].connectLeft, true, oneBehindModule.tiles[0].connectUp, oneBehindModule.tiles[0].connectDown);
												placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                            if (canplace)
											{
												placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
												this.freshConduit = true;
											}
											else
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(true, current.tiles[0].connectRight, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                        if (oneBehind.X == (current.X + 1))
										{
											if (oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
											{
												Color conduitpipe = this.smartPickConduit(true, oneBehindModule.tiles[0].connectRight, oneBehindModule.tiles[0].connectUp, oneBehindModule.tiles[0].connectDown);
												placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                            if (canplace)
											{
												placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
												this.freshConduit = true;
											}
											else
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, true, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                    }
                                }
							}
							else
							{
								// Flags recording which side of the current cell the previous cell
								// lies on. Below, they decide the re-picked piece for the previous
								// cell.
								bool connectRight = false, connectLeft = false, connectDown = false, connectUp = false;



								// Places or adjusts the new cell first; the previous cell is
								// rewritten afterwards, once its neighbour exists.
								if (this.oneBehind.X == this.current.X)
								{
									if (this.oneBehind.Y == (this.current.Y - 1))
									{
										connectUp = true;
										if (canplace)
										{
											placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
											if (this.isInBounds(gridX + (gridY * this.designWidth)))
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, true, current.tiles[0].connectDown);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                    }
									if (oneBehind.Y == (current.Y + 1))
									{
										connectDown = true;
										if (canplace)
										{
											placeModTiles(this.smartPickConduit(false, false, true, true), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
											if (this.isInBounds(gridX + (gridY * this.designWidth)))
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(current.tiles[0].connectLeft, current.tiles[0].connectRight, current.tiles[0].connectUp, true);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                    }
                                }
								if (oneBehind.Y == current.Y)
								{
									if (oneBehind.X == (current.X - 1))
									{
										connectLeft = true;
                                        if (canplace)
										{
											placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
											if (this.isInBounds(gridX + (gridY * this.designWidth)))
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color conduitpipe = this.smartPickConduit(true, current.tiles[0].connectRight, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                    this.placeModTiles(conduitpipe, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                    }
                                    if (oneBehind.X == (current.X + 1))
                                    {
										connectRight = true;
                                        if (canplace)
										{
											placeModTiles(this.smartPickConduit(true, true, false, false), gridX, gridY, true);
											this.freshConduit = true;
										}
										else
										{
											if (this.isInBounds(gridX + (gridY * this.designWidth)))
											{
                                                Module current = this.moduleAt(gridX, gridY);
												if (current != null && current.type == ModuleType.conduit && current.tiles.Count() == 1)
												{
                                                    Color current_module_conduit_color = this.smartPickConduit(current.tiles[0].connectLeft, true, current.tiles[0].connectUp, current.tiles[0].connectDown);
                                                    this.placeModTiles(current_module_conduit_color, gridX, gridY, true);
                                                    this.freshConduit = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The fresh previous piece is re-picked from both neighbours: the
                                // direction toward twoBehind is forced open, and the flags set
                                // above supply the direction toward the current cell.
                                if (this.isInBounds(oneBehind.X + (oneBehind.Y * designWidth)))
                                {
                                    Module oneBehindModule = TILEBAG.getModule(this.design[oneBehind.X + (oneBehind.Y * designWidth)]);
                                    if ( oneBehindModule != null && oneBehindModule.type == ModuleType.conduit && oneBehindModule.tiles.Count() == 1)
									{
                                        // Only orthogonal steps from twoBehind are handled; other
                                        // cases leave the previous piece as placed.
                                        if (twoBehind.X == oneBehind.X)
                                        {
                                            if (twoBehind.Y == (oneBehind.Y - 1))
                                            {
                                                Color conduitpipe = this.smartPickConduit(connectRight, connectLeft, true, connectUp);
                                                this.placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                            if (twoBehind.Y == (oneBehind.Y + 1))
                                            {
                                                Color conduitpipe = this.smartPickConduit(connectRight, connectLeft, connectDown, true);
                                                this.placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                        }
                                        if (twoBehind.Y == oneBehind.Y)
                                        {
                                            if (twoBehind.X == (oneBehind.X - 1))
                                            {
                                                Color conduitpipe = this.smartPickConduit(true, connectLeft, connectDown, connectUp);
                                                this.placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                            if (twoBehind.X == (oneBehind.X + 1))
                                            {
                                                Color conduitpipe = this.smartPickConduit(connectRight, true, connectDown, connectUp);
                                                this.placeModTiles(conduitpipe, oneBehind.X, oneBehind.Y, true);
                                            }
                                        }
									}
								}
							}
						}
						break;
                }
                // trailLen stops at 2, so every later cell takes the three-cell path.
                if (this.trailLen < 2)
                {
                    this.trailLen++;
                }
            }
        }

	}
}
