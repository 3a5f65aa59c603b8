using System;
using System.IO;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// Data/home_base.stn, the home base that the first tutorial's next stage (Tutorial2) reads: the
    /// game's reader takes it as a station with its art, as getStation needs.
    /// </summary>
    public class HomeBaseTests
    {
        [Fact]
        public void TheHomeBaseFileReadsAsAStationWithItsArt()
        {
            using (var r = new BinaryReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "home_base.stn"))))
            {
                var actor = new WorldActor(r);
                Assert.Equal(ActorType.station, actor.type);
                Assert.Equal(actor.width * actor.height, actor.top.Length);
                Assert.Equal(actor.top.Length, actor.bot.Length);
            }
        }
    }
}
