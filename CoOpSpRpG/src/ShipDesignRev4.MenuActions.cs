/*
 * Holds the ship design screen's button and menu callbacks. They cover switching editing tools,
 * exporting the current profile's ship to a flotilla file after a fixed run of simulated time,
 * filling the reactor and beam stat panels for the inspected module, paging through module
 * categories, changing the crew count, collapsing stat sections, rebuilding the context key help,
 * and building the armor and shield tile brushes. The tool handlers share currentToolState,
 * lastToolState and the toolbar button states, and each one ends by calling updateCursor. The
 * brush methods share tileBrushes, currentModuleBrush, mirrorModuleBrush and brushColor, and
 * SetNextTileBrush relies on tileBrushes already being filled, as InitArmorShieldBrushes does.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using QuikGraph;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {

        private void OpenCodex(object sender)
        {
            widgetCodex.Open();
        }

        /// <summary>
        /// Builds a live Ship from the player's profile and simulates it for 30 seconds of game
        /// time before writing it to &lt;cwd&gt;/profiles/&lt;profile name&gt;.flt. The profile
        /// ship and a new battle session are placed in PLAYER.currentShip and PLAYER.currentSession
        /// for the duration. Both are set back to null at the end, and then the session is shut
        /// down and the ship disposed.
        /// </summary>
        private void ExportToFlotilla(object sender)
        {
            // Single player has no flotilla export, so the call only plays the error sound.
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                if (CONFIG.sound && isAudioEnabled) SCREEN_MANAGER.GameSounds[101].play();
                return;
            }
            // An empty or null name would give a file named just ".flt", so such a name is refused
            // with an alert.
            if (PLAYER.profile.name == null || PLAYER.profile.name == "")
            {
                SCREEN_MANAGER.alerts.Enqueue("Invalid profile name");
                if (CONFIG.sound && isAudioEnabled) SCREEN_MANAGER.GameSounds[101].play();
                return;
            }
            Profile testProfile = PLAYER.profile;
            FlotillaCache flotilla = new FlotillaCache();
            // For example, profile name "Ace" gives <current directory>/profiles/Ace.flt.
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), "profiles", PLAYER.profile.name + ".flt");
            flotilla.file = filePath;
            Ship ship = new Ship(testProfile.top, testProfile.bot, testProfile.bump, testProfile.spec, testProfile.emit);
            // Each turret made from the profile gets a back reference to its ship, and null
            // entries are skipped.
            ship.turrets = TURRET_BAG.makeTurrets(testProfile.turrets);
            if (ship.turrets != null) foreach (Turret t in ship.turrets) if (t != null) t.ship = ship;
            // The cosm is built from the ship's top and bottom data plus the profile crew, and the
            // art origin is then aligned to the cosm's center of mass.
            MicroCosm cosm = new MicroCosm(ship, ship.topD, ship.botD, testProfile.crew);
            ship.cosm = cosm;
            ship.artOrigin = cosm.centerOfMass;
            ship.cosm.rearm = true;
            ship.setFaction(7);
            // Rearm is flagged and the faction set before init, so init runs with these values
            // already in place.
            ship.cosm.init();
            // The session has its nav manager removed and is made the player's current session.
            // The ship is made the player's current ship, so the updates below run against them.
            BattleSessionTA session = new BattleSessionTA();
            session.deleteNavManager();
            PLAYER.currentSession = session;
            PLAYER.currentShip = ship;
       
            if (ship.cosm != null)
            {
                ship.cosm.pause = false;
                // Fixed steps of 1/60 s until 30 s are used up, which is about 1800 iterations run
                // synchronously on the calling thread. Each step updates the cosm, its tiles and
                // then the ship, in that order. The cosm is unpaused only for this loop and paused
                // again before saving.
                float time = 30;
                while (time > 0)
                {
                    float dt = 1f / 60f;
                    time -= dt;
                    ship.cosm.update(dt);
                    ship.cosm.updateTiles(dt);
                    ship.mandatoryUpdate(dt,  session);
                }
                ship.cosm.pause = true;
            }

            try
            {
                // Any existing file is deleted first, so the save writes a fresh file. An
                // exception from the delete or the save raises an alert and the error sound. A
                // save that returns false plays nothing and raises no alert.
                if (File.Exists(flotilla.file)) File.Delete(flotilla.file);
                if (flotilla.save(new Ship[] { ship })) if (CONFIG.sound && isAudioEnabled) SCREEN_MANAGER.GameSounds[1].play();
            }
            catch (Exception)
            {
                SCREEN_MANAGER.alerts.Enqueue("Save to .flt failed");
                if (CONFIG.sound && isAudioEnabled) SCREEN_MANAGER.GameSounds[101].play();
            }
            // The globals are cleared before shutDown and Dispose, so nothing is left pointing at
            // the disposed ship.
            PLAYER.currentSession = null;
            PLAYER.currentShip = null;
            session.shutDown();
            ship.Dispose();
        }

        /// <summary>
        /// Puts the editor into the empty tool. Unlike the other tool handlers, it leaves the
        /// module brush, drag selection and unlock button untouched and plays no sound.
        /// </summary>
        private void ToolToNone(object sender)
        {
            // Records the outgoing tool. When the two are already equal, the assignment would
            // change nothing anyway.
            if (lastToolState != currentToolState)
            {
                lastToolState = currentToolState;
            }
            currentToolState = ToolState.empty;
            // Every toolbar button's state is set to false, the button of the chosen tool
            // included.
            inspectButton.state = false;
            multiselectButton.state = false;
            eyedropperButton.state = false;
            shouldDrawConsoleConnections = false;
            updateCursor();
        }

        /// <summary>
        /// Switches to the inspect tool. It drops the current module brush and any drag selection,
        /// and it is the only tool handler that turns on console connection drawing.
        /// </summary>
        private void ToolToInspect(object sender)
        {
            if (lastToolState != currentToolState)
            {
                lastToolState = currentToolState;
            }
            currentToolState = ToolState.inspect;
            inspectButton.state = false;
            multiselectButton.state = false;
            eyedropperButton.state = false;
            // moduleUnlockButton may be null, so it is checked before its state is reset.
            if (moduleUnlockButton != null) moduleUnlockButton.state = false;
            clearSelectedModuleBrush();
            resetDragSelection(true);
            shouldDrawConsoleConnections = true;
            updateCursor();
            // The click sound here is gated only by isAudioEnabled, not by CONFIG.sound.
            if (isAudioEnabled) SCREEN_MANAGER.GameSounds[97].play();
        }

        /// <summary>
        /// Switches to the multiselect tool. Unlike the inspect, eyedropper and unlock handlers it
        /// does not call resetDragSelection, so an existing tile selection survives the switch.
        /// </summary>
        private void ToolToMultiselect(object sender)
        {
            if (lastToolState != currentToolState)
            {
                lastToolState = currentToolState;
            }
            currentToolState = ToolState.multiselect;
            inspectButton.state = false;
            multiselectButton.state = false;
            eyedropperButton.state = false;
            if (moduleUnlockButton != null) moduleUnlockButton.state = false;
            clearSelectedModuleBrush();
            // Highlighting data is refreshed with -1. The highlighting is fully reset only when no
            // module tiles are being inspected, so an inspected module stays highlighted.
            highlightingManager.updateDrawingData(-1);
            if (inspectedModuleTileIndices.Count == 0) highlightingManager.reset();
            shouldDrawConsoleConnections = false;
            updateCursor();
            if (isAudioEnabled) SCREEN_MANAGER.GameSounds[97].play();
        }

        /// <summary>
        /// Switches to the eyedropper tool. It follows the same sequence as multiselect but also
        /// clears the drag selection.
        /// </summary>
        private void ToolToEyedropper(object sender)
        {
            if (lastToolState != currentToolState)
            {
                lastToolState = currentToolState;
            }
            currentToolState = ToolState.eyedropper;
            inspectButton.state = false;
            multiselectButton.state = false;
            eyedropperButton.state = false;
            if (moduleUnlockButton != null) moduleUnlockButton.state = false;
            clearSelectedModuleBrush();
            highlightingManager.updateDrawingData(-1);
            if (inspectedModuleTileIndices.Count == 0) highlightingManager.reset();
            resetDragSelection(true);
            shouldDrawConsoleConnections = false;
            updateCursor();
            if (isAudioEnabled) SCREEN_MANAGER.GameSounds[97].play();
        }
        /// <summary>
        /// Switches to the unlock tool. The reset steps match the eyedropper handler.
        /// </summary>
        private void ToolToUnlock(object sender)
        {
            if (lastToolState != currentToolState)
            {
                lastToolState = currentToolState;
            }
            currentToolState = ToolState.unlock;
            inspectButton.state = false;
            multiselectButton.state = false;
            eyedropperButton.state = false;
            if (moduleUnlockButton != null) moduleUnlockButton.state = false;
            clearSelectedModuleBrush();
            highlightingManager.updateDrawingData(-1);
            if (inspectedModuleTileIndices.Count == 0) highlightingManager.reset();
            resetDragSelection(true);
            shouldDrawConsoleConnections = false;
            updateCursor();
            if (isAudioEnabled) SCREEN_MANAGER.GameSounds[97].play();
        }

        /// <summary>
        /// Stats update callback that fills the reactor panel. It acts only on InspectedModule
        /// updates when the inspected module is a reactor, and returns early in every other case.
        /// </summary>
        private void setReactorStats(StatsType updatedType)
        {
            if (updatedType != StatsType.InspectedModule) return;
            if (statManager.InspectedModule == null) return;
            if (statManager.InspectedModule.type != ModuleType.reactor) return;
            Reactor reactor = (Reactor)statManager.InspectedModule;
            // Total output count, connected plus disconnected. For example, 3 connected and 2
            // disconnected outputs show as "3 / 5" in the outputs label.
            int uu = statManager.reactorStats.ConnectedOutputs.Count() + statManager.reactorStats.DisconnectedOutputs.Count();
            lab_reactorMaximumOutput.setText(reactor.getStat_PreWasteProduction().ToString() + "/s");
            lab_reactorOptimalOutput.setText(reactor.getStat_OptimalOutput().ToString() + "/s");
            lab_reactorMaximumHeatOutput.setText(statManager.reactorStats.HeatOutputAtMaximumOutput.ToString() + "/s");
            lab_reactorOptimalHeatOutput.setText(statManager.reactorStats.HeatOutputAtOptimalOutput.ToString() + "/s");
            // Shown as "<thermal cutoff> / <thermal capacity>".
            lab_reactorThermalCap.setText(reactor.getStat_ThermalCutoffPoint().ToString() + " / " + reactor.getStat_ThermalCapacity().ToString());
            lab_reactorOutputs.setText(statManager.reactorStats.ConnectedOutputs.Count().ToString() + " / " + uu.ToString());
            lab_reactorConnectedHeatDissipation.setText(statManager.reactorStats.ConnectedHeatDissipationPotential.ToString() + "/s");
            lab_reactorConnectedCapacity.setText(statManager.reactorStats.ConnectedPotentialCapacity.ToString());
            // The reactor canvas is repositioned after all the labels are set.
            reactorCanvas.reposition(true);
        }

        /// <summary>
        /// Stats update callback that fills the beam panel. It acts only on InspectedModule updates
        /// when the inspected module is a Console_Access module.
        /// </summary>
        private void setBeamStats(StatsType updatedType)
        {

            if (updatedType != StatsType.InspectedModule) return;
            if (statManager.InspectedModule == null || statManager.InspectedModule.type != ModuleType.Console_Access) return;
            // All five fire type slots are reset to "none", with medium colour and no icon. Slots
            // beyond the current fireTypes count then show as empty instead of keeping text from a
            // module inspected earlier.
            for (int i = 0; i < 5; i++)
            {
                beamTypesLabs[i].setText("none");
                beamTypesLabs[i].baseColor = CONFIG.textColorMedium;
                beamTypesIcos[i].textureBase = null;
            }
            lab_beamDamage.setText(statManager.consoleStats.damageOut.ToString() + " /s");
            // A NaN or infinite energy value is shown as "-" instead of the number.
            if (float.IsNaN(statManager.consoleStats.energyOut) || float.IsInfinity(statManager.consoleStats.energyOut))
            {
                lab_beamCost.setText("-");
            }
            else
            {
                lab_beamCost.setText(statManager.consoleStats.energyOut.ToString() + " /s");
            }
            if (float.IsNaN(statManager.consoleStats.rangeOut) || float.IsInfinity(statManager.consoleStats.rangeOut))
            {
                lab_beamRange.setText("-");
            }
            else
            {
                // Range is rounded to whole metres, for example 1234.6 becomes "1235 m".
                lab_beamRange.setText(Math.Round(statManager.consoleStats.rangeOut).ToString() + " m");
            }
            lab_beamRealigment.setText(statManager.consoleStats.realignmentOut.ToString());
            lab_beamCharge.setText(statManager.consoleStats.chargeOut.ToString() + " s");
            // The intensity word comes from the number of fire types, from 0 ("None") to 5
            // ("Overwhelming"). A count above 5 matches no case and leaves the label's previous
            // text.
            if (statManager.consoleStats.fireTypes != null)
                switch (statManager.consoleStats.fireTypes.Count)
                {
                    case 0:
                        lab_beamIntensity.setText("None");
                        break;
                    case 1:
                        lab_beamIntensity.setText("Low");
                        break;
                    case 2:
                        lab_beamIntensity.setText("Medium");
                        break;
                    case 3:
                        lab_beamIntensity.setText("High");
                        break;
                    case 4:
                        lab_beamIntensity.setText("Very High");
                        break;
                    case 5:
                        lab_beamIntensity.setText("Overwhelming");
                        break;
                }
            // Indexes beamTypesLabs and beamTypesIcos by fire type position, so fireTypes is
            // expected to hold no more entries than those arrays. A fire type matching no case
            // keeps the "none" text but still gets the bright colour.
            if (statManager.consoleStats.fireTypes != null)
                for (int i = 0; i < statManager.consoleStats.fireTypes.Count; i++)
                {
                    switch (statManager.consoleStats.fireTypes[i])
                    {
                        case FireType.big_red:
                            beamTypesLabs[i].setText("Hadron");
                            beamTypesIcos[i].SetImage(null);
                            break;
                        case FireType.cyan_beam:
                            beamTypesLabs[i].setText("Graviton");
                            beamTypesIcos[i].SetImage(SCREEN_MANAGER.GameArt[150]);
                            break;
                        case FireType.laser:
                            beamTypesLabs[i].setText("Photon");
                            beamTypesIcos[i].SetImage(SCREEN_MANAGER.GameArt[148]);
                            break;
                        case FireType.quark:
                            beamTypesLabs[i].setText("Quark");
                            beamTypesIcos[i].SetImage(SCREEN_MANAGER.GameArt[153]);
                            break;
                        case FireType.ion:
                            beamTypesLabs[i].setText("Ion");
                            beamTypesIcos[i].SetImage(SCREEN_MANAGER.GameArt[189]);
                            break;
                    }
                    beamTypesLabs[i].baseColor = CONFIG.textBrightColor;
                }
            // Both effect rows are blanked first, so a console with no domContAid or domContBid
            // shows empty rows.
            lab_beamEffectA.setText("");
            tex_beamEffectA.SetText("");
            lab_beamEffectB.setText("");
            tex_beamEffectB.SetText("");
            if (statManager.consoleStats.domContAid != null) setBeamEffects(statManager.consoleStats.domContAid.effect, lab_beamEffectA, tex_beamEffectA);
            if (statManager.consoleStats.domContBid != null) setBeamEffects(statManager.consoleStats.domContBid.effect, lab_beamEffectB, tex_beamEffectB);
        }

        /// <summary>
        /// Writes the name and description of one beam effect into the given label and text box.
        /// Leeching, distrupting, charging and any unlisted effect leave both fields unchanged,
        /// which after setBeamStats's clearing means empty.
        /// </summary>
        private void setBeamEffects(BeamEffect effect, Label nameLabel, TextBoxStatic descriptionField)
        {
            switch (effect)
            {
                case BeamEffect.lightning:
                    nameLabel.setText("Lightning");
                    descriptionField.SetText("Random lightning arcs causing damage and disturpting energy system of affected modules");
                    break;
                case BeamEffect.shattered:
                    nameLabel.setText("Shattered");
                    descriptionField.SetText("Beam generates additional particle clusters");
                    break;
                case BeamEffect.graviton:
                    nameLabel.setText("Graviton");
                    descriptionField.SetText("Adds mass to affected target, decrease speed and manevourability");
                    break;
                case BeamEffect.volatil:
                    nameLabel.setText("Volatile");
                    descriptionField.SetText("Randomly creates devastating pulse, interacting with other effects");
                    break;
                case BeamEffect.volatileLightning:
                    nameLabel.setText("Volatile Arcs");
                    descriptionField.SetText("Randomly creates devastating lightning arc, often penetrating target's hull");
                    break;
                case BeamEffect.leeching:
                case BeamEffect.distrupting:
                case BeamEffect.charging:
                default:
                    break;
            }
        }

        /// <summary>
        /// Category button handler. It sets the category key, rebuilds modMenu from categories[key]
        /// at the current screen height, and shows the page as pageNumber+1 over the page count,
        /// for example "1/3" for the first of three pages. The sound plays without the
        /// isAudioEnabled check used elsewhere.
        /// </summary>
        private void actionDefense(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Defense";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        /// <summary>
        /// The offense button maps to the "Weapons" category key.
        /// </summary>
        private void actionOffense(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Weapons";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
            
        }

        /// <summary>
        /// The hallways button maps to the "Rooms" category key.
        /// </summary>
        private void actionHallways(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Rooms";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        private void actionEngines(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Engines";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        private void actionUtility(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Utility";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        private void actionStructure(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Structure";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        private void actionPower(GuiElement sender)
        {
            SCREEN_MANAGER.GameSounds[1].play();
            currentCategory = "Power";
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        /// <summary>
        /// Page turning is left to modMenu, and the label is refreshed from whatever page it
        /// reports afterwards.
        /// </summary>
        private void nextPageAction(GuiElement sender)
        {
            modMenu.nextPage(loadQueue);
            pageText = (modMenu.pageNumber + 1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        private void prevPageAction(GuiElement sender)
        {
            modMenu.prevPage(loadQueue);
            pageText = (modMenu.pageNumber+1).ToString() + "/" + modMenu.pages.Count.ToString();
            pageLabel.setText(pageText);
        }

        /// <summary>
        /// Keeps numCrew within 0 to 128 inclusive. In single player the count still changes, but
        /// the label shows "NA".
        /// </summary>
        private void addCrew(GuiElement sender)
        {
            if (numCrew < 128)
            {
                numCrew++;
                if (ScreenType == ShipDesignScreenType.SinglePlayer)
                {
                    lab_crew.setText("NA");
                }
                else
                {
                    lab_crew.setText(numCrew.ToString());
                }
            }
        }

        /// <summary>
        /// Refuses to go below zero. Labelling follows the same single-player rule as addCrew.
        /// </summary>
        private void removeCrew(GuiElement sender)
        {
            if (numCrew > 0)
            {
                numCrew--;
                if (ScreenType == ShipDesignScreenType.SinglePlayer)
                {
                    lab_crew.setText("NA");
                }
                else
                {
                    lab_crew.setText(numCrew.ToString());
                }
            }
        }

        /// <summary>
        /// A set sender state collapses the section and a cleared one shows it. The beam canvas
        /// fades while the reactor canvas below switches without a fade.
        /// </summary>
        private void rollStatsBeams(GuiElement sender)
        {
            beamCanvas.setVisibilityFade(1, !sender.state);
            beamCanvas.reposition(true);
        }

        private void rollStatsReactor(GuiElement sender)
        {
            reactorCanvas.setVisibility(1, !sender.state);
            reactorCanvas.reposition(true);
        }

        /// <summary>
        /// Stat section toggles hide their canvas while the sender's state is set, then reposition
        /// statsMenu.
        /// </summary>
        private void rollResources(GuiElement sender)
        {
            stat_resource_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        private void rollGeneral(GuiElement sender)
        {
            stat_gen_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        private void rollReactors(GuiElement sender)
        {
            stat_reactor_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        private void rollShields(GuiElement sender)
        {
            stat_shield_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        private void rollEngines(GuiElement sender)
        {
            stat_engines_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        private void rollSensors(GuiElement sender)
        {
            stat_sensors_can.setVisibilityFadeSelf(!sender.state);
            statsMenu.reposition(false);
        }

        /// <summary>
        /// Only single player with a core nodes label shows the count. Any exception while reading
        /// CHARACTER_DATA.coreNodes shows "N/A" instead.
        /// </summary>
        private void updateCoreNodesCount()
        {
            if (ScreenType == ShipDesignScreenType.SinglePlayer && lab_coreNodes != null)
            {
                try
                {
                    lab_coreNodes.setText(CHARACTER_DATA.coreNodes.ToString());
                }
                catch (Exception)
                {
                    lab_coreNodes.setText("N/A");
                }
            }
        }

        /// <summary>
        /// Rebuilds the two key help lists as alternating key and description strings, with
        /// trailing spaces padding between pairs, then hands them to buildContextHelpRendering. The
        /// second list always starts with the X symmetry entry, and multiselect adds the copy,
        /// paste and cut keys.
        /// </summary>
        private void updateContextControlsHelp()
        {
            contextControlsFirst.Clear();
            contextControlsSecond.Clear();
            contextControlsSecond.Add("X: ");
            contextControlsSecond.Add("toggle symmetry mode   ");
            switch (currentToolState)
            {
                case ToolState.inspect:
                    contextControlsFirst.Add("SPACEBAR: ");
                    // "Holding something" means a module brush is set or brushColor is not
                    // transparent. That one test picks between the placement help and the plain
                    // tool help.
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        contextControlsFirst.Add("clear selected module   ");
                    }
                    else
                    {
                        contextControlsFirst.Add("select hovered module   ");
                    }
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        contextControlsFirst.Add("LMB: ");
                        contextControlsFirst.Add("place module(s)   ");
                        contextControlsFirst.Add("RMB: ");
                        contextControlsFirst.Add("delete hovered module   ");
                        contextControlsFirst.Add("shift + RMB: ");
                        contextControlsFirst.Add("clear under module   ");
                        // Tile brush sizing applies to module brushes and armor or shield colours.
                        // A non-armor, non-shield colour with no brush falls to the rotate text.
                        // For example, a picked module colour with currentModuleBrush null gives
                        // "Q/E: rotate module".
                        if (currentModuleBrush != null || isArmorShieldBrushCurrent())
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("change tile brush size");
                        }
                        else if (currentModuleBrush == null)
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("rotate module");
                        }
                    }
                    else
                    {
                        contextControlsFirst.Add("LMB: ");
                        contextControlsFirst.Add("inspect module    ");
                        contextControlsFirst.Add("RMB: ");
                        contextControlsFirst.Add("delete hovered module   ");
                    }
                    break;
                case ToolState.multiselect:
                    contextControlsFirst.Add("SPACEBAR: ");
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        contextControlsFirst.Add("clear selected module   ");
                    }
                    else
                    {
                        contextControlsFirst.Add("select hovered module   ");
                    }
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        contextControlsFirst.Add("LMB: ");
                        contextControlsFirst.Add("place module(s)   ");
                        contextControlsFirst.Add("RMB: ");
                        contextControlsFirst.Add("delete hovered module   ");
                        contextControlsFirst.Add("shift + RMB: ");
                        contextControlsFirst.Add("clear under module   ");
                        if (currentModuleBrush != null || isArmorShieldBrushCurrent())
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("change tile brush size");
                        }
                        else if (currentModuleBrush == null)
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("rotate module");
                        }

                    }
                    else
                    {
                        contextControlsFirst.Add("LMB: ");
                        contextControlsFirst.Add("select tiles    ");
                        contextControlsFirst.Add("Shift + LMB: ");
                        contextControlsFirst.Add("add to selection    ");
                        contextControlsFirst.Add("Alt + LMB: ");
                        contextControlsFirst.Add("remove from selection    ");
                        contextControlsFirst.Add("RMB: ");
                        // RMB deselects when tiles are already selected and otherwise deletes the
                        // hovered module.
                        if (selectedIndices.Count > 0)
                        {
                            contextControlsFirst.Add("deselect tiles   ");
                        }
                        else
                        {
                            contextControlsFirst.Add("delete hovered module   ");
                        }
                    }
                    contextControlsSecond.Add("Ctrl+C: ");
                    contextControlsSecond.Add("copy selection   ");
                    contextControlsSecond.Add("Ctrl+V: ");
                    contextControlsSecond.Add("paste selection   ");
                    contextControlsSecond.Add("Ctrl+X: ");
                    contextControlsSecond.Add("cut selection   ");
                    break;
                case ToolState.eyedropper:
                    contextControlsFirst.Add("SPACEBAR: ");
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        contextControlsFirst.Add("clear selected module   ");
                    }
                    else
                    {
                        contextControlsFirst.Add("select hovered module   ");
                    }
                    // In the eyedropper, LMB and RMB help is always listed, and Q/E help only when
                    // something is held.
                    contextControlsFirst.Add("LMB: ");
                    contextControlsFirst.Add("select hovered module   ");
                    contextControlsFirst.Add("RMB: ");
                    contextControlsFirst.Add("delete hovered module   ");
                    if (currentModuleBrush != null || brushColor != Color.Transparent)
                    {
                        if (currentModuleBrush != null || isArmorShieldBrushCurrent())
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("change tile brush size");
                        }
                        else if (currentModuleBrush == null)
                        {
                            contextControlsFirst.Add("Q/E: ");
                            contextControlsFirst.Add("rotate module");
                        }
                    }
                    break;
                // The unlock tool's help text is fixed and does not depend on the brush.
                case ToolState.unlock:
                    contextControlsFirst.Add("SPACEBAR: ");
                    contextControlsFirst.Add("switch to inspect tool   ");
                    contextControlsFirst.Add("LMB: ");
                    contextControlsFirst.Add("unlock hovered module   ");
                    break;
                case ToolState.empty:
                    break;
                default:
                    break;
            }
            buildContextHelpRendering();
        }

        /// <summary>
        /// Rebuilds tileBrushes only when brushColor is an armor or shield colour, and otherwise
        /// leaves the list empty. The result, in order, is a 2x2 square (4 tiles), a plus (5), a
        /// 4x4 square with the corners cut (12) and a 5x5 diamond (13).
        /// </summary>
        private void InitArmorShieldBrushes()
        {
            tileBrushes.Clear();
            if (TILEBAG.isAnyArmorTileColor(ref brushColor) || TILEBAG.isShieldTileColor(ref brushColor))
            {
                int index = 0;
                // Sizes 2, 3 and 5 become diamonds by Manhattan distance from the centre, and size
                // 4 is skipped here.
                for (int r = 2; r <= 5; r++)
                {
                    if (r != 4)
                    {
                        ModuleBrush brush = new ModuleBrush(designWidth);
                        int center_x = r / 2;
                        int center_y = r / 2;
                        // Even sizes shift the centre back by one. For r=2 the centre becomes
                        // (0,0) with max 2, so all four cells are within reach and the brush is a
                        // full square.
                        if (r % 2 == 0) { center_x--; center_y--; }
                        int max = 0;
                        // r=3 has centre (1,1) and max 1, giving a 5-tile plus. r=5 has centre
                        // (2,2) and max 2, giving a 13-tile diamond.
                        if (r == 3) max = 1;
                        if (r == 5 || r == 2) max = 2;
                        for (int x = 0; x < r; x++)
                        {
                            for (int y = 0; y < r; y++)
                            {
                                if (Math.Abs(center_x - x) + Math.Abs(center_y - y) <= max)
                                {
                                    // Each covered cell becomes a flat tile index for designWidth.
                                    // That index keys both the colour cache and the placement
                                    // cache, which is set to false.
                                    TILE_HELPERS.getTileIndex(x, y, designWidth, out index);
                                    brush.ColorCache.Add(index, brushColor);
                                    brush.PlacementCache.Add(index, false);
                                }
                            }
                        }
                        brush.RecalcExtents();
                        tileBrushes.Add(brush);
                    }
                }
                ModuleBrush donut = new ModuleBrush(designWidth);
                // A cell is kept when either coordinate is 1 or 2, so only the four corners of the
                // 4x4 are dropped, leaving 12 tiles.
                for (int x = 0; x < 4; x++)
                {
                    for (int y = 0; y < 4; y++)
                    {
                        if ((x > 0 && x < 3) || (y > 0 && y < 3))
                        {
                            TILE_HELPERS.getTileIndex(x, y, designWidth, out index);
                            donut.ColorCache.Add(index, brushColor);
                            donut.PlacementCache.Add(index, false);
                        }
                    }
                }
                donut.RecalcExtents();
                // Inserted at position 2 so the list stays ordered by tile count.
                tileBrushes.Insert(2, donut);
            }
        }

        /// <summary>
        /// Q/E step up through the tile brushes. While brushColor is still an armor or shield
        /// colour, it jumps to the smallest brush, which needs tileBrushes to be non-empty.
        /// Otherwise it moves one brush up and stays put at the last one.
        /// </summary>
        private void SetNextTileBrush()
        {
            if (TILEBAG.isAnyArmorTileColor(ref brushColor) || TILEBAG.isShieldTileColor(ref brushColor))
            {
                clearSelectedModuleBrush();
                currentModuleBrush = tileBrushes[0];
                mirrorModuleBrush = currentModuleBrush.Mirror(this);
            }
            else
            {
                // If the current brush is not in the list, FindIndex gives -1, so index + 1
                // selects the first brush.
                int index = tileBrushes.FindIndex(x => x == currentModuleBrush);
                if (index + 1 < tileBrushes.Count)
                {
                    currentModuleBrush = tileBrushes[index + 1];
                    // The mirror brush is recomputed each time the brush changes.
                    mirrorModuleBrush = currentModuleBrush.Mirror(this);
                }
            }
            updateCursor();
        }

        /// <summary>
        /// Q/E step down through the tile brushes, only when brushColor is not an armor or shield
        /// colour. From the smallest brush it returns to a single-module pick by the brush's first
        /// valid colour, and a transparent first colour leaves everything as is.
        /// </summary>
        private void SetPreviousTileBrush()
        {
            if (!TILEBAG.isAnyArmorTileColor(ref brushColor) && !TILEBAG.isShieldTileColor(ref brushColor))
            {
                int index = tileBrushes.FindIndex(x => x == currentModuleBrush);
                if (index == 0)
                {
                    Color c = currentModuleBrush.GetFirstValidColor();
                    if (c != Color.Transparent)
                    {
                        clearSelectedModuleBrush();
                        pickModuleByColor(ref c);
                    }
                }
                else if (index - 1 < tileBrushes.Count)
                {
                    // Moves one brush down and recomputes its mirror.
                    currentModuleBrush = tileBrushes[index - 1];
                    mirrorModuleBrush = currentModuleBrush.Mirror(this);
                }
            }
            updateCursor();
        }

        /// <summary>
        /// True for an armor or shield colour, or when the current brush is one of the tile
        /// brushes.
        /// </summary>
        private bool isArmorShieldBrushCurrent()
        {
            return TILEBAG.isAnyArmorTileColor(ref brushColor) || TILEBAG.isShieldTileColor(ref brushColor) || isTileBrushCurrent();
        }

        /// <summary>
        /// Compares by reference. With currentModuleBrush null, this is true only if tileBrushes
        /// holds a null entry.
        /// </summary>
        private bool isTileBrushCurrent()
        {
            return tileBrushes.Find(x => x == currentModuleBrush) != null;
        }
    }
}
