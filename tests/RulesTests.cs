/*
 * Checks the rules of a Battle through its public members: chord detection, figure effects,
 * resolving out-of-key notes, enemy memory, intents, upgrades and the run's phases. Tests either
 * commit turns through Play, which adds each pitch with TryAdd and then calls Commit, or inspect a
 * phrase through Evaluate without committing it. PlayBest scores every ordered triple of available
 * pitches to choose a turn, so the longer tests can play whole runs to the end. The asserted
 * numbers depend on the seed given to each Battle. Test parallelization is turned off for the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WrongKey.Tests
{
    public class RulesTests
    {
        static TurnReport Play(Battle game, params int[] pitches)
        {
            // A refused note fails the test with the game's own refusal text, so every pitch must
            // be accepted before Commit resolves the turn.
            foreach (int pitch in pitches) Assert.True(game.TryAdd(pitch, out string message), message);
            return game.Commit();
        }

        /// <summary>
        /// Each pitch is wrapped in a PlayedNote and scored without a Commit, so outcomes can be
        /// compared between played turns.
        /// </summary>
        static PhraseResult Evaluate(Battle game, params int[] pitches) => game.Evaluate(pitches.Select(pitch => new PlayedNote(pitch)).ToList());

        /// <summary>Commits the available notes that deal the most damage without emptying HP.</summary>
        static TurnReport PlayBest(Battle game, bool breakSpecial)
        {
            int[] best = null;
            int bestScore = int.MinValue;
            // All 12³ ordered triples are tried, so each set of three distinct pitches is scored
            // in every order, because a note's effect can depend on the note after it.
            foreach (int a in Enumerable.Range(0, 12)) foreach (int b in Enumerable.Range(0, 12)) foreach (int c in Enumerable.Range(0, 12))
            {
                if (a == b || b == c || a == c || !game.Available(a) || !game.Available(b) || !game.Available(c)) continue;
                PhraseResult result = Evaluate(game, a, b, c);
                // Enemy damage counts double, so 10 damage leaving 30 HP scores 10 * 2 + 30 = 50.
                int score = game.PredictedEnemyDamage(result) * 2 + game.PredictedHp(result);
                // Triples that empty HP are rejected, and so are those that break a special unless
                // breakSpecial allows it; the strict comparison keeps the first best triple, the
                // one with the lowest a, then b, then c.
                if (game.PredictedHp(result) == 0 || result.BreaksSpecial && !breakSpecial || score <= bestScore) continue;
                best = new[] { a, b, c };
                bestScore = score;
            }
            return Play(game, best);
        }

        [Fact]
        public void DetectRecognisesEachTriadInAnyOrder()
        {
            // Each entry gives notes, expected kind and root; entries expected to be None use root
            // -1, including the one that contains pitch 12.
            var triads = new (int[] Notes, ChordKind Kind, int Root)[]
            {
                (new[] { 0, 4, 7 }, ChordKind.Major, 0), (new[] { 9, 0, 4 }, ChordKind.Minor, 9), (new[] { 0, 5, 7 }, ChordKind.Suspended, 0),
                (new[] { 11, 2, 5 }, ChordKind.Diminished, 11), (new[] { 0, 2, 4 }, ChordKind.None, -1), (new[] { 0, 12, 7 }, ChordKind.None, -1),
            };
            // These six index orders are every permutation of three notes, so Detect must give the
            // same chord whatever the order.
            foreach (var triad in triads)
                foreach (int[] order in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 } })
                {
                    Chord chord = Music.Detect(order.Select(i => triad.Notes[i]).ToList());
                    Assert.Equal((triad.Kind, triad.Root), (chord.Kind, chord.Root));
                }
            // Two notes are never a chord.
            Assert.Equal(ChordKind.None, Music.Detect(new[] { 0, 4 }).Kind);
        }

        [Fact]
        public void EachFigureHasItsEffect()
        {
            // Seed 0 makes a black key resonant on the first turn, so the white-key figures are plain.
            var game = new Battle(0);
            Assert.Contains(game.ResonantPitch, Music.BlackKeys);
            // Tuple fields are title, attack, pierce, heal, shield and selfDamage, in that order.
            var effects = new[]
            {
                (Evaluate(game, 0, 4, 7), "Яркое созвучие", 12, 0, 0, 0, 0),
                (Evaluate(game, 9, 0, 4), "Печальное созвучие", 7, 0, 6, 0, 0),
                (Evaluate(game, 0, 5, 7), "Защитное созвучие", 4, 0, 0, 12, 0),
                (Evaluate(game, 11, 2, 5), "Ломающее созвучие", 0, 16, 0, 0, 4),
                (Evaluate(game, 0, 2, 4), "Импровизация", 5, 0, 0, 0, 0),
            };
            foreach (var (result, title, attack, pierce, heal, shield, selfDamage) in effects)
                Assert.Equal((title, attack, pierce, heal, shield, selfDamage), (result.Title, result.Attack, result.Pierce, result.Heal, result.Shield, result.SelfDamage));
            // Attack is absorbed by the shield, pierce is not.
            Assert.Equal(16, game.PredictedEnemyDamage(effects[3].Item1));
        }

        [Fact]
        public void OutOfKeyNotePaysOffOnlyWhenTheNextNoteResolvesIt()
        {
            var game = new Battle(0);
            // Pitch 6 is out of key and comes last, so no later note resolves it.
            TurnReport first = Play(game, 0, 4, 6);
            Assert.Equal(new[] { 6 }, first.Phrase.Unresolved);
            Assert.Equal(32, game.Hp); // 6 for Фа♯ left unresolved, 6 from the enemy
            // The unresolved pitch leaves a scar and counts as one error.
            Assert.True(game.Scars[6]);
            Assert.Equal(1, game.Errors);

            // The scar costs 2 HP on every later use, resolved or not.
            PhraseResult resolved = Evaluate(game, 6, 7);
            // 6 followed by 7 resolves: one resolution worth 10 pierce, while the scar still costs
            // 2.
            Assert.Equal((1, 10, 2), (resolved.Resolutions, resolved.Pierce, resolved.SelfDamage));
            PhraseResult unresolved = Evaluate(game, 7, 6);
            // 7 then 6 leaves 6 unresolved, so self damage is 6 + 2 for the scar = 8, with no
            // pierce.
            Assert.Equal((0, 0, 8), (unresolved.Resolutions, unresolved.Pierce, unresolved.SelfDamage));

            // This is the third turn, so the next intent is the fortissimo, matching the turn % 3
            // rule tested below.
            Play(game, 5, 7, 11);
            Assert.Equal("Фортиссимо", game.Intent.Title);
            // This figure breaks the pending special and deals 15 to the enemy.
            TurnReport breaking = Play(game, 1, 2, 9);
            Assert.True(breaking.SpecialInterrupted);
            Assert.Equal(15, breaking.EnemyDamage);
            Assert.Equal(0, game.EnemyShield); // the fortissimo's shield never came
            Assert.EndsWith("; особый приём сорван.", breaking.Summary);
        }

        [Fact]
        public void ResonanceIsAppliedBeforeTheMemoryHalvesTheFigure()
        {
            var game = new Battle(3);
            Play(game, 9, 0, 4);
            Play(game, 11, 2, 5);
            Assert.Equal(9, game.ResonantPitch);
            // These are the first turn's notes in a new order, so the figure is predicted, and it
            // includes the resonant pitch 9.
            PhraseResult result = Evaluate(game, 4, 9, 0);
            Assert.True(result.HasResonance && result.Predicted);
            // 7 boosted by 30% rounds up to 10, then halves to 5; halving first would give 6.
            Assert.Equal((5, 4), (result.Attack, result.Heal));
        }

        [Fact]
        public void EnemyRemembersTheThreeNewestFigures()
        {
            var game = new Battle(0);
            Play(game, 0, 5, 7);
            Play(game, 9, 2, 4);
            Play(game, 11, 0, 5);
            Play(game, 2, 4, 7);
            // Four figures were played and only the three newest are kept, newest first; the
            // oldest one, 0 5 7, has been dropped.
            Assert.Equal(new[] { "F:148", "F:2081", "C:3:9" }, game.EnemyMemory.Select(entry => entry.Id));
            Assert.Equal(new[] { 9, 2, 4 }, game.EnemyMemory[2].Notes);

            // Replaying a figure in another order halves it and moves it to the front.
            Assert.True(Play(game, 5, 11, 0).Phrase.Predicted);
            Assert.Equal(new[] { "F:2081", "F:148", "C:3:9" }, game.EnemyMemory.Select(entry => entry.Id));
            // The moved entry takes the notes in the order just played.
            Assert.Equal(new[] { 5, 11, 0 }, game.EnemyMemory[0].Notes);
            Assert.Equal("Импровизация", game.EnemyMemory[0].Title);
        }

        [Fact]
        public void SelfDamageThatEmptiesHpLosesEvenWhenTheEnemyFalls()
        {
            var game = new Battle(0);
            Play(game, 11, 2, 5);
            Play(game, 0, 3, 6);
            // This turn empties the enemy's HP and, through self damage, the player's too; losing
            // takes precedence over winning.
            TurnReport last = Play(game, 7, 10, 1);
            Assert.Equal((0, 0, RunPhase.Lost), (game.Hp, game.EnemyHp, game.Phase));
            // The fallen enemy does not answer, so no damage is dealt to the player.
            Assert.Equal(0, last.PlayerDamage);
            // Once the run is lost, Commit is refused.
            Assert.Throws<InvalidOperationException>(() => game.Commit());
        }

        [Fact]
        public void KillingBlowIsNotAnsweredAndConcertsEndInRewardsThenTheWin()
        {
            var game = new Battle(2048);
            Play(game, 0, 6, 7);
            Assert.Equal(38, game.Hp);
            // The finishing blow is not answered, so HP stays at 38 and the run moves to Reward.
            TurnReport kill = Play(game, 1, 2, 9);
            Assert.Equal((0, 38, RunPhase.Reward), (kill.PlayerDamage, game.Hp, game.Phase));

            // A phase is recorded only when a turn leaves Battle, so two Reward entries followed
            // by Won mean three concerts.
            var phases = new List<RunPhase> { game.Phase };
            while (game.Phase != RunPhase.Won && game.Phase != RunPhase.Lost)
            {
                // The upgrade must be chosen before play can continue out of the Reward phase.
                if (game.Phase == RunPhase.Reward) game.ChooseUpgrade(Upgrade.Resolution);
                PlayBest(game, true);
                if (game.Phase != RunPhase.Battle) phases.Add(game.Phase);
            }
            Assert.Equal(new[] { RunPhase.Reward, RunPhase.Reward, RunPhase.Won }, phases);
            Assert.Equal(2, game.Stage);
        }

        [Fact]
        public void UpgradeAddsItsBonusAndHealsEightUpToTheCap()
        {
            var game = new Battle(2048);
            Play(game, 0, 6, 7);
            Play(game, 1, 2, 9);
            // A new Battle is not in Reward, so choosing an upgrade throws.
            Assert.Throws<InvalidOperationException>(() => new Battle(1).ChooseUpgrade(Upgrade.Variety));
            game.ChooseUpgrade(Upgrade.Resolution);
            // 38 + 8 would be 46, so the cap holds HP at 44; Resolution adds 4, and the new
            // concert's tonic is 7.
            Assert.Equal((44, 1, 4, 7), (game.Hp, game.Stage, game.ResolutionUpgrade, game.Tonic));
            // Фа is out of Соль мажор; Фа♯ resolves it for 10 + 4.
            Assert.Equal(14, Evaluate(game, 5, 6).Pierce);

        }

        [Fact]
        public void IntentsStrikeHarderEveryThirdTurnMuteFromTheSecondConcertAndModulateInTheThird()
        {
            var game = new Battle(2048);
            var titles = new HashSet<string>();
            while (game.Phase != RunPhase.Won && game.Phase != RunPhase.Lost)
            {
                if (game.Phase == RunPhase.Reward) { game.ChooseUpgrade(Upgrade.Resolution); continue; }
                EnemyIntent intent = game.Intent;
                // Attack grows by 2 per stage and by 2 every four turns; for example stage 1, turn
                // 6 gives 6 + 2 + (5 / 4) * 2 = 10, and since 6 % 3 is 0 the fortissimo makes it
                // 14.
                int attack = 6 + game.Stage * 2 + (game.Turn - 1) / 4 * 2;
                // The fortissimo takes precedence over the mute; modulation happens only in stage
                // 2 on even turns, and its title then overrides both.
                bool fortissimo = game.Turn % 3 == 0, mute = !fortissimo && game.Turn % 3 == 2 && game.Stage > 0, modulation = game.Stage == 2 && game.Turn % 2 == 0;
                Assert.Equal(fortissimo ? attack + 4 : mute ? attack - 2 : attack, intent.Attack);
                Assert.Equal(fortissimo ? 4 + game.Stage * 2 : 0, intent.ShieldGain);
                // For example, stage 1, turn 2 locks (10 + 3) % 12 = 1.
                Assert.Equal(mute ? (game.Turn * 5 + game.Stage * 3) % 12 : -1, intent.LockPitch);
                // Turn 2 picks index 2 / 2 % 3 = 1, so the next tonic is 0.
                Assert.Equal(modulation ? new[] { 5, 0, 7 }[game.Turn / 2 % 3] : -1, intent.NextTonic);
                Assert.Equal(modulation ? "Модуляция" : fortissimo ? "Фортиссимо" : mute ? "Глушение" : "Удар", intent.Title);

                // These values are read before the turn so that its effects can be checked
                // afterwards.
                int stage = game.Stage, shield = game.EnemyShield, tonic = game.Tonic;
                // Muting and modulation are let through so that their effect shows.
                TurnReport report = PlayBest(game, !mute && !modulation);
                titles.Add(intent.Title);
                // Once the fight ends, later checks would apply to the next concert's state, so
                // they are skipped.
                if (game.Phase != RunPhase.Battle) continue;
                // An interrupted special leaves no locked pitch (-1).
                Assert.Equal(report.SpecialInterrupted ? -1 : intent.LockPitch, game.LockedPitch);
                if (mute) Assert.False(game.TryAdd(intent.LockPitch, out _));
                Assert.Equal(modulation ? intent.NextTonic : tonic, game.Tonic);
                // The phrase's attack first wears down the old shield, which cannot go below 0,
                // and then the fortissimo adds its gain.
                if (fortissimo && !report.SpecialInterrupted) Assert.Equal(Math.Max(0, shield - report.Phrase.Attack) + intent.ShieldGain, game.EnemyShield);
            }
            Assert.Equal(RunPhase.Won, game.Phase);
            // Over the whole run, each of the four intent kinds has appeared.
            Assert.Equal(new[] { "Глушение", "Модуляция", "Удар", "Фортиссимо" }, titles.OrderBy(title => title));
        }

        [Fact]
        public void TryAddRefusesUsedRestingAndExtraNotesAndAnyAfterTheFight()
        {
            var game = new Battle(2048);
            // The same text covers keys that are already chosen, muted or resting.
            string used = "Клавиша уже выбрана, заглушена или отдыхает до следующего хода.";
            Assert.True(game.TryAdd(0, out _));
            Assert.False(game.TryAdd(0, out string message));
            Assert.Equal(used, message);
            // Pitches run from 0 to 11, so 12 is refused.
            Assert.False(game.TryAdd(12, out _));
            game.TryAdd(6, out _);
            game.TryAdd(7, out _);
            Assert.False(game.TryAdd(1, out message));
            Assert.Equal("Три ноты уже выбраны. Сыграй или отмени последнюю.", message);
            game.Commit();
            // Pitch 6 was played last turn, so it is resting now.
            Assert.False(game.TryAdd(6, out message));
            Assert.Equal(used, message);
            // With seed 2048, this figure ends the first fight.
            Play(game, 1, 2, 9);
            Assert.False(game.TryAdd(4, out message));
            Assert.Equal("Бой уже завершён.", message);
        }
    }
}
