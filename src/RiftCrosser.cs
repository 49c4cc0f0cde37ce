/*
 * Caches this object's collider for rifts and keeps the object in the Level's crosser list while
 * it is enabled. CanCross, on by default, lets other code block dimension crossing.
 */
using UnityEngine;

public class RiftCrosser : MonoBehaviour
{
	private Collider _mainCollider;
	[System.NonSerialized]
	public bool CanCross = true;

	#region Properties

	public Collider MainCollider { get { return _mainCollider; } }

	#endregion

	#region Events handling

	private void Awake()
	{
		_mainCollider = GetComponent<Collider>();
	}

	private void OnEnable()
	{
		if (Level.Instance != null)
			Level.Instance.RegisterRiftCrosser(this);
	}

	private void OnDisable()
	{
		if (Level.Instance != null)
			Level.Instance.UnregisterRiftCrosser(this);
	}

	#endregion
}
