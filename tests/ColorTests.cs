using UnityEngine;

namespace MelviFen.Unity.Tests
{
    public class ColorTests : SceneTest
    {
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
            Assert.Equal(new Color(1, 0.5f, 1, 0.25f), mat.color);

            elem.ColorOffset = Vector4.zero;
            Engine.RunFrame(0.1f);

            Assert.Equal("MovieClip/MCDefault", mat.shader.name);
        }

        [Fact]
        public void SetOutlineTextPutsTheOutlineMaterialOnEveryTextThenTheFontMaterialBack()
        {
            UMovieClip mc = Clip("Label", null, 0, null, "Layer/Title");
            UMovieClipText text = Text(Elem(mc, "Layer/Title"));
            text.text = "OK";
            Wake(mc);

            mc.SetOutlineText(true);

            Material mat = text.renderer.material;
            Assert.Equal("MovieClip/OutlineText", mat.shader.name);
            Assert.Equal(0.5f, mat.GetFloat("_Width"));
            Assert.Equal(Color.black, mat.GetColor("_Color2"));

            mc.SetOutlineText(false);

            Assert.Same(text.GetComponent<TextMesh>().font.material, text.renderer.material);
        }
    }
}
