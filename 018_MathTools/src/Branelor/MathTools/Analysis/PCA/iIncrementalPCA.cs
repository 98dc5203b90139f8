/*
 * Extends the PCA contract with batch methods that take a column count and successive data
 * matrices, plus a Transform overload that writes into a caller-supplied output matrix.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public interface IIncrementalPCA : IPrincipalComponentAnalysis
  {
    void BeginBatch(int dataColumns);

    void EndBatch();

    void ComputeNextBatch(Matrix<double> data);

    void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1);
  }
}
