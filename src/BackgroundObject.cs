using UnityEngine;

public class BackgroundObject : MonoBehaviour {
    public Vector3 Offset;
    public float FarnessFactor = 0.15f;

    private void Update () {
        if (Time.timeScale == 0f) { // freeze position if the game is paused
            return;
        }
        // Follows the camera scaled by FarnessFactor: at 0.15, a camera move of 10 units moves
        // this 1.5 units.
        transform.position = (Camera.main.transform.position + Offset) * FarnessFactor;
    }
}
