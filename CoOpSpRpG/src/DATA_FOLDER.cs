/*
 * Keeps a list of Steam Workshop install folders and searches them alongside the game's local
 * Extensions and Data directories. init fills the list from the subscribed items, so it must run
 * first if workshop content is to be found, and each further call appends the same folders again.
 * getLibraries and getFiles list local files first, then each folder's files in list order.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;

namespace CoOpSpRpG
{
public static class DATA_FOLDER
{
	public static List<string> folders = new List<string>();

	/// <summary>
	/// Only the workshop folders are searched, and the first folder holding fileName wins. Any
	/// exception, including one thrown while building the actor, is swallowed and gives false with
	/// result still null.
	/// </summary>
	public static bool findStationFlotilla(string fileName, out WorldActor result)
	{
		result = null;
		try
		{
			foreach (string folder in folders)
			{
				string text = Path.Combine(folder, fileName);
				if (!File.Exists(text))
				{
					continue;
				}
				using (FileStream input = new FileStream(text, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader binaryReader = new BinaryReader(input))
					{
						result = new WorldActor(binaryReader);
						return true;
					}
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Items whose install info cannot be fetched are skipped, and the folder path is requested
	/// with a 260-character buffer. On an exception, the folders added up to that point stay in the
	/// list.
	/// </summary>
	public static void init()
	{
		try
		{
			uint numSubscribedItems = SteamUGC.GetNumSubscribedItems();
			PublishedFileId_t[] itemIds = new PublishedFileId_t[numSubscribedItems];
			uint subscribedItems = SteamUGC.GetSubscribedItems(itemIds, numSubscribedItems);
			if (subscribedItems <= 0)
			{
				return;
			}
			for (uint itemIndex = 0u; itemIndex < subscribedItems; itemIndex++)
			{
				ulong punSizeOnDisk;
				uint punTimeStamp;
				string pchFolder;
				if (SteamUGC.GetItemInstallInfo(itemIds[itemIndex], out punSizeOnDisk, out pchFolder, 260u, out punTimeStamp))
				{
					folders.Add(pchFolder);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public static string[] getLibraries()
	{
		// A missing Extensions folder throws. Each pass appends one folder's DLLs after the
		// current list, so 3 local and 2 workshop files end up at indices 0–2 and 3–4.
		string[] files = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "Extensions"), "*.dll");
		foreach (string folder in folders)
		{
			string[] folderFiles = Directory.GetFiles(folder, "*.dll");
			int folderIndex = 0;
			string[] merged = new string[files.Length + folderFiles.Length];
			for (int i = 0; i < merged.Length; i++)
			{
				if (i < files.Length)
				{
					merged[i] = files[i];
					continue;
				}
				merged[i] = folderFiles[folderIndex];
				folderIndex++;
			}
			files = merged;
		}
		return files;
	}

	public static string[] getFiles(string searchParam)
	{
		// Merges files the same way as getLibraries, starting from the local Data folder and
		// applying searchParam as the file pattern in every directory.
		string[] files = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "Data"), searchParam);
		foreach (string folder in folders)
		{
			string[] folderFiles = Directory.GetFiles(folder, searchParam);
			int folderIndex = 0;
			string[] merged = new string[files.Length + folderFiles.Length];
			for (int i = 0; i < merged.Length; i++)
			{
				if (i < files.Length)
				{
					merged[i] = files[i];
					continue;
				}
				merged[i] = folderFiles[folderIndex];
				folderIndex++;
			}
			files = merged;
		}
		return files;
	}
}
}
