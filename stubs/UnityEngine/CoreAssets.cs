// Stand-in for UnityEngine.ScriptableObject, Sprite, TextAsset and Resources: assets are read from the
// Resources folder next to the program (copied from 002_Valdaro/Resources), each in its plainest form
// (see AssetLoader).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect, name = texture?.name };
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        public static Object Load(string path) => AssetLoader.Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => AssetLoader.Load(path, typeof(T)) as T;

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { asset = Load<T>(path) };
            Engine.NextFrame(request.Complete);
            return request;
        }
    }
}
