/*
 * Track tiles that tell the player where it can stand and whether a spot is safe. A caller passes
 * a ground point and normal to GetWalkingParameters, which moves them onto the tile's real surface
 * by shape: a circular arc for slopes, a rotating plane for twists, and the tile's up or down axis
 * for everything else. It then marks the spot unwalkable when the corrected normal tilts too far
 * from the original. IsSafe, IsInSafeRegion and SafePoint separately judge whether a tile, or a
 * point on it, can be a safe spot.
 */
using UnityEngine;

/// <summary>
/// The first value is the plain flat tile, the one the code calls a normal tile.
/// </summary>
public enum TileShape
{
    Normal,
    SmallSlope,
    LargeSlope,
    HalfTwist,
    FullTwist,
    Booster,
    LargeTurn,
    Round
}

/// <summary>
/// A surface that refines the ground point and normal the player finds on it.
/// </summary>
public interface IWalkableSurface
{
    void GetWalkingParameters(ref Vector3 point, ref Vector3 normal, ref bool walkable);
}


public class Tile : MonoBehaviour, IWalkableSurface
{
    public TileShape Shape;

    public Vector3 LocalSafePoint;

    public bool ForceUnsafe;

    /// <summary>
    /// Surface points are pushed this far along the normal from the tile's centre plane, so they
    /// land on the slab's face.
    /// </summary>
    static private float _halfTileThickness = 0.075f;

    public bool IsSafe
    {
        get
        {
            // ForceUnsafe overrides every other check.
            if (ForceUnsafe) return false;

            // Any tile moving will not be safe ever (its the simplest way)
            if (GetComponent<Spinner>() != null || GetComponentInParent<Spinner>() != null || GetComponent<ScriptedTrack>() != null || GetComponentInParent<ScriptedTrack>() != null )
                return false;

            // Any slope cannot be safe
            if (Shape == TileShape.SmallSlope ||
				Shape == TileShape.LargeSlope ||
				Shape == TileShape.HalfTwist ||
				Shape == TileShape.FullTwist ||
				Shape == TileShape.Booster)
                return false;

            return true;
        }
    }
	
	public Vector3 SafePoint
	{
		get
		{
			return transform.TransformPoint(LocalSafePoint);
		}
	}

    void OnDrawGizmos()
    {
        if (IsSafe)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.TransformPoint(LocalSafePoint), 0.1f);
        }
    }


    #region IWalkableSurface Members

    public void GetWalkingParameters(ref Vector3 point, ref Vector3 normal, ref bool walkable)
    {
        Vector3 originalNormal = normal;

        if (Shape == TileShape.SmallSlope)
            GetSlopedWalkingParameters(ref point, ref normal, 1);
        else if (Shape == TileShape.LargeSlope)
            GetSlopedWalkingParameters(ref point, ref normal, 2);
        else if (Shape == TileShape.HalfTwist)
            GetTwistedWalkingParameters(ref point, ref normal, 1, -90);
        else if (Shape == TileShape.FullTwist)
            GetTwistedWalkingParameters(ref point, ref normal, 2, -180);
        else
        {
            // The normal snaps to whichever face the incoming normal is on, so both the top and
            // the underside can be walked.
            if (transform.InverseTransformDirection(normal).y > 0)
                normal = transform.up;
            else
                normal = -transform.up;
        }

        // This only ever clears walkable and never sets it. For example, with a limit of 45, a
        // corrected normal 60 degrees from the original makes the spot unwalkable.
        if (Vector3.Angle(normal, originalNormal) > Player.Instance.MaxGroundSlope)
            walkable = false;
    }
    #endregion

    void Update()
    {
    }

    public bool IsInSafeRegion(Vector3 point)
    {
        if (Shape == TileShape.SmallSlope || Shape == TileShape.LargeSlope || Shape == TileShape.HalfTwist || Shape == TileShape.FullTwist)
            return false;

        Vector3 locPos = transform.InverseTransformPoint(point);
        // This is the largest absolute local coordinate plus a 0.1 margin, so each region is a
        // cube. For example, local (0.5, 0.05, 0.95) gives 1.05, which is outside a normal tile's
        // limit of 1.
        float normL = Mathf.Max(Mathf.Abs(locPos.x),
            Mathf.Max(Mathf.Abs(locPos.y), Mathf.Abs(locPos.z))) + 0.1f;

        if (Shape == TileShape.LargeTurn)
            return (normL <= 2f);
        if (Shape == TileShape.Round)
            return (normL <= 0.5f);
        return (normL <= 1);
    }

    private void GetSlopedWalkingParameters(ref Vector3 point, ref Vector3 normal, float radius)
    {
        Vector3 locPos = transform.InverseTransformPoint(point);
        // The arc's centre is at (0, radius, -radius). Zeroing x makes the slope a cylinder that
        // runs along local x.
        Vector3 fromCenter = locPos - new Vector3(0, radius, -radius);
        fromCenter.x = 0;
        float distLen = fromCenter.magnitude;
        Vector3 fromCenterNormal = fromCenter / distLen;
        // Points outside the circle get an outward normal at radius plus the half thickness.
        // Points inside get a normal toward the centre at radius minus it.
        if (distLen > radius)
        {
            normal = transform.TransformDirection(fromCenterNormal);
            point = transform.TransformPoint(locPos - fromCenter +
                fromCenterNormal * (radius + _halfTileThickness));
        }
        else
        {
            normal = transform.TransformDirection(-fromCenterNormal);
            point = transform.TransformPoint(locPos - fromCenter +
                fromCenterNormal * (radius - _halfTileThickness));
            
        }
    }

    private void GetTwistedWalkingParameters(
        ref Vector3 point, ref Vector3 normal, float twistLength, float twistAngle)
    {
        Vector3 locPos = transform.InverseTransformPoint(point);
        // Smooth bump in 0..1: at x = -twistLength it is 1 - 0.5/2^8 ≈ 0.998, at 0 it is 0.5, at
        // +twistLength about 0.002; far out on either side it returns to 0.5.
        float t = 0.5f / Mathf.Pow(2, 2 * Mathf.Pow(locPos.x / twistLength + 1, 2))
            - 0.5f / Mathf.Pow(2, 2 * Mathf.Pow(locPos.x / twistLength - 1, 2))
            + 0.5f;
        // This tilts local up around x by t times twistAngle. For example, at x = 0 the half twist
        // gives t = 0.5 and a tilt of -45 degrees.
        Vector3 locNormal = Quaternion.AngleAxis(t * twistAngle, Vector3.right) * Vector3.up;

        // Flip normal, if it's not facing "upwards"
        Vector3 locPointZY = new Vector3(0, locPos.y, locPos.z);
        // The normal's sign follows the point's yz offset, so it points toward the side the point
        // is on.
        float facingSign = Mathf.Sign(Vector3.Dot(locPointZY, locNormal));
        locNormal *= facingSign;

        Vector3 tanFor = Vector3.Cross(Vector3.right, locNormal);

        // This keeps x, slides the yz offset onto the surface along the tangent, then lifts the
        // point by the half thickness.
        point = transform.TransformPoint(Vector3.right * locPos.x +
                    Vector3.Project(locPointZY, tanFor) + locNormal * _halfTileThickness);
        normal = transform.TransformDirection(locNormal);
    }


}
