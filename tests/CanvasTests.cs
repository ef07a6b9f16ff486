/*
 * Drives the Canvas version of the example, booted with Program.Boot(true), through the same
 * Program.Apply. Its inputs here also include "press:" and "rpress:" with an object path, "call:"
 * with a menu action name, and "hover:" and "leave:" for pointer enter and exit. Results are read
 * from named objects under the presenter: Text returns a TMP_Text's string and Open reports
 * whether an object is active. This version starts on a main menu that ignores keys and action
 * buttons until PlayFromMenu, which Play performs. The pager and bobber cases skip the example and
 * build a bare object after EngineHost.Reset.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using WrongKey.Example;
using WrongKey.Runtime.UI;
using Xunit;

namespace WrongKey.Tests
{
    /// <summary>The Canvas UI's jobs, on the scene the example builds and driven as the example drives it.</summary>
    public class CanvasTests
    {
        static Battle Game => Object.FindFirstObjectByType<BattleController>().Game;

        static List<string> Apply(params string[] inputs) => inputs.SelectMany(Program.Apply).ToList();
        /// <summary>
        /// Program.Find resolves the slash-separated path to a component, so a renamed object
        /// breaks every check that reads it.
        /// </summary>
        static string Text(string path) => Program.Find<TMP_Text>(path).text;
        /// <summary>
        /// activeSelf is the object's own flag. A child whose flag is set still counts as open even
        /// when a parent is inactive.
        /// </summary>
        static bool Open(string path) => Program.Presenter.transform.Find(path).gameObject.activeSelf;

        /// <summary>
        /// Leaves the main menu so that keys and buttons reach the battle.
        /// </summary>
        static void Play()
        {
            Program.Boot(true);
            Apply("call:PlayFromMenu");
        }

        [Fact]
        public void StartsOnTheMainMenuWithPlayRulesAndExit()
        {
            Program.Boot(true);
            Assert.True(Open("mainMenuRoot"));
            // No IMGUI labels are drawn in this version, so the board's label list stays empty.
            Assert.Empty(EngineHost.Labels);
            // At the main menu a note key, the example button and Escape all do nothing: no sound,
            // no phrase and no pause menu.
            Assert.Empty(Apply("A", "press:actions/exampleButton", "Escape"));
            Assert.Empty(Game.Phrase);
            Assert.False(Open("pauseMenuRoot"));

            Apply("call:OpenRulesFromMenu");
            Assert.True(Open("helpModal/root"));
            // After the rules close through their own button and play starts, neither the rules
            // nor the menu stays open, and only then does A sound.
            Apply("press:helpModal/closeButton", "call:PlayFromMenu");
            Assert.False(Open("helpModal/root") || Open("mainMenuRoot"));
            Assert.Equal(new[] { "Piano_0 0.75" }, Apply("A"));

            Assert.False(EngineHost.QuitRequested);
            Apply("call:ExitFromMenu");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void EveryViewRendersTheRun()
        {
            Program.Boot(true);
            // The input gate stays closed until play starts.
            Assert.False(Program.Find<CanvasInputGate>("inputGate").Interactive);
            // До, Ми and Фа♯ are the same phrase as in the board version, so the preview figures
            // match it: 5 damage, 6 risk, and a forecast of 44 → 32.
            Apply("call:PlayFromMenu", "A", "D", "T");
            Assert.True(Program.Find<CanvasInputGate>("inputGate").Interactive);
            // Keys show English note names with their hotkeys, so key 6 reads F# under T, while
            // slots and the sidebar use the Russian names.
            var expected = new Dictionary<string, string>
            {
                ["header/stageLabel"] = "КОНЦЕРТ 1 / 3", ["header/soundButtonLabel"] = "ЗВУК: ВКЛ",
                ["arena/playerHpLabel"] = "44 / 44 HP", ["arena/enemyNameLabel"] = "Метроном", ["arena/enemyHpLabel"] = "38 / 38 HP", ["arena/enemyShieldLabel"] = "Щит врага: 0",
                ["phrase/slots/2/noteLabel"] = "Фа♯", ["phrase/slots/2/degreeLabel"] = "тритон", ["phrase/figureLabel"] = "Импровизация",
                ["keyboard/keys/6/noteLabel"] = "F#", ["keyboard/keys/6/hotkeyLabel"] = "T",
                ["sidebar/keyLabel"] = "До мажор", ["sidebar/scaleLabel"] = "До · Ре · Ми · Фа · Соль · Ля · Си", ["sidebar/intentTitleLabel"] = "УДАР",
                ["sidebar/intentDetailsLabel"] = "Обычная атака.", ["sidebar/previewTitleLabel"] = "Импровизация", ["sidebar/damageLabel"] = "5", ["sidebar/riskLabel"] = "6",
                ["sidebar/forecastLabel"] = "HP после ответа: 44 → 32", ["actions/playButtonLabel"] = "СЫГРАТЬ ХОД · ENTER",
                ["footer/seedLabel"] = "SEED 2048", ["footer/hintLabel"] = "ОБУЧЕНИЕ: выбери До, Ми и Соль, затем нажми «Сыграть»",
                ["combatEffects/attackBadge/valueLabel"] = "5", ["combatEffects/selfDamageBadge/valueLabel"] = "6", ["combatEffects/enemyAttackBadge/valueLabel"] = "6",
            };
            // Each entry maps an object path to the exact text it must show.
            foreach (var pair in expected) Assert.Equal(pair.Value, Text(pair.Key));
            // Key 6 (Фа♯) is selected and marked out of key in its slot, while key 4 (Ми) carries
            // the in-key mark.
            Assert.True(Open("keyboard/keys/6/selectedMark") && Open("phrase/slots/2/outOfKeyMark") && Open("keyboard/keys/4/inKeyMark"));
            Assert.False(Open("keyboard/keys/6/inKeyMark") || Open("combatEffects/healBadge"));
            // The first stage mark takes the same colour that a struck key settles back to in
            // EndingRewardModalsFooterAndFlashesAnswer.
            Assert.Equal(new Color(0.95f, 0.75f, 0.2f), Program.Find<Image>("header/stageMarks/0").color);

            // After the turn, HP matches the 44 → 32 forecast. Key 6 is both scarred and resting,
            // and the play button asks for three new notes.
            Apply("Return");
            Assert.Equal("32 / 44 HP", Text("arena/playerHpLabel"));
            Assert.True(Open("keyboard/keys/6/scarMark") && Open("keyboard/keys/6/fatigueMark"));
            Assert.Equal("ВЫБЕРИ ЕЩЁ 3", Text("actions/playButtonLabel"));
            Assert.All(Enumerable.Range(0, 3), i => Assert.False(Open("upgradeSlots/" + i)));
        }

        [Fact]
        public void HotkeysKeyClicksAndTheActionBarDriveThePhrase()
        {
            Play();
            // Undo frees A, so picking it again is allowed.
            Apply("A", "Backspace", "A", "D");
            Assert.Equal(new[] { 0, 4 }, Game.Phrase.Select(note => note.Pitch));
            // A press on key 7 adds Соль and sounds it. A right press on key 9 only sounds Ля.
            Assert.Equal(new[] { "Piano_7 0.75" }, Apply("press:keyboard/keys/7"));
            Assert.Equal(new[] { "Piano_9 0.75" }, Apply("rpress:keyboard/keys/9"));
            // Space and the listen button each yield six sounds, and the phrase keeps its three
            // notes.
            Assert.Equal(6, Apply("Space").Count);
            Assert.Equal(6, Apply("press:actions/listenButton").Count);
            Assert.Equal(3, Game.Phrase.Count);

            Apply("press:actions/undoButton");
            Assert.Equal(2, Game.Phrase.Count);
            Apply("press:actions/clearButton");
            Assert.Empty(Game.Phrase);
            // Play with an empty phrase does nothing and sounds nothing.
            Assert.Empty(Apply("press:actions/playButton"));
            // The example button fills До–Ми–Соль, and playing it takes the enemy from 38 to 22
            // HP. The example button is disabled afterwards.
            Apply("press:actions/exampleButton", "press:actions/playButton");
            Assert.Equal((2, 22), (Game.Turn, Game.EnemyHp));
            Assert.False(Program.Find<Button>("actions/exampleButton").interactable);

            Apply("S", "F", "H", "Return");
            Assert.Equal(3, Game.Turn);
            // F1 toggles the rules, which block keys. Escape with nothing open then brings up the
            // pause menu.
            Apply("F1");
            Assert.True(Open("helpModal/root"));
            Assert.Empty(Apply("A"));
            Apply("F1");
            Assert.False(Open("helpModal/root"));
            Apply("Escape");
            Assert.True(Open("pauseMenuRoot"));
        }

        [Fact]
        public void EndingRewardModalsFooterAndFlashesAnswer()
        {
            Play();
            // The same losing sequence as on the board. Its statistics show the seed as the melody
            // number.
            Apply("W", "E", "T", "Return", "Y", "U", "A", "Return", "W", "E", "T", "Return");
            Assert.True(Open("ending/root"));
            Assert.Equal("Тактов: 3    Ошибок: 8\nМелодия № 2048", Text("ending/statsLabel"));
            // Repeating the seed starts over with the same seed and no turns counted.
            Apply("press:ending/repeatSeedButton");
            Assert.False(Open("ending/root"));
            Assert.Equal((2048, 0), (Game.Seed, Game.TotalTurns));

            // The two winning turns from the board version lead to the reward screen.
            Apply("A", "T", "G", "Return", "W", "S", "H", "Return");
            Assert.True(Open("reward/root"));
            Assert.Equal("Следующий противник: Смотритель · Соль мажор", Text("reward/nextEnemyLabel"));
            // The variety upgrade moves to Stage 1, and the third upgrade slot then counts it
            // once.
            Apply("press:reward/varietyButton");
            Assert.False(Open("reward/root"));
            Assert.Equal((1, 2), (Game.Stage, Game.VarietyUpgrade));
            Assert.Equal("×1", Text("upgradeSlots/2/countLabel"));

            Apply("press:header/helpButton");
            Assert.True(Open("helpModal/root"));
            // Pressing the backdrop closes the rules, and the restart button opens its
            // confirmation. The close button dismisses that without restarting.
            Apply("press:helpModal/backdropButton", "press:header/restartButton");
            Assert.False(Open("helpModal/root"));
            Assert.True(Open("restartModal/root"));
            Apply("press:restartModal/closeButton");
            Assert.False(Open("restartModal/root"));
            Apply("press:header/soundButton");
            Assert.Equal("ЗВУК: ВЫКЛ", Text("header/soundButtonLabel"));
            // With sound off, A joins the phrase silently. After sound is back, A is already
            // taken, so the refusal shows in the footer.
            Assert.Empty(Apply("A"));
            Apply("press:header/soundButton", "A");
            Assert.Equal("Клавиша уже выбрана, заглушена или отдыхает до следующего хода.", Text("footer/messageLabel"));

            // A key flashes white for a moment when struck.
            EngineHost.PressKey(KeyCode.D);
            // One frame after D is struck its key background is white. Six frames later it is back
            // to the colour that key 4 keeps, so the flash lasts fewer than seven frames.
            EngineHost.RunFrames(1);
            Assert.Equal(Color.white, Program.Find<Image>("keyboard/keys/4/background").color);
            EngineHost.RunFrames(6);
            Assert.Equal(new Color(0.95f, 0.75f, 0.2f), Program.Find<Image>("keyboard/keys/4/background").color);

            // Confirming the restart returns to the first concert with an empty phrase and full
            // HP.
            Apply("press:header/restartButton", "press:restartModal/confirmButton");
            Assert.False(Open("restartModal/root"));
            Assert.Equal((0, 0, 44), (Game.Stage, Game.Phrase.Count, Game.Hp));
        }

        [Fact]
        public void PauseContinuesOrExitsToTheMenuThroughItsConfirmation()
        {
            Play();
            // While paused, hotkeys, key presses, the example button and play are all ignored, and
            // the input gate reports itself closed.
            Apply("A", "D", "G", "Return", "Escape");
            Assert.True(Open("pauseMenuRoot"));
            Assert.Empty(Apply("S"));
            Assert.Empty(Apply("press:keyboard/keys/7", "rpress:keyboard/keys/9", "press:actions/exampleButton", "press:actions/playButton"));
            Assert.False(Program.Find<CanvasInputGate>("inputGate").Interactive);
            Assert.Equal((2, 0), (Game.Turn, Game.Phrase.Count));
            // Continuing closes the pause menu and lets S sound again.
            Apply("call:ContinueFromPause");
            Assert.False(Open("pauseMenuRoot"));
            Assert.Single(Apply("S"));

            // Leaving for the menu goes through a confirmation. Cancel returns to the pause menu,
            // and confirming opens the main menu with a fresh battle.
            Apply("Escape", "call:AskExitToMenu");
            Assert.True(Open("exitConfirmRoot"));
            Apply("call:CancelExitToMenu");
            Assert.True(Open("pauseMenuRoot") && !Open("exitConfirmRoot"));
            Apply("call:AskExitToMenu", "call:ConfirmExitToMenu");
            Assert.True(Open("mainMenuRoot") && !Open("pauseMenuRoot") && !Open("exitConfirmRoot"));
            Assert.Equal((1, 0, 0), (Game.Turn, Game.TotalTurns, Game.Phrase.Count));
        }

        [Fact]
        public void TooltipsShowWhileHovered()
        {
            Play();
            // Hovering the memory shows the first committed turn as a note path and its name.
            // Leaving hides that panel before the next one shows.
            Apply("A", "D", "G", "Return", "hover:sidebar/memoryTooltip");
            Assert.True(Open("sidebar/memoryTooltip/tooltipPanel"));
            Assert.Equal("1. До → Ми → Соль — Яркое созвучие", Text("sidebar/memoryTooltip/descriptionLabel"));
            Apply("leave:sidebar/memoryTooltip", "hover:sidebar/intentTitleTooltip");
            Assert.False(Open("sidebar/memoryTooltip/tooltipPanel"));
            Assert.True(Open("sidebar/intentTitleTooltip/tooltipPanel"));
            // The intent text carries a TextMeshPro colour tag around the damage figure.
            Assert.Equal("УДАР\nАтака: <color=#FFD34D>6</color> урона до защиты твоей мелодии.", Text("sidebar/intentTitleTooltip/descriptionLabel"));
            Apply("leave:sidebar/intentTitleTooltip");
            Assert.False(Open("sidebar/intentTitleTooltip/tooltipPanel"));
        }

        [Fact]
        public void TutorialPagerTurnsItsPagesWithTheirVideo()
        {
            // The object stays inactive while Program.Fill runs and the pages are set. Only after
            // SetActive(true) does the pager show its first page.
            EngineHost.Reset();
            var scene = new GameObject("Tutorial");
            scene.SetActive(false);
            var pager = scene.AddComponent<CanvasTutorialPager>();
            Program.Fill(pager);
            var clip = new VideoClip();
            // pages is a private instance field, so it can only be set through reflection. The
            // first page has a video clip and the second has none.
            typeof(CanvasTutorialPager).GetField("pages", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(pager, new[]
            {
                new CanvasTutorialPager.TutorialPage { title = "Три клавиши", description = "Собери фразу.", video = clip },
                new CanvasTutorialPager.TutorialPage { title = "Чужая нота", description = "Разреши её." },
            });
            // Reads a component from a direct child found by name.
            T Part<T>(string name) => scene.transform.Find(name).gameObject.GetComponent<T>();
            scene.SetActive(true);
            // On the first page Previous is disabled and Next is enabled. The page's clip plays
            // and the video image shows.
            Assert.Equal(("1 / 2", "Три клавиши", false, true), (Part<TMP_Text>("pageCounter").text, Part<TMP_Text>("titleLabel").text,
                Part<Button>("previousButton").interactable, Part<Button>("nextButton").interactable));
            Assert.True(Part<VideoPlayer>("videoPlayer").isPlaying && Part<RawImage>("videoImage").enabled);

            // onClick.Invoke ignores interactable, so the second Next checks that the pager itself
            // stays on the last page.
            Part<Button>("nextButton").onClick.Invoke();
            Part<Button>("nextButton").onClick.Invoke();
            Assert.Equal(("2 / 2", "Разреши её.", true, false), (Part<TMP_Text>("pageCounter").text, Part<TMP_Text>("bodyLabel").text,
                Part<Button>("previousButton").interactable, Part<Button>("nextButton").interactable));
            // The second page has no clip, so the video stops and its image hides.
            Assert.False(Part<VideoPlayer>("videoPlayer").isPlaying || Part<RawImage>("videoImage").enabled);
            Part<Button>("previousButton").onClick.Invoke();
            Assert.Equal("1 / 2", Part<TMP_Text>("pageCounter").text);
            // Disabling the pager stops the video.
            scene.SetActive(false);
            Assert.False(Part<VideoPlayer>("videoPlayer").isPlaying);
        }

        [Fact]
        public void BobberSwingsItsTargetAndReturnsItWhenDisabled()
        {
            EngineHost.Reset();
            var portrait = new GameObject("Portrait", typeof(RectTransform));
            var target = (RectTransform)portrait.transform;
            target.anchoredPosition = new Vector2(10, 20);
            portrait.AddComponent<CanvasBobber>();
            // After 30 frames, x is untouched and y sits at 20 + sin(2t)·6, with t the unscaled
            // time. That is a swing of 6 units around the starting height.
            EngineHost.RunFrames(30);
            Assert.Equal(10, target.anchoredPosition.x);
            Assert.Equal(20 + Mathf.Sin(Time.unscaledTime * 2) * 6, target.anchoredPosition.y, 4);
            // Guards against a zero offset at that moment, which would let the check above pass
            // with no movement.
            Assert.NotEqual(20, target.anchoredPosition.y);
            // Disabling the object puts the target back at its starting position (10, 20).
            portrait.SetActive(false);
            Assert.Equal((10f, 20f), (target.anchoredPosition.x, target.anchoredPosition.y));
        }
    }
}
