/*
 * Declares the PCA contract: settable eigenvalues and component matrix, and a Transform that takes
 * a matrix, a centering choice and an optional component count.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public interface IPrincipalComponentAnalysis
  {
    Vector<double> Eigenvalues
    {
      get;
      set;
    }

    Matrix<double> ComponentMatrix
    {
      get;
      set;
    }

    Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1);
  }
}
