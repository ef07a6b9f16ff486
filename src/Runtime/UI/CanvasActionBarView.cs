/*
 * Bottom action bar that turns five Unity buttons into plain C# request events and enables or
 * disables them from the current Battle state. Listeners are added in OnEnable and removed in
 * OnDisable through the shared Bind helper, so a click reaches its event while the component is
 * active. Render is called by the owner with the battle and a flag saying whether gameplay input
 * is allowed, and every button is gated by that flag.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    /// <summary>
    /// View-only bottom action bar. Buttons only raise request events.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CanvasActionBarView : MonoBehaviour
    {
        [SerializeField] private Button playButton;
        [SerializeField] private Button listenButton;
        [SerializeField] private Button undoButton;
        [SerializeField] private Button clearButton;
        [SerializeField] private Button exampleButton;
        [SerializeField] private TMP_Text playButtonLabel;

        public event Action PlayRequested;
        public event Action ListenRequested;
        public event Action UndoRequested;
        public event Action ClearRequested;
        public event Action ExampleRequested;

        private void OnEnable()
        {
            Bind(true);
        }

        private void OnDisable()
        {
            Bind(false);
        }

        /// <summary>
        /// A null battle leaves buttons and label as they were. Play needs a full phrase. Listen,
        /// undo and clear need at least one chosen note. Example is offered only on the first turn
        /// of the first stage.
        /// </summary>
        public void Render(Battle game, bool interactive)
        {
            if (game == null)
                return;

            bool hasNotes = game.Phrase.Count > 0;
            bool complete = game.Phrase.Count == Battle.PhraseSize;

            if (playButton != null)
                playButton.interactable = interactive && complete;

            if (listenButton != null)
                listenButton.interactable = interactive && hasNotes;

            if (undoButton != null)
                undoButton.interactable = interactive && hasNotes;

            if (clearButton != null)
                clearButton.interactable = interactive && hasNotes;

            if (exampleButton != null)
                exampleButton.interactable = interactive && game.Stage == 0 && game.Turn == 1;

            if (playButtonLabel != null)
            {
                // With PhraseSize 3 and one note chosen, the label asks for 2 more; once the count
                // reaches PhraseSize it shows the play prompt instead.
                playButtonLabel.text = complete
                    ? "СЫГРАТЬ ХОД · ENTER"
                    : "ВЫБЕРИ ЕЩЁ " + (Battle.PhraseSize - game.Phrase.Count);
            }
        }

        /// <summary>
        /// True attaches and false detaches the same handler set, so enable and disable stay
        /// paired.
        /// </summary>
        private void Bind(bool value)
        {
            Bind(playButton, value, HandlePlay);
            Bind(listenButton, value, HandleListen);
            Bind(undoButton, value, HandleUndo);
            Bind(clearButton, value, HandleClear);
            Bind(exampleButton, value, HandleExample);
        }

        /// <summary>
        /// Unassigned buttons are skipped, so a partly wired bar still binds the rest.
        /// </summary>
        private static void Bind(Button button, bool value, UnityEngine.Events.UnityAction action)
        {
            if (button == null)
                return;
            if (value)
                button.onClick.AddListener(action);
            else
                button.onClick.RemoveListener(action);
        }

        /// <summary>
        /// Handlers only forward the click; with no subscriber it does nothing.
        /// </summary>
        private void HandlePlay()
        {
            PlayRequested?.Invoke();
        }

        private void HandleListen()
        {
            ListenRequested?.Invoke();
        }

        private void HandleUndo()
        {
            UndoRequested?.Invoke();
        }

        private void HandleClear()
        {
            ClearRequested?.Invoke();
        }

        private void HandleExample()
        {
            ExampleRequested?.Invoke();
        }
    }
}
