using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Providers.LinearAlgebra;

namespace Branelor.MathTools.MathNetHelpers
{
    internal static class SvdHelper
    {
        public static void Compute(Matrix<double> matrix, out Matrix<double> u, out Vector<double> s)
        {
            // DenseSvd will overwrite the input matrix, therefore create a copy and use this one
            // for SVD computation
            Matrix<double> svdMatrix = matrix.Clone();

            // Preallocate the correct sizes here, we use Svd computation in provider directly.
            u = new DenseMatrix(matrix.RowCount);
            // One singular value per min(rows, columns); U is preallocated as a square
            // rows-by-rows matrix.
            s = new DenseVector(System.Math.Min(svdMatrix.RowCount, svdMatrix.ColumnCount));

            // MathNet.Numerics just provides one entry for data, which might result in
            // exceptions if two subsequent SVD computations are executed.
            lock (svdLock)
            {
                // VT is written by the provider but not returned; only U and S leave this method.
                var vT = new DenseMatrix(matrix.ColumnCount);
                // The casts require dense storage, so a non-dense input fails here.
                LinearAlgebraControl.Provider.SingularValueDecomposition(
                    true,
                    ((DenseMatrix)svdMatrix).Values,
                    svdMatrix.RowCount,
                    svdMatrix.ColumnCount,
                    ((DenseVector)s).Values,
                    ((DenseMatrix)u).Values,
                    vT.Values);
            }
        }

        /// <summary>
        /// Static, so every caller in the process shares one lock.
        /// </summary>
        private static object svdLock = new object();
    }
}
