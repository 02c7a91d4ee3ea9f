/*
 * Which audio channels are on: both, music only, effects only, or none.
 */
using UnityEngine;
using UnityEngine.Audio;
using Assets.Scripts.Model;

namespace Assets.Scripts
{
    public enum SoundManagerState
    {
        All,
        MusicOnly,
        SfxOnly,
        Mute
    }
}
