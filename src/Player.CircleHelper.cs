using UnityEngine;

public partial class Player
{
	private partial class CircleHelper
	{
		/// <summary>
		/// Where two circles meet: returns 0, 1 (touching) or 2 points. Without any, both points are NaN.
		/// </summary>
		public static int FindCircleCircleIntersections(float cx0, float cy0, float radius0, float cx1, float cy1, float radius1,
			out Vector2 intersection1, out Vector2 intersection2)
		{
			float dx = cx1 - cx0, dy = cy1 - cy0;
			var dist = Mathf.Sqrt(dx * dx + dy * dy);
			if (dist > radius0 + radius1 || dist < Mathf.Abs(radius0 - radius1) || dist == 0)
			{
				intersection1 = intersection2 = new Vector2(float.NaN, float.NaN);
				return 0;
			}

			// a: distance from the first centre to the chord's midpoint; h: half the chord.
			var a = (radius0 * radius0 - radius1 * radius1 + dist * dist) / (2 * dist);
			var h = Mathf.Sqrt(Mathf.Max(radius0 * radius0 - a * a, 0f));
			float mx = cx0 + a * dx / dist, my = cy0 + a * dy / dist;
			intersection1 = new Vector2(mx + h * dy / dist, my - h * dx / dist);
			intersection2 = new Vector2(mx - h * dy / dist, my + h * dx / dist);
			return h == 0 ? 1 : 2;
		}
	}
}
