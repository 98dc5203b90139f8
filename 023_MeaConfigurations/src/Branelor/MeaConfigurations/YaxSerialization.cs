/*
 * Wraps YAXLib so callers get an object plus a ResultTuple holding a success flag and a message,
 * instead of handling YAXLib exceptions themselves. Both FromXmlString overloads build a
 * serializer for T with the given exception policy, deserialize the string and turn known failures
 * into readable messages. ToXmlString goes the other way.
 */
namespace Branelor.MeaConfigurations
{
	using global::YAXLib;
	using CaldaNor;


	/// <summary>Helper functions to make yax serialization easier.</summary>
	public static class YaxSerialization
	{
		/// <summary>
		/// Returns the object, or null on failure, with the status in result. Every path that
		/// returns normally sets result, as an out parameter requires.
		/// </summary>
		public static T FromXmlString<T>(string xmlString, out ResultTuple result,
			YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
			where T : class, new()
		{
			var serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
			T obj = null;
			try
			{
				object deserialize = serializer.Deserialize(xmlString);
				if( deserialize != null )
				{
					result = new ResultTuple(true, "OK");
					obj = deserialize as T;
				}
				else
					result = new ResultTuple(false, "Deserialize failed");
			}
			catch( YAXElementMissingException e )
			{
				result = new ResultTuple(false, "Missing Element: " + e.ElementName);
			}
			catch( YAXBadlyFormedXML e )
			{
				result = new ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
			}
			catch( YAXException e )
			{
				// Caught last so the more specific YAXLib exceptions above keep their own
				// messages; exceptions of other types pass to the caller.
				result = new ResultTuple(false, "Could not load xml file. File is not compatible\n" + e.Message);
			}

			return obj;
		}


		/// <summary>
		/// Same job as the overload above with the roles swapped: the status is returned and the
		/// object goes out. It also reports a missing attribute separately and names T when
		/// deserialization gives null.
		/// </summary>
		public static ResultTuple FromXmlString<T>(string xmlString, out T obj,
			YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
			where T : class, new()
		{
			var serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
			obj = null;
			try
			{
				object deserialize = serializer.Deserialize(xmlString);
				if( deserialize != null )
				{
					obj = deserialize as T;
					return new ResultTuple(true, "OK");
				}
				else
				{
					obj = null;
					return new ResultTuple(false, "Deserialize of " + typeof(T) + " failed");
				}
			}
			catch( YAXElementMissingException e )
			{
				return new ResultTuple(false, "Missing element in XML file: " + e.ElementName);
			}
			catch( YAXAttributeMissingException e )
			{
				return new ResultTuple(false, "Missing attribute in XML file: " + e.Message);
			}
			catch( YAXBadlyFormedXML e )
			{
				return new ResultTuple(false, "File format error: Badly formed XML: " + e.Message);
			}
			catch( YAXException e )
			{
				return new ResultTuple(false, "Could not load XML file. File is not compatible\n" + e.Message);
			}
		}


		/// <summary>
		/// Uses the serializer's default exception policy, unlike the FromXmlString overloads,
		/// which let the caller pass one.
		/// </summary>
		public static string ToXmlString<T>(T obj)
		{
			var serializer = new YAXSerializer(typeof(T));
			return serializer.Serialize(obj);
		}
	}
}
