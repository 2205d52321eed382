Shader "MovieClip/MCAdvancedColor" {
	Properties {
		_MainTex ("Texture", 2D) = "white" {}
		_Color ("Color", Color) = (1,1,1,1)
		_ColorOffset ("Color Offset", Color) = (0,0,0,0)
	}
	SubShader {
		Tags { "Queue"="Transparent" "IgnoreProjector"="True" "RenderType"="Transparent" }
		Blend SrcAlpha OneMinusSrcAlpha
		ZWrite Off Cull Off Lighting Off
		Pass {
			// texture * _Color + _ColorOffset
			SetTexture [_MainTex] { constantColor [_Color] combine texture * constant }
			SetTexture [_MainTex] { constantColor [_ColorOffset] combine previous + constant }
		}
	}
}
