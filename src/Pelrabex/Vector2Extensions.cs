/*
 * Extension helpers that rotate 2D vectors by an angle in degrees and format them with a fixed
 * number of decimals.
 */
using UnityEngine;

namespace Pelrabex
{
	public static class Vector2Extensions
	{

		public static Vector2 Rotate(this Vector2 v, float angle_in_degrees)
		{
			float rads = angle_in_degrees * Mathf.Deg2Rad;
			float cs = Mathf.Cos(rads);
			float sn = Mathf.Sin(rads);
			// Standard rotation matrix, where positive angles turn counterclockwise: (1,0) rotated
			// by 90 gives (cos 90, sin 90), about (0,1).
			float new_x = v.x * cs - v.y * sn;
			float new_y = v.x * sn + v.y * cs;

			return new Vector2(new_x, new_y);
		}

		/// <summary>
		/// Rotates every element in place, computing the sine and cosine once for the whole array.
		/// </summary>
		public static void Rotate(this Vector2[] array, float angle_in_degrees)
		{
			float rads = angle_in_degrees * Mathf.Deg2Rad;
			float cs = Mathf.Cos(rads);
			float sn = Mathf.Sin(rads);
			for (int i = 0; i < array.Length; i++)
			{
				Vector2 v = array[i];
				float new_x = v.x * cs - v.y * sn;
				float new_y = v.x * sn + v.y * cs;
				array[i] = new Vector2(new_x, new_y);
			}
		}

		//string utility
		public static string F(this Vector2 source, int p)
		{
			return source.ToString(string.Format("F{0}", p));
		}

		public static string F3(this Vector2 source)
		{
			return source.ToString("F3");
		}
	}

}
