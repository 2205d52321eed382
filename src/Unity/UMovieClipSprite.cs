using UnityEngine;

namespace MelviFen.Unity
{
	public enum UMovieClipShader
	{
		Default,
		AdvancedColor,
	}
	
	public class UMovieClipSprite : UMovieClipBase
	{
		public const string DEFAULT_SHADER = "MovieClip/MCDefault";
		public const string ADVCOLOR_SHADER = "MovieClip/MCAdvancedColor";
		
		public Shader defaultShader;
		public Shader advancedColorShader;
		
		private void Awake()
		{
			base.Awake();
			
			// Inspector-assigned shaders take precedence; Shader.Find is only a fallback when a
			// field is left empty.
			if (defaultShader == null)
			{
				defaultShader = Shader.Find(DEFAULT_SHADER);
			}
			if (advancedColorShader == null)
			{
				advancedColorShader = Shader.Find(ADVCOLOR_SHADER);
			}
		}

		private void Update()
		{
			base.Update();
		}
		
		// set the shader that is used for color offsets
		public void SetMovieClipShader(UMovieClipShader mcShader)
		{
			if (this.renderer == null) {
				return;
			}
			// Reading renderer.material gives this renderer its own material instance, so the
			// change does not spread to other sprites sharing the asset.
			Material mcMaterial = this.renderer.material;
			if (mcMaterial == null) {
				return;
			}
			mcMaterial.shader = (mcShader == UMovieClipShader.AdvancedColor ? advancedColorShader : defaultShader);
		}
		
		// set color modifications for the movieclip
		public void SetColorModifiers(float fAlpha, Color color, Vector4 vColorOffset)
		{
			if (this.renderer == null) {
				return;
			}
			Material mcMaterial = this.renderer.material;
			if (mcMaterial == null) {
				return;
			}

			// assign color.a as a shader 'color multiplier'
			Color multiplyColor = color;
			// fAlpha scales only the alpha channel; e.g. color alpha 0.5 with fAlpha 0.5 gives
			// 0.25 in _Color.
			multiplyColor.a *= fAlpha;
			mcMaterial.SetColor("_Color", multiplyColor);
			
			// set the shader to be used for color offsets
			if (vColorOffset == Vector4.zero) {
				SetMovieClipShader(UMovieClipShader.Default);
			}
			else {
				// first set the shader
				SetMovieClipShader(UMovieClipShader.AdvancedColor);

				// then assign the color offsets
				mcMaterial.SetVector("_ColorOffset", vColorOffset);
			}
		}	
	}
}
