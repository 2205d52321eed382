using UnityEngine;

// the scene and the text manager are static
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviFen.Unity.Tests
{
    /// <summary>
    /// Builds scenes under the Unity stand-in as a scene load does: a root object is made inactive, its
    /// hierarchy and fields are set, and Wake activates it, which sends Awake to everything in it.
    /// </summary>
    public abstract class SceneTest
    {
        // each test starts from an empty scene and a fresh text manager
        protected SceneTest()
        {
            Engine.Clear();
            UTextManager.Reset();
        }

        protected static GameObject Node(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            if (parent == null)
                go.SetActive(false);
            else
                go.transform.parent = parent.transform;
            return go;
        }

        protected static T Wake<T>(T comp) where T : Component
        {
            comp.gameObject.SetActive(true);
            return comp;
        }

        /// <summary>A clip with a layer and an element (UMovieClipElement) for each "layer/element" path.</summary>
        protected static UMovieClip Clip(string name, GameObject parent, float fLength, string[] states, params string[] elementPaths)
        {
            GameObject go = Node(name, parent);
            foreach (string path in elementPaths)
            {
                string[] parts = path.Split('/');
                Transform layer = go.transform.Find(parts[0]);
                if (layer == null)
                    layer = Node(parts[0], go).AddComponent<UMovieClipLayer>().transform;
                Node(parts[1], layer.gameObject).AddComponent<UMovieClipElement>();
            }
            if (fLength > 0)
                go.AddComponent<Animation>().clip = new AnimationClip { name = name, length = fLength };
            UMovieClip mc = go.AddComponent<UMovieClip>();
            mc.states = states;
            return mc;
        }

        protected static Camera MainCamera()
        {
            GameObject go = new GameObject("Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        protected static UMovieClipSprite Sprite(GameObject parent)
        {
            GameObject go = Node("Sprite", parent);
            go.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            return go.AddComponent<UMovieClipSprite>();
        }

        /// <summary>A text in font "Title" size 10, box 100 x 20; its Awake waits for Wake.</summary>
        protected static UMovieClipText Text(GameObject parent)
        {
            GameObject go = Node("Text", parent);
            TextMesh tm = go.AddComponent<TextMesh>();
            tm.font = new Font("Title-en-10");
            go.AddComponent<MeshRenderer>().material = tm.font.material;
            UMovieClipText text = go.AddComponent<UMovieClipText>();
            text.baseFontName = "Title";
            text.boxSize = new Vector3(100, 20, 0);
            return text;
        }

        protected static void Frames(int count, float deltaTime)
        {
            for (int i = 0; i < count; i++)
                Engine.RunFrame(deltaTime);
        }

        protected static GameObject Elem(UMovieClip mc, string path)
        {
            return mc.transform.Find(path).gameObject;
        }
    }
}
