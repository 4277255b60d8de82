/*
 * Groups unrelated extension helpers: reflection lookups for attributes, fields, properties and
 * methods; English and Swedish relative date text, week numbers and weekday stepping; rounding;
 * null-checked delegate calls; coroutine dispatch of AsyncAction handlers through the
 * MonoBehaviour each one is bound to; and small collection, enum, file, form and texture
 * utilities. The methods keep no shared state, and the date methods read DateTime.Now on every
 * call. Some build on each other: the field and property attribute filters call the matching
 * GetAttribute overloads, and ToCommaDelimited goes through ToDelimited. GetRandomElement and
 * Shuffle draw from UnityEngine.Random, while NextFloat uses the System.Random it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace Fox.Extensions
{
    public static class MiscExtensions
    {
        public static T GetAttribute<T>(this Type type) where T : Attribute
        {
            // Only attributes declared directly on the type are searched (inherit is false); with
            // none, FirstOrDefault gives null and the cast returns null rather than throwing, so
            // callers test the result for null.
            return (T) type.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        }

        public static T GetAttribute<T>(this PropertyInfo prop) where T : Attribute
        {
            return (T) prop.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        }

        public static IEnumerable<PropertyInfo> GetAllPropertiesOfType<TPropType>(this Type type)
        {
            // GetProperties with no flags returns public instance and static properties; the match
            // is on the exact declared type, so a property typed as a subclass of TPropType is
            // left out.
            return type.GetProperties().Where(p => p.PropertyType == typeof(TPropType));
        }

        public static IEnumerable<FieldInfo> GetAllFieldsOfType<TPropType>(this Type type)
        {
            // Unlike the property version this includes private fields but excludes static ones;
            // the type match is exact here too.
            return type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.FieldType == typeof(TPropType));
        }

        public static IEnumerable<FieldInfo> GetAllFieldsWithAttribute<TAttrType>(this Type type)
            where TAttrType : Attribute
        {
            // Each field is tested with the FieldInfo overload of GetAttribute, which likewise
            // ignores inherited attribute lookup.
            return type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetAttribute<TAttrType>() != null);
        }

        public static IEnumerable<PropertyInfo> GetAllPropertiessWithAttribute<TAttrType>(this Type type)
            where TAttrType : Attribute
        {
            // Non-public instance properties are included, each tested with the PropertyInfo
            // overload of GetAttribute.
            return type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetAttribute<TAttrType>() != null);
        }

        public static FieldInfo GetPrivateField(this Type t, string name)
        {
            FieldInfo f;
            // DeclaredOnly restricts each lookup to one class, so the loop climbs BaseType one
            // level at a time; this finds private fields declared in base classes, which a
            // NonPublic lookup on the derived type does not return. Once the chain passes object
            // and BaseType is null, the loop stops and null is returned.
            while ((f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic)) == null)
                if ((t = t.BaseType) == null)
                    break;
            return f;
        }

        public static IEnumerable<FieldInfo> GetAllFieldsWithInterfaceType<TInterfaceType>(this Type type)
        {
            // FlattenHierarchy only affects static members, which these instance-only flags
            // exclude; the test is assignability, so a field of any type implementing or deriving
            // from TInterfaceType qualifies.
            return type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                .Where(p => typeof(TInterfaceType).IsAssignableFrom(p.FieldType));
        }

        public static T GetFieldValue<T>(this Type type, string fieldName, object target,
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
        {
            try
            {
                // A missing field makes GetField return null so GetValue throws, and a value not
                // castable to T throws on the cast; both land in the catch below.
                return (T) type.GetField(fieldName, flags).GetValue(target);
            }
            catch (Exception)
            {
                // Every exception from lookup, read or cast is logged here and replaced by
                // default(T), so a null or zero result can mean either a real value or a failure.
                Debug.LogError("Field " + fieldName + " does not exist on type " + type.Name);
                return default(T);
            }
        }

        public static bool IsOfBaseType<T>(this Type type)
        {
            // True when type is T itself, derives from T or implements it.
            return typeof(T).IsAssignableFrom(type);
        }

        public static MethodInfo GetMethod(this Type type, string name, bool generic)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            // Only public methods are searched; when several overloads share the name and
            // genericness, the first in GetMethods order is returned, and null when none match.
            return type.GetMethods().FirstOrDefault(method => method.Name == name && method.IsGenericMethod == generic);
        }

        public static T GetAttribute<T>(this FieldInfo field) where T : Attribute
        {
            return (T) field.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        }

        public static string ToNiceDate(this DateTime time)
        {
            var date = "";
            var now = DateTime.Now;
            var timeDifference = now - time;

            // Branches are tried in order, so today and yesterday are named before any weekday
            // rule is looked at; a time later today still counts as Today.
            if (now.Date == time.Date)
            {
                date = "Today";
            }
            else if (now.Date.AddDays(-1).Date == time.Date)
            {
                date = "Yesterday";
            }
            else if (time < now && now.Date.DayOfWeek > time.DayOfWeek && timeDifference.TotalDays <= 7)
            {
                date = time.DayOfWeek.ToString();
            }
            else if (time < now && now.Date.DayOfWeek <= time.DayOfWeek && timeDifference.TotalDays <= 7)
            {
                date = "Last " + time.DayOfWeek;
            }
            else
            {
                // Reached by times more than a week back and by any time on a later day, since
                // both weekday branches need time < now; the month name follows the current
                // culture.
                date = string.Format("{0} of {1}", time.Date.Day, time.ToString("MMMM"));
            }

            // TimeOfDay is a TimeSpan, so the time prints in its default form, such as 14:05:00,
            // with fractional seconds appended when present.
            return string.Format("{0} at {1}", date, time.TimeOfDay);
        }

        public static string ToNiceSwedishDate(this DateTime time)
        {
            // The Swedish culture supplies both weekday and month names below, independent of the
            // machine's current culture.
            var culture = new System.Globalization.CultureInfo("sv-SE");
            var date = "";
            var now = DateTime.Now;
            var timeDifference = now - time;
            // Lower-cased weekday name, used as is for past days and title-cased for future ones.
            var dayOfWeek = time.ToString("dddd", culture).ToLower();
            if (now.Date == time.Date)
            {
                date = "Idag";
            }
            else if (now.Date.AddDays(-1).Date == time.Date)
            {
                date = "Igår";
            }
            else if (time.Date == now.AddDays(1).Date)
            {
                date = "Imorgon";
            }
            else if (time > now && now.Date.DayOfWeek < time.DayOfWeek && -timeDifference.TotalDays <= 7)
            //Event being in the future
            {
                date = culture.TextInfo.ToTitleCase(dayOfWeek);
            }
            else if (time < now && now.Date.DayOfWeek > time.DayOfWeek && timeDifference.TotalDays <= 7) //Event in the past
            {
                date = dayOfWeek;
            }
            else if (time < now && now.Date.DayOfWeek <= time.DayOfWeek && timeDifference.TotalDays <= 7) //Event in the past
            {
                // The definite form is built by appending "en" to the weekday, so a Saturday six
                // days back from a Friday gives "Förra lördagen".
                date = "Förra " + dayOfWeek + "en";
            }
            else //We want an exact date
            {
                date = string.Format("{0} {1}", time.Date.Day, time.ToString("MMMM", culture));
            }

            // Time shows as 24-hour hours and minutes with leading zeros, e.g. 09:05, with no
            // seconds.
            return string.Format("{0} klockan {1}", date, time.ToString("HH:mm", culture));
        }
        
        public static string ToPlace(this int input)
        {
            var number = input.ToString();

            // The teens are tested first because 11, 12 and 13 would otherwise hit the 1, 2 and 3
            // rules: 112 gives 112th, 21 gives 21st and 22 gives 22nd.
            if (number.EndsWith("11") || number.EndsWith("12") || number.EndsWith("13")) return number + "th";
            if (number.EndsWith("1")) return number + "st";
            if (number.EndsWith("2")) return number + "nd";
            if (number.EndsWith("3")) return number + "rd";
            return number + "th";
        }

        public static bool IsNumericType(this object o)
        {
            // o must not be null, since GetType is called on it. A boxed enum reports its
            // underlying integral type code, so enum values count as numeric; char and bool do
            // not.
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        public static int GetWeekNumber(this DateTime time)
        {
            var day = System.Globalization.CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            // Moving Monday to Wednesday forward three days lands on Thursday to Saturday of the
            // same Monday-based week, so the week is judged by its Thursday as ISO 8601 does; a
            // Monday dated 31 December then becomes 3 January and counts as week 1 of the next
            // year.
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
                time = time.AddDays(3);

            return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time,
                System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        public static DateTime NextDayOfWeek(this DateTime current, DayOfWeek day)
        {
            // Adding 7 keeps the value non-negative before the modulo. The same weekday gives 0,
            // so current itself is returned; from Friday (5) to Monday (1) gives (1 - 5 + 7) % 7 =
            // 3 days ahead. The time of day is kept.
            int diff = ((int)day - (int)current.DayOfWeek + 7) % 7;
            return current.AddDays(diff);
        }

        public static Dictionary<string, string> DecodeQueryParameters(this Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            // An empty query gives an empty dictionary rather than an error.
            if (uri.Query.Length == 0)
                return new Dictionary<string, string>();

            // Pairs split on & or ;, then on =. Values with further = signs are rejoined (a=b=c
            // gives a to "b=c"), a key with no = maps to empty text, and repeated keys merge into
            // one entry joined by commas (a=1&a=2 gives a to "1,2"). Text is kept as Uri.Query
            // returns it, without unescaping.
            return uri.Query.TrimStart('?')
                .Split(new[] {'&', ';'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(parameter => parameter.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries))
                .GroupBy(parts => parts[0],
                    parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) :
                        parts.Length > 1 ? parts[1] : "")
                .ToDictionary(grouping => grouping.Key, grouping => string.Join(",", grouping.ToArray()));
        }

        public static float NextFloat(this Random rand)
        {
            // NextDouble returns a value in [0, 1), which is then narrowed to single precision.
            return (float) rand.NextDouble();
        }

        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            // Enum.GetName gives null for a value with no single named member, such as a
            // combination of flags, and then null is returned; null is also returned when the
            // member carries no DescriptionAttribute.
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    var attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }

        public static float Round(this double value, int decimals)
        {
            // Math.Round defaults to rounding midpoints to even: 2.5 gives 2 and 3.5 gives 4. The
            // RoundToInt overloads round the same way.
            return (float)Math.Round(value, decimals);
        }

        public static int RoundToInt(this double value)
        {
            return (int)Math.Round(value, 0);
        }

        public static int Floor(this float value)
        {
            // Floor moves toward negative infinity, so -1.5 gives -2, while Roof gives -1 for the
            // same value.
            return (int)Math.Floor(value);
        }

        public static int Roof(this float value)
        {
            return (int)Math.Ceiling(value);
        }

        public static int Floor(this double value)
        {
            return (int)Math.Floor(value);
        }

        public static int Roof(this double value)
        {
            return (int)Math.Ceiling(value);
        }


        public static float Round(this float value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }
        
        public static int RoundToInt(this float value)
        {
            return (int)Math.Round(value, 0);
        }


        public static void SafeInvoke(this Action action)
        {
            // A null delegate, as from an event with no subscribers, is skipped; a multicast
            // delegate runs its handlers in order and an exception in one stops the rest. The
            // overloads below behave the same for one to five arguments.
            if (action != null)
                action();
        }

        public static void SafeInvoke<T>(this Action<T> action, T argument)
        {
            if (action != null)
                action(argument);
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            if (action != null)
                action(argument1, argument2);
        }

        public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 argument1, T2 argument2, T3 argument3)
        {
            if (action != null)
                action(argument1, argument2, argument3);
        }

        public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 argument1, T2 argument2, T3 argument3, T4 argument4)
        {
            if (action != null)
                action(argument1, argument2, argument3, argument4);
        }

        public static void SafeInvoke<T1, T2, T3, T4, T5>(this Action<T1, T2, T3, T4, T5> action, T1 argument1, T2 argument2, T3 argument3, T4 argument4, T5 argument5)
        {
            if (action != null)
                action(argument1, argument2, argument3, argument4, argument5);
        }

        public static void Scale(this GUISkin skin, float scale)
        {
            // Every public GUIStyle property of the skin is read by reflection and merged with its
            // custom styles; Union drops styles reached both ways by default equality, so each is
            // scaled once per call.
            var styles = skin.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(info => info.PropertyType == typeof(GUIStyle)).Select(info => (GUIStyle) info.GetValue(skin, null)).ToList()
                .Union(skin.customStyles);

            // Values are multiplied as they stand, so two calls with scale 2 leave the skin four
            // times larger.
            foreach (var style in styles)
            {
                // Font size is rounded to a whole number; a size of 0 stays 0.
                style.fontSize = Mathf.RoundToInt(scale * style.fontSize);
                style.fixedHeight *= scale;
                style.fixedWidth *= scale;
                style.contentOffset *= scale;
            }
        }

        /// <summary>
        /// A coroutine body, so it does nothing until run by StartCoroutine or the Start extension
        /// below; a delay of zero or less calls the action on the first step without waiting a
        /// frame.
        /// </summary>
        public static IEnumerator DelayInvoke(Action action, float delay)
        {
            if (action == null)
                yield break;

            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            action();
        }

        public static void SafeInvoke(this AsyncAction action)
        {
            if (action == null)
                return;

            // Each handler in the invocation list is started separately; one that is static or
            // bound to a non-MonoBehaviour throws, so handlers after it are not started while
            // earlier ones are already running.
            foreach (var del in action.GetInvocationList())
            {
                if (!(del.Target is MonoBehaviour))
                    throw new InvalidOperationException(
                        "Can not use non-monobehaviors with the async event delegate.");

                var behavior = (MonoBehaviour) del.Target;

                // DynamicInvoke calls the handler and the cast expects it to return an
                // IEnumerator, which then runs as a coroutine owned by the handler's own behaviour
                // rather than the caller's.
                behavior.StartCoroutine((IEnumerator) del.DynamicInvoke());

            }
        }

        public static void SafeInvoke<T1>(this AsyncAction<T1> action, T1 data)
        {
            if (action == null)
                return;

            foreach (var del in action.GetInvocationList())
            {
                if (!(del.Target is MonoBehaviour))
                    throw new InvalidOperationException(
                        "Can not use non-monobehaviors with the async event delegate.");

                var behavior = (MonoBehaviour) del.Target;

                behavior.StartCoroutine((IEnumerator) del.DynamicInvoke(data));

            }

        }

        public static void SafeInvoke<T1, T2>(this AsyncAction<T1, T2> action, T1 param1, T2 param2)
        {
            if (action == null)
                return;

            foreach (var del in action.GetInvocationList())
            {
                if (!(del.Target is MonoBehaviour))
                    throw new InvalidOperationException(
                        "Can not use non-monobehaviors with the async event delegate.");

                var behavior = (MonoBehaviour) del.Target;

                behavior.StartCoroutine((IEnumerator) del.DynamicInvoke(param1, param2));

            }

        }

        public static void SafeInvoke<T1, T2, T3>(this AsyncAction<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
        {
            if (action == null)
                return;

            foreach (var del in action.GetInvocationList())
            {
                if (!(del.Target is MonoBehaviour))
                    throw new InvalidOperationException(
                        "Can not use non-monobehaviors with the async event delegate.");

                var behavior = (MonoBehaviour) del.Target;

                // This three-parameter overload alone skips handlers whose behaviour is inactive
                // or disabled; the other overloads call StartCoroutine without that test.
                if(behavior.isActiveAndEnabled)
                    behavior.StartCoroutine((IEnumerator) del.DynamicInvoke(param1, param2, param3));
            }

        }

        public static void SafeInvoke<T1, T2, T3, T4>(this AsyncAction<T1, T2, T3, T4> action, T1 param1, T2 param2,
            T3 param3, T4 param4)
        {
            if (action == null)
                return;

            foreach (var del in action.GetInvocationList())
            {
                if (!(del.Target is MonoBehaviour))
                    throw new InvalidOperationException(
                        "Can not use non-monobehaviors with the async event delegate.");

                var behavior = (MonoBehaviour) del.Target;

                behavior.StartCoroutine((IEnumerator) del.DynamicInvoke(param1, param2, param3, param4));

            }

        }
        
        public static void SafeInvoke(this UnityEngine.Events.UnityAction action)
        {
            // Same null check as the Action overloads, for UnityAction delegates with zero to four
            // arguments.
            if (action != null)
                action();
        }

        public static void SafeInvoke<T>(this UnityEngine.Events.UnityAction<T> action, T argument)
        {
            if (action != null)
                action(argument);
        }

        public static void SafeInvoke<T1, T2>(this UnityEngine.Events.UnityAction<T1, T2> action, T1 argument1, T2 argument2)
        {
            if (action != null)
                action(argument1, argument2);
        }

        public static void SafeInvoke<T1, T2, T3>(this UnityEngine.Events.UnityAction<T1, T2, T3> action, T1 argument1, T2 argument2, T3 argument3)
        {
            if (action != null)
                action(argument1, argument2, argument3);
        }

        public static void SafeInvoke<T1, T2, T3, T4>(this UnityEngine.Events.UnityAction<T1, T2, T3, T4> action, T1 argument1, T2 argument2, T3 argument3, T4 argument4)
        {
            if (action != null)
                action(argument1, argument2, argument3, argument4);
        }
        
        public static void Start(this IEnumerator method, MonoBehaviour obj)
        {
            // The enumerator becomes a coroutine owned by obj, so its lifetime follows obj rather
            // than the caller.
            obj.StartCoroutine(method);
        }

        public static void SaveToFile(this RenderTexture renderTexture, string filePath, Texture2D background = null)
        {
            var oldActive = RenderTexture.active;
            // ReadPixels copies from whichever render texture is active, so this one is made
            // active first and the previous one is restored at the end.
            RenderTexture.active = renderTexture;
            var texture = new Texture2D(renderTexture.width, renderTexture.height);
            texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);

            if (background != null)
            {
                // The background is sampled nearest-neighbour at the render texture's size: with a
                // 512-wide background and a 256-wide render texture, xScale is 2 and column 10
                // reads background column 20.
                var xScale = (float)background.width / renderTexture.width;
                var yScale = (float)background.height / renderTexture.height;

                for (var x = 0; x < renderTexture.width; x++)
                {
                    var xTrans = Mathf.RoundToInt(xScale * x);
                    for (var y = 0; y < renderTexture.height; y++)
                    {
                        var yTrans = Mathf.RoundToInt(yScale * y);
                        var backgroundPixel = background.GetPixel(xTrans, yTrans);
                        // Both alphas are forced to 1 and the colours multiplied per channel, so
                        // the content acts as a multiply layer: white content shows the background
                        // unchanged and black content stays black.
                        backgroundPixel.a = 1;
                        var content = texture.GetPixel(x, y);
                        content.a = 1;
                        var composite = backgroundPixel * content;
                        texture.SetPixel(x, y, composite);
                    }
                }
            }
            var screenByteArr = texture.EncodeToPNG();
            System.IO.File.WriteAllBytes(filePath, screenByteArr);
            // The temporary Texture2D is destroyed after the PNG bytes are written, since it is
            // created on every call.
            UnityEngine.Object.Destroy(texture);
            RenderTexture.active = oldActive;
        }

        public static void AddField(this List<IMultipartFormSection> form, string key, string value)
        {
            // Adds a plain text section to a form list of the kind UnityWebRequest.Post accepts
            // for multipart data.
            form.Add(new MultipartFormDataSection(key, value));
        }

        public static T Second<T>(this IEnumerable<T> source)
        {
            // ElementAt(1) throws ArgumentOutOfRangeException when the sequence has fewer than two
            // items.
            return source.ElementAt(1);
        }

        /// <summary>
        /// Each item's text wrapped in the qualifier (none when empty) and joined with the
        /// delimiter; a null item is written as empty text.
        /// </summary>
        public static string ToDelimited(this IEnumerable source, string qualifier, string delimiter)
        {
            return string.Join(delimiter, source.Cast<object>().Select(item => qualifier + item + qualifier));
        }

        public static string ToCommaDelimited<T>(this IEnumerable<T> source)
        {
            // Items are joined with a comma and space and no qualifier: 1, 2, 3 gives "1, 2, 3".
            return source.ToDelimited("", ", ");
        }

        /// <summary>
        /// Reads the first of the values that names a member of the enum T (by name, ignoring
        /// case, or by number). False and default(T) when none does.
        /// </summary>
        public static bool TryCast<T>(this string[] values, out T result) where T : struct
        {
            result = default(T);
            if (values == null)
                return false;

            foreach (var value in values)
            {
                // Enum.TryParse also accepts comma-separated names, which it combines, and any
                // numeric text whether or not a member has that number, so "42" succeeds with
                // (T)42. T must be an enum, as TryParse throws for other structs.
                if (Enum.TryParse(value, true, out result))
                    return true;
            }

            result = default(T);
            return false;
        }

        public static bool IsFlagSet<T>(this T value, T flag) where T : Enum
        {
            // HasFlag is true when every bit of flag is set in value, so a zero flag gives true
            // for any value.
            return value.HasFlag(flag);
        }

        /// <summary>
        /// Converts to the member of TTarget with the same name, ignoring case (Day gives DAY).
        /// False and default(TTarget) when TTarget has no such member.
        /// </summary>
        public static bool TryConvertEnum<TTarget>(this Enum value, out TTarget result) where TTarget : struct
        {
            // Matching goes through the name text: a combination of flags becomes "A, B" and an
            // unnamed value becomes its digits. IsDefined then keeps only results equal to one
            // member of TTarget, so a number passes only if TTarget has a member with that value.
            if (Enum.TryParse(value.ToString(), true, out result) && Enum.IsDefined(typeof(TTarget), result))
                return true;

            result = default(TTarget);
            return false;
        }

        /// <summary>
        /// The whole file as text, in UTF-8 unless another encoding is given.
        /// </summary>
        public static string ReadAllText(this FileInfo file, Encoding encoding = null)
        {
            return File.ReadAllText(file.FullName, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// A uniformly chosen element drawn with UnityEngine.Random; default(T) when empty.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> source)
        {
            // A source that is already a list is indexed directly; any other sequence is copied
            // once, so a lazy query is enumerated a single time.
            var items = source as IList<T> ?? source.ToList();
            if (items.Count == 0)
                return default(T);
            // The integer overload of Range excludes its maximum, so the index runs from 0 to
            // Count - 1.
            return items[UnityEngine.Random.Range(0, items.Count)];
        }

        /// <summary>
        /// Fisher-Yates shuffle in place, drawn with UnityEngine.Random.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                // j is drawn from 0 to i inclusive, letting an element stay where it is; the
                // already shuffled tail above i is never touched again.
                var j = UnityEngine.Random.Range(0, i + 1);
                var temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        /// <summary>
        /// Removes the first occurrence of each given item; items not in the list are skipped.
        /// </summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            // The items are copied first, so a query over this same list is not still being
            // enumerated while Remove changes it. An item given twice removes two occurrences.
            foreach (var item in items.ToArray())
                list.Remove(item);
        }

        /// <summary>
        /// Real null for a missing or destroyed Unity object, so ?. and ?? can be used on the
        /// result.
        /// </summary>
        public static T SafeGet<T>(this T obj) where T : UnityEngine.Object
        {
            return obj != null ? obj : null;
        }
    }
}
