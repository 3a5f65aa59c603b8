using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// A settings slider as a canvas adds it, updated frame by frame the way its screen does.
    /// </summary>
    public class SliderTests
    {
        [Fact]
        public void HoveringTheHandleBrightensItOverSomeFrames()
        {
            // A 240 x 32 slider at 0.5 of 0..1: its handle covers x 92-107, y 0-15.
            Slider slider = new Slider("Volume", null, null, 0, 0, 0, 0, 240, 32, 0, 1, null, null, 0.5f);
            Rectangle mouse = new Rectangle(100, 8, 1, 1);
            for (int frame = 0; frame < 30; frame++)
            {
                slider.mouseCheck(mouse, MouseAction.none);
                slider.update(1 / 60f, mouse, MouseAction.none);
            }
            Color handle = (Color)typeof(Slider).GetField("handleColor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slider);
            Assert.Equal(110, handle.A);
        }
    }
}
