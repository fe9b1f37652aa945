// Stand-in of Unity's AudioSource and AudioClip for running the mod library without Unity: they hold values, nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
