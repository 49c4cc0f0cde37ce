using UnityEngine;

public static class GameObjectUtils
{
	/// <summary>
	/// Snaps the local position and rotation of a GameObject to a grid.
	/// 
	/// The position  is snapped to the nearest half unit step and the
	/// rotation to the nearest 90-degree angle around each axis.
	/// </summary>
	/// <param name="t">Transform</param>
	/// <param name="snapPosition">Whether to snap the position.</param>
	/// <param name="snapRotation">Whether to snap the rotation.</param>
	public static void SnapToGrid(this Transform t, bool snapPosition = true, bool snapRotation = true)
	{
		if (snapPosition)
		{
			// Snap position.
			t.localPosition = (t.localPosition * 2).GetIntegerCopy() / 2;
		}
		
		if (snapRotation)
		{
			// Snap rotation.
			t.localRotation = Quaternion.Euler((t.localRotation.eulerAngles / 90f).GetIntegerCopy() * 90f);
		}
	}
}
