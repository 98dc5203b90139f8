// Stand-in for YAXLib's YAXSerializer, written from this project's callers with System.Xml.Linq and
// reflection; it is not the vendor's code and its XML need not match the vendor's byte for byte.
//
// Rules of this stand-in:
// - Members: public instance properties having a getter and a setter of any visibility, plus fields and
//   properties marked [YAXSerializableField] (only those with YAXSerializationFields.AttributedFieldsOnly);
//   base class members first. Get-only and set-only properties are skipped.
// - null is an empty element without attributes (<Name />); an empty string or empty object is <Name></Name>.
//   A null attribute value is left out.
// - A value whose type differs from the declared one carries yaxlib:realtype="Full.Type.Name, Assembly".
// - A missing member is treated as YAXErrorIfMissed says, or as a warning when the member has no such
//   attribute; thrown errors are YAXElementMissingException / YAXAttributeMissingException.
// - Numbers, DateTime etc. are written culture-invariant; DateTime as "O" unless YAXFormat gives another format.

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;

namespace YAXLib
{
    public class YAXSerializer
    {
        private const int MaxDepth = 200;

        /// <summary>
        /// The realtype attribute sits in a namespace of this stub's own, not the one YAXLib uses,
        /// so a yaxlib:realtype written by the real library is not found by ResolveRealType here
        /// and the declared type is used instead, and the reverse holds too.
        /// </summary>
        private static readonly XNamespace YaxNamespace = "urn:yaxlib-stand-in";
        private static readonly XName RealTypeName = YaxNamespace + "realtype";
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly ConcurrentDictionary<Type, List<MemberMap>> MemberCache = new ConcurrentDictionary<Type, List<MemberMap>>();

        private readonly Type type;
        private readonly YAXExceptionHandlingPolicies exceptionPolicy;
        private readonly HashSet<object> objectsInProgress = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public YAXSerializer(Type type)
            : this(type, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
        {
        }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicy)
        {
            this.type = type ?? throw new ArgumentNullException(nameof(type));
            this.exceptionPolicy = exceptionPolicy;
        }

        /// <summary>Returns the object as indented XML without XML declaration.</summary>
        public string Serialize(object obj)
        {
            objectsInProgress.Clear();
            var root = new XElement(XmlName(ElementNameOfType(type)));
            WriteValue(root, type, obj, null, 0);
            if (root.DescendantsAndSelf().Any(e => e.Attribute(RealTypeName) != null))
            {
                root.SetAttributeValue(XNamespace.Xmlns + "yaxlib", YaxNamespace.NamespaceName);
            }

            return root.ToString();
        }

        /// <summary>Reads an object of the serializer's type from XML; the root element's name is not checked.
        /// Returns null when the root element is empty.</summary>
        public object Deserialize(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                throw new YAXBadlyFormedXML("The input is empty.", null);
            }

            XDocument document;
            try
            {
                document = XDocument.Parse(input, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException e)
            {
                throw new YAXBadlyFormedXML(e.Message, e);
            }

            try
            {
                return ReadValue(document.Root, type, null);
            }
            catch (YAXException)
            {
                throw;
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                throw new YAXException("Cannot deserialize " + type.FullName + ": " + inner.Message, inner);
            }
        }

        #region Writing

        private void WriteValue(XElement element, Type declaredType, object value, MemberMap member, int depth)
        {
            if (member != null && member.CustomSerializer != null)
            {
                CallCustomSerializer(member.CustomSerializer, "SerializeToElement", value, element);
                return;
            }

            if (value == null)
            {
                return;
            }

            if (depth > MaxDepth)
            {
                throw new YAXException("The object graph is nested deeper than " + MaxDepth + " levels at '" + element.Name + "'.");
            }

            Type actualType = value.GetType();
            if (IsSimple(actualType))
            {
                MarkRealType(element, declaredType, actualType);
                element.Value = ToText(value, member?.Format);
                return;
            }

            // A reference back to an object being written is written as null.
            if (!actualType.IsValueType && !objectsInProgress.Add(value))
            {
                return;
            }

            try
            {
                MarkRealType(element, declaredType, actualType);
                if (GetDictionaryTypes(actualType, out Type keyType, out Type valueType))
                {
                    WriteDictionary(element, keyType, valueType, value, member?.Dictionary, depth);
                }
                else if (GetCollectionItemType(actualType) is Type itemType)
                {
                    WriteCollection(element, itemType, (IEnumerable)value, member?.Collection, depth);
                }
                else
                {
                    WriteObject(element, actualType, value, depth);
                }
            }
            finally
            {
                objectsInProgress.Remove(value);
            }

            if (!element.Nodes().Any())
            {
                // <X></X> rather than <X />, which would read back as null.
                element.Add(string.Empty);
            }
        }

