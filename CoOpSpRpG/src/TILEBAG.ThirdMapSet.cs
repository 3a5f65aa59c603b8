/*
 * Registers a long, fixed list of ship module tiles in one pass, each under its own Color id,
 * using tile layouts read from modsData. Each step moves col to the next id. It then either copies
 * col into fakeCol to start a new layout, or leaves fakeCol alone so the id becomes a turned copy
 * of the previous layout. Then it calls buildMod, configures a typed module object and passes it
 * to addModule. The locals col, fakeCol, mod, toolTip, module, screenAccess and dataCenter stay
 * live across blocks, so layout keys and some costs depend on earlier blocks. Some ids are
 * afterwards deprecated, blacklisted or paired through setMirrorColor.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
	public static partial class TILEBAG
	{
		/// <summary>
		/// Registers the tier-2 and later module tiles. Each tile id is a Color whose R and B pick
		/// a block and whose G is the index inside it. Every block runs in order: pick the id,
		/// build the tile layout from modsData, set stats, attach a tooltip, register. The order
		/// matters wherever a later line reads a variable set by an earlier block.
		/// </summary>
		public static void loadTilesImproved3(Color[][][] modsData)
		{
			//this array is used to build the tiles.

			ToolTip toolTip;

			// Only some blocks read this variable: the early structure tiles, every later
			// structure base, the siege launch tubes and the magazine. Most other blocks write the
			// literal 2. Changing the value here therefore moves only the tiles that read sheet
			// and leaves the rest where they are.
			int sheet = 2;
			// col is the id each module is registered under. Color is a struct, so changing col.G
			// later never changes a copy already taken.
			Color col = new Color(145, 000, 24); //col.B defines id color
			// fakeCol is the id whose pixel layout buildMod reads. A run of variants reuses one
			// layout by leaving fakeCol alone while col.G moves on.
			Color fakeCol = new Color(145, 000, 24);//col.B defines id color

			////tier2a
			ModTile[] mod;

			// Within most of this method R stays 145 and B stays 24, so G alone tells the ids
			// apart. Each later block assigns a new G before calling addModule. Reusing a G value
			// in the same R and B block would register a second module under an id already taken.
			col.G = 0;
			// Copies the current id into the layout key. Variants that follow without this line
			// are built from this same layout, and addModule's last argument picks their rotation.
			fakeCol = col;
			// buildMod is given fakeCol, not col, and returns one ModTile per tile of that layout.
			// mod.Length is the tile count, and both the integrity and cost formulas below read
			// it. Those lines must therefore stay after this call and before mod is overwritten by
			// the next block.
			mod = buildMod(fakeCol, modsData);

			// Each block builds a fresh Structure even though the variable name is reused. Every
			// addModule call therefore receives its own object, and a later block that changes
			// structure's fields never alters a module already registered.
			Structure structure = new Structure(mod);
			// Integrity grows faster than tile count, so bigger pieces give more per tile. For
			// example, 4 tiles give (25 + 4) * 4 = 116 and 9 tiles give 34 * 9 = 306.
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			// The short text is built after integrityAdded is set, so the number shown is the one
			// stored. For a 6-tile layout it reads "Provides 186 structural integrity.", because
			// (25 + 6) * 6 = 31 * 6 = 186.
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			// Cost is linear at 6 per tile, e.g. 4 tiles cost 24.
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			// Only the first tile of each layout group gets a full ToolTip. The rotated variants
			// registered after it carry just the short toolTip string.
			toolTip = new ToolTip();
			// Every structure base in this method writes this same heading and the same long
			// description. A wording change has to be repeated in each base block to keep the
			// structure tooltips alike.
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			// The tooltip keeps the cost as text, copied once at this point. It has to come after
			// structure.cost is final, because a later change to the field would not reach this
			// string.
			toolTip.cost = "" + structure.cost;
			// The integrity figure appears again as a stat row. A trailing true is passed for the
			// first stat row of most tooltips in this method, such as Optimal Output and Thrust.
			// The rows after it pass false.
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			// The ToolTip is attached only after its heading, description, cost and stats are
			// filled in. The Structure is then complete when addModule receives it below.
			structure.tip = toolTip;

			// The last argument is the rotation index for this layout. 0 is the unrotated base.
			addModule(col, fakeCol, structure, 0);

			//tier2b
			col.G = 1;
			// fakeCol is not reset here, so this variant reuses the layout read for the previous
			// base tile. It is registered under the new col.G with rotation 1.
			mod = buildMod(fakeCol, modsData);
			// A new Structure is made for this variant even though its layout key is the same as
			// the base's. The two registrations share no object, so stats can differ between them
			// if a block ever sets them differently.
			structure = new Structure(mod);
			// The integrity formula is written out again in every variant block rather than read
			// from the base. A change to the rule has to be made in each block, or the base and
			// its turned copies would report different integrity.
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;
			addModule(col, fakeCol, structure, 1);

			//tier2c
			col.G = 2;
			// G=2 opens a new layout group by copying col into fakeCol. The G=3 block that follows
			// leaves fakeCol at 2 and registers the turned copy of this layout.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			// fakeCol was reset at the top of this tier2c block, so this is a new base layout and
			// takes rotation 0 again.
			addModule(col, fakeCol, structure, 0);

			//tier2d
			col.G = 3;
			// fakeCol still holds G=2 at this point, so id G=3 is built from the tier2c layout
			// rather than a layout of its own.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;
			// Rotation 1 again. The index counts turns of the current base layout, not a running
			// number across the whole method, so each new group restarts from its own base.
			addModule(col, fakeCol, structure, 1);

			//tier2e
			col.G = 4;
			// New base at G=4. Its only turned copy follows as G=5 with rotation 1.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);


			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);

			//tier2f - line
			col.G = 5;
			// The G=4 layout is read again, this time for id G=5, because fakeCol was not moved.
			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;
			addModule(col, fakeCol, structure, 1);

			//tier2g
			col.G = 6;
			// G=6 base. The next three ids, 7, 8 and 9, all read this one layout and register
			// rotations 1, 4 and 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);

			//tier2h
			col.G = 7;
			// fakeCol still holds G=6, so ids 7, 8 and 9 are all built from that layout. Only
			// col.G and the rotation index change from block to block.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			// The sheet is written as the literal 2 here. That is the same value as sheet, which
			// is set once at the top of the method.
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 8;
			// Id G=8 is the second turned copy of the G=6 layout. It repeats every stat line
			// because a new Structure is built.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			// A run of variants can use rotation indices that skip numbers (1, 4, 7 here). Only
			// these orientations are registered for the layout.
			addModule(col, fakeCol, structure, 4);

			col.G = 9;
			// Id G=9 is the last turn of the G=6 layout. The next block resets fakeCol and starts
			// a new group.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//tier2i
			col.G = 10;
			// G=10 base. Ids 11 to 13 follow with rotations 1, 4 and 7, the same rotation set as
			// the G=6 group.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;

			addModule(col, fakeCol, structure, 0);

			//tier2j
			col.G = 11;
			// fakeCol holds G=10 for this block and the next two, so ids 11, 12 and 13 share that
			// layout.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 12;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 13;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//tier2k
			col.G = 14;
			// G=14 base, followed by ids 15 to 17 with rotations 1, 4 and 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 15;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 16;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 17;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 18;
			// G=18 base. From here to G=34 every structure group has one base and three turned
			// copies. The rotation indices differ from group to group.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 19;
			// The layout of G=18 is read for id G=19, and the two later ids of this group read it
			// as well.
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 20;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 21;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 22;
			// G=22 base, with turned copies at ids 23, 24 and 25 using rotations 1, 4 and 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 23;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 24;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 25;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 26;
			// G=26 base. Its three copies use rotations 4, 3 and 7 instead of 1, 4 and 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 27;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			// This group registers rotations 4, 3 and 7, with no rotation 1.
			addModule(col, fakeCol, structure, 4);

			// Rotation 3 is registered after rotation 4 here. The calls are made in id order, not
			// in rotation order, so ids 27, 28 and 29 carry 4, 3 and 7.
			col.G = 28;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 29;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 30;
			// G=30 base. Copies 31 to 33 use the same 4, 3, 7 set as the previous group.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 31;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 32;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 33;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 34;
			// G=34 base. Copies 35 to 37 again use rotations 4, 3 and 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 35;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 36;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 37;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 38;
			// G=38 base. Seven ids, 39 to 45, are built from this one layout, the largest set of
			// turned copies so far.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 39;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 40;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			// This group registers all eight rotation indices from 1 to 7 after its base.
			addModule(col, fakeCol, structure, 2);

			col.G = 41;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 42;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 43;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 44;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			col.G = 45;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 46;
			// G=46 base. Copies 47 to 53 take rotations 1 to 7 in order, so each id equals 46 plus
			// its rotation, e.g. 47 = 46 + 1 and 53 = 46 + 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 47;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 48;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 2);

			col.G = 49;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 50;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 51;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 52;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			col.G = 53;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 54;
			// G=54 base. Again each copy's id is 54 plus its rotation, giving ids 55 to 61.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 55;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 56;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 2);

			col.G = 57;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 58;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 59;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 60;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			col.G = 61;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 62;
			// G=62 base. Ids 63 to 69 are 62 plus rotation 1 to 7.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 63;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 64;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 2);

			col.G = 65;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 3);

			col.G = 66;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 4);

			col.G = 67;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 68;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			col.G = 69;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 7);

			//t2.5x
			col.G = 70;
			// G=70 base. Its three copies use rotations 1, 5 and 6, so ids no longer equal base
			// plus rotation: G=72 carries rotation 5, not 2.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 71;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 72;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 73;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			//t2.5x
			col.G = 74;
			// G=74 base. Copies 75 to 77 use rotations 1, 5 and 6, like the G=70 group.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 75;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 76;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 5);

			col.G = 77;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);

			//t2.5x
			col.G = 78;
			// G=78 base, the last structure group. Its copies at 79, 80 and 81 use rotations 1, 2
			// and 6.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = sheet;

			toolTip = new ToolTip();
			toolTip.tip = "Structure";
			toolTip.description = "Big ships have a lot of inertia and if you " +
									"don't want them to fall apart every time they " +
									"take a hit you will need to reinforce them with " +
									"some extra structural components.  The bigger a support structure " +
									"is the more support it supplies per tile.";
			toolTip.cost = "" + structure.cost;
			toolTip.addStat("Added Integrity", structure.integrityAdded.ToString(), true);

			structure.tip = toolTip;


			addModule(col, fakeCol, structure, 0);


			//t2.5l
			col.G = 79;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 1);

			col.G = 80;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 2);

			col.G = 81;
			mod = buildMod(fakeCol, modsData);
			structure = new Structure(mod);
			structure.integrityAdded = (uint)(((25 + mod.Length) * mod.Length));
			structure.toolTip = "Provides " + structure.integrityAdded.ToString() + " structural integrity.";
			structure.cost = 6 * mod.Length;
			structure.tileSheet = 2;
			addModule(col, fakeCol, structure, 6);


			// From here on the layout key is set directly to the same G as the id, rather than
			// copied from col.
			fakeCol.G = 82;
			// fakeCol still holds R=145 and B=24 from the last structure base. Setting only its G
			// to 82 therefore gives the same key that fakeCol = col would give here.
			col.G = 82;
			mod = buildMod(fakeCol, modsData);
			// Hallways use the plain Module type. What marks them as hallway walls is the type
			// field assigned a few lines below, not a subclass.
			Module module = new Module(mod);

			// Hallway cost is 2 per tile, e.g. 6 tiles cost 12.
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			// ModuleType.walls is set on every hallway, lounge and T3 corridor block in this
			// method, whatever their tooltip text says.
			module.type = ModuleType.walls;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			// Only hallway bases get this ToolTip object. The turned copies after them carry just
			// the short "Hallway component" string.
			module.tip = toolTip;

			// techLevel is set after the tooltip here and before it in other blocks. Only the
			// value at addModule time matters.
			module.techLevel = 2;
			addModule(col, fakeCol, module, 0);

			//tier2b
			col.G = 83;
			// fakeCol is still 82, so ids 83 to 85 are turned copies of the first hallway layout,
			// with rotations 1 to 3.
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			//tier2c
			col.G = 84;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);

			col.G = 85;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			// Id 85 closes the first hallway group with rotation 3. The next block moves fakeCol
			// to a new layout.
			addModule(col, fakeCol, module, 3);

			col.G = 86;
			// G=86 becomes a new hallway base. Only one copy, id 87 with rotation 1, follows it.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);

			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);

			//tier2b
			col.G = 87;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			col.G = 88;
			// G=88 base. Ids 89 to 95 follow as rotations 1 to 7, so each id is 88 plus its
			// rotation.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);

			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);

			//tier2d
			col.G = 89;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			//tier2e

			col.G = 90;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);

			//tier2f

			col.G = 91;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 3);

			//tier2g

			col.G = 92;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 4);

			//tier2h
			col.G = 93;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 5);

			//tier2i

			col.G = 94;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 6);

			//tier2j
			col.G = 95;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 7);



			//tier2k
			col.G = 96;
			// G=96 base. Ids 97 to 99 take rotations 1 to 3. G values 100 to 103 are skipped here;
			// the repair drone launchers register them further down.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);


			//tier2l
			col.G = 97;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);


			//tier2x
			col.G = 98;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);



			////tier2y
			col.G = 99;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 3);


			//drone launcher

			col.G = 104;
			// G=104 opens another group whose tiles are Module objects typed as walls, with the
			// hallway tooltip. Ids 105 to 107 are its rotations 1 to 3.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);

			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);

			//tier2b
			col.G = 105;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			//tier2c
			col.G = 106;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);

			col.G = 107;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 3);




			// col is borrowed to hold 108 for the next buildMod call. It must be moved to a
			// launcher id before any addModule call, or 108 would be registered.
			col.G = 108;
			// This reads layout 108 with col, not fakeCol. The result is used only as source art
			// coordinates for the loaded drone bay animation; it is never registered as a module
			// itself.
			mod = buildMod(col, modsData);

			// Wrapping the art tiles in a Module gives rotateMod an object it can turn later. Only
			// tiles[i].U and tiles[i].V are read from it.
			Module bayModuleComponents = new Module(mod);




			// The bay layout and its id are both moved to 100, so the launcher below is built from
			// that layout.
			fakeCol.G = 100;
			col.G = 100;

			mod = buildMod(fakeCol, modsData);


			// The launcher's own tiles come from layout 100. mod.Length here is the launcher tile
			// count, which sizes loadedAnim and bounds the loop below.
			DroneLauncher droneLauncher = new DroneLauncher(mod);
			// There is one animation frame rectangle per launcher tile. Entry i takes its U,V from
			// tile i of the bay layout, so layout 108 must have at least as many tiles as the
			// launcher.
			droneLauncher.loadedAnim = new Rectangle[mod.Length];

			// Frames are paired by array index, not by tile X and Y. loadedAnim[i] always takes
			// the art of bay tile i, whatever position either tile holds.
			for (int i = 0; i < mod.Length; i++)
			{

				// Width and height of each frame use t25CostPerTile as the tile size in pixels.
				droneLauncher.loadedAnim[i] =
					new Rectangle(
						bayModuleComponents.tiles[i].U,
						bayModuleComponents.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			// Each rotated launcher repeats every stat, because a fresh DroneLauncher is built for
			// each registration.
			droneLauncher.cost = 2000;
			droneLauncher.tileSheet = 2;

			// Capacity, rate, battery size, build cost and rate, charge rate and life duration are
			// all written out again in each of the three rotated launcher blocks below. A change
			// here needs the same change there to keep every orientation alike.
			droneLauncher.capacity = 30;
			droneLauncher.rate = 6;
			droneLauncher.batterySize = 200;
			// buildCost is 800 for this repair bay. The attack drone bay further down uses 200 and
			// otherwise repeats these numbers.
			droneLauncher.buildCost = 800;
			droneLauncher.buildRate = 20;
			droneLauncher.chargeRate = 30;
			droneLauncher.lifeDuration = 130;
			droneLauncher.techLevel = 2;
			// Spell 34 belongs to this repair bay on all four of its ids. The attack drone bay
			// further down uses 35 on the same launcher layout.
			droneLauncher.spellID = 34;

			toolTip = new ToolTip();
			toolTip.tip = "Repair Drone";
			toolTip.description = "Unlike its lower tier counterpart, this drone bay is " +
									"designed to service two repair drones at the same time.  To " +
									"enhance moral in the case of a lost drone and to ensure optimal repair efficiency, " +
									"the drones are programmed to hate each other.";
			// The tooltip cost text becomes "2000", copied from the field set above.
			toolTip.cost = "" + droneLauncher.cost;
			droneLauncher.tip = toolTip;

			// Id 100 is built from layout 100 with rotation 0. Its animation uses the bay art
			// exactly as read, with no rotateMod call.
			addModule(col, fakeCol, droneLauncher, 0);


			// Only col moves to 101. fakeCol stays at 100, so this launcher reads the same layout
			// as the base.
			col.G = 101;

			mod = buildMod(fakeCol, modsData);


			droneLauncher = new DroneLauncher(mod);
			droneLauncher.loadedAnim = new Rectangle[mod.Length];

			// rotateMod changes bayModuleComponents in place through ref. The animation for
			// rotation 1 is taken from the rotated art so it lines up with the rotated launcher.
			rotateMod(ref bayModuleComponents, 1);

			for (int i = 0; i < mod.Length; i++)
			{

				droneLauncher.loadedAnim[i] =
					new Rectangle(
						bayModuleComponents.tiles[i].U,
						bayModuleComponents.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			droneLauncher.cost = 2000;
			droneLauncher.tileSheet = 2;

			droneLauncher.capacity = 30;
			droneLauncher.rate = 6;
			droneLauncher.batterySize = 200;
			droneLauncher.buildCost = 800;
			droneLauncher.buildRate = 20;
			droneLauncher.chargeRate = 30;
			droneLauncher.lifeDuration = 130;
			droneLauncher.techLevel = 2;
			droneLauncher.spellID = 34;

			// Rotation 1 is passed both here and to rotateMod above. The two indices are written
			// separately in each block, and the art only lines up with the registered orientation
			// while they agree.
			addModule(col, fakeCol, droneLauncher, 1);


			// The bay art is rebuilt from layout 108 before the next rotation. Rotating the
			// already-rotated copy would stack both turns.
			col.G = 108;
			// Reading layout 108 again gives art that has not been turned. The copy turned for
			// rotation 1 is dropped when bayModuleComponents is reassigned below.
			mod = buildMod(col, modsData);

			bayModuleComponents = new Module(mod);



			// Id 102, with fakeCol still at 100, so the third launcher also reads the base
			// launcher layout.
			col.G = 102;

			mod = buildMod(fakeCol, modsData);


			droneLauncher = new DroneLauncher(mod);
			droneLauncher.loadedAnim = new Rectangle[mod.Length];

			// The fresh art is turned by index 4, the same index the addModule call below
			// registers for id 102.
			rotateMod(ref bayModuleComponents, 4);

			for (int i = 0; i < mod.Length; i++)
			{

				droneLauncher.loadedAnim[i] =
					new Rectangle(
						bayModuleComponents.tiles[i].U,
						bayModuleComponents.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			droneLauncher.cost = 2000;
			droneLauncher.tileSheet = 2;

			droneLauncher.capacity = 30;
			droneLauncher.rate = 6;
			droneLauncher.batterySize = 200;
			droneLauncher.buildCost = 800;
			droneLauncher.buildRate = 20;
			droneLauncher.chargeRate = 30;
			droneLauncher.lifeDuration = 130;
			droneLauncher.techLevel = 2;
			droneLauncher.spellID = 34;

			addModule(col, fakeCol, droneLauncher, 4);


			// The art is rebuilt again for the same reason before rotation 3 is applied.
			col.G = 108;
			mod = buildMod(col, modsData);

			bayModuleComponents = new Module(mod);

			// Id 103 is the last of the four launcher ids, 100 to 103, which the hallway groups
			// above left free.
			col.G = 103;

			mod = buildMod(fakeCol, modsData);


			droneLauncher = new DroneLauncher(mod);
			droneLauncher.loadedAnim = new Rectangle[mod.Length];

			// Index 3 is used here and in the addModule call below. The four launchers end up as
			// 100 with rotation 0, 101 with 1, 102 with 4 and 103 with 3.
			rotateMod(ref bayModuleComponents, 3);

			for (int i = 0; i < mod.Length; i++)
			{

				droneLauncher.loadedAnim[i] =
					new Rectangle(
						bayModuleComponents.tiles[i].U,
						bayModuleComponents.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			droneLauncher.cost = 2000;
			droneLauncher.tileSheet = 2;

			droneLauncher.capacity = 30;
			droneLauncher.rate = 6;
			droneLauncher.batterySize = 200;
			droneLauncher.buildCost = 800;
			droneLauncher.buildRate = 20;
			droneLauncher.chargeRate = 30;
			droneLauncher.lifeDuration = 130;
			droneLauncher.techLevel = 2;
			droneLauncher.spellID = 34;


			addModule(col, fakeCol, droneLauncher, 3);



			//tier2A
			col.G = 109;
			// Both keys move to 109 together so the reactor group reads its own layout.
			fakeCol.G = 109;

			// Layout 109 is the reactor's own layout. Ids 110 to 112 read it as well, because
			// fakeCol is not moved again in this group.
			mod = buildMod(fakeCol, modsData);

			// The Reactor is built from layout 109. The fields set below are the numbers its
			// tooltip formulas read, and each rotated block repeats them.
			Reactor reactor = new Reactor(mod);

			// cycleCapacity, thermEfficiency and suggestedMaxOutput together drive every output
			// and heat figure in the tooltip below. All three are repeated in the three rotated
			// reactor blocks, so a change must be made four times.
			reactor.cycleCapacity = 176;
			reactor.thermEfficiency = .88f;
			reactor.suggestedMaxOutput = 117;
			// The heat store is 400. The cutoff the tooltip shows is this store times maxTemp.
			reactor.heatCapacity = 400;
			// Every reactor in this method, from this one to the tier 3 reactors, uses
			// explosionOffset 15.
			reactor.explosionOffset = 15;
			// maxTemp is a fraction of heatCapacity. The tooltip shows heatCapacity * maxTemp as
			// the shutdown point.
			reactor.maxTemp = tier1EngineOutputTechRatio;
			// The cost of 12000 is copied into the tooltip text below and written again in each
			// rotated block.
			reactor.cost = 12000;
			reactor.explosionCreated = ExplosionType.standard_reactor;
			reactor.tileSheet = 2;
			// Tech level 3 applies to all four reactor ids here. The tier 3 reactors later in the
			// method use 4.
			reactor.techLevel = 3;

			toolTip = new ToolTip();
			toolTip.tip = "Reactor \"Tempest\"";
			toolTip.botLeftText = "SSC Cult of Eclipse";
			toolTip.botRightText = "Tier 2.5";
			// The tier icon and the bottom texts are set only on this base reactor's ToolTip. The
			// rotated copies carry no ToolTip object.
			toolTip.tierIcontype = TierIcon.tier25;
			toolTip.description = "Reactors used to have a fun flavour text description but someone complained.  Here's how they work:\n\nReactors generate energy on-demand and if no energy is used, no heat is generated.  They have a base output but they lose some of that energy to heat before you can ever use it.  They also always have an optimal running output.  Any energy that is used beyond the optimal output experiences a double heat penalty, so if you plan to place a heavy load on your reactors it is a good idea to have extra radiators.  Different reactors create and store different amounts of heat, so small reactors are easier to cool than large ones, but when they get to 100% heat capacity they explode, so every reactor has a cut-off point where it shuts down before overheating.";
			toolTip.cost = "" + reactor.cost;
			// The per-second figures multiply per-update values by 5. Optimal output here is 117 *
			// 5 = 585/s and pre-waste production is 176 * 5 = 880/s.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			// The pre-waste figure passes false as its third argument, while the Optimal Output
			// row above passes true.
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			// Efficiency is passed as the raw fraction 0.88, not as a percent, together with the
			// heat progress style.
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			// The heat lost at optimal output is the part not covered by efficiency: 117 * (1 -
			// 0.88) * 5 ≈ 70.2/s. Float rounding can add stray digits to the shown text.
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// Output above the optimal level counts double toward heat. Here (117*0.12 +
			// (176-117)*2*0.12) * 5 = (14.04 + 14.16) * 5 ≈ 141/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			// Shows the raw heatCapacity, 400, with no unit and no scaling.
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);

			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);


			// Id 110 reads layout 109, because fakeCol still holds it.
			col.G = 110;
			mod = buildMod(fakeCol, modsData);

			reactor = new Reactor(mod);

			reactor.cycleCapacity = 176;
			reactor.thermEfficiency = .88f;
			reactor.suggestedMaxOutput = 117;
			reactor.heatCapacity = 400;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.techLevel = 3;
			reactor.cost = 12000;
			reactor.explosionCreated = ExplosionType.standard_reactor;
			reactor.tileSheet = 2;

			// The reactor group's copies use rotations 1, 2 and 6 for ids 110, 111 and 112.
			addModule(col, fakeCol, reactor, 1);

			col.G = 111;
			mod = buildMod(fakeCol, modsData);

			reactor = new Reactor(mod);

			reactor.cycleCapacity = 176;
			reactor.thermEfficiency = .88f;
			reactor.suggestedMaxOutput = 117;
			reactor.heatCapacity = 400;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.techLevel = 3;
			reactor.cost = 12000;
			reactor.explosionCreated = ExplosionType.standard_reactor;
			reactor.tileSheet = 2;

			addModule(col, fakeCol, reactor, 2);

			col.G = 112;
			mod = buildMod(fakeCol, modsData);

			reactor = new Reactor(mod);

			reactor.cycleCapacity = 176;
			reactor.thermEfficiency = .88f;
			reactor.suggestedMaxOutput = 117;
			reactor.heatCapacity = 400;
			reactor.explosionOffset = 15;
			reactor.techLevel = 3;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 12000;
			reactor.explosionCreated = ExplosionType.standard_reactor;
			reactor.tileSheet = 2;

			// Rotation 6 for id 112. No reactor id in this group takes rotation 3, 4, 5 or 7.
			addModule(col, fakeCol, reactor, 6);


			//tier1a

			col.G = 113;
			// G=113 hallway base. Ids 114 to 116 are its rotations 1 to 3.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Hallway component";
			toolTip.description = "Design bot 015 describes corridors as: 'A waste of space.' However Design bot 016 offers a more eloquent description: 'An open portion of a ship which allows humans to pretend as if the ship could not fly itself'";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);


			//tier1b

			col.G = 114;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			//tier1c
			col.G = 115;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);

			//tier1d
			col.G = 116;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 3);


			//sinidal cascade
			col.G = 117;

			// Built from col, not fakeCol. This tile has its own layout and no rotations.
			mod = buildMod(col, modsData);

			// The cascade is built from layout 117, read with col. fakeCol still holds 113 at this
			// point, but the two-argument addModule below does not take it.
			SinidalCascade cascade = new SinidalCascade(mod);



			// Cost is based on module.tiles.Length, which is the hallway built most recently
			// above, not this cascade's own tiles.
			cascade.cost = 30 * module.tiles.Length;
			cascade.tileSheet = 2;
			cascade.toolTip = "Sinidal Cascade";
			// The rate is 60, and capacity and useCost are both 3000. Capacity equals the use
			// cost, so a full store holds exactly one use's worth.
			cascade.rate = 60;
			cascade.capacity = 3000;
			// Spell 15 is assigned to the cascade. The tooltip description here is a placeholder
			// line.
			cascade.spellID = 15;
			cascade.useCost = 3000;
			cascade.techLevel = 3;

			toolTip = new ToolTip();
			toolTip.tip = "Sinidal Cascade";
			toolTip.description = "You should not see this.";
			toolTip.cost = "" + cascade.cost;
			cascade.tip = toolTip;

			// The two-argument addModule registers the tile without a layout key or rotation
			// index.
			addModule(col, cascade);
			// Color is a struct passed by value, so deprecate receives a copy of col. Moving col.G
			// to 118 a few lines down does not change the id recorded here.
			deprecate(col);

			// The id is also added to the unlock blacklist, on top of being deprecated.
			unlockableModsBlacklist.Add(col);


			//turret mount tiny

			col.G = 118;

			mod = buildMod(col, modsData);

			// The tiny mount is built from layout 118, read with col. All five mounts in this
			// method register through the two-argument addModule, with no layout key and no
			// rotation index.
			PoweredTurretMount turretMountTiny = new PoweredTurretMount(mod);
			// The track array must hold at least the 16 entries filled below, indices 0 to 15.
			turretMountTiny.track = new TurretTrackLocator[t25CostPerTile];


			// The tiny, small, medium and large mounts cost 120 each. The heavy mount further down
			// costs 280.
			turretMountTiny.cost = 120;
			// Mount rates by size: tiny 12, small 150, medium 250, large 400, and the heavy mount
			// 88.
			turretMountTiny.rate = 12;
			// Each mount size sets its own pivot and offset. The tiny mount uses pivot (1,3) and
			// offset (2,4).
			turretMountTiny.pivotX = 1;
			turretMountTiny.pivotY = 3;
			turretMountTiny.offset = new Vector2(2, 4);
			turretMountTiny.mountType = MountType.t_e;
			turretMountTiny.techLevel = 4;
			turretMountTiny.toolTip = "Tiny Energy Turret Mount";
			// usesAmmo is false on all five mounts in this method.
			turretMountTiny.usesAmmo = false;
			turretMountTiny.tileSheet = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Tiny Energy Mount";
			toolTip.description = "A rotating mount point for tiny turrets.  This one has charging facilities for weapons that consume pure plasma energy.  Contains the actuator for rotation, but needs additional tracks to operate.";
			toolTip.cost = "" + turretMountTiny.cost;
			turretMountTiny.tip = toolTip;

			// q walks the track array in order. Each entry's Sequence matches its index.
			int q = 0;

			// Entry 0 covers -π up to the next boundary. Each of the sixteen spans is about 0.3927
			// radians wide, the value written out in entries 6 to 9.
			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 2;
			turretMountTiny.track[q].Y = -3;
			turretMountTiny.track[q].Sequence = 0;
			turretMountTiny.track[q].U = -MathHelper.Pi;
			// Each track entry covers an angle span from U to V. Every V equals the next entry's
			// U, so the 16 spans join up to cover -π to π with no gaps. X and Y are pixel offsets
			// of the track piece from the mount.
			turretMountTiny.track[q].V = (float)(-2.7488937726);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			// The tiny mount's X,Y points mirror across the line X = 1.5. Entry 1 at (6,-2) pairs
			// with entry 14 at (-3,-2), and 6 + (-3) = 3.
			turretMountTiny.track[q].X = 6;
			turretMountTiny.track[q].Y = -2;
			turretMountTiny.track[q].Sequence = 1;
			turretMountTiny.track[q].U = (float)(-2.7488937726);
			turretMountTiny.track[q].V = (float)(-2.3561944902);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 7;
			turretMountTiny.track[q].Y = -1;
			turretMountTiny.track[q].Sequence = 2;
			turretMountTiny.track[q].U = (float)(-2.3561944902);
			turretMountTiny.track[q].V = (float)(-1.9634955078);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 8;
			turretMountTiny.track[q].Y = 3;
			turretMountTiny.track[q].Sequence = 3;
			turretMountTiny.track[q].U = (float)(-1.9634955078);
			// Entry 3 ends at -π/2. The quarter and eighth boundaries come from Math.PI or
			// MathHelper constants, while the others are decimal literals cast to float.
			turretMountTiny.track[q].V = (float)(-Math.PI / 2);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 8;
			turretMountTiny.track[q].Y = 4;
			turretMountTiny.track[q].Sequence = 4;
			turretMountTiny.track[q].U = (float)(-Math.PI / 2);
			turretMountTiny.track[q].V = (float)(-1.1780972452);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 7;
			turretMountTiny.track[q].Y = 8;
			turretMountTiny.track[q].Sequence = 5;
			turretMountTiny.track[q].U = (float)(-1.1780972452);
			// -MathHelper.PiOver4 is already a float and needs no cast. The decimal boundaries are
			// doubles and are cast with (float).
			turretMountTiny.track[q].V = -MathHelper.PiOver4;
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 6;
			turretMountTiny.track[q].Y = 9;
			turretMountTiny.track[q].Sequence = 6;
			turretMountTiny.track[q].U = -MathHelper.PiOver4;
			turretMountTiny.track[q].V = (float)(-0.3926990817);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 2;
			turretMountTiny.track[q].Y = 10;
			turretMountTiny.track[q].Sequence = 7;
			turretMountTiny.track[q].U = (float)(-0.3926990817);
			turretMountTiny.track[q].V = (float)(0);
			// Entry 7 ends at angle 0. Its point (2,10) and entry 8's point (1,10) sit on either
			// side of the mirror line and sum to 3 in X.
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 1;
			turretMountTiny.track[q].Y = 10;
			turretMountTiny.track[q].Sequence = 8;
			turretMountTiny.track[q].U = (float)(0);
			turretMountTiny.track[q].V = (float)(0.3926990817);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -3;
			turretMountTiny.track[q].Y = 9;
			turretMountTiny.track[q].Sequence = 9;
			turretMountTiny.track[q].U = (float)(0.3926990817);
			turretMountTiny.track[q].V = MathHelper.PiOver4;
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -4;
			turretMountTiny.track[q].Y = 8;
			turretMountTiny.track[q].Sequence = 10;
			turretMountTiny.track[q].U = MathHelper.PiOver4;
			turretMountTiny.track[q].V = (float)(1.1780972452);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -5;
			turretMountTiny.track[q].Y = 4;
			turretMountTiny.track[q].Sequence = 11;
			turretMountTiny.track[q].U = (float)(1.1780972452);
			// Entry 11 ends at π/2. Entry 4 at (8,4) and entry 11 at (-5,4) again sum to 3 in X.
			turretMountTiny.track[q].V = (float)(Math.PI / 2);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -5;
			turretMountTiny.track[q].Y = 3;
			turretMountTiny.track[q].Sequence = 12;
			turretMountTiny.track[q].U = (float)(Math.PI / 2);
			turretMountTiny.track[q].V = (float)(1.9634955078);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -4;
			turretMountTiny.track[q].Y = -1;
			turretMountTiny.track[q].Sequence = 13;
			turretMountTiny.track[q].U = (float)(1.9634955078);
			turretMountTiny.track[q].V = (float)(2.3561944902);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = -3;
			turretMountTiny.track[q].Y = -2;
			turretMountTiny.track[q].Sequence = 14;
			turretMountTiny.track[q].U = (float)(2.3561944902);
			turretMountTiny.track[q].V = (float)(2.7488937726);
			q++;

			turretMountTiny.track[q] = new TurretTrackLocator();
			turretMountTiny.track[q].X = 1;
			turretMountTiny.track[q].Y = -3;
			turretMountTiny.track[q].Sequence = 15;
			turretMountTiny.track[q].U = (float)(2.7488937726);
			// The last entry ends at π and q is not advanced after it.
			turretMountTiny.track[q].V = MathHelper.Pi;

			// Registered with one orientation and no layout key. Unlike the medium, large and
			// heavy mounts, the tiny mount is not deprecated.
			addModule(col, turretMountTiny);

			//turret mount small

			col.G = 119;

			mod = buildMod(col, modsData);

			// The small mount is built from layout 119, read with col like the tiny one.
			PoweredTurretMount turretMountSmall = new PoweredTurretMount(mod);
			// Each mount size uses the same 16-span angle pattern. Only the X,Y offsets grow with
			// the mount.
			turretMountSmall.track = new TurretTrackLocator[t25CostPerTile];

			turretMountSmall.cost = 120;
			// The small mount's rate is 150, with pivot (0,5) and offset (1,6). The medium mount
			// below reuses that same pivot and offset.
			turretMountSmall.rate = 150;
			turretMountSmall.pivotX = 0;
			turretMountSmall.pivotY = 5;
			turretMountSmall.offset = new Vector2(1, 6);
			turretMountSmall.toolTip = "Small Energy Turret Mount";
			turretMountSmall.usesAmmo = false;
			turretMountSmall.tileSheet = 2;
			turretMountSmall.mountType = MountType.s_e;
			turretMountSmall.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Small Energy Mount";
			toolTip.description = "A rotating mount point for small turrets.  This one has charging facilities for weapons that consume pure plasma energy.  Contains the actuator for rotation, but needs additional tracks to operate.";
			toolTip.cost = "" + turretMountSmall.cost;
			turretMountSmall.tip = toolTip;


			q = 0;

			turretMountSmall.track[q] = new TurretTrackLocator();
			// The small track mirrors across X = 3.5. Entry 0 at (4,-4) and entry 15 at (3,-4) sum
			// to 7, as do entry 3 at (12,4) and entry 12 at (-5,4).
			turretMountSmall.track[q].X = 4;
			turretMountSmall.track[q].Y = -4;
			turretMountSmall.track[q].Sequence = 0;
			turretMountSmall.track[q].U = -MathHelper.Pi;
			turretMountSmall.track[q].V = (float)(-2.7488937726);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 9;
			turretMountSmall.track[q].Y = -2;
			turretMountSmall.track[q].Sequence = 1;
			turretMountSmall.track[q].U = (float)(-2.7488937726);
			turretMountSmall.track[q].V = (float)(-2.3561944902);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 10;
			turretMountSmall.track[q].Y = -1;
			turretMountSmall.track[q].Sequence = 2;
			turretMountSmall.track[q].U = (float)(-2.3561944902);
			turretMountSmall.track[q].V = (float)(-1.9634955078);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 12;
			turretMountSmall.track[q].Y = 4;
			turretMountSmall.track[q].Sequence = 3;
			turretMountSmall.track[q].U = (float)(-1.9634955078);
			turretMountSmall.track[q].V = (float)(-Math.PI / 2);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 12;
			turretMountSmall.track[q].Y = 5;
			turretMountSmall.track[q].Sequence = 4;
			turretMountSmall.track[q].U = (float)(-Math.PI / 2);
			turretMountSmall.track[q].V = (float)(-1.1780972452);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 10;
			turretMountSmall.track[q].Y = 10;
			turretMountSmall.track[q].Sequence = 5;
			turretMountSmall.track[q].U = (float)(-1.1780972452);
			turretMountSmall.track[q].V = -MathHelper.PiOver4;
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 9;
			turretMountSmall.track[q].Y = 11;
			turretMountSmall.track[q].Sequence = 6;
			turretMountSmall.track[q].U = -MathHelper.PiOver4;
			turretMountSmall.track[q].V = (float)(-0.3926990817);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 4;
			turretMountSmall.track[q].Y = 13;
			turretMountSmall.track[q].Sequence = 7;
			turretMountSmall.track[q].U = (float)(-0.3926990817);
			turretMountSmall.track[q].V = (float)(0);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 3;
			turretMountSmall.track[q].Y = 13;
			turretMountSmall.track[q].Sequence = 8;
			turretMountSmall.track[q].U = (float)(0);
			turretMountSmall.track[q].V = (float)(0.3926990817);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -2;
			turretMountSmall.track[q].Y = 11;
			turretMountSmall.track[q].Sequence = 9;
			turretMountSmall.track[q].U = (float)(0.3926990817);
			turretMountSmall.track[q].V = MathHelper.PiOver4;
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -3;
			turretMountSmall.track[q].Y = 10;
			turretMountSmall.track[q].Sequence = 10;
			turretMountSmall.track[q].U = MathHelper.PiOver4;
			turretMountSmall.track[q].V = (float)(1.1780972452);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -5;
			turretMountSmall.track[q].Y = 5;
			turretMountSmall.track[q].Sequence = 11;
			turretMountSmall.track[q].U = (float)(1.1780972452);
			turretMountSmall.track[q].V = (float)(Math.PI / 2);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -5;
			turretMountSmall.track[q].Y = 4;
			turretMountSmall.track[q].Sequence = 12;
			turretMountSmall.track[q].U = (float)(Math.PI / 2);
			turretMountSmall.track[q].V = (float)(1.9634955078);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -3;
			turretMountSmall.track[q].Y = -1;
			turretMountSmall.track[q].Sequence = 13;
			turretMountSmall.track[q].U = (float)(1.9634955078);
			turretMountSmall.track[q].V = (float)(2.3561944902);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = -2;
			turretMountSmall.track[q].Y = -2;
			turretMountSmall.track[q].Sequence = 14;
			turretMountSmall.track[q].U = (float)(2.3561944902);
			turretMountSmall.track[q].V = (float)(2.7488937726);
			q++;

			turretMountSmall.track[q] = new TurretTrackLocator();
			turretMountSmall.track[q].X = 3;
			turretMountSmall.track[q].Y = -4;
			turretMountSmall.track[q].Sequence = 15;
			turretMountSmall.track[q].U = (float)(2.7488937726);
			turretMountSmall.track[q].V = MathHelper.Pi;

			// The small mount stays active, since no deprecate call follows it.
			addModule(col, turretMountSmall);


			//turret mount medium
			col.G = 120;

			mod = buildMod(col, modsData);

			// The medium mount is built from layout 120. Its track uses the same sixteen angle
			// spans as the tiny and small mounts.
			PoweredTurretMount turretMountMedium = new PoweredTurretMount(mod);
			turretMountMedium.track = new TurretTrackLocator[t25CostPerTile];


			turretMountMedium.cost = 120;
			// The medium mount's rate is 250. Its pivot and offset repeat the small mount's, so
			// only the track points and rate tell the two apart.
			turretMountMedium.rate = 250;
			turretMountMedium.pivotX = 0;
			turretMountMedium.pivotY = 5;
			turretMountMedium.offset = new Vector2(1, 6);
			turretMountMedium.toolTip = "Medium Energy Turret Mount";
			turretMountMedium.usesAmmo = false;
			turretMountMedium.tileSheet = 2;
			turretMountMedium.mountType = MountType.m_e;
			turretMountMedium.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Medium Energy Mount";
			toolTip.description = "A rotating mount point for medium turrets.  This one has charging facilities for weapons that consume pure plasma energy.  Contains the actuator for rotation, but needs additional tracks to operate.";
			toolTip.cost = "" + turretMountMedium.cost;
			turretMountMedium.tip = toolTip;


			q = 0;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 4;
			turretMountMedium.track[q].Y = -5;
			turretMountMedium.track[q].Sequence = 0;
			turretMountMedium.track[q].U = -MathHelper.Pi;
			turretMountMedium.track[q].V = (float)(-2.7488937726);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 11;
			turretMountMedium.track[q].Y = -2;
			turretMountMedium.track[q].Sequence = 1;
			turretMountMedium.track[q].U = (float)(-2.7488937726);
			turretMountMedium.track[q].V = (float)(-2.3561944902);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 12;
			turretMountMedium.track[q].Y = -1;
			turretMountMedium.track[q].Sequence = 2;
			turretMountMedium.track[q].U = (float)(-2.3561944902);
			turretMountMedium.track[q].V = (float)(-1.9634955078);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			// The medium track also mirrors across X = 3.5. Entry 3 at (15,6) and entry 12 at
			// (-8,6) sum to 7.
			turretMountMedium.track[q].X = 15;
			turretMountMedium.track[q].Y = 6;
			turretMountMedium.track[q].Sequence = 3;
			turretMountMedium.track[q].U = (float)(-1.9634955078);
			turretMountMedium.track[q].V = (float)(-Math.PI / 2);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 15;
			turretMountMedium.track[q].Y = 7;
			turretMountMedium.track[q].Sequence = 4;
			turretMountMedium.track[q].U = (float)(-Math.PI / 2);
			turretMountMedium.track[q].V = (float)(-1.1780972452);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 12;
			turretMountMedium.track[q].Y = 14;
			turretMountMedium.track[q].Sequence = 5;
			turretMountMedium.track[q].U = (float)(-1.1780972452);
			turretMountMedium.track[q].V = -MathHelper.PiOver4;
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 11;
			turretMountMedium.track[q].Y = 15;
			turretMountMedium.track[q].Sequence = 6;
			turretMountMedium.track[q].U = -MathHelper.PiOver4;
			turretMountMedium.track[q].V = (float)(-0.3926990817);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 4;
			turretMountMedium.track[q].Y = 18;
			turretMountMedium.track[q].Sequence = 7;
			turretMountMedium.track[q].U = (float)(-0.3926990817);
			turretMountMedium.track[q].V = (float)(0);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 3;
			turretMountMedium.track[q].Y = 18;
			turretMountMedium.track[q].Sequence = 8;
			turretMountMedium.track[q].U = (float)(0);
			turretMountMedium.track[q].V = (float)(0.3926990817);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -4;
			turretMountMedium.track[q].Y = 15;
			turretMountMedium.track[q].Sequence = 9;
			turretMountMedium.track[q].U = (float)(0.3926990817);
			turretMountMedium.track[q].V = MathHelper.PiOver4;
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -5;
			turretMountMedium.track[q].Y = 14;
			turretMountMedium.track[q].Sequence = 10;
			turretMountMedium.track[q].U = MathHelper.PiOver4;
			turretMountMedium.track[q].V = (float)(1.1780972452);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -8;
			turretMountMedium.track[q].Y = 7;
			turretMountMedium.track[q].Sequence = 11;
			turretMountMedium.track[q].U = (float)(1.1780972452);
			turretMountMedium.track[q].V = (float)(Math.PI / 2);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -8;
			turretMountMedium.track[q].Y = 6;
			turretMountMedium.track[q].Sequence = 12;
			turretMountMedium.track[q].U = (float)(Math.PI / 2);
			turretMountMedium.track[q].V = (float)(1.9634955078);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -5;
			turretMountMedium.track[q].Y = -1;
			turretMountMedium.track[q].Sequence = 13;
			turretMountMedium.track[q].U = (float)(1.9634955078);
			turretMountMedium.track[q].V = (float)(2.3561944902);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = -4;
			turretMountMedium.track[q].Y = -2;
			turretMountMedium.track[q].Sequence = 14;
			turretMountMedium.track[q].U = (float)(2.3561944902);
			turretMountMedium.track[q].V = (float)(2.7488937726);
			q++;

			turretMountMedium.track[q] = new TurretTrackLocator();
			turretMountMedium.track[q].X = 3;
			turretMountMedium.track[q].Y = -5;
			turretMountMedium.track[q].Sequence = 15;
			turretMountMedium.track[q].U = (float)(2.7488937726);
			turretMountMedium.track[q].V = MathHelper.Pi;

			addModule(col, turretMountMedium);
			// The medium mount is deprecated right after it is registered. The large and heavy
			// mounts below are treated the same way.
			deprecate(col);


			col.G = 121;

			mod = buildMod(col, modsData);


			// The large mount is built from layout 121, with pivot (2,10) and offset (2,10).
			PoweredTurretMount turretMountLarge = new PoweredTurretMount(mod);

			// This mount sets no toolTip string. Only the ToolTip object is attached.
			turretMountLarge.track = new TurretTrackLocator[t25CostPerTile];

			turretMountLarge.cost = 120;
			// Rate 400, the highest of the five mounts.
			turretMountLarge.rate = 400;
			turretMountLarge.pivotX = 2;
			turretMountLarge.pivotY = 10;
			turretMountLarge.offset = new Vector2(2, 10);
			turretMountLarge.usesAmmo = false;
			turretMountLarge.tileSheet = 2;
			turretMountLarge.mountType = MountType.l_e;
			turretMountLarge.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Large Energy Mount";
			toolTip.description = "A rotating mount point for large turrets.  This one has charging facilities for weapons that consume pure plasma energy.  Contains the actuator for rotation, but needs additional tracks to operate.";
			toolTip.cost = "" + turretMountLarge.cost;
			turretMountLarge.tip = toolTip;

			q = 0;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 5;
			turretMountLarge.track[q].Y = -7;
			turretMountLarge.track[q].Sequence = 0;
			// (float)(-Math.PI) gives the same float value as the -MathHelper.Pi the other mounts
			// use for their first boundary.
			turretMountLarge.track[q].U = (float)(-Math.PI);
			turretMountLarge.track[q].V = (float)(-2.7488937726);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 16;
			turretMountLarge.track[q].Y = -3;
			turretMountLarge.track[q].Sequence = 1;
			turretMountLarge.track[q].U = (float)(-2.7488937726);
			turretMountLarge.track[q].V = (float)(-2.3561944902);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 17;
			turretMountLarge.track[q].Y = -2;
			turretMountLarge.track[q].Sequence = 2;
			turretMountLarge.track[q].U = (float)(-2.3561944902);
			turretMountLarge.track[q].V = (float)(-1.9634955078);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 21;
			turretMountLarge.track[q].Y = 9;
			turretMountLarge.track[q].Sequence = 3;
			turretMountLarge.track[q].U = (float)(-1.9634955078);
			turretMountLarge.track[q].V = (float)(-Math.PI / 2);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 21;
			turretMountLarge.track[q].Y = 10;
			turretMountLarge.track[q].Sequence = 4;
			turretMountLarge.track[q].U = (float)(-Math.PI / 2);
			turretMountLarge.track[q].V = (float)(-1.1780972452);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 17;
			turretMountLarge.track[q].Y = 21;
			turretMountLarge.track[q].Sequence = 5;
			turretMountLarge.track[q].U = (float)(-1.1780972452);
			turretMountLarge.track[q].V = -MathHelper.PiOver4;
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 16;
			turretMountLarge.track[q].Y = 22;
			turretMountLarge.track[q].Sequence = 6;
			turretMountLarge.track[q].U = -MathHelper.PiOver4;
			turretMountLarge.track[q].V = (float)(-0.3926990817);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 5;
			turretMountLarge.track[q].Y = 26;
			turretMountLarge.track[q].Sequence = 7;
			turretMountLarge.track[q].U = (float)(-0.3926990817);
			turretMountLarge.track[q].V = (float)(0);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 4;
			turretMountLarge.track[q].Y = 26;
			turretMountLarge.track[q].Sequence = 8;
			turretMountLarge.track[q].U = (float)(0);
			turretMountLarge.track[q].V = (float)(0.3926990817);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -7;
			turretMountLarge.track[q].Y = 22;
			turretMountLarge.track[q].Sequence = 9;
			turretMountLarge.track[q].U = (float)(0.3926990817);
			turretMountLarge.track[q].V = MathHelper.PiOver4;
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -8;
			turretMountLarge.track[q].Y = 21;
			turretMountLarge.track[q].Sequence = 10;
			turretMountLarge.track[q].U = MathHelper.PiOver4;
			turretMountLarge.track[q].V = (float)(1.1780972452);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -12;
			turretMountLarge.track[q].Y = 9;
			turretMountLarge.track[q].Sequence = 11;
			turretMountLarge.track[q].U = (float)(1.1780972452);
			turretMountLarge.track[q].V = (float)(Math.PI / 2);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -8;
			turretMountLarge.track[q].Y = -2;
			turretMountLarge.track[q].Sequence = 12;
			turretMountLarge.track[q].U = (float)(Math.PI / 2);
			turretMountLarge.track[q].V = (float)(1.9634955078);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -10;
			turretMountLarge.track[q].Y = -1;
			turretMountLarge.track[q].Sequence = 13;
			turretMountLarge.track[q].U = (float)(1.9634955078);
			turretMountLarge.track[q].V = (float)(2.3561944902);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = -7;
			turretMountLarge.track[q].Y = -3;
			turretMountLarge.track[q].Sequence = 14;
			turretMountLarge.track[q].U = (float)(2.3561944902);
			turretMountLarge.track[q].V = (float)(2.7488937726);
			q++;

			turretMountLarge.track[q] = new TurretTrackLocator();
			turretMountLarge.track[q].X = 4;
			turretMountLarge.track[q].Y = -7;
			turretMountLarge.track[q].Sequence = 15;
			turretMountLarge.track[q].U = (float)(2.7488937726);
			turretMountLarge.track[q].V = MathHelper.Pi;

			addModule(col, turretMountLarge);
			// Deprecated right after registration, like the medium mount.
			deprecate(col);

			col.G = 122;

			mod = buildMod(col, modsData);


			// The heavy mount is built from layout 122, the last of the four ids 119 to 122 used
			// for the larger mounts.
			PoweredTurretMount turretMountHeavy = new PoweredTurretMount(mod);

			turretMountHeavy.track = new TurretTrackLocator[t25CostPerTile];

			// The heavy mount costs 280, where the other mounts cost 120.
			turretMountHeavy.cost = 280;
			// Rate 88. Together with the cost of 280 set just above, these set it apart from the
			// smaller mounts.
			turretMountHeavy.rate = 88;
			// The heavy mount uses pivot (3,14) and offset (4,15).
			turretMountHeavy.pivotX = 3;
			turretMountHeavy.pivotY = 14;
			turretMountHeavy.offset = new Vector2(4, 15);
			turretMountHeavy.usesAmmo = false;
			turretMountHeavy.tileSheet = 2;
			turretMountHeavy.mountType = MountType.h_e;
			turretMountHeavy.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Heavy Energy Mount";
			toolTip.description = "A rotating mount point for heavy turrets.  This one has charging facilities for weapons that consume pure plasma energy.  Contains the actuator for rotation, but needs additional tracks to operate.";
			toolTip.cost = "" + turretMountHeavy.cost;
			turretMountHeavy.tip = toolTip;

			q = 0;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			// The heavy track mirrors across X = 4.5. Entry 0 at (8,-8) and entry 15 at (1,-8) sum
			// to 9, and entry 4 at (27,18) and entry 11 at (-18,18) do as well.
			turretMountHeavy.track[q].X = 8;
			turretMountHeavy.track[q].Y = -8;
			turretMountHeavy.track[q].Sequence = 0;
			turretMountHeavy.track[q].U = -MathHelper.Pi;
			turretMountHeavy.track[q].V = (float)(-2.7488937726);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 18;
			turretMountHeavy.track[q].Y = -3;
			turretMountHeavy.track[q].Sequence = 1;
			turretMountHeavy.track[q].U = (float)(-2.7488937726);
			turretMountHeavy.track[q].V = (float)(-2.3561944902);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 22;
			turretMountHeavy.track[q].Y = 1;
			turretMountHeavy.track[q].Sequence = 2;
			turretMountHeavy.track[q].U = (float)(-2.3561944902);
			turretMountHeavy.track[q].V = (float)(-1.9634955078);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 27;
			turretMountHeavy.track[q].Y = 11;
			turretMountHeavy.track[q].Sequence = 3;
			turretMountHeavy.track[q].U = (float)(-1.9634955078);
			turretMountHeavy.track[q].V = (float)(-Math.PI / 2);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 27;
			turretMountHeavy.track[q].Y = 18;
			turretMountHeavy.track[q].Sequence = 4;
			turretMountHeavy.track[q].U = (float)(-Math.PI / 2);
			turretMountHeavy.track[q].V = (float)(-1.1780972452);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 22;
			turretMountHeavy.track[q].Y = 28;
			turretMountHeavy.track[q].Sequence = 5;
			turretMountHeavy.track[q].U = (float)(-1.1780972452);
			turretMountHeavy.track[q].V = -MathHelper.PiOver4;
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 18;
			turretMountHeavy.track[q].Y = 32;
			turretMountHeavy.track[q].Sequence = 6;
			turretMountHeavy.track[q].U = -MathHelper.PiOver4;
			turretMountHeavy.track[q].V = (float)(-0.3926990817);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 8;
			turretMountHeavy.track[q].Y = 37;
			turretMountHeavy.track[q].Sequence = 7;
			turretMountHeavy.track[q].U = (float)(-0.3926990817);
			turretMountHeavy.track[q].V = (float)(0);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 1;
			turretMountHeavy.track[q].Y = 37;
			turretMountHeavy.track[q].Sequence = 8;
			turretMountHeavy.track[q].U = (float)(0);
			turretMountHeavy.track[q].V = (float)(0.3926990817);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -9;
			turretMountHeavy.track[q].Y = 32;
			turretMountHeavy.track[q].Sequence = 9;
			turretMountHeavy.track[q].U = (float)(0.3926990817);
			turretMountHeavy.track[q].V = MathHelper.PiOver4;
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -13;
			turretMountHeavy.track[q].Y = 28;
			turretMountHeavy.track[q].Sequence = 10;
			turretMountHeavy.track[q].U = MathHelper.PiOver4;
			turretMountHeavy.track[q].V = (float)(1.1780972452);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -18;
			turretMountHeavy.track[q].Y = 18;
			turretMountHeavy.track[q].Sequence = 11;
			turretMountHeavy.track[q].U = (float)(1.1780972452);
			turretMountHeavy.track[q].V = (float)(Math.PI / 2);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -18;
			turretMountHeavy.track[q].Y = 11;
			turretMountHeavy.track[q].Sequence = 12;
			turretMountHeavy.track[q].U = (float)(Math.PI / 2);
			turretMountHeavy.track[q].V = (float)(1.9634955078);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -13;
			turretMountHeavy.track[q].Y = 1;
			turretMountHeavy.track[q].Sequence = 13;
			turretMountHeavy.track[q].U = (float)(1.9634955078);
			turretMountHeavy.track[q].V = (float)(2.3561944902);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = -9;
			turretMountHeavy.track[q].Y = -3;
			turretMountHeavy.track[q].Sequence = 14;
			turretMountHeavy.track[q].U = (float)(2.3561944902);
			turretMountHeavy.track[q].V = (float)(2.7488937726);
			q++;

			turretMountHeavy.track[q] = new TurretTrackLocator();
			turretMountHeavy.track[q].X = 1;
			turretMountHeavy.track[q].Y = -8;
			turretMountHeavy.track[q].Sequence = 15;
			turretMountHeavy.track[q].U = (float)(2.7488937726);
			turretMountHeavy.track[q].V = MathHelper.Pi;

			addModule(col, turretMountHeavy);
			// Deprecated too, so of the five energy mounts only tiny and small stay active.
			deprecate(col);


			//tavern
			col.G = 123;
			// G=123 is the tavern base. Ids 124 to 130 follow as rotations 1 to 7, and all eight
			// ids are deprecated.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			ScreenAccess screenAccess = new ScreenAccess(mod);
			// Cost is t2CostPerTile times this tavern's own tile count.
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;

			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			// Every tavern and tea house variant opens the "bar" screen with modString "Bar1".
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agents to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			// Each tavern id is registered first and then passed to deprecate with the same col
			// value.
			addModule(col, fakeCol, screenAccess, 0);
			deprecate(col);
			// fakeCol stays at 123 for all seven tavern copies, so every copy reads the base
			// layout.
			col.G = 124;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			// Each copy's cost is t2CostPerTile times its own tile count, the same rule as the
			// base.
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 1);
			deprecate(col);
			col.G = 125;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 2);
			deprecate(col);
			col.G = 126;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 3);
			deprecate(col);
			col.G = 127;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agents to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			// Id 127 carries rotation 4. Every tavern copy follows id = 123 + rotation.
			addModule(col, fakeCol, screenAccess, 4);
			deprecate(col);
			col.G = 128;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 5);
			deprecate(col);
			col.G = 129;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 6);
			deprecate(col);
			col.G = 130;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tavern";
			screenAccess.announcement = "Enter Bar";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tavern";
			toolTip.description = "A place for NPC agent to hang out and drink.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 7);
			deprecate(col);

			//database coding
			col.G = 131;
			// G=131 is the data center base. Ids 132 to 134 are its rotations 1 to 3, and all four
			// ids are deprecated.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			// The QuestTriggerRoom is built from layout 131.
			QuestTriggerRoom dataCenter = new QuestTriggerRoom(mod);
			// Cost uses screenAccess.tiles.Length, the last tavern variant built above, rather
			// than the data center's own tiles.
			dataCenter.cost = t2CostPerTile * screenAccess.tiles.Length;
			dataCenter.tileSheet = 2;

			dataCenter.toolTip = "Data center";
			// roomName "data_center" is the same on all four data center ids.
			dataCenter.roomName = "data_center";

			toolTip = new ToolTip();
			toolTip.tip = "Data Center";
			toolTip.description = "A whole bunch of computers in a room.";
			toolTip.cost = "" + dataCenter.cost;
			dataCenter.tip = toolTip;

			addModule(col, fakeCol, dataCenter, 0);
			deprecate(col);
			// fakeCol stays at 131, so the three copies read the base layout.
			col.G = 132;

			mod = buildMod(fakeCol, modsData);
			dataCenter = new QuestTriggerRoom(mod);
			// The same screenAccess-based cost as the base. screenAccess is not reassigned between
			// these blocks, so all four data center ids get one price.
			dataCenter.cost = t2CostPerTile * screenAccess.tiles.Length;
			dataCenter.tileSheet = 2;
			dataCenter.toolTip = "Data center";
			dataCenter.roomName = "data_center";

			toolTip = new ToolTip();
			toolTip.tip = "Data Center";
			toolTip.description = "A whole bunch of computers in a room.";
			toolTip.cost = "" + dataCenter.cost;
			dataCenter.tip = toolTip;

			addModule(col, fakeCol, dataCenter, 1);
			deprecate(col);
			col.G = 133;

			mod = buildMod(fakeCol, modsData);
			dataCenter = new QuestTriggerRoom(mod);
			dataCenter.cost = t2CostPerTile * screenAccess.tiles.Length;
			dataCenter.tileSheet = 2;
			dataCenter.toolTip = "Data center";
			dataCenter.roomName = "data_center";

			toolTip = new ToolTip();
			toolTip.tip = "Data Center";
			toolTip.description = "A whole bunch of computers in a room.";
			toolTip.cost = "" + dataCenter.cost;
			dataCenter.tip = toolTip;

			addModule(col, fakeCol, dataCenter, 2);
			deprecate(col);
			col.G = 134;

			mod = buildMod(fakeCol, modsData);
			dataCenter = new QuestTriggerRoom(mod);
			dataCenter.cost = t2CostPerTile * screenAccess.tiles.Length;
			dataCenter.tileSheet = 2;
			dataCenter.toolTip = "Data center";
			dataCenter.roomName = "data_center";

			toolTip = new ToolTip();
			toolTip.tip = "Data Center";
			toolTip.description = "A whole bunch of computers in a room.";
			toolTip.cost = "" + dataCenter.cost;
			dataCenter.tip = toolTip;

			addModule(col, fakeCol, dataCenter, 3);
			deprecate(col);

			//travel drive
			col.G = 135;

			// G=135 is the warp coil base. Id 136 is its only copy, with rotation 1.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			WarpCoil warpCoil = new WarpCoil(mod);
			// Cost is read from the most recent ScreenAccess tile count, like the data center.
			warpCoil.cost = t25CostPerTile * screenAccess.tiles.Length;
			warpCoil.tileSheet = 2;
			warpCoil.toolTip = "Higgs accumulator";
			warpCoil.maintainCost = heatDissipationRateT2;
			// The output of 24000 is the base travel rate. The tooltip equation subtracts half the
			// ship mass from it, with a floor of 4500.
			warpCoil.output = 24000;
			// animIndex is 20 for the base and 21 for the rotated copy.
			warpCoil.animIndex = 20;
			warpCoil.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Higgs accumulator";
			string higgsDesc = "This device seems overly complex.  The manual says something about resonant coupling of weak hypercharge to produce a region of reduced higgs vacuum expectation value.  It also contains lots of confusing diagrams about warped space and formulas equating the behaviors of reduced values of the higgs field to the behaviors of negative values of other fields.  After a short passage with rude things to say about some Alcubierre character it finally has a passage meant for idiots which reads as follows: Activate travel drive, go real fast, don't turn.";
			// The tooltip formula puts a floor of 4500 m/s on travel rate and subtracts half the
			// ship mass from the base rate. For example, 24000 with mass 10000 gives max(4500,
			// 19000) = 19000.
			higgsDesc = higgsDesc + "\nTravel rate equation: (in m/s) " + "\nMAX(" + 4500f.ToString("F0") + ", travel rate - (shipMass / 2) )";
			toolTip.description = higgsDesc;
			// The shown cost is dataCenter.cost, not warpCoil.cost.
			toolTip.cost = "" + dataCenter.cost;

			// maintainCost is per update, so the shown figure is that value times 5.
			toolTip.addStat("Energy use", "" + warpCoil.maintainCost * 5 + "/s", false);
			// Shows the raw output, "24000m/s", with no scaling.
			toolTip.addStat("Travel rate", "" + warpCoil.output + "m/s", false);
			warpCoil.tip = toolTip;
			addModule(col, fakeCol, warpCoil, 0);
			deprecate(col);

			// Id 136 reads layout 135 through fakeCol.
			col.G = 136;

			mod = buildMod(fakeCol, modsData);
			warpCoil = new WarpCoil(mod);
			warpCoil.cost = t25CostPerTile * screenAccess.tiles.Length;
			warpCoil.tileSheet = 2;
			warpCoil.toolTip = "Higgs accumulator";
			warpCoil.maintainCost = heatDissipationRateT2;
			warpCoil.output = 24000;
			warpCoil.animIndex = 21;
			warpCoil.techLevel = 2;
			addModule(col, fakeCol, warpCoil, 1);
			deprecate(col);



			// G=137 is the warp inhibitor base, and 138 is its rotation 1. Layout 137 is read
			// again further down for the inhibitor pulse.
			col.G = 137;
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			InterdictorModule inhibitor = new InterdictorModule(mod);
			inhibitor.cost = t25CostPerTile * screenAccess.tiles.Length;
			inhibitor.tileSheet = 2;
			inhibitor.toolTip = "Warp Inhibitor";
			// useCost 12, rate 24, capacity 60 and outputCapacity 5000 are written out again in
			// the rotated block.
			inhibitor.useCost = 12;
			inhibitor.rate = 24;
			inhibitor.capacity = 60;
			inhibitor.outputCapacity = 5000;
			inhibitor.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Warp Inhibitor";
			toolTip.description = "Stores energy over time to periodically send out a pulse of energy which distrupts nearby travel drives.  Having multiple active modules increases the range of the effect additively.";
			toolTip.cost = "" + inhibitor.cost;
			// Energy use shows the raw useCost of 12 with a /s suffix and no multiplication.
			toolTip.addStat("Energy use", "" + inhibitor.useCost + "/s", false);
			// The Range stat reads inhibitor.output, which this block never sets.
			toolTip.addStat("Range", "" + inhibitor.output, false);
			inhibitor.tip = toolTip;
			addModule(col, fakeCol, inhibitor, 0);
			deprecate(col);

			// Id 138 reads layout 137.
			col.G = 138;

			mod = buildMod(fakeCol, modsData);
			inhibitor = new InterdictorModule(mod);
			inhibitor.cost = t25CostPerTile * screenAccess.tiles.Length;
			inhibitor.tileSheet = 2;
			inhibitor.toolTip = "Warp Inhibitor";
			inhibitor.useCost = 12;
			inhibitor.techLevel = 2;
			inhibitor.rate = 24;
			inhibitor.capacity = 60;
			inhibitor.outputCapacity = 5000;
			addModule(col, fakeCol, inhibitor, 1);
			deprecate(col);



			col.G = 139;

			// G=139 is the tunneler base. Ids 140 to 142 are rotations 1 to 3, and none of these
			// four ids is deprecated.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			EnergyUseActivate energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			// animIndex 15 and spell 14 are the same on all four tunneler ids.
			energyUseActivate.animIndex = 15;
			energyUseActivate.spellID = 14;
			// useCost and capacity are both 1600, so a full store holds exactly one activation's
			// cost.
			energyUseActivate.useCost = 1600;
			energyUseActivate.capacity = 1600;
			energyUseActivate.techLevel = 3;
			energyUseActivate.rate = 12;

			energyUseActivate.toolTip = "RosenT";

			// One emitter is attached at pixel offset (4,13). It is masked by the hull so it draws
			// only over the ship.
			energyUseActivate.particleEmitters = new PixelParticleEmission[1];
			PixelParticleEmission particleEmitter = new PixelParticleEmission();
			// The emitter type is everett_distort. The name is used as it stands.
			particleEmitter.type = PixelParticleEmissionType.everett_distort;
			particleEmitter.hullMasked = true;
			particleEmitter.offset = new Vector2(4, 13);
			// Only the base tunneler gets a particle emitter. The three copies below never set
			// particleEmitters.
			energyUseActivate.particleEmitters[0] = particleEmitter;

			toolTip = new ToolTip();
			toolTip.tip = "Rosen Tunneler";
			toolTip.description = "An ill-conceived attempt to open a one sided Einstein-Rosen-bridge that lets you move instantly through space.  By nature of connecting to distant locations in space-time the device had the nasty side effect of causing time travel...horrible horrible time travel.  A bit of re-tooling has allowed you to traverse short distances at exactly the speed of light without experiencing intermediary locations, thus saving tons of energy and preventing the horrors associated with time travel.";
			toolTip.cost = "" + dataCenter.cost;
			// Activation cost is shown as useCost * 5 = 8000, while Storage shows capacity 1600
			// unscaled.
			toolTip.addStat("Activation cost", "" + energyUseActivate.useCost * 5, false);
			toolTip.addStat("Storage", "" + energyUseActivate.capacity, false);
			energyUseActivate.tip = toolTip;

			addModule(col, fakeCol, energyUseActivate, 0);

			// Id 140 reads layout 139. Its copy block sets no ToolTip and no emitter.
			col.G = 140;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.animIndex = 15;
			energyUseActivate.spellID = 14;
			energyUseActivate.useCost = 1600;
			energyUseActivate.capacity = 1600;
			energyUseActivate.techLevel = 3;
			energyUseActivate.rate = 12;

			energyUseActivate.toolTip = "RosenT";
			addModule(col, fakeCol, energyUseActivate, 1);

			col.G = 141;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.animIndex = 15;
			energyUseActivate.spellID = 14;
			energyUseActivate.useCost = 1600;
			energyUseActivate.capacity = 1600;
			energyUseActivate.techLevel = 3;
			energyUseActivate.rate = 12;

			energyUseActivate.toolTip = "RosenT";
			addModule(col, fakeCol, energyUseActivate, 2);

			col.G = 142;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.animIndex = 15;
			energyUseActivate.spellID = 14;
			energyUseActivate.useCost = 1600;
			energyUseActivate.capacity = 1600;
			energyUseActivate.techLevel = 3;
			energyUseActivate.rate = 12;

			energyUseActivate.toolTip = "RosenT";
			addModule(col, fakeCol, energyUseActivate, 3);

			col.G = 143;

			//shield boost S
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			// Spell 27 is shared by the S and M boosters. The L booster uses 28.
			energyUseActivate.spellID = 27;
			// useCost and capacity are both 250, so storage holds one activation's worth.
			energyUseActivate.useCost = 250;
			energyUseActivate.capacity = 250;
			// Booster rates by size: 18 for S, 24 for M and 36 for L.
			energyUseActivate.rate = 18;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Shield booster S";
			toolTip.description = "Unlike a shield emitter this is an active module requiring a bridge system slot.  It is less energy efficient than the shield emitter, but allows on-demand replacement of shields.";
			// Shield booster tooltips show dataCenter.cost as their price.
			toolTip.cost = "" + dataCenter.cost;
			// The shields restored figure is a fixed text value. No field of the module feeds it.
			toolTip.addStat("Shields restored", "" + 6000, false);
			// Activation cost shows the raw useCost of 250, not multiplied by 5 as in the tunneler
			// tooltip.
			toolTip.addStat("Activation cost", "" + energyUseActivate.useCost, false);
			toolTip.addStat("Storage", "" + energyUseActivate.capacity, false);
			energyUseActivate.tip = toolTip;
			addModule(col, fakeCol, energyUseActivate, 0);
			deprecate(col);



			// Id 144 reads layout 143 through fakeCol.
			col.G = 144;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 27;
			energyUseActivate.useCost = 250;
			energyUseActivate.capacity = 250;
			energyUseActivate.rate = 18;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			addModule(col, fakeCol, energyUseActivate, 1);
			deprecate(col);

			col.G = 145;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 27;
			energyUseActivate.useCost = 250;
			energyUseActivate.capacity = 250;
			energyUseActivate.rate = 18;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			addModule(col, fakeCol, energyUseActivate, 4);
			deprecate(col);

			col.G = 146;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 27;
			energyUseActivate.useCost = 250;
			energyUseActivate.capacity = 250;
			energyUseActivate.rate = 18;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			addModule(col, fakeCol, energyUseActivate, 3);
			deprecate(col);



			col.G = 147;

			//shield boost M
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 27;
			energyUseActivate.useCost = 250;
			// M keeps the S use cost of 250 but doubles storage to 500.
			energyUseActivate.capacity = 500;
			energyUseActivate.rate = 24;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			toolTip = new ToolTip();
			toolTip.tip = "Shield booster M";
			toolTip.description = "Unlike a shield emitter this is an active module requiring a bridge system slot.  It is less energy efficient than the shield emitter, but allows on-demand replacement of shields.";
			toolTip.cost = "" + dataCenter.cost;
			// M shows the same fixed 6000 as S.
			toolTip.addStat("Shields restored", "" + 6000, false);
			toolTip.addStat("Activation cost", "" + energyUseActivate.useCost, false);
			toolTip.addStat("Storage", "" + energyUseActivate.capacity, false);
			energyUseActivate.tip = toolTip;
			addModule(col, fakeCol, energyUseActivate, 0);
			deprecate(col);



			col.G = 148;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 27;
			energyUseActivate.useCost = 250;
			energyUseActivate.capacity = 500;
			energyUseActivate.rate = 24;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			addModule(col, fakeCol, energyUseActivate, 1);
			deprecate(col);


			col.G = 149;

			//shield boost L
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 28;
			energyUseActivate.useCost = 500;
			// Storage of 1000 with a useCost of 500 holds two activations' worth.
			energyUseActivate.capacity = 1000;
			energyUseActivate.rate = 36;
			energyUseActivate.toolTip = "Shield boost L";
			energyUseActivate.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Shield booster";
			toolTip.description = "Unlike a shield emitter this is an active module requiring a bridge system slot.  It is less energy efficient than the shield emitter, but allows on-demand replacement of shields.";
			toolTip.cost = "" + dataCenter.cost;
			// L shows 12000, twice the S and M figure, again as fixed text.
			toolTip.addStat("Shields restored", "" + 12000, false);
			toolTip.addStat("Activation cost", "" + energyUseActivate.useCost, false);
			toolTip.addStat("Storage", "" + energyUseActivate.capacity, false);
			energyUseActivate.tip = toolTip;
			addModule(col, fakeCol, energyUseActivate, 0);
			deprecate(col);

			col.G = 150;

			mod = buildMod(fakeCol, modsData);
			energyUseActivate = new EnergyUseActivate(mod);
			energyUseActivate.cost = t25CostPerTile * screenAccess.tiles.Length;
			energyUseActivate.tileSheet = 2;
			energyUseActivate.spellID = 28;
			energyUseActivate.useCost = 500;
			energyUseActivate.capacity = 1000;
			energyUseActivate.rate = 36;
			energyUseActivate.toolTip = "Shield boost";
			energyUseActivate.techLevel = 2;
			addModule(col, fakeCol, energyUseActivate, 1);
			deprecate(col);

			col.G = 151;

			//logistics access
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			// Logistics rooms cost 8 per tile of their own layout.
			screenAccess.cost = 8 * mod.Length;
			screenAccess.toolTip = "Logistics control room.";
			screenAccess.tileSheet = 2;
			// animIndex 16 is set on all four logistics ids.
			screenAccess.animIndex = 16;
			screenAccess.announcement = "Access Logistics";
			// This group opens the "logistics" screen rather than "bar", and sets no modString.
			screenAccess.screen = "logistics";
			addModule(col, fakeCol, screenAccess, 0);
			deprecate(col);


			col.G = 152;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = 8 * mod.Length;
			screenAccess.toolTip = "Logistics control room.";
			screenAccess.tileSheet = 2;
			screenAccess.animIndex = 16;
			screenAccess.announcement = "Access Logistics";
			screenAccess.screen = "logistics";
			addModule(col, fakeCol, screenAccess, 1);
			deprecate(col);


			col.G = 153;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = 8 * mod.Length;
			screenAccess.toolTip = "Logistics control room.";
			screenAccess.tileSheet = 2;
			screenAccess.animIndex = 16;
			screenAccess.announcement = "Access Logistics";
			screenAccess.screen = "logistics";
			addModule(col, fakeCol, screenAccess, 5);
			deprecate(col);


			col.G = 154;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = 8 * mod.Length;
			screenAccess.toolTip = "Logistics control room.";
			screenAccess.tileSheet = 2;
			screenAccess.animIndex = 16;
			screenAccess.announcement = "Access Logistics";
			screenAccess.screen = "logistics";
			addModule(col, fakeCol, screenAccess, 6);
			deprecate(col);


			//hallway
			col.G = 155;
			// G=155 is the lounge base. Ids 156 to 162 follow as rotations 1 to 7, all of them
			// hallway walls.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;

			toolTip = new ToolTip();
			// This hallway group is shown as a Lounge, but it is still registered as walls.
			toolTip.tip = "Lounge";
			toolTip.description = "It contains all the basic needs of a living crew crammed into a tiny space.  The coffee machine works, but doesn't come stocked with any grounds.";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			addModule(col, fakeCol, module, 0);

			//tier2b

			col.G = 156;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 1);

			//tier2c
			col.G = 157;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 2);

			col.G = 158;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 3);

			//tier2e

			col.G = 159;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 4);

			//tier2f

			col.G = 160;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 5);

			//tier2g

			col.G = 161;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 6);

			//tier2h
			col.G = 162;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "Hallway component";
			module.type = ModuleType.walls;
			module.techLevel = 2;
			addModule(col, fakeCol, module, 7);

			//launcher


			fakeCol.G = 163;
			// fakeCol still holds R=145 and B=24 from the lounge base. Setting G alone to 163
			// therefore keys both colors to the launch tube.
			col.G = 163;

			mod = buildMod(fakeCol, modsData);

			Launcher launcher = new Launcher(mod);

			// externalReq is 2 on all four launch tubes. The engine further down uses 1.
			launcher.externalReq = 2;
			// Direction 0 radians for the base tube, id 163.
			launcher.direction = 0f;
			// The offset (1.5, 0) is the same on all four tubes, whatever their direction.
			launcher.offset = new Vector2(1.5f, 0);
			launcher.toolTip = "Advanced self loading multi-purpose launch tube.\nFor best results, fill with high explosives before use";
			launcher.cost = 2000;
			// Launchers use the sheet variable, which holds 2.
			launcher.tileSheet = sheet;
			// sizeCategory 3 is shared by these tubes, the magazine and the siege warhead
			// converter.
			launcher.sizeCategory = 3;
			launcher.animIndex = 17;
			// selfReload is true on all four tubes.
			launcher.selfReload = true;
			launcher.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Siege launcher";
			toolTip.description = "This missile tube launches siege missiles, a much larger more powerful form of missile.";
			toolTip.cost = "" + launcher.cost;
			// Only the base tube gets a ToolTip object. The three turned tubes keep the long
			// toolTip string only.
			launcher.tip = toolTip;

			addModule(col, fakeCol, launcher, 0);

			//down
			col.G = 164;

			// fakeCol is still 163, so ids 164 to 166 reuse the tube layout.
			mod = buildMod(fakeCol, modsData);

			launcher = new Launcher(mod);

			launcher.externalReq = 2;
			// The four launcher variants point at 0, π/2, π and 3π/2 radians and register as
			// rotations 0, 1, 2 and 6.
			launcher.direction = (float)(Math.PI / 2);
			launcher.offset = new Vector2(1.5f, 0);
			launcher.toolTip = "Advanced self loading multi-purpose launch tube.\nFor best results, fill with high explosives before use";
			launcher.cost = 2000;
			launcher.tileSheet = sheet;
			launcher.sizeCategory = 3;
			launcher.animIndex = 17;
			launcher.selfReload = true;
			launcher.techLevel = 2;

			addModule(col, fakeCol, launcher, 1);


			//down
			col.G = 165;

			mod = buildMod(fakeCol, modsData);

			launcher = new Launcher(mod);

			launcher.externalReq = 2;
			// π radians for id 165, which is registered as rotation 2.
			launcher.direction = (float)(Math.PI);
			launcher.offset = new Vector2(1.5f, 0);
			launcher.toolTip = "Advanced self loading multi-purpose launch tube.\nFor best results, fill with high explosives before use";
			launcher.cost = 2000;
			launcher.tileSheet = sheet;
			launcher.sizeCategory = 3;
			launcher.animIndex = 17;
			launcher.selfReload = true;
			launcher.techLevel = 2;

			addModule(col, fakeCol, launcher, 2);


			//right
			col.G = 166;

			mod = buildMod(fakeCol, modsData);

			launcher = new Launcher(mod);

			launcher.externalReq = 2;
			// 3π/2 for id 166, which is registered as rotation 6.
			launcher.direction = (float)(3 * Math.PI / 2);
			launcher.offset = new Vector2(1.5f, 0);
			launcher.toolTip = "Advanced self loading multi-purpose launch tube.\nFor best results, fill with high explosives before use";
			launcher.cost = 2000;
			launcher.tileSheet = sheet;
			launcher.sizeCategory = 3;
			launcher.animIndex = 17;
			launcher.selfReload = true;
			launcher.techLevel = 2;

			addModule(col, fakeCol, launcher, 6);


			//other
			col.G = 169;

			// The magazine is one layout with no rotations, registered without a layout key.
			mod = buildMod(col, modsData);
			// The magazine is built from layout 169, read with col. G values 167 and 168 are not
			// used in this method.
			MissileMagazine magazine = new MissileMagazine(mod);

			// The short text is built in three appends, giving three lines joined by newline
			// characters.
			magazine.toolTip = "A missile magazine";
			magazine.toolTip += "\nas missiles are used they will draw from nearby magazine slots";
			magazine.toolTip += "\nin the direction specified";

			// Cost 50 and animIndex 10. Its sheet comes from the sheet variable.
			magazine.cost = 50;
			magazine.animIndex = 10;
			magazine.tileSheet = sheet;
			magazine.sizeCategory = 3;
			magazine.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Siege Missile Magazine";
			toolTip.description = "Storage space for 1 missile.  The magazine has linking brackets which will pull a chain of missiles from nearby magazines.";
			toolTip.cost = "" + magazine.cost;
			magazine.tip = toolTip;

			// Two-argument registration with one orientation. The magazine is not deprecated.
			addModule(col, magazine);


			//engine
			col.G = 170;
			// G=170 is the engine base. Id 171 is its only copy, with rotation 4.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);

			Engine engine = new Engine(mod);

			// externalReq 1, offset (4.5, 41) and size 5 are written out again in the rotated
			// block.
			engine.externalReq = 1;
			engine.offset = new Vector2(4.5f, 41);
			engine.size = 5;

			engine.tileSheet = 2;
			// Thrust scales linearly with tile count by engineOutputRatio.
			engine.outputCapacity = mod.Length * engineOutputRatio * 1;
			// useCost grows with tile count times engineCostRatio times tier2EngineCostTechRatio.
			// Changing either constant moves it.
			engine.useCost = mod.Length * engineCostRatio * tier2EngineCostTechRatio;
			// Buffer sizing: rate is 4 updates' worth of use cost, and capacity is 4 times rate,
			// so 16 times useCost.
			engine.rate = 4 * engine.useCost;
			// For example, a useCost of 3 gives a rate of 12 and a capacity of 48.
			engine.capacity = 4 * engine.rate;
			// Engine cost is t2CostPerTile for each tile of its own layout.
			engine.cost = mod.Length * t2CostPerTile;

			engine.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "XL engine";
			toolTip.description = "So you have a fancy reactor that creates unlimited glowing hot plasma " +
									"and you want your ship to move.  If you're on a budget and you don't " +
									"mind some noise these devices will get you where you need to go.  They use " +
									"electromagnets to throw plasma off the back of the ship.  It may be ancient " +
									"technology, but if it works you don't fix it.";
			toolTip.botRightText = "Tier 2";
			toolTip.tierIcontype = TierIcon.tier2;
			toolTip.botLeftText = "SSC Pointdrive dv.";
			toolTip.cost = "" + engine.cost;
			// Thrust shows the raw outputCapacity with no unit.
			toolTip.addStat("Thrust", "" + engine.outputCapacity, true);
			// Energy/s shows useCost without the ×5 used by other per-second stats.
			toolTip.addStat("Energy/s", "" + engine.useCost, false);

			engine.tip = toolTip;
			addModule(col, fakeCol, engine, 0);



			// Id 171 reads layout 170 and is registered as rotation 4.
			col.G = 171;

			mod = buildMod(fakeCol, modsData);

			engine = new Engine(mod);

			engine.externalReq = 1;
			engine.offset = new Vector2(4.5f, 41);
			engine.size = 5;

			engine.tileSheet = 2;
			engine.outputCapacity = mod.Length * engineOutputRatio * 1;
			engine.useCost = mod.Length * engineCostRatio * tier2EngineCostTechRatio;
			engine.rate = 4 * engine.useCost;
			engine.capacity = 4 * engine.rate;
			engine.cost = mod.Length * t2CostPerTile;

			engine.techLevel = 2;


			addModule(col, fakeCol, engine, 4);

			//tavern
			col.G = 172;
			// G=172 is the tea house base. Ids 173 to 179 are rotations 1 to 7, and all eight ids
			// are deprecated.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;

			// The screen and modString are the same as the tavern's. Only the texts differ.
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agents to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 0);
			deprecate(col);
			// fakeCol stays at 172 for all seven copies.
			col.G = 173;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 1);
			deprecate(col);
			col.G = 174;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 2);
			deprecate(col);
			col.G = 175;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 3);
			deprecate(col);
			col.G = 176;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 4);
			deprecate(col);
			col.G = 177;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 5);
			deprecate(col);
			col.G = 178;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 6);
			deprecate(col);
			col.G = 179;

			mod = buildMod(fakeCol, modsData);
			screenAccess = new ScreenAccess(mod);
			screenAccess.cost = t2CostPerTile * screenAccess.tiles.Length;
			screenAccess.tileSheet = 2;
			screenAccess.toolTip = "Tea House";
			screenAccess.announcement = "Enter Tea House";
			screenAccess.screen = "bar";
			screenAccess.modString = "Bar1";

			toolTip = new ToolTip();
			toolTip.tip = "Tea House";
			toolTip.description = "A place for NPC agent to hang out and drink tea.";
			toolTip.cost = "" + screenAccess.cost;
			screenAccess.tip = toolTip;

			addModule(col, fakeCol, screenAccess, 7);
			deprecate(col);


			//warhead convertor
			col.G = 180;
			// G=180 is the standard converter base. Ids 181 to 183 are rotations 1 to 3.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			WarheadConverter converter = new WarheadConverter(mod);
			// Converters cost 2 per tile of their own layout.
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			// type is set to warhead_converter in addition to the object being a WarheadConverter.
			converter.type = ModuleType.warhead_converter;
			// sizeCategory 1 is used by this group, the AP group and the graviton group. The siege
			// converter uses 3.
			converter.sizeCategory = 1;
			converter.missileType = MissileType.standard;
			converter.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Missile warhead convertor HP";
			toolTip.description = "Two smaller missiles combined together make one big one.  Makes sense right?";
			toolTip.cost = "" + converter.cost;
			converter.tip = toolTip;

			addModule(col, fakeCol, converter, 0);

			col.G = 181;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.standard;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 1);


			col.G = 182;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.standard;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 2);


			col.G = 183;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.standard;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 3);

			col.G = 184;
			// G=184 opens the armor-piercing group with its own layout. Ids 185 to 187 follow as
			// rotations 1 to 3.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			// Only missileType and the tooltip heading differ from the standard group.
			converter.missileType = MissileType.armorpiercing;
			converter.techLevel = 2;
			toolTip = new ToolTip();
			toolTip.tip = "Missile warhead convertor AP";
			toolTip.description = "Two smaller missiles combined together make one big one.  Makes sense right?";
			toolTip.cost = "" + converter.cost;
			converter.tip = toolTip;
			addModule(col, fakeCol, converter, 0);

			col.G = 185;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.armorpiercing;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 1);

			col.G = 186;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.armorpiercing;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 2);

			col.G = 187;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.armorpiercing;
			converter.techLevel = 2;
			addModule(col, fakeCol, converter, 3);




			// B moves to 255 to open a new id block. G restarts in that block's own range.
			col.B = 255;
			// G=192 is the siege converter base in the B=255 block. Ids 193 to 195 are rotations 1
			// to 3.
			col.G = 192;
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Siege missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			// sizeCategory 3, the same size category the siege tube and magazine use.
			converter.sizeCategory = 3;
			converter.missileType = MissileType.seeker_siege;

			toolTip = new ToolTip();
			toolTip.tip = "Siege missile warhead convertor";
			toolTip.description = "Siege missile warhead convertor missing tooltip";
			toolTip.cost = "" + converter.cost;
			converter.tip = toolTip;

			addModule(col, fakeCol, converter, 0);

			col.G = 193;

			// fakeCol holds R=145, G=192, B=255 for the three copies.
			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			// From here the cost reads module.tiles.Length, the last Module built, not this
			// converter's tiles.
			converter.cost = 2 * module.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Siege missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 3;
			converter.missileType = MissileType.seeker_siege;

			addModule(col, fakeCol, converter, 1);

			col.G = 194;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * module.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Siege missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 3;
			converter.missileType = MissileType.seeker_siege;

			addModule(col, fakeCol, converter, 2);

			col.G = 195;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * module.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Siege missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 3;
			converter.missileType = MissileType.seeker_siege;
			addModule(col, fakeCol, converter, 3);

			// B returns to 24 for the remaining ids in the first block.
			col.B = 24;
			// Back in the B=24 block at G=216. This is a T3 corridor base with one copy at 217.
			col.G = 216;
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			// Tech level 4 applies to all T3 corridors.
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);



			col.G = 217;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);




			col.G = 218;
			// G=218 base, with its copy at 219.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);



			col.G = 219;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);




			col.G = 220;
			// G=220 base, with its copy at 221.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);



			col.G = 221;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);




			col.G = 222;
			// G=222 base, with its copy at 223.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);



			col.G = 223;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			// This string has a trailing space, unlike the other variants.
			module.toolTip = "T3 corridor ";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);





			col.G = 224;
			// G=224 is the base of the L corridor. Ids 225 to 227 are its rotations 1 to 3.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor L";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor L";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);



			col.G = 225;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor L";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);



			col.G = 226;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor L";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 2);
			deprecate(col);


			col.G = 227;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor L";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 3);
			deprecate(col);





			col.G = 228;
			// G=228 base. Ids 229 to 231 are its rotations 1 to 3.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);


			col.G = 229;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 1);
			deprecate(col);


			col.G = 230;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 2);
			deprecate(col);


			col.G = 231;

			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor";
			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 3);
			deprecate(col);





			col.G = 232;
			// G=232 is the X corridor, a base with no turned copies.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			module = new Module(mod);
			module.cost = 2 * module.tiles.Length;
			module.tileSheet = 2;
			module.toolTip = "T3 corridor X";

			toolTip = new ToolTip();
			toolTip.tip = "T3 corridor X";
			toolTip.description = "T3 corridor missing tooltip";
			toolTip.cost = "" + module.cost;
			module.tip = toolTip;

			module.type = ModuleType.walls;
			module.techLevel = 4;
			addModule(col, fakeCol, module, 0);
			deprecate(col);

			// The layout here is read with col. fakeCol is set to the same value, so the rotation
			// below reads the same layout.
			col.G = 233;
			fakeCol = col;
			mod = buildMod(col, modsData);
			// The Veil reactor is built from layout 233.
			reactor = new Reactor(mod);

			// These per-update values are small: production 1.52 and optimal 1.44.
			reactor.cycleCapacity = 1.52f;
			reactor.thermEfficiency = .90f;
			reactor.suggestedMaxOutput = 1.44f;
			// Heat capacity reuses engineOutputRatio as its value.
			reactor.heatCapacity = engineOutputRatio;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			// Cost 80000 and a quarkSmall explosion.
			reactor.cost = 80000;
			reactor.explosionCreated = ExplosionType.quarkSmall;
			reactor.tileSheet = 2;
			reactor.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Reactor - Veil";
			toolTip.botLeftText = "Shavala Corporation";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.description = "-";
			toolTip.cost = "" + reactor.cost;
			// Shows 1.44 * 5 = 7.2/s optimal and 1.52 * 5 = 7.6/s pre-waste.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			// 1.44 * 0.1 * 5 = 0.72/s. Float rounding can add stray digits to the shown text.
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// (0.144 + 0.08 * 2 * 0.1) * 5 = (0.144 + 0.016) * 5 = 0.8/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);
			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);


			// Id 234 reads layout 233 through fakeCol.
			col.G = 234;

			mod = buildMod(fakeCol, modsData);
			reactor = new Reactor(mod);
			reactor.cycleCapacity = 1.52f;
			reactor.thermEfficiency = .90f;
			reactor.suggestedMaxOutput = 1.44f;
			reactor.heatCapacity = engineOutputRatio;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			// This rotated variant's cost matches the base's 80000. The shop cost
			// comes from the registered module, not the base tooltip.
			reactor.cost = 80000;
			reactor.techLevel = 4;
			reactor.explosionCreated = ExplosionType.quarkSmall;
			reactor.tileSheet = 2;

			// Variants without a ToolTip build a plain text summary. Efficiency is shown as a
			// percent, e.g. 0.90 → 90%.
			reactor.toolTip = "Reactor Core\nA reaction chamber for creating power.\nEfficiency: " + reactor.thermEfficiency * 100 + "%\n" + "Pre-waste production: " + reactor.cycleCapacity * 5 + " energy/second\n" + "Optimally efficient output: " + reactor.suggestedMaxOutput * 5 + " energy/second\n";
			addModule(col, fakeCol, reactor, 1);


			//reactor T3 #3		========================		
			col.G = 235;
			// G=235 is the Shroud reactor, a single id with no turned copy.
			fakeCol = col;

			mod = buildMod(col, modsData);
			reactor = new Reactor(mod);
			// Production 8, optimal 7.52 and efficiency 0.92, with a heat store of 200.
			reactor.cycleCapacity = 8;
			reactor.thermEfficiency = .92f;
			reactor.suggestedMaxOutput = 7.52f;
			reactor.heatCapacity = 200;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 145000;
			reactor.explosionCreated = ExplosionType.quarkSmall;
			reactor.tileSheet = 2;
			reactor.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Reactor - Shroud";
			toolTip.botLeftText = "Shavala Corporation";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.description = "-";
			toolTip.cost = "" + reactor.cost;
			// Optimal 7.52 * 5 = 37.6/s and pre-waste 8 * 5 = 40/s.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// (7.52 * 0.08 + 0.48 * 2 * 0.08) * 5 = (0.6016 + 0.0768) * 5 ≈ 3.39/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);
			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);


			col.G = 236;
			// G=236 is the Mantle reactor, a single id.
			fakeCol = col;

			mod = buildMod(col, modsData);
			reactor = new Reactor(mod);
			// Production 49.6, optimal 46.62, a heat store of 600 and a quarkMedium explosion.
			reactor.cycleCapacity = 49.6f;
			reactor.thermEfficiency = .92f;
			reactor.suggestedMaxOutput = 46.62f;
			reactor.heatCapacity = 600;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 280000;
			reactor.explosionCreated = ExplosionType.quarkMedium;
			reactor.tileSheet = 2;
			reactor.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Reactor - Mantle";
			toolTip.botLeftText = "Shavala Corporation";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.description = "-";
			toolTip.cost = "" + reactor.cost;
			// Optimal 46.62 * 5 = 233.1/s and pre-waste 49.6 * 5 = 248/s.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// (46.62 * 0.08 + 2.98 * 2 * 0.08) * 5 = (3.7296 + 0.4768) * 5 ≈ 21.03/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);
			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);

			col.G = 237;
			// G=237 is the Aspect reactor, a single id.
			fakeCol = col;

			mod = buildMod(col, modsData);
			reactor = new Reactor(mod);
			reactor.cycleCapacity = 216;
			reactor.thermEfficiency = .92f;
			reactor.suggestedMaxOutput = 204;
			reactor.heatCapacity = 1200;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 450000;
			reactor.explosionCreated = ExplosionType.quarkMedium;
			reactor.tileSheet = 2;
			reactor.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Reactor - Aspect";
			toolTip.botLeftText = "Shavala Corporation";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.description = "-";
			toolTip.cost = "" + reactor.cost;
			// Optimal 204 * 5 = 1020/s and pre-waste 216 * 5 = 1080/s.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// (204 * 0.08 + 12 * 2 * 0.08) * 5 = (16.32 + 1.92) * 5 = 91.2/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);
			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);


			col.G = 238;
			// G=238 is the Dimension reactor base. Id 239 is its rotation 1.
			fakeCol = col;
			mod = buildMod(col, modsData);
			reactor = new Reactor(mod);
			// Production 480, optimal 450 and efficiency 0.925. The heat store is 2400, and the
			// explosion is quarkLarge.
			reactor.cycleCapacity = 480;
			reactor.thermEfficiency = .925f;
			reactor.suggestedMaxOutput = 450;
			reactor.heatCapacity = 2400;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 800000;
			reactor.explosionCreated = ExplosionType.quarkLarge;
			reactor.tileSheet = 2;
			reactor.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Reactor - Dimension";
			toolTip.botLeftText = "Shavala Corporation";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.description = "-";
			toolTip.cost = "" + reactor.cost;
			// Optimal 450 * 5 = 2250/s and pre-waste 480 * 5 = 2400/s.
			toolTip.addStat("Optimal Output", "" + reactor.suggestedMaxOutput * 5 + "/s", true);
			toolTip.addStat("Pre-waste Production", "" + reactor.cycleCapacity * 5 + "/s", false);
			toolTip.addProgress("Efficiency", reactor.thermEfficiency, StatProgressType.heat);
			toolTip.addStat("Optimal heat production", "" + reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) * 5 + "/s", false, true);
			// (450 * 0.075 + 30 * 2 * 0.075) * 5 = (33.75 + 4.5) * 5 = 191.25/s.
			toolTip.addStat("Max heat production", "" + (reactor.suggestedMaxOutput * (1 - reactor.thermEfficiency) + ((reactor.cycleCapacity - reactor.suggestedMaxOutput) * 2) * (1 - reactor.thermEfficiency)) * 5 + "/s", false);
			toolTip.addStat("Thermal Capacity", "" + reactor.heatCapacity, false);
			toolTip.addStat("Thermal Cutoff point", "" + reactor.heatCapacity * reactor.maxTemp + "", false);
			reactor.tip = toolTip;
			addModule(col, fakeCol, reactor, 0);




			// Id 239 reads layout 238 through fakeCol.
			col.G = 239;

			mod = buildMod(fakeCol, modsData);
			reactor = new Reactor(mod);
			reactor.cycleCapacity = 480;
			reactor.thermEfficiency = .925f;
			reactor.suggestedMaxOutput = 450;
			reactor.heatCapacity = 2400;
			reactor.explosionOffset = 15;
			reactor.maxTemp = tier1EngineOutputTechRatio;
			reactor.cost = 800000;
			reactor.techLevel = 4;
			reactor.explosionCreated = ExplosionType.quarkLarge;
			reactor.tileSheet = 2;

			// Shows an efficiency of about 92.5%, 2400 pre-waste and 2250 optimal energy/second.
			reactor.toolTip = "Reactor Core\nA reaction chamber for creating power.\nEfficiency: " + reactor.thermEfficiency * 100 + "%\n" + "Pre-waste production: " + reactor.cycleCapacity * 5 + " energy/second\n" + "Optimally efficient output: " + reactor.suggestedMaxOutput * 5 + " energy/second\n";
			addModule(col, fakeCol, reactor, 1);


			//conduit T2

			col.B = 25;
			// B=25 opens another id block at G=0. The conduits take G values 0 to 12.
			col.G = 0;

			// The plain conduit is read with col. fakeCol still holds the Dimension reactor key,
			// but the two-argument addModule does not take it.
			mod = buildMod(col, modsData);
			Conduit conduit = new Conduit(mod);

			// A flat cost of 5 and a rate of 20.
			conduit.cost = 5;
			conduit.rate = 20;
			// The text says 30 energy/sec, while the stats below show rate * 5 = 100 per second.
			conduit.toolTip = "Power Conduit\n" + "Transfers up to 30 energy/sec";
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Conduit";
			toolTip.description = "To maximize the rate and efficiency of energy transfer inside modern starships, power is transported in the form of high energy plasma.  These conduits use magnetic containment to guide reactor plasma to its destination anywhere in the ship.";
			toolTip.cost = "" + conduit.cost;
			toolTip.addStat("Transfer / Update", "" + conduit.rate, false);
			// The rate of 20 shows as 100 per second.
			toolTip.addStat("Transfer / Second", "" + conduit.rate * 5, false);
			conduit.tip = toolTip;
			addModule(col, conduit);

			col.G = 1;
			// G=1 is the hallway conduit base. G=2 is its rotation 1.
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);
			// The hallway conduit costs 2 per tile. Plain conduits cost a flat 5.
			conduit.cost = 2 * conduit.tiles.Length;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;
			conduit.toolTip = "Hallway conduit";
			toolTip = new ToolTip();
			toolTip.tip = "Hallway Conduit";
			toolTip.description = "This section of corridor has a conduit built into the floor.";
			toolTip.cost = "" + conduit.cost;
			toolTip.addStat("Transfer / Update", "" + conduit.rate, false);
			toolTip.addStat("Transfer / Second", "" + conduit.rate * 5, false);
			conduit.tip = toolTip;
			addModule(col, fakeCol, conduit, 0);


			// Id 2 reads the hallway conduit layout, but it sets the flat cost of 5 and no toolTip
			// string.
			col.G = 2;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);
			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;
			addModule(col, fakeCol, conduit, 1);

			col.G = 3;
			// G=3 is the base of the first mirror set. Ids 4 to 6 are its rotations 1 to 3.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Conduit";
			toolTip.description = "To maximize the rate and efficiency of energy transfer inside modern starships, power is transported in the form of high energy plasma.  These conduits use magnetic containment to guide reactor plasma to its destination anywhere in the ship.";
			toolTip.cost = "" + conduit.cost;
			toolTip.addStat("Transfer / Update", "" + conduit.rate, false);
			toolTip.addStat("Transfer / Second", "" + conduit.rate * 5, false);
			conduit.tip = toolTip;
			addModule(col, fakeCol, conduit, 0);
			// Each conduit variant's id is saved right after registration so mirror pairs can be
			// set once all four exist.
			Color outCol = col;
			col.G = 4;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);
			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			addModule(col, fakeCol, conduit, 1);
			// outBotRight holds id G=4 for the mirror setup.
			Color outBotRight = col;

			col.G = 5;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);
			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			addModule(col, fakeCol, conduit, 2);
			Color outBotLeft = col;

			col.G = 6;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);
			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			addModule(col, fakeCol, conduit, 3);
			Color outTopRight = col;

			// Mirror links are set in both directions. Each side must name the other, or a mirror
			// lookup would only work one way.
			setMirrorColor(outCol, outBotRight);
			setMirrorColor(outBotRight, outCol);


			// The rotation 2 and rotation 3 pieces, ids 5 and 6, form the other mirror pair.
			setMirrorColor(outBotLeft, outTopRight);
			setMirrorColor(outTopRight, outBotLeft);



			col.G = 7;
			// G=7 is the base of the second mirror set. Ids 8 to 10 are its rotations.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 5;
			conduit.rate = 20;
			conduit.tileSheet = 2;
			conduit.techLevel = 4;

			toolTip = new ToolTip();
			toolTip.tip = "Conduit";
			toolTip.description = "To maximize the rate and efficiency of energy transfer inside modern starships, power is transported in the form of high energy plasma.  These conduits use magnetic containment to guide reactor plasma to its destination anywhere in the ship.";
			toolTip.cost = "" + conduit.cost;
			toolTip.addStat("Transfer / Update", "" + conduit.rate, false);
			toolTip.addStat("Transfer / Second", "" + conduit.rate * 5, false);
			conduit.tip = toolTip;
			addModule(col, fakeCol, conduit, 0);
			// outleft holds id G=7.
			Color outleft = col;
			col.G = 8;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 5;
			conduit.techLevel = 4;
			conduit.rate = 20;
			conduit.tileSheet = 2;

			addModule(col, fakeCol, conduit, 1);
			Color outTop = col;

			col.G = 9;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 5;
			conduit.rate = 20;
			conduit.techLevel = 4;
			conduit.tileSheet = 2;

			addModule(col, fakeCol, conduit, 2);
			Color outright = col;

			col.G = 10;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 5;
			conduit.rate = 20;
			conduit.techLevel = 4;
			conduit.tileSheet = 2;

			addModule(col, fakeCol, conduit, 3);
			Color outBot = col;

			// Straight pieces that run across the mirror axis map to themselves. Top and bottom
			// swap.
			setMirrorColor(outleft, outleft);
			setMirrorColor(outright, outright);

			setMirrorColor(outTop, outBot);
			setMirrorColor(outBot, outTop);

			col.G = 11;
			// G=11 is the base, at cost 9, with G=12 as its rotation 1. No mirror links are set
			// for these two.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 9;
			conduit.rate = 20;
			conduit.techLevel = 4;
			conduit.tileSheet = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Conduit";
			toolTip.description = "To maximize the rate and efficiency of energy transfer inside modern starships, power is transported in the form of high energy plasma.  These conduits use magnetic containment to guide reactor plasma to its destination anywhere in the ship.";
			toolTip.cost = "" + conduit.cost;
			toolTip.addStat("Transfer / Update", "" + conduit.rate, false);
			toolTip.addStat("Transfer / Second", "" + conduit.rate * 5, false);
			conduit.tip = toolTip;
			addModule(col, fakeCol, conduit, 0);

			col.G = 12;

			mod = buildMod(fakeCol, modsData);
			conduit = new Conduit(mod);

			conduit.cost = 9;
			conduit.rate = 20;
			conduit.techLevel = 4;
			conduit.tileSheet = 2;

			addModule(col, fakeCol, conduit, 1);

			col.B = 24;
			// Back to B=24 at G=249 for the attack drone bay. Ids 249 to 252 repeat the repair
			// bay's four rotations.
			col.G = 249;
			fakeCol = col;
			// Uses the same bay art layout 108 as the repair drone bay, through its own color so
			// col and fakeCol stay untouched.
			Color colDrone2 = new Color(145, 108, 24);
			mod = buildMod(colDrone2, modsData);
			// This is the art module for the attack bay. The rotated blocks below turn it in
			// place.
			Module bayModuleComponentsDrone2 = new Module(mod);

			// The same launcher layout 100 as the repair bay is reused, under new ids 249 to 252.
			colDrone2.G = 100;
			mod = buildMod(colDrone2, modsData);
			DroneLauncher droneLauncherDrone2 = new DroneLauncher(mod);
			droneLauncherDrone2.loadedAnim = new Rectangle[mod.Length];

			// The same index pairing as the repair bay: frame i comes from art tile i.
			for (int i = 0; i < mod.Length; i++)
			{
				droneLauncherDrone2.loadedAnim[i] =
					new Rectangle(
						bayModuleComponentsDrone2.tiles[i].U,
						bayModuleComponentsDrone2.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);
			}

			droneLauncherDrone2.cost = 2000;
			droneLauncherDrone2.tileSheet = 2;

			droneLauncherDrone2.capacity = 30;
			droneLauncherDrone2.rate = 6;
			droneLauncherDrone2.batterySize = 200;
			// buildCost is 200 in all four attack bay blocks, against 800 for the repair bay.
			droneLauncherDrone2.buildCost = 200;
			droneLauncherDrone2.buildRate = 20;
			droneLauncherDrone2.chargeRate = 30;
			droneLauncherDrone2.lifeDuration = 130;
			droneLauncherDrone2.spellID = 35;
			droneLauncherDrone2.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Attack Drones 2x";
			toolTip.description = "This drone bay is designed to service two attack drones with " +
									"really bad attitudes.  To enhance combat effectivenes, mitigate moral " +
									"loss when drones are destroyed, and prevent insubordination, each drone is " +
									"programmed to believe that it did something bad in the past and as a result you " +
									"love the other drone slightly more.";
			toolTip.cost = "" + droneLauncherDrone2.cost;
			droneLauncherDrone2.tip = toolTip;

			addModule(col, fakeCol, droneLauncherDrone2, 0);
			deprecate(col);
			// Ids 249 and 250 are also added to spDelSpecial. 251 and 252 are only deprecated.
			spDelSpecial.Add(col);

			// Id 250 with rotation 1. The art is still the copy read in the block above, not yet
			// turned, so rotateMod applies a single turn.
			col.G = 250;
			// colDrone2 still holds G=100, so this reads the launcher layout.
			mod = buildMod(colDrone2, modsData);
			droneLauncherDrone2 = new DroneLauncher(mod);
			droneLauncherDrone2.loadedAnim = new Rectangle[mod.Length];

			rotateMod(ref bayModuleComponentsDrone2, 1);

			for (int i = 0; i < mod.Length; i++)
			{

				droneLauncherDrone2.loadedAnim[i] =
					new Rectangle(
						bayModuleComponentsDrone2.tiles[i].U,
						bayModuleComponentsDrone2.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			droneLauncherDrone2.cost = 2000;
			droneLauncherDrone2.tileSheet = 2;

			droneLauncherDrone2.capacity = 30;
			droneLauncherDrone2.rate = 6;
			droneLauncherDrone2.batterySize = 200;
			droneLauncherDrone2.buildCost = 200;
			droneLauncherDrone2.buildRate = 20;
			droneLauncherDrone2.chargeRate = 30;
			droneLauncherDrone2.lifeDuration = 130;
			droneLauncherDrone2.techLevel = 2;
			droneLauncherDrone2.spellID = 35;

			addModule(col, fakeCol, droneLauncherDrone2, 1);

			deprecate(col);
			spDelSpecial.Add(col);

			col.G = 251;
			// The art is rebuilt fresh before each new rotation, because rotateMod changes it in
			// place.
			colDrone2 = new Color(145, 108, 24);
			mod = buildMod(colDrone2, modsData);
			bayModuleComponentsDrone2 = new Module(mod);

			colDrone2.G = 100;
			mod = buildMod(colDrone2, modsData);
			droneLauncherDrone2 = new DroneLauncher(mod);
			droneLauncherDrone2.loadedAnim = new Rectangle[mod.Length];

			// Index 4 is applied to freshly read art, matching the addModule rotation below.
			rotateMod(ref bayModuleComponentsDrone2, 4);

			for (int i = 0; i < mod.Length; i++)
			{

				droneLauncherDrone2.loadedAnim[i] =
					new Rectangle(
						bayModuleComponentsDrone2.tiles[i].U,
						bayModuleComponentsDrone2.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);

			}

			droneLauncherDrone2.cost = 2000;
			droneLauncherDrone2.tileSheet = 2;
			droneLauncherDrone2.capacity = 30;
			droneLauncherDrone2.rate = 6;
			droneLauncherDrone2.batterySize = 200;
			droneLauncherDrone2.buildCost = 200;
			droneLauncherDrone2.buildRate = 20;
			droneLauncherDrone2.chargeRate = 30;
			droneLauncherDrone2.lifeDuration = 130;
			droneLauncherDrone2.spellID = 35;

			droneLauncherDrone2.techLevel = 2;
			addModule(col, fakeCol, droneLauncherDrone2, 4);
			deprecate(col);

			// Id 252 with rotation 3. The art is read fresh again before the turn.
			col.G = 252;
			colDrone2 = new Color(145, 108, 24);
			mod = buildMod(colDrone2, modsData);
			bayModuleComponentsDrone2 = new Module(mod);

			colDrone2.G = 100;
			mod = buildMod(colDrone2, modsData);
			droneLauncherDrone2 = new DroneLauncher(mod);
			droneLauncherDrone2.loadedAnim = new Rectangle[mod.Length];

			rotateMod(ref bayModuleComponentsDrone2, 3);

			for (int i = 0; i < mod.Length; i++)
			{
				droneLauncherDrone2.loadedAnim[i] =
					new Rectangle(
						bayModuleComponentsDrone2.tiles[i].U,
						bayModuleComponentsDrone2.tiles[i].V,
						t25CostPerTile,
						t25CostPerTile);
			}

			droneLauncherDrone2.cost = 2000;
			droneLauncherDrone2.tileSheet = 2;
			droneLauncherDrone2.capacity = 30;
			droneLauncherDrone2.rate = 6;
			droneLauncherDrone2.batterySize = 200;
			droneLauncherDrone2.buildCost = 200;
			droneLauncherDrone2.buildRate = 20;
			droneLauncherDrone2.techLevel = 2;
			droneLauncherDrone2.chargeRate = 30;
			droneLauncherDrone2.lifeDuration = 130;
			droneLauncherDrone2.spellID = 35;

			addModule(col, fakeCol, droneLauncherDrone2, 3);
			deprecate(col);

			// All three channels are set explicitly, so the id does not depend on what col held
			// before.
			col.R = 145;
			col.G = 253;
			col.B = 24;

			// A one-tile structure built by hand without modsData. It is blocking, air-blocking
			// and not inside, with art at U=0, V=160 on sheet 0.
			mod = new ModTile[] { new ModTile() };
			mod[0].X = 0;
			mod[0].Y = 0;
			mod[0].U = 0;
			mod[0].V = 160;
			mod[0].inside = false;
			mod[0].blocking = true;
			mod[0].airBlocking = true;
			// The Structure is built from the one-tile array made by hand above.
			structure = new Structure(mod);
			structure.particleEmitters = new PixelParticleEmission[1];
			particleEmitter = new PixelParticleEmission();
			particleEmitter.type = PixelParticleEmissionType.torment_glow_flakes;
			particleEmitter.hullMasked = true;
			particleEmitter.offset = new Vector2(0, 0);
			structure.particleEmitters[0] = particleEmitter;
			// A fixed 250 integrity, where the (25 + tiles) * tiles formula of the other structures
			// would give (25+1)*1 = 26 for one tile.
			structure.integrityAdded = 250;
			structure.toolTip = "This is a special structure tile.  In addition to providing the same amount of structure as a normal structure tile, this tile will place a particle emitter on the exterior of your ship.";
			// Cost 6, which matches 6 per tile for a single tile.
			structure.cost = 6;
			// Sheet 0, not 2 like the rest of the method.
			structure.tileSheet = 0;
			// Two-argument registration, then deprecated.
			addModule(col, structure);
			deprecate(col);


			// R changes to 146 to open a new id range. G restarts at 0.
			col.R = 146;
			col.G = 0;
			col.B = 24;
			fakeCol = col;

			// The graviton converter base is at 146/0/24. G values 1 to 3 are its rotations.
			mod = buildMod(fakeCol, modsData);

			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			// missileType graviton. Otherwise the block matches the standard and AP converters.
			converter.missileType = MissileType.graviton;
			converter.techLevel = 2;

			toolTip = new ToolTip();
			toolTip.tip = "Missile warhead convertor Graviton";
			toolTip.description = "Two smaller missiles combined together make one big one.  Makes sense right?";
			toolTip.cost = "" + converter.cost;
			converter.tip = toolTip;

			addModule(col, fakeCol, converter, 0);

			col.G = 1;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.sizeCategory = 1;
			converter.techLevel = 2;
			converter.missileType = MissileType.graviton;
			addModule(col, fakeCol, converter, 1);

			col.G = 2;

			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.techLevel = 2;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.graviton;
			addModule(col, fakeCol, converter, 2);

			col.G = 3;


			mod = buildMod(fakeCol, modsData);
			converter = new WarheadConverter(mod);
			converter.cost = 2 * converter.tiles.Length;
			converter.tileSheet = 2;
			converter.toolTip = "Missile warhead convertor";
			converter.type = ModuleType.warhead_converter;
			converter.techLevel = 2;
			converter.sizeCategory = 1;
			converter.missileType = MissileType.graviton;
			addModule(col, fakeCol, converter, 3);

			// R, G and B are all set, giving 146/4/24 for the beam controller base.
			col.R = 146;
			col.G = 004;
			col.B = 024;
			fakeCol = col;
			mod = buildMod(fakeCol, modsData);
			BeamController beamController = new BeamController(mod);
			beamController.tileSheet = 2;
			// fireType quark is set on both beam ids.
			beamController.fireType = FireType.quark;
			beamController.toolTip = "red beam controller";
			beamController.cost = 20000;
			// animIndex 18 here and 19 on the rotated copy.
			beamController.animIndex = 18;
			beamController.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Quark Beam Controller";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.botLeftText = "Shavala";
			toolTip.description = "This is a beam controller, think of it as a computer that allows you to fire a specific beam type from your emitters.  You can place console connectors next to it to assign this beam type to a console, but in order to actually fire the beam you will need emitters with sufficient energy.";
			toolTip.cost = "" + beamController.cost;
			// The damage, range, energy and secondary stats are fixed text, not read from fields.
			toolTip.addStat("Damage", "90", true);
			toolTip.addStat("Range", "740 m", false);
			toolTip.addStat("Energy Cost", "Very High", false);
			toolTip.addStat("Secondary effect", "None", false);
			beamController.tip = toolTip;
			addModule(col, fakeCol, beamController, 0);
			deprecate(col);

			// Id 146/5/24 gets its own full ToolTip, unlike most rotated copies in this method.
			col.G = 5;
			mod = buildMod(fakeCol, modsData);
			beamController = new BeamController(mod);
			beamController.tileSheet = 2;
			beamController.fireType = FireType.quark;
			beamController.toolTip = "red beam controller";
			beamController.cost = 20000;
			beamController.animIndex = 19;
			beamController.techLevel = 4;
			toolTip = new ToolTip();
			toolTip.tip = "Quark Beam Controller";
			toolTip.botRightText = "Tier 3";
			toolTip.tierIcontype = TierIcon.tier3;
			toolTip.botLeftText = "Shavala";
			toolTip.description = "This is a beam controller, think of it as a computer that allows you to fire a specific beam type from your emitters.  You can place console connectors next to it to assign this beam type to a console, but in order to actually fire the beam you will need emitters with sufficient energy.";
			toolTip.cost = "" + beamController.cost;
			toolTip.addStat("Damage", "90", true);
			toolTip.addStat("Range", "740 m", false);
			toolTip.addStat("Energy Cost", "Very High", false);
			toolTip.addStat("Secondary effect", "None", false);
			beamController.tip = toolTip;
			addModule(col, fakeCol, beamController, 1);
			deprecate(col);

			// The pulse is built from a layout in the R=145 block but registered as 146/8/24. Both
			// keys are set field by field here.
			fakeCol.R = 145;
			fakeCol.G = 137;
			fakeCol.B = 24;
			// col.G becomes 8, with col still at R=146 and B=24.
			col.G = 8;
			mod = buildMod(fakeCol, modsData);

			InhibitorPulse inhibitorPulse = new InhibitorPulse(mod);
			// Cost is t25CostPerTile times the pulse's own tile count.
			inhibitorPulse.cost = t25CostPerTile * inhibitorPulse.tiles.Length;
			inhibitorPulse.spellID = 20;
			inhibitorPulse.tileSheet = 2;
			inhibitorPulse.toolTip = "Inhibitor pulse generator";
			inhibitorPulse.capacity = 2000;
			// Recharge per update is capacity / 40 / 5 = 10. The tooltip's optimal recharge is
			// then 2000 / (10 * 5) = 40 s.
			inhibitorPulse.rate = inhibitorPulse.capacity / 40 / 5;
			inhibitorPulse.techLevel = 2;
			toolTip = new ToolTip();
			toolTip.tip = "Inhibitor generator";
			toolTip.description = "Upon activation: charges a long " +
									"range warp inhibitor pulse, preventing ships in the area " +
									"to use Travel Drive.";
			toolTip.cost = "" + inhibitorPulse.cost;
			// Shows the capacity of 2000, formatted with F0, with a /s suffix.
			toolTip.addStat("Energy use", "" + inhibitorPulse.capacity.ToString("F0") + "/s", false);
			toolTip.addStat("Charge duration", "5s", false);
			toolTip.addStat("Debuff duration", "20s", false);
			toolTip.addStat("Optimal recharge", "" + (inhibitorPulse.capacity / (inhibitorPulse.rate * 5)).ToString("F0") + "s", false);
			toolTip.addStat("Range", "5000 m", false);

			inhibitorPulse.tip = toolTip;
			addModule(col, fakeCol, inhibitorPulse, 0);
			deprecate(col);

			col.G = 9;
			// G=9 is the artifact activator base. G=10 is its rotation 1.
			fakeCol = col;

			mod = buildMod(fakeCol, modsData);

			ArtifactActivator artifactActivator = new ArtifactActivator(mod);
			// Cost reads module.tiles.Length from the last Module built, not this activator's
			// tiles.
			artifactActivator.cost = 120 * module.tiles.Length;
			artifactActivator.toolTip = "Artifact activator";
			artifactActivator.tileSheet = 2;
			artifactActivator.animIndex = 24;
			// rate reads tier1EngineOutputTechRatio, and capacity is 100.
			artifactActivator.rate = tier1EngineOutputTechRatio;
			artifactActivator.capacity = 100;
			artifactActivator.techLevel = 2;
			toolTip = new ToolTip();
			toolTip.tip = "Artifact activator";
			toolTip.description = "Allows power to be diverted into " +
									"the activation of an artifact which will apply a passive " +
									"bonus to your ship.";
			toolTip.cost = "" + artifactActivator.cost;
			// The bottom-right text and tier icon are set for tier 2.
			toolTip.botRightText = "Tier 2";
			toolTip.tierIcontype = TierIcon.tier2;
			artifactActivator.tip = toolTip;
			addModule(col, fakeCol, artifactActivator, 0);

			col.G = 10;

			mod = buildMod(fakeCol, modsData);

			artifactActivator = new ArtifactActivator(mod);
			artifactActivator.cost = 120 * module.tiles.Length;
			artifactActivator.toolTip = "Artifact activator";
			artifactActivator.animIndex = 24;
			artifactActivator.tileSheet = 2;
			artifactActivator.rate = tier1EngineOutputTechRatio;
			artifactActivator.capacity = 100;
			artifactActivator.techLevel = 2;
			addModule(col, fakeCol, artifactActivator, 1);

			col.G = 13;
			// G=13 is the large heat vent base, and G=14 is its rotation 1. G values 6, 7, 11 and
			// 12 are not used with R=146 in this method.
			fakeCol = col;

			// The base heat vent layout is read with col, which equals fakeCol at this point.
			mod = buildMod(col, modsData);

			HeatVent heatVent = new HeatVent(mod);
			heatVent.cost = 30 * module.tiles.Length;
			heatVent.tileSheet = 2;
			heatVent.toolTip = "Heat Disposal system L";
			// dissopationRate 3 and heatCapacity 900.
			heatVent.dissopationRate = 3;
			heatVent.heatCapacity = 900;
			// rate reads heatDissipationRateT2 and capacity reads engineOutputRatio. Changing
			// those constants moves these values too.
			heatVent.rate = heatDissipationRateT2;
			heatVent.capacity = engineOutputRatio;
			heatVent.techLevel = 2;
			// Spell 23 for the large vent, 24 for the small one.
			heatVent.spellID = 23;

			toolTip = new ToolTip();
			toolTip.tip = "Heat Disposal system L";
			toolTip.description = "";
			toolTip.addStat("Heat capacity", "" + heatVent.heatCapacity, true);
			// Recharge shows heatDissipationRateT2 * 5 per second.
			toolTip.addStat("Recharge rate", "" + heatVent.rate * 5 + "/s", false);
			toolTip.addStat("Capacity", "" + heatVent.capacity, false);
			toolTip.cost = "" + heatVent.cost;
			heatVent.tip = toolTip;
			addModule(col, fakeCol, heatVent, 0);

			// Id 14 reads layout 13 through fakeCol.
			col.G = 14;

			mod = buildMod(fakeCol, modsData);

			heatVent = new HeatVent(mod);
			heatVent.cost = 30 * module.tiles.Length;
			heatVent.toolTip = "Heat Disposal system L";
			heatVent.dissopationRate = 3;
			heatVent.heatCapacity = 900;
			heatVent.tileSheet = 2;
			heatVent.rate = heatDissipationRateT2;
			heatVent.capacity = engineOutputRatio;
			heatVent.spellID = 23;
			heatVent.techLevel = 2;
			addModule(col, fakeCol, heatVent, 1);

			col.G = 15;
			// G=15 is the small heat vent base.
			fakeCol = col;

			mod = buildMod(col, modsData);

			heatVent = new HeatVent(mod);
			heatVent.cost = 30 * module.tiles.Length;
			heatVent.tileSheet = 2;
			heatVent.toolTip = "Heat Disposal system S";

			heatVent.dissopationRate = 2;
			heatVent.heatCapacity = 300;
			// Recharge is 0.2 per update, so the tooltip shows 0.2 * 5 = 1/s.
			heatVent.rate = .2f;
			// Capacity 40 and a heat store of 300, against 900 for the large vent.
			heatVent.capacity = 40;
			heatVent.techLevel = 2;
			heatVent.spellID = 24;

			toolTip = new ToolTip();
			toolTip.tip = "Heat Disposal system S";
			toolTip.description = "";
			toolTip.addStat("Heat capacity", "" + heatVent.heatCapacity, true);
			toolTip.addStat("Recharge rate", "" + heatVent.rate * 5 + "/s", false);
			toolTip.addStat("Capacity", "" + heatVent.capacity, false);
			toolTip.cost = "" + heatVent.cost;
			heatVent.tip = toolTip;
			addModule(col, fakeCol, heatVent, 0);

			// This id takes its G value from t25CostPerTile, placed between 15 and 17.
			col.G = t25CostPerTile;

			// fakeCol still holds 15, so this copy reads the small vent layout.
			mod = buildMod(fakeCol, modsData);

			heatVent = new HeatVent(mod);
			heatVent.cost = 30 * module.tiles.Length;
			heatVent.toolTip = "Heat Disposal system S";
			heatVent.dissopationRate = 2;
			heatVent.heatCapacity = 300;
			heatVent.tileSheet = 2;
			heatVent.rate = .2f;
			heatVent.capacity = 40;
			heatVent.spellID = 24;
			heatVent.techLevel = 2;
			addModule(col, fakeCol, heatVent, 1);



			col.G = 17;
			// G=17 is the graviton web base, read with col. It has no rotated copy in this method.
			fakeCol = col;

			mod = buildMod(col, modsData);

			ChanneledDebuff channeledDebuff = new ChanneledDebuff(mod);
			channeledDebuff.cost = 30 * module.tiles.Length;
			channeledDebuff.tileSheet = 2;
			channeledDebuff.toolTip = "Graviton Web G-22";
			// Rate 8, capacity 40 and useCost 4.
			channeledDebuff.rate = 8;
			channeledDebuff.capacity = 40;
			channeledDebuff.useCost = 4.0f;
			channeledDebuff.techLevel = 2;

			// Spell 39 is assigned to the graviton web.
			channeledDebuff.spellID = 39;

			toolTip = new ToolTip();

			toolTip.tip = "Graviton Web G-22";
			toolTip.description = "Have you noticed your bones not being crushed under the high g-forces " +
									"of modern interstellar travel?  Then your ship is probably equipped with " +
									"modules using Graviton brand inertial dampening subsystems!  Ever willing " +
									"to capitalize on the shortcomings of their top earning product, Graviton Inc also " +
									"sells the \"Web\" line of inertial dampening jammers to their partners " +
									"in the law enforcement, military, and freelance annoying jerks industries. Remember: disabled inertial dampeners " +
									"means disabled travel drive.";
			// Range and speed multiplier are fixed text values. No field of the module feeds them.
			toolTip.addStat("Range", "" + (850 * 1).ToString() + "m", true);
			toolTip.addStat("Speed multi", "" + (0.95).ToString(), false);
			// Recharge is shown per second as rate * 5 = 40/s.
			toolTip.addStat("Recharge rate", "" + channeledDebuff.rate * 5 + "/s", false);
			toolTip.addStat("Capacity", "" + channeledDebuff.capacity, false);
			// useCost 4 is shown unscaled, with a /s suffix.
			toolTip.addStat("Use Cost", "" + channeledDebuff.useCost + "/s", false);
			toolTip.cost = "" + channeledDebuff.cost;

			channeledDebuff.tip = toolTip;


			// The last registration of the method. After it col and fakeCol both hold 146/17/24.
			addModule(col, fakeCol, channeledDebuff, 0);
		}
	}
}
