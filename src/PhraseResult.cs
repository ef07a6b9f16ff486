using System.Collections.Generic;

namespace WrongKey
{
    /// <summary>
    /// The evaluated effect of a phrase. FigureId stays empty until the phrase has three notes.
    /// </summary>
    public sealed class PhraseResult
    {
        public string Title = "";
        public Chord Chord;
        public string FigureId = "";
        public int Attack;
        public int Pierce;
        public int Heal;
        public int Shield;
        public int SelfDamage;
        public int Resolutions;
        public readonly List<int> Unresolved = new List<int>();
        public readonly List<string> Details = new List<string>();
        public bool Predicted;
        public bool HasResonance;
        public bool BreaksSpecial;
    }
}
