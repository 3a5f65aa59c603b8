/*
 * Groups three independent lists of text lines, float timers and Vector2 offsets; nothing here
 * keeps their lengths matched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace WaywardExtensions
{
    public struct DynamicText
    {
        public List<string> textLines;
        public List<float> timers;
        public List<Vector2> offsets;
    }
}