        private void WriteObject(XElement element, Type objectType, object obj, int depth)
        {
            List<MemberMap> members = GetMembers(objectType);
            foreach (MemberMap member in members.Where(m => !m.IsAttribute))
            {
                var child = new XElement(XmlName(member.Name));
                WriteValue(child, member.MemberType, member.GetValue(obj), member, depth + 1);
                element.Add(child);
            }

            // Attributes last, so that YAXAttributeFor finds the elements written above.
            foreach (MemberMap member in members.Where(m => m.IsAttribute))
            {
                XElement holder = member.AttributeForPath == null ? element : FindOrCreatePath(element, member.AttributeForPath);
                object value = member.GetValue(obj);
                if (member.CustomSerializer != null)
                {
                    var attribute = new XAttribute(XmlName(member.Name), string.Empty);
                    CallCustomSerializer(member.CustomSerializer, "SerializeToAttribute", value, attribute);
                    holder.SetAttributeValue(attribute.Name, attribute.Value);
                }
                else if (value != null)
                {
                    holder.SetAttributeValue(XmlName(member.Name), ToText(value, member.Format));
                }
            }
        }

        private void WriteCollection(XElement element, Type itemType, IEnumerable items, YAXCollectionAttribute options, int depth)
        {
            string eachName = options?.EachElementName ?? ElementNameOfType(itemType);
            foreach (object item in items)
            {
                var child = new XElement(XmlName(eachName));
                WriteValue(child, itemType, item, null, depth + 1);
                element.Add(child);
            }
        }

        private void WriteDictionary(XElement element, Type keyType, Type valueType, object dictionary, YAXDictionaryAttribute options, int depth)
        {
            DictionaryNames names = DictionaryNames.Create(options, keyType, valueType);
            foreach (KeyValuePair<object, object> entry in EnumerateEntries(dictionary))
            {
                var pair = new XElement(names.Pair);
                if (names.KeyAsAttribute)
                {
                    pair.SetAttributeValue(names.Key, ToText(entry.Key, null));
                }
                else
                {
                    var keyElement = new XElement(names.Key);
                    WriteValue(keyElement, keyType, entry.Key, null, depth + 1);
                    pair.Add(keyElement);
                }

                if (names.ValueAsAttribute)
                {
                    if (entry.Value != null)
                    {
                        pair.SetAttributeValue(names.Value, ToText(entry.Value, null));
                    }
                }
                else
                {
                    var valueElement = new XElement(names.Value);
                    WriteValue(valueElement, valueType, entry.Value, null, depth + 1);
                    pair.Add(valueElement);
                }

                element.Add(pair);
            }
        }

        private static void MarkRealType(XElement element, Type declaredType, Type actualType)
        {
            if (actualType != declaredType && actualType != Nullable.GetUnderlyingType(declaredType) && actualType != DefaultImplementation(declaredType))
            {
                element.SetAttributeValue(RealTypeName, actualType.FullName + ", " + actualType.Assembly.GetName().Name);
            }
        }

        private static XElement FindOrCreatePath(XElement element, string path)
        {
            foreach (string step in path.Split('/'))
            {
                if (step.Length == 0 || step == ".")
                {
                    continue;
                }

                XElement child = element.Element(XmlName(step));
                if (child == null)
                {
                    child = new XElement(XmlName(step));
                    element.Add(child);
                }

                element = child;
            }

            return element;
        }

