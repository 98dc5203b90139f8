namespace Branelor.MathTools.Analysis.PCA
{

    using Branelor.MathTools.MathNetHelpers;

    using MathNet.Numerics;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Factorization;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Principal Component Analysis
    /// </summary>
    public class PrincipalComponentAnalysis : IPrincipalComponentAnalysis
    {
        #region Properties

        public Vector<double> ColumnMeans { get; set; }

        /// <summary>
        /// Gets or sets the covariance matrix.
        /// Provide the covariance matrix using this property.
        /// </summary>
        public Matrix<double> CovarianceMatrix { get; set; }

        /// <summary>
        /// Gets the proportions of each component.
        /// <seealso cref="PrincipalComponent.Proportion"/>
        /// </summary>
        public Vector<double> ComponentProportions { get; set; }

        /// <summary>
        /// Gets the cumulative proportions of each component.
        /// <seealso cref="PrincipalComponent.CumulativeProportion"/>
        /// </summary>
        public Vector<double> CumulativeProportions { get; set; }

        public Vector<double> Eigenvalues { get; set; }

        /// <summary>
        /// Gets or sets the component matrix.
        /// If the analysis was correctly computed, a valid square
        /// matrix with the same size as the covariance matrix will
        /// be returned. Each column constitutes one eigenvector.
        /// </summary>
        public Matrix<double> ComponentMatrix { get; set; }

        /// <summary>
        /// Principal components, sorted by their eigenvalues.
        /// </summary>
        public PrincipalComponentCollection ComponentCollection { get; set; }

        #endregion

        public static PrincipalComponentAnalysis FromCovarianceMatrix(Vector<double> mean, Matrix<double> cov)
        {
            return new PrincipalComponentAnalysis
            {
                ColumnMeans = mean,
                CovarianceMatrix = cov
            };
        }

        /// <summary>
        /// Fills Eigenvalues, ComponentMatrix, the proportions and ComponentCollection from
        /// CovarianceMatrix, which must be set first.
        /// </summary>
        public void Compute()
        {
            // Eigenvalue Decomposition

            var evd = CovarianceMatrix.Evd(Symmetricity.Symmetric);
            var realEigenValues = new List<double>();
            var realEigenVectors = new List<Vector<double>>();
            for (int i = 0; i < evd.EigenValues.Count; i++)
            {
                // Eigenvalues with a nonzero imaginary part are dropped, and so is their
                // eigenvector column.
                if (evd.EigenValues[i].IsReal())
                {
                    realEigenValues.Add(evd.EigenValues[i].Real);
                    realEigenVectors.Add(evd.EigenVectors.Column(i));
                }
            }

            // Holds the indices of realEigenValues in ascending order of value. For values [2, 5,
            // 1] this gives [2, 0, 1].
            var sortedRealValues = realEigenValues
                .Select((x, i) => new KeyValuePair<double, int>(x, i))
                .OrderBy(x => x.Key)
                .Select(x => x.Value)
                .ToList();

            this.Eigenvalues = Vector<double>.Build.Dense(realEigenVectors.Count);
            this.ComponentMatrix = Matrix<double>.Build.Dense(
                evd.EigenVectors.RowCount,
                realEigenVectors.Count);

            // now sort out the EigenValues and EigenVectors in the correct order
            for (int i = 0; i < sortedRealValues.Count; i++)
            {
                // Reading the ascending index list from its end stores the values in descending
                // order. For [2, 5, 1] the result is 5, 2, 1, so column 0 is the largest
                // component.
                this.Eigenvalues[i] = realEigenValues[sortedRealValues[realEigenValues.Count - i - 1]];
                this.ComponentMatrix.SetColumn(
                    i,
                    realEigenVectors[sortedRealValues[evd.EigenValues.Count - i - 1]]);
            }

            // Runs after sorting, so the proportions and the component indices follow the
            // descending order.
            this.CreateComponents();
        }

        /// <summary>
        /// Creates the principal component collection from the results
        /// of the principal component analysis.
        /// </summary>
        private void CreateComponents()
        {
            int components = this.Eigenvalues.Count;

            this.ComponentProportions = Vector<double>.Build.Dense(components);
            this.CumulativeProportions = Vector<double>.Build.Dense(components);

            double sumOfEigenvalues = this.Eigenvalues.Sum();

            // A zero sum gives all proportions as zero rather than dividing by zero.
            double sinv = sumOfEigenvalues == 0 ? 0 : 1.0 / sumOfEigenvalues;

            for (int i = 0; i < components; i++)
            {
                this.ComponentProportions[i] = this.Eigenvalues[i] * sinv;
            }

            // With eigenvalues [3, 1], the proportions are 0.75 and 0.25 and the cumulative values
            // are 0.75 and 1.0.
            this.CumulativeProportions[0] = this.ComponentProportions[0];

            for (int i = 1; i < components; i++)
            {
                this.CumulativeProportions[i] = this.CumulativeProportions[i - 1] + this.ComponentProportions[i];
            }

            // Create list
            var list = new PrincipalComponent[components];

            for (int i = 0; i < list.Length; i++)
            {
                list[i] = new PrincipalComponent(this, i);
            }

            this.ComponentCollection = new PrincipalComponentCollection(list);
        }

        /// <summary>
        /// Projects a source matrix onto the principal components.
        /// </summary>
        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
        {
            // PCAMean subtracts the means stored with this analysis, while SampleMean uses the
            // means of the matrix passed in.
            Matrix<double> centered = PerformCentering(matrix, centering, this.ColumnMeans);

            // -1 means keep all
            if (components == -1)
            {
                return centered.Multiply(this.ComponentMatrix);
            }

            // Takes the first 'components' columns, which are the ones with the largest
            // eigenvalues.
            return centered.Multiply(this.ComponentMatrix.SubMatrix(0, this.ComponentMatrix.RowCount, 0, components));
        }

        public static Matrix<double> PerformCentering(Matrix<double> matrix, enCenteringMethod centering, Vector<double> colMeans)
        {
            Matrix<double> centered;
            switch (centering)
            {
                case enCenteringMethod.None:
                    // The None case returns the caller's instance, and so do both InPlace cases,
                    // so those three alias the input.
                    centered = matrix;
                    break;

                case enCenteringMethod.SampleMean:
                    centered = matrix.CenterByColumn();
                    break;

                case enCenteringMethod.SampleMeanInPlace:
                    matrix.CenterByColumnInPlace();
                    centered = matrix;
                    break;

                case enCenteringMethod.PCAMean:
                    centered = matrix.SubtractColumnVector(colMeans);
                    break;

                case enCenteringMethod.PCAMeanInPlace:
                    matrix.SubtractColumnVectorInPlace(colMeans);
                    centered = matrix;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(centering), centering, null);
            }

            return centered;
        }

        public Matrix<double> Revert(Matrix<double> matrix, int components = -1)
        {
            Matrix<double> originalData;

            if (components == -1)
            {
                // The input must have as many columns as components used. The result has one
                // column per ComponentMatrix row.
                originalData = matrix.TransposeAndMultiply(this.ComponentMatrix);
            }
            else
            {
                originalData = matrix.TransposeAndMultiply(this.ComponentMatrix.SubMatrix(0, this.ComponentMatrix.RowCount, 0, components));
            }

            // Add the column means back
            for (int i = 0; i < originalData.ColumnCount; i++)
            {
                // ColumnMeans is indexed per output column, so its length must equal the
                // ComponentMatrix row count.
                originalData.SetColumn(i, originalData.Column(i).Add(this.ColumnMeans[i]));
            }

            return originalData;
        }
    }

    [Serializable]
    public class PrincipalComponent
    {
        /// <summary>
        /// A component stores only its index and reads every value from the analysis when asked.
        /// After a later Compute it therefore reports the new results.
        /// </summary>
        internal PrincipalComponent(PrincipalComponentAnalysis analysis, int index)
        {
            this.index = index;
            this.principalComponentAnalysis = analysis;
        }

        #region Members and Properties

        private readonly int index;
        /// <summary>
        /// The analysis link is not serialized, so a deserialized component keeps only its index.
        /// </summary>
        [NonSerialized]
        private readonly PrincipalComponentAnalysis principalComponentAnalysis;

        public int Index => this.index;

        public PrincipalComponentAnalysis Analysis => this.principalComponentAnalysis;

        /// <summary>
        /// Gets the proportion of the variability of the data
        /// contained by this principal component.
        /// </summary>
        public double Proportion => this.principalComponentAnalysis.ComponentProportions[this.index];

        /// <summary>
        /// Gets the cumulative proportion of the variability of the data
        /// contained by this component and the previous ones.
        /// </summary>
        public double CumulativeProportion => this.principalComponentAnalysis.CumulativeProportions[this.index];

        /// <summary>
        /// Gets the Eigenvalue corresponding to this principal component.
        /// </summary>
        public double Eigenvalue => this.principalComponentAnalysis.Eigenvalues[this.index];

        /// <summary>
        /// Gets the Eigenvector corresponding to this principal component.
        /// </summary>
        public double[] Eigenvector => this.principalComponentAnalysis.ComponentMatrix.Column(this.index).ToArray();
        #endregion
    }

    [Serializable]
    public class PrincipalComponentCollection : ReadOnlyCollection<PrincipalComponent>
    {
        internal PrincipalComponentCollection(PrincipalComponent[] components)
            : base(components)
        {
        }
    }
}
