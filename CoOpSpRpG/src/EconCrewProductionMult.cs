using System;
using System.IO;

namespace CoOpSpRpG
{
    public partial class EconomyNode
    {
        /// <summary>
        /// Economy step that scales the node's production by how well it is crewed: crewCount of
        /// crewNeeded, at most 1. configure counts the living crew aboard the station.
        /// </summary>
        public class EconCrewProductionMult : EconomyLogic, EconomyData, EconomyStationBuilder
        {
            public int crewNeeded;
            public int crewCount;
            public float productionMult = 1f;

            public void configure(EconomyNode node, MicroCosm s)
            {
                if (s == null || s.crew == null)
                    return;
                int living = 0;
                foreach (Crew c in s.crew.Values)
                {
                    if (c.state != CrewState.dead)
                        living++;
                }
                crewCount = living;
            }

            public void update(EconomyNode node, float elapsed)
            {
                productionMult = crewNeeded > 0 ? Math.Min(1f, crewCount / (float)crewNeeded) : 1f;
            }

            /// <summary>
            /// The multiplier of the crew step among the node's logic, 1 when it has none.
            /// </summary>
            public static float of(EconomyNode node)
            {
                foreach (EconomyLogic l in node.logic)
                {
                    if (l is EconCrewProductionMult)
                        return (l as EconCrewProductionMult).productionMult;
                }
                return 1f;
            }

            public void writeData(BinaryWriter w)
            {
                w.Write(crewNeeded);
                w.Write(crewCount);
            }

            public void readData(BinaryReader r)
            {
                crewNeeded = r.ReadInt32();
                crewCount = r.ReadInt32();
            }
        }
    }
}
