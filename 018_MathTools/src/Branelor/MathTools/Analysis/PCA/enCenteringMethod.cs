/*
 * Enumerates the centering choices that the PCA Transform methods take as their centering
 * argument.
 */
namespace Branelor.MathTools.Analysis.PCA
{
  public enum enCenteringMethod
  {
    /// <summary>
    /// No centering
    /// </summary>
    None,
    SampleMean,
    SampleMeanInPlace,
    PCAMean,
    PCAMeanInPlace
  }
}