        private static string ToText(object value, string format)
        {
            switch (value)
            {
                case string text:
                    return text;
                case DateTime dateTime:
                    return dateTime.ToString(format ?? "O", Invariant);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString(format ?? "O", Invariant);
                case TimeSpan timeSpan:
                    return timeSpan.ToString(format ?? "c", Invariant);
                case Enum enumValue:
                    return format == null ? enumValue.ToString() : enumValue.ToString(format);
                case IFormattable formattable:
                    return formattable.ToString(format, Invariant);
                default:
                    return Convert.ToString(value, Invariant);
            }
        }

        #endregion

        #region Reading

        private object ReadValue(XElement element, Type declaredType, MemberMap member)
        {
            if (member != null && member.CustomSerializer != null)
            {
                return CallCustomSerializer(member.CustomSerializer, "DeserializeFromElement", element);
            }

            if (element.IsEmpty && !element.HasAttributes)
            {
                return null;
            }

            Type actualType = ResolveRealType(element, declaredType);
            actualType = Nullable.GetUnderlyingType(actualType) ?? actualType;
            if (IsSimple(actualType))
            {
                return ParseText(element.Value, actualType, member?.Format, element.Name.LocalName);
            }

            if (GetDictionaryTypes(actualType, out Type keyType, out Type valueType))
            {
                return ReadDictionary(element, actualType, keyType, valueType, member?.Dictionary);
            }

            if (GetCollectionItemType(actualType) is Type itemType)
            {
                return ReadCollection(element, actualType, itemType);
            }

            return ReadObject(element, actualType);
        }

        private object ReadObject(XElement element, Type objectType)
        {
            if (objectType.IsAbstract || objectType.IsInterface)
            {
                throw new YAXException("Cannot create an object of the abstract type " + objectType.FullName
                    + " for the element '" + element.Name + "': the element names no real type.");
            }

            object obj = CreateInstance(objectType);
            foreach (MemberMap member in GetMembers(objectType))
            {
                if (member.IsAttribute)
                {
                    XElement holder = member.AttributeForPath == null ? element : FindPath(element, member.AttributeForPath);
                    XAttribute attribute = holder?.Attribute(XmlName(member.Name));
                    if (attribute == null)
                    {
                        HandleMissing(obj, member, true);
                        continue;
                    }

                    object value = member.CustomSerializer != null
                        ? CallCustomSerializer(member.CustomSerializer, "DeserializeFromAttribute", attribute)
                        : ParseText(attribute.Value, member.MemberType, member.Format, member.Name);
                    member.SetValue(obj, value);
                }
                else
                {
                    XElement child = element.Element(XmlName(member.Name));
                    if (child == null)
                    {
                        HandleMissing(obj, member, false);
                        continue;
                    }

                    member.SetValue(obj, ReadValue(child, member.MemberType, member));
                }
            }

            return obj;
        }

        private object ReadCollection(XElement element, Type collectionType, Type itemType)
        {
            var items = new List<object>();
            foreach (XElement child in element.Elements())
            {
                items.Add(ReadValue(child, itemType, null) ?? DefaultOf(itemType));
            }

            if (collectionType.IsArray)
            {
                Array array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }

                return array;
            }

            Type concreteType = DefaultImplementation(collectionType) ?? collectionType;
            object collection = CreateInstance(concreteType);
            if (collection is IList list && !list.IsFixedSize)
            {
                foreach (object item in items)
                {
                    list.Add(item);
                }
            }
            else
            {
                MethodInfo add = concreteType.GetMethod("Add", new[] { itemType });
                foreach (object item in items)
                {
                    add.Invoke(collection, new[] { item });
                }
            }

            return collection;
        }

        private object ReadDictionary(XElement element, Type dictionaryType, Type keyType, Type valueType, YAXDictionaryAttribute options)
        {
            DictionaryNames names = DictionaryNames.Create(options, keyType, valueType);
            Type concreteType = DefaultImplementation(dictionaryType) ?? dictionaryType;
            object dictionary = CreateInstance(concreteType);
            MethodInfo add = dictionary is IDictionary ? null : concreteType.GetMethod("Add", new[] { keyType, valueType });

