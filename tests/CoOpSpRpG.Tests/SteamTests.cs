/*
 * With no Steam client, SteamAPI.Init fails and DATA_FOLDER.init must fall back to the current
 * directory. It then holds no extra folders, finds data files by name in Data, and lists every
 * .dll in Extensions as a library.
 */
using System.IO;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class SteamTests
    {
        [Fact]
        public void WithoutASteamClientTheGameFindsOnlyItsOwnDataAndExtensions()
        {
            Assert.False(Steamworks.SteamAPI.Init());
            Directory.CreateDirectory("Data");
            Directory.CreateDirectory("Extensions");
            File.WriteAllText(Path.Combine("Data", "steamtest.flo"), "");

            DATA_FOLDER.init();

            Assert.Empty(DATA_FOLDER.folders);
            Assert.Equal(new[] { Path.Combine(Directory.GetCurrentDirectory(), "Data", "steamtest.flo") }, DATA_FOLDER.getFiles("steamtest.flo"));
            Assert.Equal(Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "Extensions"), "*.dll"), DATA_FOLDER.getLibraries());
        }
    }
}
