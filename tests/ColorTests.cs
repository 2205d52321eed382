/*
 * Scene tests for how UMovieClip trees register with the main camera and carry visibility, colour,
 * alpha, colour offset and outline settings down to their sprites and texts. Each test builds a
 * clip hierarchy with the SceneTest helpers and wakes the root. It then changes values on elements
 * or clips and runs an engine frame before reading GameObject state or material properties. The
 * outline test applies without a frame and temporarily renames the outline shader file.
 */
using UnityEngine;

namespace MelviFen.Unity.Tests
{
    public class ColorTests : SceneTest
    {
        [Fact]
        public void OnlyRootClipsRegisterOnTheMainCameraAndADestroyedOneLeavesTheList()
        {
            Camera cam = MainCamera();
            UMovieClip root = Clip("Root", null, 0, null, "Layer/A");
            // The inner clip sits under an element of root, so it is nested and is expected to
            // stay out of the camera's list.
            Clip("Inner", Elem(root, "Layer/A"), 0, null);
            Wake(root);

            UMovieClipList list = cam.GetComponent<UMovieClipList>();
            Assert.Equal(new[] { root }, list.Data);

            // The list is read straight after the destroy with no frame run, so removal is
            // expected at once.
            Object.Destroy(root.gameObject);
            Assert.Empty(list.Data);
        }

        [Fact]
        public void AnElementPushesItsVisibilityToItsChildren()
        {
            UMovieClip mc = Wake(Clip("Clip", null, 0, null, "Layer/A"));
            UMovieClipSprite sprite = Sprite(Elem(mc, "Layer/A"));
            UMovieClipElement elem = Elem(mc, "Layer/A").GetComponent<UMovieClipElement>();

            elem.m_Visible = false;
            // Visibility is applied during a frame, which is why each change is followed by
            // RunFrame before the sprite's activeSelf is read.
            Engine.RunFrame(0.1f);
            Assert.False(sprite.gameObject.activeSelf);

            elem.m_Visible = true;
            Engine.RunFrame(0.1f);
            Assert.True(sprite.gameObject.activeSelf);
        }

        [Fact]
        public void ColoursAndAlphasMultiplyDownTwoLevelsAndOffsetsAreScaledByTheParentTintThenAdded()
        {
            MainCamera();
            UMovieClip root = Clip("Root", null, 0, null, "Layer/Outer");
            UMovieClip inner = Clip("Inner", Elem(root, "Layer/Outer"), 0, null, "Layer/Elem");
            UMovieClipSprite sprite = Sprite(Elem(inner, "Layer/Elem"));
            UMovieClipText text = Text(Elem(inner, "Layer/Elem"));
            text.text = "A";
            Wake(root);
            UMovieClipElement outer = Elem(root, "Layer/Outer").GetComponent<UMovieClipElement>();
            UMovieClipElement elem = Elem(inner, "Layer/Elem").GetComponent<UMovieClipElement>();
            outer.Color = new Color(0.5f, 0.5f, 1, 1);
            outer.ColorOffset = new Vector4(0.125f, 0, 0, 0);
            elem.Color = new Color(0.5f, 1, 1, 1);
            elem.ColorOffset = new Vector4(0.25f, 0.25f, 0, 0);
            root.Alpha = 0.5f;
            inner.Alpha = 0.5f;

            Engine.RunFrame(0.1f);

            Material mat = sprite.renderer.material;
            // Tints multiply: outer (0.5,0.5,1) times elem (0.5,1,1) gives (0.25,0.5,1); alpha is
            // root 0.5 times inner 0.5, so 0.25.
            Assert.Equal(new Color(0.25f, 0.5f, 1, 0.25f), mat.color);
            // Elem's offset (0.25,0.25) scaled by outer's tint (0.5,0.5) is (0.125,0.125), plus
            // outer's offset (0.125,0) gives (0.25,0.125).
            Assert.Equal(new Vector4(0.25f, 0.125f, 0, 0), mat.GetVector("_ColorOffset"));
            // The text has the offset folded into its colour: (0.25,0.5,1) plus (0.25,0.125,0) is
            // (0.5,0.625,1).
            Assert.Equal(new Color(0.5f, 0.625f, 1, 0.25f), text.renderer.material.color);
        }

        [Fact]
        public void ASpriteTakesTheAdvancedColourShaderForAnOffsetAndTheDefaultOneWithout()
        {
            MainCamera();
            UMovieClip mc = Clip("Button", null, 0, null, "Layer/Icon");
            UMovieClipSprite sprite = Sprite(Elem(mc, "Layer/Icon"));
            Wake(mc);
            UMovieClipElement elem = Elem(mc, "Layer/Icon").GetComponent<UMovieClipElement>();
            elem.Color = new Color(1, 0.5f, 1, 0.5f);
            elem.ColorOffset = new Vector4(0.25f, 0, 0, 0);
            mc.Alpha = 0.5f;

            Engine.RunFrame(0.1f);

            Material mat = sprite.renderer.material;
            Assert.Equal("MovieClip/MCAdvancedColor", mat.shader.name);
            Assert.Equal(new Vector4(0.25f, 0, 0, 0), mat.GetVector("_ColorOffset"));
            // Alpha is the element's 0.5 times the clip's 0.5; the colour channels are the
            // element's own, as nothing above tints them.
            Assert.Equal(new Color(1, 0.5f, 1, 0.25f), mat.color);

            elem.ColorOffset = Vector4.zero;
            Engine.RunFrame(0.1f);

            // mat is the reference taken before the change, so the shader is expected to switch on
            // that same material.
            Assert.Equal("MovieClip/MCDefault", mat.shader.name);
        }

        [Fact]
        public void SetOutlineTextPutsTheOutlineMaterialOnEveryTextThenTheFontMaterialBack()
        {
            UMovieClip mc = Clip("Label", null, 0, null, "Layer/Title");
            UMovieClipText text = Text(Elem(mc, "Layer/Title"));
            text.text = "OK";
            Wake(mc);

            // No frame is run: the outline material is expected straight after the call.
            mc.SetOutlineText(true);

            Material mat = text.renderer.material;
            Assert.Equal("MovieClip/OutlineText", mat.shader.name);
            Assert.Equal(0.5f, mat.GetFloat("_Width"));
            Assert.Equal(Color.black, mat.GetColor("_Color2"));

            mc.SetOutlineText(false);

            Assert.Same(text.GetComponent<TextMesh>().font.material, text.renderer.material);

            // an outline shader left out of the build: a new text keeps its font material
            UMovieClipText other = Wake(Text(null));
            // The shader file is renamed so it can't be found, and the finally block renames it
            // back even if the call throws, so later tests still find it.
            string strShader = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "MovieClip", "OutlineText.shader");
            System.IO.File.Move(strShader, strShader + ".off");
            try
            {
                other.SetOutlineText(true);
            }
            finally
            {
                System.IO.File.Move(strShader + ".off", strShader);
            }
            Assert.Same(other.GetComponent<TextMesh>().font.material, other.renderer.material);
        }
    }
}
