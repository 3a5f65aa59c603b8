/*
 * Carries a list of QuikGraph edges whose vertices are NavArea values.
 */
using System.Collections.Generic;

using QuikGraph;

namespace CoOpSpRpG.Gameplay_Management
{
    public struct GraphConstructionResult
    {
        public List<Edge<NavArea>> Edges;
    }
}
