/*
 * Holds what an ICA run yields, namely the demixing matrix, its mixing counterpart and one
 * extracted signal per component, and declares the contract an ICA algorithm meets, including
 * convergence status and iteration count.
 */
namespace Branelor.MathTools.Analysis.ICA
{
    using System.Collections.Generic;
    using System.Threading;

    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;

    using MathTools.MathNetHelpers;
    
    public class ICAResult
    {
        public Matrix<double> DemixingMatrix { get; set; }

        public Matrix<double> MixingMatrix { get; set; }

        public List<Vector<double>> SourceSignal { get; set; }

        /// <summary>
        /// Yields 0 while SourceSignal is still null, instead of throwing.
        /// </summary>
        public int ComponentCount => this.SourceSignal?.Count ?? 0;
    }

    public interface IIcaAlgorithm
    {
        bool HasConverged { get; }
        int NumIterations { get; }

        ICAResult Process(Matrix<double> data,
            CancellationToken token,
            int components = -1,
            Matrix<double> initial = null);
    }
}
