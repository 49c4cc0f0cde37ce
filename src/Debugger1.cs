/*
 * Shows the operation time, frame and frame delta of a ScriptedTrack in three UI texts, refreshed
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Debugger1 : MonoBehaviour {
    public ScriptedTrack Track;
    public Text OpTimeText;
    public Text OpFrameText;
    public Text OpDeltaText;

    private void Update () {
        OpTimeText.text = Track.OperationTime.ToString("0.000");
        OpFrameText.text = Track.OperationFrame.ToString();
        OpDeltaText.text = Track.OperationFrameDelta.ToString("0.000");
    }
}
