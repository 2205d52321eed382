/*
 * Scene tests for UMovieClip playback, states, fades and lookups. Each test builds a clip tree,
 * wakes it, and drives it with calls such as Play, SetState or SetTimeTarget. Time advances with
 * Engine.RunFrame or Frames before animation state, element activity or alpha is checked.
 * Recursive calls are expected to reach nested clips, and non-recursive ones only the clip itself,
 * or the clips of the current state when the clip has states. A state entry is a name, a colon and
 * element paths, as in TWO_STATES.
 */
using UnityEngine;

namespace MelviFen.Unity.Tests
{
    public class UMovieClipTests : SceneTest
    {
        /// <summary>
        /// State 0, named first, shows Layer/A; state 1, named second, shows Layer/B.
        /// </summary>
        private static readonly string[] TWO_STATES = { "first:Layer/A", "second:Layer/B" };

        [Fact]
        public void PlayStopAndRewindReachTheNestedClipsWhenRecursive()
        {
            UMovieClip root = Clip("Root", null, 1, null, "Layer/A");
            UMovieClip inner = Clip("Inner", Elem(root, "Layer/A"), 1, null);
            Wake(root);

            // Recursive play is checked after a frame, with the inner animation running as well.
            root.Play(true);
            Engine.RunFrame(0.25f);
            Assert.True(inner.animation.isPlaying);
            root.Rewind(true);
            // Rewind(true) resets the nested clip's time to zero without waiting for a frame.
            Assert.Equal(0, inner.animation["Inner"].time);

            root.Stop(true);
            // Stop takes effect on the next frame: root is still playing right after the call and
            // stops only after RunFrame.
            Assert.True(root.animation.isPlaying);
            Engine.RunFrame(0.1f);
            Assert.False(root.animation.isPlaying);
            Assert.False(inner.animation.isPlaying);

            // Without the recursive flag only root starts; inner, stopped above, stays stopped.
            root.Play();
            Assert.True(root.animation.isPlaying);
            Assert.False(inner.animation.isPlaying);

            // an Animation with no clip assigned has nothing to play
            GameObject go = Node("Bare", null);
            // The Animation gets no clip, so Play, Rewind and Stop must run without error and
            // leave nothing playing.
            go.AddComponent<Animation>();
            UMovieClip bare = Wake(go.AddComponent<UMovieClip>());
            bare.Play();
            bare.Rewind();
            bare.Stop();
            Engine.RunFrame(0.1f);
            Assert.False(bare.animation.isPlaying);
        }

        [Fact]
        public void AWrapModeSetOnTheChildrenIsKeptAcrossStateChanges()
        {
            UMovieClip root = Clip("Root", null, 1, new[] { "first:Layer/A", "second:Layer/A" }, "Layer/A");
            UMovieClip inner = Clip("Inner", Elem(root, "Layer/A"), 1, null);
            Wake(root);

            root.SetWrapMode(WrapMode.Loop, true);
            Assert.Equal(WrapMode.Loop, inner.animation.wrapMode);
            inner.animation.wrapMode = WrapMode.Once;
            // Inner was switched to Once by hand, and the state change is expected to restore the
            // Loop given through SetWrapMode.
            root.SetState("second");
            Assert.Equal(WrapMode.Loop, inner.animation.wrapMode);

            // SetAnimationOnce changes only root; inner keeps Loop.
            root.SetAnimationOnce();
            Assert.Equal(WrapMode.Once, root.animation.wrapMode);
            Assert.Equal(WrapMode.Loop, inner.animation.wrapMode);
        }

        [Fact]
        public void ATimeTargetIsPlayedToForwardOrBackAndHeldInOnceMode()
        {
            UMovieClip mc = Wake(Clip("Clip", null, 1, null));
            AnimationState st = mc.animation["Clip"];
            mc.SetWrapMode(WrapMode.Once);
            mc.Play();

            // Target 0.5 lies ahead of the start, so playback runs forward at speed 1.
            mc.SetTimeTarget(0.5f);
            Assert.Equal(1, st.speed);
            Frames(8, 0.1f);
            // After eight 0.1-second frames the target is reached and held: speed drops to 0 and
            // normalizedTime stays at 0.5 to three places.
            Assert.Equal(0, st.speed);
            Assert.Equal(0.5f, st.normalizedTime, 3);

            mc.SetTimeTarget(0.2f);
            // 0.2 lies behind the current 0.5, so the clip plays backwards at speed -1 until it
            // stops there.
            Assert.Equal(-1, st.speed);
            Frames(8, 0.1f);
            Assert.Equal(0, st.speed);
            Assert.Equal(0.2f, st.normalizedTime, 3);
        }

