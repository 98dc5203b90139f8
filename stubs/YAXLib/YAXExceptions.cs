// Stand-in for YAXLib: the exceptions this project's callers catch. Written from those callers;
// it is not the vendor's code.

using System;

namespace YAXLib
{
    /// <summary>Base of all exceptions of the serializer; Deserialize wraps other failures in it.</summary>
    public class YAXException : Exception
    {
        public YAXException(string message)
            : base(message)
        {
        }

        public YAXException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The input is not well-formed XML (or is empty).</summary>
    public class YAXBadlyFormedXML : YAXException
    {
        public YAXBadlyFormedXML(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class YAXElementMissingException : YAXException
    {
        public YAXElementMissingException(string elementName)
            : base("No element with the name '" + elementName + "' is found.")
        {
            ElementName = elementName;
        }

        public string ElementName { get; }
    }

    public class YAXAttributeMissingException : YAXException
    {
        public YAXAttributeMissingException(string attributeName)
            : base("No attribute with the name '" + attributeName + "' is found.")
        {
            AttributeName = attributeName;
        }

        public string AttributeName { get; }
    }
}
