/*
 * Extension methods for Math.NET double vectors and matrices that convert arrays, compute row and
 * column means, center and standardize data, build covariance matrices and whiten data. Centering
 * feeds the covariance methods, and the whitening methods build a covariance matrix, decompose it
 * with SvdHelper.Compute and scale its singular vectors by the inverse square roots of the
 * singular values. Methods named InPlace overwrite their argument, while the centering and
 * standardizing variants without that suffix work on a dense copy. Which axis holds the variables
 * differs between the Row and Column variants.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.MathTools.MathNetHelpers
{
    public static class MathNetExtensions
    {
        /// <summary>
        /// With createCopy false the returned vector is bound directly to the given array, so later
        /// writes to either one show in the other; true makes DenseOfArray copy the values first.
        /// </summary>
        public static Vector<double> ToVector(this double[] vector, bool createCopy = false)
        {
            if (createCopy)
            {
                return Vector<double>.Build.DenseOfArray(vector);
            }

            return Vector<double>.Build.Dense(vector);
        }

        /// <summary>
        /// Same copy-or-share choice as the double overload, for complex arrays.
        /// </summary>
        public static Vector<System.Numerics.Complex> ToVector(this System.Numerics.Complex[] vector, bool createCopy = false)
        {
            if (createCopy)
            {
                return Vector<System.Numerics.Complex>.Build.DenseOfArray(vector);
            }

            return Vector<System.Numerics.Complex>.Build.Dense(vector);
        }

        public static Matrix<double> ToMatrix(this double[,] matrix)
        {
            return Matrix<double>.Build.DenseOfArray(matrix);
        }

        /// <summary>
        /// Each row's sum is divided by the number of columns, so row [1, 2, 6] gives 3; the result
        /// has one entry per row.
        /// </summary>
        public static Vector<double> RowMeans(this Matrix<double> matrix)
        {
            return matrix.RowSums().Divide(matrix.ColumnCount);
        }

        public static Vector<double> ColumnMeans(this Matrix<double> matrix)
        {
            return matrix.ColumnSums().Divide(matrix.RowCount);
        }

        /// <summary>
        /// Works on a dense copy, leaving the argument untouched; CenterByRowInPlace does the same
        /// subtraction on the argument itself.
        /// </summary>
        public static Matrix<double> CenterByRow(this Matrix<double> matrix)
        {
            Matrix<double> centeredMatrix = Matrix<double>.Build.DenseOfMatrix(matrix);
            centeredMatrix.CenterByRowInPlace();

            return centeredMatrix;
        }

        public static void CenterByRowInPlace(this Matrix<double> matrix)
        {
            Vector<double> rowMeans = matrix.RowMeans();
            matrix.SubtractRowVectorInPlace(rowMeans);
        }

        public static Matrix<double> CenterByColumn(this Matrix<double> matrix)
        {
            Matrix<double> centeredMatrix = Matrix<double>.Build.DenseOfMatrix(matrix);
            centeredMatrix.CenterByColumnInPlace();

            return centeredMatrix;
        }

        public static void CenterByColumnInPlace(this Matrix<double> matrix)
        {
            Vector<double> colMeans = matrix.ColumnMeans();
            matrix.SubtractColumnVectorInPlace(colMeans);
        }

        /// <summary>
        /// Subtracts colVector[c] from every entry in column c and returns a new matrix, so
        /// colVector needs one entry per column, such as the column means.
        /// </summary>
        public static Matrix<double> SubtractColumnVector(this Matrix<double> matrix, Vector<double> colVector)
        {
            return matrix.MapIndexed((r, c, x) =>
                {
                    return x - colVector[c];
                }
            );
        }
 
        public static void SubtractColumnVectorInPlace(this Matrix<double> matrix, Vector<double> colVector)
        {
            matrix.MapIndexedInplace((r, c, x) =>
                {
                    return x - colVector[c];
                }
            );
        }

        /// <summary>
        /// Unlike the column version, entry r of rowVector is subtracted across all of row r, so
        /// rowVector needs one entry per row.
        /// </summary>
        public static void SubtractRowVectorInPlace(this Matrix<double> matrix, Vector<double> rowVector)
        {
            matrix.MapIndexedInplace((r, c, x) =>
                {
                    return x - rowVector[r];
                }
            );
        }

        /// <summary>
        /// MeanStandardDeviation gives the sample mean and standard deviation of each row; a
        /// constant row has deviation zero, so its entries become NaN.
        /// </summary>
        public static Matrix<double> StandardizeByRow(this Matrix<double> matrix)
        {
            Matrix<double> standardized = Matrix<double>.Build.DenseOfMatrix(matrix);
            for (int r = 0; r < standardized.RowCount; r++)
            {
                var meanStd = standardized.Row(r).MeanStandardDeviation();
                standardized.SetRow(r, standardized.Row(r).Map(x => (x - meanStd.Item1) / meanStd.Item2));
            }

            return standardized;
        }

        public static void StandardizeByRowInPlace(this Matrix<double> matrix)
        {
            for (int r = 0; r < matrix.RowCount; r++)
            {
                var meanStd = matrix.Row(r).MeanStandardDeviation();
                matrix.SetRow(r, matrix.Row(r).Map(x => (x - meanStd.Item1) / meanStd.Item2));
            }
        }

        public static Matrix<double> StandardizeByColumn(this Matrix<double> matrix)
        {
            Matrix<double> standardized = Matrix<double>.Build.DenseOfMatrix(matrix);
            for (int c = 0; c < standardized.ColumnCount; c++)
            {
                var meanStd = standardized.Column(c).MeanStandardDeviation();
                standardized.SetColumn(c, standardized.Column(c).Map(x => (x - meanStd.Item1) / meanStd.Item2));
            }

            return standardized;
        }

        public static void StandardizeByColumnInPlace(this Matrix<double> matrix)
        {
            for (int c = 0; c < matrix.ColumnCount; c++)
            {
                var meanStd = matrix.Column(c).MeanStandardDeviation();
                matrix.SetColumn(c, matrix.Column(c).Map(x => (x - meanStd.Item1) / meanStd.Item2));
            }
        }

        /// <summary>
        /// Copies each entry above the diagonal onto its mirror below, so the upper triangle wins:
        /// [[1, 2], [5, 3]] becomes [[1, 2], [2, 3]].
        /// </summary>
        public static void MakeSymmetricInPlace(this Matrix<double> matrix)
        {
            if (matrix.RowCount != matrix.ColumnCount)
            {
                throw new ArgumentException("Matrix has to be square!");
            }

            for (int r = 0; r < matrix.RowCount; r++)
            {
                for (int c = r + 1; c < matrix.RowCount; c++)
                {
                    matrix[c, r] = matrix[r, c];
                }
            }
        }

        /// <summary>
        /// Treats each row as a variable and each column as an observation; the library Covariance
        /// gives the sample covariance, and each pair is computed once and written to both halves.
        /// </summary>
        public static Matrix<double> CovarianceMatrixAlongRow(this Matrix<double> matrix)
        {
            Matrix<double> covarianceMatrix = Matrix<double>.Build.Dense(matrix.RowCount, matrix.RowCount);

            for (int r1 = 0; r1 < matrix.RowCount; r1++)
            {
                for (int r2 = r1; r2 < matrix.RowCount; r2++)
                {
                    covarianceMatrix[r1, r2] = matrix.Row(r1).Covariance(matrix.Row(r2));
                    covarianceMatrix[r2, r1] = covarianceMatrix[r1, r2];
                }
            }

            return covarianceMatrix;
        }

        /// <summary>
        /// The caller's means are used as given; the centered product A·Aᵀ is divided by
        /// ColumnCount − 1, and MakeSymmetricInPlace then forces exact symmetry of the
        /// floating-point result.
        /// </summary>
        public static Matrix<double> CovarianceMatrixAlongRow(this Matrix<double> matrix, Vector<double> rowMeans)
        {
            Matrix<double> centered = Matrix<double>.Build.DenseOfMatrix(matrix);
            centered.SubtractRowVectorInPlace(rowMeans);

            Matrix<double> covarianceMatrix = centered.TransposeAndMultiply(centered).Divide(centered.ColumnCount - 1);
            covarianceMatrix.MakeSymmetricInPlace();

            return covarianceMatrix;
        }

        /// <summary>
        /// Columns are the variables here and rows the observations, giving a ColumnCount by
        /// ColumnCount result.
        /// </summary>
        public static Matrix<double> CovarianceMatrixAlongColumn(this Matrix<double> matrix)
        {
            Matrix<double> covarianceMatrix = Matrix<double>.Build.Dense(matrix.ColumnCount, matrix.ColumnCount);

            for (int c1 = 0; c1 < matrix.ColumnCount; c1++)
            {
                for (int c2 = c1; c2 < matrix.ColumnCount; c2++)
                {
                    covarianceMatrix[c1, c2] = matrix.Column(c1).Covariance(matrix.Column(c2));
                    covarianceMatrix[c2, c1] = covarianceMatrix[c1, c2];
                }
            }

            return covarianceMatrix;
        }

        public static Matrix<double> CovarianceMatrixAlongColumn(this Matrix<double> matrix, Vector<double> colMeans)
        {
            Matrix<double> centered = Matrix<double>.Build.DenseOfMatrix(matrix);
            centered.SubtractColumnVectorInPlace(colMeans);

            Matrix<double> covarianceMatrix = centered.TransposeThisAndMultiply(centered).Divide(centered.RowCount - 1);
            covarianceMatrix.MakeSymmetricInPlace();

            return covarianceMatrix;
        }

        /// <summary>
        /// Mutates the argument: its columns stay centered after the call, and WhiteningAlongColumn
        /// multiplies that same centered matrix afterwards.
        /// </summary>
        public static Matrix<double> CovarianceMatrixAlongColumnInPlace(this Matrix<double> matrix)
        {
            matrix.CenterByColumnInPlace();
            Matrix<double> covarianceMatrix = matrix.TransposeThisAndMultiply(matrix).Divide(matrix.RowCount - 1);
            covarianceMatrix.MakeSymmetricInPlace();

            return covarianceMatrix;
        }

        public static Matrix<double> CovarianceMatrixAlongColumnInPlace(this Matrix<double> matrix, Vector<double> colMeans)
        {
            matrix.SubtractColumnVectorInPlace(colMeans);
            Matrix<double> covarianceMatrix = matrix.TransposeThisAndMultiply(matrix);
            // Divide writes its result back into covarianceMatrix itself, so no second matrix is
            // allocated.
            covarianceMatrix.Divide(matrix.RowCount - 1, covarianceMatrix);
            covarianceMatrix.MakeSymmetricInPlace();

            return covarianceMatrix;
        }

        /// <summary>
        /// Rows are the variables, so the transposed product diag(1/√s)·uᵀ multiplies from the
        /// left. Singular values 4 and 9 give scale factors 1/2 and 1/3; a zero singular value
        /// gives an infinite factor.
        /// </summary>
        public static Matrix<double> WhiteningAlongRow(this Matrix<double> matrix, out Matrix<double> whiteningMatrix)
        {
            Matrix<double> u;
            Vector<double> s;
            // SvdHelper.Compute decomposes a clone, so the covariance matrix passed in is not
            // overwritten.
            SvdHelper.Compute(matrix.CovarianceMatrixAlongRow(), out u, out s);
            var whiteFac = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(s.Count, s.Count);
            whiteFac.SetDiagonal(s.Select(x => 1 / Math.Sqrt(x)).ToArray());

            whiteningMatrix = u.Multiply(whiteFac).Transpose();
            return whiteningMatrix.Multiply(matrix);
        }

        /// <summary>
        /// Columns are the variables, so the whitening matrix u·diag(1/√s) multiplies from the
        /// right. With centerInPlace true the argument is centered in place first and that centered
        /// data is projected; with false the argument is left unchanged and projected as given.
        /// </summary>
        public static Matrix<double> WhiteningAlongColumn(this Matrix<double> matrix, out Matrix<double> whiteningMatrix, bool centerInPlace = true)
        {
            Matrix<double> covariance;
            if (centerInPlace)
            {
                covariance = matrix.CovarianceMatrixAlongColumnInPlace();
            }
            else
            {
                covariance = matrix.CovarianceMatrixAlongColumn();
            }

            Matrix<double> u;
            Vector<double> s;
            SvdHelper.Compute(covariance, out u, out s);
            var whiteFac = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(s.Count, s.Count);
            whiteFac.SetDiagonal(s.Select(x => 1 / Math.Sqrt(x)).ToArray());

            whiteningMatrix = u.Multiply(whiteFac);
            return matrix.Multiply(whiteningMatrix);
        }
    }
}
