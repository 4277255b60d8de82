/*
 * Plays clips, stingers and music. Immediate calls return the AudioSource, delayed PlayClip calls
 * return a PlayClipTask, and delayed stinger and music calls return nothing. Clips are named by
 * string or given as ExtendedAudioClip, and the pan variants take a float pan.
 */
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Services
{
    public interface ISoundManager
    {
        AudioSource PlayClip(string clip);
        AudioSource PlayClipWithPan(string clip, float pan);
        AudioSource PlayClipWithPan(ExtendedAudioClip clip, float pan);
        PlayClipTask PlayClip(string clip, float delay);
        PlayClipTask PlayClip(string clip, float delay, float duration);
        AudioSource PlayClip(ExtendedAudioClip clip);
        AudioSource PlayStinger(string stinger);
        void PlayStinger(string stinger, float delay);
        AudioSource PlayMusic(string music);
        void PlayMusic(string music, float delay);
    }
}
