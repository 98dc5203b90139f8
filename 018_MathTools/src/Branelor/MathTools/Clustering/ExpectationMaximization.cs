using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Fits mixture weights and components to 1D observations by expectation-maximization. Results
    /// are written back into the Coefficients vector and Components list passed in.
    /// </summary>
    internal class ExpectationMaximization
    {
        private double lastLogLikelihood;
        public Vector<double> Coefficients { get; }

        public List<IContinuousDistribution> Components { get; }

        public int MaxIterations { get; set; }

        public int Iterations { get; private set; }

        public bool HasConverged { get; private set; }

        public double Tolerance { get; set; }

        public Matrix<double> Responsibilities { get; private set; }

        public ExpectationMaximization(Vector<double> coefficients, List<IContinuousDistribution> components)
        {
            Coefficients = coefficients;
            Components = components;
            MaxIterations = 10000;
            Tolerance = 0.001;
        }

        public void Compute(Vector<double> observations)
        {
            var numSamples = observations.Count;

            // Rows are components and columns are observations.
            Responsibilities = DenseMatrix.Create(Components.Count, numSamples, 0.0);
            var pi = Vector<double>.Build.DenseOfVector(Coefficients);
            var pdf = Components.ToList();
            lastLogLikelihood = LogLikelihood(pi, pdf, observations);

            Iterations = 0;

            bool hasConverged;

            do
            {
                // estimate responsibilities (i.e. the probability that a component generated the observation i
                // (go over components first and then observations as assigninig the colum works a lot better than a row.
                for (var k = 0; k < Components.Count; k++)
                {
                    // Locals pin this pass's index and weight vector for the lambda.
                    var klocal = k;
                    var pilocal = pi;

                    var rks = observations.Map(x => pilocal[klocal] * pdf[klocal].Density(x));
                    Responsibilities.SetRow(k, rks);
                }

                // get the relative enrichment factor of each responsibility (that equals one for a given observation.
                var norms = Responsibilities.ColumnSums();

                // In the next step, I have to normalize all responsibilities to the calculated norms.
                // As MapIndexedInplace is multithreaded, it's better to define a multiplication matrix with with the calculated norm values (not dividing!) than inverting/dividing each value
                var multVec = DenseVector.Create(numSamples, 0.0);
                // A column with zero total density gets factor 0 instead of a division by zero,
                // leaving its responsibilities at zero.
                multVec.MapIndexedInplace((i, x) => (norms[i] != 0.0) ? 1.0 / norms[i] : 0.0);

                // Go over columns, multiply all entries in the column with the multVec entry dependent on the column i
                Responsibilities.MapIndexedInplace((r, c, x) => x * multVec[c]);

                // This is more or less pi.Transpose() * responsibilities, but a lot faster using matrix row sum.
                pi = Responsibilities.RowSums();

                // Fix possible infitite or NaN presented values (before division to make life easier)
                pi.Map(x => (double.IsInfinity(x) || double.IsNaN(x)) ? 0.0 : x, pi);

                for (var k = 0; k < Components.Count; k++)
                {
                    // A component with no responsibility keeps its previous distribution. Dividing
                    // by pi[k] makes the row's weights sum to one.
                    if (pi[k] != 0.0)
                    {
                        Responsibilities.SetRow(k, Responsibilities.Row(k).Divide(pi[k]));
                        pdf[k] = DistributionFit.Fit(pdf[k], observations, Responsibilities.Row(k));
                    }
                }

                var piSum = pi.Sum();
                // Turns summed responsibilities into mixing weights that sum to one; sums 30 and
                // 70 give 0.3 and 0.7.
                pi.Divide(piSum, pi);

                var logLikelihood = LogLikelihood(pi, pdf, observations);
                // The count is checked before the increment, so with MaxIterations 10000 the loop
                // stops after 10001 passes and HasConverged then reads false.
                hasConverged = CheckConvergence(logLikelihood, Iterations);

                lastLogLikelihood = logLikelihood;
                Iterations++;

            } while (!hasConverged);

            // As detecting convergence and iterations >= MaxIteration is in parallel, HasConverged only tells if EM has escaped the loop due log-likelihood or Iterations
            HasConverged = Iterations < MaxIterations;

            // SetValues writes into the caller's vector, so the fitted weights are visible to the
            // caller.
            Coefficients.SetValues(pi.ToArray());
            for (var i = 0; i < pdf.Count; i++)
                Components[i] = pdf[i];
        }

        private bool CheckConvergence(double logLikelihood, int iterations)
        {
            if (Tolerance > 0)
            {
                // Relative change test: with Tolerance 0.001 and a previous log-likelihood of
                // −5000, a change of at most 5 stops the loop.
                if (Math.Abs(lastLogLikelihood - logLikelihood) <= (Tolerance * Math.Abs(lastLogLikelihood)))
                    return true;
                if ((MaxIterations > 0) && (iterations >= MaxIterations))
                    return true;
            }
            else if (iterations >= MaxIterations)
                return true;

            // A NaN or infinite likelihood also ends the loop instead of iterating on broken
            // values.
            if (double.IsNaN(logLikelihood) || double.IsInfinity(logLikelihood))
                return true;

            return false;
        }

        public static double LogLikelihood(Vector<double> pi, List<IContinuousDistribution> pdf, Vector<double> observations)
        {
            double logLikelihood = 0;
            object syncObj = new object();

            // Each worker accumulates its own partial sum; only the final merge takes the lock.
            Parallel.For(0, observations.Count, () => 0.0, (i, status, partial) =>
            {
                double x = observations[i];

                double sum = 0.0;
                for (int k = 0; k < pi.Count; k++)
                {
                    sum += pi[k] * pdf[k].Density(x);
                }

                // Observations with zero mixture density are skipped instead of adding log(0).
                return (sum > 0.0) ? partial + Math.Log(sum) : partial;

            },
               partial =>
               {
                   lock (syncObj)
                       logLikelihood += partial;
               });

            return logLikelihood;
        }
    }
}
