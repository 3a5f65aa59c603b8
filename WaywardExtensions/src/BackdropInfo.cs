/*
 * Plain data holder for a backdrop: a minimum and maximum deposit count, a weight for each
 * DepositeType, and a BiomeType, with no behavior of its own.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaywardExtensions
{
    public class BackdropInfo
    {
        public int minDeposites;
        public int maxDeposites;
        public Dictionary<DepositeType, float> depositeWeights;
        public BiomeType biomeType;
    }
}
