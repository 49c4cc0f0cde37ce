/*
 * Sets this object's AudioSource to begin at a random time within its clip.
 */
using UnityEngine;

public class AudioTimeRandomizer : MonoBehaviour {
    private void Start () {
        var audio = GetComponent<AudioSource>();
        audio.time = Random.Range(0f, audio.clip.length);
    }
}