        [Fact]
        public void InLoopModeATimeTargetIsPlayedThrough()
        {
            UMovieClip mc = Wake(Clip("Clip", null, 1, null));
            mc.SetWrapMode(WrapMode.Loop);
            mc.Play();

            mc.SetTimeTarget(0.5f);
            Frames(8, 0.1f);

            // In Loop mode the target does not stop playback, so speed is still 1 after the
            // frames.
            Assert.Equal(1, mc.animation["Clip"].speed);
        }

        [Fact]
        public void SetAnimationTimeSeeksAndHolds()
        {
            UMovieClip mc = Wake(Clip("Clip", null, 2, null));
            AnimationState st = mc.animation["Clip"];

            mc.SetAnimationTime(1);
            // A seek to 1 is expected to land at 0.999 rather than exactly at the end.
            Assert.Equal(0.999f, st.normalizedTime, 3);

            mc.SetAnimationTime(0.25f);
            Frames(2, 0.1f);
            // The seek holds: two frames later the time is unchanged and speed is 0.
            Assert.Equal(0.25f, st.normalizedTime);
            Assert.Equal(0, st.speed);
        }

        [Fact]
        public void AwakeShowsStateZeroAndSetStateByNameSwapsTheElements()
        {
            UMovieClip mc = Wake(Clip("Button", null, 0, TWO_STATES, "Layer/A", "Layer/B"));

            // Awake applies state 0, showing only the first state's element.
            Assert.True(Elem(mc, "Layer/A").activeSelf);
            Assert.False(Elem(mc, "Layer/B").activeSelf);

            mc.SetState("second");

            Assert.False(Elem(mc, "Layer/A").activeSelf);
            Assert.True(Elem(mc, "Layer/B").activeSelf);
            Assert.Equal(1, mc.CurrentState);
        }

        [Fact]
        public void TheStateFieldGivesTheDefaultStateAndAnEditSwitchesIt()
        {
            UMovieClip mc = Clip("Button", null, 0, TWO_STATES, "Layer/A", "Layer/B");
            // A numeric string is read as a state index, so 1 picks second.
            mc.state = "1";
            Wake(mc);
            Assert.Equal("second", mc.CurrentStateName);

            // An edit of the field by name is picked up during the next frame.
            mc.state = "first";
            Engine.RunFrame(0.1f);
            Assert.Equal(0, mc.CurrentState);
            Assert.True(Elem(mc, "Layer/A").activeSelf);
        }

        [Fact]
        public void SetStateIgnoresANumberOutOfRangeAndAppliesTheSameStateAgainOnlyWhenForced()
        {
            UMovieClip mc = Wake(Clip("Button", null, 0, TWO_STATES, "Layer/A", "Layer/B"));
            GameObject a = Elem(mc, "Layer/A");

            // Index 2 is past the two states and is ignored.
            mc.SetState(2);
            Assert.Equal(0, mc.CurrentState);

            // Layer/A is hidden by hand: a plain SetState to the current state leaves it hidden,
            // while the forced call applies state 0 again and shows it.
            a.SetActive(false);
            mc.SetState(0);
            Assert.False(a.activeSelf);
            mc.SetState(0, true);
            Assert.True(a.activeSelf);
        }

        [Fact]
        public void ClipsSharingAModelNameShareItsParsedStates()
        {
            UMovieClip first = Clip("First", null, 0, TWO_STATES, "Layer/A", "Layer/B");
            first.modelName = "shared-two-states";
            // Second has no state list of its own, so SetState("second") can only work through the
            // model name it shares with first, which is woken before it.
            UMovieClip second = Clip("Second", null, 0, null, "Layer/A", "Layer/B");
            second.modelName = "shared-two-states";
            Wake(first);
            Wake(second);

            second.SetState("second");

            Assert.True(Elem(second, "Layer/B").activeSelf);
            Assert.False(Elem(second, "Layer/A").activeSelf);
        }

