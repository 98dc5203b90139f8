/*
 * String codes for the ways an array can be created, kept as named constants.
 */
namespace Branelor.MeaConfigurations
{
	public static class ArrayCreationType
	{
		public const string Prespecified = "";
		public const string SimpleReference = "SimRef";
		public const string ComplexReference = "ComRef";
		public const string PairwiseChannelOperation = "PwCO";
	}
}
