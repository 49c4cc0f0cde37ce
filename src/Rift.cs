/*
 * Lets registered rift crossers pass through a disk into the opposite dimension, and shows that
 * dimension through the disk. Each LateUpdate, a crosser that comes within range on the front side
 * is tracked and stops colliding with the disk and barriers. If a tracked crosser reaches the back
 * side while CanCross is set, it is moved to the opposite dimension and Crossed is raised. A
 * camera created in Start rides on the main camera and renders the opposite dimension into a
 * texture on the rift's material, clipped at the rift plane.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void RiftCrossedHandler(Rift rift, RiftCrosser crosser, Dimension startDimension, Dimension targetDimension);

public class Rift : MonoBehaviour
{
	public const float Radius = 1.0f;

	public Collider DiskCollider;
    public Collider[] AdditionalBarriers;

	private Renderer _renderer;
	private Camera _riftCamera;

	/// <summary>
	/// Crossers that entered range from the front. Only these can cross, so a crosser passing from
	/// the back to the front is not moved.
	/// </summary>
	private HashSet<RiftCrosser> _potentialCrossers;
	private bool _isVisible;
	private float _distToCamera;
	private bool _firstTime;

	public event RiftCrossedHandler Crossed;

	#region Properties

	public Camera RiftCamera { get { return _riftCamera; } }
	public float DistanceToCamera { get { return _distToCamera; } }

	#endregion

	#region Events handling

	private void Awake()
	{
		_renderer = GetComponent<Renderer>();
		_potentialCrossers = new HashSet<RiftCrosser>();
		_firstTime = true;
	}

	private void OnDestroy()
	{
		// The camera's object under the main camera and its render target go with the rift.
		if (_riftCamera != null)
		{
			Destroy(_riftCamera.targetTexture);
			Destroy(_riftCamera.gameObject);
		}
	}

	private void Start()
	{
		GameObject riftCameraPrefab = Resources.Load<GameObject>("rift_camera");
		GameObject riftCameraObject = Instantiate(riftCameraPrefab);
		riftCameraObject.name = riftCameraPrefab.name;

		riftCameraObject.transform.position = Camera.main.transform.position;
		riftCameraObject.transform.rotation = Camera.main.transform.rotation;
		// Placed at the main camera's pose and parented to it, so it follows the view without
		// being moved here.
		riftCameraObject.transform.SetParent(Camera.main.transform);

		_riftCamera = riftCameraObject.GetComponent<Camera>();
		_riftCamera.nearClipPlane = Camera.main.nearClipPlane;
		_riftCamera.farClipPlane = Camera.main.farClipPlane;
		CreateTargetTexture();
		// Draws the neutral layers plus the opposite dimension's layer; e.g. a rift in Positive
		// draws the Negative layer over the negative background color.
		_riftCamera.cullingMask = LevelCamera.Instance.NeutralCullingMask |
			(1 << DimensionUtils.DimensionToLayer(DimensionUtils.GetOppositeDimension(DimensionUtils.GetDimension(this))));

		if (DimensionUtils.GetDimension(this) == Dimension.Positive)
			_riftCamera.backgroundColor = LevelCamera.Instance.NegativeBackgroundColor;
		else
			_riftCamera.backgroundColor = LevelCamera.Instance.PositiveBackgroundColor;
	}

	private void CreateTargetTexture()
	{
		if (_riftCamera != null)
		{
			// The previous texture is destroyed first, since this runs again when video settings
			// change.
			if (_riftCamera.targetTexture != null)
				Destroy(_riftCamera.targetTexture);

			// This is ridiculous, but unless Unity explicitly gets told to create the color buffer with the aa count, it'll render everything incorrectly
			Resolution resolution = Game.Instance.Config.Video.Resolution;
			_riftCamera.targetTexture = new RenderTexture(resolution.width, resolution.height, 24, RenderTextureFormat.Default);
			_riftCamera.targetTexture.filterMode = FilterMode.Point;
			// QualitySettings.antiAliasing is 0 when antialiasing is off, but a render texture
			// needs at least 1 sample.
			_riftCamera.targetTexture.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);
			_renderer.material.SetTexture("_TargetTex", _riftCamera.targetTexture);
		}
	}

	private void LateUpdate()
	{
		foreach (RiftCrosser riftCrosser in Level.Instance.RiftCrossers)
		{
			// Crosser position in rift-local space: z gives the side of the disk, and the squared
			// length is compared with Radius, so with Radius 1 the crosser must be within one
			// local unit.
			Vector3 riftCrosserPosition = transform.InverseTransformPoint(riftCrosser.transform.position);
			bool isCrosserInFront = riftCrosserPosition.z >= 0.0f;
			bool isCrosserWithinRange = riftCrosserPosition.sqrMagnitude < Radius;

			Collider mainCollider = riftCrosser.MainCollider;
			Collider playerCollider = Player.Instance.MainCollider;

			// Leaving range ends tracking and turns collisions with the disk and barriers back on;
			// if the crosser is the player, the player also stops ignoring them as ground.
			if (!isCrosserWithinRange && _potentialCrossers.Contains(riftCrosser))
			{
				_potentialCrossers.Remove(riftCrosser);
				if (mainCollider != null)
				{
					Physics.IgnoreCollision(mainCollider, DiskCollider, false);
                    foreach (var col in AdditionalBarriers)
                    {
                        Physics.IgnoreCollision(mainCollider, col, false);
                    }

					if (mainCollider == playerCollider)
					{
                        Player.Instance.RemoveIgnoredGroundObject(DiskCollider);
                        foreach (var col in AdditionalBarriers)
                        {
                            Player.Instance.RemoveIgnoredGroundObject(col);
                        }
					}
				}
			}

			if (isCrosserInFront)
			{
				// Entering range on the front side starts tracking, lets the crosser pass through
				// the disk and barriers, and for the player stops treating them as ground.
				if (isCrosserWithinRange && !_potentialCrossers.Contains(riftCrosser))
				{
					_potentialCrossers.Add(riftCrosser);
					if (mainCollider != null)
					{
						Physics.IgnoreCollision(mainCollider, DiskCollider);
                        foreach (var col in AdditionalBarriers)
                        {
                            Physics.IgnoreCollision(mainCollider, col);
                        }

						if (mainCollider == playerCollider)
						{
                            Player.Instance.AddIgnoredGroundObject(DiskCollider);
                            foreach (var col in AdditionalBarriers)
                            {
                                Player.Instance.AddIgnoredGroundObject(col);
                            }
						}

					}
				}
			}
			else
			{
				// The range check above has already untracked any crosser that is out of range, so
				// only a tracked crosser still in range crosses. Either way, the crosser is
				// untracked and its collisions are restored below.
				if (riftCrosser.CanCross && _potentialCrossers.Contains(riftCrosser))
				{
					Dimension fromDimension = DimensionUtils.GetDimension(this);
					Dimension toDimension = DimensionUtils.GetOppositeDimension(fromDimension);

					DimensionUtils.SetDimension(riftCrosser, toDimension, true);
					if (Crossed != null)
						Crossed(this, riftCrosser, fromDimension, toDimension);

				}

				_potentialCrossers.Remove(riftCrosser);
				if (mainCollider != null)
				{
					Physics.IgnoreCollision(mainCollider, DiskCollider, false);
                    foreach (var col in AdditionalBarriers)
                    {
                        Physics.IgnoreCollision(mainCollider, col, false);
                    }


					if (mainCollider == playerCollider)
					{
                        Player.Instance.RemoveIgnoredGroundObject(DiskCollider);
                        foreach (var col in AdditionalBarriers)
                        {
                            Player.Instance.RemoveIgnoredGroundObject(col);
                        }
					}
				}
			}
		}

		// Update the rift camera

		Vector3 displacementToCamera = _riftCamera.transform.position - transform.position;
		// Positive when the camera is on the disk's forward side; the rift camera and renderer are
		// enabled only then.
		float signedDistToCamera = Vector3.Dot(displacementToCamera, transform.forward);

		// Don't disable the rift camera the very first frame to make sure it has a chance to render at least once
		if (!_firstTime)
		{
			_riftCamera.enabled = signedDistToCamera > 0.0f;
			_renderer.enabled = _riftCamera.enabled;
		}

		_distToCamera = displacementToCamera.magnitude;

		if (_riftCamera.enabled)
		{
			_riftCamera.fieldOfView = Camera.main.fieldOfView;
			// Resetting drops last frame's oblique matrix so the copied field of view takes
			// effect.
			_riftCamera.ResetProjectionMatrix();

			// The plane's distance term is signedDist minus 0.01, so this threshold keeps it at
			// least 0.01; nearer the rift, the plain projection from the reset is used.
			if (signedDistToCamera > 0.02f)
			{
				// Calculate oblique matrix
				Plane p = new Plane(_riftCamera.transform.InverseTransformDirection(transform.forward), -(signedDistToCamera - 0.01f));
				Vector4 clipPlane = new Vector4(-p.normal.x, -p.normal.y, p.normal.z, p.distance);
				// Replaces the near plane with one parallel to the rift, so geometry on the
				// camera's side of the rift is cut away.
				_riftCamera.projectionMatrix = _riftCamera.CalculateObliqueMatrix(clipPlane);
			}
		}
		_firstTime = false;
	}

	#endregion

	#region Game settings handlers

	private void OnVideoConfigApplied(GameVideoConfig videoConfig)
	{
		// Rebuilt so the texture follows the new resolution and antialiasing.
		CreateTargetTexture();
	}

	private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
	{
		CreateTargetTexture();
	}

	#endregion

	public int CompareTo(object other)
	{
		// Compares the other rift's distance with this one's, so sorting puts farther rifts first;
		// e.g. this rift at 2 and the other at 5 returns 1.
		return (other as Rift)._distToCamera.CompareTo(_distToCamera);
	}
}
