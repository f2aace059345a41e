// Stand-in for UnityEngine.AudioSource and AudioListener: playback state only (nothing sounds).
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public int priority { get; set; } = 128;

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public float time { get; set; }

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Stays playing until Stop or Pause; Unity's isPlaying turns false when a non-looping clip
        /// ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void Pause() => isPlaying = false;

        public void UnPause() => isPlaying = clip != null;

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
