// Stand-in for Unity's asset database behind Resources.Load: reads the plainest form of each asset from the
// Resources folder next to the program. A ScriptableObject is a JSON file of its serialized fields
// ("$type" names its class); a prefab is a JSON GameObject tree {name, active, rect, components: [{"$type",
// fields...}], children: [...]}; a .txt/.csv/.json file can be read as a TextAsset. A field that refers to
// another asset holds that asset's Resources path, or "#Child/Path" for an object inside the same prefab.
// A serialized Object reference the data leaves out gets a blank placeholder of the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class AssetLoader
    {
        /// <summary>
        /// Blank values and their filling stop three levels down here, while Unity's serializer
        /// creates nested serializable class values down to its depth limit of 10.
        /// </summary>
        private const int MaxPlaceholderDepth = 3;
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            if (Cache.TryGetValue(key, out var cached) && cached)
                return cached;
            var asset = LoadUncached(path.Replace('\\', '/'), type);
            if (asset != null)
                Cache[key] = asset;
            return asset;
        }

        private static Object LoadUncached(string path, Type type)
        {
            var json = Path.Combine(Root, path + ".json");
            var text = new[] { ".txt", ".csv", ".bytes" }.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
            if (type == typeof(TextAsset) || (type == typeof(Object) && text != null))
            {
                var file = text ?? (File.Exists(json) ? json : null);
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            if (!File.Exists(json))
                return null;
            var data = JObject.Parse(File.ReadAllText(json));
            if (data["components"] != null || typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = LoadPrefab(data, Path.GetFileName(path));
                if (type == typeof(GameObject) || type == typeof(Object))
                    return prefab;
                return prefab.GetComponent(type);
            }
            var assetType = data["$type"] != null ? FindType((string)data["$type"]) : type;
            var asset = Create(assetType);
            asset.name = Path.GetFileName(path);
            Populate(asset, data, null, null);
            return asset;
        }

        /// <summary>Builds a GameObject tree that lives in no scene (an asset), as Resources would load a prefab.</summary>
        public static GameObject LoadPrefab(JObject data, string name)
        {
            GameObject root = null;
            var pending = new List<Tuple<Component, JObject>>();
            Engine.Build(0, () =>
            {
                root = BuildNode(data, null, name, pending);
                foreach (var p in pending)
                    Populate(p.Item1, p.Item2, p.Item1.gameObject, root);
            });
            return root;
        }

        private static GameObject BuildNode(JObject data, Transform parent, string name, List<Tuple<Component, JObject>> pending)
        {
            var go = new GameObject((string)data["name"] ?? name, Engine.CurrentSceneHandle, (bool?)data["rect"] ?? false);
            go.SetActiveSilently((bool?)data["active"] ?? true);
            if (parent != null)
                go.transform.SetParent(parent, false);
            foreach (JObject c in data["components"] ?? new JArray())
            {
                var type = FindType((string)c["$type"]);
                var component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
                pending.Add(Tuple.Create(component, c));
            }
            foreach (JObject child in data["children"] ?? new JArray())
                BuildNode(child, go.transform, "GameObject", pending);
            return go;
        }

        /// <summary>Sets an object's serialized fields from JSON and gives the references left out blank placeholders.</summary>
        public static void Populate(object target, JObject data, GameObject owner, GameObject prefabRoot)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new FieldResolver(),
                Converters = { new ReferenceConverter(prefabRoot) },
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
            var fields = data.Properties().Where(p => !p.Name.StartsWith("$")).ToList();
            if (fields.Count > 0)
                serializer.Populate(new JObject(fields).CreateReader(), target);
            Fill(target, owner, 0, new JObject(fields));
        }

        /// <summary>Gives the serialized fields left out blank placeholders; a field the data sets to null stays None.</summary>
        public static void Fill(object target, GameObject owner, int depth, JToken data = null)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var given = (data as JObject)?[field.Name];
                if (given != null && given.Type == JTokenType.Null)
                    continue;
                var value = field.GetValue(target);
                var type = field.FieldType;
                if (value == null || (value is Object o && !o))
                {
                    value = Blank(type, owner, field.Name, depth);
                    if (value != null)
                        field.SetValue(target, value);
                }
                else if (value is IList list && !(value is Array && type.GetElementType().IsValueType))
                {
                    for (var i = 0; i < list.Count; i++)
                        if (list[i] != null && !(list[i] is Object) && IsPlainSerializable(list[i].GetType()) && depth < MaxPlaceholderDepth)
                            Fill(list[i], owner, depth + 1, (given as JArray)?.ElementAtOrDefault(i));
                }
                else if (!(value is Object) && IsPlainSerializable(type) && depth < MaxPlaceholderDepth)
                {
                    Fill(value, owner, depth + 1, given);
                }
            }
        }

        private static object Blank(Type type, GameObject owner, string name, int depth)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (type.IsAbstract || type.IsInterface || depth >= MaxPlaceholderDepth)
                return null;
            // An Object field the data leaves out gets a blank object of its type here, while
            // Unity leaves such a field null.
            if (typeof(Object).IsAssignableFrom(type))
                return BlankObject(type, owner, name, depth);
            if (IsPlainSerializable(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var value = Activator.CreateInstance(type);
                Fill(value, owner, depth + 1);
                return value;
            }
            return null;
        }

        private static Object BlankObject(Type type, GameObject owner, string name, int depth)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // A placeholder an asset (a ScriptableObject) refers to is itself an asset: it lives in no scene.
                var go = new GameObject(name, owner != null ? owner.SceneHandle : 0, typeof(RectTransform).IsAssignableFrom(type));
                if (owner != null)
                    go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject))
                    return go;
                if (typeof(Transform).IsAssignableFrom(type))
                    return go.transform;
                var component = go.AddComponent(type);
                if (type.Assembly != typeof(Object).Assembly)
                    Fill(component, go, depth + 1);
                return component;
            }
            var blank = Create(type);
            blank.name = name;
            if (blank is ScriptableObject)
                Fill(blank, null, depth + 1);
            return blank;
        }

        private static Object Create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Object)Activator.CreateInstance(type, true)
                : (Object)RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool IsPlainSerializable(Type type) => type.IsClass && type.IsSerializable && type != typeof(string) && (!typeof(IEnumerable).IsAssignableFrom(type) || IsProjectClass(type));

        /// <summary>A class of the project's own (no stand-in or system base): serialized by its fields, as Unity
        /// does, even when it is also a collection (FieldDictionary).</summary>
        private static bool IsProjectClass(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                if (t.Assembly == typeof(Object).Assembly || t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System"))
                    return false;
            return type.IsClass && !type.IsArray;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Engine.IsSerialized(f, false))
                        yield return f;
        }

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public static Type FindType(string name)
        {
            if (Types.TryGetValue(name, out var type))
                return type;
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                   ?? throw new ArgumentException("Unknown type " + name);
            return Types[name] = type;
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                // As Unity does, a serialized class without a parameterless constructor is made without one.
                if (IsProjectClass(objectType) && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // An asset or component (a Transform, a content library) is an object of fields, never a JSON list.
                if (typeof(IEnumerable).IsAssignableFrom(objectType) && (typeof(Object).IsAssignableFrom(objectType) || (objectType.IsSerializable && IsProjectClass(objectType))))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.Assembly != typeof(Object).Assembly && (typeof(Object).IsAssignableFrom(objectType) || IsPlainSerializable(objectType)))
                    return SerializedFields(objectType).Cast<MemberInfo>().ToList();
                return base.GetSerializableMembers(objectType);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo field && field.DeclaringType.Assembly != typeof(Object).Assembly)
                {
                    property.PropertyName = field.Name;
                    property.Ignored = false;
                    property.Readable = property.Writable = true;
                }
                return property;
            }
        }

        private sealed class ReferenceConverter : JsonConverter
        {
            private readonly GameObject _root;

            public ReferenceConverter(GameObject root)
            {
                _root = root;
            }

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var path = (string)reader.Value;
                if (path.StartsWith("#"))
                {
                    var t = path.Length == 1 ? _root.transform : _root.transform.Find(path.Substring(1));
                    if (t == null)
                        throw new JsonSerializationException($"No object '{path}' in prefab {_root.name}");
                    if (objectType == typeof(GameObject))
                        return t.gameObject;
                    return typeof(Transform).IsAssignableFrom(objectType) ? t : t.GetComponent(objectType);
                }
                return Load(path, objectType);
            }
        }
    }
}
