/*
 * Refits a Normal or Exponential distribution to observations by moments, optionally weighting
 * each observation, and keeps the source distribution's random source. The EM loop calls Fit with
 * each component's responsibility row as weights. Any other distribution type throws
 * ArgumentException.
 */
using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.MathTools.Clustering
{
    internal static class DistributionFit
    {
        public static IContinuousDistribution Fit(IContinuousDistribution distribution,
                                                  Vector<double> observations,
                                                  Vector<double> weights = null)
        {
            var normal = distribution as Normal;
            if (normal != null)
                return Fit(normal, observations, weights);
            if (distribution is Exponential)
                return Fit((Exponential)distribution, observations, weights);
            throw new ArgumentException("Distribution type is not supported for fitting!");
        }

        private static IContinuousDistribution Fit(Exponential dist, Vector<double> observations, Vector<double> weights = null)
        {
            double lambda;
            // Rate is the reciprocal of the mean: mean 0.5 gives lambda 2.
            if (weights == null)
                lambda = 1.0 / observations.Mean();
            else
                lambda = 1.0 / observations.WeightedMean(weights);

            return new Exponential(lambda, dist.RandomSource);
        }

        private static IContinuousDistribution Fit(Normal dist, Vector<double> observations, Vector<double> weights = null)
        {
            double mu;
            double std;
            if (weights == null)
            {
                mu = observations.Mean();
                std = observations.StandardDeviation();
            }
            else
            {
                mu = observations.WeightedMean(weights);
                std = Math.Sqrt(observations.WeightedVariance(weights, mu));
            }
            // A NaN deviation falls back to unit width rather than failing; constructor errors are
            // swallowed and return null.
            if (Double.IsNaN(std))
                return new Normal(mu, 1.0, dist.RandomSource);
            IContinuousDistribution result = null;
            try
            {
                result = new Normal(mu, std, dist.RandomSource);
            }
            catch (Exception)
            { }
            return result;
        }

        private static double WeightedMean(this Vector<double> observations, Vector<double> weights)
        {
            // Weights need not sum to one: values 1, 3 with weights 1, 3 give 10/4 = 2.5.
            return observations.DotProduct(weights) / weights.Sum();
        }

        private static double WeightedVariance(this Vector<double> observations, Vector<double> weights, double weightedMean)
        {
            var sum = 0.0;
            var sum2 = 0.0;
            var sum3 = 0.0;
            for (var i = 0; i < observations.Count; i++)
            {
                var diff = observations[i] - weightedMean;
                var weight = weights[i];
                var x = weight * (diff * diff);
                sum += x;
                sum3 += weight;
                sum2 += weight * weight;
            }

            // Unbiased weighted variance V1/(V1²−V2)·Σw·d², where sum3 is V1 and sum2 is V2; with
            // n unit weights it reduces to Σd²/(n−1). With only one nonzero weight the denominator
            // is zero.
            return sum3 / (sum3 * sum3 - sum2) * sum;

        }
    }
}
