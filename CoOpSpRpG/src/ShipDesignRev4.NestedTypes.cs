/*
 * Declares helper types nested in the design screen: a set of arrays that describe text fields, a
 * private snapshot of one frame's timing, view matrix, mouse and keyboard state, and an enum of
 * module connection changes.
 */
using Steamworks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Data.SQLite;
using System.Windows;
using System.Xml.Linq;
namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Keeps its data in separate arrays, and nothing here ties their lengths together, so any
        /// code that indexes them together must keep them matched.
        /// </summary>
        public struct TextField
        {
            public Vector3[] position;
            public float[] scale;
            public Color[] color;
            public float[] phases;
            public float[] prevValues;
            public float[] targetValues;
            public string[] names;
        }
        private struct InputStateRecord
        {
            internal float deltaTime;
            internal Matrix viewMatrix;
            internal MouseState mouseState;
            internal KeyboardState keyboardState;

            /// <summary>
            /// The parameter order differs from the field order: time, mouse, keyboard, then view
            /// matrix.
            /// </summary>
            internal InputStateRecord(
                float deltaT,
                MouseState mState,
                KeyboardState kState,
                Matrix viewM)
            {
                deltaTime = deltaT;
                viewMatrix = viewM;
                mouseState = mState;
                keyboardState = kState;
            }
        }
        /// <summary>
        /// Each value is set explicitly to 0, 1 or 2, so casts to and from int keep these numbers.
        /// </summary>
        private enum ModuleConnectionUpdateType
        {
            Disconnected = 0,
            Connected = 1,
            NeighborsChanged = 2
        }
    }
}
