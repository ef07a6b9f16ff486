/*
 * Drives the IMGUI board version of the example through Program.Apply, feeding it key names and
 * "click:x,y" or "rclick:x,y" screen positions. It checks two things: the sounds each input
 * yields, as strings such as "Piano_4 0.75", and the labels the board draws, read from
 * EngineHost.Labels. Battle state comes from the BattleController found in the scene. Every test
 * starts with Program.Boot(false) and relies on the opening shown in the first one: seed 2048, 44
 * HP, concert 1 against Метроном. The hotkey row A W S E D F T G Y H U J maps to pitches 0 to 11,
 * so A is До, D is Ми, G is Соль and T is Фа♯.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WrongKey.Example;
using Xunit;

namespace WrongKey.Tests
{
    /// <summary>The IMGUI board's jobs, driven as the example drives them.</summary>
    public class BoardTests
    {
        /// <summary>
        /// Looked up on every access rather than cached, so after a new Boot it reads whatever
        /// controller the scene holds then.
        /// </summary>
        static Battle Game => Object.FindFirstObjectByType<BattleController>().Game;
        /// <summary>
        /// Most checks only ask whether a label is present, so label order matters only where a
        /// test walks the list with SkipWhile.
        /// </summary>
        static IReadOnlyList<string> Screen => EngineHost.Labels;

        /// <summary>
        /// Flattens the outputs of all inputs into one list in input order, so one assertion can
        /// compare the whole sequence of sounds a run of inputs produced.
        /// </summary>
        static List<string> Apply(params string[] inputs) => inputs.SelectMany(Program.Apply).ToList();

        [Fact]
        public void BoardShowsEveryPart()
        {
            Program.Boot(false);
            foreach (string label in new[]
            {
                "КОНЦЕРТ 1 / 3", "Звук: да", "Правила · F1", "Заново", "44 / 44", "Все клавиши целы", "ПЕРВЫЙ ЭКЗАМЕН", "Метроном", "38 / 38 HP",
                "Щит врага: 0", "ТАКТ 1", "Выбери клавишу", "До", "Фа♯", "✦", "ОБУЧЕНИЕ: НАЖМИ ДО, МИ И СОЛЬ — ПОРЯДОК ПОКАЖЕТ НОМЕР", "ЯРКОЕ",
                "До мажор", "До  Ре  Ми  Фа  Соль  Ля  Си", "НАМЕРЕНИЕ / УДАР", "6 УРОНА", "Пока не знает твоих привычек", "ПРЕДПРОСМОТР / 0 ИЗ 3",
                "С чего начнём?", "A W S E D F T G Y H U J: ноты  ·  Backspace: отмена  ·  Space: послушать  ·  Enter: сыграть  ·  без таймера", "SEED 2048",
            })
                Assert.Contains(label, Screen);

            // До, Ми and Фа♯ played as a turn leave one crack, and three labels read ОТДЫХ for the
            // keys that now rest. The memory lists the turn as an improvisation.
            Apply("A", "D", "T", "Return");
            Assert.Contains("Трещин: 1 · каждая стоит 2 HP", Screen);
            Assert.Equal(3, Screen.Count(label => label == "ОТДЫХ"));
            Assert.Contains("1. Импровизация", Screen);
            Assert.Contains("ТАКТ 2", Screen);
        }

        [Fact]
        public void ComposingByKeysAndClicksToastsEachRefusal()
        {
            Program.Boot(false);
            // A sounds pitch 0. The click at 378,600 lands on the Ми key, as the Piano_4 sound it
            // yields shows.
            Assert.Equal(new[] { "Piano_0 0.75" }, Apply("A"));
            Assert.Equal(new[] { "Piano_4 0.75" }, Apply("click:378,600"));
            // A second A is refused: nothing sounds and the toast explains why.
            Assert.Empty(Apply("A"));
            Assert.Contains("Клавиша уже выбрана, заглушена или отдыхает до следующего хода.", Screen);
            Apply("T");
            // SkipWhile starts at the first slot's number "1". From there each slot draws three
            // labels (number, note, degree), and the index filter drops every third, the numbers,
            // so Take(6) pairs each of the three notes with its status. For example, index 0 "1"
            // is dropped, 1 is "До", 2 is "в тональности", and 3 "2" is dropped.
            Assert.Equal(new[] { "До", "в тональности", "Ми", "в тональности", "Фа♯", "чужая · разреши следующей" },
                Screen.SkipWhile(label => label != "1").Where((label, i) => i % 3 != 0).Take(6));
            // W would be a fourth note, so it is refused with its own toast.
            Apply("W");
            Assert.Contains("Три ноты уже выбраны. Сыграй или отмени последнюю.", Screen);

            // Backspace drops the last note, Фа♯. The two clicks at y = 316 then shrink the phrase
            // to one note and to none.
            Apply("Backspace");
            Assert.Equal(2, Game.Phrase.Count);
            Apply("click:840,316");
            Assert.Single(Game.Phrase);
            Apply("click:955,316");
            Assert.Empty(Game.Phrase);
            // The click at 1300,820 fills in the tutorial phrase До–Ми–Соль in one step.
            Apply("click:1300,820");
            Assert.Equal(new[] { 0, 4, 7 }, Game.Phrase.Select(note => note.Pitch));
            Assert.Contains("До–Ми–Соль: яркое созвучие. Проверь прогноз и сыграй.", Screen);
        }

        [Fact]
        public void PreviewFollowsThePhraseAndHoverShowsItsDetails()
        {
            Program.Boot(false);
            // A single chosen note already yields a preview, 1 of 3, with its HP forecast and the
            // crack Фа♯ would leave.
            Apply("T");
            Assert.Contains("ПРЕДПРОСМОТР / 1 ИЗ 3", Screen);
            Assert.Contains("HP после ответа: 44 → 32 · новых трещин: 1", Screen);
            // With Соль and Ми added the phrase is complete. Фа♯ followed by Соль is counted as
            // resolved, and the forecast loss drops from 12 to 6.
            Apply("G", "D");
            foreach (string label in new[] { "ПРЕДПРОСМОТР / 3 ИЗ 3", "Импровизация", "РЕЗОНАНС  ", "20", "HP после ответа: 44 → 38", "СЫГРАТЬ ФРАЗУ  /  ENTER" })
                Assert.Contains(label, Screen);
            // Clicking the preview area at 1200,600 spells out each part of the damage.
            Apply("click:1200,600");
            Assert.Contains("Импровизация: 5 обычного урона.  Фа♯ → Соль: 10 сквозного урона.  Резонанс Соль: +30% к эффектам.", Screen);
        }

        [Fact]
        public void ListeningPlaysThePhraseOrOneKeyWithoutCommitting()
        {
            Program.Boot(false);
            Apply("A", "D", "G");
            // Listening sounds the phrase twice, first at 0.75 and then again at 0.48, so one
            // listen yields six sounds.
            string[] phrase = { "Piano_0 0.75", "Piano_4 0.75", "Piano_7 0.75", "Piano_0 0.48", "Piano_4 0.48", "Piano_7 0.48" };
            Assert.Equal(phrase, Apply("Space"));
            // The click at 1100,820 is the listen button and matches Space.
            Assert.Equal(phrase, Apply("click:1100,820"));
            // A right click on the Ля key only sounds it. The phrase keeps its three notes and the
            // turn stays 1, so neither listening path commits anything.
            Assert.Equal(new[] { "Piano_9 0.75" }, Apply("rclick:793,600"));
            Assert.Equal((1, 3), (Game.Turn, Game.Phrase.Count));
        }

        [Fact]
        public void PlayingATurnCommitsItAndToastsItsSummary()
        {
            Program.Boot(false);
            // Return commits the turn, which toasts the summary and adds it to the memory as entry
            // 1.
            Apply("A", "D", "G", "Return");
            Assert.Equal(2, Game.Turn);
            Assert.Contains("Яркое созвучие: −16 врагу; −6 тебе.", Screen);
            Assert.Contains("1. Яркое созвучие", Screen);
            // Ре, Фа and Ля played with the button at 1200,760 instead of Return commit a second
            // turn. Only the start of its summary is checked.
            Apply("S", "F", "H", "click:1200,760");
            Assert.Equal(3, Game.Turn);
            Assert.Contains(Screen, label => label.StartsWith("Печальное созвучие: −"));
        }

        [Fact]
        public void RewardOffersThreeUpgradesBeforeTheNextConcert()
        {
            Program.Boot(false);
            // Two turns, A T G and W S H, defeat the first enemy and open the reward screen. While
            // it is open, note keys do nothing.
            Apply("A", "T", "G", "Return", "W", "S", "H", "Return");
            Assert.Contains("АНТРАКТ / КОНЦЕРТ 1 ЗАВЕРШЁН", Screen);
            Assert.Contains("Следующий противник: Смотритель · Соль мажор", Screen);
            Assert.Contains("РАЗРЕШЕНИЕ", Screen);
            Assert.Empty(Apply("A"));

            // The click at 720,506 takes the РАЗРЕШЕНИЕ upgrade and opens the next concert. Stage
            // is zero-based, so "КОНЦЕРТ 2 / 3" on screen is Stage 1.
            Apply("click:720,506");
            Assert.Equal((1, 4, 44), (Game.Stage, Game.ResolutionUpgrade, Game.Hp));
            foreach (string label in new[] { "КОНЦЕРТ 2 / 3", "Смотритель", "54 / 54 HP", "Щит врага: 8", "Соль мажор" }) Assert.Contains(label, Screen);
            Assert.DoesNotContain("АНТРАКТ / КОНЦЕРТ 1 ЗАВЕРШЁН", Screen);
        }

        [Fact]
        public void EndingShowsTheFiguresAndStartsAgainEitherWay()
        {
            // Three turns of neighbouring keys drive HP to 0 with 8 errors, which ends the run in
            // a loss.
            string[] losing = { "W", "E", "T", "Return", "Y", "U", "A", "Return", "W", "E", "T", "Return" };
            Program.Boot(false);
            Apply(losing);
            Assert.Contains("ИНСТРУМЕНТ БОЛЬШЕ НЕ ЗВУЧИТ", Screen);
            Assert.Contains("Тактов: 3    Ошибок: 8    HP: 0    Seed: 2048", Screen);

            // The button at 527,580 replays seed 2048 from a fresh battle. The one at 913,580 also
            // restarts with full HP and no turns, and its seed is not checked.
            Apply("click:527,580");
            Assert.Equal((2048, RunPhase.Battle, 44, 0), (Game.Seed, Game.Phase, Game.Hp, Game.Errors));
            Apply(losing);
            Apply("click:913,580");
            Assert.Equal((RunPhase.Battle, 44, 0), (Game.Phase, Game.Hp, Game.TotalTurns));
            Assert.DoesNotContain("ИНСТРУМЕНТ БОЛЬШЕ НЕ ЗВУЧИТ", Screen);
        }

        [Fact]
        public void HelpOpensClosesAndTurnsItsPages()
        {
            Program.Boot(false);
            // F1 opens the rules on the page asking for any three keys. While they are open, note
            // keys sound nothing.
            Apply("F1");
            Assert.Contains("Три клавиши. Один музыкальный ход.", Screen);
            Assert.Contains("Нажми любые три разные клавиши.", Screen);
            Assert.Empty(Apply("A"));
            // The click at 620,266 turns to the До–Ми–Соль page, and the one at 700,737 closes the
            // rules.
            Apply("click:620,266");
            Assert.Contains("До–Ми–Соль", Screen);
            Assert.DoesNotContain("Нажми любые три разные клавиши.", Screen);
            Apply("click:700,737");
            Assert.DoesNotContain("Три клавиши. Один музыкальный ход.", Screen);

            // Escape and F1 each open the rules when closed and close them when open. The header
            // button at 1200,45 opens them too.
            Apply("Escape");
            Assert.Contains("Три клавиши. Один музыкальный ход.", Screen);
            Apply("Escape");
            Assert.DoesNotContain("Три клавиши. Один музыкальный ход.", Screen);
            Apply("click:1200,45");
            Assert.Contains("Три клавиши. Один музыкальный ход.", Screen);
            Apply("F1");
            Assert.DoesNotContain("Три клавиши. Один музыкальный ход.", Screen);
        }

        [Fact]
        public void RestartAsksFirst()
        {
            Program.Boot(false);
            // The header button at 1340,45 asks before restarting.
            Apply("A", "D", "G", "Return", "click:1340,45");
            Assert.Contains("Начать новый концерт?", Screen);
            // Cancelling at 562,516 keeps the committed turn. Confirming at 879,516 resets to turn
            // 1 with 44 HP.
            Apply("click:562,516");
            Assert.DoesNotContain("Начать новый концерт?", Screen);
            Assert.Equal(2, Game.Turn);
            Apply("click:1340,45", "click:879,516");
            Assert.DoesNotContain("Начать новый концерт?", Screen);
            Assert.Equal((1, 44), (Game.Turn, Game.Hp));
        }

        [Fact]
        public void SoundTurnsOffAndOn()
        {
            Program.Boot(false);
            // The button at 1080,45 toggles sound. With sound off, A still joins the phrase but
            // nothing sounds.
            Apply("click:1080,45");
            Assert.Contains("Звук: нет", Screen);
            Assert.Empty(Apply("A"));
            Assert.Single(Game.Phrase);
            Apply("click:1080,45");
            Assert.Contains("Звук: да", Screen);
            Assert.Equal(new[] { "Piano_4 0.75" }, Apply("D"));
        }

        [Fact]
        public void PianoSynthesizesEachNoteAtItsPitch()
        {
            Program.Boot(false);
            // H is Ля, pitch 9. The clip is synthesized mono at 44100 Hz with 70560 samples, which
            // is 1.6 seconds.
            Apply("H");
            AudioClip clip = EngineHost.Struck.Single().Clip;
            Assert.Equal((70560, 1, 44100), (clip.samples, clip.channels, clip.frequency));
            var samples = new float[44100];
            clip.GetData(samples, 0);
            // Counts upward zero crossings in the first 44100 samples, one second, which gives the
            // frequency in Hz. The range 438 to 442 allows a few crossings of slack around 440 Hz.
            int rising = Enumerable.Range(1, samples.Length - 1).Count(i => samples[i - 1] < 0 && samples[i] >= 0);
            Assert.InRange(rising, 438, 442);
        }
    }
}
