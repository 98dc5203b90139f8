/*
 * Pairs each continuous distribution with a mixing coefficient and keeps the pairs in order.
 * Distributions and Coefficients are new lists built on each access, so index k in both refers to
 * component k.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;

namespace Branelor.MathTools.Clustering
{
    internal class MixtureComponent
    {
        public IContinuousDistribution Distribution { get; set; }

        public double Coefficient { get; set; }

        public MixtureComponent() { }

        public MixtureComponent(IContinuousDistribution distribution, double coefficient = 1.0)
        {
            Distribution = distribution;
            Coefficient = coefficient;
        }
    }

    internal class Mixture
    {
        public List<MixtureComponent> Components { get; set; }

        public List<IContinuousDistribution> Distributions => Components.Select(x => x.Distribution).ToList();

        public List<double> Coefficients => Components.Select(x => x.Coefficient).ToList();

        public Mixture()
        {
            Components = new List<MixtureComponent>();
        }

        public Mixture(IEnumerable<MixtureComponent> components)
        {
            // Copies the sequence into a new list; the component objects themselves are shared.
            Components = new List<MixtureComponent>(components);
        }
    }
}
