/*
 * Serializable settings for one sound: a name, a clip, a volume from 0 to 1, a pitch from 0.1 to
 * 3, and looping. It also holds an AudioSource that is hidden from the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class Sound {
    public string name;
    public AudioClip clip;
    [Range(0f, 1f)]
    public float volume;
    [Range(0.1f, 3f)]
    public float pitch;
    public bool loop;
    [HideInInspector]
    public AudioSource source;
}
