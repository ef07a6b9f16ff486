/*
 * Runs one game session as a plain state machine over RunPhase: a battle is built around the
 * current phrase of up to three pitches, Evaluate turns a phrase into a PhraseResult, and Commit
 * applies that result, lets the enemy answer and prepares the next turn. Preview and the
 * Predicted* methods report a move's outcome before Commit makes it. ChooseUpgrade is the only way
 * out of the Reward phase into the next stage. Fatigue, LockedPitch, Phrase and Turn all feed
 * Available, MakeIntent and PickResonance, so the order in which StartStage and Commit reset them
 * matters.
 */
using System;
using System.Collections.Generic;

namespace WrongKey
{
    /// <summary>
    /// The full rules of one run, with no Unity dependency.
    /// </summary>
    public sealed class Battle
    {
        /// <summary>
        /// StartingHealth is also the healing cap in Commit, PredictedHp and ChooseUpgrade.
        /// PhraseSize is the most notes TryAdd allows and the exact count Commit requires.
        /// </summary>
        public const int StartingHealth = 44;
        public const int PhraseSize = 3;
        /// <summary>
        /// A percentage, raised by ResonanceUpgrade through ResonanceBonus.
        /// </summary>
        public const int BaseResonanceBonus = 30;

        /// <summary>
        /// These four arrays are indexed by Stage, which runs from 0 to 2, so they must stay the
        /// same length.
        /// </summary>
        public static readonly string[] EnemyNames = { "Метроном", "Смотритель", "Дирижёр" };
        public static readonly string[] EnemySubtitles = { "Первый экзамен", "Чужая тональность", "Последний концерт" };
        public static readonly int[] EnemyHealth = { 38, 54, 72 };
        public static readonly int[] StageTonics = { 0, 7, 5 };

        /// <summary>
        /// The seeded generator is used only in PickResonance, so a given seed and the same
        /// sequence of moves give the same resonant pitches.
        /// </summary>
        private readonly Random random;

        public readonly int Seed;
        public RunPhase Phase { get; private set; }
        public int Stage { get; private set; }
        public int Turn { get; private set; }
        public int TotalTurns { get; private set; }
        public int Errors { get; private set; }
        public int Hp { get; private set; }
        public int EnemyHp { get; private set; }
        public int EnemyShield { get; private set; }
        public int Tonic { get; private set; }
        /// <summary>
        /// -1 means no key is muted. Available rejects whatever pitch is stored here.
        /// </summary>
        public int LockedPitch { get; private set; }
        public int ResonantPitch { get; private set; }
        /// <summary>
        /// The upgrade counters are never reset, so they carry over to every later stage.
        /// </summary>
        public int ResonanceUpgrade { get; private set; }
        public int ResolutionUpgrade { get; private set; }
        public int VarietyUpgrade { get; private set; }
        public EnemyIntent Intent { get; private set; }

        /// <summary>
        /// Each pitch appears here at most once, because TryAdd checks Available, which rejects
        /// pitches already in the phrase.
        /// </summary>
        public readonly List<PlayedNote> Phrase = new List<PlayedNote>();
        /// <summary>
        /// The most recent figure comes first, and there are at most three entries. StartStage
        /// empties the list at each stage.
        /// </summary>
        public readonly List<MemoryEntry> EnemyMemory = new List<MemoryEntry>();
        /// <summary>
        /// Fatigue marks only the pitches played on the previous turn. Scars is never cleared, so a
        /// scarred key costs 2 HP each time it is played for the rest of the run.
        /// </summary>
        public readonly bool[] Fatigue = new bool[12];
        public readonly bool[] Scars = new bool[12];
        /// <summary>
        /// The newest line comes first, and AddLog keeps at most eight.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public int ResonanceBonus { get { return BaseResonanceBonus + ResonanceUpgrade; } }

        public Battle(int seed)
        {
            Seed = seed;
            random = new Random(seed);
            Hp = StartingHealth;
            StartStage();
        }

