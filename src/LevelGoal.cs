/*
 * Signals the level's goal when the live player enters its trigger from above and roughly upright,
 * playing a sound and then raising Reached.
 */
using UnityEngine;

public delegate void LevelGoalReachedHandler();

public class LevelGoal : MonoBehaviour
{
    public AudioClip ReachedSound;

    private static LevelGoal _instance;

    public float MarkerHeight = 1.6f;

    public static LevelGoal Instance => _instance;

    public event LevelGoalReachedHandler Reached;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void Update()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Player.Instance.MainCollider && Player.Instance.LifeState == PlayerLifeState.Alive)
        {
            // A local y above 0 means the player's origin is on the upper side of the goal's
            // pivot.
            if (transform.InverseTransformPoint(other.transform.position).y > 0.0f)
            {
                // InverseTransformDirection keeps a unit vector's length, so y is the cosine of
                // the angle between the two up axes; above 0.75 allows a tilt of up to about 41
                // degrees.
                if (transform.InverseTransformDirection(other.transform.up).y > 0.75f)
                {
                    AudioSource.PlayClipAtPoint(ReachedSound, transform.position);

                    if (Reached != null)
                    {
                        Reached();
                    }
                }
            }
        }
    }
}
