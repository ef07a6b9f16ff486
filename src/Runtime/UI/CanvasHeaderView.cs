/*
 * Top bar that shows stage progress and sound state, and exposes the sound, help and restart
 * buttons as C# events. Button listeners follow the enable and disable cycle. Render takes the
 * battle and the current mute flag, which the header only displays.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasHeaderView : MonoBehaviour
    {
        [SerializeField] private TMP_Text stageLabel;
        [SerializeField] private TMP_Text soundButtonLabel;
        [SerializeField] private Image[] stageMarks;
        [SerializeField] private Button soundButton;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button restartButton;
        /// <summary>
        /// Default colors for completed, current and upcoming stage marks; inspector values
        /// override them.
        /// </summary>
        [SerializeField] private Color completedColor = new Color(0.2f, 0.8f, 0.65f);
        [SerializeField] private Color currentColor = new Color(0.95f, 0.75f, 0.2f);
        [SerializeField] private Color futureColor = new Color(0.25f, 0.25f, 0.3f);

        public event Action SoundRequested;
        public event Action HelpRequested;
        public event Action RestartRequested;

        private void OnEnable()
        {
            if (soundButton != null)
                soundButton.onClick.AddListener(HandleSound);
            if (helpButton != null)
                helpButton.onClick.AddListener(HandleHelp);
            if (restartButton != null)
                restartButton.onClick.AddListener(HandleRestart);
        }

        private void OnDisable()
        {
            if (soundButton != null)
                soundButton.onClick.RemoveListener(HandleSound);
            if (helpButton != null)
                helpButton.onClick.RemoveListener(HandleHelp);
            if (restartButton != null)
                restartButton.onClick.RemoveListener(HandleRestart);
        }

        public void Render(Battle game, bool muted)
        {
            if (game == null)
                return;

            if (stageLabel != null)
                stageLabel.text = "КОНЦЕРТ " + (game.Stage + 1) + " / " + Battle.EnemyNames.Length;
            if (soundButtonLabel != null)
                soundButtonLabel.text = muted ? "ЗВУК: ВЫКЛ" : "ЗВУК: ВКЛ";

            if (stageMarks == null)
                return;

            // Marks before the current stage get completedColor, the mark at it gets currentColor
            // and the rest get futureColor. At stage 1, mark 0 is completed, mark 1 is current and
            // mark 2 is future. The number of marks is not tied to the enemy count.
            for (int i = 0; i < stageMarks.Length; i++)
            {
                if (stageMarks[i] != null)
                    stageMarks[i].color = i < game.Stage ? completedColor : (i == game.Stage ? currentColor : futureColor);
            }
        }

        /// <summary>
        /// Handlers only forward the click; with no subscriber nothing happens.
        /// </summary>
        private void HandleSound()
        {
            SoundRequested?.Invoke();
        }

        private void HandleHelp()
        {
            HelpRequested?.Invoke();
        }

        private void HandleRestart()
        {
            RestartRequested?.Invoke();
        }
    }
}
