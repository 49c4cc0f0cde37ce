/*
 * Returns the display's resolutions sorted by pixel count, smallest first; entries with equal
 * area, such as refresh-rate variants, have no fixed order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenHelper : MonoBehaviour
{
	public static Resolution[] ValidResolutions
	{
		get
		{
			List<Resolution> resolutions = new List<Resolution>(Screen.resolutions);
			resolutions.Sort(CompareResolutions);
			return resolutions.ToArray();
		}
	}

	private static int CompareResolutions(Resolution a, Resolution b)
	{
		return (a.width * a.height).CompareTo(b.width * b.height);
	}
}
