/*
 * Flips the object in front of it when powered. OnPowered finds the nearest rigidbody root along a
 * short forward ray. FlipAsync parents it to Grip and plays the flip animation and sound while
 * registered with Terminal, and StopFlipping undoes all of this. _isFlipping guards against
 * starting a second flip and against stopping twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flipper : MonoBehaviour {
    private const float _flipStrength = 5f;

    public Transform Grip;
    public Transform Symbol;
    public float SymbolSpeed = 300f;

    private AudioSource _audio;
    private Animation _animation;

    private Rigidbody _flippee;
    private Quaternion _initialFlippeeRotation;
    private bool _isFlipping;

    public Rigidbody Flippee { get { return _flippee; } }

    private void Awake () {
        _audio = GetComponent<AudioSource>();
        _animation = GetComponent<Animation>();
    }

    private void OnPowered () {
        if (_isFlipping)
            return;

        FindFlippee();
        if (_flippee != null) {
            _isFlipping = true;
            StartCoroutine("FlipAsync");
        }
    }

    public void StopFlipping (bool cancel = false) {
        if (_isFlipping) {
            StopCoroutine("FlipAsync");

            if (_audio.isPlaying) {
                _audio.Stop();
            }

            if (_animation.isPlaying) {
                _animation.Stop();
                _animation.Rewind();
            }

            if (_flippee != null) {
                // Unparenting puts the flippee back at the scene root, whatever its parent was
                // before.
                _flippee.transform.SetParent(null);
            }
            Grip.localRotation = Quaternion.identity;
            _flippee = null;
            _isFlipping = false;

            // When cancel is true the Terminal dispatch is left registered.
            if (!cancel) {
                Terminal.UnregisterDispatch(this, true);
            }
        }
    }

    public void FindFlippee () {
        var hits = new List<RaycastHit>(Physics.RaycastAll(transform.position + new Vector3(0.005f, 0.005f, 0.005f), transform.forward, 0.55f, (1 << gameObject.layer) | (1 << LayerMask.NameToLayer("Default")))); // flippee on our layer OR the default layer! hooray!
        // and the 0.005f thing is to avoid the ray from starting inside the triggerbox
        if (hits.Count > 0) {
            // RaycastAll does not return hits in order, so they are sorted to take the closest.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));

            // go up the tree to find the object with the rigidbody
            Transform tr = hits[0].transform;
            // The rigidbody is looked for on the topmost ancestor only; if that root has none, no
            // flip starts.
            while (tr.parent != null) {
                tr = tr.parent;
            }

            _flippee = tr.GetComponent<Rigidbody>();
            if (_flippee != null) {
                _flippee.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }
        }
    }

    private IEnumerator FlipAsync () {
        Terminal.RegisterDispatch(this);

        _flippee.transform.SetParent(Grip);

        // Heavier objects flip slower: mass 10 gives 2 s, and a 1 s clip then plays at speed 0.5
        // to stretch over it.
        float flipDuration = _flippee.mass / _flipStrength;
        var flipAnim = _animation["flip"];
        flipAnim.speed = flipAnim.length / flipDuration;
        _animation.Play();

        _audio.time = Random.Range(0f, _audio.clip.length); // Random-ness!
        _audio.Play();

        while (_animation.isPlaying) {
            Symbol.Rotate(0f, 0f, SymbolSpeed * Time.deltaTime); // vroom vroom
            yield return null;
        }

        // Normal completion unregisters from Terminal through StopFlipping.
        StopFlipping();
    }
}
