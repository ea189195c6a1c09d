/*
 * Maps angles onto points of a circle given by Center and Radius, and keeps a list of angle ranges
 * whose hidden derived fields are filled in by Reset. The static helpers chain from degrees to
 * radians to a unit direction (cos, sin), which is scaled by the radius and offset by the center.
 * The instance overloads pass this component's own Center and Radius. Angles are measured from +x
 * toward +y, and LerpDegree moves through increasing degrees, wrapping past 360.
 */
using UnityEngine;

public class Perspective2dSphereSettings : MonoBehaviour
{
	private const float DEG_2_RAD = Mathf.Deg2Rad;

	public Vector2 Center;
	public float Radius;

    [System.Serializable]
    public class DegreeInfo
    {
        public float DegreeStart;
        public float DegreeEnd;

        [SerializeField]
        [HideInInspector]
        public float DegreeCenter;
        [SerializeField]
        [HideInInspector]
        public float ThetaStart;
        [SerializeField]
        [HideInInspector]
        public float ThetaEnd;
        [SerializeField]
        [HideInInspector]
        public float ThetaCenter;

        [SerializeField]
        [HideInInspector]
        public Vector2 PosStart;
        [SerializeField]
        [HideInInspector]
        public Vector2 PosEnd;
        [SerializeField]
        [HideInInspector]
        public Vector2 PosCenter;
    }
    /// <summary>
    /// Only DegreeStart and DegreeEnd are authored. The hidden fields are recomputed only by Reset,
    /// so they go stale if the ends or the circle change without calling it.
    /// </summary>
    public DegreeInfo[] Degrees;

    public int Count
    {
        get
        {
            if (this.Degrees != null) { return this.Degrees.Length; }
            return 0;
        }
    }


	/// <summary>
	/// Maps any finite angle into [0, 360). For example, -450 % 360 gives -90, then adding 360
	/// gives 270; 720 becomes 0.
	/// </summary>
	public static float NormalizeDegree(float degree)
	{
		if (-360f > degree || degree >= 360f)
		{
			degree %= 360f;
		}
		if (0f > degree)
		{
			degree += 360f;
		}
		return degree;
	}
	public static float LerpDegree(float from, float to, float t)
	{
		from = Perspective2dSphereSettings.NormalizeDegree(from);
		to = Perspective2dSphereSettings.NormalizeDegree(to);
		if(from < to) { return from + (to - from) * t; }
		// When from is not below to, the end is pushed one turn ahead. So 350 to 10 at t = 0.5
		// gives 350 + 10 = 360, normalized to 0. Equal angles sweep a whole turn: 90 to 90 at 0.5
		// gives 270.
		to += 360f;
		return Perspective2dSphereSettings.NormalizeDegree(from + (to - from) * t);
	}
	public static Vector2 LerpDegreePos(float from, float to, float t, Vector2 center, float radius)
	{
        return RadToPos( LerpDegree(from, to, t) * DEG_2_RAD, center, radius);
	}
	public Vector2 LerpDegreePos(float from, float to, float t)
	{
        return RadToPos(LerpDegree(from, to, t) * DEG_2_RAD, this.Center, this.Radius);
	}
    public static Vector2 DegreeToPos(float degree, Vector2 center, float radius)
    {
        return RadToPos(degree * DEG_2_RAD, center, radius);
    }
    public Vector2 DegreeToPos(float degree)
    {
        return RadToPos(degree * DEG_2_RAD, this.Center, this.Radius);
    }
    public static Vector2 RadToPos(float theta, Vector2 center, float radius)
    {
        return center + RadToDirection(theta) * radius;
    }
    public Vector2 RadToPos(float theta)
    {
        return RadToPos(theta, this.Center, this.Radius);
    }

    public static Vector2 DegreeToDirection(float degree)
    {
        return RadToDirection(degree * DEG_2_RAD);
    }

    public static Vector2 RadToDirection(float theta)
    {
        return new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
    }


    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. Calling it directly
    /// also refreshes every entry from the current Center and Radius.
    /// </summary>
    public void Reset()
    {
        if ( this.Degrees != null && 0 < this.Degrees.Length)
        {
            for (var i = 0; i < this.Degrees.Length; ++i)
            {
                var degree = this.Degrees[i];
                // The center goes through LerpDegree, so a range that wraps past 360, such as 300
                // to 60, gets its center at 0 rather than 180.
                degree.DegreeCenter = LerpDegree(degree.DegreeStart, degree.DegreeEnd, 0.5f);
                degree.ThetaStart = degree.DegreeStart * DEG_2_RAD;
                degree.ThetaEnd = degree.DegreeEnd * DEG_2_RAD;
                degree.ThetaCenter = degree.DegreeCenter * DEG_2_RAD;

                degree.PosStart = RadToPos(degree.ThetaStart);
                degree.PosEnd = RadToPos(degree.ThetaEnd);
                degree.PosCenter = RadToPos(degree.ThetaCenter);
            }

        }
        else
        {
            // 後付けで追加したのでもし初期化されていないように見えたら無理やりinit
            this.Degrees = new DegreeInfo[1];
            // A null or empty array is replaced by one entry spanning the circle. Its end is
            // 359.99 rather than 360, and its center is written as 180 directly instead of going
            // through LerpDegree.
            var degree = new DegreeInfo();
            {
                degree.DegreeStart = 0f;
                degree.DegreeCenter = 180f;
                degree.DegreeEnd = 359.99f;
                degree.ThetaStart = degree.DegreeStart * DEG_2_RAD;
                degree.ThetaEnd = degree.DegreeEnd * DEG_2_RAD;
                degree.ThetaCenter = degree.DegreeCenter * DEG_2_RAD;

                degree.PosStart = this.RadToPos(degree.ThetaStart);
                degree.PosEnd = this.RadToPos(degree.ThetaEnd);
                degree.PosCenter = this.RadToPos(degree.ThetaCenter);
            }
            this.Degrees[0] = degree;
        }
    }
}