        /// <summary>
        /// Sets up the battle for the current Stage. Hp, Scars, Errors and the upgrades are left
        /// untouched, so they carry across stages.
        /// </summary>
        private void StartStage()
        {
            Phase = RunPhase.Battle;
            Turn = 1;
            Tonic = StageTonics[Stage];
            LockedPitch = -1;
            EnemyHp = EnemyHealth[Stage];
            // Example: stage 1 starts with a shield of 6 + 2 = 8, and stage 2 with 10.
            EnemyShield = Stage == 0 ? 0 : 6 + Stage * 2;
            Array.Clear(Fatigue, 0, Fatigue.Length);
            Phrase.Clear();
            EnemyMemory.Clear();
            // MakeIntent runs after Turn is reset, because the intent is derived from Turn and
            // Stage.
            Intent = MakeIntent();
            // This must run after Fatigue, LockedPitch and Phrase are cleared, because Available
            // reads all three when it builds the candidate list.
            PickResonance();
            AddLog(EnemyNames[Stage] + ": " + Music.KeyName(Tonic) + ".");
        }

        public bool IsPitchUsed(int pitch)
        {
            return Phrase.Exists(note => note.Pitch == pitch);
        }

        public bool Available(int pitch)
        {
            // A pitch is playable only if it is 0 to 11, did not rest from the last turn, is not
            // muted, and is not already in the phrase.
            return pitch >= 0 && pitch < 12 && !Fatigue[pitch] && LockedPitch != pitch && !IsPitchUsed(pitch);
        }

        public bool TryAdd(int pitch, out string message)
        {
            message = "";
            if (Phase != RunPhase.Battle) { message = "Бой уже завершён."; return false; }
            if (Phrase.Count >= PhraseSize) { message = "Три ноты уже выбраны. Сыграй или отмени последнюю."; return false; }
            if (!Available(pitch)) { message = "Клавиша уже выбрана, заглушена или отдыхает до следующего хода."; return false; }
            Phrase.Add(new PlayedNote(pitch));
            return true;
        }

        public void Undo()
        {
            if (Phase == RunPhase.Battle && Phrase.Count > 0) Phrase.RemoveAt(Phrase.Count - 1);
        }

        public void ClearPhrase()
        {
            if (Phase == RunPhase.Battle) Phrase.Clear();
        }

        public PhraseResult Preview()
        {
            return Evaluate(Phrase);
        }

