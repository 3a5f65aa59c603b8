/*
 * Describes an airlock docking marker inside a ship: its art source, draw position and origin,
 * collision area, airlock, allowed tiles and visibility.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class InsideDockSpot
    {
        //airlock art source
        public Rectangle artSource;
        public Vector2 drawLoc, drawOrigin;
        public Rectangle collideRegion;
        public Airlock lockToUse;
        public uint[] validTiles;
        public bool visible;
        public float rotationAngle;

        public InsideDockSpot(ConnectDirection dir)
        {
            artSource = new Rectangle(128, 384, 48, 64);
            // The origin (24,32) is the middle of the 48×64 source rectangle, so the marker
            // rotates around its centre.
            drawOrigin = new Vector2(24, 32);

            // Turns the connection direction into a draw angle: right 0, down π/2, left π and up
            // −π/2. Any other value leaves the angle at 0.
            switch (dir)
            {
                case ConnectDirection.up:
                    rotationAngle = (float)(Math.PI / -2);
                    break;
                case ConnectDirection.right:
                    rotationAngle = 0;
                    break;
                case ConnectDirection.down:
                    rotationAngle = (float)(Math.PI / 2);
                    break;
                case ConnectDirection.left:
                    rotationAngle = (float)(Math.PI);
                    break;
            }

        }
    }
}
