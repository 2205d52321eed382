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
    }
}