        /// <summary>
        /// Builds the outcome of a phrase without changing any state, so it also works for partial
        /// phrases. The chord effect, figure memory, variety and resonance apply only to a full
        /// three-note phrase. Resolutions and self-damage are counted for any length.
        /// </summary>
        public PhraseResult Evaluate(IList<PlayedNote> phrase)
        {
            var result = new PhraseResult();
            var notes = new List<int>();
            foreach (PlayedNote note in phrase)
            {
                notes.Add(note.Pitch);
                // Each scarred key costs 2 HP, and this is added before any other self-damage.
                if (Scars[note.Pitch]) result.SelfDamage += 2;
            }
            result.Chord = Music.Detect(notes);

            if (notes.Count == PhraseSize)
            {
                switch (result.Chord.Kind)
                {
                    case ChordKind.Major:
                        result.Title = "Яркое созвучие"; result.Attack = 12; result.Details.Add("Яркое: 12 обычного урона."); break;
                    case ChordKind.Minor:
                        result.Title = "Печальное созвучие"; result.Attack = 7; result.Heal = 6; result.Details.Add("Печальное: 7 урона и 6 лечения."); break;
                    case ChordKind.Suspended:
                        result.Title = "Защитное созвучие"; result.Attack = 4; result.Shield = 12; result.Details.Add("Защитное: 4 урона и 12 щита."); break;
                    case ChordKind.Diminished:
                        result.Title = "Ломающее созвучие"; result.Pierce = 16; result.SelfDamage += 4; result.Details.Add("Ломающее: 16 сквозного урона, цена 4 HP."); break;
                    default:
                        result.Title = "Импровизация"; result.Attack = 5; result.Details.Add("Импровизация: 5 обычного урона."); break;
                }
                result.FigureId = FigureId(result.Chord, notes);
                // The check runs against memory from earlier turns only, because Commit calls
                // Remember after evaluating.
                result.Predicted = MemoryContains(result.FigureId);
            }

            // An out-of-key note resolves only when the very next note completes the resolution.
            // The last note therefore always counts as unresolved if it is out of key.
            for (int i = 0; i < notes.Count; i++)
            {
                if (Music.InKey(notes[i], Tonic)) continue;
                if (i + 1 < notes.Count && Music.Resolves(notes[i], notes[i + 1], Tonic))
                {
                    result.Resolutions++;
                    result.Pierce += 10 + ResolutionUpgrade;
                    result.Details.Add(Music.Note(notes[i]) + " → " + Music.Note(notes[i + 1]) + ": " + (10 + ResolutionUpgrade) + " сквозного урона.");
                }
                else
                {
                    result.Unresolved.Add(notes[i]);
                    result.SelfDamage += 6;
                }
            }

            // The modifiers apply in a fixed order: variety on a fresh figure, then the resonance
            // percentage, then halving for a remembered figure. Only effects that are already
            // non-zero are raised.
            if (notes.Count == PhraseSize && VarietyUpgrade > 0 && !result.Predicted)
            {
                if (result.Attack > 0) result.Attack += VarietyUpgrade;
                if (result.Shield > 0) result.Shield += VarietyUpgrade;
                if (result.Heal > 0) result.Heal += VarietyUpgrade;
                if (result.Pierce > 0) result.Pierce += VarietyUpgrade;
                result.Details.Add("Контрапункт: +" + VarietyUpgrade + " к свежим эффектам.");
            }
            result.HasResonance = notes.Count == PhraseSize && notes.Contains(ResonantPitch);
            if (result.HasResonance)
            {
                result.Attack = Boost(result.Attack, ResonanceBonus);
                result.Shield = Boost(result.Shield, ResonanceBonus);
                result.Heal = Boost(result.Heal, ResonanceBonus);
                result.Pierce = Boost(result.Pierce, ResonanceBonus);
                result.Details.Add("Резонанс " + Music.Note(ResonantPitch) + ": +" + ResonanceBonus + "% к эффектам.");
            }
            if (result.Predicted)
            {
                result.Attack = Half(result.Attack);
                result.Shield = Half(result.Shield);
                result.Heal = Half(result.Heal);
                result.Pierce = Half(result.Pierce);
                result.Details.Add("Враг запомнил фигуру: эффективность снижена вдвое.");
            }
            result.BreaksSpecial = result.Resolutions > 0 && Intent.HasSpecial;
            if (result.BreaksSpecial) result.Details.Add("Разрешение сорвёт особое действие врага.");
            if (result.Unresolved.Count > 0) result.Details.Add("Чужая нота без разрешения: 6 HP и постоянная трещина.");
            // This is the self-damage without scars. Example: one unresolved note in a diminished
            // chord gives 6 + 4 = 10, so any total above 10 must come from scars.
            int baseSelfDamage = result.Unresolved.Count * 6 + (result.Chord.Kind == ChordKind.Diminished ? 4 : 0);
            if (result.SelfDamage > baseSelfDamage) result.Details.Add("Трещины: ещё 2 HP за каждую повреждённую клавишу.");
            return result;
        }

        private static int Boost(int value, int percent)
        {
            // Rounds up and keeps zero at zero. Example: attack 12 with a 30% bonus gives (12 ×
            // 130 + 99) / 100 = 16.
            return value == 0 ? 0 : (value * (100 + percent) + 99) / 100;
        }

        private static int Half(int value)
        {
            // Rounds up, so 16 becomes 8 and 5 becomes 3.
            return (value + 1) / 2;
        }

        /// <summary>
        /// Gives each phrase the identity the enemy remembers. A chord is keyed by its kind and
        /// root, so the same triad in any order matches. Otherwise the key is the first resolving
        /// pair, and failing that, the set of pitch classes.
        /// </summary>
        private string FigureId(Chord chord, IList<int> notes)
        {
            if (chord.Kind != ChordKind.None) return "C:" + (int)chord.Kind + ":" + chord.Root;
            for (int i = 0; i + 1 < notes.Count; i++)
            {
                if (Music.Resolves(notes[i], notes[i + 1], Tonic)) return "R:" + notes[i] + ":" + notes[i + 1];
            }
            int mask = 0;
            // Builds a 12-bit set of pitch classes. For example, pitches 0, 1 and 3 give 1 + 2 + 8
            // = 11.
            foreach (int pitch in notes) mask |= 1 << Music.Mod12(pitch);
            return "F:" + mask;
        }

