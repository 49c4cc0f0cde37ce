using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The openings of a wire piece, in its local space: Cap +forward, Straight +-forward,
/// Corner +forward and +right, Tee +forward and +-right, Cross +-forward and +-right.
/// </summary>
public enum PipeShape
{
	Cap,
	Straight,
	Corner,
	Tee,
	Cross
}

/// <summary>
/// One piece of the pipe network, on a one-unit grid and in the dimension of its layer. It moves a
/// pulse from the opening it came in by to its centre, then out through every other opening, and
/// hands it on to the wire of the same dimension whose opening meets that one.
/// </summary>
public class Wire : MonoBehaviour
{
	public PipeShape Shape;

	#region Pulse handling

	/// <summary>
	/// The pulse enters travelling along direction, time seconds of its run already spent.
	/// </summary>
	public void AcceptIncomingPulse(Pulse pulse, Vector3 direction, float time)
	{
		StartCoroutine(CarryPulseAsync(pulse, direction, time));
	}

	/// <summary>
	/// Stops every pulse this wire is carrying; they stay where they are.
	/// </summary>
	public void ClearActivity()
	{
		StopAllCoroutines();
	}

	private IEnumerator CarryPulseAsync(Pulse pulse, Vector3 direction, float time)
	{
		Vector3 centre = transform.position;

		// Half a unit from the entry opening to the centre. Time left over from one leg is carried
		// on to the next, and then to the next wire.
		while (time * Pulse.Speed < 0.5f)
		{
			pulse.transform.position = centre - direction * (0.5f - time * Pulse.Speed);
			yield return null;
			time += Time.deltaTime;
		}
		time -= 0.5f / Pulse.Speed;
		pulse.transform.position = centre;

		var exits = new List<Vector3>();
		foreach (Vector3 opening in GetOpenings())
		{
			if (Vector3.Distance(opening, -direction) > 0.01f)
				exits.Add(opening);
		}

		// The line ends here: whatever sits at the centre, such as a flipper, gets the power.
		if (exits.Count == 0)
		{
			foreach (GameObject go in FindObjectsOfType<GameObject>())
			{
				if (Vector3.Distance(go.transform.position, centre) <= 0.01f)
					go.SendMessage("OnPowered", SendMessageOptions.DontRequireReceiver);
			}
			Terminal.UnregisterDispatch(pulse, true);
			Destroy(pulse.gameObject);
			yield break;
		}

		// The pulse takes the first exit; each other exit gets a new pulse of its own.
		var pulses = new List<Pulse> { pulse };
		for (int i = 1; i < exits.Count; i++)
			pulses.Add(SpawnPulse(centre));

		// Half a unit from the centre out to each exit opening.
		while (time * Pulse.Speed < 0.5f)
		{
			for (int i = 0; i < exits.Count; i++)
				pulses[i].transform.position = centre + exits[i] * (time * Pulse.Speed);
			yield return null;
			time += Time.deltaTime;
		}
		time -= 0.5f / Pulse.Speed;

		for (int i = 0; i < exits.Count; i++)
		{
			Wire next = FindWireMeeting(exits[i]);
			if (next != null)
				next.AcceptIncomingPulse(pulses[i], exits[i], time);
			else
				Destroy(pulses[i].gameObject);
		}
	}

	#endregion

	#region Helpers

	/// <summary>
	/// The openings as world directions.
	/// </summary>
	private List<Vector3> GetOpenings()
	{
		var openings = new List<Vector3> { Vector3.forward };
		if (Shape == PipeShape.Straight || Shape == PipeShape.Cross)
			openings.Add(-Vector3.forward);
		if (Shape == PipeShape.Corner || Shape == PipeShape.Tee || Shape == PipeShape.Cross)
			openings.Add(Vector3.right);
		if (Shape == PipeShape.Tee || Shape == PipeShape.Cross)
			openings.Add(-Vector3.right);

		for (int i = 0; i < openings.Count; i++)
			openings[i] = transform.rotation * openings[i];
		return openings;
	}

	/// <summary>
	/// The wire of this dimension whose centre lies one unit out through the opening and which has
	/// an opening pointing back, or null.
	/// </summary>
	private Wire FindWireMeeting(Vector3 opening)
	{
		Dimension dimension = DimensionUtils.GetDimension(this);
		foreach (Wire wire in FindObjectsOfType<Wire>())
		{
			if (DimensionUtils.GetDimension(wire) != dimension
				|| Vector3.Distance(wire.transform.position, transform.position + opening) > 0.01f)
				continue;

			foreach (Vector3 otherOpening in wire.GetOpenings())
			{
				if (Vector3.Distance(otherOpening, -opening) <= 0.01f)
					return wire;
			}
		}
		return null;
	}

	private Pulse SpawnPulse(Vector3 position)
	{
		var pulsePrefab = Resources.Load<GameObject>("pulse");
		var pulseGo = Instantiate(pulsePrefab, position, Quaternion.identity) as GameObject;
		var newPulse = pulseGo.GetComponent<Pulse>();

		newPulse.name = pulsePrefab.name;
		DimensionUtils.SetDimension(newPulse, DimensionUtils.GetDimension(this), true);
		Terminal.RegisterDispatch(newPulse);
		Pulse.Generation++;
		return newPulse;
	}

	#endregion
}
