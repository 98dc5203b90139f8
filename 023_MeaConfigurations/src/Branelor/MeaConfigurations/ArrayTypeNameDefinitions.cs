/*
 * Names for array types, kept as string constants so code can compare against them.
 */
namespace Branelor.MeaConfigurations
{
	public static class ArrayTypeNameDefinitions
	{
		public const string MEA = "MEA";
		public const string Linear = "Linear";
		public const string Single = "Single";
		public const string CrossChannelArray = "XCT";
	}
}
