/*
 * Plays looped music and one-shot sounds through the AudioSource on the same object, loading each
 * clip by its Resources path; Awake stores the latest instance in a static field for shared use.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

    public static SoundManager instance;
    private AudioSource source;

    void Awake () {
        instance = this;
        source = GetComponent<AudioSource>();
    }

    public void playMusic(string path) {
        source.clip = Resources.Load<AudioClip>(path);
        source.loop = true;
        source.Play();
    }

    public void playSound(string path) {
        source.PlayOneShot(Resources.Load<AudioClip>(path));
    }
}
