// Stand-in for the SimplexNoiseGenerator plug-in script: 3D simplex noise summed over octaves (real noise).
using System;

public class SimplexNoiseGenerator
{
    static readonly int[][] Gradients =
    {
        new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
        new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
        new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 },
    };

    readonly int[] perm = new int[512];

    /// <summary>A fixed permutation, so the same inputs give the same noise on every run.</summary>
    public SimplexNoiseGenerator()
    {
        var p = new int[256];
        for (int i = 0; i < 256; i++) p[i] = i;
        var rng = new Random(0);
        for (int i = 255; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            int t = p[i]; p[i] = p[j]; p[j] = t;
        }
        for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
    }

    /// <summary>
    /// Fractal noise: the point is divided by multiplier, then each octave adds noise (-1..1) times
    /// an amplitude that shrinks by persistence while the frequency grows by lacunarity.
    /// </summary>
    public float coherentNoise(float x, float y, float z, int octaves = 1, int multiplier = 25,
        float amplitude = 0.5f, float lacunarity = 2f, float persistence = 0.9f)
    {
        double px = x / (double)multiplier, py = y / (double)multiplier, pz = z / (double)multiplier;
        double sum = 0, amp = amplitude;
        for (int o = 0; o < octaves; o++)
        {
            sum += Noise(px, py, pz) * amp;
            px *= lacunarity; py *= lacunarity; pz *= lacunarity;
            amp *= persistence;
        }
        return (float)sum;
    }

    static int Floor(double v) { return v >= 0 ? (int)v : (int)v - 1; }

    double Corner(int gi, double x, double y, double z)
    {
        double t = 0.6 - x * x - y * y - z * z;
        if (t < 0) return 0;
        int[] g = Gradients[gi % 12];
        t *= t;
        return t * t * (g[0] * x + g[1] * y + g[2] * z);
    }

    /// <summary>3D simplex noise in about -1..1.</summary>
    double Noise(double x, double y, double z)
    {
        const double F3 = 1.0 / 3.0, G3 = 1.0 / 6.0;
        double s = (x + y + z) * F3;
        int i = Floor(x + s), j = Floor(y + s), k = Floor(z + s);
        double t = (i + j + k) * G3;
        double x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);

        // Which of the six tetrahedra of the skewed cube holds the point.
        int i1, j1, k1, i2, j2, k2;
        if (x0 >= y0)
        {
            if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
            else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
        }
        else
        {
            if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
            else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
            else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        }

        double x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
        double x2 = x0 - i2 + 2 * G3, y2 = y0 - j2 + 2 * G3, z2 = z0 - k2 + 2 * G3;
        double x3 = x0 - 1 + 3 * G3, y3 = y0 - 1 + 3 * G3, z3 = z0 - 1 + 3 * G3;

        int ii = i & 255, jj = j & 255, kk = k & 255;
        double n = Corner(perm[ii + perm[jj + perm[kk]]], x0, y0, z0)
                 + Corner(perm[ii + i1 + perm[jj + j1 + perm[kk + k1]]], x1, y1, z1)
                 + Corner(perm[ii + i2 + perm[jj + j2 + perm[kk + k2]]], x2, y2, z2)
                 + Corner(perm[ii + 1 + perm[jj + 1 + perm[kk + 1]]], x3, y3, z3);
        return 32.0 * n;
    }
}
