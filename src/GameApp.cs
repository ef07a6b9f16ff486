/*
 * Draws the whole game screen with Unity's immediate-mode GUI from the state exposed by the
 * BattleController's Game, and turns mouse clicks and key presses into calls on that controller.
 * OnGUI fits a fixed 1440 by 900 canvas into the window, draws the board panels in a set order,
 * handles keyboard events, and then draws at most one modal overlay: help, restart, reward or
 * ending. The shared Ink instance carries state within one GUI pass: its Interactive flag gates
 * board input, and its Tooltip is written by the keyboard and sidebar panels and read by the
 * footer. Turn playback runs as coroutines started on this component, so NewRun stops them before
 * restarting the run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WrongKey
{
    // Thin presentation layer. BattleController owns the mutable run and turn
    // coroutine, so this class only converts its immutable state into input calls.
    public sealed class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Logical canvas size. Every Rect in this class is in these units, and OnGUI scales them
        /// to the real screen.
        /// </summary>
        const float Width = 1440f, Height = 900f;
        /// <summary>
        /// The array index is the pitch handed to AddNote, so A plays pitch 0 and J plays pitch 11.
        /// </summary>
        readonly KeyCode[] pianoCodes = {
            KeyCode.A, KeyCode.W, KeyCode.S, KeyCode.E, KeyCode.D, KeyCode.F,
            KeyCode.T, KeyCode.G, KeyCode.Y, KeyCode.H, KeyCode.U, KeyCode.J
        };
        /// <summary>
        /// DrawPianoKey reads this array by pitch, so it must keep the same order as pianoCodes.
        /// </summary>
        readonly string[] pianoLabels = { "A", "W", "S", "E", "D", "F", "T", "G", "Y", "H", "U", "J" };

        /// <summary>
        /// Serialized, but Awake replaces it with the component on this GameObject, adding one if
        /// none exists.
        /// </summary>
        [SerializeField] BattleController battleController;
        [SerializeField] PianoAudio piano;
        /// <summary>
        /// When false, OnGUI draws nothing and ignores keys; SetLegacyUiVisible sets it from
        /// outside.
        /// </summary>
        [SerializeField] bool legacyUiVisible = true;
        Ink ink;
        /// <summary>
        /// Either flag opens its modal and makes the board non-interactive.
        /// </summary>
        bool help, restartPrompt;
        /// <summary>
        /// A flashingPitch of -1 means no key is highlighted.
        /// </summary>
        int helpPage, flashingPitch = -1;
        /// <summary>
        /// Both are deadlines on the Time.unscaledTime clock, in seconds.
        /// </summary>
        float flashUntil, toastUntil;
        string toast = "";
        /// <summary>
        /// Stops Awake from repeating its setup if it runs again on the same instance.
        /// </summary>
        bool initialized;

        /// <summary>
        /// Stays null until battleController is set. OnGUI returns early on null, so every draw
        /// method can read game without a check.
        /// </summary>
        Battle game => battleController != null ? battleController.Game : null;
        /// <summary>
        /// Reads false when there is no controller, so a missing controller never blocks input by
        /// itself.
        /// </summary>
        bool busy => battleController != null && battleController.Busy;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap()
        {
            // Runs before the first scene loads. It creates a host object only when no GameApp
            // exists yet, and AddComponent then runs Awake on it.
            if (FindObjectOfType<GameApp>() != null) return;

            new GameObject("Wrong Key MVP").AddComponent<GameApp>();
        }

        void Awake()
        {
            if (initialized) return;
            initialized = true;
            Application.targetFrameRate = 60;
            // Reuses a PianoAudio that is already present instead of stacking a second one.
            piano = GetComponent<PianoAudio>();
            if (piano == null) piano = gameObject.AddComponent<PianoAudio>();
            battleController = GetComponent<BattleController>();
            if (battleController == null) battleController = gameObject.AddComponent<BattleController>();
            // Runs after piano has been resolved, because the controller receives that instance
            // here.
            battleController.Initialize(2048, piano);

            // Adds a listener when the scene has none, so PianoAudio output can be heard.
            if (FindObjectOfType<AudioListener>() == null) gameObject.AddComponent<AudioListener>();

            // The fallback camera only clears the screen to the background colour. A culling mask
            // of 0 means it renders no scene objects.
            if (Camera.main == null)
            {
                var stageCamera = new GameObject("Stage Camera").AddComponent<Camera>();
                stageCamera.tag = "MainCamera"; stageCamera.clearFlags = CameraClearFlags.SolidColor;
                stageCamera.backgroundColor = Ink.Background; stageCamera.cullingMask = 0;
                stageCamera.orthographic = true;
            }
        }

        void OnGUI()
        {
            if (!legacyUiVisible) return;
            if (game == null) return;
            // Created lazily on the first GUI pass and disposed in OnDestroy.
            if (ink == null) ink = new Ink();
            var backup = GUI.matrix;
            // Uniform scale that keeps the whole canvas visible, centred by ox and oy. For
            // example, a 1920 by 1080 window gives min(1.333, 1.2) = 1.2, a 1728 by 1080 canvas,
            // ox = 96 and oy = 0.
            float scale = Mathf.Min(Screen.width / Width, Screen.height / Height);
            float ox = (Screen.width - Width * scale) * 0.5f;
            float oy = (Screen.height - Height * scale) * 0.5f;
            // Hover tests compare canvas-space Rects with Ink.MousePosition, so the mouse position
            // goes through the inverse of the matrix. With the numbers above, a mouse x of 216
            // maps to (216 - 96) / 1.2 = 100.
            ink.MousePosition = new Vector2((Event.current.mousePosition.x - ox) / scale,
                (Event.current.mousePosition.y - oy) / scale);
            GUI.matrix = Matrix4x4.TRS(new Vector3(ox, oy, 0), Quaternion.identity,
                new Vector3(scale, scale, 1));
            ink.Box(new Rect(0, 0, Width, Height), Ink.Background);
            // Board input is live only when no modal is open, the phase is Battle and no playback
            // is running.
            ink.Interactive = !help && !restartPrompt && game.Phase == RunPhase.Battle && !busy;
            // Cleared on every pass so hover text does not carry over. The footer is drawn after
            // the keyboard and sidebar panels, so it sees whatever text they set.
            ink.Tooltip = "";

            // This order is also the paint order, so later panels draw over earlier ones.
            DrawHeader(); DrawArena(); DrawPhrase(); DrawKeyboard(); DrawGuide();
            // Runs after drawing so it sees this pass's Interactive value and any modal flags the
            // header buttons just set.
            DrawSidebar(); DrawFooter(); HandleKeyboard();
            // Set back to true so the buttons inside the modal respond.
            ink.Interactive = true;
            // Only one overlay is drawn, with priority help, then restart, then reward, then
            // ending.
            if (help) DrawHelp();
            else if (restartPrompt) DrawRestart();
            else if (!busy && game.Phase == RunPhase.Reward) DrawReward();
            else if (!busy && (game.Phase == RunPhase.Won || game.Phase == RunPhase.Lost)) DrawEnding();
            // Restores the matrix so GUI code that runs later is not scaled.
            GUI.matrix = backup;
        }

        void DrawHeader()
        {
            ink.Text(new Rect(32, 18, 500, 45), "НЕ ТА КЛАВИША", 31, Ink.Paper, true);
            ink.Text(new Rect(34, 60, 570, 22), "Пошаговая дуэль живого фортепиано  /  JAM PROTOTYPE", 14, Ink.Muted);
            // Stage progress dots. Past stages are mint, the current stage is gold and later
            // stages are edge-coloured. For Stage 1 the colours are mint, gold, edge. Connectors
            // are drawn only between the dots, hence i < 2.
            for (int i = 0; i < 3; i++)
            {
                Color c = i < game.Stage ? Ink.Mint : i == game.Stage ? Ink.Gold : Ink.Edge;
                ink.Disc(new Rect(691 + i * 45, 36, 10, 10), c);
                if (i < 2) ink.Box(new Rect(705 + i * 45, 40, 26, 2), Ink.Edge);
            }
            // Stage is zero-based and is shown counting from one.
            ink.Text(new Rect(826, 26, 186, 30), "КОНЦЕРТ " + (game.Stage + 1) + " / 3", 15, Ink.Gold, true, TextAnchor.MiddleRight);
            if (ink.Button(new Rect(1030, 25, 102, 39), piano.Muted ? "Звук: нет" : "Звук: да", Ink.Muted, fontSize: 14)) piano.Muted = !piano.Muted;
            // These buttons only set flags. OnGUI checks the flags later in the same pass, so the
            // modal appears at once.
            if (ink.Button(new Rect(1142, 25, 124, 39), "Правила · F1", Ink.Muted, fontSize: 14)) help = true;
            if (ink.Button(new Rect(1276, 25, 132, 39), "Заново", Ink.Muted, fontSize: 14)) restartPrompt = true;
        }

        void DrawArena()
        {
            var arena = new Rect(32, 95, 974, 195); ink.Box(arena, Ink.Panel); ink.Border(arena, Ink.Edge);
            ink.Box(new Rect(514, 113, 1, 154), Ink.Edge);
            ink.Text(new Rect(57, 111, 394, 24), "ТВОЙ ИНСТРУМЕНТ", 13, Ink.Mint, true);
            // Each figure gets its own phase offset, so the three bob out of step.
            DrawKeyActor(75, 152, Ink.Paper, -0.6f); DrawKeyActor(126, 143, Ink.Mint, 0);
            DrawKeyActor(177, 154, Ink.Gold, 0.8f);
            // The label and the bar below both measure Hp against the full health of the run.
            ink.Text(new Rect(260, 143, 221, 48), game.Hp + " / " + Battle.StartingHealth, 36, Ink.Paper, true);
            ink.Text(new Rect(263, 188, 221, 23), "ЦЕЛОСТНОСТЬ", 11, Ink.Muted);
            ink.Bar(new Rect(262, 217, 217, 8), game.Hp / (float)Battle.StartingHealth, Ink.Mint);
            // Counts the keys that carry a scar.
            int scars = 0; foreach (bool scar in game.Scars) if (scar) scars++;
            ink.Text(new Rect(262, 238, 220, 30), scars == 0 ? "Все клавиши целы" : "Трещин: " + scars + " · каждая стоит 2 HP", 14, scars == 0 ? Ink.Muted : Ink.Red);

            // Stage indexes Battle's per-stage arrays, so it must stay within the bounds of
            // EnemySubtitles, EnemyNames and EnemyHealth.
            ink.Text(new Rect(541, 111, 224, 24), Battle.EnemySubtitles[game.Stage].ToUpperInvariant(), 13, Ink.Red, true);
            ink.Text(new Rect(541, 140, 255, 38), Battle.EnemyNames[game.Stage], 30, Ink.Paper, true);
            ink.Text(new Rect(542, 181, 221, 30), game.EnemyHp + " / " + Battle.EnemyHealth[game.Stage] + " HP", 22, Ink.Paper);
            // Fill fraction is EnemyHp / EnemyHealth[Stage]. For example, 30 of 60 fills half the
            // bar.
            ink.Bar(new Rect(542, 217, 222, 8), game.EnemyHp / (float)Battle.EnemyHealth[game.Stage], Ink.Red);
            ink.Text(new Rect(542, 238, 218, 30), "Щит врага: " + game.EnemyShield, 14, Ink.Muted);
            DrawEnemy(867, 189);
            ink.Pill(new Rect(888, 109, 98, 28), "ТАКТ " + game.Turn, Ink.Gold, 13);
        }

        void DrawKeyActor(float x, float y, Color color, float phase)
        {
            // Bobs by ±3 units on the unscaled clock, so the motion keeps going even if
            // Time.timeScale is zero.
            y += Mathf.Sin(Time.unscaledTime * 1.8f + phase) * 3;
            // The shadow stays at a fixed height while the body bobs above it.
            ink.Disc(new Rect(x - 4, 253, 55, 8), Ink.Background);
            ink.Line(new Vector2(x + 10, y + 70), new Vector2(x + 7, y + 86), Ink.Muted, 3);
            ink.Line(new Vector2(x + 30, y + 70), new Vector2(x + 35, y + 86), Ink.Muted, 3);
            ink.Box(new Rect(x, y, 43, 74), color);
            ink.Box(new Rect(x, y + 66, 43, 8), Color.Lerp(color, Ink.Background, 0.17f));
            ink.Disc(new Rect(x + 10, y + 25, 5, 7), Ink.Background);
            ink.Disc(new Rect(x + 28, y + 25, 5, 7), Ink.Background);
            ink.Line(new Vector2(x + 17, y + 43), new Vector2(x + 26, y + 43), Ink.Background, 2);
        }

        void DrawEnemy(float x, float y)
        {
            float sway = Mathf.Sin(Time.unscaledTime * 1.4f) * 3;
            ink.Disc(new Rect(x - 58, y + 53, 118, 13), Ink.Background);
            // The enemy drawing is chosen by Stage. Stage 0 and Stage 1 each have a figure, and
            // every other stage value uses the last one.
            if (game.Stage == 0)
            {
                ink.Box(new Rect(x - 34, y - 48, 68, 101), Ink.Paper);
                ink.Line(new Vector2(x, y - 31), new Vector2(x + sway, y + 33), Ink.Red, 4);
                ink.Disc(new Rect(x - 7, y - 12, 14, 14), Ink.Red);
            }
            else if (game.Stage == 1)
            {
                ink.Box(new Rect(x - 49, y - 31, 98, 84), Ink.Hex(0x66727A));
                // Five vertical stripes that alternate between two colours, starting with the
                // background colour at i = 0.
                for (int i = 0; i < 5; i++) ink.Box(new Rect(x - 42 + i * 18, y - 46, 10, 61), i % 2 == 0 ? Ink.Background : Ink.Paper);
                ink.Disc(new Rect(x - 27, y + 17, 8, 8), Ink.Red); ink.Disc(new Rect(x + 19, y + 17, 8, 8), Ink.Red);
            }
            else
            {
                ink.Line(new Vector2(x - 52, y + 52), new Vector2(x - 29, y - 35), Ink.Paper, 7);
                ink.Line(new Vector2(x + 52, y + 52), new Vector2(x + 29, y - 35), Ink.Paper, 7);
                ink.Disc(new Rect(x - 35, y - 55, 70, 70), Ink.Red);
                ink.Disc(new Rect(x - 9 + sway, y - 28, 7, 7), Ink.Background); ink.Disc(new Rect(x + 10 + sway, y - 28, 7, 7), Ink.Background);
            }
        }

        void DrawPhrase()
        {
            ink.Text(new Rect(34, 306, 480, 22), "01  /  СОБЕРИ ФРАЗУ ИЗ ТРЁХ КЛАВИШ", 14, Ink.Gold, true);
            // Undo and Clear are enabled only when there is something to remove and no playback is
            // running.
            if (ink.Button(new Rect(793, 301, 102, 31), "Отменить", Ink.Muted, interactive: game.Phrase.Count > 0 && !busy, fontSize: 12)) Undo();
            if (ink.Button(new Rect(904, 301, 102, 31), "Очистить", Ink.Muted, interactive: game.Phrase.Count > 0 && !busy, fontSize: 12)) battleController.ClearPhrase();
            // Always draws PhraseSize slots. The first Phrase.Count slots show chosen notes in
            // input order.
            for (int i = 0; i < Battle.PhraseSize; i++)
            {
                // Slot i starts at x = 32 + 325i, so slot 2 starts at 682.
                var r = new Rect(32 + i * 325, 340, 314, 69);
                bool filled = i < game.Phrase.Count;
                ink.Box(r, filled ? Ink.PanelLight : Ink.Panel); ink.Border(r, filled ? Ink.Mint : Ink.Edge);
                ink.Text(new Rect(r.x + 15, r.y + 13, 34, 40), (i + 1).ToString(), 25, filled ? Ink.Gold : Ink.Edge, true, TextAnchor.MiddleCenter);
                string main = filled ? Music.Note(game.Phrase[i].Pitch) : "Выбери клавишу";
                // The in-key check decides both the caption text here and its red colour on the
                // next line.
                string meaning = filled ? (Music.InKey(game.Phrase[i].Pitch, game.Tonic) ? "в тональности" : "чужая · разреши следующей") : "порядок имеет значение";
                ink.Text(new Rect(r.x + 59, r.y + 9, 238, 28), main, 21, filled ? Ink.Paper : Ink.Muted, true);
                ink.Text(new Rect(r.x + 59, r.y + 39, 238, 20), meaning, 12, filled && !Music.InKey(game.Phrase[i].Pitch, game.Tonic) ? Ink.Red : Ink.Muted);
            }
        }

        void DrawKeyboard()
        {
            ink.Text(new Rect(34, 424, 490, 22), "02  /  НАЖИМАЙ ПРЯМО НА КЛАВИШИ", 14, Ink.Gold, true);
            ink.Text(new Rect(590, 424, 416, 22), "Золотая: +" + game.ResonanceBonus + "%  ·  Точка: в тональности", 13, Ink.Muted, alignment: TextAnchor.MiddleRight);
            float left = 32, top = 452;
            var rects = new Rect[12];
            // White keys step by 139.14 with a width of 137.14, which leaves a 2-unit gap. rects
            // is indexed by pitch, so later loops look keys up by pitch. White key n = 3 starts at
            // 32 + 3 × 139.14 = 449.42.
            for (int n = 0; n < Music.WhiteKeys.Length; n++) rects[Music.WhiteKeys[n]] = new Rect(left + n * 139.14f, top, 137.14f, 170);
            // A black key is 80 wide and centred one unit left of its white-key seam. Boundary 1
            // gives a seam at 171.14 and a key from 130.14 to 210.14.
            for (int n = 0; n < Music.BlackKeys.Length; n++) rects[Music.BlackKeys[n]] = new Rect(left + Music.BlackBoundaries[n] * 139.14f - 40 - 1, top, 80, 107);
            int hovered = -1;
            foreach (int pitch in Music.WhiteKeys) if (rects[pitch].Contains(ink.MousePosition)) hovered = pitch;
            // Black keys are tested after white ones, so where they overlap the black key wins the
            // hover. This matches the black keys being painted on top below.
            foreach (int pitch in Music.BlackKeys) if (rects[pitch].Contains(ink.MousePosition)) hovered = pitch;
            foreach (int pitch in Music.WhiteKeys) DrawPianoKey(rects[pitch], pitch, false, hovered == pitch);
            foreach (int pitch in Music.BlackKeys) DrawPianoKey(rects[pitch], pitch, true, hovered == pitch);
            // Tooltips and clicks are suppressed whenever the board is not interactive, for
            // example under a modal or during playback.
            if (hovered >= 0 && ink.Interactive)
            {
                // Checks run in order of priority: resting, locked by the enemy, already in the
                // phrase, in key, out of key.
                string state = game.Fatigue[hovered] ? "отдыхает этот ход" : game.LockedPitch == hovered
                    ? "заглушена врагом" : game.IsPitchUsed(hovered) ? "уже во фразе"
                    : Music.InKey(hovered, game.Tonic) ? "в тональности" : "чужая: поставь после неё соседнюю ноту с точкой";
                if (hovered == game.ResonantPitch) state += " · резонанс +" + game.ResonanceBonus + "%";
                ink.Tooltip = Music.Note(hovered) + ": " + state + ". ПКМ — только послушать.";
                // A left click tries to add the note. A right click only plays and flashes it,
                // leaving the phrase unchanged. Use() consumes the event so later GUI code ignores
                // it.
                if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
                {
                    AddNote(hovered);
                    Event.current.Use();
                }
                else if (Event.current.type == EventType.MouseDown && Event.current.button == 1)
                {
                    piano.Play(hovered);
                    Flash(hovered);
                    Event.current.Use();
                }
            }
        }

        void DrawPianoKey(Rect rect, int pitch, bool black, bool hovered)
        {
            // Both a resting key and the enemy-locked key count as fatigue for drawing purposes.
            bool used = game.IsPitchUsed(pitch), fatigue = game.Fatigue[pitch] || game.LockedPitch == pitch;
            bool flashed = flashingPitch == pitch && Time.unscaledTime < flashUntil, resonant = game.ResonantPitch == pitch;
            Color fill = black ? Ink.Background : Ink.Paper, labelOn = black && !used && !flashed ? Ink.Paper : Ink.Background;
            // Fill priority is used, then flashed, then the base colour. Fatigue overrides all
            // three on the next line.
            Color panel = used ? Ink.Mint : flashed ? Ink.Gold : fill;
            if (fatigue) panel = black ? Ink.Hex(0x27313B) : Ink.Hex(0x869393);
            // Hover tint is a 22% blend toward gold, only on live keys while input is allowed.
            if (hovered && ink.Interactive && !fatigue) panel = Color.Lerp(panel, Ink.Gold, 0.22f);
            ink.Box(rect, panel);
            // A resonant key gets a gold border 4 units thick, unless it is fatigued. Other keys
            // get a 1-unit border.
            ink.Border(rect, resonant && !fatigue ? Ink.Gold : black ? Ink.Edge : Ink.Background, resonant && !fatigue ? 4 : 1);
            ink.Box(new Rect(rect.x + 1, rect.yMax - 7, rect.width - 2, 6), Color.Lerp(panel, Color.black, 0.16f));
            if (resonant && !fatigue) ink.Box(new Rect(rect.x + 5, rect.y + 5, rect.width - 10, 5), Ink.Gold);
            // The mark row sits higher on black keys because they are shorter: 107 units against
            // 170.
            float marks = black ? rect.y + 43 : rect.y + 111;
            float mark1 = rect.center.x - 14, mark2 = rect.center.x + 9;
            // The two marks shrink to 2 units tall on fatigued keys.
            ink.Disc(new Rect(mark1, marks, 5, fatigue ? 2 : 6), labelOn);
            ink.Disc(new Rect(mark2, marks, 5, fatigue ? 2 : 6), labelOn);
            if (!fatigue) ink.Line(new Vector2(rect.center.x - 4, marks + 15), new Vector2(rect.center.x + 4, marks + 15), labelOn, 1.5f);
            ink.Text(new Rect(rect.x + 4, rect.yMax - 30, rect.width - 8, 23), Music.Note(pitch), black ? 16 : 19, labelOn, true, TextAnchor.MiddleCenter);
            // The keyboard letter is placed at the top-left of black keys and the bottom-right of
            // white keys.
            ink.Text(new Rect(black ? rect.x + 8 : rect.xMax - 22, black ? rect.y + 13 : rect.yMax - 27, 18, 20), pianoLabels[pitch], 11, black ? Ink.Muted : Ink.Hex(0x687777), true);
            if (!fatigue && Music.InKey(pitch, game.Tonic)) ink.Disc(new Rect(rect.center.x - 4, rect.y + (black ? 28 : 90), 8, 8), black ? Ink.Mint : Ink.Hex(0x367267));
            if (resonant && !fatigue) ink.Text(new Rect(rect.center.x - 17, rect.y + 12, 34, 20), "✦", 18, Ink.Gold, true, TextAnchor.MiddleCenter);
            // A scar draws a three-segment red crack that stays on the key.
            if (game.Scars[pitch])
            {
                ink.Line(new Vector2(rect.center.x + 17, rect.y + 22), new Vector2(rect.center.x + 7, rect.y + 34), Ink.Red, 3);
                ink.Line(new Vector2(rect.center.x + 7, rect.y + 34), new Vector2(rect.center.x + 19, rect.y + 47), Ink.Red, 3);
                ink.Line(new Vector2(rect.center.x + 19, rect.y + 47), new Vector2(rect.center.x + 9, rect.y + 63), Ink.Red, 3);
            }
            if (fatigue)
            {
                // The caption tells an enemy lock apart from ordinary rest.
                ink.Text(new Rect(rect.x + 3, rect.y + (black ? 24 : 88), rect.width - 6, 17),
                    game.LockedPitch == pitch ? "НЕМАЯ" : "ОТДЫХ", 9, labelOn, true, TextAnchor.MiddleCenter);
            }
            if (used)
            {
                // Shows the 1-based phrase position of this pitch, matching the slot numbers in
                // DrawPhrase.
                int slot = game.Phrase.FindIndex(note => note.Pitch == pitch);
                ink.Disc(new Rect(rect.center.x - 10, rect.y + (black ? 25 : 87), 20, 20), Ink.Background);
                ink.Text(new Rect(rect.center.x - 10, rect.y + (black ? 25 : 87), 20, 20), (slot + 1).ToString(), 12, Ink.Paper, true, TextAnchor.MiddleCenter);
            }
        }

        void DrawGuide()
        {
            // Chapter-one onboarding subordinates the reference until the player
            // has seen both the ordered input row and the full prediction row.
            string cue = game.Stage == 0 && game.Turn == 1 && game.EnemyMemory.Count == 0
                ? (game.Phrase.Count < Battle.PhraseSize ? "ОБУЧЕНИЕ: НАЖМИ ДО, МИ И СОЛЬ — ПОРЯДОК ПОКАЖЕТ НОМЕР" : "ОБУЧЕНИЕ: ПРОВЕРЬ ПРОГНОЗ СПРАВА И НАЖМИ «СЫГРАТЬ»")
                : "ШПАРГАЛКА · ЛЮБОЙ КОРЕНЬ И ЛЮБОЙ ПОРЯДОК НОТ";
            // The heading stays gold for the whole of stage 0 turn 1, even after the tutorial text
            // has switched away.
            ink.Text(new Rect(34, 640, 972, 22), cue, 13, game.Stage == 0 && game.Turn == 1 ? Ink.Gold : Ink.Muted, true);
            // These tiles are fixed text, not values computed from Battle.
            DrawGuideTile(32, 671, "ЯРКОЕ", "До · Ми · Соль", "12 урона", Ink.Red);
            DrawGuideTile(274, 671, "ПЕЧАЛЬНОЕ", "Ля · До · Ми", "7 урона · 6 лечения", Ink.Mint);
            DrawGuideTile(516, 671, "ЗАЩИТНОЕ", "До · Фа · Соль", "4 урона · 12 щита", Ink.Mint);
            DrawGuideTile(758, 671, "ЛОМАЮЩЕЕ", "Си · Ре · Фа", "16 сквозь щит · −4 HP", Ink.Gold);
            var rule = new Rect(32, 751, 974, 91); ink.Box(rule, Ink.Panel); ink.Border(rule, Ink.Edge);
            ink.Text(new Rect(50, 767, 182, 24), "ЧУЖАЯ НОТА", 14, Ink.Red, true);
            ink.Text(new Rect(50, 795, 274, 32), "Нет зелёной точки", 13, Ink.Muted);
            ink.Text(new Rect(257, 765, 407, 57), "Сразу переведи её на соседнюю клавишу с точкой:\n+10 сквозного и срыв особого приёма", 14, Ink.Paper);
            ink.Text(new Rect(685, 765, 300, 57), "Оставишь без ответа:\n−6 HP и постоянная трещина", 14, Ink.Red);
        }
        void DrawGuideTile(float x, float y, string name, string example, string effect, Color color)
        {
            var rect = new Rect(x, y, 232, 67);
            ink.Box(rect, Ink.Panel); ink.Border(rect, Ink.Edge);
            ink.Box(new Rect(x, y, 4, 67), color);
            ink.Text(new Rect(x + 14, y + 9, 202, 20), name, 13, color, true);
            ink.Text(new Rect(x + 14, y + 30, 202, 18), example, 12, Ink.Paper);
            ink.Text(new Rect(x + 14, y + 49, 202, 16), effect, 11, Ink.Muted);
        }

        void DrawSidebar()
        {
            var stageInfo = new Rect(1030, 95, 378, 118);
            ink.Box(stageInfo, Ink.Panel); ink.Text(new Rect(1050, 109, 338, 21), "ТОНАЛЬНОСТЬ СЦЕНЫ", 12, Ink.Muted, true);
            ink.Text(new Rect(1050, 137, 338, 35), Music.KeyName(game.Tonic), 27, Ink.Gold, true);
            var scale = new List<string>();
            // Walks pitches 0 to 11 in ascending order and lists those in key for the current
            // tonic.
            for (int pitch = 0; pitch < 12; pitch++) if (Music.InKey(pitch, game.Tonic)) scale.Add(Music.Note(pitch));
            ink.Text(new Rect(1050, 181, 338, 23), string.Join("  ", scale.ToArray()), 13, Ink.Mint);

            // The intent panel is the player's actual decision surface. Its three
            // lines answer: what was said, what damage/gate lands, and what next.
            var intent = new Rect(1030, 225, 378, 126); ink.Box(intent, Ink.Panel);
            ink.Text(new Rect(1050, 239, 338, 21), "НАМЕРЕНИЕ / " + game.Intent.Title.ToUpperInvariant(), 12, Ink.Muted, true);
            ink.Text(new Rect(1050, 267, 338, 35), game.Intent.Attack + " УРОНА", 27, Ink.Red, true);
            // Later checks overwrite earlier text, so a lock message replaces a shield message,
            // while the next key is appended to whichever message remains.
            string effect = "Ответит после твоей фразы.";
            if (game.Intent.ShieldGain > 0) effect = "После удара получит " + game.Intent.ShieldGain + " щита.";
            if (game.Intent.LockPitch >= 0) effect = "Заглушит " + Music.Note(game.Intent.LockPitch) + " на следующий ход.";
            if (game.Intent.NextTonic >= 0) effect += " Далее: " + Music.KeyName(game.Intent.NextTonic) + ".";
            ink.Text(new Rect(1050, 309, 338, 34), effect, 13, Ink.Muted);

            // Memory remains explanatory, but should not steal space from clear
            // prediction and intent. Three readable rows are enough here.
            var memory = new Rect(1030, 363, 378, 105); ink.Box(memory, Ink.Panel);
            ink.Text(new Rect(1050, 377, 338, 20), "ПАМЯТЬ ВРАГА / ПОСЛЕДНИЕ 3", 12, Ink.Muted, true);
            // Rows are laid out 19 units apart in list order.
            if (game.EnemyMemory.Count == 0) ink.Text(new Rect(1050, 408, 338, 28), "Пока не знает твоих привычек", 14, Ink.Mint);
            else
                for (int i = 0; i < game.EnemyMemory.Count; i++) ink.Text(new Rect(1050, 405 + i * 19, 338, 19),
                    (i + 1) + ". " + game.EnemyMemory[i].Title, 13, Ink.Paper);

            // The preview is recomputed on every GUI pass from the current phrase, and all figures
            // below come from this one result.
            var result = game.Preview();
            var prediction = new Rect(1030, 480, 378, 245);
            ink.Box(prediction, Ink.Panel);
            ink.Text(new Rect(1050, 494, 338, 20), "ПРЕДПРОСМОТР / " + game.Phrase.Count + " ИЗ 3", 12, Ink.Muted, true);
            // The title turns red when the enemy predicts the figure.
            ink.Text(new Rect(1050, 522, 338, 36), game.Phrase.Count == 0 ? "С чего начнём?" : result.Title, 22, result.Predicted ? Ink.Red : Ink.Paper, true);
            string flags = "";
            // Each flag that is set appends its own word.
            if (result.HasResonance) flags += "РЕЗОНАНС  "; if (result.Predicted) flags += "ВРАГ ЗНАЕТ  "; if (result.BreaksSpecial) flags += "СОРВЁТ ПРИЁМ";
            ink.Text(new Rect(1050, 558, 338, 18), flags, 11, result.Predicted ? Ink.Red : Ink.Gold, true);
            // Enemy damage goes through game.PredictedEnemyDamage(result) rather than reading a
            // field of the result.
            DrawMetric(1050, 582, "УРОН ВРАГУ", game.PredictedEnemyDamage(result).ToString(), Ink.Red);
            DrawMetric(1225, 582, "ТВОЙ ЩИТ", result.Shield.ToString(), Ink.Mint);
            DrawMetric(1050, 635, "ЛЕЧЕНИЕ", result.Heal.ToString(), Ink.Mint);
            DrawMetric(1225, 635, "ЦЕНА РИСКА", result.SelfDamage.ToString(), result.SelfDamage > 0 ? Ink.Red : Ink.Muted);
            // With an empty phrase this shows a placeholder instead of an HP forecast.
            string after = game.Phrase.Count == 0 ? "Здесь появится итог хода." : "HP после ответа: " + game.Hp + " → " + game.PredictedHp(result);
            // Adds the new-crack count when the preview reports unresolved notes.
            if (result.Unresolved.Count > 0) after += " · новых трещин: " + result.Unresolved.Count;
            ink.Text(new Rect(1050, 686, 338, 29), after, 13, result.SelfDamage > 0 ? Ink.Red : Ink.Muted);
            // When the mouse is over the prediction panel, its details replace any tooltip set
            // earlier in the pass.
            if (ink.Hover(prediction) && result.Details.Count > 0) ink.Tooltip = string.Join("  ", result.Details.ToArray());

            bool ready = game.Phrase.Count == Battle.PhraseSize;
            string label = busy ? "ИСПОЛНЯЕТСЯ…" : (ready ? "СЫГРАТЬ ФРАЗУ  /  ENTER" : "ВЫБЕРИ ТРИ НОТЫ");
            // Enabled only with a full phrase and no playback running. The button turns red when
            // the turn costs the player HP.
            if (ink.Button(new Rect(1030, 738, 378, 52), label, result.SelfDamage > 0 ? Ink.Red : Ink.Gold, ready && !busy, true, 16)) PlayTurn();
            if (ink.Button(new Rect(1030, 802, 184, 37), "Послушать · Space", Ink.Muted, interactive: game.Phrase.Count > 0 && !busy, fontSize: 12)) Listen();
            // The example shortcut is offered only on stage 0, turn 1.
            if (ink.Button(new Rect(1225, 802, 183, 37), "До · Ми · Соль", Ink.Muted, interactive: game.Stage == 0 && game.Turn == 1 && !busy, fontSize: 12)) FillExample();
        }

        void DrawMetric(float x, float y, string label, string value, Color color)
        {
            ink.Text(new Rect(x, y, 157, 15), label, 10, Ink.Muted, true);
            ink.Text(new Rect(x, y + 14, 157, 29), value, 25, color, true);
        }

        void DrawFooter()
        {
            ink.Box(new Rect(32, 859, 1376, 1), Ink.Edge);
            // Footer priority is an active toast first, then this pass's tooltip, then the fixed
            // controls reminder.
            string text = Time.unscaledTime < toastUntil ? toast : ink.Tooltip.Length > 0 ? ink.Tooltip
                : "A W S E D F T G Y H U J: ноты  ·  Backspace: отмена  ·  Space: послушать  ·  Enter: сыграть  ·  без таймера";
            ink.Text(new Rect(32, 870, 1234, 23), text, 12, Ink.Muted);
            ink.Text(new Rect(1268, 870, 140, 23), "SEED " + game.Seed, 12, Ink.Muted, alignment: TextAnchor.MiddleRight);
        }

        void Modal(Rect rect)
        {
            // A near-opaque layer over the whole canvas that dims the board behind the modal.
            ink.Box(new Rect(0, 0, Width, Height), new Color(0.025f, 0.035f, 0.05f, 0.91f));
            ink.Box(rect, Ink.Panel); ink.Border(rect, Ink.Gold); ink.Box(new Rect(rect.x, rect.y, 5, rect.height), Ink.Gold);
        }

        void DrawHelp()
        {
            Modal(new Rect(262, 104, 916, 693));
            ink.Text(new Rect(302, 135, 838, 27), "БЕЗ ПРАВА НА ОШИБКУ / НЕ ТА КЛАВИША", 13, Ink.Gold, true);
            ink.Text(new Rect(302, 180, 835, 55), "Три клавиши. Один музыкальный ход.", 32, Ink.Paper, true);
            // helpPage is not reset when help closes, so help reopens on the last page viewed.
            if (ink.Button(new Rect(302, 248, 204, 37), "Как играть", helpPage == 0 ? Ink.Gold : Ink.Muted, fontSize: 16)) helpPage = 0;
            if (ink.Button(new Rect(519, 248, 204, 37), "Все фигуры", helpPage == 1 ? Ink.Gold : Ink.Muted, fontSize: 16)) helpPage = 1;
            if (helpPage == 0)
            {
                HelpRow(314, "01", "Нажми любые три разные клавиши.", "Карточек больше нет: выбранные ноты сами решают, будет это урон,\nлечение, защита или опасный удар сквозь щит.");
                HelpRow(422, "02", "Следи за золотой клавишей и памятью.", "Золотая усиливает всю фразу. Враг запоминает три последние фигуры:\nточный повтор работает лишь наполовину, поэтому меняй созвучия.");
                HelpRow(530, "03", "Чужая нота — осознанный риск.", "Нет зелёной точки? Сразу нажми соседнюю клавишу с точкой. Это даёт\nсквозной урон и срывает особый приём. Иначе получишь урон и трещину.");
                ink.Text(new Rect(326, 647, 793, 40), "После хода использованные клавиши отдыхают один такт. До кнопки «Сыграть» всё можно отменить, а прогноз справа показывает точный результат.", 15, Ink.Muted);
            }
            else
            {
                HelpRule(314, "Яркое", "До–Ми–Соль", "12 обычного урона.");
                HelpRule(368, "Печальное", "Ля–До–Ми", "7 урона и 6 лечения.");
                HelpRule(422, "Защитное", "До–Фа–Соль", "4 урона и 12 щита на ответ врага.");
                HelpRule(476, "Ломающее", "Си–Ре–Фа", "16 сквозного урона, цена 4 HP.");
                HelpRule(530, "Разрешение", "Фа♯ → Соль в До мажоре", "+10 сквозного и срыв особого приёма.");
                ink.Text(new Rect(302, 591, 836, 93), "Названия намеренно бытовые: музыкальные термины не нужны для решения. Игра распознаёт те же формы от любой начальной ноты и в любом порядке. Нераспознанная безопасная тройка — импровизация на 5 урона. Трещина делает каждое следующее использование клавиши дороже на 2 HP.", 15, Ink.Muted);
            }
            // Closes help. The board becomes interactive again on the next pass if the phase
            // allows it.
            if (ink.Button(new Rect(302, 714, 835, 46), "ВЕРНУТЬСЯ К ИГРЕ", Ink.Gold, true, true, 17)) help = false;
        }

        void HelpRow(float y, string number, string title, string body)
        {
            ink.Text(new Rect(304, y, 49, 43), number, 30, Ink.Gold, true);
            ink.Text(new Rect(367, y + 1, 750, 31), title, 20, Ink.Paper, true);
            ink.Text(new Rect(367, y + 39, 750, 54), body, 16, Ink.Muted);
        }
        void HelpRule(float y, string title, string example, string effect)
        {
            ink.Text(new Rect(302, y, 208, 26), title, 18, Ink.Gold, true);
            ink.Text(new Rect(517, y, 622, 22), example, 16, Ink.Paper);
            ink.Text(new Rect(517, y + 23, 622, 27), effect, 14, Ink.Muted);
        }

        void DrawReward()
        {
            Modal(new Rect(200, 217, 1040, 465));
            ink.Text(new Rect(240, 251, 960, 26), "АНТРАКТ / КОНЦЕРТ " + (game.Stage + 1) + " ЗАВЕРШЁН", 14, Ink.Gold, true);
            ink.Text(new Rect(240, 292, 960, 48), "Настрой живой инструмент", 34, Ink.Paper, true);
            ink.Text(new Rect(240, 353, 960, 33), "Перед следующим боем: +8 HP. Трещины сохраняются. Выбери одно улучшение.", 17, Ink.Muted);
            // Card i is cast to Upgrade with value i, so these three arrays must follow the order
            // of the Upgrade values.
            string[] names = { "РЕЗОНАТОР", "РАЗРЕШЕНИЕ", "КОНТРАПУНКТ" };
            string[] bodies = { "+15% к усилению\nзолотой клавиши", "+4 сквозного урона\nза чужую ноту с ответом", "+2 ко всем эффектам\nсвежей фигуры" };
            Color[] colors = { Ink.Gold, Ink.Red, Ink.Mint };
            for (int i = 0; i < 3; i++)
            {
                var card = new Rect(240 + i * 324, 412, 312, 188);
                ink.Box(card, ink.Hover(card) ? Ink.PanelLight : Ink.Background); ink.Border(card, colors[i]);
                ink.Text(new Rect(card.x + 22, card.y + 23, 270, 38), names[i], 23, colors[i], true);
                ink.Text(new Rect(card.x + 22, card.y + 78, 270, 64), bodies[i], 18, Ink.Paper);
                ink.Text(new Rect(card.x + 22, card.y + 153, 270, 22), "ВЫБРАТЬ", 12, colors[i], true);
                // Returns as soon as a card is chosen, so the rest of the modal is not drawn in
                // this pass.
                if (ink.Click(card)) { battleController.ChooseUpgrade((Upgrade)i); return; }
            }
            // Reads index Stage + 1, so the stage arrays need an entry for the next stage.
            ink.Text(new Rect(240, 626, 960, 28), "Следующий противник: " + Battle.EnemyNames[game.Stage + 1] + " · " + Music.KeyName(Battle.StageTonics[game.Stage + 1]),
                15, Ink.Muted);
        }

        void DrawEnding()
        {
            bool won = game.Phase == RunPhase.Won;
            Modal(new Rect(302, 240, 836, 416));
            ink.Text(new Rect(342, 274, 756, 28), won ? "ЗАНАВЕС / КОНЦЕРТ ЗАВЕРШЁН" : "ИНСТРУМЕНТ БОЛЬШЕ НЕ ЗВУЧИТ", 13, won ? Ink.Mint : Ink.Red, true);
            ink.Text(new Rect(342, 320, 756, 51), won ? "Ты не дал врагу выучить музыку." : "Последняя нота отзвучала.", 31, Ink.Paper, true);
            ink.Text(new Rect(342, 393, 756, 64), won ? "Проверь ещё один seed: резонансные клавиши изменят лучшие решения каждого такта." : "Меняй корни созвучий, используй защитную фигуру и разрешай чужие ноты перед особыми приёмами.", 19, Ink.Muted);
            ink.Text(new Rect(342, 485, 756, 38), "Тактов: " + game.TotalTurns + "    Ошибок: " + game.Errors + "    HP: " + game.Hp + "    Seed: " + game.Seed, 17, Ink.Gold);
            // Restarts with the finished run's seed.
            if (ink.Button(new Rect(342, 553, 370, 54), "ПОВТОРИТЬ ЭТОТ SEED", Ink.Mint, true, fontSize: 15)) NewRun(game.Seed);
            // Masking clears the sign bit so the seed is never negative. For example, a tick count
            // of -5 becomes 2147483643.
            if (ink.Button(new Rect(728, 553, 370, 54), "НОВЫЙ КОНЦЕРТ", Ink.Gold, true, true, 15)) NewRun(System.Environment.TickCount & 0x7fffffff);
        }

        void DrawRestart()
        {
            Modal(new Rect(372, 318, 696, 264));
            ink.Text(new Rect(411, 356, 618, 40), "Начать новый концерт?", 29, Ink.Paper, true);
            ink.Text(new Rect(411, 416, 618, 48), "Текущий забег будет сброшен вместе с трещинами и улучшениями.", 17, Ink.Muted);
            if (ink.Button(new Rect(411, 492, 302, 48), "ОСТАТЬСЯ", Ink.Muted, fontSize: 15)) restartPrompt = false;
            if (ink.Button(new Rect(729, 492, 300, 48), "НАЧАТЬ ЗАНОВО", Ink.Gold, true, true, 15)) NewRun(System.Environment.TickCount & 0x7fffffff);
        }

        void AddNote(int pitch)
        {
            // On success the note sounds and flashes. On failure the controller's message appears
            // as a toast.
            string message;
            if (battleController.TryAdd(pitch, out message)) { piano.Play(pitch); Flash(pitch); }
            else Toast(message);
        }
        void Undo() { battleController.Undo(); }
        /// <summary>
        /// Replaces the phrase with pitches 0, 4 and 7 in that order. Any rejection message from
        /// TryAdd is discarded.
        /// </summary>
        void FillExample()
        {
            battleController.ClearPhrase();
            string message;
            battleController.TryAdd(0, out message); battleController.TryAdd(4, out message); battleController.TryAdd(7, out message);
            Toast("До–Ми–Соль: яркое созвучие. Проверь прогноз и сыграй.");
        }
        /// <summary>
        /// Repeats the button's checks because Enter also reaches this method. Flash is passed to
        /// Perform and OnTurnCommitted runs once the turn is committed.
        /// </summary>
        void PlayTurn()
        {
            if (!busy && game.Phase == RunPhase.Battle && game.Phrase.Count == Battle.PhraseSize)
                StartCoroutine(battleController.Perform(true, Flash, OnTurnCommitted));
        }
        /// <summary>
        /// Runs the same Perform coroutine with false and no committed callback. The phrase only
        /// needs one note here, not a full set.
        /// </summary>
        void Listen()
        {
            if (!busy && game.Phrase.Count > 0) StartCoroutine(battleController.Perform(false, Flash, null));
        }
        /// <summary>
        /// Shows the turn summary as a toast.
        /// </summary>
        void OnTurnCommitted(TurnReport report) { Toast(report.Summary); }
        /// <summary>
        /// A flash lasts 0.24 seconds of unscaled time.
        /// </summary>
        void Flash(int pitch)
        {
            flashingPitch = pitch; flashUntil = Time.unscaledTime + 0.24f;
        }
        /// <summary>
        /// A new toast replaces the current one and stays for 4 seconds.
        /// </summary>
        void Toast(string message)
        {
            toast = message; toastUntil = Time.unscaledTime + 4f;
        }

        void NewRun(int seed)
        {
            // Stops any playback coroutine on this component before the controller restarts, then
            // closes both modals and clears the flash and toast.
            StopAllCoroutines();
            restartPrompt = false; help = false; battleController.Restart(seed); flashingPitch = -1; toastUntil = 0;
        }

        void HandleKeyboard()
        {
            Event e = Event.current;
            if (e.type != EventType.KeyDown) return;
            // F1 toggles help only during a battle with no playback and no restart prompt open.
            if (e.keyCode == KeyCode.F1 && !busy && !restartPrompt && game.Phase == RunPhase.Battle) { help = !help; e.Use(); return; }
            if (e.keyCode == KeyCode.Escape)
            {
                // Escape closes help first, then the restart prompt. Otherwise it opens help when
                // a battle is idle.
                if (help) help = false; else if (restartPrompt) restartPrompt = false;
                else if (!busy && game.Phase == RunPhase.Battle) help = true;
                e.Use(); return;
            }
            // Help and restartPrompt are checked again because header buttons earlier in this pass
            // may have set them after Interactive was computed.
            if (!ink.Interactive || help || restartPrompt || busy) return;
            if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter) { PlayTurn(); e.Use(); return; }
            if (e.keyCode == KeyCode.Backspace) { Undo(); e.Use(); return; }
            if (e.keyCode == KeyCode.Space) { Listen(); e.Use(); return; }
            // The index of the matching key code is the pitch that gets added.
            for (int i = 0; i < pianoCodes.Length; i++)
                if (e.keyCode == pianoCodes[i]) { AddNote(i); e.Use(); return; }
        }

        /// <summary>
        /// Ink is released only if an OnGUI pass ever created it.
        /// </summary>
        void OnDestroy() { if (ink != null) ink.Dispose(); }
        /// <summary>
        /// Lets other code hide this whole interface, for example when a different UI draws the
        /// game.
        /// </summary>
        public void SetLegacyUiVisible(bool visible) { legacyUiVisible = visible; }
    }
}
