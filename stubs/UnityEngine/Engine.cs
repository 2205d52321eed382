// Stand-in for the Unity engine: the frame loop (Engine.RunFrame, the stand-in's own call that plays one
// frame of the host), Time, Debug and Resources. Resources are files under the folder Resources beside
// the running assembly.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Engine
    {
        // Update to every active object, animations advance, LateUpdate, then OnPreRender on the main camera
        public static void RunFrame(float deltaTime)
        {
            Time.frameCount += 1;
            Time.deltaTime = deltaTime;
            SendToActiveObjects("Update");
            foreach (Animation anim in Object.FindObjectsOfType(typeof(Animation)))
                anim.Advance(deltaTime);
            SendToActiveObjects("LateUpdate");
            Camera cam = Camera.main;
            if (cam != null)
                cam.gameObject.SendMessage("OnPreRender");
        }

        // unloads the scene: every object is dropped, with no message
        public static void Clear()
        {
            GameObject.s_scene.Clear();
        }

        private static void SendToActiveObjects(string methodName)
        {
            foreach (GameObject go in GameObject.s_scene.ToArray())
                if (go.activeInHierarchy)
                    go.SendMessage(methodName);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public static class Resources
    {
        internal static readonly string s_root = Path.Combine(AppContext.BaseDirectory, "Resources");

        // the file whose path less its extension is path: a TextAsset or a Font; null when there is none
        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(s_root, Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ?
                Array.Find(Directory.GetFiles(dir), f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) :
                null;
            if (file == null)
                return null;
            if (systemTypeInstance == typeof(Font))
                return new Font(Path.GetFileName(path));
            if (systemTypeInstance == typeof(TextAsset))
                return new TextAsset(File.ReadAllBytes(file));
            return null;
        }
    }
}
