using System;
using Fox.Helpers;
using UnityEngine;

/// <summary>
/// A clip with the volume and looping it is played with, named for AudioClipDictionary look-ups
/// (the name is the key). In the global namespace, as the Fox and Valdaro files that use it import
/// no common namespace of their own.
/// </summary>
[Serializable]
public class ExtendedAudioClip : IFieldDictionaryItem<string>
{
    [SerializeField] private string _name;
    [SerializeField] private AudioClip _clip;
    [SerializeField] private float _volume = 1f;
    [SerializeField] private bool _looping;

    public string Key => _name;

    public string Name => _name;

    public AudioClip Clip => _clip;

    public float Volume => _volume;

    public bool Looping => _looping;
}
