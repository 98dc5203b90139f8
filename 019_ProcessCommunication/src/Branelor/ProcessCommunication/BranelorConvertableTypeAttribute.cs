/*
 * Declares two marker attributes with no members, one for classes and one for properties, each
 * allowed once per target and not inherited.
 */
using System;

namespace Branelor.ProcessCommunication
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class BranelorConvertableTypeAttribute : Attribute
    {
        public BranelorConvertableTypeAttribute()
        {

        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class BranelorConverterAttribute : Attribute
    {
        public BranelorConverterAttribute()
        {

        }
    }
}
