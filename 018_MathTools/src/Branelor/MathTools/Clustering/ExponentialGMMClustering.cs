/*
 * Clusters 1D values by fitting mixtures of one exponential background plus zero to MaxClusters-1
 * Gaussians, repeating each fit NumRepetitions times and keeping the fit with the lowest BIC.
 * Values are first reflected so the maximum becomes zero. The winning model labels each value with
 * the component of highest weighted density, 0 for the exponential and i+1 for Gaussian i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.Clustering
{
    public class ExponentialGMMClustering : I1DClustering
    {
        public int MaxClusters { get; set; }

        public int NumRepetitions { get; set; }

        public bool FixedSeed { get; set; }

        public ExponentialGMMClustering()
        {
            MaxClusters = 5;
            NumRepetitions = 5;
        }

        public List<int> PerformClustering(List<double> values)
        {
            // http://www.stanford.edu/class/ee378b/papers/yeung-colonies.pdf

            var lowestBIC = double.MaxValue;
            // Stays empty if no BIC falls below double.MaxValue, for example when MaxClusters or
            // NumRepetitions is zero.
            var clusters = new List<int>();

            var amplitudes = ConvertToFeatures(values);

            // Iterate over number of gaussians + 1 for exponential background
            for (var numGaussians = 0; numGaussians < MaxClusters; numGaussians++)
            {
                for (var ntries = 0; ntries < NumRepetitions; ntries++)
                {
                    var e1Gm = new ExponentialGaussianMixtureModel(numGaussians) { FixedSeed = this.FixedSeed };
                    e1Gm.Fit(amplitudes);

                    // The component count includes the exponential, and there is one feature
                    // because the data are 1D.
                    var bic = BIC(numGaussians + 1, 1, values.Count, e1Gm.LogLikelihood(amplitudes));
                    if (bic < lowestBIC)
                    {
                        clusters = AssignToClusters(e1Gm, amplitudes);
                        lowestBIC = bic;
                    }
                }
            }
            return clusters;
        }

        private static Vector<double> ConvertToFeatures(List<double> amplitudes)
        {
            var densAmp = DenseVector.OfEnumerable(amplitudes);
            var maxFeat = densAmp.Max();
            // Map writes back into densAmp, so values 3, 5, 1 become 2, 0, 4, which are all
            // non-negative.
            densAmp.Map(x => -(x - maxFeat), densAmp);
            return densAmp;
        }

        private double BIC(int numClusters, int numFeatures, int numSamples, double logLikelihood)
        {
            // Each cluster adds f(f+1)/2 variances, f means and one weight, minus one because the
            // weights sum to one. With f=1 and 3 clusters that gives 3*3-1 = 8 parameters, scaled
            // by ln n.
            return ((numClusters) * ((numFeatures * (numFeatures + 1)) / 2.0 + numFeatures + 1) - 1) * Math.Log(numSamples) - 2.0 * logLikelihood;
        }

        private List<int> AssignToClusters(ExponentialGaussianMixtureModel model, Vector<double> features)
        {
            var assignments = new List<int>();
            var exp = model.ExponentialComponent;
            var norms = model.NormalComponents.ToList();
            var normCoefficients = model.NormalCoefficients.ToList();

            foreach (var feature in features)
            {
                var maxIndex = 0;
                var maxVal = model.ExponentialCoefficient * exp.Density(feature);
                for (var i = 0; i < norms.Count; i++)
                {
                    var testVal = normCoefficients[i] * norms[i].Density(feature);
                    if (testVal > maxVal)
                    {
                        maxVal = testVal;
                        // The index is shifted by one to reserve 0 for the exponential, and the
                        // strict comparison means ties keep the earlier component.
                        maxIndex = i + 1;
                    }
                }
                assignments.Add(maxIndex);
            }
            return assignments;
        }
    }
}
