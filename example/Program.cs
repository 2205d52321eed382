// The host's part: builds in code the scene that Unity would load, plays frames through the Unity
// stand-in (Engine.RunFrame) and prints what the library computed.
using System;
using MelviFen.Unity;
using UnityEngine;

namespace MelviFen.Unity.Example
{
	static class Program
	{
		/// <summary>
		/// Each frame advances a playing animation by 0.1 × speed seconds, so at speed 1 the 1 s
		/// pulse clip gains 0.10 normalizedTime per frame.
		/// </summary>
		const float FRAME_TIME = 0.1f;

		static void Main()
		{
			GameObject goCamera = new GameObject("Main Camera");
			// Camera.main looks for this tag, and RunFrame sends OnPreRender only to that camera's
			// object.
			goCamera.tag = "MainCamera";
			goCamera.AddComponent<Camera>();

			// The clip stays inactive while it is built, as a scene load wakes it after its hierarchy.
			GameObject goRoot = new GameObject("Button");
			// While the root is inactive, AddComponent on it or on any child sends no Awake.
			goRoot.SetActive(false);
			GameObject goLayer = Child("Layer", goRoot);
			goLayer.AddComponent<UMovieClipLayer>();

			UMovieClipText mcTitle = Text(Element("Title", goLayer, "title"));
			Sprite(Element("Icon", goLayer, "icon"));
			// the pressed icon is a nested clip with its own 1 s animation
			GameObject goPressed = Element("IconPressed", goLayer, "icon");
			GameObject goPulse = Child("Pulse", goPressed);
			Animation anim = goPulse.AddComponent<Animation>();
			anim.clip = new AnimationClip { name = "pulse", length = 1.0f };
			goPulse.AddComponent<UMovieClip>();
			UMovieClipSprite mcPressedSprite = Sprite(goPulse);

			UMovieClip mc = goRoot.AddComponent<UMovieClip>();
			mc.states = new string[] { "normal:Layer/Title;Layer/Icon", "pressed:Layer/Title;Layer/IconPressed" };
			// Activation sends Awake to every component below the root, root first, then each
			// child depth-first, so states must already be filled in.
			goRoot.SetActive(true);
			Engine.RunFrame(FRAME_TIME);

			TextMesh tm = mcTitle.GetComponent<TextMesh>();
			Console.WriteLine("text: {0}", tm.text);

			UTextManager.SetLanguage("fr");
			Engine.RunFrame(FRAME_TIME);
			Console.WriteLine("text ({0}): {1}, font {2}", UTextManager.CurrentLanguage.name, tm.text, tm.font.name);

			mc.SetState("pressed");
			Console.WriteLine("state {0}: Title {1}, Icon {2}, IconPressed {3}", mc.CurrentStateName,
			                  Active(mc, "Title"), Active(mc, "Icon"), Active(mc, "IconPressed"));

			mc.Play();
			for (int i = 0; i < 3; i++) {
				Engine.RunFrame(FRAME_TIME);
				Console.WriteLine("pulse normalizedTime: {0:F2}", anim["pulse"].normalizedTime);
			}

			goPressed.GetComponent<UMovieClipElement>().ColorOffset = new Vector4(0.5f, 0.25f, 0.0f, 0.0f);
			Engine.RunFrame(FRAME_TIME);
			Material mat = mcPressedSprite.renderer.material;
			Console.WriteLine("sprite: shader {0}, _Color {1}, _ColorOffset {2}", mat.shader.name,
			                  mat.GetColor("_Color"), mat.GetVector("_ColorOffset"));
		}

		/// <summary>
		/// Setting transform.parent appends the child to the parent's list, so Transform.Find paths
		/// such as "Layer/Title" can reach it.
		/// </summary>
		static GameObject Child(string strName, GameObject goParent)
		{
			GameObject go = new GameObject(strName);
			go.transform.parent = goParent.transform;
			return go;
		}

		static GameObject Element(string strName, GameObject goLayer, string strTag)
		{
			GameObject go = Child(strName, goLayer);
			go.AddComponent<UMovieClipElement>().tagInstance = strTag;
			return go;
		}

		static UMovieClipSprite Sprite(GameObject goParent)
		{
			GameObject go = Child("Sprite", goParent);
			go.AddComponent<MeshRenderer>().material = new Material(Shader.Find(UMovieClipSprite.DEFAULT_SHADER));
			return go.AddComponent<UMovieClipSprite>();
		}

		static UMovieClipText Text(GameObject goParent)
		{
			GameObject go = Child("Text", goParent);
			TextMesh tm = go.AddComponent<TextMesh>();
			// Loading "Font/Title-en-10" gives a Font of that name only if a file with that name
			// (extension ignored) exists in Resources/Font; otherwise it gives null.
			tm.font = (Font)Resources.Load("Font/Title-en-10", typeof(Font));
			go.AddComponent<MeshRenderer>().material = tm.font.material;
			UMovieClipText mcText = go.AddComponent<UMovieClipText>();
			mcText.textId = "title";
			mcText.baseFontName = "Title";
			mcText.baseFontSize = 10;
			mcText.boxSize = new Vector3(100.0f, 20.0f, 0.0f);
			return mcText;
		}

		/// <summary>
		/// Find also reaches inactive children, and activeSelf reports the element's own flag
		/// whatever its parents' state.
		/// </summary>
		static bool Active(UMovieClip mc, string strElement)
		{
			return mc.transform.Find("Layer/" + strElement).gameObject.activeSelf;
		}
	}
}
