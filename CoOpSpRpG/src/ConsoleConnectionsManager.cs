using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public struct VisualLine
    {
        public Vector2 Start;
        public Vector2 End;

        public VisualLine(Vector2 start, Vector2 end)
        {
            this.Start = start;
            this.End = end;
        }
    }

    /// <summary>
    /// This class controls all in-design connection links between spell modules (engage spells, consoles, whatever)
    /// and consoles/console connection modules.
    /// </summary>
    public class ConsoleConnectionsManager
    {
        /// <summary>
        /// Console to the connectors it was linked through. Group membership is kept apart in
        /// GroupConsoles and GroupConnectors.
        /// </summary>
        public Dictionary<ConsoleAccess, System.Collections.Generic.HashSet<ConsoleConnect>> ConsoleConnectorLinks;
        public Dictionary<ConsoleConnect, System.Collections.Generic.HashSet<Module>> ConnectorLinkedModules;
        #region shitty

        //     SOMETHING          CONSOLE 
        //         \                /
        //           \   CONNECTOR /
        //             \ /   \   /
        //             MODULE  LINESKIP //
        // 
        // this class controls all connections and insists upon having certain characteristics to function
        // such as having one consoles one connect and one module connected. 
        // i.e. to link 2 consoles to one module, you must specify 2 connections.

        // connection key as console to connector, 'console b has these connectors!' as a visual semi-example


        // set connector links as console to connector, so get hash of connectors to get those basically.
        // "what connectors does console a have?"
        #endregion
        public Dictionary<byte, System.Collections.Generic.HashSet<ConsoleAccess>> GroupConsoles; // for my re-pathing optimization.
        /// <summary>
        /// Group number to connectors; consoles and modules in the same group share access through
        /// these.
        /// </summary>
        public Dictionary<byte, System.Collections.Generic.HashSet<ConsoleConnect>> GroupConnectors; // for my re-pathing optimization.
        /// <summary>
        /// Derived data, rebuilt from the link tables; add links through the link methods, not
        /// here.
        /// </summary>
        public Dictionary<ConsoleAccess, System.Collections.Generic.HashSet<Module>> ConsoleLinkedModules;
        public Dictionary<byte, System.Collections.Generic.HashSet<Module>> GroupLinkedModules;

        private int width;
        // lulzy, <Line>
        //                      <layers>    <sublist in layer>
        public Dictionary<ConsoleAccess, List<VisualLine>> ConsoleVisualLinks;

        /// <summary>
        /// Holds Module.X of every tile of each console and its linked modules; these values are
        /// what the display highlights.
        /// </summary>
        public Dictionary<ConsoleAccess, System.Collections.Generic.HashSet<int>> ConsoleHighlightedIndices;

        public ConsoleConnectionsManager(int designWidth)
        {
            ConsoleConnectorLinks = new Dictionary<ConsoleAccess, HashSet<ConsoleConnect>>();

            GroupConsoles = new Dictionary<byte, HashSet<ConsoleAccess>>();
            GroupConnectors = new Dictionary<byte,HashSet<ConsoleConnect>>();
            ConnectorLinkedModules = new Dictionary<ConsoleConnect, HashSet<Module>>();
            ConsoleLinkedModules = new Dictionary<ConsoleAccess, HashSet<Module>>();
            GroupLinkedModules = new Dictionary<byte, HashSet<Module>>();

            ConsoleVisualLinks = new Dictionary<ConsoleAccess, List<VisualLine>>();

            ConsoleHighlightedIndices = new Dictionary<ConsoleAccess, HashSet<int>>();

            this.width = designWidth;
        }
        /// <summary>
        /// Returns true if the module can PHYSICALLY own a ConsoleConnect...
        /// I.e. it deals with SMG charges
        /// or is a spell that can be influenced by a console
        /// or is an equipment item that can be activated.
        /// </summary>
        public static bool canConnectorLinkWith(Module mod)
        {
            if (mod == null)
            {
                return false;
            }
            if (mod.type == ModuleType.drill_bore || mod.type == ModuleType.beam_controller ||
                mod.type == ModuleType.drone_launcher || 
                mod.type == ModuleType.energy_use_activated ||
                mod.type == ModuleType.engineering_room || 
                mod.type == ModuleType.launcher || mod.type == ModuleType.OgreM42 ||
                mod.type == ModuleType.powered_mount || 
                mod.type == ModuleType.sinidal_cascade ||
                mod.type == ModuleType.warhead_converter ||
                mod.type == ModuleType.inhibitor_pulse || 
                mod.type == ModuleType.channeled_debuff || 
                mod.type == ModuleType.heat_vent || 
                mod.type == ModuleType.distant_AoE ||
                mod.type == ModuleType.LRD_system || mod.type == ModuleType.fission_torpedoes)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Link a console to another console or a connector via a connector. Updates only if links are changed.
        /// </summary>
        /// <param name="console"></param>
        /// <param name="connector"></param>
        public void linkConsole(ConsoleAccess console, ConsoleConnect connector)
        {
            if (console != null && connector != null)
            {
                bool updateVisuals = false;

                if (!ConsoleConnectorLinks.ContainsKey(console))
                {
                    ConsoleConnectorLinks.Add(console, new HashSet<ConsoleConnect>());
                }
                HashSet<ConsoleConnect> consoleLinks = ConsoleConnectorLinks[console];

                if (consoleLinks != null)
                {
                    // Later work runs only when this connector is new for the console; a repeat
                    // link changes nothing.
                    if (consoleLinks.Add(connector))
                    {
                        updateVisuals = true;

                        // Link Group List:
                        HashSet<ConsoleAccess> newSet;
                        if (GroupConsoles.TryGetValue(connector.group, out newSet))
                        {
                            newSet.Add(console);
                        }
                        else
                        {
                            newSet = new HashSet<ConsoleAccess>();
                            newSet.Add(console);
                            GroupConsoles.Add(connector.group, newSet);
                        }

                        // Other Group List:
                        if (GroupConnectors.ContainsKey(connector.group))
                        {
                            GroupConnectors[connector.group].Add(connector);
                        }
                        else
                        {
                            HashSet<ConsoleConnect> otherSet = new HashSet<ConsoleConnect>();
                            otherSet.Add(connector);
                            GroupConnectors.Add(connector.group, otherSet);
                        }

                        // Must follow the group updates above, since it reads GroupConnectors and
                        // ConsoleConnectorLinks.
                        this.rebuildConsoleLinkedModules(); // retrievable via ConsoleAccess to get 'receiver'/access points for stuff w/o further need to refer to connects.
                        
                        HashSet<ConsoleConnect> otherConnectors = null;
                        // Adds to the group module sets without clearing them, so entries removed
                        // elsewhere stay until rebuildGroupLinkedModules runs.
                        foreach (byte groupIndex in GroupConnectors.Keys)
                        {
                            HashSet<Module> newLinks;
                            if (!GroupLinkedModules.TryGetValue(groupIndex, out newLinks))
                            {
                                GroupLinkedModules.Add(groupIndex, new HashSet<Module>());
                                newLinks = GroupLinkedModules[groupIndex];
                            }
                            
                            otherConnectors = GroupConnectors[groupIndex];
                            if (otherConnectors != null)
                            {
                                HashSet<Module> other;
                                foreach (ConsoleConnect cc in otherConnectors)
                                {
                                    if (ConnectorLinkedModules.TryGetValue(cc, out other))
                                    {
                                        // lmao https://msdn.microsoft.com/en-us/library/system.collections.generic.hashset.unionwith(v=vs.110).aspx
                                        // apparently we can do "UNION"s like this do you see how cool I am?
                                        newLinks.UnionWith(other); // do some set math
                                    }
                                }
                            }
                        }
                    }
                }
                
                if (updateVisuals)
                {
                    this.rebuildVisualData();
                }
            }
        }
        /// <summary>
        /// Link a connector to a module, allowing the console AND all its associated (via group) modules to 
        /// access the given module.
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="mod"></param>
        public void linkConnectorWithModule(ConsoleConnect connector, Module mod)
        {
            // A null module fails canConnectorLinkWith, so it is never stored.
            if (ConsoleConnectionsManager.canConnectorLinkWith(mod) && connector != null)
            {
                // connector/console link done elsewhere.
                bool updateVisuals = false;

                // connector/module (shared) link
                byte connectorGroup = connector.group;
                if (ConnectorLinkedModules.ContainsKey(connector))
                {
                    if (ConnectorLinkedModules[connector].Add(mod))
                    {
                        updateVisuals = true;
                    }
                }
                else
                {
                    HashSet<Module> modSet = new HashSet<Module>();
                    modSet.Add(mod);
                    ConnectorLinkedModules.Add(connector, modSet);
                    updateVisuals = true;
                }

                // add/update links to the first group in our new dicts ('hashtable'?)
                if (GroupConnectors.ContainsKey(connectorGroup))
                {
                    if (GroupConnectors[connectorGroup].Add(connector))
                    {
                        updateVisuals = true;
                    }
                }
                else
                {
                    HashSet<ConsoleConnect> connectSet = new HashSet<ConsoleConnect>();
                    connectSet.Add(connector);
                    GroupConnectors.Add(connectorGroup, connectSet);
                    updateVisuals = true;
                }
                // set ConsoleLinkedModules for consoles that share this connector's group
                if (GroupConsoles.ContainsKey(connectorGroup))
                {
                    foreach (ConsoleAccess console in GroupConsoles[connectorGroup])
                    {
                        if (ConsoleLinkedModules.ContainsKey(console))
                        {
                            ConsoleLinkedModules[console].Add(mod);
                        }
                        else
                        {
                            HashSet<Module> modSet = new HashSet<Module>();
                            modSet.Add(mod);
                            ConsoleLinkedModules.Add(console, modSet);
                        }
                        // Set for each console in the group even if it already had the module.
                        updateVisuals = true;
                    }
                }

                if (updateVisuals)
                {
                    this.rebuildGroupLinkedModules();
                    this.rebuildVisualData();
                }
            }
            
        }
        /// <summary>
        /// Removes the link between the connector and the given module.
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="mod"></param>
        public void unlinkConnectorWithModule(ConsoleConnect connector, Module mod)
        {
            if (connector == null || mod == null)
            {
                return;
            }

            bool updateVisuals = false;
            if (ConnectorLinkedModules.ContainsKey(connector))
            {
                if (ConnectorLinkedModules[connector].Remove(mod))
                {
                    updateVisuals = true;
                }
            }

            if (updateVisuals)
            {
                // Console access can come through several connectors in a group, so the whole
                // table is rebuilt rather than one module taken out.
                this.rebuildConsoleLinkedModules(); // hard to know if some module than isn't physically connected to the console anyone, so just check if any console link with it, type deal.
                this.rebuildGroupLinkedModules();
                this.rebuildVisualData();
            }
        }
        /// <summary>
        /// Removes given console from being able to acccess their groups modules.
        /// </summary>
        /// <param name="console"></param>
        public void removeConsole(ConsoleAccess console)
        {
            if (console == null)
            {
                return;
            }

            bool updateVisuals = false;
            if (ConsoleConnectorLinks.Remove(console))
                updateVisuals = true;
            HashSet<ConsoleAccess> groupSet;
            // A console can sit in several groups, so it is removed from every group set. Empty
            // group sets are kept.
            foreach (byte group in GroupConsoles.Keys)
            {
                if (GroupConsoles.TryGetValue(group, out groupSet))
                {
                    if (groupSet.Remove(console))
                        updateVisuals = true;
                }
            }
            // Not rebuilt here; only this console's entry is dropped.
            if (ConsoleLinkedModules.Remove(console))
                updateVisuals = true;
            if (updateVisuals)
            {
                this.rebuildGroupLinkedModules();
                this.rebuildVisualData();
            }
        }
        /// <summary>
        /// Removes given connector from being able to share its grouped console access with other consoles.
        /// </summary>
        /// <param name="connector"></param>
        public void removeConnector(ConsoleConnect connector)
        {
            if (connector == null)
            {
                return;
            }

            bool updateVisuals = false;

            foreach (ConsoleAccess console in ConsoleConnectorLinks.Keys)
            {
                // Removes from each set without changing the dictionary, so looping over Keys is
                // allowed.
                if (ConsoleConnectorLinks[console].Remove(connector))
                {
                    updateVisuals = true;
                    if (GroupConsoles.ContainsKey(connector.group) && !ConsoleConnectorLinks[console].Any(c => c.group == connector.group))
                        GroupConsoles[connector.group].Remove(console);
                }
            }
            if (GroupConnectors.ContainsKey(connector.group))
            {
                if (GroupConnectors[connector.group].Remove(connector))
                    updateVisuals = true;
            }
            if (ConnectorLinkedModules.Remove(connector))
                updateVisuals = true;

            if (updateVisuals)
            {
                // Order matters: console and group tables are rebuilt from the trimmed link tables
                // before the visuals read them.
                this.rebuildConsoleLinkedModules();
                this.rebuildGroupLinkedModules();
                this.rebuildVisualData();
            }
        }
        /// <summary>
        /// Rebuilds (if in right order: )the ConsoleLinkedModules dictionary, 
        /// stored for O(1) list of linked modules accessible by consoles, via GroupConnects an GroupConsoles.
        /// </summary>
        private void rebuildConsoleLinkedModules()
        {
            // Replaced with a new dictionary, not cleared, so earlier references stop seeing
            // updates.
            ConsoleLinkedModules = new Dictionary<ConsoleAccess, HashSet<Module>>();

            HashSet<byte> mustClearGroups = null;// mygod null reference warning
            // A console is listed even with no reachable modules, so it still gets an empty entry,
            // lines and highlights.
            foreach (ConsoleAccess console in this.ConsoleConnectorLinks.Keys)
            {
                if (!ConsoleLinkedModules.ContainsKey(console))
                {
                    ConsoleLinkedModules.Add(console, new HashSet<Module>());
                }
                // collect all console access groups from its connector keys
                mustClearGroups = new HashSet<byte>();
                foreach (ConsoleConnect connect in ConsoleConnectorLinks[console])
                {
                    mustClearGroups.Add(connect.group);
                }
                foreach (byte group in mustClearGroups)
                {
                    // now get the group's connector set, then the set of linked modules from it, and unionwith the console's list.
                    if (GroupConnectors.ContainsKey(group))
                    {
                        foreach (ConsoleConnect otherConnect in GroupConnectors[group])
                        {
                            if (ConnectorLinkedModules.ContainsKey(otherConnect))
                            {
                                ConsoleLinkedModules[console].UnionWith(ConnectorLinkedModules[otherConnect]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Make group-specific links quick access; stored just for easy lookup.
        /// </summary>
        private void rebuildGroupLinkedModules()
        {
            // Replaced, not cleared; earlier references keep the old sets.
            this.GroupLinkedModules = new Dictionary<byte, HashSet<Module>>(GroupConnectors.Keys.Count);
            HashSet<ConsoleConnect> connectorSet;
            HashSet<Module>         connectionSet;
            HashSet<Module>         linkedSet = null;
            foreach (byte group in GroupConnectors.Keys)
            {
                if (GroupConnectors.TryGetValue(group, out connectorSet))
                {
                    if (!GroupLinkedModules.ContainsKey(group))
                    {
                        GroupLinkedModules.Add(group, new HashSet<Module>());
                        // Each group key comes up once and the dictionary starts empty, so this
                        // branch always runs and sets linkedSet before the union below.
                        linkedSet = GroupLinkedModules[group];
                    }

                    foreach (ConsoleConnect connector in connectorSet)
                    {
                        if (ConnectorLinkedModules.TryGetValue(connector, out connectionSet))
                        {
                            linkedSet.UnionWith(connectionSet);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds all lines and highlights from ConsoleLinkedModules, so it must run after that
        /// table is up to date.
        /// </summary>
        private void rebuildVisualData()
        {
            // 1) line drawings
            this.ConsoleVisualLinks.Clear();
            List<VisualLine> newConsoleLine;

            foreach (ConsoleAccess console in ConsoleLinkedModules.Keys)
            {
                Rectangle consoleBounds = console.getBoundingBox(this.width);
                Vector2 consolePosition = consoleBounds.Center.ToVector2();

                newConsoleLine = new List<VisualLine>();
                foreach (Module module in ConsoleLinkedModules[console])
                {
                    Rectangle moduleBounds = module.getBoundingBox(this.width);
                    // Draws one line from console centre to module centre in grid coordinates, as
                    // returned by getBoundingBox with the design width.
                    newConsoleLine.Add(new VisualLine(consolePosition, moduleBounds.Center.ToVector2()));
                }

                ConsoleVisualLinks.Add(console, newConsoleLine);
            }
            // 2) highlighted tiles
            this.ConsoleHighlightedIndices.Clear();
            
            foreach (ConsoleAccess console in ConsoleLinkedModules.Keys)
            {
                this.ConsoleHighlightedIndices.Add(console, new HashSet<int>());
                foreach (ModTile consoleTile in console.tiles)
                {
                    ConsoleHighlightedIndices[console].Add(consoleTile.X);
                }
                foreach (Module module in ConsoleLinkedModules[console])
                {
                    foreach (ModTile modTiles in module.tiles)
                    {
                        ConsoleHighlightedIndices[console].Add(modTiles.X);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all tables in place, keeping the dictionary objects and the design width.
        /// </summary>
        internal void reset()
        {
            ConsoleConnectorLinks.Clear();
            GroupConsoles.Clear();
            GroupConnectors.Clear();
            ConnectorLinkedModules.Clear();
            ConsoleLinkedModules.Clear();
            GroupLinkedModules.Clear();
            ConsoleVisualLinks.Clear();
            ConsoleHighlightedIndices.Clear();
        }
    }
}
