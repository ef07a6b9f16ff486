/*
 * Connects a BattleController to the Canvas views. It subscribes once to controller and view
 * events, forwards view requests into controller calls, and redraws every view through Refresh
 * when the controller reports a state change or a window opens or closes. Window state is read
 * straight from the modal views' Visible flags and the menu roots' activeSelf, and CanPlay
 * combines them to gate note and action input from both clicks and hotkeys. Start resolves
 * references, hides the legacy UI, subscribes, shows the main menu and draws once; OnDestroy
 * unsubscribes.
 */
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    /// <summary>
    /// Оркестратор сцены: состоит только из ссылок и переключения окон.
    /// Вся логика игры и звука остаётся в существующих компонентах.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BattleCanvasPresenter : MonoBehaviour
    {
        /// <summary>
        /// The array index is sent as the pitch, so A is 0, W is 1 and J is 11, with the W/E/T/Y/U
        /// row sitting between the home-row keys as on a piano.
        /// </summary>
        static readonly KeyCode[] PianoCodes = {
            KeyCode.A, KeyCode.W, KeyCode.S, KeyCode.E, KeyCode.D, KeyCode.F,
            KeyCode.T, KeyCode.G, KeyCode.Y, KeyCode.H, KeyCode.U, KeyCode.J
        };

        [Header("Связь с игрой")]
        [SerializeField]
        BattleController controller;
        [SerializeField]
        GameApp legacyUi;
        [SerializeField]
        CanvasInputGate inputGate;
        [SerializeField]
        bool disableLegacyUi = true;

        [Header("Части Canvas")]
        [SerializeField]
        CanvasHeaderView header;
        [SerializeField]
        CanvasArenaView arena;
        [SerializeField]
        CanvasCombatEffectsView combatEffects;
        [SerializeField]
        CanvasPhraseView phrase;
        [SerializeField]
        CanvasKeyboardView keyboard;
        [SerializeField]
        CanvasSidebarView sidebar;
        [SerializeField]
        CanvasActionBarView actions;
        [SerializeField]
        CanvasFooterView footer;
        [SerializeField]
        CanvasUpgradeSlotView[] upgradeSlots;

        [Header("Окна")]
        [SerializeField]
        CanvasModalView helpModal;
        [SerializeField]
        CanvasModalView restartModal;
        [SerializeField]
        CanvasRewardView reward;
        [SerializeField]
        CanvasEndingView ending;
        [SerializeField]
        GameObject mainMenuRoot;
        [SerializeField]
        GameObject pauseMenuRoot;
        [SerializeField]
        GameObject exitConfirmRoot;

        [Header("Горячие клавиши")]
        [SerializeField]
        bool keyboardShortcuts = true;

        /// <summary>
        /// Guards against adding handlers twice and against removing handlers that were never
        /// added.
        /// </summary>
        bool subscribed;

        Battle Game => controller == null ? null : controller.Game;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when either modal exists and is
        /// visible.
        /// </summary>
        bool HasBlockingModal => helpModal != null && helpModal.Visible || restartModal != null && restartModal.Visible;
        bool Paused => pauseMenuRoot != null && pauseMenuRoot.activeSelf;
        /// <summary>
        /// Notes and actions are accepted only during a running battle, while the controller is not
        /// busy animating, and with no help or restart modal, no main menu and no pause menu showing.
        /// </summary>
        bool CanPlay => Game is { Phase: RunPhase.Battle } && !controller.Busy && !HasBlockingModal
            && (mainMenuRoot == null || !mainMenuRoot.activeSelf) && !Paused;

        void Start()
        {
            // References left empty in the inspector fall back to the first matching object in the
            // scene.
            if (controller == null) controller = FindFirstObjectByType<BattleController>();
            if (legacyUi == null) legacyUi = FindFirstObjectByType<GameApp>();
            if (disableLegacyUi && legacyUi != null) legacyUi.SetLegacyUiVisible(false);
            Subscribe();
            if (helpModal != null) helpModal.Hide();
            if (restartModal != null) restartModal.Hide();
            // The game starts behind the main menu, so CanPlay stays false until PlayFromMenu
            // hides it.
            if (mainMenuRoot != null) mainMenuRoot.SetActive(true);
            if (pauseMenuRoot != null) pauseMenuRoot.SetActive(false);
            if (exitConfirmRoot != null) exitConfirmRoot.SetActive(false);
            Refresh();
        }

        void OnDestroy()
        {
            Unsubscribe();
        }

        void Update()
        {
            if (!keyboardShortcuts || controller == null || Game == null) return;
            // F1 toggles help only in battle, when the controller is not busy and the game is not
            // paused; the return keeps it from also triggering other keys that frame.
            if (Input.GetKeyDown(KeyCode.F1) && !controller.Busy && Game.Phase == RunPhase.Battle && !Paused)
            {
                if (helpModal != null && helpModal.Visible) CloseHelp();
                else OpenHelp();
                return;
            }
            // Escape closes the topmost layer first: exit confirmation, then pause, then restart,
            // then help. Only with none of these open does it try to open the pause menu, so
            // Escape with help open just closes help.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (exitConfirmRoot != null && exitConfirmRoot.activeSelf) CancelExitToMenu();
                else if (Paused) ContinueFromPause();
                else if (restartModal != null && restartModal.Visible) CloseRestart();
                else if (helpModal != null && helpModal.Visible) CloseHelp();
                else OpenPauseMenu();
                return;
            }
            // Playing keys are ignored while paused, because CanPlay looks at the pause menu.
            if (!CanPlay) return;
            // At most one action per frame, in the order Enter, Backspace, Space, then piano keys;
            // pressing A and S in the same frame sends only pitch 0.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) { controller.PlayTurn(); return; }
            if (Input.GetKeyDown(KeyCode.Backspace)) { controller.Undo(); return; }
            if (Input.GetKeyDown(KeyCode.Space)) { controller.ListenPhrase(); return; }
            for (int pitch = 0; pitch < PianoCodes.Length; pitch++)
                if (Input.GetKeyDown(PianoCodes[pitch])) { controller.PressPitch(pitch); return; }
        }

        public void Refresh()
        {
            if (controller == null || Game == null) return;
            // CanPlay and the preview are computed once so every view renders from the same
            // snapshot.
            bool interactive = CanPlay;
            PhraseResult preview = Game.Preview();
            if (inputGate != null) inputGate.SetInteractive(interactive);
            if (header != null) header.Render(Game, controller.Muted);
            foreach (CanvasUpgradeSlotView slot in upgradeSlots)
                if (slot != null) slot.Render(Game);
            if (arena != null) arena.Render(Game);
            if (combatEffects != null) combatEffects.Render(Game, preview);
            if (phrase != null) phrase.Render(Game, preview);
            if (keyboard != null) keyboard.Render(Game, interactive);
            if (sidebar != null) sidebar.Render(Game, preview);
            if (actions != null) actions.Render(Game, interactive);
            if (footer != null) footer.Render(Game);
            if (reward != null) reward.Render(Game);
            if (ending != null) ending.Render(Game);
        }

        /// <summary>
        /// Hooks only the views that are assigned; Unsubscribe must remove exactly the same set of
        /// handlers.
        /// </summary>
        void Subscribe()
        {
            if (subscribed || controller == null) return;
            subscribed = true;
            controller.StateChanged += Refresh;
            controller.NotePlayed += HandleNotePlayed;
            controller.MessageRaised += HandleMessage;
            controller.TurnCommitted += HandleTurnCommitted;
            if (header != null)
            {
                header.SoundRequested += HandleSound;
                header.HelpRequested += OpenHelp;
                header.RestartRequested += OpenRestart;
            }
            if (keyboard != null)
            {
                keyboard.PitchPressed += HandlePitchPressed;
                keyboard.PitchListenRequested += HandlePitchListen;
            }
            if (actions != null)
            {
                actions.PlayRequested += HandlePlay;
                actions.ListenRequested += HandleListen;
                actions.UndoRequested += HandleUndo;
                actions.ClearRequested += HandleClear;
                actions.ExampleRequested += HandleExample;
            }
            if (helpModal != null) helpModal.Closed += CloseHelp;
            if (restartModal != null)
            {
                restartModal.Closed += CloseRestart;
                restartModal.Confirmed += ConfirmRestart;
            }
            if (reward != null) reward.UpgradeRequested += HandleUpgrade;
            if (ending != null)
            {
                ending.RepeatSeedRequested += HandleRepeatSeed;
                ending.NewRunRequested += HandleNewRun;
            }
        }

        void Unsubscribe()
        {
            if (!subscribed || controller == null) return;
            subscribed = false;
            controller.StateChanged -= Refresh;
            controller.NotePlayed -= HandleNotePlayed;
            controller.MessageRaised -= HandleMessage;
            controller.TurnCommitted -= HandleTurnCommitted;
            if (header != null)
            {
                header.SoundRequested -= HandleSound;
                header.HelpRequested -= OpenHelp;
                header.RestartRequested -= OpenRestart;
            }
            if (keyboard != null)
            {
                keyboard.PitchPressed -= HandlePitchPressed;
                keyboard.PitchListenRequested -= HandlePitchListen;
            }
            if (actions != null)
            {
                actions.PlayRequested -= HandlePlay;
                actions.ListenRequested -= HandleListen;
                actions.UndoRequested -= HandleUndo;
                actions.ClearRequested -= HandleClear;
                actions.ExampleRequested -= HandleExample;
            }
            if (helpModal != null) helpModal.Closed -= CloseHelp;
            if (restartModal != null)
            {
                restartModal.Closed -= CloseRestart;
                restartModal.Confirmed -= ConfirmRestart;
            }
            if (reward != null) reward.UpgradeRequested -= HandleUpgrade;
            if (ending != null)
            {
                ending.RepeatSeedRequested -= HandleRepeatSeed;
                ending.NewRunRequested -= HandleNewRun;
            }
        }

        /// <summary>
        /// View events pass through the same CanPlay gate as the hotkeys, so a click that lands
        /// while busy, paused or while a modal is open is dropped.
        /// </summary>
        void HandlePitchPressed(int pitch) { if (CanPlay) controller.PressPitch(pitch); }
        void HandlePitchListen(int pitch) { if (CanPlay) controller.ListenPitch(pitch); }
        void HandlePlay() { if (CanPlay) controller.PlayTurn(); }
        void HandleListen() { if (CanPlay) controller.ListenPhrase(); }
        void HandleUndo() { if (CanPlay) controller.Undo(); }
        void HandleClear() { if (CanPlay) controller.ClearPhrase(); }
        void HandleExample() { if (CanPlay) controller.FillExample(); }
        /// <summary>
        /// These handlers skip the CanPlay gate, so muting, choosing upgrades and starting runs
        /// still work on reward and ending screens.
        /// </summary>
        void HandleSound() { controller.ToggleMuted(); }
        void HandleUpgrade(Upgrade upgrade) { controller.ChooseUpgrade(upgrade); }
        void HandleRepeatSeed() { controller.RepeatSeed(); }
        void HandleNewRun() { controller.NewRandomRun(); }
        void HandleNotePlayed(int pitch) { if (keyboard != null) keyboard.Flash(pitch); }
        void HandleMessage(string message) { if (footer != null) footer.ShowMessage(message); }
        /// <summary>
        /// A null report is ignored, leaving the footer message unchanged.
        /// </summary>
        void HandleTurnCommitted(TurnReport report) { if (footer != null && report != null) footer.ShowMessage(report.Summary); }

        void OpenHelp()
        {
            // Refused while the controller is busy, so help cannot appear mid-animation.
            if (controller == null || controller.Busy || helpModal == null) return;
            helpModal.Show();
            Refresh();
        }

        void CloseHelp()
        {
            if (helpModal != null) helpModal.Hide();
            Refresh();
        }

        void OpenRestart()
        {
            if (controller == null || controller.Busy || restartModal == null) return;
            restartModal.Show();
            Refresh();
        }

        void CloseRestart()
        {
            if (restartModal != null) restartModal.Hide();
            Refresh();
        }

        /// <summary>
        /// The modal is hidden before the new run starts, so it no longer blocks input once the run
        /// begins.
        /// </summary>
        void ConfirmRestart()
        {
            if (restartModal != null) restartModal.Hide();
            controller.NewRandomRun();
        }

        public void OpenPauseMenu()
        {
            // The pause menu opens only during a running battle with no busy controller, no
            // blocking modal and no main menu showing.
            if (controller == null || controller.Busy || Game == null || Game.Phase != RunPhase.Battle || HasBlockingModal
                || mainMenuRoot != null && mainMenuRoot.activeSelf) return;
            if (pauseMenuRoot != null) pauseMenuRoot.SetActive(true);
            Refresh();
        }

        public void ContinueFromPause()
        {
            // The exit confirmation is also closed, so it cannot stay active behind a hidden pause
            // menu.
            if (exitConfirmRoot != null) exitConfirmRoot.SetActive(false);
            if (pauseMenuRoot != null) pauseMenuRoot.SetActive(false);
            Refresh();
        }

        public void AskExitToMenu()
        {
            // Exit confirmation is offered only from the pause menu.
            if (!Paused) return;
            if (exitConfirmRoot != null) exitConfirmRoot.SetActive(true);
            Refresh();
        }

        public void CancelExitToMenu()
        {
            if (exitConfirmRoot != null) exitConfirmRoot.SetActive(false);
            Refresh();
        }

        public void ConfirmExitToMenu()
        {
            // Closes all overlays, returns to the main menu and starts a new random run, so
            // PlayFromMenu begins a fresh game.
            if (exitConfirmRoot != null) exitConfirmRoot.SetActive(false);
            if (pauseMenuRoot != null) pauseMenuRoot.SetActive(false);
            if (mainMenuRoot != null) mainMenuRoot.SetActive(true);
            if (controller != null) controller.NewRandomRun();
            Refresh();
        }

        public void PlayFromMenu()
        {
            if (mainMenuRoot != null) mainMenuRoot.SetActive(false);
            Refresh();
        }

        public void OpenRulesFromMenu()
        {
            // Unlike the F1 path, this does not require the battle phase, so rules can be opened
            // over the main menu.
            OpenHelp();
        }

        public void ExitFromMenu()
        {
            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }
    }
}
