/*
 * Static helpers for Unity code: remapping numbers between ranges, testing layer masks, listing
 * and picking enum values, reflection queries over types, fields and properties, flattening an
 * object graph into dotted-path strings, parsing delimited key/value text, centers and bounds of
 * points and renderers, screen size and the system culture. The class holds no fields, so the
 * methods share no state and can be called in any order. ObjectToDictionary drives
 * AddPropertiesRecursively, which walks the graph with one shared list of visited objects.
 * ObjectToDictionaryAsString feeds that map to DictionaryAsString, and GetRandomEnum draws from
 * GetEnumValues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Fox.Extensions;
using Fox.Helpers;
using UnityEngine;

namespace Fox
{
    public class FoxUtilities
    {
        public static bool LayermaskContains(LayerMask mask, int layer)
        {
            // Shifting 1 by the layer index gives that layer's single bit; layer 8 gives 256, and
            // a mask with bit 8 set makes the AND non-zero. C# masks an int shift count to five
            // bits, so layer is expected in 0 to 31.
            var layerMaskValue = (LayerMask) (1 << layer);
            // Compared with != 0, as for layer 31 the bit is the sign bit and the AND goes negative.
            return (mask.value & layerMaskValue) != 0;
        }

        /// <summary>
        /// Maps currentValue linearly by taking its fraction along the source range and applying
        /// that fraction to the target range. For example, 5 in 0..10 mapped to 100..200 gives
        /// fraction 0.5 and result 150. With clampInput, 15 is first clamped to 10 and gives 200;
        /// without it, the fraction 1.5 gives 250 unless clampOutput limits the result.
        /// </summary>
        public static float RemapValue(
            float currentValue,
            float currentMin,
            float currentMax,
            float targetMin,
            float targetMax,
            bool clampOutput = false,
            bool clampInput = true)
        {
            var currentRange = currentMax - currentMin;

            // A zero-width source range would divide by zero at the fraction step, so every input
            // maps to targetMin.
            if (currentMax == currentMin)
            {
                return targetMin;
            }

            if (clampInput)
            {
                // Mathf.Clamp assumes min <= max, so the bounds are ordered first to support an
                // inverted source range.
                currentValue = Mathf.Clamp(currentValue, Mathf.Min(currentMin, currentMax),
                    Mathf.Max(currentMin, currentMax));
            }

            // With an inverted source range such as currentMin 10 and currentMax 0, a value of 2
            // gives (2 - 10) / -10 = 0.8, so the negative currentRange keeps the direction; into
            // 100..200 that becomes 180.
            var value = (currentValue - currentMin) / currentRange;

            var targetRange = targetMax - targetMin;
            var result = targetMin + value * targetRange;

            // The output bounds are ordered too, to support a descending target range.
            return clampOutput ? Mathf.Clamp(result, Mathf.Min(targetMin, targetMax), Mathf.Max(targetMin, targetMax)) : result;
        }

        public static int RemapValueToInt(
            float currentValue,
            float currentMin,
            float currentMax,
            float targetMin,
            float targetMax,
            bool clampOutput = false,
            bool clampInput = true)
        {
            // The cast truncates toward zero instead of rounding, so 2.9 becomes 2 and -2.9
            // becomes -2.
            return (int) RemapValue(currentValue, currentMin, currentMax, targetMin, targetMax, clampOutput,
                clampInput);
        }

        /// <summary>
        /// Returns a random enum value.
        /// You can optionally exclude any number of enum values
        /// </summary>
        public static T GetRandomEnum<T>(params T[] excludedValues)
        {
            // The lazy sequence is materialized first so its Count can bound the random index.
            var list = new List<T>(GetEnumValues(excludedValues));

            // Unity's integer Random.Range excludes its upper bound, so a non-empty list always
            // yields a valid index. Excluding every value leaves the list empty, and the indexing
            // then throws.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// returns all enum values for a given type, apart from the given array.
        /// </summary>
        public static IEnumerable<T> GetEnumValues<T>(params T[] excluded)
        {
            // Enum.GetValues returns an array whose runtime element type is T, which lets the cast
            // to IEnumerable<T> succeed. The filter is deferred and compares against the excluded
            // values with default equality.
            return ((IEnumerable<T>) Enum.GetValues(typeof(T)))
                .Where(value => !excluded.Contains(value));
        }

        public static T GetEnumMaxValue<T>()
        {
            // Max compares enum values by their underlying numbers, so the result is the
            // numerically largest member, not the last declared one.
            return Enum.GetValues(typeof(T)).Cast<T>().Max();
        }

        /// <summary>
        /// returns all enum names for a given type.
        /// </summary>
        public static IEnumerable<string> GetEnumNames<T>()
        {
            return Enum.GetNames(typeof(T));
        }

        public static IEnumerable<Type> GetAllTypesWithAttribute<TAttr>()
        {
            // Only attributes declared directly on a type count, because inherit is false. The
            // query is deferred, so a ReflectionTypeLoadException from GetTypes surfaces when the
            // result is enumerated.
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => p.GetCustomAttributes(typeof(TAttr), false).Length > 0);
        }


        public static IEnumerable<FieldInfo> GetAllFieldsWithAttribute<TAttr>(object target,
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
            where TAttr : Attribute
        {
            // Reflects over the runtime type of target, so fields declared only on a subclass of
            // the static type are included.
            return target.GetType().GetFields(flags)
                .Where(fi => fi.GetAttribute<TAttr>() != null);
        }

        public static IEnumerable<PropertyInfo> GetAllPropertiesWithAttribute<TAttr>(object target,
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
            where TAttr : Attribute
        {
            return target.GetType().GetProperties(flags)
                .Where(fi => fi.GetAttribute<TAttr>() != null);
        }

        public static IEnumerable<PropertyInfo> GetAllPropertiesOfType<TPropType>(Type type)
        {
            // The parameterless GetProperties returns public instance and static properties. The
            // exact type match leaves out properties whose type merely derives from TPropType.
            return type.GetProperties().Where(p => p.PropertyType == typeof(TPropType));
        }

        public static IEnumerable<FieldInfo> GetAllFieldsOfType<TPropType>(Type type)
        {
            return type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.FieldType == typeof(TPropType));
        }

        public static void GetMostDerivedType(ref Type baseType)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        // Types that still contain generic parameters are skipped. baseType is
                        // reassigned on each match, so every later IsAssignableFrom test uses the
                        // narrowed type, and the value left after the scan is the last match in
                        // assembly and type order.
                        if (baseType.IsAssignableFrom(type) && !type.ContainsGenericParameters)
                        {
                            baseType = type;
                        }
                    }
                }
                catch (ReflectionTypeLoadException e)
                {
                    // An assembly whose types cannot all be loaded is logged and skipped, and the
                    // scan moves on to the next assembly.
                    Debug.LogError(string.Format("Failed loading assembly {0}: {1}", assembly.FullName, e.Message));
                }
            }
        }

        /// <summary>
        /// Resolves a name in three steps: Type.GetType, which searches the calling assembly and
        /// the core library for a name without an assembly qualifier; then an assembly named after
        /// the text before the first dot, so "Game.Model.Item" tries assembly "Game"; then every
        /// loaded assembly. Returns null when no step finds the type.
        /// </summary>
        public static Type GetType(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type != null)
                return type;

            if (typeName.Contains("."))
            {
                var assemblyName = typeName.Substring(0, typeName.IndexOf('.'));
                // Assembly.Load throws rather than returning null when the assembly cannot be
                // found, so that case falls through to the full scan.
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.Load(assemblyName);
                }
                catch (Exception)
                {
                }
                if (assembly != null)
                    type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }

            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in loadedAssemblies)
            {
                if (assembly == null)
                    continue;
                type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }

            return null;
        }

        /// <summary>
        /// Produces keys that are dotted property paths; for example, an Owner property whose
        /// object has a Name property yields the key "Owner.Name".
        /// </summary>
        public static Dictionary<string, string> ObjectToDictionary(object obj, bool includeNulls = false,
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
        {
            var result = new Dictionary<string, string>();
            var scannedObjects = new List<object>();
            AddPropertiesRecursively(result, scannedObjects, obj, includeNulls, "", flags, null);

            return result;
        }

        public static void AddPropertiesRecursively(IDictionary<string, string> result, List<object> scannedObjects,
            object obj, bool includeNulls, string prefix, BindingFlags flags,
            PropertyListingAttribute parentAttr)
        {
            // Tracking visited objects stops cycles and emits a shared reference only once.
            // Contains uses Equals, so distinct objects that compare equal are also treated as
            // visited. obj must be non-null, since its type is read below.
            if (scannedObjects.Contains(obj))
                return;
            scannedObjects.Add(obj);
            var properties = obj.GetType().GetProperties(flags);
            foreach (var property in properties)
            {
                var value = property.GetValue(obj, null);

                // Listing options come from the property's own attribute, else from an ancestor's
                // attribute (passed down only when UseOnChildren was set), else from a fresh
                // default instance.
                var attr = property.GetAttribute<PropertyListingAttribute>() ??
                           parentAttr ??
                           new PropertyListingAttribute(false, ", ");

                var path = string.IsNullOrEmpty(prefix)
                    ? property.Name
                    : prefix + "." + property.Name;

                // Strings are caught here, before the IEnumerable branch would treat them as
                // character sequences. A nullable value type can return null, which is written as
                // "<Empty>" only when includeNulls is set.
                if (property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                {
                    if (value != null || includeNulls)
                    {
                        try
                        {
                            // Dictionary.Add throws on a repeated path; the exception is logged
                            // and the first value stays.
                            result.Add(path, value != null ? value.ToString() : "<Empty>");
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }
                }
                else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    if (value != null)
                    {
                        var list = ((System.Collections.IEnumerable) value).ToDelimited("", attr.ListDelimiter);
                        result.Add(path, list);
                    }
                    else
                    {
                        // A null collection is recorded as "{Empty}" whether or not includeNulls
                        // is set.
                        result.Add(path, "{Empty}");
                    }
                }
                else
                {
                    if (value != null)
                    {
                        var nextPrefix = "";
                        if (!string.IsNullOrEmpty(prefix))
                            nextPrefix += prefix + "." + property.Name;
                        else
                            nextPrefix = property.Name;


                        // Recursion follows only non-null reference values that are not
                        // collections, and the new prefix equals path.
                        AddPropertiesRecursively(result, scannedObjects, value,
                            includeNulls,
                            nextPrefix, flags,
                            attr.UseOnChildren ? attr : null);
                    }
                }
            }
        }

        public static string ObjectToDictionaryAsString(object obj, bool includeNulls = false,
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
        {
            return DictionaryAsString(ObjectToDictionary(obj, includeNulls, flags));
        }

        /// <summary>
        /// Each entry becomes one "key: value" line, in the dictionary's enumeration order.
        /// </summary>
        public static string DictionaryAsString(Dictionary<string, string> content)
        {
            var builder = new System.Text.StringBuilder();
            foreach (var entry in content)
            {
                builder.AppendLine(entry.Key + ": " + entry.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Parses text like "a:1;b:2" into {a: 1, b: 2}. An item without the key/value delimiter,
        /// such as the empty item after a trailing ";", is skipped. Parts after the second are
        /// dropped, so "a:1:2" gives key a with value 1. Convert.ChangeType uses the current
        /// culture and throws when a part cannot convert, and a repeated key makes Add throw.
        /// </summary>
        public static Dictionary<TKey, TValue> ConvertToDictionary<TKey, TValue>(string raw, char itemDelimiter = ';',
            char keyValueDelimiter = ':')
        {
            var result = new Dictionary<TKey, TValue>();
            var arr = raw.Split(itemDelimiter);
            foreach (var item in arr)
            {
                var keyVal = item.Split(keyValueDelimiter);
                if (keyVal.Length >= 2)
                {
                    var key = (TKey) Convert.ChangeType(keyVal[0], typeof(TKey));
                    var value = (TValue) Convert.ChangeType(keyVal[1], typeof(TValue));
                    if (key != null)
                        result.Add(key, value);
                }
            }

            return result;
        }

        public static Vector3 GetCenterPoint(params Vector3[] positions)
        {
            var minX = positions.Min(pos => pos.x);
            var minY = positions.Min(pos => pos.y);
            var minZ = positions.Min(pos => pos.z);

            var maxX = positions.Max(pos => pos.x);
            var maxY = positions.Max(pos => pos.y);
            var maxZ = positions.Max(pos => pos.z);

            var min = new Vector3(minX, minY, minZ);
            var max = new Vector3(maxX, maxY, maxZ);

            // Returns the midpoint of the axis-aligned box around the points, not their average:
            // (0,0,0), (2,0,0) and (10,4,0) give (5,2,0), while the mean would be (4,1.33,0). An
            // empty array makes Min throw.
            return (min + max) / 2;
        }

        public static Bounds CalculateBounds(Renderer main, IEnumerable<Renderer> objects)
        {
            // Starts from a copy of the main renderer's world-space bounds, so the result always
            // contains it, then grows to enclose each other renderer.
            var bounds = new Bounds(main.bounds.center, main.bounds.size);
            foreach (var childRenderer in objects)
            {
                bounds.Encapsulate(childRenderer.bounds);
            }

            return bounds;
        }

        public static IEnumerable<FieldInfo> GetAllFieldsOfType<TFieldType>(params Component[] objects)
        {
            var type = typeof(TFieldType);
            // Collects fields from every component, keeping only those whose declared type matches
            // exactly and that are public or carry SerializeField. The owning component is dropped
            // from each pair, and the list is built eagerly.
            return objects
                .SelectMany(obj => obj.GetType().GetFields(
                        BindingFlags.NonPublic | BindingFlags.Public |
                        BindingFlags.Instance)
                    , (obj, field) => new {obj, field})
                .Where(a => a.field.FieldType == type)
                .Where(a => a.field.IsPublic || a.field.GetAttribute<SerializeField>() != null)
                .Select(a => a.field)
                .ToList();
        }

        public static float DeviceDiagonalSizeInInches()
        {
            var screenWidthInInches = Screen.width / Screen.dpi;
            var screenHeightInInches = Screen.height / Screen.dpi;
            // Pixel counts divided by dots per inch give inches, and Pythagoras gives the
            // diagonal: 1080 by 1920 at 400 dpi gives 2.7 by 4.8 inches and a diagonal of about
            // 5.51.
            return Mathf.Sqrt(Mathf.Pow(screenWidthInInches, 2) + Mathf.Pow(screenHeightInInches, 2));
        }

        public static bool IsTabletScreen()
        {
            // Only a diagonal strictly above 6.5 inches counts as a tablet, so the 5.51-inch
            // example does not.
            return DeviceDiagonalSizeInInches() > 6.5f;
        }

        public static CultureInfo GetCurrentCultureInfo()
        {
            var currentLanguage = Application.systemLanguage;
            // Compares the SystemLanguage enum name with each culture's English name, so
            // SystemLanguage.French matches the culture named "French". An enum name that equals
            // no English name falls back to the current culture, with an error logged.
            var cultureInfo = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .FirstOrDefault(x => x.EnglishName.Equals(currentLanguage.ToString()));

            if (cultureInfo == null)
            {
                Debug.LogError("Unable to determine system language, returning default");
                return CultureInfo.CurrentCulture;
            }

            // The matched culture's two-letter code is expanded to a specific culture, for example
            // "fr" to fr-FR.
            return CultureInfo.CreateSpecificCulture(cultureInfo.TwoLetterISOLanguageName);
        }
    }
}
