using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The start: creates what the first scene would hold (the GameManager, the SoundManager) and the login screen.
    /// </summary>
    public static class GameStart
    {
        [RuntimeInitializeOnLoadMethod]
        private static void OnLoad()
        {
            Debug.Log("Game start");

            var gameManager = new GameObject("GameManager");
            gameManager.tag = "NeverDestroy";
            gameManager.AddComponent<GameManager>();

            var soundManagerObject = new GameObject("SoundManager");
            soundManagerObject.tag = "NeverDestroy";
            var soundManager = soundManagerObject.AddComponent<SoundManager>();
            soundManager.MusicSource = soundManagerObject.AddComponent<AudioSource>();
            soundManager.MusicSource.clip = AudioClip.Create("Music", 1, 1, 44100, false);
            soundManager.MusicSource.loop = true;
            soundManager.SfxSource = soundManagerObject.AddComponent<AudioSource>();
            // blank placeholders named as the game plays them
            soundManager.SfxClips = new[] { "Valid", "Wrong", "coin", "increase" }
                .Select(clipName => AudioClip.Create(clipName, 1, 1, 44100, false)).ToArray();

            LoginScreen.Build();
        }
    }
}
