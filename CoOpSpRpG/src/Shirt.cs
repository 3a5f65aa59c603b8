using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Vanity item for slot 35. Its kind decides which torso sheet the crew member is drawn with;
    /// armor drawn over it wins wherever both define a part.
    /// </summary>
    public class Shirt : InventoryItem
    {
        public vanityItemType shirtType;
        public bool hasShirt;
        public bool hasLegs;
        public bool hasHelm;
        public int shirtSheet;
        public int legSheet;
        public int headOffset;

        public Shirt(vanityItemType t)
        {
            shirtType = t;
            setup();
        }

        /// <summary>
        /// The saved form is the kind alone, one uint with no version tag.
        /// </summary>
        public Shirt(BinaryReader r)
        {
            shirtType = (vanityItemType)r.ReadUInt32();
            setup();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)shirtType);
        }

        void setup()
        {
            type = InventoryItemType.vanity_shirt;
            refineValue = 10;
            iconArtSource = new Rectangle(1664 + 64 * ((int)shirtType % 4), 192, 64, 64);
            // The torso sheets follow the base sheet (20), one for each kind.
            hasShirt = true;
            shirtSheet = 21 + (int)shirtType;
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            switch (shirtType)
            {
                case vanityItemType.captain_shirt:
                    toolTip.tip = "Captain's shirt";
                    break;
                case vanityItemType.crew_shirt:
                    toolTip.tip = "Crew shirt";
                    break;
                case vanityItemType.tank_top:
                    toolTip.tip = "Tank top";
                    break;
                case vanityItemType.red_shirt:
                    toolTip.tip = "Red shirt";
                    break;
            }
            toolTip.description = "Clothing. Wear it in the vanity slot to change how you look.";
        }
    }
}
