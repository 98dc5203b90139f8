using MathNet.Numerics.LinearAlgebra;
using System.Linq;

namespace Branelor.MathTools.FeatureSpace
{
  /// <summary>
  /// Generic interface to implement feature spaces of any kind (e.g. LDA or PCA).
	/// By this interface a feature space can be calculated from observations and be queried for data projections.
  /// </summary>
  public interface IFeatureSpace
  {
    /// <summary>
    /// Short description of the feature space algorithm + parameter selection, e.g. "LDA: 2"
    /// </summary>
    string ShortDescription { get; }
    /// <summary>
    /// Detailed description of the feature space algorithm + parameter selection, e.g. <FeatureSpace Algorithm="LDA" Reduction="2" />
    /// </summary>
    string DescriptionAndParametrizationXml { get; }
    /// <summary>
    /// Whether the passed matrix is copied or kept by reference depends on the implementation.
    /// </summary>
    void AddDataMatrix(Matrix<double> data);
    void CalcFeatureSpace();
    /// <summary>
    /// The interface puts no range on dimension, so zero or negative values must be handled by
    /// implementations.
    /// </summary>
    Matrix<double> GetMostDiscriminantSubspace(int dimension);
    Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> vector, int dimension);
    void Reset();
  }
}
