/*
 * Unlocks the No Escape achievement once the player, standing on a given ground, has looked at a
 * nearby target that faces back for 0.75 s in total.
 */
using UnityEngine;

public class NoEscapeAchievement : MonoBehaviour {
    public Transform Target;
    public Transform Ground;

    private float _stareTime;
    private Player _player;

    private void Update () {
        // Player.Instance is fetched lazily, and the frame is skipped while it is still null.
        if (_player == null) {
            _player = Player.Instance;
        }
        if (_player == null) {
            return;
        }

        if (_player.Ground == Ground) {
            Vector3 eyesToTarget = Target.position - _player.Eyes.position;
            float eyesTargetAngle = Vector3.Angle(_player.Eyes.forward, eyesToTarget); // let me look towards the target!
            float targetPlayerAngle = Vector3.Angle(Target.forward, -eyesToTarget); // let the target look towards me!

            if (eyesTargetAngle <= 30f && targetPlayerAngle <= 85f && eyesToTarget.magnitude <= 2f) {
                _stareTime += Time.deltaTime;
            }
            // Stare time is never reset, so short glances add up; destroying this component keeps
            // the unlock to once.
            if (_stareTime >= 0.75f) {
                AwFuckYeah();
            }
        }
    }

    private void AwFuckYeah () {
        SocialManager.Instance.UnlockAchievement(AchievementID.NoEscape);
        Destroy(this);
    }
}