        [Fact]
        public void AnEntryWithoutColonOrWithoutElementsIsAStateWithNoElements()
        {
            // light_on has no colon and dark has nothing after it, so both are states with no
            // elements; the lamp is hidden in state 0 and again in state 2.
            UMovieClip mc = Wake(Clip("Lamp", null, 0, new[] { "light_on", "light_off:Layer/Lamp", "dark:" }, "Layer/Lamp"));

            Assert.Equal("light_on", mc.CurrentStateName);
            Assert.False(Elem(mc, "Layer/Lamp").activeSelf);
            mc.SetState("light_off");
            Assert.True(Elem(mc, "Layer/Lamp").activeSelf);
            mc.SetState("dark");
            Assert.Equal(2, mc.CurrentState);
            Assert.False(Elem(mc, "Layer/Lamp").activeSelf);
        }

        [Fact]
        public void AFadedStateChangeHidesTheLeavingElementsAndShowsTheEnteringOnes()
        {
            UMovieClip mc = Wake(Clip("Button", null, 0, TWO_STATES, "Layer/A", "Layer/B"));
            UMovieClipElement a = Elem(mc, "Layer/A").GetComponent<UMovieClipElement>();
            UMovieClipElement b = Elem(mc, "Layer/B").GetComponent<UMovieClipElement>();

            mc.SetStateWithFade("second", 0.3f);
            // After 0.2 of the 0.3-second fade both elements are midway, a still visible at
            // partial alpha.
            Frames(2, 0.1f);
            Assert.True(a.Visible);
            Assert.InRange(a.Alpha, 0.1f, 0.9f);
            Assert.InRange(b.Alpha, 0.1f, 0.9f);

            // By 0.4 seconds the fade has ended: a is hidden and b visible at full alpha.
            Frames(2, 0.1f);
            Assert.False(a.Visible);
            Assert.True(b.Visible);
            Assert.Equal(1, b.Alpha);

            // a plain change back while a fade runs ends the fade-out of what it shows
            mc.SetStateWithFade("first", 0.3f);
            Engine.RunFrame(0.1f);
            mc.SetState("second");
            // Three frames exceed the 0.3-second fade, so a fade-out left running would have
            // hidden b by now.
            Frames(3, 0.1f);
            Assert.True(b.Visible);
            Assert.Equal(1, b.Alpha);
        }

        [Fact]
        public void FadeOutTimeLowersTheAlphaThenHides()
        {
            UMovieClip mc = Wake(Clip("Clip", null, 0, null, "Layer/A"));
            UMovieClipElement a = Elem(mc, "Layer/A").GetComponent<UMovieClipElement>();

            a.FadeOutTime = 0.4f;
            Frames(2, 0.1f);
            // 0.2 of the 0.4-second fade-out has passed, so alpha is 1 - 0.2/0.4 = 0.5.
            Assert.Equal(0.5f, a.Alpha, 0.001f);

            Frames(3, 0.1f);
            // After 0.5 seconds in all the fade is done: the element is hidden and its alpha is
            // back at 1.
            Assert.False(a.Visible);
            Assert.Equal(1, a.Alpha);

            // a fade-in shows the hidden part at once, from transparent
            a.FadeInTime = 0.4f;
            Frames(2, 0.1f);
            Assert.True(a.Visible);
            // 0.2 of the 0.4 seconds of fade-in gives alpha 0.5.
            Assert.Equal(0.5f, a.Alpha, 0.001f);
        }

        [Fact]
        public void SetStateListSetsOneNestingLevelPerArgument()
        {
            UMovieClip root = Clip("Root", null, 0, TWO_STATES, "Layer/A", "Layer/B");
            UMovieClip inner = Clip("Inner", Elem(root, "Layer/B"), 0, new[] { "x:Layer/X", "y:Layer/Y" }, "Layer/X", "Layer/Y");
            Wake(root);

            // The first argument sets root and the second the clip one level down; inner lives
            // under Layer/B, which state second shows, and index 1 names y.
            root.SetStateList("second", 1);

            Assert.Equal(1, root.CurrentState);
            Assert.Equal("y", inner.CurrentStateName);
        }

