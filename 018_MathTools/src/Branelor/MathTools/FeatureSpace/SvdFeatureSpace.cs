using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// Collects sample rows across calls and computes their SVD on demand; the result is cached
    /// until data is added or reset.
    /// </summary>
    public class SvdFeatureSpace : IFeatureSpace
    {
        private string shortDescription;
        private string descriptionAndParametrizationXml;

        private Matrix<double> data;
        private Svd<double> svd;

        #region Means of accessing some properties of the computed SVD, will return null
        // if no SVD has been computed
        public Vector<double> S
        {
            get
            {
                return svd?.S;
            }
        }

        public Matrix<double> W
        {
            get
            {
                return svd?.W;
            }
        }

        public Matrix<double> U
        {
            get
            {
                return svd?.U;
            }
        }

        public Matrix<double> VT
        {
            get
            {
                return svd?.VT;
            }
        }
        #endregion

        /// <summary>
        /// Default constructor, initializes the data matrix to null
        /// </summary>
        public SvdFeatureSpace()
        {
            this.data = null;
        }

        public string ShortDescription
        {
            get
            {
                return shortDescription;
            }
        }

        public string DescriptionAndParametrizationXml
        {
            get
            {
                return descriptionAndParametrizationXml;
            }
        }

        /// <summary>
        /// Adds the data: Understood as row sample vectors!
        /// </summary>
        /// <param name="data">Data matrix (rows: samples, columns: dimension of row vectors in column space)</param>
        public void AddDataMatrix(Matrix<double> data)
        {
            // Stack appends the new rows below the existing ones, so every batch must have the
            // same column count.
            this.data = this.data == null ? data : this.data.Stack(data);
            // The cached decomposition no longer matches the data.
            this.svd = null;
        }

        /// <summary>
        /// Calculates the most discriminant feature space.
        /// </summary>
        public void CalcFeatureSpace()
        {
            // Svd(true) also computes U and VT, which both projections need. Called before any
            // data is added, this dereferences null.
            svd = data.Svd(true);
        }

        /// <summary>
        /// Calculates the discriminant subspace by projecting the left singular vectors.
        /// </summary>
        /// <param name="dimension">Target dimension: How many of the highest singular values</param>
        /// <returns>Discriminant subspace</returns>
        public Matrix<double> GetMostDiscriminantSubspace(int dimension)
        {
            if (data == null)
            {
                throw new ArgumentNullException("No data provided to execute the SVD!");
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException("Number of subspace dimensions has to be at least 1!");
            }

            if (svd == null)
            {
                CalcFeatureSpace();
            }

            // There are min(rows, columns) singular values, so the requested dimension is capped.
            // Example: 100 samples of 3 columns asked for 5 give 3.
            int numberOfDimensions = Math.Min(dimension, svd.S.Count);

            // U's first k columns scaled by the k largest singular values give each sample's
            // coordinates in the leading subspace, one row per sample.
            var D = Matrix<double>.Build.DenseOfDiagonalArray(S.SubVector(0, numberOfDimensions).AsArray());

            return svd.U.SubMatrix(0, svd.U.RowCount, 0, numberOfDimensions).Multiply(D);
        }

        /// <summary>
        /// Calculates the discriminant subspace by projecting the right singular vectors.
        /// </summary>
        /// <param name="vector">Vector to be projected (column vector)</param>
        /// <param name="dimension">Target dimension: How many of the highest singular values</param>
        /// <returns>Discriminant subspace</returns>
        public Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> vector, int dimension)
        {
            if (data == null)
            {
                throw new ArgumentNullException("No data provided to execute the SVD!");
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException("Number of subspace dimensions has to be at least 1!");
            }

            if (svd == null)
            {
                CalcFeatureSpace();
            }

            int numberOfDimensions = Math.Min(dimension, svd.S.Count);

            // The first k rows of VT map a vector with one entry per data column to k coordinates.
            return svd.VT.SubMatrix(0, numberOfDimensions, 0, svd.VT.ColumnCount).Multiply(vector);
        }

        public void Reset()
        {
            this.data = null;
            this.svd = null;
        }
    }
}