        private bool MemoryContains(string id)
        {
            return EnemyMemory.Exists(entry => entry.Id == id);
        }

        public int PredictedEnemyDamage(PhraseResult result)
        {
            // The shield absorbs only ordinary attack, and pierce always lands in full. Example:
            // attack 12 against shield 8, plus pierce 10, deals 14.
            return Math.Max(0, result.Attack - EnemyShield) + result.Pierce;
        }

        public int PredictedRetaliation(PhraseResult result)
        {
            // The enemy answers only if the hit would leave it alive. The phrase's shield is taken
            // off its attack.
            return PredictedEnemyDamage(result) < EnemyHp ? Math.Max(0, Intent.Attack - result.Shield) : 0;
        }

        public int PredictedHp(PhraseResult result)
        {
            // Healing is capped at StartingHealth before self-damage and retaliation are
            // subtracted, matching the order used in Commit.
            return Math.Max(0, Math.Min(StartingHealth, Hp + result.Heal) - result.SelfDamage - PredictedRetaliation(result));
        }

        /// <summary>
        /// Applies the previewed result and then resolves the turn. The player's death is checked
        /// before the enemy's, so self-damage that reaches 0 HP loses the run even when the enemy
        /// also falls. Winning on stage 2 ends the run, and winning earlier leads to Reward.
        /// </summary>
        public TurnReport Commit()
        {
            if (Phase != RunPhase.Battle || Phrase.Count != PhraseSize) throw new InvalidOperationException("A turn requires exactly three notes in an active battle.");

            PhraseResult result = Preview();
            var report = new TurnReport();
            report.Phrase = result;
            report.EnemyDamage = PredictedEnemyDamage(result);
            // Healing is limited to the missing HP. With 40 of 44 HP, a heal of 6 restores only 4.
            report.Healed = Math.Min(StartingHealth - Hp, result.Heal);
            report.SpecialInterrupted = result.BreaksSpecial;

            Hp += report.Healed;
            Hp = Math.Max(0, Hp - result.SelfDamage);
            EnemyHp = Math.Max(0, EnemyHp - report.EnemyDamage);
            // The shield is worn down by the full attack value, not just the part it absorbed.
            EnemyShield = Math.Max(0, EnemyShield - result.Attack);
            foreach (int pitch in result.Unresolved) Scars[pitch] = true;
            Errors += result.Unresolved.Count;
            TotalTurns++;
            Remember(result);

            if (Hp == 0) Phase = RunPhase.Lost;
            else if (EnemyHp == 0) Phase = Stage == 2 ? RunPhase.Won : RunPhase.Reward;
            else
            {
                // Retaliation happens only while both sides are still standing.
                report.PlayerDamage = Math.Max(0, Intent.Attack - result.Shield);
                Hp = Math.Max(0, Hp - report.PlayerDamage);
                if (Hp == 0) Phase = RunPhase.Lost;
            }

            report.Summary = result.Title + ": −" + report.EnemyDamage + " врагу; −" + (result.SelfDamage + report.PlayerDamage) + " тебе";
            if (report.Healed > 0) report.Summary += "; +" + report.Healed + " HP";
            if (report.SpecialInterrupted) report.Summary += "; особый приём сорван";
            report.Summary += ".";
            AddLog(report.Summary);

            if (Phase == RunPhase.Battle)
            {
                // Only this turn's notes rest on the next turn, because the array is cleared
                // before they are marked.
                Array.Clear(Fatigue, 0, Fatigue.Length);
                foreach (PlayedNote note in Phrase) Fatigue[note.Pitch] = true;
                // A resolution against a special intent cancels its shield gain, its key lock and
                // its modulation, and it clears any existing lock.
                if (!result.BreaksSpecial)
                {
                    EnemyShield += Intent.ShieldGain;
                    LockedPitch = Intent.LockPitch;
                    if (Intent.NextTonic >= 0) { Tonic = Intent.NextTonic; AddLog("Модуляция: " + Music.KeyName(Tonic) + "."); }
                }
                else LockedPitch = -1;
                // Turn must go up before MakeIntent, and Phrase must be emptied before
                // PickResonance, because Available excludes pitches still in the phrase.
                Turn++;
                Phrase.Clear();
                Intent = MakeIntent();
                PickResonance();
            }
            else Phrase.Clear();
            return report;
        }