            foreach (XElement pair in element.Elements())
            {
                object key;
                if (names.KeyAsAttribute)
                {
                    XAttribute keyAttribute = pair.Attribute(names.Key) ?? throw new YAXAttributeMissingException(names.Key.LocalName);
                    key = ParseText(keyAttribute.Value, keyType, null, names.Key.LocalName);
                }
                else
                {
                    XElement keyElement = pair.Element(names.Key) ?? throw new YAXElementMissingException(names.Key.LocalName);
                    key = ReadValue(keyElement, keyType, null) ?? throw new YAXException("A dictionary key in '" + element.Name + "' is empty.");
                }

                object value;
                if (names.ValueAsAttribute)
                {
                    XAttribute valueAttribute = pair.Attribute(names.Value);
                    value = valueAttribute == null ? null : ParseText(valueAttribute.Value, valueType, null, names.Value.LocalName);
                }
                else
                {
                    XElement valueElement = pair.Element(names.Value) ?? throw new YAXElementMissingException(names.Value.LocalName);
                    value = ReadValue(valueElement, valueType, null);
                }

                value = value ?? DefaultOf(valueType);
                if (dictionary is IDictionary plainDictionary)
                {
                    plainDictionary[key] = value;
                }
                else
                {
                    add.Invoke(dictionary, new[] { key, value });
                }
            }

            return dictionary;
        }

        private void HandleMissing(object obj, MemberMap member, bool isAttribute)
        {
            YAXExceptionTypes treatAs = member.ErrorIfMissed?.TreatAs ?? YAXExceptionTypes.Warning;
            if (treatAs == YAXExceptionTypes.Error
                || (treatAs == YAXExceptionTypes.Warning && exceptionPolicy == YAXExceptionHandlingPolicies.ThrowWarningsAndErrors))
            {
                if (isAttribute)
                {
                    throw new YAXAttributeMissingException(member.Name);
                }

                throw new YAXElementMissingException(member.Name);
            }

            if (member.ErrorIfMissed != null && member.ErrorIfMissed.HasDefaultValue)
            {
                member.SetValue(obj, ConvertDefaultValue(member.ErrorIfMissed.DefaultValue, member.MemberType, member.Name));
            }
        }

        private static XElement FindPath(XElement element, string path)
        {
            foreach (string step in path.Split('/'))
            {
                if (step.Length == 0 || step == ".")
                {
                    continue;
                }

                element = element.Element(XmlName(step));
                if (element == null)
                {
                    return null;
                }
            }

            return element;
        }

        private static Type ResolveRealType(XElement element, Type declaredType)
        {
            string typeName = (string)element.Attribute(RealTypeName);
            if (typeName == null)
            {
                return declaredType;
            }

            Type realType = Type.GetType(typeName, false);
            if (realType == null)
            {
                int comma = typeName.LastIndexOf(", ", StringComparison.Ordinal);
                string fullName = comma < 0 ? typeName : typeName.Substring(0, comma);
                realType = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(fullName, false))
                    .FirstOrDefault(t => t != null);
            }

            Type declaredOrUnderlying = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
            if (realType != null && declaredOrUnderlying.IsAssignableFrom(realType))
            {
                return realType;
            }

            if (declaredType.IsAbstract || declaredType.IsInterface)
            {
                throw new YAXException("The type '" + typeName + "' of the element '" + element.Name + "' is not found.");
            }

