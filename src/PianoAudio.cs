/*
 * Plays the twelve pitch classes through one AudioSource. Awake fills the clip table from
 * inspector samples and, when enabled, synthesizes the missing pitches as decaying sine partials.
 * The generated flags mark which clips were created here, so that OnDestroy frees only those.
 * PlayPhrase is a coroutine that plays a phrase note by note, and then strikes a three-note chord
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WrongKey
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AudioSource))]
    public sealed class PianoAudio : MonoBehaviour
    {
        const int SampleRate = 44100;
        const double Tau = 6.283185307179586;

        [SerializeField]
        AudioClip[] noteSamples = new AudioClip[12];
        [SerializeField]
        bool synthesizeMissingNotes = true;
        [SerializeField, Range(0f, 1f)]
        float noteVolume = .75f;
        [SerializeField, Range(0f, 1f)]
        float chordVolume = .48f;
        [SerializeField]
        float synthesizedDuration = 1.6f;
        [SerializeField]
        float delayBetweenNotes = .22f;
        [SerializeField]
        float chordDelay = .12f;

        /// <summary>
        /// Indexed by pitch 0..11; an entry stays null when there is no sample and synthesis is
        /// off, and Play then skips that pitch.
        /// </summary>
        readonly AudioClip[] clips = new AudioClip[12];
        readonly bool[] generated = new bool[12];

        [SerializeField]
        AudioSource source;
        [SerializeField]
        bool muted;

        public bool Muted { get => muted; set => muted = value; }

        void Awake()
        {
            if (source == null) source = GetComponent<AudioSource>();
            if (source == null) source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 0f;

            for (int pitch = 0; pitch < clips.Length; pitch++)
            {
                // Tolerates a null or shorter sample array by treating absent entries as missing.
                AudioClip sample = noteSamples != null && pitch < noteSamples.Length ? noteSamples[pitch] : null;
                if (sample != null)
                {
                    clips[pitch] = sample;
                    continue;
                }

                if (!synthesizeMissingNotes) continue;
                clips[pitch] = Synthesize(pitch, synthesizedDuration);
                generated[pitch] = true;
            }
        }

        AudioClip Synthesize(int pitch, float duration)
        {
            // At 44100 Hz the default 1.6 s gives 70560 mono frames.
            int frames = (int)(SampleRate * duration);
            float[] waveform = new float[frames];
            double frequency = Music.Frequency(pitch);
            for (int index = 0; index < frames; index++)
            {
                double seconds = index / (double)SampleRate;
                // The attack is a 6 ms ramp, e.g. 0.5 at 3 ms; the release fades over the last 120
                // ms toward zero at the final frame.
                double attack = Math.Min(1.0, seconds / 0.006);
                double release = Math.Min(1.0, (duration - seconds) / 0.12);
                // Four partials at near-integer multiples of the frequency, each decaying faster
                // the higher it is, summed and scaled by 0.35.
                double fundamental = Math.Sin(Tau * frequency * seconds) * Math.Exp(-2.6 * seconds);
                double bellTone = 0.32 * Math.Sin(Tau * frequency * 2.002 * seconds) * Math.Exp(-4.0 * seconds);
                double hammerTone = 0.16 * Math.Sin(Tau * frequency * 3.005 * seconds) * Math.Exp(-6.5 * seconds);
                double strike = 0.07 * Math.Sin(Tau * frequency * 7.013 * seconds) * Math.Exp(-32.0 * seconds);
                waveform[index] = (float)((fundamental + bellTone + hammerTone + strike) * attack * release * .35);
            }
            AudioClip clip = AudioClip.Create("Piano_" + pitch, frames, 1, SampleRate, false);
            clip.SetData(waveform, 0);
            return clip;
        }

        public void Play(int pitch) => Play(pitch, noteVolume);
        /// <summary>
        /// Silently ignores mute, a missing source, an out-of-range pitch or a missing clip.
        /// </summary>
        public void Play(int pitch, float volume) { if (!Muted && source != null && pitch >= 0 && pitch < clips.Length && clips[pitch] != null) source.PlayOneShot(clips[pitch], volume); }

        /// <summary>
        /// Must be run as a coroutine. Its realtime waits ignore Time.timeScale, and onNote fires
        /// just before each note sounds.
        /// </summary>
        public IEnumerator PlayPhrase(IList<PlayedNote> phrase, Action<int> onNote)
        {
            for (int index = 0; index < phrase.Count; index++)
            {
                int pitch = phrase[index].Pitch;
                onNote?.Invoke(pitch);
                Play(pitch);
                yield return new WaitForSecondsRealtime(delayBetweenNotes);
            }
            yield return new WaitForSecondsRealtime(chordDelay);
            if (phrase.Count == 3 && Music.Detect(new[] { phrase[0].Pitch, phrase[1].Pitch, phrase[2].Pitch }).Kind != ChordKind.None)
            {
                // Ударяем и одновременно, и последовательно: слушатель слышит
                // аккорд, но ещё и проверяет, какие ноты на него приходят.
                foreach (PlayedNote note in phrase) Play(note.Pitch, chordVolume);
                // Holds the coroutine open so the chord can ring before the caller resumes.
                yield return new WaitForSecondsRealtime(.30f);
            }
        }

        /// <summary>
        /// Sample assets are not destroyed; only synthesized clips are.
        /// </summary>
        void OnDestroy()
        {
            for (int pitch = 0; pitch < clips.Length; pitch++)
                if (generated[pitch] && clips[pitch] != null) Destroy(clips[pitch]);
        }
    }
}
