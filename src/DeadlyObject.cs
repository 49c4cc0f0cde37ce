/*
 * Respawns the living player with this object's cause of death when it touches either a solid
 * collider or a trigger, playing the hit sound first.
 */
using UnityEngine;

public class DeadlyObject : MonoBehaviour {
    public PlayerCauseOfDeath CauseOfDeath;
    public AudioClip HitSound;

    private void OnCollisionEnter (Collision collision) {
        if (collision.collider == Player.Instance.MainCollider) {
            if (Player.Instance.LifeState != PlayerLifeState.Alive) {
                return;
            }

            AudioSource.PlayClipAtPoint(HitSound, collision.contacts[0].point);
            Level.Instance.RespawnPlayer(CauseOfDeath);
        }
    }

    private void OnTriggerEnter (Collider other) {
        if (other == Player.Instance.MainCollider) {
            if (Player.Instance.LifeState != PlayerLifeState.Alive) {
                return;
            }

            // Trigger callbacks carry no contact points, so the sound plays at this object's
            // position instead.
            AudioSource.PlayClipAtPoint(HitSound, transform.position);
            Level.Instance.RespawnPlayer(CauseOfDeath);
        }
    }
}
