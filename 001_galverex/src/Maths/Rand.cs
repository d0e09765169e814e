/*
 * Random helpers that keep one Random per thread, each seeded lazily from a shared generator.
 * Every public method calls _init before touching _local, and only that seeding step uses _global,
 * under a lock. Uniform and normal samples come as fixed-size arrays or as endless sequences that
 * the caller must bound, for example with Take.
 */
namespace galverex.Maths
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// System.Random is not thread safe, so every thread uses its own instance.
  /// </summary>
  public static class Rand
  {
    #region random per thread

    /// <summary>
    /// Each thread starts with its own null field, and _init fills it on that thread.
    /// </summary>
    [ThreadStatic]
    private static Random _local;
    private static Random _global = new Random();

    private static void _init()
    {
      if (_local == null)
      {
        int seed;
        lock (_global)
        {
          // Drawing seeds from one shared generator gives each thread its own seed; the lock
          // serialises access to _global.
          seed = _global.Next();
        }
        _local = new Random(seed);
      }
    }

    public static int Next()
    {
      _init();
      return _local.Next();
    }
    #endregion    

    public static double[] Uniform(int n, double min, double max)
    {
      _init();
      double[] x = new double[n];
      for (int i = 0; i < n; i++)
        x[i] = (_local.NextDouble() * (max - min)) + min;
      return x;
    }

    public static int[] Uniform(int n, int min, int max)
    {
      _init();
      int[] x = new int[n];
      for (int i = 0; i < n; i++)
        x[i] = (_local.Next(min, max));
      return x;
    }

    public static IEnumerable<int> Uniform(int min, int max)
    {
      _init();
      while (true) yield return _local.Next(min, max);
    }

    public static IEnumerable<double> Uniform(double min, double max)
    {
      _init();
      while (true) yield return (_local.NextDouble() * (max - min)) + min;
    }

    public static IEnumerable<double> Gaussian(double mean, double std)
    {
      _init();
      // Polar method: points drawn from [-1, 1) squared are rejected unless they fall inside the
      // unit circle. The factor f then turns u and v into two independent standard normal values,
      // scaled by std and shifted by mean.
      while (true)
      {
        double u, v, s;
        do
        {
          v = (2d * _local.NextDouble()) - 1d;
          u = (2d * _local.NextDouble()) - 1d;
          s = (u * u) + (v * v);
        } while (s >= 1d);
        var f = Math.Sqrt(-2d * Math.Log(s) / s);
        yield return v * f * std + mean;
        yield return u * f * std + mean;
      }
    }

		public static double[] Gaussian(int n, double mean, double std)
		{
			_init();
			double[] x = new double[n];
			int i = 0;
			// need to fill 2 final variables before
			while (i < n - 1)
			{
				double u, v, s;
				do
				{
					v = (2d * _local.NextDouble()) - 1d;
					u = (2d * _local.NextDouble()) - 1d;
					s = (u * u) + (v * v);
				} while (s >= 1);
				var f = Math.Sqrt(-2d * Math.Log(s) / s);
				x[i] = v * f * std + mean;
				x[i + 1] = u * f * std + mean;
				i += 2;
			}
			// This loop runs only when n is odd and fills the last slot from v alone. For n = 5
			// the pairs fill slots 0-1 and 2-3, and this loop fills 4.
			while (i < n)
			{
				double u, v, s;
				do
				{
					v = (2d * _local.NextDouble()) - 1d;
					u = (2d * _local.NextDouble()) - 1d;
					s = (u * u) + (v * v);
				} while (s >= 1);
				var f = Math.Sqrt(-2d * Math.Log(s) / s);
				x[i] = v * f * std + mean;
				i++;
			}
			return x;
		}

		public static int Next(int max)
    {
      _init();
      return _local.Next(max);
    }

    public static int Next(int min, int max)
    {
      _init();
      return _local.Next(min, max);
    }

    public static double NextDouble()
    {
      _init();
      return _local.NextDouble();
    }

    public static double NextDouble(double max)
    {
      _init();
      return _local.NextDouble() * max;
    }

    public static double NextDouble(double min, double max)
    {
      _init();
      return _local.NextDouble() * (max - min) + min;
    }

    public static double NextRandN()
    {
      _init();
      double s;
      double u;
      // Pick 2 numbers from way inside a unit circle
      do
      {
        u = (2d * _local.NextDouble()) - 1d;
        var v = (2d * _local.NextDouble()) - 1d;
        s = (u * u) + (v * v);
      } while (s >= 1d);
      // Returns a standard normal value with mean 0 and deviation 1; v only shapes s.
      return u * Math.Sqrt(-2d * Math.Log(s) / s);
    }
  }
}
