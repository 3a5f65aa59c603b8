/*
 * Plain data holder for a spore: position, velocity, grid cell, SporeType and an integer duration,
 * with no behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;


namespace CoOpSpRpG
{
    public class BiomeSpore
    {
        public Vector2 position;
        public Vector2 velocity;
        public Point grid;
        public SporeType color;
        public int duration;

        public BiomeSpore()
        { }



    }



}
