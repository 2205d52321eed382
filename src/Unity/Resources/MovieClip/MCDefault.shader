Shader "MovieClip/MCDefault" {
	Properties {
		_MainTex ("Texture", 2D) = "white" {}
		_Color ("Color", Color) = (1,1,1,1)
	}
	SubShader {
		Tags { "Queue"="Transparent" "IgnoreProjector"="True" "RenderType"="Transparent" }
		Blend SrcAlpha OneMinusSrcAlpha
		ZWrite Off Cull Off Lighting Off
		Pass {
			// texture * _Color
			SetTexture [_MainTex] { constantColor [_Color] combine texture * constant }
		}
	}
}
