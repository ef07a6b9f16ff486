using System;
using System.Collections;
using UnityEngine;

namespace WrongKey
{
    /// <summary>
    /// Owns the mutable run and the turn coroutine. Both UIs drive the game through it, and every
    /// change to the run raises StateChanged.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BattleController : MonoBehaviour
    {
        PianoAudio piano;

        public Battle Game { get; private set; }
        /// <summary>True from the first step of Perform to its last; both UIs refuse input meanwhile.</summary>
        public bool Busy { get; private set; }
        public bool Muted => piano != null && piano.Muted;

        public event Action StateChanged;
        public event Action<int> NotePlayed;
        public event Action<string> MessageRaised;
        public event Action<TurnReport> TurnCommitted;

        public void Initialize(int seed, PianoAudio piano)
        {
            this.piano = piano;
            Restart(seed);
        }

        /// <summary>
        /// A phrase still playing on this controller is stopped, so it cannot act on the new run.
        /// </summary>
        public void Restart(int seed)
        {
            StopAllCoroutines();
            Busy = false;
            Game = new Battle(seed);
            StateChanged?.Invoke();
        }

        public void RepeatSeed() { Restart(Game.Seed); }
        // The mask clears the sign bit, so a negative TickCount still gives a non-negative seed.
        public void NewRandomRun() { Restart(Environment.TickCount & 0x7fffffff); }

        public bool TryAdd(int pitch, out string message)
        {
            bool added = Game.TryAdd(pitch, out message);
            if (added) StateChanged?.Invoke();
            return added;
        }

        public void Undo() { Game.Undo(); StateChanged?.Invoke(); }
        public void ClearPhrase() { Game.ClearPhrase(); StateChanged?.Invoke(); }
        public void ChooseUpgrade(Upgrade upgrade) { Game.ChooseUpgrade(upgrade); StateChanged?.Invoke(); }
        public void ToggleMuted() { piano.Muted = !piano.Muted; StateChanged?.Invoke(); }

        public void PressPitch(int pitch)
        {
            string message;
            if (TryAdd(pitch, out message)) ListenPitch(pitch);
            else MessageRaised?.Invoke(message);
        }

        public void ListenPitch(int pitch)
        {
            piano.Play(pitch);
            NotePlayed?.Invoke(pitch);
        }

        public void FillExample()
        {
            Game.ClearPhrase();
            string message;
            Game.TryAdd(0, out message); Game.TryAdd(4, out message); Game.TryAdd(7, out message);
            StateChanged?.Invoke();
            MessageRaised?.Invoke("До–Ми–Соль: яркое созвучие. Проверь прогноз и сыграй.");
        }

        public void PlayTurn()
        {
            if (!Busy && Game.Phase == RunPhase.Battle && Game.Phrase.Count == Battle.PhraseSize) StartCoroutine(Perform(true, null, null));
        }

        public void ListenPhrase()
        {
            if (!Busy && Game.Phrase.Count > 0) StartCoroutine(Perform(false, null, null));
        }

        /// <summary>
        /// Plays the phrase; with commit the turn is then committed and its report handed on.
        /// Without commit (listening) the run stays as it was.
        /// </summary>
        public IEnumerator Perform(bool commit, Action<int> onNote, Action<TurnReport> onCommitted)
        {
            Busy = true;
            StateChanged?.Invoke();
            yield return piano.PlayPhrase(Game.Phrase, pitch => { onNote?.Invoke(pitch); NotePlayed?.Invoke(pitch); });
            if (commit)
            {
                TurnReport report = Game.Commit();
                onCommitted?.Invoke(report);
                TurnCommitted?.Invoke(report);
            }
            Busy = false;
            StateChanged?.Invoke();
        }
    }
}
