// Stand-in for YAXLib: attributes, enums and ICustomSerializer<T>. Written from what this
// project's callers use (001_..025_ folders); it is not the vendor's code.

using System;
using System.Xml.Linq;

namespace YAXLib
{
    /// <summary>How hard a problem found during deserialization is: see YAXExceptionHandlingPolicies.</summary>
    public enum YAXExceptionTypes
    {
        Ignore,
        Warning,
        Error
    }

    /// <summary>Which problems Deserialize throws: errors always, warnings only with ThrowWarningsAndErrors.</summary>
    public enum YAXExceptionHandlingPolicies
    {
        ThrowWarningsAndErrors,
        ThrowErrorsOnly
    }

    /// <summary>Whether a dictionary key or value is written as attribute or as child element of the pair.</summary>
    public enum YAXNodeTypes
    {
        Attribute,
        Element
    }

    public enum YAXCollectionSerializationTypes
    {
        /// <summary>Each item is a child element of the collection's element.</summary>
        Recursive
    }

    public enum YAXSerializationFields
    {
        /// <summary>Public properties, plus the members marked with YAXSerializableField (the default).</summary>
        PublicPropertiesOnly,

        /// <summary>Only the members (fields or properties, any visibility) marked with YAXSerializableField.</summary>
        AttributedFieldsOnly
    }

    /// <summary>Writes a member or a class under another name.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXSerializeAsAttribute : Attribute
    {
        public YAXSerializeAsAttribute(string serializeAs)
        {
            SerializeAs = serializeAs;
        }

        public string SerializeAs { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDontSerializeAttribute : Attribute
    {
    }

    /// <summary>Marks a field or non-public property to serialize (see YAXSerializationFields).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXSerializableFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXSerializableTypeAttribute : Attribute
    {
        public YAXSerializationFields FieldsToSerialize { get; set; } = YAXSerializationFields.PublicPropertiesOnly;
    }

    /// <summary>What to do when the member is missing in the XML: throw as TreatAs says, else keep
    /// the value the constructor set, or set DefaultValue when one is given (also when it is null).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        private object defaultValue;

        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        public YAXExceptionTypes TreatAs { get; }

        public object DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
                HasDefaultValue = true;
            }
        }

        internal bool HasDefaultValue { get; private set; }
    }

    /// <summary>Writes a simple-typed member as an attribute of its class's element.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXAttributeForClassAttribute : Attribute
    {
    }

    /// <summary>Writes a simple-typed member as an attribute of the child element named by the path
    /// ("Channel", or "A/B"; "." is the class's own element); the child is created if needed.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXAttributeForAttribute : Attribute
    {
        public YAXAttributeForAttribute(string parent)
        {
            Parent = parent;
        }

        public string Parent { get; }
    }

    /// <summary>Format string handed to IFormattable.ToString (culture-invariant), e.g. "O" for DateTime.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXFormatAttribute : Attribute
    {
        public YAXFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXCollectionAttribute : Attribute
    {
        public YAXCollectionAttribute(YAXCollectionSerializationTypes serializationType)
        {
            SerializationType = serializationType;
        }

        public YAXCollectionSerializationTypes SerializationType { get; }

        /// <summary>Element name of each item; default: the item type's name.</summary>
        public string EachElementName { get; set; }
    }

    /// <summary>Names of the elements of a dictionary. Defaults: pair "KeyValuePair", key "Key",
    /// value "Value", both written as elements.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDictionaryAttribute : Attribute
    {
        public string EachPairName { get; set; }

        public string KeyName { get; set; }

        public string ValueName { get; set; }

        public YAXNodeTypes SerializeKeyAs { get; set; } = YAXNodeTypes.Element;

        public YAXNodeTypes SerializeValueAs { get; set; } = YAXNodeTypes.Element;
    }

    /// <summary>Serializes the member with a class implementing ICustomSerializer&lt;T&gt;
    /// (it needs a parameterless constructor).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXCustomSerializerAttribute : Attribute
    {
        public YAXCustomSerializerAttribute(Type customSerializerType)
        {
            CustomSerializerType = customSerializerType;
        }

        public Type CustomSerializerType { get; }
    }

    /// <summary>Custom serialization of one member. The serializer calls the Element methods for a member
    /// written as element and the Attribute methods for one written as attribute.</summary>
    public interface ICustomSerializer<T>
    {
        void SerializeToAttribute(T objectToSerialize, XAttribute attrToFill);

        void SerializeToElement(T objectToSerialize, XElement elemToFill);

        string SerializeToValue(T objectToSerialize);

        T DeserializeFromAttribute(XAttribute attribute);

        T DeserializeFromElement(XElement element);

        T DeserializeFromValue(string value);
    }
}