            return declaredType;
        }

        private static object ParseText(string text, Type targetType, string format, string name)
        {
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            try
            {
                if (type == typeof(string))
                {
                    return text;
                }

                if (type == typeof(char))
                {
                    return text.Length == 1 ? text[0] : char.Parse(text.Trim());
                }

                text = text.Trim();
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text);
                }

                if (type == typeof(bool))
                {
                    return text == "1" || (text != "0" && bool.Parse(text));
                }

                if (type == typeof(DateTime))
                {
                    if (format != null && DateTime.TryParseExact(text, format, Invariant, DateTimeStyles.RoundtripKind, out DateTime exact))
                    {
                        return exact;
                    }

                    return DateTime.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
                }

                if (type == typeof(DateTimeOffset))
                {
                    if (format != null && DateTimeOffset.TryParseExact(text, format, Invariant, DateTimeStyles.RoundtripKind, out DateTimeOffset exact))
                    {
                        return exact;
                    }

                    return DateTimeOffset.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
                }

                if (type == typeof(TimeSpan))
                {
                    if (format != null && TimeSpan.TryParseExact(text, format, Invariant, out TimeSpan exact))
                    {
                        return exact;
                    }

                    return TimeSpan.Parse(text, Invariant);
                }

                if (type == typeof(Guid))
                {
                    return Guid.Parse(text);
                }

                return Convert.ChangeType(text, type, Invariant);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                throw new YAXException("The value '" + text + "' of '" + name + "' is not a valid " + type.Name + ".", e);
            }
        }

        private static object ConvertDefaultValue(object defaultValue, Type targetType, string name)
        {
            if (defaultValue == null)
            {
                return null;
            }

            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(defaultValue))
            {
                return defaultValue;
            }

            if (defaultValue is string text && IsSimple(type))
            {
                return ParseText(text, type, null, name);
            }

            try
            {
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, defaultValue);
                }

                if (defaultValue is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    return Convert.ChangeType(defaultValue, type, Invariant);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                throw new YAXException("The default value '" + defaultValue + "' of '" + name + "' does not fit " + type.Name + ".", e);
            }

            throw new YAXException("The default value '" + defaultValue + "' of '" + name + "' does not fit " + type.Name + ".");
        }

        private static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                // No parameterless constructor: an object with all fields zero.
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        #endregion

        #region Types and members

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr))
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(decimal)
                || type == typeof(DateTime)
                || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan)
                || type == typeof(Guid);
        }

        private static bool GetDictionaryTypes(Type type, out Type keyType, out Type valueType)
        {
            keyType = null;
            valueType = null;
            Type dictionaryInterface = new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(t => t.IsGenericType
                && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>) || t.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)));
            if (dictionaryInterface == null)
            {
                return false;
            }

            Type[] arguments = dictionaryInterface.GetGenericArguments();
            keyType = arguments[0];
            valueType = arguments[1];
            return true;
        }

        /// <summary>Item type of arrays, of the list interfaces and of enumerable classes with an Add(item)
        /// method; null for anything else.</summary>
        private static Type GetCollectionItemType(Type type)
        {
            if (type == typeof(string))
            {
                return null;
            }

            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }

            if (type.IsInterface && type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(IEnumerable<>) || definition == typeof(ICollection<>) || definition == typeof(IList<>)
                    || definition == typeof(IReadOnlyCollection<>) || definition == typeof(IReadOnlyList<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }

            Type enumerable = type.GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable == null)
            {
                return null;
            }

            Type itemType = enumerable.GetGenericArguments()[0];
            if (type.IsInterface || type.IsAbstract || type.GetMethod("Add", new[] { itemType }) != null)
            {
                return itemType;
            }

            return null;
        }

        /// <summary>Dictionary&lt;K, V&gt; or List&lt;T&gt; for a dictionary or collection interface they
        /// implement; null for anything else.</summary>
        private static Type DefaultImplementation(Type type)
        {
            if (!type.IsInterface)
            {
                return null;
            }

            Type implementation = null;
            if (GetDictionaryTypes(type, out Type keyType, out Type valueType))
            {
                implementation = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
            }
            else if (GetCollectionItemType(type) is Type itemType)
            {
                implementation = typeof(List<>).MakeGenericType(itemType);
            }

            return implementation != null && type.IsAssignableFrom(implementation) ? implementation : null;
        }

        private static IEnumerable<KeyValuePair<object, object>> EnumerateEntries(object dictionary)
        {
            if (dictionary is IDictionary plainDictionary)
            {
                foreach (DictionaryEntry entry in plainDictionary)
                {
                    yield return new KeyValuePair<object, object>(entry.Key, entry.Value);
                }

                yield break;
            }

            foreach (object entry in (IEnumerable)dictionary)
            {
                Type entryType = entry.GetType();
                yield return new KeyValuePair<object, object>(
                    entryType.GetProperty("Key").GetValue(entry),
                    entryType.GetProperty("Value").GetValue(entry));
            }
        }

        /// <summary>YAXSerializeAs of the type, else its name ("ListOfInt32", "ArrayOfString" for generics and arrays).</summary>
        private static string ElementNameOfType(Type type)
        {
            var alias = type.GetCustomAttribute<YAXSerializeAsAttribute>(false);
            if (alias != null)
            {
                return alias.SerializeAs;
            }

            if (type.IsArray)
            {
                return "ArrayOf" + ElementNameOfType(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                string name = type.Name;
                int tick = name.IndexOf('`');
                if (tick >= 0)
                {
                    name = name.Substring(0, tick);
                }

                return name + "Of" + string.Join("And", type.GetGenericArguments().Select(ElementNameOfType));
            }

            return type.Name;
        }

        private static XName XmlName(string name)
        {
            return XmlConvert.EncodeLocalName(name);
        }

        private static object CallCustomSerializer(Type serializerType, string methodName, params object[] arguments)
        {
            Type serializerInterface = serializerType.GetInterfaces()
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICustomSerializer<>));
            if (serializerInterface == null)
            {
                throw new YAXException(serializerType.FullName + " does not implement ICustomSerializer<T>.");
            }

            object serializer = Activator.CreateInstance(serializerType, true);
            try
            {
                return serializerInterface.GetMethod(methodName).Invoke(serializer, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new YAXException("The custom serializer " + serializerType.Name + "." + methodName + " failed: " + e.InnerException?.Message, e.InnerException);
            }
        }

        private static List<MemberMap> GetMembers(Type type)
        {
            return MemberCache.GetOrAdd(type, FindMembers);
        }

        private static List<MemberMap> FindMembers(Type type)
        {
            var typeOptions = type.GetCustomAttribute<YAXSerializableTypeAttribute>(true);
            bool attributedOnly = typeOptions != null && typeOptions.FieldsToSerialize == YAXSerializationFields.AttributedFieldsOnly;
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            var hierarchy = new List<Type>();
            for (Type current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
            {
                hierarchy.Add(current);
            }

            var found = new List<(int Level, int Token, MemberMap Map)>();
            var seen = new HashSet<string>();
            for (int level = 0; level < hierarchy.Count; level++)
            {
                foreach (PropertyInfo property in hierarchy[level].GetProperties(Flags))
                {
                    if (property.GetIndexParameters().Length > 0 || !seen.Add(property.Name))
                    {
                        continue;
                    }

                    bool marked = Attribute.IsDefined(property, typeof(YAXSerializableFieldAttribute), true);
                    MethodInfo getter = property.GetGetMethod(true);
                    bool isPublic = getter != null && getter.IsPublic;
                    if (Attribute.IsDefined(property, typeof(YAXDontSerializeAttribute), true) || !(marked || (!attributedOnly && isPublic)))
                    {
                        continue;
                    }

                    MethodInfo setter = FindSetter(hierarchy, level, property.Name);
                    if (getter == null || setter == null || typeof(Delegate).IsAssignableFrom(property.PropertyType))
                    {
                        continue;
                    }

                    MemberMap map = MemberMap.Create(property, property.PropertyType, o => getter.Invoke(o, null), (o, v) => setter.Invoke(o, new[] { v }));
                    found.Add((level, property.MetadataToken, map));
                }

                foreach (FieldInfo field in hierarchy[level].GetFields(Flags))
                {
                    if (!Attribute.IsDefined(field, typeof(YAXSerializableFieldAttribute)) || Attribute.IsDefined(field, typeof(YAXDontSerializeAttribute))
                        || field.IsDefined(typeof(CompilerGeneratedAttribute)) || !seen.Add(field.Name))
                    {
                        continue;
                    }

                    MemberMap map = MemberMap.Create(field, field.FieldType, field.GetValue, field.SetValue);
                    found.Add((level, field.MetadataToken, map));
                }
            }

            return found.OrderByDescending(f => f.Level).ThenBy(f => f.Token).Select(f => f.Map).ToList();
        }

        private static MethodInfo FindSetter(List<Type> hierarchy, int level, string name)
        {
            for (int i = level; i < hierarchy.Count; i++)
            {
                PropertyInfo property = hierarchy[i].GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                MethodInfo setter = property?.GetSetMethod(true);
                if (setter != null)
                {
                    return setter;
                }
            }

            return null;
        }

        private sealed class MemberMap
        {
            private Func<object, object> getter;
            private Action<object, object> setter;

            public string Name { get; private set; }

            public Type MemberType { get; private set; }

            public bool IsAttribute { get; private set; }

            /// <summary>Path of the element holding the attribute (YAXAttributeFor); null for the class element.</summary>
            public string AttributeForPath { get; private set; }

            public YAXErrorIfMissedAttribute ErrorIfMissed { get; private set; }

            public string Format { get; private set; }

            public Type CustomSerializer { get; private set; }

            public YAXCollectionAttribute Collection { get; private set; }

            public YAXDictionaryAttribute Dictionary { get; private set; }

            public static MemberMap Create(MemberInfo member, Type memberType, Func<object, object> getter, Action<object, object> setter)
            {
                var map = new MemberMap
                {
                    getter = getter,
                    setter = setter,
                    Name = Get<YAXSerializeAsAttribute>(member)?.SerializeAs ?? member.Name,
                    MemberType = memberType,
                    ErrorIfMissed = Get<YAXErrorIfMissedAttribute>(member),
                    Format = Get<YAXFormatAttribute>(member)?.Format,
                    CustomSerializer = Get<YAXCustomSerializerAttribute>(member)?.CustomSerializerType,
                    Collection = Get<YAXCollectionAttribute>(member),
                    Dictionary = Get<YAXDictionaryAttribute>(member)
                };

                // Only values that fit in text can be attributes; others stay elements.
                bool fitsAttribute = IsSimple(memberType) || map.CustomSerializer != null;
                if (fitsAttribute && Get<YAXAttributeForClassAttribute>(member) != null)
                {
                    map.IsAttribute = true;
                }
                else if (fitsAttribute && Get<YAXAttributeForAttribute>(member) is YAXAttributeForAttribute attributeFor)
                {
                    map.IsAttribute = true;
                    map.AttributeForPath = attributeFor.Parent ?? string.Empty;
                }

                return map;
            }

            public object GetValue(object obj)
            {
                try
                {
                    return getter(obj);
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw new YAXException("Cannot read the member '" + Name + "': " + inner.Message, inner);
                }
            }

            /// <summary>Sets the value; null for a non-nullable value type keeps the current value.</summary>
            public void SetValue(object obj, object value)
            {
                if (value == null && MemberType.IsValueType && Nullable.GetUnderlyingType(MemberType) == null)
                {
                    return;
                }

                try
                {
                    setter(obj, value);
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw new YAXException("Cannot set the member '" + Name + "': " + inner.Message, inner);
                }
            }

            private static T Get<T>(MemberInfo member) where T : Attribute
            {
                return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
            }
        }

        private sealed class DictionaryNames
        {
            public XName Pair { get; private set; }

            public XName Key { get; private set; }

            public XName Value { get; private set; }

            public bool KeyAsAttribute { get; private set; }

            public bool ValueAsAttribute { get; private set; }

            public static DictionaryNames Create(YAXDictionaryAttribute options, Type keyType, Type valueType)
            {
                return new DictionaryNames
                {
                    Pair = XmlName(options?.EachPairName ?? "KeyValuePair"),
                    Key = XmlName(options?.KeyName ?? "Key"),
                    Value = XmlName(options?.ValueName ?? "Value"),
                    KeyAsAttribute = options != null && options.SerializeKeyAs == YAXNodeTypes.Attribute && IsSimple(keyType),
                    ValueAsAttribute = options != null && options.SerializeValueAs == YAXNodeTypes.Attribute && IsSimple(valueType)
                };
            }
        }

        #endregion
    }
}
