/*
 * Piano keyboard view that finds its key children, labels each key by its own pitch, and relays
 * key clicks and listen requests as pitch events. Keys are collected and configured in Awake
 * before OnEnable subscribes to them, and they are unsubscribed on disable. Render asks the Battle
 * about each key's pitch and passes availability, selection, fatigue, lock, resonance, scar and
 * key membership to the key view. Flash highlights every key that shares a given pitch.
 */
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    /// <summary>
    /// View-only piano. A, W, S, E, D, F, T, G, Y, H, U and J are shown as the
    /// hotkeys for C through B.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CanvasKeyboardView : MonoBehaviour
    {
        /// <summary>
        /// Indexed by pitch 0 to 11, so pitch 1 gets C# and its hotkey W. The two arrays must stay
        /// the same length.
        /// </summary>
        private static readonly string[] Labels =
        {
            "C", "C#", "D", "Eb", "E", "F", "F#", "G", "Ab", "A", "Bb", "B"
        };

        private static readonly string[] Hotkeys =
        {
            "A", "W", "S", "E", "D", "F", "T", "G", "Y", "H", "U", "J"
        };

        [SerializeField] private bool findKeysInChildren = true;
        [SerializeField] private CanvasPianoKeyView[] keys;

        public event System.Action<int> PitchPressed;
        public event System.Action<int> PitchListenRequested;

        private void Awake()
        {
            // Awake runs before OnEnable, so keys are collected and configured before Subscribe
            // walks the array.
            CollectKeys();
            ConfigureKeys();
        }

        private void OnEnable()
        {
            Subscribe(true);
        }

        private void OnDisable()
        {
            Subscribe(false);
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, filling keys for the
        /// inspector.
        /// </summary>
        private void Reset()
        {
            CollectKeys();
            ConfigureKeys();
        }

        public void Render(Battle game, bool interactive)
        {
            if (game == null || keys == null)
                return;

            for (int i = 0; i < keys.Length; i++)
            {
                CanvasPianoKeyView key = keys[i];
                if (key == null)
                    continue;

                int pitch = key.Pitch;
                bool selected = game.IsPitchUsed(pitch);
                // Fatigue and Scars are bounds-checked because a key's pitch may fall outside
                // those arrays; LockedPitch and ResonantPitch are plain comparisons.
                bool fatigued = pitch >= 0 && pitch < game.Fatigue.Length && game.Fatigue[pitch];
                bool locked = game.LockedPitch == pitch;
                bool resonant = game.ResonantPitch == pitch;
                bool scarred = pitch >= 0 && pitch < game.Scars.Length && game.Scars[pitch];
                bool inKey = Music.InKey(pitch, game.Tonic);

                key.Render(interactive, game.Available(pitch), selected, fatigued, locked, resonant, scarred, inKey);
            }
        }

        /// <summary>
        /// Every key with a matching pitch flashes; an unmatched pitch flashes nothing.
        /// </summary>
        public void Flash(int pitch)
        {
            if (keys == null)
                return;

            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] != null && keys[i].Pitch == pitch)
                    keys[i].Flash();
            }
        }

        /// <summary>
        /// Keys assigned by hand take priority: children are searched only when the flag is on and
        /// the array is empty. Inactive children are included.
        /// </summary>
        private void CollectKeys()
        {
            if (!findKeysInChildren)
                return;
            if (keys != null && keys.Length > 0)
                return;

            keys = GetComponentsInChildren<CanvasPianoKeyView>(true);
        }

        private void ConfigureKeys()
        {
            if (keys == null)
                return;

            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == null)
                    continue;

                int pitch = keys[i].Pitch;
                // Keys whose pitch is outside 0 to 11 keep whatever label they had; pitch 7 gets G
                // and the hotkey G.
                if (pitch >= 0 && pitch < Labels.Length)
                    keys[i].Configure(pitch, Labels[pitch], Hotkeys[pitch]);
            }
        }

        private void Subscribe(bool value)
        {
            if (keys == null)
                return;

            for (int i = 0; i < keys.Length; i++)
            {
                CanvasPianoKeyView key = keys[i];
                if (key == null)
                    continue;

                // The same handlers are added on enable and removed on disable, so subscriptions
                // stay paired with the enable state.
                if (value)
                {
                    key.Pressed += HandlePressed;
                    key.ListenRequested += HandleListenRequested;
                }
                else
                {
                    key.Pressed -= HandlePressed;
                    key.ListenRequested -= HandleListenRequested;
                }
            }
        }

        private void HandlePressed(int pitch)
        {
            PitchPressed?.Invoke(pitch);
        }

        private void HandleListenRequested(int pitch)
        {
            PitchListenRequested?.Invoke(pitch);
        }
    }
}
