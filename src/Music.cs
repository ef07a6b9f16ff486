/*
 * Holds the pitch-class arithmetic the battle rules rely on: naming notes, testing whether a pitch
 * lies in a major key, detecting semitone resolutions, and recognising major, minor, suspended and
 * diminished triads. Pitches are integers, and Mod12 folds them into classes 0 to 11, with 0 as
 * До. Detect returns a Chord value whose Kind is None and Root is -1 when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace WrongKey
{
    public struct Chord
    {
        public ChordKind Kind;
        public int Root;

        public Chord(ChordKind kind, int root)
        {
            Kind = kind;
            Root = root;
        }

        public string Title
        {
            get
            {
                switch (Kind)
                {
                    case ChordKind.Major: return Music.Note(Root) + " · яркое";
                    case ChordKind.Minor: return Music.Note(Root) + " · печальное";
                    case ChordKind.Suspended: return Music.Note(Root) + " · защитное";
                    case ChordKind.Diminished: return Music.Note(Root) + " · ломающее";
                    default: return "Импровизация";
                }
            }
        }
    }

    /// <summary>Pure music rules. No Unity objects or random state are used here.</summary>
    public static class Music
    {
        /// <summary>
        /// Names and Letters are indexed by pitch class, with 0 as До / C.
        /// </summary>
        public static readonly string[] Names = { "До", "До♯", "Ре", "Ре♯", "Ми", "Фа", "Фа♯", "Соль", "Соль♯", "Ля", "Си♭", "Си" };
        public static readonly string[] Letters = { "C", "C♯", "D", "D♯", "E", "F", "F♯", "G", "G♯", "A", "B♭", "B" };
        /// <summary>
        /// These are semitone offsets from the tonic, so a pitch is in the key when its distance
        /// above the tonic appears here.
        /// </summary>
        public static readonly int[] MajorScale = { 0, 2, 4, 5, 7, 9, 11 };
        public static readonly int[] WhiteKeys = { 0, 2, 4, 5, 7, 9, 11 };
        public static readonly int[] BlackKeys = { 1, 3, 6, 8, 10 };
        public static readonly int[] BlackBoundaries = { 1, 2, 4, 5, 6 };

        /// <summary>
        /// Also folds negative values. For example, -1 becomes ((-1 % 12) + 12) % 12 = 11.
        /// </summary>
        public static int Mod12(int value) { return ((value % 12) + 12) % 12; }
        public static string Note(int pitch) { return Names[Mod12(pitch)]; }
        public static string KeyName(int tonic) { return Note(tonic) + " мажор"; }
        /// <summary>
        /// Example: with tonic 7, pitch 6 sits 11 above it and is in key, while pitch 5 sits 10
        /// above and is not.
        /// </summary>
        public static bool InKey(int pitch, int tonic) { return Array.IndexOf(MajorScale, Mod12(pitch - tonic)) >= 0; }

        /// <summary>An out-of-key note followed a semitone away by a note in the key.</summary>
        public static bool Resolves(int from, int to, int tonic)
        {
            // The difference is taken on the raw values, not modulo 12. Example: with tonic 0, 6 →
            // 7 resolves.
            return !InKey(from, tonic) && InKey(to, tonic) && Math.Abs(to - from) == 1;
        }

        /// <summary>Recognises a triad from three distinct notes regardless of their order.</summary>
        public static Chord Detect(IList<int> notes)
        {
            if (notes.Count != 3) return new Chord(ChordKind.None, -1);
            int a = Mod12(notes[0]), b = Mod12(notes[1]), c = Mod12(notes[2]);
            if (a == b || b == c || a == c) return new Chord(ChordKind.None, -1); // a repeated note cannot make a chord
            // Turning the notes into a bitmask makes the match independent of note order.
            int mask = (1 << a) | (1 << b) | (1 << c);
            // Each root is checked against the four triad shapes, and the first match is returned.
            // For example, {0, 4, 7} returns Major with root 0.
            for (int root = 0; root < 12; root++)
            {
                if (mask == Mask(root, 4, 7)) return new Chord(ChordKind.Major, root);
                if (mask == Mask(root, 3, 7)) return new Chord(ChordKind.Minor, root);
                if (mask == Mask(root, 5, 7)) return new Chord(ChordKind.Suspended, root);
                if (mask == Mask(root, 3, 6)) return new Chord(ChordKind.Diminished, root);
            }
            return new Chord(ChordKind.None, -1);
        }

        private static int Mask(int root, int third, int fifth)
        {
            return (1 << root) | (1 << Mod12(root + third)) | (1 << Mod12(root + fifth));
        }

        public static string Interval(int from, int to)
        {
            string[] intervalNames = { "прима", "м. секунда", "б. секунда", "м. терция", "б. терция", "кварта", "тритон", "квинта", "м. секста", "б. секста", "м. септима", "б. септима" };
            // Only the absolute distance matters, so 0 → 7 and 7 → 0 both give квинта.
            return intervalNames[Math.Abs(to - from) % 12];
        }

        /// <summary>Equal temperament with A4 = 440 Hz and 60 as the visible middle C.</summary>
        public static double Frequency(int pitch)
        {
            // Pitch 0 maps to MIDI note 60, about 261.63 Hz, and pitch 9 gives exactly 440 Hz.
            return 440.0 * Math.Pow(2.0, (60 + pitch - 69) / 12.0);
        }
    }
}
