using System;

/// <summary>
/// 2D simplex noise: smooth, repeatable values in about -1 to 1, 0 at the grid corners such as (0, 0). The
/// plane is skewed into a grid of triangles; each of the three corners of the triangle holding the
/// point adds (0.5 - d^2)^4 times the dot product of its gradient with the offset d to the point.
/// </summary>
public static class SimplexNoise
{
	// Skew and unskew factors for two dimensions: (sqrt(3) - 1) / 2 and (3 - sqrt(3)) / 6.
	private static readonly double F2 = 0.5 * (Math.Sqrt(3.0) - 1.0);
	private static readonly double G2 = (3.0 - Math.Sqrt(3.0)) / 6.0;

	// Twelve gradient directions, the edge midpoints of a cube projected on the plane.
	private static readonly int[,] grad = { { 1, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 }, { 1, 0 }, { -1, 0 }, { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 }, { 0, 1 }, { 0, -1 } };

	// A fixed shuffle of 0..255, repeated once so lookups need no wrap.
	private static readonly int[] perm = BuildPermutation();

	private static int[] BuildPermutation()
	{
		int[] p = new int[256];
		for (int i = 0; i < 256; i++)
		{
			p[i] = i;
		}
		uint state = 12345u;
		for (int i = 255; i > 0; i--)
		{
			state = state * 1664525u + 1013904223u;
			int j = (int)((state >> 8) % (uint)(i + 1));
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		int[] doubled = new int[512];
		for (int i = 0; i < 512; i++)
		{
			doubled[i] = p[i & 255];
		}
		return doubled;
	}

	private static double Corner(int gi, double x, double y)
	{
		double t = 0.5 - x * x - y * y;
		if (t < 0.0)
		{
			return 0.0;
		}
		t *= t;
		return t * t * (grad[gi, 0] * x + grad[gi, 1] * y);
	}

	public static double noise(double xin, double yin)
	{
		// The cell of the skewed grid holding the point, and the point's offset from its origin.
		double s = (xin + yin) * F2;
		int i = (int)Math.Floor(xin + s);
		int j = (int)Math.Floor(yin + s);
		double t = (i + j) * G2;
		double x0 = xin - (i - t);
		double y0 = yin - (j - t);

		// The cell is two triangles: the lower one when x0 > y0, else the upper one.
		int i1 = x0 > y0 ? 1 : 0;
		int j1 = x0 > y0 ? 0 : 1;

		double x1 = x0 - i1 + G2;
		double y1 = y0 - j1 + G2;
		double x2 = x0 - 1.0 + 2.0 * G2;
		double y2 = y0 - 1.0 + 2.0 * G2;

		int ii = i & 255;
		int jj = j & 255;
		int gi0 = perm[ii + perm[jj]] % 12;
		int gi1 = perm[ii + i1 + perm[jj + j1]] % 12;
		int gi2 = perm[ii + 1 + perm[jj + 1]] % 12;

		// Scaled so the result stays within -1 to 1.
		return 70.0 * (Corner(gi0, x0, y0) + Corner(gi1, x1, y1) + Corner(gi2, x2, y2));
	}
}
