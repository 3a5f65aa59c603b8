/*
 * Holds a compact record of a ship or cosm (ids, position, grid cell, motion, crew team and
 * metadata) and serialises it to and from a binary stream. The reading constructor and writeData
 * must keep the same field order; optional members are preceded by a bool flag. Setting grid keeps
 * the previous cell in oldGrid.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Puppet
    {
        public ulong id, faction;

        public Vector2 position;

        /// <summary>
        /// Written directly by the constructors so oldGrid starts equal to it; only the grid setter
        /// moves the old value into oldGrid.
        /// </summary>
        public Point _grid;
        public Point oldGrid;
        /// <summary>
        /// Each assignment shifts the current cell into oldGrid, so after two sets oldGrid holds
        /// the first value, not the original one.
        /// </summary>
        public Point grid
        {
            get { return _grid; }
            set
            {
                oldGrid = _grid;
                _grid = value;
            }
        }

        public CrewTeam dominantTeam;

        public float fadeOutTimer = 0;

        public Vector2 velocity;
        public float speed;

        public float rotation;

        public bool dockingActive;

        public CosmMetaData data;

        public float crewOutfitQuality;

        public Puppet(Point g)
        {
            _grid = g;
            oldGrid = g;
        }

        /// <summary>
        /// Reads fields in exactly the order writeData writes them; oldGrid is not stored, so it is
        /// set equal to the read cell.
        /// </summary>
        public Puppet(BinaryReader r)
        {
            id = r.ReadUInt64();
            faction = r.ReadUInt64();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            _grid = new Point(r.ReadInt32(), r.ReadInt32());
            oldGrid = _grid;
            // A false flag leaves dominantTeam null, matching writeData writing false for a null
            // team.
            if (r.ReadBoolean())
            {
                dominantTeam = new CrewTeam(r);
            }
            fadeOutTimer = r.ReadSingle();

            velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
            speed = r.ReadSingle();
            rotation = r.ReadSingle();

            dockingActive = r.ReadBoolean();

            if(r.ReadBoolean())
            {
                data = new CosmMetaData(r);
            }

            crewOutfitQuality = r.ReadSingle();
        }

        /// <summary>
        /// Field order here must stay in step with the reading constructor, or every later field is
        /// read from the wrong bytes.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(id);
            w.Write(faction);

            w.Write(position.X);
            w.Write(position.Y);

            w.Write(grid.X);
            w.Write(grid.Y);

            if (dominantTeam != null)
            {
                w.Write(true);
                dominantTeam.writeData(w);
            }
            else
            {
                w.Write(false);
            }

            w.Write(fadeOutTimer);

            w.Write(velocity.X);
            w.Write(velocity.Y);

            w.Write(speed);

            w.Write(rotation);

            w.Write(dockingActive);

            if (data != null)
            {
                w.Write(true);
                data.writeData(w);
            }
            else
            {
                w.Write(false);
            }

            w.Write(crewOutfitQuality);
        }
    }
}
