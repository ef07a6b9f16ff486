/*
 * Reward screen shown between stages. Render shows the root only in the Reward phase and names the
 * next enemy with its key, and each of the three buttons raises UpgradeRequested with its own
 * Upgrade value. Visibility changes only when Render is called.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasRewardView : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private TMP_Text nextEnemyLabel;
        [SerializeField] private Button resonanceButton;
        [SerializeField] private Button resolutionButton;
        [SerializeField] private Button varietyButton;

        public event Action<Upgrade> UpgradeRequested;

        private void OnEnable()
        {
            // Paired with OnDisable, so re-enabling never registers a button handler twice.
            if (resonanceButton != null) resonanceButton.onClick.AddListener(HandleResonance);
            if (resolutionButton != null) resolutionButton.onClick.AddListener(HandleResolution);
            if (varietyButton != null) varietyButton.onClick.AddListener(HandleVariety);
        }

        private void OnDisable()
        {
            if (resonanceButton != null) resonanceButton.onClick.RemoveListener(HandleResonance);
            if (resolutionButton != null) resolutionButton.onClick.RemoveListener(HandleResolution);
            if (varietyButton != null) varietyButton.onClick.RemoveListener(HandleVariety);
        }

        public void Render(Battle game)
        {
            var visible = game != null && game.Phase == RunPhase.Reward;
            if (root != null) root.SetActive(visible);
            // When the screen is hidden or the label is missing, the text is left as it was.
            if (!visible || nextEnemyLabel == null) return;
            // The next stage index is clamped to the last enemy. With three enemies and Stage 2 it
            // stays 2, so the final stage names its own enemy instead of reading past the array.
            var next = Mathf.Clamp(game.Stage + 1, 0, Battle.EnemyNames.Length - 1);
            nextEnemyLabel.text = "Следующий противник: " + Battle.EnemyNames[next] + " · " + Music.KeyName(Battle.StageTonics[next]);
        }

        private void HandleResonance() { UpgradeRequested?.Invoke(Upgrade.Resonance); }
        private void HandleResolution() { UpgradeRequested?.Invoke(Upgrade.Resolution); }
        private void HandleVariety() { UpgradeRequested?.Invoke(Upgrade.Variety); }
    }
}
