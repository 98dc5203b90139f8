using System;

namespace Branelor.MathTools.Optimization
{
    /// <summary>
    /// FindZero internally implements Brent's algorithm and thus does not rely on the derivative of the function.
    /// </summary>
    /// <remarks>
    /// The resulting zero always lies between the provided from and to.
    /// If both ends have the same sign, FindZero returns an error, which can be checked by means of the <see cref="ZeroFindingResult.HasError"/> and <see cref="ZeroFindingResult.Message"/> properties on the returned object.
    /// For algorithm details, please take a look at the croatian wikipedia entry https://hr.wikipedia.org/wiki/Brentova_metoda#Matla.C4.8De. Don't mind, the words
    /// "metoda" or "Matlaba" mean "algorithm" or "Matlab". This algorithm was introduced by Dekker in 1969 and extended by Brent in 1973.
    /// </remarks>
    public static class UnivariateNonLinearZeroFinding
    {
        /// <summary>
        /// This exposes a mutable state of the algorithm
        /// </summary>
        private class State
        {
            /// <summary>
            /// b holds the current best estimate and c the point whose function value has the
            /// opposite sign, so the root stays between b and c; a is the previous b; d is the
            /// latest step and e the step before it.
            /// </summary>
            public double a { get; set; }
            public double b { get; set; }
            public double c { get; set; }
            public double d { get; set; }
            public double e { get; set; }
            public double fa { get; set; }
            public double fb { get; set; }
            public double fc { get; set; }
        }

        #region FindZero
        /// <summary>
        /// This does not use the current machine epsilon but instead the MATLAB epsilon for compatibility
        /// </summary>
        private const double tol = 2.22e-16;

        /// <summary>
        /// Find root of the provided function in the interval between from and to
        /// </summary>
        /// <param name="fun">The function which finds the root</param>
        /// <param name="from">The function domain start</param>
        /// <param name="to">The function domain end</param>
        /// <returns>A result object consisting of the properties of the found root and utility properties for exceptional behaviour</returns>
        public static ZeroFindingResult FindZero(Func<double, double> fun, double from, double to)
        {
            ZeroFindingResult ret = new ZeroFindingResult();

            // Equal ends are rejected too, since the bracket needs two distinct points with
            // opposite signs.
            if (from >= to)
            {
                return MakeErrorResult(ret, "from has to be smaller than to");
            }

            State state = new State();
            state.a = from;
            state.b = to;
            state.fa = fun(state.a);
            state.fb = fun(state.b);

            if (!IsValid(state.fa) || !IsValid(state.fb))
            {
                return MakeErrorResult(ret, "function evaluated to non-finite or NaN value");
            }

            ret.FunctionCount += 2;

            // Exact zeros at either end are returned before the sign test, because (0 > 0) is
            // false and a zero end would otherwise read as negative.
            if (state.fa == 0)
            {
                ret.Result = state.a;
                return ret;
            }
            else if (state.fb == 0)
            {
                ret.Result = state.b;
                return ret;
            }
            else if ((state.fa > 0) == (state.fb > 0))
            {
                return MakeErrorResult(ret, "both ends of the interval result in the same sign");
            }

            RunIterations(ret, fun, state);

            return ret;
        }

        private static void RunIterations(ZeroFindingResult result, Func<double, double> fun, State state)
        {
            // With fc equal to fb, the first pass through EnsureInitialConditions always sets c to
            // the other end, which the sign test in FindZero proved has the opposite sign.
            state.fc = state.fb;
            // There is no iteration cap; the loop ends only on convergence, an exact zero, or a
            // and b meeting.
            while (state.fb != 0 && state.a != state.b)
            {
                if (Iterate(fun, state))
                    break;

                // Each Iterate that does not converge has evaluated fun once in NextPoint.
                result.FunctionCount++;
            }

            result.Result = state.b;
        }

        /// <summary>
        /// Runs a single step of the Brent algorithm. Returns true if the algorithm converged.
        /// </summary>
        private static bool Iterate(Func<double, double> fun, State state)
        {
            EnsureInitialConditions(state);

            double m = .5 * (state.c - state.b);
            // This is twice tol scaled to the size of b, with a floor of 1 for small b. For
            // example b = 1000 gives 4.44e-13, and b = 0.01 gives 4.44e-16.
            double toler = 4.44e-16 * Math.Max(Math.Abs(state.b), 1);

            if (CheckConvergence(state, m, toler))
            {
                return true;
            }
            // Bisection is used when the step before last was already tiny, or when the last step
            // did not shrink |f| (|fa| <= |fb|).
            if (Math.Abs(state.e) < toler || Math.Abs(state.fa) <= Math.Abs(state.fb))
            {
                Bisection(state, m);
            }
            else
            {
                Interpolation(state, m, toler);
            }
            NextPoint(fun, state, toler);
            return false;
        }

