// Stand-in for XNA 3.1's audio (Microsoft.Xna.Framework.Audio): no sound is made. The sound bank
// gives a cue for any name; a cue plays from Play until Stop.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { Immediate }

    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile) { }
        public void Update() { }
        public void Dispose() { }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine engine, string waveBankFile) { }
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine engine, string soundBankFile) { }

        public Cue GetCue(string name)
        {
            return new Cue();
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void Dispose() { }
    }

    public class Cue
    {
        private bool playing;

        internal Cue()
        {
        }

        public bool IsPlaying { get { return playing; } }

        public void Play()
        {
            playing = true;
        }

        public void Stop(AudioStopOptions options)
        {
            playing = false;
        }
    }
}
