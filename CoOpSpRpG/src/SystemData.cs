/*
 * Stores a ship system's saved state as a type-tagged record: writeSystem writes the spellID, or 0
 * for no data, then the payload's byte length and the payload made by the subclass's writeData.
 * readSystem reads the tag and length, copies exactly that many bytes and has the matching
 * subclass parse only that copy, so a subclass cannot read into the next record. Each subclass
 * sets its spellID in its constructor to the tag the readSystem switch maps back to it. Unknown
 * tags and parse errors yield null.
 */
using System;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    public class DroneSystemData: SystemData
    {
        /// <summary>
        /// Parallel arrays written as interleaved pairs; writeData takes its count from loaded and
        /// expects armed to be at least as long.
        /// </summary>
        public float[] loaded;
        public float[] armed;

        public DroneSystemData()
        {   spellID= 13;   }

        public override void readData(BinaryReader r)
        {
            int count= r.ReadInt32();
            if (count>0)
            {
                // Each entry takes 8 bytes, so the count is bounded by remaining bytes divided by
                // 8; a count of zero or below gives both arrays empty.
                if (r.BaseStream.CanSeek && count > (r.BaseStream.Length - r.BaseStream.Position) / 8)
                {   throw new EndOfStreamException();   }
                loaded= new float[count];
                armed= new float[count];
                for (int i=0; i<count; i++)
                {
                    loaded[i]= r.ReadSingle();
                    armed[i]= r.ReadSingle();
                }
            }
            else
            {
                loaded= new float[0];
                armed= new float[0];
            }
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(loaded.Length);
            for (int i=0; i<loaded.Length; i++)
            {
                w.Write(loaded[i]);
                w.Write(armed[i]);
            }
        }
    }

    public class OgreSystemData: SystemData
    {
        /// <summary>
        /// Stored as an Int32 count then one byte per flag.
        /// </summary>
        public bool[] loaded;

        public OgreSystemData()
        {   spellID= 11;   }

        public override void readData(BinaryReader r)
        {
            int count= r.ReadInt32();
            // A negative count always throws, and on a seekable stream so does a count larger than
            // the bytes left.
            if (count < 0 || (r.BaseStream.CanSeek && count > r.BaseStream.Length - r.BaseStream.Position))
            {   throw new EndOfStreamException();   }
            loaded= new bool[count];
            for (int i=0; i<loaded.Length; i++)
            {   loaded[i]= r.ReadBoolean();   }
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(loaded.Length);
            for (int i=0; i<loaded.Length; i++)
            {   w.Write(loaded[i]);   }
        }
    }

    public class SystemData
    {
        public uint spellID;

        public static SystemData readSystem(BinaryReader r)
        {
            SystemData s= null;

            // Tag 0 marks no data, and no length or payload follows it.
            uint type= r.ReadUInt32();
            if (type != 0)
            {
                int length= r.ReadInt32();
                // On a seekable stream the length is clamped to what remains: a stated 100 with 40
                // bytes left reads 40.
                if (length > 0 && r.BaseStream.CanSeek)
                {   length= (int)Math.Min((long)length, Math.Max(0L, r.BaseStream.Length - r.BaseStream.Position));   }
                byte[] data= r.ReadBytes(length);
                try
                {
                    using(MemoryStream m= new MemoryStream(data))
                    using(BinaryReader rin= new BinaryReader(m))
                    {
                        // An unknown tag gives null while still consuming the payload, and any
                        // exception inside a subclass parse is swallowed, also giving null.
                        switch(type)
                        {
                            case 10: DrillBoreSystemData dbsd= new DrillBoreSystemData(); dbsd.readData(rin); s= dbsd; break;
                            case 11: OgreSystemData osd= new OgreSystemData(); osd.readData(rin); s= osd; break;
                            case 13: DroneSystemData dsd= new DroneSystemData(); dsd.readData(rin); s= dsd; break;
                        }
                    }
                }catch{}
            }

            return s;
        }

        public static void writeSystem(BinaryWriter w, SystemData d)
        {
            if (d == null)
            {   w.Write((uint)0);   }
            else
            {
                w.Write(d.spellID);

                // The payload goes to its own stream first, because its length has to be written
                // before it.
                MemoryStream m= new MemoryStream();
                BinaryWriter win= new BinaryWriter(m);
                d.writeData(win);
                byte[] data= m.ToArray();

                w.Write(data.Length);
                w.Write(data);

                win.Dispose();
                m.Dispose();
            }
        }

        /// <summary>
        /// The base reads and writes nothing, so its payload is empty.
        /// </summary>
        public virtual void readData(BinaryReader r)
        {}

        public virtual void writeData(BinaryWriter w)
        {}
    }
}
