using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
	/// <summary>
	/// A class to hold static references of all defined modules.
	/// Access these rather than having to drag around module references everywhere you go.
	/// </summary>
	public static partial class TILEBAG
	{
		/// <summary>
		/// Starts at zero; this part of TILEBAG only declares it, so any other value has to be set
		/// by other code in the class.
		/// </summary>
		private static int giveFreeColors = 0;

		//stores modules by colour as [red][green][blue]
		private static Dictionary<byte,Dictionary<byte,Dictionary<byte,Module>>> modules = new Dictionary<byte,Dictionary<byte,Dictionary<byte,Module>>>();
		private static List<Color> oldMods = new List<Color>();
		private static List<Color> unlockableModsBlacklist = new List<Color>();


		/// <summary>
		/// Holds colours rather than Module references, so each entry still has to be looked up
		/// through modules.
		/// </summary>
		public static List<Color> spStartMods = new List<Color>();
		public static List<Color> spDelSpecial = new List<Color>();


		/// <summary>
		/// Rotation facing groups, [0] is the current facing "Up" and then clockwise after that.
		/// Groupings are for blocks with a facing i.e. Extractor &lt; &gt;V^.
		/// Place the "current" (editor) colour first, this will be the one that rotates, it doesn't matter where the rest are.
		/// Up to 4 directions but try keep the "current" one at 0.
		/// </summary>
		public static Dictionary<Color, Color[]> rotationGroups = new Dictionary<Color, Color[]>();

		/// <summary>
		/// A single shared static map, so every method that fills it shares the same instance.
		/// </summary>
		private static Dictionary<InventoryItemType, float> tempResources = new Dictionary<InventoryItemType, float>();
		/// <summary>
		/// Keyed by the Module instance itself rather than its colour, so lookups need the same
		/// object that is stored in modules.
		/// </summary>
		private static Dictionary<Module, Dictionary<InventoryItemType, float>> moduleResources = new Dictionary<Module, Dictionary<InventoryItemType, float>>();
		private static Dictionary<Module, Dictionary<InventoryItemType, float>> moduleExtraResources = new Dictionary<Module, Dictionary<InventoryItemType, float>>();

	}
}
