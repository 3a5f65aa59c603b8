/*
 * Builds the catalogue of hand-laid ship modules when the game loads and registers each one under
 * a Color key through TILEBAG.addModule. Every block follows one recipe: assign the key colour to
 * mod, fill a ModTile array with each cell's offset, texture cell and flags, wrap that array in a
 * Module or one of its specialised types, set cost, stats and tooltip text, then register it. Most
 * blocks then call TILEBAG.deprecate on the same key, while a few add the key to spStartMods
 * instead. The locals mod, r, q, tip, letterCounter, i and j, and the fields artx and arty, are
 * reassigned block by block, so each block must set its own values before using them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Data.SQLite;


namespace CoOpSpRpG
{
    public static partial class TILEBAG
    {
        /// <summary>
        /// Takes no arguments and returns nothing; all of its effect lies in the addModule,
        /// deprecate and spStartMods.Add calls. Blocks run top to bottom, so spStartMods receives
        /// its keys in block order: Armor1, then the Turret Track, then the nine selectors. A
        /// second call would hand the same colour keys to addModule again, and what follows from
        /// that depends on addModule.
        /// </summary>
        public static void loadTiles()
        {
            // Key for the module being built. Each block passes it to addModule and then to
            // deprecate or spStartMods.Add, so it must be reassigned at the top of every block;
            // otherwise the previous block's key would be registered a second time.
            Color mod;


            #region open floor object 1 0
            // Open floor: one cell at offset (0,0) with texture origin (0,0). The block clears
            // inside, blocking and airBlocking explicitly instead of relying on ModTile defaults.
            mod = new Color(160, 160, 160);
            // First use of r. X and Y give the cell's offset from the module's first tile in steps
            // of 16, and U and V give the 16-pixel texture cell. r and q are declared here and
            // reused by every later block, which replaces them before use.
            ModTile[] r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            r[0].V = 0;
            r[0].inside = false;
            r[0].blocking = false;
            r[0].airBlocking = false;
            // Plain Module wrapper with no ToolTip object attached, so the newline-separated
            // toolTip string is the only description this entry gets.
            Module q = new Module(r);
            // The embedded newline characters split the text over three lines.
            q.toolTip = "Open floor space\nIn a space ship, every inch of real estate\ncomes at a price";
            q.cost = 1;
            TILEBAG.addModule(mod, q);

            // Deprecation always follows addModule on the same key. Blocks that call deprecate
            // keep that order throughout this method.
            TILEBAG.deprecate(mod);

            #endregion open floor object 1 0
            #region Armor1 object 2 0
            // Armor tier 1 key. The tier 2 key below is (52,52,52), so a one-step change to any
            // channel of either grey would make the two keys collide.
            mod = new Color(51, 51, 51);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            // Both armor tiers use texture cell (0,16) and are marked inside. The tiers differ in
            // stats source, tech level, cost, tileSheet and tooltip, not in layout.
            r[0].V = 16;
            r[0].inside = true;
            q = new Module(r);

            // Tier 1 is tech level 1; the tier 2 block sets level 3. No other block in this method
            // sets techLevel.
            q.techLevel = 1;
            // The string is built from Ship.armorT1Stats once, at load time, so later changes to
            // those stats do not change this text. Z appears as both threshold and floor, X as the
            // divisor and Y as the amount subtracted. With stats X=2, Y=1, Z=3, for example, the
            // text would read "if(damage > 3) Math.Max(3, (Incoming damage / 2) - 1)".
            q.toolTip = "Damage against this tile is calculated as follows: if(damage > " + Ship.armorT1Stats.Z + ") Math.Max(" + Ship.armorT1Stats.Z + ", (Incoming damage / " + Ship.armorT1Stats.X + ") - " + Ship.armorT1Stats.Y + ")";
            q.cost = 4;
            // Armor1 uses tileSheet -3, Armor2 uses -6, the two external structures use -2 and
            // Dirt uses -4. No other block here sets tileSheet.
            q.tileSheet = -3;
            // A structured tooltip, alongside the plain toolTip string. The tip local declared
            // here is replaced with a new ToolTip in every later block that uses it, so no text or
            // stats carry over between modules.
            ToolTip tip = new ToolTip();
            tip.tip = "Armor";
            // Same formula text as the toolTip string above, repeated so that the structured
            // tooltip has its own description.
            tip.description = "Damage against this tile is calculated as follows: if(damage > " + Ship.armorT1Stats.Z + ") Math.Max(" + Ship.armorT1Stats.Z + ", (Incoming damage / " + Ship.armorT1Stats.X + ") - " + Ship.armorT1Stats.Y + ")";
            // The cost is copied as text after q.cost has been set, giving "4". If the cost line
            // were moved below this one, the tooltip would show the previous value instead.
            tip.cost = q.cost.ToString();
            tip.botRightText = "Tier 1";
            // Three stat rows: Z as the threshold, then 1/X as the divisor, then Y as the flat
            // reduction. The second and third labels differ only by a trailing space.
            tip.addStat("Damage threshold", Ship.armorT1Stats.Z + "");
            tip.addStat("Damage reduced by", "1/" + Ship.armorT1Stats.X + "");
            tip.addStat("Damage reduced by ", Ship.armorT1Stats.Y + "");
            q.tip = tip;
            TILEBAG.addModule(mod, q);
            // Armor1's key goes into spStartMods and is not deprecated. Armor2 below gets neither
            // call.
            spStartMods.Add(mod);

            #endregion Armor1 object 2 0
            #region Armor2 object 3 0
            // Armor tier 2 key, one step above tier 1 in every channel.
            mod = new Color(52, 52, 52);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            // Same texture cell (0,16) as tier 1, so the two tiers look alike in this layout and
            // are told apart by their keys and stats.
            r[0].V = 16;
            r[0].inside = true;
            q = new Module(r);

            q.techLevel = 3;
            // Built from Ship.armorT2Stats, with the same Z, X, Y order as tier 1.
            q.toolTip = "Damage against this tile is calculated as follows: if (damage > " + Ship.armorT2Stats.Z + ") Math.Max(" + Ship.armorT2Stats.Z + ", (Incoming damage / " + Ship.armorT2Stats.X + ") - " + Ship.armorT2Stats.Y + ")";
            // Cost 12 against 4 for tier 1. tip.cost below is copied from this value.
            q.cost = 12;
            q.tileSheet = -6;
            tip = new ToolTip();
            tip.tip = "Armor type B";
            tip.description = "Damage against this tile is calculated as follows: if (damage > " + Ship.armorT2Stats.Z + ") Math.Max(" + Ship.armorT2Stats.Z + ", (Incoming damage / " + Ship.armorT2Stats.X + ") - " + Ship.armorT2Stats.Y + ")";
            tip.cost = q.cost.ToString();
            tip.botRightText = "Tier 2";
            // Only the tier 2 tip sets tierIcontype. The tier 1 tip leaves it at its default and
            // shows its tier only through botRightText.
            tip.tierIcontype = TierIcon.tier2;
            tip.addStat("Damage threshold", Ship.armorT2Stats.Z + "");
            tip.addStat("Damage reduced by", "1/" + Ship.armorT2Stats.X + "");
            tip.addStat("Damage reduced by ", Ship.armorT2Stats.Y + "");
            q.tip = tip;
            TILEBAG.addModule(mod, q);

            #endregion Armor2 object 3 0
            #region shields object 204 0
            // Shields key, the only entry in this method that sets type to ModuleType.shield.
            mod = new Color(10, 116, 255);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 48;
            r[0].V = 80;
            // Shield cells are outside and marked not repairable; this is the only place in this
            // method where repairable is set.
            r[0].inside = false;
            r[0].repairable = false;
            q = new Module(r);
            q.type = ModuleType.shield;
            q.toolTip = "Shields\nPlace this outside the ship to shape your \nshield coverage";
            q.cost = 3;
            tip = new ToolTip();
            tip.tip = "Shields";
            tip.description = "A field of energy surrounding your ship that absorbs incoming damage and can be regenerated with shield emitters.";
            tip.cost = q.cost.ToString();
            // The reduction stat is the literal text "0%" and is not computed from any field.
            tip.addStat("Damage reduction", "0%");
            q.tip = tip;
            TILEBAG.addModule(mod, q);

            #endregion shields object 204 0
            #region Recessed conduit object 141 0
            // Recessed conduit: one cell at texture (192,0) that connects on all four sides and
            // clears blocking and airBlocking.
            mod = new Color(127, 106, 0);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 192;
            r[0].V = 0;
            r[0].inside = true;
            // With all four connect flags set, this cell can join neighbours in any direction.
            r[0].connectDown = true;
            r[0].connectUp = true;
            r[0].connectLeft = true;
            r[0].connectRight = true;
            r[0].blocking = false;
            r[0].airBlocking = false;
            // Built as a Conduit. Only cost and the tooltip are set here, so the capacity in the
            // tooltip is text only.
            q = new Conduit(r);
            q.toolTip = "Recessed Conduit\nPower conduit built into the floor that \ndoesn't obstruct movement.\ncapacity = 30 energy/sec";
            q.cost = 7;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Recessed conduit object 141 0
            #region Conduit 4 object 5 0
            // First of eleven single-cell conduit pieces keyed (255,216,0) to (255,216,10). Each
            // step in blue moves U right by 16, from 16 to 176, and the connect flags name the
            // sides that piece joins.
            mod = new Color(255, 216, 0);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 16;
            r[0].V = 0;
            r[0].inside = true;
            // Left and right only: a horizontal straight piece.
            r[0].connectLeft = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            // The same transfer text is repeated in all eleven pieces; no field here sets that
            // figure.
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 4 object 5 0
            #region Conduit 9 object 6 0
            // Blue 1: vertical piece at U=32.
            mod = new Color(255, 216, 1);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 32;
            r[0].V = 0;
            r[0].inside = true;
            // Up and down only: a vertical straight piece.
            r[0].connectDown = true;
            r[0].connectUp = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 9 object 6 0
            #region Conduit 7 object 7 0
            // Blue 2: four-way junction at U=48.
            mod = new Color(255, 216, 2);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 48;
            r[0].V = 0;
            r[0].inside = true;
            // All four sides connect, like the recessed conduit but with blocking and airBlocking
            // left at their defaults.
            r[0].connectDown = true;
            r[0].connectUp = true;
            r[0].connectLeft = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 7 object 7 0
            #region Conduit 8 object 8 0
            // Blue 3: corner at U=64.
            mod = new Color(255, 216, 3);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 64;
            r[0].V = 0;
            r[0].inside = true;
            // Joins down and left.
            r[0].connectDown = true;
            r[0].connectLeft = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 8 object 8 0
            #region Conduit 12 object 9 0
            // Blue 4: corner at U=80.
            mod = new Color(255, 216, 4);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 80;
            r[0].V = 0;
            r[0].inside = true;
            // Joins down and right.
            r[0].connectDown = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 12 object 9 0
            #region Conduit 13 object 10 0
            // Blue 5: corner at U=96.
            mod = new Color(255, 216, 5);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 96;
            r[0].V = 0;
            r[0].inside = true;
            // Joins up and left.
            r[0].connectUp = true;
            r[0].connectLeft = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5; 
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 13 object 10 0
            #region Conduit 11 object 11 0
            // Blue 6: corner at U=112.
            mod = new Color(255, 216, 6);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 112;
            r[0].V = 0;
            r[0].inside = true;
            // Joins up and right.
            r[0].connectUp = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5; 
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 11 object 11 0
            #region Conduit 6 object 12 0
            // Blue 7: T junction at U=128.
            mod = new Color(255, 216, 7);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 128;
            r[0].V = 0;
            r[0].inside = true;
            // Down, up and right: the T opens to the right and is closed on the left.
            r[0].connectDown = true;
            r[0].connectUp = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 6 object 12 0
            #region Conduit 5 object 13 0
            // Blue 8: T junction at U=144.
            mod = new Color(255, 216, 8);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 144;
            r[0].V = 0;
            r[0].inside = true;
            // Down, left and right: closed on top.
            r[0].connectDown = true;
            r[0].connectLeft = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 5 object 13 0
            #region Conduit 14 object 14 0
            // Blue 9: T junction at U=160.
            mod = new Color(255, 216, 9);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 160;
            r[0].V = 0;
            r[0].inside = true;
            // Up, left and right: closed on the bottom.
            r[0].connectUp = true;
            r[0].connectLeft = true;
            r[0].connectRight = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5; 
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 14 object 14 0
            #region Conduit 15 object 15 0
            // Blue 10: the last conduit piece, at U=176.
            mod = new Color(255, 216, 10);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 176;
            r[0].V = 0;
            r[0].inside = true;
            // Down, up and left: closed on the right.
            r[0].connectDown = true;
            r[0].connectUp = true;
            r[0].connectLeft = true;
            q = new Conduit(r);
            q.toolTip = "Power Conduit\nTransfers up to 30 energy/sec";
            q.cost = 5; 
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Conduit 15 object 15 0
            #region tile4(white) object 16 0
            // First of eleven single-cell walls keyed (254,254,254) down to (244,244,244), one
            // shade darker per entry. U steps by 16, from 208 to 368, so each shade maps to the
            // next wall texture in row V=0.
            mod = new Color(254, 254, 254);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 208;
            r[0].V = 0;
            // Walls set only inside; blocking and airBlocking keep the ModTile defaults.
            r[0].inside = true;
            q = new Module(r);
            // All eleven walls share this tooltip text and cost 3.
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile4(white) object 16 0
            #region tile5(white) object 17 0
            // Wall shade 253, texture U=224.
            mod = new Color(253, 253, 253);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 224;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile5(white) object 17 0
            #region tile6(white) object 18 0
            // Wall shade 252, texture U=240.
            mod = new Color(252, 252, 252);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 240;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile6(white) object 18 0
            #region tile7(white) object 19 0
            // Wall shade 251, texture U=256.
            mod = new Color(251, 251, 251);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 256;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile7(white) object 19 0
            #region tile8(white) object 20 0
            // Wall shade 250, texture U=272.
            mod = new Color(250, 250, 250);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 272;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile8(white) object 20 0
            #region tile9(white) object 21 0
            // Wall shade 249, texture U=288.
            mod = new Color(249, 249, 249);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 288;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile9(white) object 21 0
            #region tile10(white) object 22 0
            // Wall shade 248, texture U=304.
            mod = new Color(248, 248, 248);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 304;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile10(white) object 22 0
            #region tile11(white) object 23 0
            // Wall shade 247, texture U=320.
            mod = new Color(247, 247, 247);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 320;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile11(white) object 23 0
            #region tile12(white) object 24 0
            // Wall shade 246, texture U=336.
            mod = new Color(246, 246, 246);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 336;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile12(white) object 24 0
            #region tile13(white) object 25 0
            // Wall shade 245, texture U=352.
            mod = new Color(245, 245, 245);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 352;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile13(white) object 25 0
            #region tile14(white) object 26 0
            // Last wall, shade 244, texture U=368.
            mod = new Color(244, 244, 244);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 368;
            r[0].V = 0;
            r[0].inside = true;
            q = new Module(r);
            q.toolTip = "Wall\nThe cheapest way to segment your ship\nand prevent decompression.";
            q.cost = 3;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion tile14(white) object 26 0
            #region thick double door object 53 0
            // Two-cell door stacked vertically, with cells at (0,0) and (0,16). The lower cell
            // uses texture (256,16), which is the cell to the left of the upper cell's (272,16).
            mod = new Color(62, 0, 0);
            r = new ModTile[2] { new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 272;
            r[0].V = 16;
            r[0].inside = true;
            // blocking is cleared on both cells, but airBlocking is not set in this block, so the
            // door's effect on air comes from the ModTile default.
            r[0].blocking = false;
            r[1].X = 0;
            r[1].Y = 16;
            r[1].U = 256;
            r[1].V = 16;
            r[1].inside = true;
            r[1].blocking = false;
            q = new Module(r);
            q.toolTip = "Door\nAllows the passage of crew without allowing \nthe passage of air.";
            q.cost = 14;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion thick double door object 53 0
            #region thick double door object 54 0
            // Horizontal version of the door: cells at (0,0) and (16,0) with textures (288,16) and
            // (304,16).
            mod = new Color(63, 0, 0);
            r = new ModTile[2] { new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 288;
            r[0].V = 16;
            r[0].inside = true;
            r[0].blocking = false;
            // Second cell one step right instead of one step down, which turns the door sideways.
            r[1].X = 16;
            r[1].Y = 0;
            r[1].U = 304;
            r[1].V = 16;
            r[1].inside = true;
            r[1].blocking = false;
            q = new Module(r);
            q.toolTip = "Door\nAllows the passage of crew without allowing \nthe passage of air.";
            q.cost = 14;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion thick double door object 54 0
            #region Turret Arc Indicator object 98 0
            // Turret track cell: one inside cell that sets both blocking and airBlocking.
            mod = new Color(127, 127, 70);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 208;
            r[0].V = 16;
            r[0].inside = true;
            r[0].blocking = true;
            r[0].airBlocking = true;
            q = new Module(r);
            // The Turret_Track type is what marks this cell as a track piece. Only the turret
            // mounts' track arrays further down say where tracks may sit.
            q.type = ModuleType.Turret_Track;
            q.toolTip = "Turret Track\nPlacing this in specific locations around \na mount allows the turret to rotate \nalong a track.";
            q.cost = 8;
            tip = new ToolTip();
            tip.tip = "Turret Track";
            // The description says that consecutive tracks set a turret's facing and arc. The
            // mounts' track locators below give each slot a Sequence number and an angle range.
            tip.description = "Turrets need these to rotate. Place them in the green highlighted areas around your turret mounts. The first complete arc described by consecutive turret tracks will determine the gun's default facing and range of rotation, if every spot has a track the turret will rotate in a full 360 degree arc. Also note that arcs are inverted: place tracks behind your mount if you want it to aim forwards.";
            tip.cost = q.cost.ToString();
            q.tip = tip;
            TILEBAG.addModule(mod, q);
            // Added to spStartMods and not deprecated, like Armor1 and the selectors.
            spStartMods.Add(mod);

            #endregion Turret Arc Indicator object 98 0
            #region Dirt object 110 0
            // Dirt: one outside cell with all three flags cleared, on tileSheet -4.
            mod = new Color(33, 19, 11);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;

            r[0].U = 336;
            r[0].V = 16;
            r[0].inside = false;
            r[0].blocking = false;
            r[0].airBlocking = false;
            q = new Module(r);
            q.toolTip = "Dirt.";
            q.cost = 16;
            // Only Dirt uses tileSheet -4.
            q.tileSheet = -4;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Dirt object 110 0
            #region External Structure object 160 0
            // External structure: an outside cell that sets blocking and airBlocking and is built
            // as a Structure so it can carry integrityAdded.
            mod = new Color(35, 100, 69);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            r[0].V = 160;
            r[0].inside = false;
            r[0].blocking = true;
            r[0].airBlocking = true;
            // Structure local, reused by the later structure blocks.
            Structure s = new Structure(r);
            // integrityAdded is set before the toolTip line because the text reads it; with 25 the
            // tooltip says "Provides 25 structural integrity".
            s.integrityAdded = 25;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 6;
            s.tileSheet = -2;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion External Structure object 160 0
            #region External Structure object 161 0
            // Same cell as the block above except that airBlocking is cleared; blocking is still
            // set.
            mod = new Color(59, 165, 114);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            r[0].V = 160;
            r[0].inside = false;
            r[0].blocking = true;
            r[0].airBlocking = false;
            s = new Structure(r);
            s.integrityAdded = 25;
            // A fixed sentence instead of the integrity-derived text, so changing integrityAdded
            // here does not change the tooltip.
            s.toolTip = "This is a structure tile that doesn't block movement of air and bullets. For use in map editor.";
            s.cost = 6;
            s.tileSheet = -2;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion External Structure object 161 0
            #region large internal structure 1x1 object 162 0
            // Internal structure in one inside cell at texture (48,160), with blocking and
            // airBlocking cleared, worth 200 integrity for cost 8.
            mod = new Color(35, 100, 70);
            r = new ModTile[1] { new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 48;
            r[0].V = 160;
            r[0].inside = true;
            r[0].blocking = false;
            r[0].airBlocking = false;
            s = new Structure(r);
            s.integrityAdded = 200;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 8;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion large internal structure 1x1 object 162 0
            #region large internal structure 4x4 object 163 0
            // First of four five-cell staircase structures keyed (35,100,75) to (35,100,78). Each
            // is worth 4000 integrity for cost 30 and uses texture (0,160) on every cell.
            mod = new Color(35, 100, 75);
            // Index into r for the one-line-per-tile style. Each line increments it except the
            // last, so it stops at 4, which is r.Length - 1.
            int letterCounter = 0;
            r = new ModTile[5];
            // Each line creates the tile and then sets Y, X, texture and flags. Cells here run
            // (0,0), (0,16), (16,16), (16,32), (32,32): down, right, down, right.
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 0; r[letterCounter].X = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 16; r[letterCounter].X = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 16; r[letterCounter].X = 16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 32; r[letterCounter].X = 16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            // The last line has no increment. If r were longer than five, the spare slot would be
            // passed to Structure unset.
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 32; r[letterCounter].X = 32; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; 
            s = new Structure(r);
            s.integrityAdded = 4000;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 30;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion large internal structure 4x4 object 163 0
            #region large internal structure 4x4 object 164 0
            mod = new Color(35, 100, 76);
            // Reset to 0 because the previous block left it at 4.
            letterCounter = 0;
            r = new ModTile[5];
            // Same staircase with X and Y swapped: (0,0), (16,0), (16,16), (32,16), (32,32), so it
            // steps right first, then down.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 16; r[letterCounter].Y = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 16; r[letterCounter].Y = 16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 32; r[letterCounter].Y = 16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 32; r[letterCounter].Y = 32; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true;
            s = new Structure(r);
            s.integrityAdded = 4000;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 30;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion large internal structure 4x4 object 164 0
            #region large internal structure 4x4 object 165 0
            mod = new Color(35, 100, 77);
            letterCounter = 0;
            r = new ModTile[5];
            // Mirror of the first staircase: X goes negative, giving (0,0), (0,16), (-16,16),
            // (-16,32), (-32,32).
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 0; r[letterCounter].X = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 16; r[letterCounter].X = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 16; r[letterCounter].X = -16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 32; r[letterCounter].X = -16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].Y = 32; r[letterCounter].X = -32; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true;
            s = new Structure(r);
            s.integrityAdded = 4000;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 30;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion large internal structure 4x4 object 165 0
            #region large internal structure 4x4 object 166 0
            mod = new Color(35, 100, 78);
            letterCounter = 0;
            r = new ModTile[5];
            // Staircase with Y negative: (0,0), (0,-16), (16,-16), (16,-32), (32,-32). Together
            // the four keys cover four orientations of one shape.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = -16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 16; r[letterCounter].Y = -16; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 16; r[letterCounter].Y = -32; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true; letterCounter++;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 32; r[letterCounter].Y = -32; r[letterCounter].U = 0; r[letterCounter].V = 160; r[letterCounter].inside = true; r[letterCounter].blocking = true; r[letterCounter].airBlocking = true;
            s = new Structure(r);
            s.integrityAdded = 4000;
            s.toolTip = "Structure\nProvides " + s.integrityAdded.ToString() + " structural integrity\nmake sure your ship's integrity\nis greater than its inertia.";
            s.cost = 30;
            TILEBAG.addModule(mod, s);

            TILEBAG.deprecate(mod);

            #endregion large internal structure 4x4 object 166 0
            #region Small Capacitor object 168 0
            // Small capacitor: twelve cells on a four-by-four footprint with the corners cut off.
            mod = new Color(58, 78, 93);
            // Every slot is created up front, so the lines below only set fields. Texture follows
            // U = X + 16 and V = Y + 32; for example, the cell at (-16,16) uses (0,48).
            r = new ModTile[12] { new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 16;
            r[0].V = 32;
            r[0].inside = true;
            // Each of the eight edge cells connects on the side that faces a missing corner. Here
            // (0,0) joins left, toward the empty (-16,0).
            r[0].connectLeft = true;

            r[1].X = 16;
            r[1].Y = 0;
            r[1].U = 32;
            r[1].V = 32;
            r[1].inside = true;
            r[1].connectRight = true;

            // The row at Y=16 spans X -16 to 32. Its two end cells connect upward, toward the
            // missing corners above them.
            r[2].X = -16;
            r[2].Y = 16;
            r[2].U = 0;
            r[2].V = 48;
            r[2].inside = true;
            r[2].connectUp = true;

            r[3].X = 0;
            r[3].Y = 16;
            r[3].U = 16;
            r[3].V = 48;
            // Middle cells have no connect flags and so link only inside the module.
            r[3].inside = true;

            r[4].X = 16;
            r[4].Y = 16;
            r[4].U = 32;
            r[4].V = 48;
            r[4].inside = true;

            r[5].X = 32;
            r[5].Y = 16;
            r[5].U = 48;
            r[5].V = 48;
            r[5].inside = true;
            r[5].connectUp = true;

            // The row at Y=32 matches the row above, but its end cells connect downward.
            r[6].X = -16;
            r[6].Y = 32;
            r[6].U = 0;
            r[6].V = 64;
            r[6].inside = true;
            r[6].connectDown = true;

            r[7].X = 0;
            r[7].Y = 32;
            r[7].U = 16;
            r[7].V = 64;
            r[7].inside = true;

            r[8].X = 16;
            r[8].Y = 32;
            r[8].U = 32;
            r[8].V = 64;
            r[8].inside = true;

            r[9].X = 32;
            r[9].Y = 32;
            r[9].U = 48;
            r[9].V = 64;
            r[9].inside = true;
            r[9].connectDown = true;

            // The bottom row matches the top row: left cell joins left, right cell joins right.
            r[10].X = 0;
            r[10].Y = 48;
            r[10].U = 16;
            r[10].V = 80;
            r[10].inside = true;
            r[10].connectLeft = true;

            r[11].X = 16;
            r[11].Y = 48;
            r[11].U = 32;
            r[11].V = 80;
            r[11].inside = true;
            r[11].connectRight = true;

            // capacity is set before the tooltip, giving "Stores up to 100 energy.". rate 24 is
            // set afterwards and does not appear in the text.
            Capacitor cap = new Capacitor(r);
            cap.capacity = 100;
            cap.toolTip = "Small Capacitor\nStores up to " + cap.capacity + " energy.";
            cap.rate = 24;
            cap.cost = 84;
            TILEBAG.addModule(mod, cap);

            TILEBAG.deprecate(mod);
            #endregion Small Capacitor object 168 0
            #region Bed object 169 0
            // Bed: three columns by two rows, with texture U = 64 + X and V = 32 + Y on every
            // cell, and airBlocking cleared on all six.
            mod = new Color(255, 176, 107);
            r = new ModTile[6] { new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 64;
            r[0].V = 32;
            r[0].inside = true;
            r[0].airBlocking = false;

            r[1].X = 16;
            r[1].Y = 0;
            r[1].U = 80;
            r[1].V = 32;
            r[1].inside = true;
            r[1].airBlocking = false;

            r[2].X = 32;
            r[2].Y = 0;
            r[2].U = 96;
            r[2].V = 32;
            r[2].inside = true;
            r[2].airBlocking = false;

            r[3].X = 0;
            r[3].Y = 16;
            r[3].U = 64;
            r[3].V = 48;
            r[3].inside = true;
            r[3].airBlocking = false;

            r[4].X = 16;
            r[4].Y = 16;
            r[4].U = 80;
            r[4].V = 48;
            r[4].inside = true;
            r[4].airBlocking = false;

            r[5].X = 32;
            r[5].Y = 16;
            r[5].U = 96;
            r[5].V = 48;
            r[5].inside = true;
            r[5].airBlocking = false;
            // Plain Module. The crew requirement in the tooltip is text only in this block.
            q = new Module(r);
            q.toolTip = "Bed\nYou need one of these for each \ncrewmember on your ship.";
            q.cost = 60; 
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);
            #endregion Bed object 169 0
            #region Bed2 object 170 0
            // Bed2: two columns by three rows. Texture follows U = 112 + X and V = 32 + Y; for
            // example, (0,32) uses (112,64).
            mod = new Color(255, 176, 108);
            r = new ModTile[6] { new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 112;
            r[0].V = 32;
            r[0].inside = true;
            r[0].airBlocking = false;

            r[1].X = 16;
            r[1].Y = 0;
            r[1].U = 128;
            r[1].V = 32;
            r[1].inside = true;
            r[1].airBlocking = false;

            r[2].X = 0;
            r[2].Y = 16;
            r[2].U = 112;
            r[2].V = 48;
            r[2].inside = true;
            r[2].airBlocking = false;

            r[3].X = 16;
            r[3].Y = 16;
            r[3].U = 128;
            r[3].V = 48;
            r[3].inside = true;
            r[3].airBlocking = false;

            r[4].X = 0;
            r[4].Y = 32;
            r[4].U = 112;
            r[4].V = 64;
            r[4].inside = true;
            r[4].airBlocking = false;

            r[5].X = 16;
            r[5].Y = 32;
            r[5].U = 128;
            r[5].V = 64;
            r[5].inside = true;
            r[5].airBlocking = false;
            q = new Module(r);
            q.toolTip = "Bed\nYou need one of these for each \ncrewmember on your ship.";
            q.cost = 60;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);
            #endregion Bed2 object 170 0
            #region Life Support object 171 0
            // Life support: a two-by-two block with texture U = X and V = 96 + Y. Each cell
            // connects on its two outer sides, so power can arrive from any direction.
            mod = new Color(255, 99, 223);
            r = new ModTile[4] { new ModTile(), new ModTile(), new ModTile(), new ModTile() };
            r[0].X = 0;
            r[0].Y = 0;
            r[0].U = 0;
            r[0].V = 96;
            r[0].inside = true;
            r[0].connectLeft = true;
            r[0].connectUp = true;

            r[1].X = 16;
            r[1].Y = 0;
            r[1].U = 16;
            r[1].V = 96;
            r[1].inside = true;
            r[1].connectUp = true;
            r[1].connectRight = true;

            r[2].X = 0;
            r[2].Y = 16;
            r[2].U = 0;
            r[2].V = 112;
            r[2].inside = true;
            r[2].connectLeft = true;
            r[2].connectDown = true;

            r[3].X = 16;
            r[3].Y = 16;
            r[3].U = 16;
            r[3].V = 112;
            r[3].inside = true;
            r[3].connectDown = true;
            r[3].connectRight = true;
            // LifeSupport local; this is the only life support entry in this method.
            LifeSupport ls = new LifeSupport(r);
            ls.toolTip = "Life Support\nTurns energy into air, you will want at \nleast one of these in your ship.";
            // airPerPower is set before it is read into the stat row below.
            ls.airPerPower = 130;
            ls.capacity = 3;
            ls.conversionRate = .5f;
            ls.storageSpace = 10;
            ls.cost = 80;
            ToolTip tt = new ToolTip();
            tt.tip = "Life Support";
            tt.description = "Before energy could be converted into matter humans recycled air by scrubbing out undesirable chemicals and adding the desirable ones. Now we make new air from practically nothing so go ahead, open a window, it's not like you'll run out. This device turns energy into air.";
            // The stat shows airPerPower as text, here "130". The third argument true is passed
            // only on this stat in this method.
            tt.addStat("Air / Energy", ls.airPerPower + "", true);
            // Cost is copied after ls.cost has been set, so the tooltip shows 80.
            tt.cost = ls.cost.ToString();
            ls.tip = tt;
            TILEBAG.addModule(mod, ls);

            TILEBAG.deprecate(mod);
            #endregion Life Support object 171 0
            #region Reactor object 172 0
            // Reactor texture origin. The anchor tile below writes U = 7*32 and V = 16 literally,
            // which equals artx*16 = 224 and arty*16 = 16; changing artx alone would not move the
            // anchor.
            artx = 14;
            arty = 1;
            letterCounter = 0;
            mod = new Color(255, 106, 0);
            // Cell column and row. Each tile sets X = i*16 and Y = j*16, so i=-3, j=4 lands at
            // (-48,64).
            int i = 0;
            int j = 0;
            // Forty cells in an octagon over rows j=0..7, with row widths 2, 4, 6, 8, 8, 6, 4, 2.
            // The widths add up to the array length, so adding a cell means resizing r.
            r = new ModTile[40];
            // Anchor cell with connectUp.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = 7 * 32; r[letterCounter].V = 16; r[letterCounter].inside = true; r[letterCounter].connectUp = true; letterCounter++;
            i = 1; j = 0; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            // Cells on the diagonal edges of the upper half connect up plus left or right. From
            // j=3 down, the edge cells connect sideways, then down plus left or right, and the
            // bottom cell (1,7) connects down.
            i = -1; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 0; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -2; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -1; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -3; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -3; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -2; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -1; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -1; j = 6; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 0; j = 6; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1; j = 6; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2; j = 6; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 0; j = 7; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            // Last tile, with connectDown and no increment, so letterCounter ends at 39.
            i = 1; j = 7; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true;
            // Reactor local; the only reactor in this method.
            Reactor react = new Reactor(r);
            react.thermEfficiency = .85f;
            // Stored as 2.2 × 5, about 11. The tooltip multiplies by 5 again.
            react.suggestedMaxOutput = 2.2f * 5;
            react.heatCapacity = 100f;
            react.explosionOffset = 15;

            // maxTemp is copied from the shared tier1EngineOutputTechRatio value when this line
            // runs, so the reactor keeps whatever that value was at load time.
            react.maxTemp = tier1EngineOutputTechRatio;
            react.cost = 880;
            // Efficiency × 100 shows about 85%, and suggestedMaxOutput × 5 shows about 55
            // energy/second. Other blocks' tooltips also multiply stored rates by 5 when they
            // state amounts per second.
            react.toolTip = "Reactor Core\nA reaction chamber for creating power.\nNeeds at least 1 injector attached\nto function\nEfficiency: " + (react.thermEfficiency * 100) + "%\nSuggested max output: " + react.suggestedMaxOutput*5 +  " energy/second";
            TILEBAG.addModule(mod, react);

            TILEBAG.deprecate(mod);

            #endregion Reactor object 172 0
            #region Big Thruster object 173 0
            // Big thruster texture origin. The anchor reads artx*16 and arty*16, giving (64,64).
            artx = 4;
            arty = 4;
            letterCounter = 0;
            mod = new Color(106,68, 255);
            // Twenty cells in a plus shape: two-wide top and bottom stems (rows 0–1 and 4–5) and a
            // six-wide bar (rows 2–3, columns -2 to 3).
            r = new ModTile[20];

            // Tips of the plus are outside, set preferOutside and connect outward: the top stem
            // connects up, the bar ends left and right, the bottom stem down.
            i = 0; j = 0; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].connectUp = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;
            i = 1; j = 0; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectUp = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;

            // Interior cells set no flags; inside and connects keep their defaults.
            i = 0; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 1; j = 1; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;

            i = -2; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectLeft = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;
            i = -1; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 0; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 1; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 2; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 3; j = 2; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectRight = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;

            i = -2; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectLeft = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;
            i = -1; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 0; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 1; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 2; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 3; j = 3; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectRight = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;

            i = 0; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;
            i = 1; j = 4; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); letterCounter++;

            i = 0; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectDown = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true; letterCounter++;
            i = 1; j = 5; r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].connectDown = true; r[letterCounter].inside = false; r[letterCounter].preferOutside = true;
       
           
            // Thruster local. externalReq 2 matches the two outward cells at each tip.
            Thruster big = new Thruster(r);
            big.artIndex = 29;
            big.externalReq = 2;
            big.capacity = 8f;
            big.rate = 4f;
            // In cell units the plus spans columns -2 to 4 and rows 0 to 6, so offset (1,3) is its
            // middle. Each jet sits on an outer edge: up at (1,0), down at (1,6), left at (-2,3)
            // and right at (4,3).
            big.offset = new Vector2(1, 3);
            big.upJet = new Vector2(1, 0);
            big.downJet = new Vector2(1, 6);
            big.leftJet = new Vector2(-2, 3);
            big.rightJet = new Vector2(4, 3);
            // All four thrust directions are enabled, matching the four jets.
            big.up = true;
            big.right = true;
            big.left = true;
            big.down = true;
            // outputCapacity 1000 and useCost 2, against the large engine's 35000 and 20.
            big.outputCapacity = 1000;
            big.toolTip = "Thruster\nIncreases the ship's maneuverability.\nMore effective further from center of mass";
            big.useCost = 2;
            big.cost = 160;
            TILEBAG.addModule(mod, big);

            TILEBAG.deprecate(mod);

            #endregion Big Thruster object 173 0
            #region Injector object 174 0
            // Injector facing right: texture origin (11,10), 22 cells.
            artx = 11;
            arty = 10;
            letterCounter = 0;
            mod = new Color(255, 106, 1);
            // Rows hold 4, 7, 7 and 4 cells (columns 0..3, -1..5, -1..5, 0..3), which add up to
            // the array length.
            r = new ModTile[22];
            i = 0;
            j = 0;
            // Anchor tile, textured straight from artx and arty.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 2;
            // The only connect flag in this layout: the cell at (5,2) joins to the right.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;

            // Injector local, reused by the next three orientations.
            Injector inj = new Injector(r);
            inj.output = 4;
            inj.cost = 220;
            // output 4 is shown as 4 × 5 = 20 energy each second.
            inj.toolTip = "Injector\nAttach this to your reactor to make it work.\nMore injectors = more power output\nOutput: " + inj.output * 5 + " energy each second";
            TILEBAG.addModule(mod, inj);

            TILEBAG.deprecate(mod);

            #endregion Injector object 174 0
            #region Injector2 object 175 0
            // Injector facing left: texture origin (5,10). The middle rows span columns -2 to 4.
            artx = 5;
            arty = 10;
            letterCounter = 0;
            mod = new Color(255, 106, 2);
            r = new ModTile[22];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 1;
            // The single connection is at (-2,1), on the left end.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;
            // Same output and cost as the right-facing injector, so the variants differ only in
            // shape, art and connection point.
            inj = new Injector(r);
            inj.output = 4;
            inj.cost = 220;
            inj.toolTip = "Injector\nAttach this to your reactor to make it work.\nMore injectors = more power output\nOutput: " + inj.output * 5 + " energy each second";
            TILEBAG.addModule(mod, inj);

            TILEBAG.deprecate(mod);

            #endregion Injector2 object 175 0
            #region Injector3 object 176 0
            // Vertical injector: texture origin (9,4), 22 cells over rows 0 to 6.
            artx = 9;
            arty = 4;
            letterCounter = 0;
            mod = new Color(255, 106, 3);
            r = new ModTile[22];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 0;
            // The only connect flag here is up, at (1,0).
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;
            inj = new Injector(r);
            inj.output = 4;
            inj.cost = 220;
            inj.toolTip = "Injector\nAttach this to your reactor to make it work.\nMore injectors = more power output\nOutput: " + inj.output * 5 + " energy each second";
            TILEBAG.addModule(mod, inj);

            TILEBAG.deprecate(mod);

            #endregion Injector3 object 176 0
            #region Injector object 177 0
            // Second vertical injector: texture origin (9,13).
            artx = 9;
            arty = 13;
            letterCounter = 0;
            mod = new Color(255, 106, 4);
            r = new ModTile[22];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 0;
            // connectUp at (1,0), as in the previous variant.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; letterCounter++;
            i = -1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 6;
            // Also connects down at (0,6), so this variant has two connection points while the
            // other three have one.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; letterCounter++;
            i = 1;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;
            inj = new Injector(r);
            inj.output = 4;
            inj.cost = 220;
            inj.toolTip = "Injector\nAttach this to your reactor to make it work.\nMore injectors = more power output\nOutput: " + inj.output * 5 + " energy each second";
            TILEBAG.addModule(mod, inj);

            TILEBAG.deprecate(mod);

            #endregion Injector object 177 0
            #region Shield Emitter object 180 0
            // Shield emitter: texture origin (18,6), 17 cells: an anchor at (0,0), five rows of
            // three at columns -1 to 1, and a tail at (0,6).
            artx = 18;
            arty = 6;
            letterCounter = 0;
            mod = new Color(0, 148, 255);
            // Every slot is created here, so the lines below set fields without calling new
            // ModTile().
            r = new ModTile[17] {
            new ModTile(),
            
            new ModTile(),
            new ModTile(),
            new ModTile(),

            
            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile()
            };
            i = 0;
            j = 0;
            // The anchor connects left, right and up; the tail at (0,6) connects left, right and
            // down.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectRight = true; r[letterCounter].connectUp = true; letterCounter++;
            i = -1;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectRight = true; r[letterCounter].connectDown = true; letterCounter++;
            // ShieldEmitter local.
            ShieldEmitter se = new ShieldEmitter(r);
            se.capacity = 6;
            se.conversionRate = 3;
            se.shieldStorage = 30;
            // costPerAlpha × 255 ≈ 19.89 is the energy per shield point that the texts report.
            se.costPerAlpha = .078f;
            se.homeOffset = new Vector2(1.5f, 3.5f);
            se.cost = 323;
            // conversionRate × 5 = 15 energy each second, and costPerAlpha × 255 ≈ 19.89 energy
            // per shield.
            se.toolTip = "Shield Emitter\nTurns energy into shield hitpoints.\nUses: " + se.conversionRate * 5 + " energy each second\nCreates 1 shield for each " + se.costPerAlpha * 255 + " energy used";
            tip = new ToolTip();
            tip.tip = "Sheild Emitter";
            tip.description = "A basic shield emitter.";
            tip.cost = se.cost.ToString();
            // Evaluated left to right: 3 × 5 = 15, then ÷ 0.078 ≈ 192.3, then ÷ 255 ≈ 0.75 pixels
            // per second. This equals 15 energy per second divided by 19.89 energy per pixel.
            tip.addStat("Pixels Per Second", (se.conversionRate * 5/se.costPerAlpha / 255) + "");
            tip.addStat("Energy Per Second", (se.conversionRate*5) + "");
            tip.addStat("Energy Per Pixel", ((se.costPerAlpha * 255)) + "");
            se.tip = tip;
            TILEBAG.addModule(mod, se);

            TILEBAG.deprecate(mod);

            #endregion Shield Emitter object 180 0
            #region Supply Cabinet object 181 0
            // Supply cabinet: a two-by-two plain Module with texture origin (6,8) and airBlocking
            // cleared. No connect flags are set.
            artx = 6;
            arty = 8;
            letterCounter = 0;
            mod = new Color(0, 186, 70);
            r = new ModTile[4];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; 
            q = new Module(r);
            q.toolTip = "Supply Cabinet\nCurrently does nothing";
            q.cost = 44;
            TILEBAG.addModule(mod, q);

            TILEBAG.deprecate(mod);

            #endregion Supply Cabinet object 181 0
            #region Small Turret Mount object 182 0
            // Small turret mount: texture origin (16,13). 52 cells over rows 0 to 9, widest at
            // rows 4 and 5 (columns -4 to 5).
            artx = 16;
            arty = 13;
            letterCounter = 0;
            mod = new Color(1, 127, 70);
            // Row widths 2, 2, 6, 6, 10, 10, 6, 6, 2, 2 add up to 52.
            r = new ModTile[52];
            i = 0;
            j = 0;
            // Eight connection cells, two at each extreme: the top pair connects up and outward,
            // the ends of rows 4 and 5 connect sideways plus up or down, and the bottom pair
            // connects down and outward.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectUp = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; r[letterCounter].connectUp = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -4;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectUp = true; letterCounter++;
            i = -3;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; r[letterCounter].connectUp = true; letterCounter++;
            i = -4;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectDown = true; letterCounter++;
            i = -3;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; r[letterCounter].connectDown = true; letterCounter++;
            i = -2;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 6;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 7;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 8;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 8;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 9;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectDown = true; letterCounter++;
            i = 1;
            j = 9;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true;  r[letterCounter].connectDown = true; 
            // Powered mount local, reused by the two tiny mounts below.
            PoweredTurretMount sm = new PoweredTurretMount(r);
            sm.cost = 312;
            sm.toolTip = "Small Turret Mount\nYeah, this is the small one";
            // Pivot cell (0,4).
            sm.pivotX = 0;
            sm.pivotY = 4;
            // Columns -4 to 5 span cell edges -4 to 6 and rows 0 to 9 span 0 to 10, so offset
            // (1,5) is the footprint's middle.
            sm.offset = new Vector2(1, 5);
            sm.rate = 2;
            // Sixteen track slots. Each slot covers π/8 (22.5 degrees), from U to V, and
            // consecutive Sequence numbers share an edge, so together the slots cover -π to π.
            sm.track = new TurretTrackLocator[16];
            sm.mountType = MountType.s_e;
            // Reset to index the track array instead of tiles.
            letterCounter = 0;
            sm.track[letterCounter] = new TurretTrackLocator();
            // Track X and Y are whole cell numbers, not multiplied by 16 as tile offsets are. Slot
            // 0, at (1,-3) above the mount, covers -π to -7π/8.
            sm.track[letterCounter].X = 1; sm.track[letterCounter].Y = -3; sm.track[letterCounter].Sequence = 0; sm.track[letterCounter].U = (float)-Math.PI; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 7; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 4; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 1; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 7; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 6; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 7; sm.track[letterCounter].Y = 1; sm.track[letterCounter].Sequence = 2; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 6; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 5; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 8; sm.track[letterCounter].Y = 4; sm.track[letterCounter].Sequence = 3; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 5; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 4; letterCounter++;

            // Slots 4–7 run down the right-hand side, from X=8 toward (1,12) below the mount. The
            // negative angles all fall on the positive-X side.
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 8; sm.track[letterCounter].Y = 5; sm.track[letterCounter].Sequence = 4; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 4; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 3; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 7; sm.track[letterCounter].Y = 8; sm.track[letterCounter].Sequence = 5; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 3; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 2; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 4; sm.track[letterCounter].Y = 11; sm.track[letterCounter].Sequence = 6; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 2; sm.track[letterCounter].V = -(float)(Math.PI / 8); letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 1; sm.track[letterCounter].Y = 12; sm.track[letterCounter].Sequence = 7; sm.track[letterCounter].U = -(float)(Math.PI / 8); sm.track[letterCounter].V = 0; letterCounter++;

            // Slot 8, at (0,12), starts at angle 0. Slots 9–15 climb back up the left side to
            // (0,-3), ending at π.
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 0; sm.track[letterCounter].Y = 12; sm.track[letterCounter].Sequence = 8; sm.track[letterCounter].U = 0; sm.track[letterCounter].V = (float)(Math.PI / 8); letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -3; sm.track[letterCounter].Y = 11; sm.track[letterCounter].Sequence = 9; sm.track[letterCounter].U = (float)(Math.PI / 8); sm.track[letterCounter].V = (float)(Math.PI / 8) * 2; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -6; sm.track[letterCounter].Y = 8; sm.track[letterCounter].Sequence = 10; sm.track[letterCounter].U = (float)(Math.PI / 8) * 2; sm.track[letterCounter].V = (float)(Math.PI / 8) * 3; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -7; sm.track[letterCounter].Y = 5; sm.track[letterCounter].Sequence = 11; sm.track[letterCounter].U = (float)(Math.PI / 8) * 3; sm.track[letterCounter].V = (float)(Math.PI / 8) * 4; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -7; sm.track[letterCounter].Y = 4; sm.track[letterCounter].Sequence = 12; sm.track[letterCounter].U = (float)(Math.PI / 8) * 4; sm.track[letterCounter].V = (float)(Math.PI / 8) * 5; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -6; sm.track[letterCounter].Y = 1; sm.track[letterCounter].Sequence = 13; sm.track[letterCounter].U = (float)(Math.PI / 8) * 5; sm.track[letterCounter].V = (float)(Math.PI / 8) * 6; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -3; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 14; sm.track[letterCounter].U = (float)(Math.PI / 8) * 6; sm.track[letterCounter].V = (float)(Math.PI / 8) * 7; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            // The last slot has no increment, so letterCounter stops at 15.
            sm.track[letterCounter].X = 0; sm.track[letterCounter].Y = -3; sm.track[letterCounter].Sequence = 15; sm.track[letterCounter].U = (float)(Math.PI / 8) * 7; sm.track[letterCounter].V = (float)Math.PI;
            TILEBAG.addModule(mod, sm);

            TILEBAG.deprecate(mod);
            #endregion Small Turret Mount object 182 0
            #region Tiny Turret Mount object 183 0
            // Tiny turret mount: texture origin (3,13), 20 cells in rows of 2, 2, 6, 6, 2, 2.
            artx = 3;
            arty = 13;
            letterCounter = 0;
            mod = new Color(0, 127, 70);
            r = new ModTile[20];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            // Connection cells: (0,1) left and (1,1) right, (-1,2) and (2,2) up, (-1,3) and (2,3)
            // down, (0,4) left and (1,4) right.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true ; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true;  letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;
            sm = new PoweredTurretMount(r);
            // The track array is allocated before its slots are filled below.
            sm.track = new TurretTrackLocator[16];
            sm.cost = 120;
            // rate 1, half the small mount's 2.
            sm.rate = 1;
            sm.pivotX = 0;
            sm.pivotY = 2;
            sm.mountType = MountType.t_e;
            // Columns -2 to 3 span edges -2 to 4 and rows 0 to 5 span 0 to 6, so (1,3) is the
            // middle. The pivot is at (0,2).
            sm.offset = new Vector2(1, 3);
            sm.toolTip = "Tiny Turret Mount\nThe smallest mount that exists";
            letterCounter = 0;
            sm.track[letterCounter] = new TurretTrackLocator();
            // Same sixteen angle slices as the small mount, on a tighter ring: X from -4 to 5 and
            // Y from -2 to 7.
            sm.track[letterCounter].X = 1; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 0; sm.track[letterCounter].U = (float)-Math.PI; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 7; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 2; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 1; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 7; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 6; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 5; sm.track[letterCounter].Y = 1; sm.track[letterCounter].Sequence = 2; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 6; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 5; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 5; sm.track[letterCounter].Y = 2; sm.track[letterCounter].Sequence = 3; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 5; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 4; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 5; sm.track[letterCounter].Y = 3; sm.track[letterCounter].Sequence = 4; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 4; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 3; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 5; sm.track[letterCounter].Y = 4; sm.track[letterCounter].Sequence = 5; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 3; sm.track[letterCounter].V = -(float)(Math.PI / 8) * 2; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 2; sm.track[letterCounter].Y = 7; sm.track[letterCounter].Sequence = 6; sm.track[letterCounter].U = -(float)(Math.PI / 8) * 2; sm.track[letterCounter].V = -(float)(Math.PI / 8); letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            // Slot 7 at (1,7) ends at angle 0, and slot 8 at (0,7) starts there.
            sm.track[letterCounter].X = 1; sm.track[letterCounter].Y = 7; sm.track[letterCounter].Sequence = 7; sm.track[letterCounter].U = -(float)(Math.PI / 8); sm.track[letterCounter].V = 0; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 0; sm.track[letterCounter].Y = 7; sm.track[letterCounter].Sequence = 8; sm.track[letterCounter].U = 0; sm.track[letterCounter].V = (float)(Math.PI / 8); letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -1; sm.track[letterCounter].Y = 7; sm.track[letterCounter].Sequence = 9; sm.track[letterCounter].U = (float)(Math.PI / 8); sm.track[letterCounter].V = (float)(Math.PI / 8) * 2; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -4; sm.track[letterCounter].Y = 4; sm.track[letterCounter].Sequence = 10; sm.track[letterCounter].U = (float)(Math.PI / 8) * 2; sm.track[letterCounter].V = (float)(Math.PI / 8) * 3; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -4; sm.track[letterCounter].Y = 3; sm.track[letterCounter].Sequence = 11; sm.track[letterCounter].U = (float)(Math.PI / 8) * 3; sm.track[letterCounter].V = (float)(Math.PI / 8) * 4; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -4; sm.track[letterCounter].Y = 2; sm.track[letterCounter].Sequence = 12; sm.track[letterCounter].U = (float)(Math.PI / 8) * 4; sm.track[letterCounter].V = (float)(Math.PI / 8) * 5; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -4; sm.track[letterCounter].Y = 1; sm.track[letterCounter].Sequence = 13; sm.track[letterCounter].U = (float)(Math.PI / 8) * 5; sm.track[letterCounter].V = (float)(Math.PI / 8) * 6; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = -1; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 14; sm.track[letterCounter].U = (float)(Math.PI / 8) * 6; sm.track[letterCounter].V = (float)(Math.PI / 8) * 7; letterCounter++;
            sm.track[letterCounter] = new TurretTrackLocator();
            sm.track[letterCounter].X = 0; sm.track[letterCounter].Y = -2; sm.track[letterCounter].Sequence = 15; sm.track[letterCounter].U = (float)(Math.PI / 8) * 7; sm.track[letterCounter].V = (float)Math.PI;
            TILEBAG.addModule(mod, sm);

            TILEBAG.deprecate(mod);
            #endregion Tiny Turret Mount object 183 0

            #region Tiny Gun Mount object 184 0
            // Tiny gun mount: three columns by six rows with texture origin (6,18). It connects up
            // at (1,0) and down at (1,5).
            artx = 6;
            arty = 18;
            letterCounter = 0;
            mod = new Color(2, 127, 70);
            // Eighteen slots are created up front.
            r = new ModTile[18] { new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile(), new ModTile() };
            i = 0;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; r[letterCounter].inside = true;  letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true;r[letterCounter].connectUp = true;  letterCounter++;
            i = 2;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true;  letterCounter++;
            i = 2;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; 
            sm = new PoweredTurretMount(r);
            // A zero-length track array gives this mount no track slots at all, which matches its
            // single firing direction.
            sm.track = new TurretTrackLocator[0];
            sm.cost = 100;
            // rate 4 is higher than the turret mounts' 1 and 2, in line with the faster charging
            // described in the tooltip.
            sm.rate = 4;
            sm.pivotX = 1;
            sm.pivotY = 2;
            // Columns 0 to 2 span edges 0 to 3, so 1.5 is the horizontal middle and 3 is the
            // middle of rows 0 to 5.
            sm.offset = new Vector2(1.5f, 3);
            sm.mountType = MountType.t_e;
            sm.toolTip = "Tiny Gun Mount\nCan only fire in 1 direction\nbut charges much faster than turret mounts";
            letterCounter = 0;
            TILEBAG.addModule(mod, sm);

            TILEBAG.deprecate(mod);
            #endregion Tiny Gun Mount object 184 0
            #region Gun Charger object 185 0
            // artx and arty are set, but the anchor below uses getx(0) and gety(0) rather than
            // artx*16 and arty*16.
            artx = 15;
            arty = 21;
            mod = new Color(3, 127, 70);
            letterCounter = 0;
            
            // Sixty-four slots are created up front, so the tile lines below only set fields.
            r = new ModTile[64] {
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),

 
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),

            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(),
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 

            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 

            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile(),
            new ModTile(), 
            new ModTile(), 
            new ModTile(), 
            new ModTile()
            };

            i = 0;
            j = 0;
            // Rows 0 and 9 hold only columns 0 and 3, and rows 1 and 8 skip columns 1 and 2, so a
            // notch runs into the top and the bottom. Row widths 2, 6, 8, 10, 6, 6, 10, 8, 6, 2
            // add up to 64.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 3;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -2;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectLeft = true;  letterCounter++;
            i = -1;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true;  letterCounter++;
            i = 3;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true;  letterCounter++;
            i = 4;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; r[letterCounter].connectUp = true;  letterCounter++;
            i = -2;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -3;
            j = 3;
            // Row 3 widens to columns -3 and 6. Its corner cells connect down plus outward, and
            // the cells next to them connect down.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectLeft = true;  letterCounter++;
            i = -2;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true;  letterCounter++;
            i = -1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; letterCounter++;
            i = 6;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -1;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 4;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 5;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -3;
            j = 6;
            // Row 6 mirrors row 3: the outer cells connect up, and the corners also connect
            // outward.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectUp = true; letterCounter++;
            i = -2;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true;  letterCounter++;
            i = -1;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true;  letterCounter++;
            i = 6;
            j = 6;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectUp = true; r[letterCounter].connectRight = true; letterCounter++;
            i = -2;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -1;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 1;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 2;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 3;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 4;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 7;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = -2;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = -1;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 0;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true;  letterCounter++;
            i = 3;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 4;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; letterCounter++;
            i = 5;
            j = 8;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectRight = true; r[letterCounter].connectDown = true;  letterCounter++;
            i = 0;
            j = 9;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 3;
            j = 9;
            // The last tile has no increment, so letterCounter ends at 63.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].connectDown = true;  r[letterCounter].connectLeft = true;
            // GunCharger local; the only charger here.
            GunCharger gc = new GunCharger(r);
            gc.rate = 6;
            // rate 6 is shown as 6 × 5 = 30 transfer per second.
            gc.toolTip = "Gun Charger\nUses " + gc.rate * 5 + " Transfer / Second\nto charge attached turrets";
            // capacity is copied from rate at this point (6) and does not change if rate is
            // changed later.
            gc.capacity = gc.rate;
            gc.cost = 120;
            TILEBAG.addModule(mod, gc);

            TILEBAG.deprecate(mod);
            #endregion Gun Charger object 185 0
            #region Heat Sink object 186 0
            // Heat sink: texture origin (12,8), with the anchor again taken from getx(0) and
            // gety(0).
            artx = 12;
            arty = 8;
            letterCounter = 0;
            mod = new Color(255, 106, 5);
            r = new ModTile[4];
            i = 0;
            j = 0;
            // Four outside cells with preferOutside. Each connects on its two outer sides, so
            // conduits can meet the sink from any direction.
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].connectUp = true; r[letterCounter].connectLeft = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].connectUp = true; r[letterCounter].connectRight = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].connectLeft = true; r[letterCounter].connectDown = true; letterCounter++;
            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].connectRight = true; r[letterCounter].connectDown = true;
            // Radiator local.
            Radiator rad = new Radiator(r);
            rad.dissopationRate = .2f;
            // dissopationRate 0.2 is shown as 0.2 × 5 = 1 heat per second.
            rad.toolTip = "Heat Sink\nConnect to reactors via conduits\nDissipates " + rad.dissopationRate * 5 + " heat / second";
            // externalReq 2, the same value as the big thruster.
            rad.externalReq = 2;
            rad.cost = 24;
            TILEBAG.addModule(mod, rad);

            TILEBAG.deprecate(mod);
            #endregion Heat Sink object 186 0
            #region Airlock object 187 0
            // Airlock: a four-by-four block with texture origin (2,20). Every cell is outside and
            // sets airBlocking.
            artx = 2;
            arty = 20;
            letterCounter = 0;
            mod = new Color(128, 0, 255);
            r = new ModTile[16] {new ModTile(), new ModTile(), new ModTile(), new ModTile() ,
             new ModTile(), new ModTile(), new ModTile(), new ModTile() ,
             new ModTile(), new ModTile(), new ModTile(), new ModTile() ,
             new ModTile(), new ModTile(), new ModTile(), new ModTile()
            };
            i = 0;
            j = 0;
            // The anchor writes 0 directly for X and Y, which is what i*16 and j*16 give here.
            r[letterCounter].X = 0; r[letterCounter].Y = 0;r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = true; letterCounter++;
            i = 1;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 2;
            j = 0;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 3;
            j = 0;
            // The four corners set blocking; every other cell clears it.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = true; letterCounter++;
            i = 0;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 1;
            j = 1;
            // The four centre cells clear preferOutside, while the border cells set it.
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = false; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 2;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = false; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 3;
            j = 1;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 0;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 1;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = false; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 2;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = false; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 3;
            j = 2;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 0;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = true; letterCounter++;
            i = 1;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 2;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = false; letterCounter++;
            i = 3;
            j = 3;
            r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = false; r[letterCounter].preferOutside = true; r[letterCounter].airBlocking = true; r[letterCounter].blocking = true;
            Airlock al = new Airlock(r);
            // Spots sit at the midpoints of the block's edges on a 0 to 4 cell span: right (4,2),
            // left (0,2), up (2,0), down (2,4).
            al.rightSpot = new Vector2(4, 2);
            al.leftSpot = new Vector2(0, 2);
            al.upSpot = new Vector2(2, 0);
            al.downSpot = new Vector2(2, 4);
            // Pivot cell (1,1).
            al.pivotX = 1;
            al.pivotY = 1;
            al.toolTip = "Airlock\nUseful when you don't want to die alone in\na spaceship designed without doors";
            // externalReq 4, the same value as the large engine.
            al.externalReq = 4;
            al.cost = 64;
            TILEBAG.addModule(mod, al);

            TILEBAG.deprecate(mod);
            #endregion Airlock object 187 0
            #region Control Print object 188 0
            // Navigation selector: texture origin (11,2), one inside cell that sets blocking and
            // clears airBlocking.
            artx = 11;
            arty = 2;
            letterCounter = 0;
            mod = new Color(255, 75, 0);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            ConsoleConnect cc = new ConsoleConnect(r);
            // Group 0 is navigation. The keys (255,75,1) to (255,75,8) below carry gun groups 1 to
            // 8, so the blue channel equals the group number.
            cc.group = 0;
            cc.toolTip = "Navigation Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Navigation Selector";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to your bridge and the bridge will be able to control all engines. Place more of them next to weapons and the bridge will be able to fire those weapons.";
            // Cost 1 is copied to the tip after cc.cost has been set.
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            // All nine selectors go into spStartMods and none is deprecated.
            spStartMods.Add(mod);

            #endregion Control Print object 188 0
            #region Control Print object 189 0
            // Gun group 1: texture origin (12,7).
            artx = 12;
            arty = 7;
            letterCounter = 0;
            mod = new Color(255, 75, 1);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            // The group number is the only field, apart from key, art and text, that tells the
            // selectors apart.
            cc.group = 1;
            cc.toolTip = "Gun Group 1 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 1";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 189 0
            #region Control Print object 190 0
            // Gun group 2: texture origin (12,2).
            artx = 12;
            arty = 2;
            letterCounter = 0;
            mod = new Color(255, 75, 2);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 2;
            cc.toolTip = "Gun Group 2 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 2";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 190 0
            #region Control Print object 191 0
            // Gun group 3: texture origin (17,2).
            artx = 17;
            arty = 2;
            letterCounter = 0;
            mod = new Color(255, 75, 3);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 3;
            cc.toolTip = "Gun Group 3 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 3";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 191 0
            #region Control Print object 192 0
            // Gun group 4: texture origin (18,3). Groups 5 to 8 below reuse this same art.
            artx = 18;
            arty = 3;
            letterCounter = 0;
            mod = new Color(255, 75, 4);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 4;
            cc.toolTip = "Gun Group 4 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 4";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 192 0
            #region Control Print object 193 0
            // Gun group 5, with the same art as group 4.
            artx = 18;
            arty = 3;
            letterCounter = 0;
            mod = new Color(255, 75, 5);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 5;
            cc.toolTip = "Gun Group 5 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 5";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 193 0
            #region Control Print object 194 0
            // Gun group 6, with the same art as group 4.
            artx = 18;
            arty = 3;
            letterCounter = 0;
            mod = new Color(255, 75, 6);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 6;
            cc.toolTip = "Gun Group 6 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 6";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 194 0
            #region Control Print object 195 0
            // Gun group 7, with the same art as group 4.
            artx = 18;
            arty = 3;
            letterCounter = 0;
            mod = new Color(255, 75, 7);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 7;
            cc.toolTip = "Gun Group 7 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 7";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 195 0
            #region Control Print object 196 0
            // Gun group 8, the last selector, with the same art as group 4.
            artx = 18;
            arty = 3;
            letterCounter = 0;
            mod = new Color(255, 75, 8);
            r = new ModTile[1];
            i = 0;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; r[letterCounter].blocking = true;
            cc = new ConsoleConnect(r);
            cc.group = 8;
            cc.toolTip = "Gun Group 8 Selector\nPlace next to a console to determine\nthe console's function\nPlace next to turrets to assign them";
            cc.cost = 1;
            tip = new ToolTip();
            tip.tip = "Gunnery Selector 8";
            tip.description = "This is what passes for ship wiring. Place one of these adjacent to any control room to create a gunnery control room. Place more of them next to weapons and the room will be able to fire those weapons.";
            tip.cost = cc.cost.ToString();
            cc.tip = tip;
            TILEBAG.addModule(mod, cc);
            spStartMods.Add(mod);
            #endregion Control Print object 196 0
            #region Medium Control Node object 197 0
            // First of four six-cell consoles keyed (124,0,0) down to (121,0,0). All are plain
            // ConsoleAccess at cost 50, with airBlocking cleared on every cell.
            artx = 0;
            arty = 8;
            letterCounter = 0;
            mod = new Color(124, 0, 0);
            r = new ModTile[6];
            i = 0;
            j = 0;
            // Row 0 spans columns 0 to 3, and row 1 holds only columns 0 and 3: an arch that opens
            // downward.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false;letterCounter++;

            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 2;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 3;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 3;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            // ConsoleAccess local, reused by the next three orientations.
            ConsoleAccess con = new ConsoleAccess(r);
            con.toolTip = "Control Console\nThis is how you control your ship.\nneeds to have a role designated by a\nselector tile";
            con.cost = 50;
            TILEBAG.addModule(mod, con);

            TILEBAG.deprecate(mod);
            #endregion Medium Control Node object 197 0
            #region Medium Control Node object 198 0
            // Second console: texture origin (0,14).
            artx = 0;
            arty = 14;
            letterCounter = 0;
            mod = new Color(123, 0, 0);
            r = new ModTile[6];
            i = 0;
            j = 0;
            // Cells (0,0), (1,0), (0,1), (0,2), (0,3), (1,3): the same arch turned to open right.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false;letterCounter++;

            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            con = new ConsoleAccess(r);
            con.toolTip = "Control Console\nThis is how you control your ship.\nneeds to have a role designated by a\nselector tile";
            con.cost = 50;
            TILEBAG.addModule(mod, con);

            TILEBAG.deprecate(mod);
            #endregion Medium Control Node object 198 0
            #region Medium Control Node object 199 0
            // Third console: texture origin (6,14).
            artx = 6;
            arty = 14;
            letterCounter = 0;
            mod = new Color(122, 0, 0);
            r = new ModTile[6];
            i = 0;
            j = 0;
            // Cells (0,0), (1,0), (1,1), (1,2), (0,3), (1,3): the arch opening left.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false;letterCounter++;

            i = 1;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 1;
            j = 2;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 1;
            j = 3;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            con = new ConsoleAccess(r);
            con.toolTip = "Control Console\nThis is how you control your ship.\nneeds to have a role designated by a\nselector tile";
            con.cost = 50;
            TILEBAG.addModule(mod, con);

            TILEBAG.deprecate(mod);
            #endregion Medium Control Node object 199 0
            #region Medium Control Node object 200 0
            // Fourth console: texture origin (2,18).
            artx = 2;
            arty = 18;
            letterCounter = 0;
            mod = new Color(121, 0, 0);
            r = new ModTile[6];
            i = 0;
            j = 0;
            // Row 0 holds only columns 0 and 3, and row 1 is full: the arch opening upward.
            r[letterCounter] = new ModTile(); r[letterCounter].X = 0; r[letterCounter].Y = 0; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false;letterCounter++;

            i = 3;
            j = 0;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 0;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 1;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 2;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;

            i = 3;
            j = 1;
            r[letterCounter] = new ModTile(); r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16; r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); r[letterCounter].inside = true; r[letterCounter].airBlocking = false; letterCounter++;
            con = new ConsoleAccess(r);
            con.toolTip = "Control Console\nThis is how you control your ship.\nneeds to have a role designated by a\nselector tile";
            con.cost = 50;
            TILEBAG.addModule(mod, con);

            TILEBAG.deprecate(mod);
            #endregion Medium Control Node object 200 0
            #region Large Engine object 209 0
            // Large engine: texture origin (26,0), giving the anchor texture (416,0).
            artx = 26;
            arty = 0;
            letterCounter = 0;
            mod = new Color(163, 184, 255);
            // 266 cells: 2 in row 0, 10 in each of the 11 wide rows, 8 in each of two rows and 6
            // in each of the other 23 rows, which adds up to 266. Changing any row width means
            // resizing r.
            r = new ModTile[266];
            // One pass per row, from 0 to 36.
            for (j = 0; j <= 36; j++)
            {
                int rowStart;
                int rowEnd;
                // Width table: row 0 is columns 0 to 1; rows 9–15 and 31–34 are -4 to 5; rows 30
                // and 35 are -3 to 4; every other row is -2 to 3.
                if (j == 0) { rowStart = 0; rowEnd = 1; }
                else if ((j >= 9 && j <= 15) || (j >= 31 && j <= 34)) { rowStart = -4; rowEnd = 5; }
                else if (j == 30 || j == 35) { rowStart = -3; rowEnd = 4; }
                else { rowStart = -2; rowEnd = 3; }

                for (i = rowStart; i <= rowEnd; i++)
                {
                    // Each cell gets its own new ModTile before its fields are written.
                    r[letterCounter] = new ModTile();
                    r[letterCounter].X = i * 16; r[letterCounter].Y = j * 16;
                    // letterCounter is 0 only for the first cell, (0,0), because row 0 starts at
                    // column 0; that cell takes artx and arty directly.
                    if (letterCounter == 0) { r[letterCounter].U = artx * 16; r[letterCounter].V = arty * 16; }
                    else { r[letterCounter].U = getx(i); r[letterCounter].V = gety(j); }
                    // Row 36 is the only outside row and the only one that sets preferOutside.
                    r[letterCounter].inside = j != 36;
                    if (j == 36) r[letterCounter].preferOutside = true;
                    // Only row 1, columns -1 and 2, connect up. These are the cells just beside
                    // the two-cell top row, so their top sides are exposed.
                    if (j == 1 && (i == -1 || i == 2)) r[letterCounter].connectUp = true;
                    // Unlike the hand-written blocks, this loop increments after every cell, so
                    // letterCounter ends at 266 rather than 265.
                    letterCounter++;
                }
            }
            // Engine local; the only engine in this method. No toolTip is set for it here.
            Engine eng = new Engine(r);
            eng.externalReq = 4;
            eng.capacity = 120f;
            eng.rate = 16f;
            // Columns -4 to 5 span edges -4 to 6, so 1 is the horizontal middle, and 37 is the
            // bottom edge below row 36.
            eng.offset = new Vector2(1, 37);
            // outputCapacity 35000 and useCost 20, against the big thruster's 1000 and 2.
            eng.outputCapacity = 35000f;
            eng.useCost = 20f;
            eng.cost = 1900;
            // size is set only on this entry in this method.
            eng.size = 1;
            TILEBAG.addModule(mod, eng);

            TILEBAG.deprecate(mod);
            #endregion Large Engine object 209 0
        }


    }
}
