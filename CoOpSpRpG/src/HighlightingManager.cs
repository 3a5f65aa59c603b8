/*
 * Works out which parts of a ship's power network to highlight by reading the connection maps held
 * by the PowerManager. It sorts reactors, circuits, radiators and power users into connected and
 * disconnected sets. In hover mode, updateDrawingData inspects the tile index under the cursor and
 * fills the sets for whatever it finds there; in highlight-all mode, highlightAll builds them from
 * every reactor at once. Both paths end in UpdatePoweredModules, which flattens the sets into
 * PoweredModules and UnpoweredModules. Callers flag network changes with MarkDirty and then call
 * updateHighlights, which rebuilds the sets in the current mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
	public class HighlightingManager
	{
		PowerManager powerManager;

		/// <summary>
		/// Reactors in the current highlight; in hover mode this also holds reactors traced back
		/// from a hovered circuit, radiator or power user.
		/// </summary>
		public HashSet<Reactor> Reactors;

		/// <summary>
		/// Elements traced to at least one reactor; these, together with Reactors, feed
		/// PoweredModules.
		/// </summary>
		public HashSet<PowerCircuit> ConnectedCircuits;
		public HashSet<PowerUser> ConnectedPowerUsers;
		public HashSet<Radiator> ConnectedRadiators;

		/// <summary>
		/// Elements reached while tracing that no reactor feeds; they feed UnpoweredModules.
		/// </summary>
		public HashSet<PowerCircuit> DisconnectedCircuits;
		public HashSet<PowerUser> DisconnectedPowerUsers;
		public HashSet<Radiator> DisconnectedRadiators;

		public HashSet<Module> PoweredModules;
		public HashSet<Module> UnpoweredModules;

		/// <summary>
		/// Tile index last passed to updateDrawingData, or -1 when nothing is hovered; it is stored
		/// even in highlight-all mode so that leaving that mode can rebuild the hover view.
		/// </summary>
		int HoveredIndex;

		bool ShouldHighlightAll;
		/// <summary>
		/// Set by MarkDirty and cleared only when a rebuild gets past its guards and clears the
		/// sets.
		/// </summary>
		bool IsDirty;

		public HighlightingManager(PowerManager pm)
		{
			this.powerManager = pm;
			this.ShouldHighlightAll = false;
			// reset allocates every set, so it has to run before any other member touches them.
			reset();
		}

		public void reset()
		{
			Reactors = new HashSet<Reactor>();

			ConnectedCircuits = new HashSet<PowerCircuit>();
			ConnectedPowerUsers = new HashSet<PowerUser>();
			ConnectedRadiators= new HashSet<Radiator>();

			DisconnectedCircuits= new HashSet<PowerCircuit>();
			DisconnectedPowerUsers= new HashSet<PowerUser>();
			DisconnectedRadiators= new HashSet<Radiator>();

			PoweredModules = new HashSet<Module>();
			UnpoweredModules = new HashSet<Module>();

			HoveredIndex = -1;
			IsDirty = false;
		}

		/// <summary>
		/// Returns false when no tile is hovered, even in highlight-all mode, or when all seven
		/// element sets are empty, as after hovering a tile that holds nothing in the network; the
		/// two module sets are not checked.
		/// </summary>
		public bool isHighlighting()
		{
			if (HoveredIndex < 0)
				return false;

			if (Reactors.Count == 0 &&
				ConnectedRadiators.Count == 0 &&
				DisconnectedRadiators.Count == 0 &&
				ConnectedPowerUsers.Count == 0 &&
				DisconnectedPowerUsers.Count == 0 &&
				ConnectedCircuits.Count == 0 &&
				DisconnectedCircuits.Count == 0)
				return false;

			return true;
		}

		internal void MarkDirty()
		{
			IsDirty = true;
		}

		internal void updateHighlights()
		{
			if (!IsDirty)
				return;

			if (ShouldHighlightAll)
			{
				highlightAll();
			}
			else
			{
				// Clearing HoveredIndex first defeats the same-index guard in updateDrawingData,
				// so the old hover is traced again against the changed network; when nothing was
				// hovered, the old index is -1, no rebuild runs and IsDirty stays set.
				int oldIndex = HoveredIndex;
				HoveredIndex = -1;
				updateDrawingData(-1);
				updateDrawingData(oldIndex);
			}
		}

		internal void SetHighlightMode(bool shouldHighlightAll)
		{
			bool oldValue = ShouldHighlightAll;
			ShouldHighlightAll = shouldHighlightAll;

			if (shouldHighlightAll != oldValue)
			{
				if (shouldHighlightAll)
				{
					highlightAll();
				}
				else
				{
					// Leaving highlight-all mode replays the hover index stored while in it;
					// updateDrawingData now passes its mode check and rebuilds the hover view.
					int oldIndex = HoveredIndex;
					HoveredIndex = -1;
					updateDrawingData(oldIndex);
				}
			}
		}

		/// <summary>
		/// Builds the union of every reactor's network. The sets accumulate across reactors, so
		/// each pass rescans all circuits gathered so far and matches direct users against all
		/// reactors added so far; null reactors are skipped.
		/// </summary>
		private void highlightAll()
		{
			Reactors.Clear();

			ConnectedCircuits.Clear();
			ConnectedPowerUsers.Clear();
			ConnectedRadiators.Clear();

			DisconnectedCircuits.Clear();
			DisconnectedPowerUsers.Clear();
			DisconnectedRadiators.Clear();

			PoweredModules.Clear();
			UnpoweredModules.Clear();

			IsDirty = false;

			foreach (var reactor in powerManager.Reactors)
			{
				if (reactor == null)
					continue;

				this.Reactors.Add(reactor);

				if (powerManager.ReactorConnections.ContainsKey(reactor))
				{
					foreach (var circuit in powerManager.ReactorConnections[reactor])
					{
						this.ConnectedCircuits.Add(circuit);
					}
				}

				foreach (var rad in powerManager.Radiators_DirectConnections.Keys)
				{
					if (powerManager.Radiators_DirectConnections[rad].Contains(reactor))
					{
						this.ConnectedRadiators.Add(rad);
					}
				}

				foreach (var circuit in this.ConnectedCircuits)
				{
					foreach (var rad in powerManager.Radiators_CircuitConnections.Keys)
					{
						if (powerManager.Radiators_CircuitConnections[rad].Contains(circuit))
						{
							this.ConnectedRadiators.Add(rad);
						}
					}
				}

				foreach (var user in powerManager.PowerUsers_CircuitConnections.Keys)
				{
					//Has connection to a circuit
					if (powerManager.PowerUsers_CircuitConnections[user].Overlaps(this.ConnectedCircuits))
					{
						this.ConnectedPowerUsers.Add(user);
					}
				}

				foreach (var user in powerManager.PowerUsers_DirectConnections.Keys)
				{
					//Has connection to a reactor
					if (powerManager.PowerUsers_DirectConnections[user].Overlaps(this.Reactors))
					{
						this.ConnectedPowerUsers.Add(user);
					}
				}

			}

			// Once every reactor is traced, any circuit, radiator or power user that was not
			// reached is marked disconnected; with no reactors, everything ends up disconnected.
			foreach (var circuit in powerManager.Circuits)
			{
				if (!this.ConnectedCircuits.Contains(circuit))
					this.DisconnectedCircuits.Add(circuit);
			}
			foreach (var rad in powerManager.Radiators)
			{
				if (!this.ConnectedRadiators.Contains(rad))
					this.DisconnectedRadiators.Add(rad);
			}
			foreach (var user in powerManager.PowerUsers)
			{
				if (!this.ConnectedPowerUsers.Contains(user))
					this.DisconnectedPowerUsers.Add(user);
			}

			UpdatePoweredModules();
		}

		/// <summary>
		/// Rebuilds the sets for the thing on the hovered tile, trying a reactor, then a circuit,
		/// then a radiator, then a power user, and stopping at the first match. A repeated index
		/// returns at once, and in highlight-all mode only the index is stored.
		/// </summary>
		internal void updateDrawingData(int hoveredIndex)
		{
			if (hoveredIndex == HoveredIndex)
				return;

			this.HoveredIndex = hoveredIndex;
			
			if (ShouldHighlightAll)
				return;
			
			Reactors.Clear();

			ConnectedCircuits.Clear();
			ConnectedPowerUsers.Clear();
			ConnectedRadiators.Clear();

			DisconnectedCircuits.Clear();
			DisconnectedPowerUsers.Clear();
			DisconnectedRadiators.Clear();

			PoweredModules.Clear();
			UnpoweredModules.Clear();

			IsDirty = false;

			// The sets are already cleared, so a negative index, or a tile holding none of the
			// four kinds, leaves nothing highlighted.
			if (hoveredIndex < 0)
				return;

			Reactor reactor = null;
			if (powerManager.ReactorMap.ContainsKey(hoveredIndex))
				reactor = powerManager.ReactorMap[hoveredIndex];

			if (reactor != null)
			{
				// The hovered reactor's own network: its circuits, the radiators wired to it or to
				// those circuits, and the users wired to those circuits or to the reactor.
				this.Reactors.Add(reactor);

				if (powerManager.ReactorConnections.ContainsKey(reactor))
				{
					foreach (var circuit in powerManager.ReactorConnections[reactor])
					{
						this.ConnectedCircuits.Add(circuit);
					}
				}

				foreach (var rad in powerManager.Radiators_DirectConnections.Keys)
				{
					if (powerManager.Radiators_DirectConnections[rad].Contains(reactor))
					{
						this.ConnectedRadiators.Add(rad);
					}
				}

				foreach (var circuit in this.ConnectedCircuits)
				{
					foreach (var rad in powerManager.Radiators_CircuitConnections.Keys)
					{
						if (powerManager.Radiators_CircuitConnections[rad].Contains(circuit))
						{
							this.ConnectedRadiators.Add(rad);
						}
					}
				}

				foreach (var user in powerManager.PowerUsers_CircuitConnections.Keys)
				{
					//Has connection to a circuit
					if(powerManager.PowerUsers_CircuitConnections[user].Overlaps(this.ConnectedCircuits))
					{
						this.ConnectedPowerUsers.Add(user);
					}
				}

				foreach (var user in powerManager.PowerUsers_DirectConnections.Keys)
				{
					//Has connection to a reactor
					if(powerManager.PowerUsers_DirectConnections[user].Overlaps(this.Reactors))
					{
						this.ConnectedPowerUsers.Add(user);
					}
				}

				UpdatePoweredModules();
				return;
			}

			PowerCircuit circuit2 = null; 
			foreach(var circuit in powerManager.Circuits)
			{
				if(circuit.isOnTile(hoveredIndex))
				{
					circuit2 = circuit;
					break;
				}
			}
			if(circuit2 != null)
			{
				// Any reactor listing this circuit makes it connected and joins Reactors; the
				// break leaves only the inner loop, so every feeding reactor is still collected.
				foreach (var reactorConn in powerManager.ReactorConnections.Keys)
					foreach (var circuitConn in powerManager.ReactorConnections[reactorConn])
						if (circuitConn == circuit2)
						{
							this.ConnectedCircuits.Add(circuit2);
							this.Reactors.Add(reactorConn);
							break;
						}

				var connected = this.ConnectedCircuits.Contains(circuit2);
				if(connected == false)
					this.DisconnectedCircuits.Add(circuit2);

				foreach(var rad in powerManager.Radiators_CircuitConnections.Keys)
				{
					if(powerManager.Radiators_CircuitConnections[rad].Contains(circuit2))
					{
						// A radiator on a disconnected circuit can still be powered another way.
						// If it has a direct-connection entry, any reactor in it counts; only when
						// it has no such entry are its other circuits checked for a feeding
						// reactor.
						if(!connected)
						{
							bool radConnected = false;

							if(powerManager.Radiators_DirectConnections.ContainsKey(rad))
							{
								if(powerManager.Radiators_DirectConnections[rad].Count() > 0)
								{
									this.ConnectedRadiators.Add(rad);
									radConnected = true;
								}
							}
							else
							{
								foreach(var con in powerManager.Radiators_CircuitConnections[rad])
								{
									foreach(var reac in powerManager.ReactorConnections.Keys)
									{
										if(powerManager.ReactorConnections[reac].Contains(con))
										{
											this.ConnectedRadiators.Add(rad);
											radConnected = true;
										}

										if(radConnected)
											break;
									}
									if(radConnected)
										break;
								}
							}
							if(!radConnected)
								this.DisconnectedRadiators.Add(rad);
						}
						else
							this.ConnectedRadiators.Add(rad);
					}
				}
				foreach(var user in powerManager.PowerUsers_CircuitConnections.Keys)
				{
					if(powerManager.PowerUsers_CircuitConnections[user].Contains(circuit2))
					{
						// Same test as for radiators: a user on a disconnected circuit counts as
						// connected through a direct reactor link or, lacking a direct entry,
						// through another circuit that a reactor feeds.
						if(!connected)
						{
							bool userConnected = false;

							if(powerManager.PowerUsers_DirectConnections.ContainsKey(user))
							{
								if(powerManager.PowerUsers_DirectConnections[user].Count() > 0)
								{
									this.ConnectedPowerUsers.Add(user);
									userConnected = true;
								}
							}
							else
							{
								foreach(var con in powerManager.PowerUsers_CircuitConnections[user])
								{
									foreach(var reac in powerManager.ReactorConnections.Keys)
									{
										if(powerManager.ReactorConnections[reac].Contains(con))
										{
											this.ConnectedPowerUsers.Add(user);
											userConnected = true;
										}

										if(userConnected)
											break;
									}
									if(userConnected)
										break;
								}
							}
							if(!userConnected)
								this.DisconnectedPowerUsers.Add(user);
						}
						else
							this.ConnectedPowerUsers.Add(user);

					}
				}

				UpdatePoweredModules();
				return;
			}

			var isRad = false;
			Radiator radiator = null;
			// A radiator is matched by comparing the X of each of its tiles with the hovered
			// index.
			foreach (var rad in powerManager.Radiators)
			{
				foreach (var t in rad.tiles)
				{
					if (t.X == hoveredIndex)
					{
						isRad = true;
						radiator = rad;
						break;
					}
				}
				if(isRad)
					break;
			}
			if(radiator != null)
			{
				bool isConnected = false;

				// Having a direct-connection entry counts as connected and adds all of that
				// entry's reactors.
				if(powerManager.Radiators_DirectConnections.ContainsKey(radiator))
				{
					this.Reactors.UnionWith(powerManager.Radiators_DirectConnections[radiator]);
					isConnected = true;
				}
				if(powerManager.Radiators_CircuitConnections.ContainsKey(radiator))
				{
					// Each of the radiator's circuits starts out disconnected and moves to
					// connected once some reactor lists it; one such circuit makes the radiator
					// connected.
					foreach(var circuit in powerManager.Radiators_CircuitConnections[radiator])
					{
						this.DisconnectedCircuits.Add(circuit);
						foreach(var reac in powerManager.ReactorConnections.Keys)
						{
							if(powerManager.ReactorConnections[reac].Contains(circuit))
							{
								this.DisconnectedCircuits.Remove(circuit);
								this.ConnectedCircuits.Add(circuit);
								isConnected = true;
							}
						}
					}
				}

				if(isConnected)
					this.ConnectedRadiators.Add(radiator);
				else
					this.DisconnectedRadiators.Add(radiator);



				// Adds every reactor that feeds any connected circuit, so the highlight shows
				// where the power comes from.
				foreach (var reac in powerManager.ReactorConnections.Keys)
				{
					foreach (var circuit in powerManager.ReactorConnections[reac])
					{
						if (ConnectedCircuits.Contains(circuit))
						{
							this.Reactors.Add(reac);
							break;
						}
					}
				}

				UpdatePoweredModules();
				return;
			}

			// Power users are looked up by tile in PowerUserMap and then traced the same way as a
			// radiator.
			PowerUser user2 = null;
			if (powerManager.PowerUserMap.ContainsKey(hoveredIndex))
				user2 = powerManager.PowerUserMap[hoveredIndex];

			if (user2 != null)
			{
				bool isConnected = false;

				if (powerManager.PowerUsers_DirectConnections.ContainsKey(user2))
				{
					this.Reactors.UnionWith(powerManager.PowerUsers_DirectConnections[user2]);
					isConnected = true;
				}
				if (powerManager.PowerUsers_CircuitConnections.ContainsKey(user2))
				{
					foreach (var circuit in powerManager.PowerUsers_CircuitConnections[user2])
					{
						this.DisconnectedCircuits.Add(circuit);
						foreach (var reac in powerManager.ReactorConnections.Keys)
						{
							if (powerManager.ReactorConnections[reac].Contains(circuit))
							{
								this.DisconnectedCircuits.Remove(circuit);
								this.ConnectedCircuits.Add(circuit);
								isConnected = true;
							}
						}
					}
				}

				if (isConnected)
					this.ConnectedPowerUsers.Add(user2);
				else
					this.DisconnectedPowerUsers.Add(user2);



				foreach (var reac in powerManager.ReactorConnections.Keys)
				{
					foreach (var circuit in powerManager.ReactorConnections[reac])
					{
						if (ConnectedCircuits.Contains(circuit))
						{
							this.Reactors.Add(reac);
							break;
						}
					}
				}

				UpdatePoweredModules();
				return;
			}
		}

		/// <summary>
		/// Reactors, connected radiators and connected users are modules themselves and go straight
		/// into PoweredModules; circuits contribute all of their modules, with disconnected
		/// circuits' modules going to UnpoweredModules.
		/// </summary>
		private void UpdatePoweredModules()
		{
			PoweredModules.Clear();
			UnpoweredModules.Clear();

			foreach(var reactor in this.Reactors)
			{
				this.PoweredModules.Add(reactor);
			}
			foreach(var circuit in this.ConnectedCircuits)
			{
				this.PoweredModules.UnionWith(circuit.getAllModules());
			}
			foreach(var circuit in this.DisconnectedCircuits)
			{
				this.UnpoweredModules.UnionWith(circuit.getAllModules());
			}
			foreach(var rad in this.ConnectedRadiators)
			{
				this.PoweredModules.Add(rad);
			}
			foreach(var rad in this.DisconnectedRadiators)
			{
				this.UnpoweredModules.Add(rad);
			}
			foreach(var user in this.ConnectedPowerUsers)
			{
				this.PoweredModules.Add(user);
			}
			foreach(var user in this.DisconnectedPowerUsers)
			{
				this.UnpoweredModules.Add(user);
			}
		}
	}
}
