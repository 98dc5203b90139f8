/*
 * Represents one logical matrix as a vertical stack of MathNet blocks that share a column count,
 * so rows can be added block by block without copying earlier data. Append fixes the width on the
 * first call and keeps RowCount as the running total. Every row-indexed read or write walks the
 * block list, subtracting each block's height until the global row falls inside one block. The
 * private Do* helpers apply one MathNet operation to each block and write into the block at the
 * same position in a result TallMatrix, so a result must share the source's block layout. Column
 * statistics combine per-block sums, and the covariance and whitening routines build on those
 * totals to center the data, accumulate a column-by-column covariance and map the data into
 * whitened coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Branelor.MathTools.MathNetHelpers {
    /// <summary>
    /// Holds its data only as the ordered block list and never builds one contiguous matrix, so
    /// global row r in block k is r minus the heights of blocks 0 to k-1.
    /// </summary>
    public class TallMatrix {
        /// <summary>
        /// Blocks in stacking order; Append is the only method here that adds to it, and it forces
        /// every block to share ColumnCount.
        /// </summary>
        private List<Matrix<double>> matrices;
        /// <summary>
        /// Zero until the first Append, which adopts that block's width; every block appended
        /// afterwards must match it.
        /// </summary>
        public int ColumnCount { get; private set; }
        /// <summary>
        /// Sum of the row counts of all appended blocks, kept up to date by Append.
        /// </summary>
        public int RowCount { get; private set; }
        public TallMatrix() {
            matrices = new List<Matrix<double>>();
            ColumnCount = 0;
            RowCount = 0;
        }
        /// <summary>
        /// Hands out the live list, not a copy, so the Do* helpers can reach another instance's
        /// blocks; adding to this list directly would leave RowCount and ColumnCount stale.
        /// </summary>
        internal List<Matrix<double>> GetMatrices() {
            return matrices;
        }
        public Vector<double> Row(int index) {
            if(index >= RowCount || index < 0) {
                throw new ArgumentException("Row index must be non-negative and smaller than RowCount");
            }
            // Running offset of rows in earlier blocks. Example: blocks of 3 and 2 rows with index
            // 3: the first block covers 0..2, so rows becomes 3; then 3+2 > 3 selects the second
            // block and returns its row 0.
            int rows = 0;
            foreach(Matrix<double> m in matrices) {
                if(rows + m.RowCount > index) {
                    return m.Row(index - rows);
                }
                rows += m.RowCount;
            }
            return null;
        }
        /// <summary>
        /// Concatenates each block's slice of the column in stacking order, so the vector has
        /// RowCount entries in global row order.
        /// </summary>
        public Vector<double> Column(int index) {
            if(index >= ColumnCount || index < 0) {
                throw new ArgumentException("Column index must be non-negative and smaller than ColumnCount");
            }
            return DenseVector.OfEnumerable(matrices.SelectMany(x => x.Column(index).AsArray()));
        }
        /// <summary>
        /// Checks both indices against the stacked totals before delegating to At, which only
        /// locates the block and leaves the column check to the block's own indexer.
        /// </summary>
        public double this[int row, int column] {
            get {
                if(row >= RowCount || row < 0) {
                    throw new ArgumentException("Row index must be non-negative and smaller than RowCount");
                }
                if(column >= ColumnCount || column < 0) {
                    throw new ArgumentException("Column index must be non-negative and smaller than ColumnCount");
                }
                return At(row, column);
            }
            set {
                if(row >= RowCount || row < 0) {
                    throw new ArgumentException("Row index must be non-negative and smaller than RowCount");
                }
                if(column >= ColumnCount || column < 0) {
                    throw new ArgumentException("Column index must be non-negative and smaller than ColumnCount");
                }
                At(row, column, value);
            }
        }
        /// <summary>
        /// Unchecked read using the same running-offset search as Row; a row at or past RowCount
        /// falls through every block and reaches the throw.
        /// </summary>
        public double At(int row, int column) {
            int rows = 0;
            foreach(Matrix<double> m in matrices) {
                if(rows + m.RowCount > row) {
                    return m[row - rows, column];
                }
                rows += m.RowCount;
            }
            throw new ArgumentException("Error retrieving matrix element");
        }
        /// <summary>
        /// Unchecked write; a row at or past RowCount matches no block, so the method returns
        /// without changing anything. Use the indexer when that case should raise an error.
        /// </summary>
        public void At(int row, int column, double value) {
            int rows = 0;
            foreach(Matrix<double> m in matrices) {
                if(rows + m.RowCount > row) {
                    // Writes into the stored block itself, so the change is visible to any caller
                    // still holding that block.
                    m[row - rows, column] = value;
                    return;
                }
                rows += m.RowCount;
            }
        }
        /// <summary>
        /// The block is stored by reference, not copied, so later in-place work here (centering, At
        /// writes) changes the caller's matrix as well.
        /// </summary>
        public void Append(Matrix<double> matrix) {
            // An empty stack takes its width from the first block; a zero-column first block
            // leaves ColumnCount at 0, so the next block sets it again.
            if(ColumnCount == 0) {
                ColumnCount = matrix.ColumnCount;
            }
            if(matrix.ColumnCount != ColumnCount) {
                throw new ArgumentException("Column count of appended matrix must match the column count of the tall matrix!");
            }
            matrices.Add(matrix);
            this.RowCount += matrix.RowCount;
        }
        /// <summary>
        /// Pattern shared by the Do* helpers below: the loop runs over result's blocks and pairs
        /// block i of this instance with block i of result. Both must therefore have the same block
        /// count and the same block heights, which is what HasCorrectDimensions compares.
        /// </summary>
        private void DoNegate(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Negate(resultMatrices[i]);
            }
        }
        /// <summary>
        /// Compares the totals first, then the block count, then each block's height; per-block
        /// widths need no check because Append makes every block of one instance share ColumnCount.
        /// </summary>
        private bool HasCorrectDimensions(TallMatrix result) {
            if(result.ColumnCount != ColumnCount || result.RowCount != RowCount) {
                return false;
            }
            var resultMatrices = result.GetMatrices();
            if(resultMatrices.Count != matrices.Count) {
                return false;
            }
            for(int i = 0; i < resultMatrices.Count; i++) {
                if(matrices[i].RowCount != resultMatrices[i].RowCount) {
                    return false;
                }
            }
            return true;
        }
        private void DoAdd(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Add(scalar, resultMatrices[i]);
            }
        }
        /// <summary>
        /// The same other matrix is added to every block, so it must have each block's shape; this
        /// only works when all blocks have equal heights.
        /// </summary>
        private void DoAdd(Matrix<double> other, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Add(other, resultMatrices[i]);
            }
        }
        private void DoSubtract(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Subtract(scalar, resultMatrices[i]);
            }
        }
        private void DoSubtract(Matrix<double> other, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Subtract(other, resultMatrices[i]);
            }
        }
        private void DoMultiply(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Multiply(scalar, resultMatrices[i]);
            }
        }
        /// <summary>
        /// Right-multiplies each block by the same matrix, so each result block must be that
        /// block's height by other.ColumnCount; the public Multiply allocates these blocks instead.
        /// </summary>
        private void DoMultiply(Matrix<double> other, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Multiply(other, resultMatrices[i]);
            }
        }
        /// <summary>
        /// Multiplies each block by the transpose of other, so other.ColumnCount must equal
        /// ColumnCount and each result block gets other.RowCount columns.
        /// </summary>
        private void DoTransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].TransposeAndMultiply(other, resultMatrices[i]);
            }
        }
        private void DoConjugateTransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].ConjugateTransposeAndMultiply(other, resultMatrices[i]);
            }
        }
        /// <summary>
        /// Computes this instance transposed times other without stacking either operand: for two
        /// matrices split by rows the same way, A^T B equals the sum of the per-block products
        /// A_i^T B_i. Example: both split into 3 and 2 rows gives A_0^T B_0 + A_1^T B_1.
        /// </summary>
        private void DoTransposeThisAndMultiply(TallMatrix other, Matrix<double> result) {
            if(result.RowCount != ColumnCount || result.ColumnCount != other.ColumnCount) {
                throw new ArgumentException("Dimensions of result matrix do not fit");
            }
            var otherMatrices = other.GetMatrices();
            // Zeroing result first lets the loop accumulate into it; without this, the matrix's
            // previous contents would be added to the sum.
            result.Clear();
            for(int i = 0; i < otherMatrices.Count; i++) {
                // The loop runs over other's blocks but indexes this instance's list with the same
                // i, so both need the same block count. Each per-block product is a new
                // ColumnCount by other.ColumnCount matrix added into result in place.
                result.Add(matrices[i].TransposeThisAndMultiply(otherMatrices[i]), result);
            }
        }
        /// <summary>
        /// The plain forms use the scalar as divisor; the ByThis forms use it as dividend. For
        /// example, DivideByThis with 6 on an entry of 3 gives 2.
        /// </summary>
        private void DoDivide(double divisor, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Divide(divisor, resultMatrices[i]);
            }
        }
        private void DoDivideByThis(double dividend, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].DivideByThis(dividend, resultMatrices[i]);
            }
        }
        /// <summary>
        /// In MathNet, Modulus takes the sign of the divisor, while Remainder takes the sign of the
        /// dividend, like the C# % operator.
        /// </summary>
        private void DoModulus(double divisor, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Modulus(divisor, resultMatrices[i]);
            }
        }
        private void DoModulusByThis(double dividend, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].ModulusByThis(dividend, resultMatrices[i]);
            }
        }
        private void DoRemainder(double divisor, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].Remainder(divisor, resultMatrices[i]);
            }
        }
        private void DoRemainderByThis(double dividend, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].RemainderByThis(dividend, resultMatrices[i]);
            }
        }
        /// <summary>
        /// Two-operand pointwise helpers also take block i from the second operand, so all three
        /// instances need the same block layout.
        /// </summary>
        private void DoPointwiseMultiply(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseMultiply(otherMatrices[i], resultMatrices[i]);
            }
        }
        private void DoPointwiseDivide(TallMatrix divisor, TallMatrix result) {
            var divisorMatrices = divisor.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseDivide(divisorMatrices[i], resultMatrices[i]);
            }
        }
        private void DoPointwisePower(double exponent, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwisePower(exponent, resultMatrices[i]);
            }
        }
        /// <summary>
        /// Exponents come entry by entry from the block at the same position in exponent, unlike
        /// the scalar overload above, which raises every entry to one power.
        /// </summary>
        private void DoPointwisePower(TallMatrix exponent, TallMatrix result) {
            var exponentMatrices = exponent.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwisePower(exponentMatrices[i], resultMatrices[i]);
            }
        }
        private void DoPointwiseModulus(TallMatrix divisor, TallMatrix result) {
            var divisorMatrices = divisor.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseModulus(divisorMatrices[i], resultMatrices[i]);
            }
        }
        private void DoPointwiseRemainder(TallMatrix divisor, TallMatrix result) {
            var divisorMatrices = divisor.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseRemainder(divisorMatrices[i], resultMatrices[i]);
            }
        }
        /// <summary>
        /// Unary pointwise helpers apply one MathNet elementwise function block by block, with
        /// result supplying the target blocks.
        /// </summary>
        private void DoPointwiseExp(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseExp(resultMatrices[i]);
            }
        }
        private void DoPointwiseLog(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseLog(resultMatrices[i]);
            }
        }
        private void DoPointwiseAbs(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAbs(resultMatrices[i]);
            }
        }
        private void DoPointwiseAcos(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAcos(resultMatrices[i]);
            }
        }
        private void DoPointwiseAsin(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAsin(resultMatrices[i]);
            }
        }
        private void DoPointwiseAtan(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAtan(resultMatrices[i]);
            }
        }
        private void DoPointwiseCeiling(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseCeiling(resultMatrices[i]);
            }
        }
        private void DoPointwiseCos(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseCos(resultMatrices[i]);
            }
        }
        private void DoPointwiseCosh(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseCosh(resultMatrices[i]);
            }
        }
        private void DoPointwiseFloor(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseFloor(resultMatrices[i]);
            }
        }
        private void DoPointwiseLog10(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseLog10(resultMatrices[i]);
            }
        }
        private void DoPointwiseRound(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseRound(resultMatrices[i]);
            }
        }    
        private void DoPointwiseSign(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseSign(resultMatrices[i]);
            }
        }
        private void DoPointwiseSin(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseSin(resultMatrices[i]);
            }
        }    
        private void DoPointwiseSinh(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseSinh(resultMatrices[i]);
            }
        }    
        private void DoPointwiseSqrt(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseSqrt(resultMatrices[i]);
            }
        }
        private void DoPointwiseTan(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseTan(resultMatrices[i]);
            }
        }
        private void DoPointwiseTanh(TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseTanh(resultMatrices[i]);
            }
        }   
        /// <summary>
        /// Pairs entries by position across the three block lists, so other and result must match
        /// this instance's block heights.
        /// </summary>
        private void DoPointwiseAtan2(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAtan2(otherMatrices[i], resultMatrices[i]);
            }
        }  
        /// <summary>
        /// Scalar overloads compare each entry with the same scalar; TallMatrix overloads compare
        /// each entry with the entry at the same position in other.
        /// </summary>
        private void DoPointwiseMinimum(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseMinimum(scalar, resultMatrices[i]);
            }
        }
        private void DoPointwiseMinimum(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseMinimum(otherMatrices[i], resultMatrices[i]);
            }
        }      
        private void DoPointwiseMaximum(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseMaximum(scalar, resultMatrices[i]);
            }
        }
        private void DoPointwiseMaximum(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseMaximum(otherMatrices[i], resultMatrices[i]);
            }
        }      
        private void DoPointwiseAbsoluteMinimum(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAbsoluteMinimum(scalar, resultMatrices[i]);
            }
        }
        private void DoPointwiseAbsoluteMinimum(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAbsoluteMinimum(otherMatrices[i], resultMatrices[i]);
            }
        }
        private void DoPointwiseAbsoluteMaximum(double scalar, TallMatrix result) {
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAbsoluteMaximum(scalar, resultMatrices[i]);
            }
        }
        private void DoPointwiseAbsoluteMaximum(TallMatrix other, TallMatrix result) {
            var otherMatrices = other.GetMatrices();
            var resultMatrices = result.GetMatrices();
            for(int i = 0; i < resultMatrices.Count; i++) {
                matrices[i].PointwiseAbsoluteMaximum(otherMatrices[i], resultMatrices[i]);
            }
        }
        /// <summary>
        /// Allocates a new TallMatrix with one product block per source block, so block heights
        /// carry over and the width becomes other.ColumnCount; an empty stack gives an empty
        /// result.
        /// </summary>
        public TallMatrix Multiply(Matrix<double> other) {
            TallMatrix result = new TallMatrix();
            foreach(Matrix<double> m in matrices) {
                result.Append(m.Multiply(other));
            }
            return result;
        }
        /// <summary>
        /// Allocates the full-length vector, then copies each block's product into its slice.
        /// Example: blocks of 3 and 2 rows fill entries 0..2, then 3..4.
        /// </summary>
        public Vector<double> Multiply(Vector<double> right) {
            var result = DenseVector.Create(RowCount, 0);
            int rows = 0;
            foreach(Matrix<double> m in matrices) {
                result.SetSubVector(rows, m.RowCount, m.Multiply(right));
                rows += m.RowCount;
            }
            return result;
        }
        /// <summary>
        /// Row sums are independent per block, so they are simply concatenated in stacking order.
        /// </summary>
        public Vector<double> RowSums() {
            return DenseVector.OfEnumerable(matrices.SelectMany(x => x.RowSums()));
        }
        /// <summary>
        /// Column sums must combine across blocks, so the per-block vectors are added element by
        /// element; Aggregate without a seed throws InvalidOperationException when no block has
        /// been appended.
        /// </summary>
        public Vector<double> ColumnSums() {  
            return matrices.Select(x => x.ColumnSums()).Aggregate((x, y) => x.Add(y));
        }
        public Vector<double> RowAbsoluteSums() {
            return DenseVector.OfEnumerable(matrices.SelectMany(x => x.RowAbsoluteSums()));
        }
        /// <summary>
        /// Same cross-block combination as ColumnSums, using absolute values, and with the same
        /// exception on an empty stack.
        /// </summary>
        public Vector<double> ColumnAbsoluteSums() {
            return matrices.Select(x => x.ColumnAbsoluteSums()).Aggregate((x, y) => x.Add(y));
        }
        /// <summary>
        /// Whitening transformation. Also known as Pearson's sphering transform (while other whitening transformations may exists).
        /// This destroys the data but gives the correct coordinates along the index for PCA to work.
        /// </summary>
        /// <param name="centerInPlace">Whether or not the centering step in the covariance matrix should take place in place
        /// (true) or copy-wise (false). Default is true.</param>
        public TallMatrix WhiteningAlongColumn(out Matrix<double> whiteningMatrix, bool centerInPlace = true) {
            // With C = U S U^T for the symmetric covariance, the matrix U S^(-1/2) maps the data
            // so that its covariance becomes the identity, since S^(-1/2) U^T C U S^(-1/2) = I.
            Matrix<double> covMatrix;
            if(centerInPlace) {
                covMatrix = CovarianceMatrixAlongColumnInPlace();
            } else {
                covMatrix = CovarianceMatrixAlongColumn();
            }
            // Svd(true) also computes the singular vectors; W is the diagonal matrix of singular
            // values, which for a covariance matrix are its eigenvalues.
            Svd<double> svd = covMatrix.Svd(true);
            whiteningMatrix = svd.U;
            Matrix<double> wMat = svd.W;
            // Replaces each singular value s with 1/sqrt(s), so 4 becomes 0.5; a zero singular
            // value gives positive infinity.
            wMat.SetDiagonal(wMat.Diagonal().Select(x => 1 / Math.Sqrt(x)).ToArray());
            // Reassigning the out parameter gives the caller U times S^(-1/2), not U alone, so the
            // same transform can be applied to other data.
            whiteningMatrix = whiteningMatrix.Multiply(wMat);
            // Projects the stored blocks; when centerInPlace is true, these have just been altered
            // by the in-place covariance step.
            return Multiply(whiteningMatrix);
        }
        /// <summary>
        /// Builds the scatter matrix block by block from the copies that SubtractColumnVector
        /// returns, so the stored blocks are not reassigned. It then divides by RowCount - 1; a
        /// single row makes that divisor zero.
        /// </summary>
        public Matrix<double> CovarianceMatrixAlongColumn() {
            Matrix<double> covariance = Matrix<double>.Build.Dense(ColumnCount, ColumnCount);
            // Means are computed once over all blocks, so every block is adjusted by the same
            // global column means, not its own.
            Vector<double> columnsVector = ColumnSums().Divide(RowCount);
            foreach(Matrix<double> matrix in matrices) {
                Matrix<double> current = matrix.SubtractColumnVector(columnsVector);
                // This block's share of the scatter; summing the shares over all blocks equals the
                // product for the whole stacked matrix.
                Matrix<double> localCovarance = current.TransposeThisAndMultiply(current);
                // Accumulates into covariance in place, starting from the zero-filled dense
                // matrix.
                covariance.Add(localCovarance, covariance);
            }
            covariance.Divide(RowCount - 1, covariance);
            covariance.MakeSymmetricInPlace();
            return covariance;
        }
        /// <summary>
        /// Same computation as CovarianceMatrixAlongColumn, but it calls
        /// SubtractColumnVectorInPlace on the stored blocks and uses those blocks for the product.
        /// Whatever that call changes stays in this TallMatrix and in any caller-held block passed
        /// to Append.
        /// </summary>
        public Matrix<double> CovarianceMatrixAlongColumnInPlace() {
            Matrix<double> covariance = Matrix<double>.Build.Dense(ColumnCount, ColumnCount);
            // The means must be taken before the loop alters any block; computing them inside the
            // loop would mix adjusted and unadjusted blocks.
            Vector<double> columnsVector = ColumnSums().Divide(RowCount);
            foreach(Matrix<double> matrix in matrices) {
                matrix.SubtractColumnVectorInPlace(columnsVector);
                Matrix<double> localCovarance = matrix.TransposeThisAndMultiply(matrix);
                covariance.Add(localCovarance, covariance);
            }
            covariance.Divide(RowCount - 1, covariance);
            covariance.MakeSymmetricInPlace();
            return covariance;
        }
        /// <summary>
        /// The public wrappers expose the block-wise helpers; the caller supplies a result already
        /// laid out with matching blocks.
        /// </summary>
        public void PointwiseMultiply(TallMatrix other, TallMatrix result) {
            DoPointwiseMultiply(other, result);       
        }
        public void TransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            DoTransposeAndMultiply(other, result);
        }
        /// <summary>
        /// result must be ColumnCount by other.ColumnCount; it is cleared and overwritten, not
        /// added to.
        /// </summary>
        public void TransposeThisAndMultiply(TallMatrix other, Matrix<double> result) {
            DoTransposeThisAndMultiply(other, result);
        }
        /// <summary>
        /// Divides the stacked column sums by RowCount; an empty instance throws from ColumnSums
        /// before the division is reached.
        /// </summary>
        public Vector<double> ColumnMeans() {
            return ColumnSums().Divide(RowCount);
        }   
        /// <summary>
        /// Adjusts every stored block by the global column means; these blocks are the same matrix
        /// objects the caller passed to Append.
        /// </summary>
        public void CenterByColumnInPlace() {
            var colMeans = ColumnMeans();
            foreach(var m in matrices) {
                m.SubtractColumnVectorInPlace(colMeans);
            }
        }
    }
}
