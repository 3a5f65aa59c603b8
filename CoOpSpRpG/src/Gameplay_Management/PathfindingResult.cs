/*
 * Carries a path as an ordered list of NavArea values.
 */
using System.Collections.Generic;

namespace CoOpSpRpG.Gameplay_Management
{
    public struct PathfindingResult
    {
        public List<NavArea> Path;
    }
}
