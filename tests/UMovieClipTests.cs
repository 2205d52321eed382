using UnityEngine;

namespace MelviFen.Unity.Tests
{
    public class UMovieClipTests : SceneTest
    {
        [Fact]
        public void AwakeShowsStateZeroAndSetStateByNameSwapsTheElements()
        {
            UMovieClip mc = Wake(Clip("Button", null, 0, new[] { "first:Layer/A", "second:Layer/B" }, "Layer/A", "Layer/B"));

            Assert.True(Elem(mc, "Layer/A").activeSelf);
            Assert.False(Elem(mc, "Layer/B").activeSelf);

            mc.SetState("second");

            Assert.False(Elem(mc, "Layer/A").activeSelf);
            Assert.True(Elem(mc, "Layer/B").activeSelf);
            Assert.Equal(1, mc.CurrentState);
        }

        [Fact]
        public void AnEntryWithoutColonOrWithoutElementsIsAStateWithNoElements()
        {
            UMovieClip mc = Wake(Clip("Lamp", null, 0, new[] { "light_on", "light_off:Layer/Lamp", "dark:" }, "Layer/Lamp"));

            Assert.Equal("light_on", mc.CurrentStateName);
            Assert.False(Elem(mc, "Layer/Lamp").activeSelf);
            mc.SetState("light_off");
            Assert.True(Elem(mc, "Layer/Lamp").activeSelf);
            mc.SetState("dark");
            Assert.Equal(2, mc.CurrentState);
            Assert.False(Elem(mc, "Layer/Lamp").activeSelf);
        }
    }
}
