/*
 * Holds one icon's data as plain fields: a string flag, a Vector2 position, a Rectangle art
 * region, and three separate visibility booleans.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
    /// <summary>
    /// Object of interest builder.
    /// </summary>
    public struct POEIcon
    {
        public string flag;
        public Vector2 position;
        public Rectangle artSource;
        public bool globallyVisible;
        public bool sensorVisible;
        public bool seen;
    }
}