        [Fact]
        public void PlaybackOnAClipWithStatesGoesToTheClipsOfTheCurrentState()
        {
            UMovieClip root = Clip("Root", null, 0, TWO_STATES, "Layer/A", "Layer/B");
            UMovieClip innerA = Clip("InnerA", Elem(root, "Layer/A"), 1, null);
            UMovieClip innerB = Clip("InnerB", Elem(root, "Layer/B"), 1, null);
            Wake(root);

            // With state 0 current, Play reaches innerA under Layer/A and leaves innerB under the
            // hidden Layer/B alone.
            root.Play();
            Assert.True(innerA.animation.isPlaying);
            Assert.False(innerB.animation.isPlaying);

            root.SetAnimationTime(0.5f);
            // SetAnimationTime is forwarded the same way, to the current state's clip.
            Assert.Equal(0.5f, innerA.animation["InnerA"].normalizedTime);
        }

        /// <summary>Root: Layer/A, Layer/B tagged "btn", Layer/C holding a nested clip with Layer/D tagged "btn"; each tagged element holds a sprite.</summary>
        private static UMovieClip TaggedClip(out UMovieClip inner)
        {
            UMovieClip root = Clip("Root", null, 0, null, "Layer/A", "Layer/B", "Layer/C");
            inner = Clip("Inner", Elem(root, "Layer/C"), 0, null, "Layer/D");
            foreach (GameObject elem in new[] { Elem(root, "Layer/A"), Elem(root, "Layer/B"), Elem(inner, "Layer/D") })
            {
                elem.GetComponent<UMovieClipElement>().tagInstance = "btn";
                Sprite(elem);
            }
            return Wake(root);
        }

        [Fact]
        public void FindByTagAndByNameReachTheNestedClips()
        {
            UMovieClip inner;
            UMovieClip root = TaggedClip(out inner);

            // Three tagged elements, one inside the nested clip, give three results.
            Assert.Equal(3, root.FindAllByTag("btn").Length);
            // The match is the sprite under Layer/A, not the element carrying the tag.
            Assert.Same(Elem(root, "Layer/A").transform.GetChild(0).GetComponent<UMovieClipSprite>(), root.FindByTag("btn"));
            Assert.Contains(Elem(inner, "Layer/D").transform.GetChild(0).GetComponent<UMovieClipSprite>(), root.FindAllByTag("btn"));
            Assert.Same(inner, root.FindByName("Inner"));
            // The three sprites share the name Sprite, so all three match.
            Assert.Equal(3, root.FindAllByName("Sprite").Length);
            // The layer expected is the parent of Layer/A, the object named Layer.
            Assert.Same(Elem(root, "Layer/A").transform.parent.GetComponent<UMovieClipLayer>(), root.GetLayer("Layer"));
            Assert.Null(root.GetLayer("Missing"));
        }

        [Fact]
        public void VisibleFindsSkipHiddenAncestorsAndActiveFindsSkipOnlyPartsHiddenThemselves()
        {
            UMovieClip inner;
            UMovieClip root = TaggedClip(out inner);
            // Layer/A is hidden as an ancestor of its sprite, while B's sprite is hidden itself.
            Elem(root, "Layer/A").SetActive(false);
            Elem(root, "Layer/B").transform.GetChild(0).gameObject.SetActive(false);

            UMovieClipBase[] visible = root.FindAllVisibleByTag("btn");
            Assert.Single(visible);
            // Visible finds drop both A's and B's sprites, leaving only D's in the nested clip.
            Assert.Same(Elem(inner, "Layer/D").transform.GetChild(0).GetComponent<UMovieClipSprite>(), visible[0]);
            // Active finds drop only B's self-hidden sprite and keep A's sprite under its hidden
            // parent plus D's, so two.
            Assert.Equal(2, root.FindAllActiveByTag("btn").Length);
            Assert.Equal(2, root.FindAllActiveByName("Sprite").Length);
            Assert.Single(root.FindAllVisibleByName("Sprite"));

            Elem(root, "Layer/C").SetActive(false);
            // With Layer/C hidden too, D's sprite has a hidden ancestor, so no visible match
            // remains.
            Assert.Null(root.FindVisibleByTag("btn"));
            // The active find still returns A's sprite, which is not hidden itself.
            Assert.Same(Elem(root, "Layer/A").transform.GetChild(0).GetComponent<UMovieClipSprite>(), root.FindActiveByTag("btn"));
        }
    }
}
