/*
 * Fits a one-dimensional mixture of one Exponential component and a given number of Normal
 * components. Component 0 is always the exponential and components 1 onward are the normals, which
 * the accessors rely on. Fit seeds the normals from k-means on the same data and runs expectation
 * maximization over all components with equal starting coefficients. It then replaces the mixture
 * with the fitted components and coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.Clustering
{
    internal class ExponentialGaussianMixtureModel
    {
        private readonly int numGaussians;
        private Mixture mixture;

        /// <summary>
        /// The cast relies on component 0 being the exponential.
        /// </summary>
        public Exponential ExponentialComponent => (Exponential)mixture.Components[0].Distribution;

        public double ExponentialCoefficient => mixture.Components[0].Coefficient;

        public IEnumerable<Normal> NormalComponents =>
             (numGaussians == 0) ? new List<Normal>() : mixture.Components.Skip(1).Select(x => (Normal)x.Distribution);

        public IEnumerable<double> NormalCoefficients =>
            (numGaussians == 0) ? new List<double>() : mixture.Components.Skip(1).Select(x => x.Coefficient);

        public int NumGaussians => numGaussians;

        public bool FixedSeed { get; set; }

        public ExponentialGaussianMixtureModel(int numGaussians)
        {
            this.numGaussians = numGaussians;

            mixture = new Mixture();
            // Every component starts with rate 1 or as a standard normal, with coefficient 1.
            mixture.Components.Add(new MixtureComponent(new Exponential(1.0), 1.0));

            for (var i = 0; i < numGaussians; i++)
                mixture.Components.Add(new MixtureComponent(new Normal(0.0, 1.0), 1.0));
        }

        public void Fit(Vector<double> observations)
        {
            InitializeGaussiansFromKMeans(observations);

            DenseVector coefficients = DenseVector.OfEnumerable(mixture.Components.Select(x => x.Coefficient));
            var pdf = new List<IContinuousDistribution>();
            pdf.Add(ExponentialComponent);
            pdf.AddRange(NormalComponents);

            // Compute overwrites the passed coefficients vector and component list in place, which
            // is why Fit reads the results back from em.
            var em = new ExpectationMaximization(coefficients, pdf);
            em.Compute(observations);

            mixture = new Mixture();
            for (var i = 0; i < em.Components.Count; i++)
                mixture.Components.Add(new MixtureComponent(em.Components[i], em.Coefficients[i]));
        }

        /// <summary>
        /// Sums log mixture densities over the observations; observations with zero density
        /// contribute nothing.
        /// </summary>
        public double LogLikelihood(Vector<double> observations)
        {
            return ExpectationMaximization.LogLikelihood(DenseVector.OfEnumerable(mixture.Coefficients),
                                                         mixture.Distributions,
                                                         observations);
        }

        private void InitializeGaussiansRandomly(double min, double max)
        {
            var rand = new Random();
            for (var i = 0; i < numGaussians; i++)
            {
                var gaussian = new Normal(rand.NextDouble() * (max - min) + min, 1.0);
                mixture.Components[i + 1] = new MixtureComponent(gaussian, 1.0);
            }
        }

        private void InitializeGaussiansFromKMeans(Vector<double> observations)
        {
            if (numGaussians == 0) return;
            var kmeans = new KMeans(numGaussians);
            // FixedSeed chooses the k-means++ variant seeded with 42, so repeated fits start
            // identically.
            kmeans.Seeding = FixedSeed ? ClusterCollection.enSeeding.KMeansPlusPlusFixed : ClusterCollection.enSeeding.KMeansPlusPlus;
            kmeans.PerformClustering(observations.ToList());

            for (var i = 0; i < numGaussians; i++)
            {
                var cov = kmeans.Clusters[i].CovarianceMatrix.At(0, 0);
                // The 1-D covariance is a variance, so its square root is the width; zero,
                // negative or NaN values fall back to 1. Example: variance 4 gives
                // Normal(centroid, 2).
                cov = (cov > 0) ? cov : 1.0;
                var gaussian = new Normal(kmeans.Clusters[i].Centroid[0], Math.Sqrt(cov));
                mixture.Components[i + 1] = new MixtureComponent(gaussian, 1.0);
            }
        }
    }
}
