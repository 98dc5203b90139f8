using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.NeuroTools.Sorting
{
    /// <summary>
    /// Sorts the spikes of one channel into units: the spikes collected first are projected onto their principal
    /// components and clustered (the number of units with the best CH index, up to the given number); the mean
    /// cutout of each unit is its template, and later spikes go to the unit with the nearest template.
    /// Unit 0 is the unit with the most spikes.
    /// </summary>
    public class ChannelSpikeSorter
    {
        /// <summary>
        /// Number of principal components the spikes are clustered on
        /// </summary>
        private const int ClusteringDimensions = 3;

        private readonly List<Spike> spikes = new List<Spike>();
        private readonly List<Vector<double>> templates = new List<Vector<double>>();
        private PrincipalComponentAnalysis principalComponentAnalysis;

        /// <summary>
        /// Number of spikes collected for sorting
        /// </summary>
        public int NumberOfSpikes => spikes.Count;

        public void AddSpike(Spike spike)
        {
            spikes.Add(spike);
        }

        /// <summary>
        /// Sorts the collected spikes into at most the given number of units (at least two).
        /// </summary>
        public void Sort(int numberOfUnits)
        {
            var cutouts = Matrix<double>.Build.Dense(spikes.Count, spikes[0].Cutout.Length, (r, c) => spikes[r].Cutout[c]);
            principalComponentAnalysis = PrincipalComponentAnalysis.FromCovarianceMatrix(cutouts.ColumnMeans(), cutouts.CovarianceMatrixAlongColumn());
            principalComponentAnalysis.Compute();

            var features = principalComponentAnalysis.Transform(cutouts, enCenteringMethod.PCAMean, Math.Min(ClusteringDimensions, cutouts.ColumnCount));
            var clustering = ClusterCountOptimization.FindOptimalClustering(numberOfUnits + 1, features);
            var assignment = clustering.Clusters.Nearest(features.Transpose());

            templates.Clear();
            foreach (var unit in Enumerable.Range(0, spikes.Count).GroupBy(i => assignment[i]).OrderByDescending(g => g.Count()).ThenBy(g => g.First()))
            {
                var template = Vector<double>.Build.Dense(cutouts.ColumnCount);
                foreach (var index in unit)
                {
                    template.Add(cutouts.Row(index), template);
                }

                templates.Add(template.Divide(unit.Count()));
            }
        }

        /// <summary>
        /// Gets the unit whose template is nearest to the spike.
        /// </summary>
        public int GetUnitByTemplateMatching(Spike spike)
        {
            var cutout = ToVector(spike);
            int unit = -1;
            double minDistance = double.MaxValue;
            for (int i = 0; i < templates.Count; i++)
            {
                double distance = (cutout - templates[i]).L2Norm();
                if (distance < minDistance)
                {
                    minDistance = distance;
                    unit = i;
                }
            }

            return unit;
        }

        /// <summary>
        /// Gets the coordinates of the spike on the first principal components of the sorted spikes.
        /// </summary>
        public double[] GetFeatureCoordinates(Spike spike, int dimensions)
        {
            var cutout = ToVector(spike).ToRowMatrix();
            return principalComponentAnalysis.Transform(cutout, enCenteringMethod.PCAMean, dimensions).Row(0).ToArray();
        }

        public void Reset()
        {
            spikes.Clear();
            templates.Clear();
            principalComponentAnalysis = null;
        }

        private static Vector<double> ToVector(Spike spike)
        {
            return Vector<double>.Build.Dense(spike.Cutout.Length, i => spike.Cutout[i]);
        }
    }
}
