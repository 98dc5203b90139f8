// Stand-in for ALGLIB: the 2-D grid resampling (spline2d) that Branelor.MathTools' Interpolate.Resample2D
// calls. Written from that caller; it is not the vendor's code.

using System;

/// <summary>
/// Resampling of a rectangular 2-D grid onto a grid of another size. Corners of the old and the new grid
/// coincide: new row i lies at old row i * (oldHeight - 1) / (newHeight - 1), columns likewise.
/// </summary>
public static class Spline2d
{
    /// <summary>Bilinear resampling of a[oldHeight, oldWidth] into b[newHeight, newWidth].</summary>
    public static void bilinearresamplecartesian(ref double[,] a, int oldheight, int oldwidth, ref double[,] b, int newheight, int newwidth)
    {
        b = Allocate(b, newheight, newwidth);

        for (int i = 0; i < newheight; i++)
        {
            double r = Position(i, oldheight, newheight);
            int r0 = Math.Min((int)Math.Floor(r), oldheight - 1);
            int r1 = Math.Min(r0 + 1, oldheight - 1);
            double tr = r - r0;

            for (int j = 0; j < newwidth; j++)
            {
                double c = Position(j, oldwidth, newwidth);
                int c0 = Math.Min((int)Math.Floor(c), oldwidth - 1);
                int c1 = Math.Min(c0 + 1, oldwidth - 1);
                double tc = c - c0;

                b[i, j] = (1 - tr) * ((1 - tc) * a[r0, c0] + tc * a[r0, c1])
                    + tr * ((1 - tc) * a[r1, c0] + tc * a[r1, c1]);
            }
        }
    }

    /// <summary>
    /// Bicubic resampling of a[oldHeight, oldWidth] into b[newHeight, newWidth]: natural cubic splines
    /// along each old row, then along each new column.
    /// </summary>
    public static void bicubicresamplecartesian(ref double[,] a, int oldheight, int oldwidth, ref double[,] b, int newheight, int newwidth)
    {
        b = Allocate(b, newheight, newwidth);

        // rows of a, resampled to the new width
        var rows = new double[oldheight, newwidth];
        var line = new double[oldwidth];
        for (int i = 0; i < oldheight; i++)
        {
            for (int j = 0; j < oldwidth; j++)
            {
                line[j] = a[i, j];
            }

            double[] m = NaturalSplineMoments(line);
            for (int j = 0; j < newwidth; j++)
            {
                rows[i, j] = EvaluateSpline(line, m, Position(j, oldwidth, newwidth));
            }
        }

        // columns of that, resampled to the new height
        line = new double[oldheight];
        for (int j = 0; j < newwidth; j++)
        {
            for (int i = 0; i < oldheight; i++)
            {
                line[i] = rows[i, j];
            }

            double[] m = NaturalSplineMoments(line);
            for (int i = 0; i < newheight; i++)
            {
                b[i, j] = EvaluateSpline(line, m, Position(i, oldheight, newheight));
            }
        }
    }

    private static double[,] Allocate(double[,] b, int height, int width)
    {
        if (b == null || b.GetLength(0) != height || b.GetLength(1) != width)
        {
            return new double[height, width];
        }

        return b;
    }

    /// <summary>Position of new sample index on the old grid (unit spacing).</summary>
    private static double Position(int index, int oldCount, int newCount)
    {
        if (newCount < 2)
        {
            return 0;
        }

        return (double)index * (oldCount - 1) / (newCount - 1);
    }

    /// <summary>
    /// Second derivatives at the knots 0..n-1 (unit spacing) of the natural cubic spline through y:
    /// M[0] = M[n-1] = 0, M[k-1] + 4 M[k] + M[k+1] = 6 (y[k-1] - 2 y[k] + y[k+1]), solved by the Thomas algorithm.
    /// </summary>
    private static double[] NaturalSplineMoments(double[] y)
    {
        int n = y.Length;
        var m = new double[n];
        if (n < 3)
        {
            return m;
        }

        int inner = n - 2;
        var cPrime = new double[inner];
        var dPrime = new double[inner];
        for (int k = 0; k < inner; k++)
        {
            double rhs = 6 * (y[k] - 2 * y[k + 1] + y[k + 2]);
            double denominator = k == 0 ? 4 : 4 - cPrime[k - 1];
            cPrime[k] = 1 / denominator;
            dPrime[k] = k == 0 ? rhs / denominator : (rhs - dPrime[k - 1]) / denominator;
        }

        for (int k = inner - 2; k >= 0; k--)
        {
            dPrime[k] -= cPrime[k] * dPrime[k + 1];
        }

        for (int k = 0; k < inner; k++)
        {
            m[k + 1] = dPrime[k];
        }

        m[n - 1] = 0;
        return m;
    }

    private static double EvaluateSpline(double[] y, double[] m, double x)
    {
        int n = y.Length;
        if (n == 1)
        {
            return y[0];
        }

        int k = Math.Min((int)Math.Floor(x), n - 2);
        double t = x - k;
        double u = 1 - t;

        return m[k] * u * u * u / 6 + m[k + 1] * t * t * t / 6
            + (y[k] - m[k] / 6) * u + (y[k + 1] - m[k + 1] / 6) * t;
    }
}
