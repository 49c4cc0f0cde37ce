using UnityEngine;

public static class VectorUtils
{
	/// <summary>
	/// Returns a copy with each component rounded to the nearest whole number.
	/// </summary>
	public static Vector3 GetIntegerCopy(this Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}
}
