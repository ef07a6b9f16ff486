/*
 * End-of-run panel shown only when the Battle is in the Won or Lost phase, with a title, body and
 * run statistics that differ by outcome. Its two buttons raise events asking the owner to replay
 * the same seed or to start a new run. Listeners are attached in OnEnable and detached in
 * OnDisable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasEndingView : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private TMP_Text titleLabel;
        [SerializeField] private TMP_Text bodyLabel;
        [SerializeField] private TMP_Text statsLabel;
        [SerializeField] private Button repeatSeedButton;
        [SerializeField] private Button newRunButton;

        public event Action RepeatSeedRequested;
        public event Action NewRunRequested;

        private void OnEnable()
        {
            if (repeatSeedButton != null)
                repeatSeedButton.onClick.AddListener(HandleRepeatSeed);
            if (newRunButton != null)
                newRunButton.onClick.AddListener(HandleNewRun);
        }

        private void OnDisable()
        {
            if (repeatSeedButton != null)
                repeatSeedButton.onClick.RemoveListener(HandleRepeatSeed);
            if (newRunButton != null)
                newRunButton.onClick.RemoveListener(HandleNewRun);
        }

        public void Render(Battle game)
        {
            // A null battle or any other phase hides the root, so the same call both shows and
            // hides the panel.
            bool visible = game != null && (game.Phase == RunPhase.Won || game.Phase == RunPhase.Lost);
            if (root != null)
                root.SetActive(visible);
            if (!visible)
                return;

            bool won = game.Phase == RunPhase.Won;
            if (titleLabel != null)
                titleLabel.text = won ? "КОНЦЕРТ ЗАВЕРШЁН" : "КОНЦЕРТ ОКОНЧЕН";
            if (bodyLabel != null)
                bodyLabel.text = won
                    ? "Вы прошли все три концерта."
                    : "Прозвучал последний аккорд";
            if (statsLabel != null)
            {
                // A win appends HP and the seed on the same line; a loss puts the seed on a second
                // line.
                statsLabel.text = "Тактов: " + game.TotalTurns + "    Ошибок: " + game.Errors;
                if (won)
                    statsLabel.text += "    HP: " + game.Hp + "    Seed: " + game.Seed;
                else
                    statsLabel.text += "\nМелодия № " + game.Seed;
            }
        }

        /// <summary>
        /// Handlers only forward the click; with no subscriber nothing happens.
        /// </summary>
        private void HandleRepeatSeed()
        {
            RepeatSeedRequested?.Invoke();
        }

        private void HandleNewRun()
        {
            NewRunRequested?.Invoke();
        }
    }
}
