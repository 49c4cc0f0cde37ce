/*
 * Plays the assigned clip as a one-shot sound at the world origin.
 */
using UnityEngine;

public class InterfaceSound : MonoBehaviour
{
    public AudioClip Clip;

    public void PlayInterfaceSound()
    {
        AudioSource.PlayClipAtPoint(Clip, Vector3.zero);
    }
}
