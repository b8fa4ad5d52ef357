using System;

namespace Filtering
{
    /// <summary>
    /// Smooths a signal by fitting a polynomial of the given order, by least squares, to the
    /// window of sidePoints values on each side of every point. Near the ends the window is
    /// shifted inwards, so the first and last points are evaluated on the fit of the first and
    /// last full window.
    /// </summary>
    public class SavitzkyGolayFilter
    {
        private readonly int _sidePoints;
        private readonly int _polynomialOrder;

        /// <summary>
        /// Weights for a full window: row p is evaluated at window position p.
        /// </summary>
        private readonly float[,] _weights;

        public SavitzkyGolayFilter(int sidePoints, int polynomialOrder)
        {
            _sidePoints = sidePoints;
            _polynomialOrder = polynomialOrder;
            _weights = ComputeWeights(2 * sidePoints + 1, polynomialOrder);
        }

        /// <summary>
        /// Returns the smoothed signal, the same length as data. A signal shorter than a window is
        /// fitted as one window, with the order lowered below its length.
        /// </summary>
        public float[] Process(float[] data)
        {
            var length = data.Length;
            var result = new float[length];
            if (length == 0)
                return result;

            var windowSize = 2 * _sidePoints + 1;
            var weights = _weights;
            if (length < windowSize)
            {
                windowSize = length;
                weights = ComputeWeights(windowSize, Math.Min(_polynomialOrder, length - 1));
            }

            for (var i = 0; i < length; i++)
            {
                // The window is centred on i where it fits, otherwise pushed against the end.
                var windowStart = Math.Max(0, Math.Min(i - windowSize / 2, length - windowSize));
                var position = i - windowStart;
                var sum = 0f;
                for (var j = 0; j < windowSize; j++)
                    sum += weights[position, j] * data[windowStart + j];
                result[i] = sum;
            }

            return result;
        }

        /// <summary>
        /// For a window of n points at x = 0..n-1 and a fit of the given order, row p holds the
        /// weights that give the fitted value at x = p: row p of A (AᵀA)⁻¹ Aᵀ, with A[j, k] = xⱼᵏ.
        /// x is centred on the window to keep the powers small.
        /// </summary>
        private static float[,] ComputeWeights(int n, int order)
        {
            var terms = order + 1;
            var centre = (n - 1) / 2.0;
            var a = new double[n, terms];
            for (var j = 0; j < n; j++)
            {
                var power = 1.0;
                for (var k = 0; k < terms; k++)
                {
                    a[j, k] = power;
                    power *= j - centre;
                }
            }

            var ata = new double[terms, terms];
            for (var r = 0; r < terms; r++)
                for (var c = 0; c < terms; c++)
                    for (var j = 0; j < n; j++)
                        ata[r, c] += a[j, r] * a[j, c];

            var inverse = Invert(ata);

            var weights = new float[n, n];
            for (var p = 0; p < n; p++)
            {
                for (var j = 0; j < n; j++)
                {
                    var w = 0.0;
                    for (var r = 0; r < terms; r++)
                        for (var c = 0; c < terms; c++)
                            w += a[p, r] * inverse[r, c] * a[j, c];
                    weights[p, j] = (float)w;
                }
            }

            return weights;
        }

        /// <summary>
        /// Gauss-Jordan inversion with partial pivoting.
        /// </summary>
        private static double[,] Invert(double[,] m)
        {
            var size = m.GetLength(0);
            var work = (double[,])m.Clone();
            var inverse = new double[size, size];
            for (var i = 0; i < size; i++)
                inverse[i, i] = 1;

            for (var col = 0; col < size; col++)
            {
                var pivot = col;
                for (var r = col + 1; r < size; r++)
                {
                    if (Math.Abs(work[r, col]) > Math.Abs(work[pivot, col]))
                        pivot = r;
                }

                for (var c = 0; c < size; c++)
                {
                    (work[col, c], work[pivot, c]) = (work[pivot, c], work[col, c]);
                    (inverse[col, c], inverse[pivot, c]) = (inverse[pivot, c], inverse[col, c]);
                }

                var scale = work[col, col];
                for (var c = 0; c < size; c++)
                {
                    work[col, c] /= scale;
                    inverse[col, c] /= scale;
                }

                for (var r = 0; r < size; r++)
                {
                    if (r == col)
                        continue;

                    var factor = work[r, col];
                    for (var c = 0; c < size; c++)
                    {
                        work[r, c] -= factor * work[col, c];
                        inverse[r, c] -= factor * inverse[col, c];
                    }
                }
            }

            return inverse;
        }
    }
}
