Shader "MovieClip/OutlineText" {
	Properties {
		_MainTex ("Font Texture", 2D) = "white" {}
		_Color ("Text Color", Color) = (1,1,1,1)
		_Color2 ("Outline Color", Color) = (0,0,0,1)
		_Width ("Outline Width", Float) = 1
	}
	SubShader {
		Tags { "Queue"="Transparent" "IgnoreProjector"="True" "RenderType"="Transparent" }
		Blend SrcAlpha OneMinusSrcAlpha
		ZWrite Off Cull Off Lighting Off
		Pass {
			CGPROGRAM
			#pragma vertex vert
			#pragma fragment frag
			#include "UnityCG.cginc"

			sampler2D _MainTex;
			float4 _MainTex_ST;
			float4 _MainTex_TexelSize;
			fixed4 _Color;
			fixed4 _Color2;
			float _Width;

			struct v2f {
				float4 pos : SV_POSITION;
				float2 uv : TEXCOORD0;
			};

			v2f vert (appdata_base v) {
				v2f o;
				o.pos = mul(UNITY_MATRIX_MVP, v.vertex);
				o.uv = TRANSFORM_TEX(v.texcoord, _MainTex);
				return o;
			}

			// the glyph (font alpha) in _Color over its neighbours _Width texels away in _Color2
			fixed4 frag (v2f i) : COLOR {
				float2 d = _MainTex_TexelSize.xy * _Width;
				fixed glyph = tex2D(_MainTex, i.uv).a;
				fixed outline = max(max(tex2D(_MainTex, i.uv + float2(d.x, 0)).a, tex2D(_MainTex, i.uv - float2(d.x, 0)).a),
				                    max(tex2D(_MainTex, i.uv + float2(0, d.y)).a, tex2D(_MainTex, i.uv - float2(0, d.y)).a));
				fixed4 c = lerp(_Color2, _Color, glyph);
				c.a = max(glyph * _Color.a, outline * _Color2.a);
				return c;
			}
			ENDCG
		}
	}
}
