using CaldaNor;
using System.Linq;
using YAXLib;

namespace NorneMex.Utilities
{
    /// <summary>
    /// Provides methods to serialize/deserialize objects with YAXLib.
    /// </summary>
    public static class YaxSerialization
    {
        /// <summary>
        /// Deserializes the specified object from an xml data string.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="xmlString">The xml string containing the xml data.</param>
        /// <param name="result">TRUE if the deserialization was successful.</param>
        /// <param name="exceptionHandlingPolicies">Ingonore errors if you deserialize a input file that has less valid entries than the strutc you want to read into.</param>
        /// <returns>
        /// A new object or NULL if the deserialization failed.
        /// </returns>
        public static T FromXmlString<T>(string xmlString, out ResultTuple result, YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
            where T : class, new()
        {
            // The serializer is built outside the try, so an exception from its constructor
            // reaches the caller. Only YAXException and the YAXLib exceptions caught below are
            // turned into a failed result; any other exception propagates.
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
            T obj = null;
            try
            {
                object tmp = serializer.Deserialize(xmlString);
                if (tmp != null)
                {
                    result = new ResultTuple(true, "OK");
                    // If the deserialized object is not a T, `as` yields null while the result
                    // still reports success.
                    obj = tmp as T;
                }
                else
                    result = new ResultTuple(false, "Deserialize failed");
            }
            catch (YAXElementMissingException e)
            {
                // The specific YAXLib exceptions must be caught before YAXException, which they
                // derive from; the compiler rejects the reverse order.
                result = new ResultTuple(false, string.Format("Missing Element: {0}", e.ElementName));
            }
            catch (YAXBadlyFormedXML e)
            {
                result = new ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
            }
            catch (YAXException e)
            {
                // This overload has no separate catch for a missing attribute, so that case is
                // reported through this general message.
                result = new ResultTuple(false, "Could not load xml file. File is not compatible\n" + e.Message);
            }

            // obj is still null on every failure path, so callers can test either the result or
            // the return value.
            return obj;
        }

        /// <summary>
        /// Deserializes the specified object from an xml data string.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="xmlString">The xml string containing the xml data.</param>
        /// <param name="obj">The object into which we deserialize the xml string.</param>
        /// <param name="exceptionHandlingPolicies">Ingonore errors if you deserialize a input file that has less valid entries than the strutc you want to read into.</param>
        /// <returns>
        /// Resulttuple that contains whether the serialization was successful or not. otherwise obj is NULL
        /// </returns>
        /// 
        public static ResultTuple FromXmlString<T>(string xmlString, out T obj, YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
            where T : class, new()
        {
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
            obj = null;
            ResultTuple ret;
            try
            {
                // Same flow as the overload above, except that a missing attribute gets its own
                // message.
                object tmp = serializer.Deserialize(xmlString);
                if (tmp != null)
                {
                    ret = new ResultTuple(true, "OK");
                    // A non-null object that is not a T leaves obj null even though ret reports
                    // success.
                    obj = tmp as T;
                }
                else
                    ret = new ResultTuple(false, "Deserialize of " + typeof(T) + " failed");
            }
            catch (YAXElementMissingException e)
            {
                ret = new ResultTuple(false, "Missing element in XML file: " + e.ElementName);
            }
            catch (YAXAttributeMissingException e)
            {
                ret = new ResultTuple(false, "Missing attribute in XML file: " + e.Message);
            }
            catch (YAXBadlyFormedXML e)
            {
                ret = new ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
            }
            catch (YAXException e)
            {
                ret = new ResultTuple(false, "Could not load XML file. File is not compatible\n" + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Serializes an object to xml string.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <returns>
        /// Returns the xml representation of obj in a string.
        /// </returns>
        public static string ToXmlString<T>(this T obj)
        {
            // The serializer is created for the compile-time type T, not for obj.GetType().
            return new YAXSerializer(typeof(T)).Serialize(obj);
        }
    }
}