        private static void NextPoint(Func<double, double> fun, State state, double toler)
        {
            // The old best point becomes a, so Interpolation can use it as the previous iterate.
            state.a = state.b;
            state.fa = state.fb;
            // A step is never shorter than toler, so b always moves toward c even when
            // interpolation proposes almost no change.
            if (Math.Abs(state.d) > toler)
            {
                state.b += state.d;
            }
            else if (state.b > state.c)
            {
                state.b -= toler;
            }
            else
            {
                state.b += toler;
            }
            state.fb = fun(state.b);
        }

        private static void Interpolation(State state, double m, double toler)
        {
            double s = state.fb / state.fa;
            double p, q;
            // When a equals c there are only two distinct points, so the secant step is used;
            // otherwise inverse quadratic interpolation through a, b and c.
            if (state.a == state.c)
            {
                p = 2 * m * s;
                q = 1 - s;
            }
            else
            {
                q = state.fa / state.fc;
                double r = state.fb / state.fc;
                p = s * (2 * m * q * (q - r) - (state.b - state.a) * (r - 1));
                q = (q - 1) * (r - 1) * (s - 1);
            }
            // This makes p non-negative, so the direction of d = p / q comes from the sign of q
            // alone.
            if (p > 0)
            {
                q = -q;
            }
            else
            {
                p = -p;
            }
            // The interpolated step is accepted only if it stays within three quarters of the way
            // toward c and is shorter than half the step before last. Otherwise bisection is used,
            // which guarantees the bracket shrinks.
            if (2 * p < 3 * m * q - Math.Abs(toler * q) && p < Math.Abs(0.5 * state.e * q))
            {
                state.e = state.d;
                state.d = p / q;
            }
            else
            {
                state.d = m;
                state.e = m;
            }
        }

        private static void Bisection(State state, double m)
        {
            state.d = m;
            state.e = m;
        }

        private static bool CheckConvergence(State state, double m, double toler)
        {
            if (Math.Abs(m) <= toler || state.fb == 0)
            {
                return true;
            }
            return false;
        }

        private static void EnsureInitialConditions(State state)
        {
            // If b and c now share a sign, the root lies between b and the previous point a, so c
            // is moved there and the step history is reset to the full bracket width.
            if ((state.fb > 0) == (state.fc > 0))
            {
                state.c = state.a;
                state.fc = state.fa;
                state.d = state.b - state.a;
                state.e = state.d;
            }

            // Swap so that b always has the smaller |f|. After the swap a equals c, which makes
            // the next Interpolation use the secant branch.
            if (Math.Abs(state.fc) < Math.Abs(state.fb))
            {
                state.a = state.b;
                state.b = state.c;
                state.c = state.a;
                state.fa = state.fb;
                state.fb = state.fc;
                state.fc = state.fa;
            }
        }

        private static bool IsValid(double val)
        {
            return !double.IsNaN(val) && !double.IsInfinity(val);
        }

        private static ZeroFindingResult MakeErrorResult(ZeroFindingResult result, string message)
        {
            result.HasError = true;
            result.Message = message;
            return result;
        }

        #endregion
    }

    /// <summary>
    /// This is the result of the zero finding whose properties contain error indicator when the process failes.
    /// This is the 
    /// <see cref="ZeroFindingResult.HasError"/> and 
    /// <see cref="ZeroFindingResult.Message"/>
    /// properties
    /// </summary>
    public class ZeroFindingResult
    {
        /// <summary>
        /// This is true when an error occured on the Brent algorithm
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// This is the result of the algorithm.
        /// This property has no meaning when the result contains an error
        /// </summary>
        public double Result { get; set; }

        /// <summary>
        /// This is the number of times of the function of interest was evaluated.
        /// This can be used for performance measuring, but is not required for proper function of the algorithm.
        /// </summary>
        public int FunctionCount { get; set; }

        /// <summary>
        /// An error message retuned by the algorithm.
        /// This contains useful infomration only when the result has an error
        /// </summary>
        public string Message { get; set; }
    }
}
