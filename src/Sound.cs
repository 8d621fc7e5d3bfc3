/*
 * Keeps one audio engine, wave bank and sound bank in static fields and plays cues picked by a
 * Sounds value used as an index into cueNames. Initialize must run before Play, PlayCue, Update or
 * Shutdown, because all of them use the fields it sets.
 */
using Microsoft.Xna.Framework.Audio;

namespace Spacewar
{
    /// <summary>
    /// Soundsystem
    /// </summary>
    public static class Sound
    {
        /// <summary>
        /// The order must match the Sounds values: the member whose integer is k plays entry k.
        /// </summary>
        static private string[] cueNames = new string[] {"SpitFly",
              "ShootTongue",
              "FallingFly",
              "Swallow",
              "Flee",
              "Flight",
              "Drop",
              "Insects",
              "Flying",
              "Boing",
              "GameMusic",
              "MenuMusic",
              "VictoryMusic",
              "MenuOK",
              "MenuCancel",
              "MenuQuaken",
              "MenuQuaken2",
              "StillHungry",
              "WellDone",
              "VolumeExplosion2",
              "Bells",
              "biogun",
              "Respawn"
        };

        static private AudioEngine engine;
        static private WaveBank wavebank;
        static private SoundBank soundbank;

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="sound">sound to play</param>
        public static Cue Play(Sounds sound)
        {
            // A value past the end of the table returns null instead of a cue.
            if ((int)sound >= cueNames.Length)
                return null;

            // Unlike PlayCue, this returns the playing Cue so the caller can later pass it to
            // Stop.
            Cue cue = soundbank.GetCue(cueNames[(int)sound]);
            cue.Play();
    
            return cue;
        }

        public static void PlayCue(Sounds sound)
        {
            if ((int)sound >= cueNames.Length)
                return ;

            // Starts the cue without keeping a handle, so it cannot be stopped through Stop.
            soundbank.PlayCue(cueNames[(int)sound]);
        }

        /// <summary>
        /// Update the soundsystem
        /// </summary>
        public static void Update()
        {
            engine.Update();
        }

        public static void Stop(Cue cue)
        {
            // Halts the cue at once rather than letting it release.
            cue.Stop(AudioStopOptions.Immediate);
        }


        /// <summary>
        /// Initialize soundsystem
        /// </summary>
        public static void Initialize()
        {
            engine = new AudioEngine(SpacewarGame.Settings.MediaPath + @"audio\FrogGame.xgs");
            wavebank = new WaveBank(engine, SpacewarGame.Settings.MediaPath + @"audio\Wave Bank.xwb");
            soundbank = new SoundBank(engine, SpacewarGame.Settings.MediaPath + @"audio\Sound Bank.xsb");
        }

        /// <summary>
        /// Shut down sound system
        /// </summary>
        public static void Shutdown()
        {
            // Releases the banks before the engine they were created on, the reverse of the order
            // in Initialize.
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }
    }
}