        /// <summary>
        /// Moves the figure to the front of the memory, replacing any earlier copy, and drops the
        /// oldest entry once there are more than three.
        /// </summary>
        private void Remember(PhraseResult result)
        {
            if (result.FigureId.Length == 0) return;
            int existing = EnemyMemory.FindIndex(entry => entry.Id == result.FigureId);
            if (existing >= 0) EnemyMemory.RemoveAt(existing);
            EnemyMemory.Insert(0, new MemoryEntry(result.FigureId, result.Title, Phrase));
            if (EnemyMemory.Count > 3) EnemyMemory.RemoveAt(EnemyMemory.Count - 1);
        }

        /// <summary>
        /// Only valid in the Reward phase. The chosen upgrade is added, 8 HP is restored up to the
        /// cap, and the next stage begins.
        /// </summary>
        public void ChooseUpgrade(Upgrade upgrade)
        {
            if (Phase != RunPhase.Reward) throw new InvalidOperationException("Rewards are only available between battles.");
            if (upgrade == Upgrade.Resonance) ResonanceUpgrade += 15;
            if (upgrade == Upgrade.Resolution) ResolutionUpgrade += 4;
            if (upgrade == Upgrade.Variety) VarietyUpgrade += 2;
            Hp = Math.Min(StartingHealth, Hp + 8);
            Stage++;
            StartStage();
        }

        private EnemyIntent MakeIntent()
        {
            var intent = new EnemyIntent();
            // Attack grows by 2 per stage and by 2 every four turns. Example: stage 1, turn 5
            // gives 6 + 2 + 2 = 10.
            int baseAttack = 6 + Stage * 2 + ((Turn - 1) / 4) * 2;
            intent.Attack = baseAttack;
            intent.Title = "Удар";
            if (Turn % 3 == 0) { intent.Attack += 4; intent.ShieldGain = 4 + Stage * 2; intent.Title = "Фортиссимо"; }
            else if (Turn % 3 == 2 && Stage > 0) { intent.Attack = Math.Max(1, baseAttack - 2); intent.LockPitch = (Turn * 5 + Stage * 3) % 12; intent.Title = "Глушение"; }
            // On stage 2, every even turn modulates, cycling the tonic through 0 on turn 2, 7 on
            // turn 4 and 5 on turn 6. This replaces the title but keeps any Fortissimo attack and
            // shield already set.
            if (Stage == 2 && Turn % 2 == 0) { int[] tonics = { 5, 0, 7 }; intent.NextTonic = tonics[(Turn / 2) % tonics.Length]; intent.Title = "Модуляция"; }
            return intent;
        }

        /// <summary>
        /// Prefers available pitches that could still complete a triad with two other available
        /// pitches. If none can, any available pitch may be chosen.
        /// </summary>
        private void PickResonance()
        {
            var candidates = new List<int>();
            for (int pitch = 0; pitch < 12; pitch++)
            {
                if (!Available(pitch) || !CanFormChord(pitch)) continue;
                candidates.Add(pitch);
            }
            if (candidates.Count == 0) for (int pitch = 0; pitch < 12; pitch++) if (Available(pitch)) candidates.Add(pitch);
            ResonantPitch = candidates[random.Next(candidates.Count)];
        }

        private bool CanFormChord(int pitch)
        {
            // Tries every unordered pair of other playable pitches, up to 55 pairs, and stops at
            // the first one that forms any recognised triad.
            for (int a = 0; a < 12; a++)
            {
                for (int b = a + 1; b < 12; b++)
                {
                    if (a == pitch || b == pitch || !Available(a) || !Available(b)) continue;
                    if (Music.Detect(new[] { pitch, a, b }).Kind != ChordKind.None) return true;
                }
            }
            return false;
        }

        private void AddLog(string line)
        {
            // Inserts the newest line at the front and trims the list to eight entries.
            Log.Insert(0, line);
            if (Log.Count > 8) Log.RemoveAt(Log.Count - 1);
        }
    }
}
