/*
 * A static xorshift128 generator whose four-word state is derived from the seed and shared by
 * every call, feeding float and int ranges, points in or on the unit circle and sphere, and random
 * rotations.
 */
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed;
		static uint s_X;
		static uint s_Y;
		static uint s_Z;
		static uint s_W;

		static Random()
		{
			// Seeding with 0 at type initialisation makes every run give the same sequence,
			// whereas Unity seeds its generator from a varying value at startup.
			seed = 0;
		}

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_X = (uint)value;
				s_Y = s_X * 1812433253u + 1u;
				s_Z = s_Y * 1812433253u + 1u;
				s_W = s_Z * 1812433253u + 1u;
				if ((s_X | s_Y | s_Z | s_W) == 0u)
					s_W = 1u;
			}
		}

		// xorshift128
		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y;
			s_Y = s_Z;
			s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// [0, 1], both ends inclusive.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// [min, max], both ends inclusive.
		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		// [min, max) when max > min; (max, min] when max < min; min when equal.
		public static int Range(int min, int max)
		{
			if (max > min)
				return (int)(min + (long)(Next() % (uint)((long)max - min)));
			if (max < min)
				return (int)(min - (long)(Next() % (uint)((long)min - max)));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					float px = Range(-1f, 1f);
					float py = Range(-1f, 1f);
					if (px * px + py * py <= 1f)
						return new Vector2(px, py);
				}
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					float px = Range(-1f, 1f);
					float py = Range(-1f, 1f);
					float pz = Range(-1f, 1f);
					if (px * px + py * py + pz * pz <= 1f)
						return new Vector3(px, py, pz);
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float pz = Range(-1f, 1f);
				double angle = Range(0f, 1f) * 2.0 * Math.PI;
				double r = Math.Sqrt(Math.Max(0.0, 1.0 - pz * pz));
				return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), pz);
			}
		}

		// Uniform random rotation (Shoemake's method).
		public static Quaternion rotation
		{
			get
			{
				double u1 = value;
				double u2 = value * 2.0 * Math.PI;
				double u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
