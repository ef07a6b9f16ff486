/*
 * Draws player and enemy health, the enemy's name, subtitle, shield, portrait and stage scenery
 * from one Battle snapshot. Every per-stage lookup goes through a stage index clamped to the
 * static enemy tables. Both health bars are set through SetBar, so each slider's range follows the
 * current maximum.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    /// <summary>
    /// View-only combat presentation. Names, subtitles and health values come from
    /// the Battle model.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CanvasArenaView : MonoBehaviour
    {
        [SerializeField] private TMP_Text playerHpLabel;
        [SerializeField] private Slider playerHpBar;
        [SerializeField] private TMP_Text enemyNameLabel;
        [SerializeField] private TMP_Text enemySubtitleLabel;
        [SerializeField] private TMP_Text enemyHpLabel;
        [SerializeField] private TMP_Text enemyShieldLabel;
        [SerializeField] private Slider enemyHpBar;
        [SerializeField] private Image enemyPortrait;
        [SerializeField] private Sprite[] enemySpritesByStage;
        [SerializeField] private GameObject[] stageDecorations;
        [SerializeField] private bool showEnemyShieldText = true;

        public void Render(Battle game)
        {
            if (game == null)
                return;

            // The clamp keeps the static arrays in range: with three names, Stage 5 becomes 2 and
            // a negative stage becomes 0. EnemySubtitles and EnemyHealth are indexed with the same
            // value, so they must be at least as long as EnemyNames.
            int stage = Mathf.Clamp(game.Stage, 0, Battle.EnemyNames.Length - 1);

            // The label and the bar below both measure Hp against the full health of the run.
            if (playerHpLabel != null)
                playerHpLabel.text = game.Hp + " / " + Battle.StartingHealth + " HP";

            SetBar(playerHpBar, game.Hp, Battle.StartingHealth);

            if (enemyNameLabel != null)
                enemyNameLabel.text = Battle.EnemyNames[stage];

            if (enemySubtitleLabel != null)
                enemySubtitleLabel.text = Battle.EnemySubtitles[stage].ToUpperInvariant();

            if (enemyHpLabel != null)
                enemyHpLabel.text = game.EnemyHp + " / " + Battle.EnemyHealth[stage] + " HP";

            if (enemyShieldLabel != null)
            {
                // The label object is toggled on each render so the inspector flag can hide it
                // entirely.
                enemyShieldLabel.gameObject.SetActive(showEnemyShieldText);
                if (showEnemyShieldText)
                    enemyShieldLabel.text = "Щит врага: " + game.EnemyShield;
            }

            SetBar(enemyHpBar, game.EnemyHp, Battle.EnemyHealth[stage]);

            // The portrait keeps its previous sprite when no sprite is assigned for this stage.
            if (enemyPortrait != null &&
                enemySpritesByStage != null &&
                stage < enemySpritesByStage.Length &&
                enemySpritesByStage[stage] != null)
            {
                enemyPortrait.sprite = enemySpritesByStage[stage];
            }

            if (stageDecorations == null)
                return;

            // Only the decoration at the stage index is active; at stage 1, element 1 shows and
            // all others are hidden.
            for (int i = 0; i < stageDecorations.Length; i++)
            {
                if (stageDecorations[i] != null)
                    stageDecorations[i].SetActive(i == stage);
            }
        }

        /// <summary>
        /// The range is reset on each call because enemy maximum health differs per stage; with
        /// maximum 40 and value 10 the bar is a quarter full.
        /// </summary>
        private static void SetBar(Slider slider, int value, int maximum)
        {
            if (slider == null)
                return;
            slider.minValue = 0f;
            slider.maxValue = maximum;
            slider.value = value;
        }
    }
}
