/*
 * Unlocks the Style achievement when, after entering this trigger and leaving the ground, the
 * player turns at least a full circle of look input within two seconds and dies by laser while in
 * the Negative dimension.
 */
using System.Collections;
using UnityEngine;

public class StyleAchievement : MonoBehaviour {
    private bool _died;
    private bool _diedByLaser;

    private void Start () {
        Level.Instance.PlayerDied += OnPlayerDied;
    }

    private void OnDestroy () {
        if (Level.Instance != null) {
            Level.Instance.PlayerDied -= OnPlayerDied;
        }
    }

    private void OnPlayerDied (PlayerCauseOfDeath causeOfDeath) {
        _died = true;
        _diedByLaser = (causeOfDeath == PlayerCauseOfDeath.Laser);
    }

    private void OnTriggerEnter (Collider other) {
        // Re-entering restarts tracking from scratch.
        StopAllCoroutines();
        StartCoroutine("TrackProgressAsync");
    }

    private IEnumerator TrackProgressAsync () {
        float elapsedTime = 0f, angularDelta = 0f;
        // Clearing the flags means only deaths during this attempt count.
        _died = false;
        _diedByLaser = false;

        var player = Player.Instance;
        while (player.IsGrounded) {
            yield return null;
        }

        // The loop ends after two seconds or on death; a timeout leaves _diedByLaser false, so
        // only a laser death can unlock.
        while (elapsedTime <= 2f && !_died) {
            if (player.CurrentTile != null) { // the player transformed back to normal
                yield break;
            }

            angularDelta += Controls.Look.x;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (Mathf.Abs(angularDelta) >= 360f && player.GetDimension() == Dimension.Negative && _diedByLaser) {
            AwFuckYeah();
        }
    }

    private void AwFuckYeah () {
        SocialManager.Instance.UnlockAchievement(AchievementID.Style);
        Destroy(this);
    }
}
