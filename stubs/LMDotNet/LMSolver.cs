// Stand-in for the LMDotNet package, which is not served: only the members LinearisationBase
// calls. The Levenberg-Marquardt fit itself is done by MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace LMDotNet
{
    /// <summary>
    /// Result of a fit; OptimizedParameters holds the fitted parameters in the order of the start
    /// values.
    /// </summary>
    public class OptimizationResult
    {
        public double[] OptimizedParameters { get; private set; }

        internal OptimizationResult(double[] optimizedParameters)
        {
            OptimizedParameters = optimizedParameters;
        }
    }

    /// <summary>
    /// Least-squares curve fitter. The tolerances end the iteration on small relative changes of
    /// the residual (ftol), the parameters (xtol) and the gradient (gtol).
    /// </summary>
    public class LMSolver
    {
        private readonly double _ftol;
        private readonly double _xtol;
        private readonly double _gtol;

        /// <summary>
        /// epsilon is the derivative step of the original package; MathNet chooses its own step
        /// for the numerical Jacobian, so it is not used.
        /// </summary>
        public LMSolver(double ftol = 1e-15, double xtol = 1e-15, double gtol = 1e-15, double epsilon = 1e-15)
        {
            _ftol = ftol;
            _xtol = xtol;
            _gtol = gtol;
        }

        /// <summary>
        /// Fits f(x, p) to the points (x, y), starting from p; p itself is left unchanged.
        /// </summary>
        public OptimizationResult FitCurve(Func<double, double[], double> f, double[] p, double[] x, double[] y)
        {
            Func<Vector<double>, Vector<double>, Vector<double>> model =
                (pv, xv) => Vector<double>.Build.Dense(xv.Count, i => f(xv[i], pv.ToArray()));

            var objective = ObjectiveFunction.NonlinearModel(model, Vector<double>.Build.DenseOfArray(x), Vector<double>.Build.DenseOfArray(y));
            var minimizer = new LevenbergMarquardtMinimizer(gradientTolerance: _gtol, stepTolerance: _xtol, functionTolerance: _ftol);
            var result = minimizer.FindMinimum(objective, Vector<double>.Build.DenseOfArray(p));

            return new OptimizationResult(result.MinimizingPoint.ToArray());
        }
    }
}
