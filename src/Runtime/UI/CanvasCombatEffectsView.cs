/*
 * Fills the badges that preview what the player's pending phrase will do and what the enemy
 * intends, reading both from the Battle and a PhraseResult supplied by the caller. Player badges
 * depend on whether any notes are chosen, and enemy badges follow the current intent. The lock and
 * modulation badges are hidden when the preview breaks the enemy's special. The hover tooltips for
 * those two specials are rewritten with the concrete note or key.
 */
using TMPro;
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasCombatEffectsView : MonoBehaviour
    {
        [Header("Player phrase preview")]
        [Tooltip("Total damage that will reach the enemy after its current shield, including piercing damage.")]
        [SerializeField] private CanvasEffectBadgeView attackBadge;
        [SerializeField] private CanvasEffectBadgeView pierceBadge;
        [Tooltip("Healing strength before the maximum HP limit.")]
        [SerializeField] private CanvasEffectBadgeView healBadge;
        [SerializeField] private CanvasEffectBadgeView shieldBadge;
        [SerializeField] private CanvasEffectBadgeView selfDamageBadge;

        [Header("Enemy intentions")]
        [SerializeField] private CanvasEffectBadgeView enemyAttackBadge;
        [Tooltip("Current enemy shield, not the shield it may gain after its attack.")]
        [SerializeField] private CanvasEffectBadgeView enemyShieldGainBadge;
        [SerializeField] private CanvasEffectBadgeView enemyLockBadge;
        [SerializeField] private HoverTooltipTrigger enemyLockTooltip;
        [SerializeField] private CanvasEffectBadgeView enemyModulationBadge;
        [SerializeField] private HoverTooltipTrigger enemyModulationTooltip;

        /// <summary>
        /// Badges show only during the Battle phase; otherwise, or with a null battle or preview,
        /// every badge is hidden.
        /// </summary>
        public void Render(Battle game, PhraseResult preview)
        {
            if (game == null || preview == null || game.Phase != RunPhase.Battle)
            {
                HideAll();
                return;
            }

            // With an empty phrase each player badge gets 0, and CanvasEffectBadgeView hides any
            // non-positive number, so the preview row disappears until a note is picked.
            bool hasPreview = game.Phrase.Count > 0;
            // Attack uses the battle's own damage prediction rather than a raw preview field.
            SetNumber(attackBadge, hasPreview ? game.PredictedEnemyDamage(preview) : 0);
            SetNumber(pierceBadge, hasPreview ? preview.Pierce : 0);
            SetNumber(healBadge, hasPreview ? preview.Heal : 0);
            SetNumber(shieldBadge, hasPreview ? preview.Shield : 0);
            SetNumber(selfDamageBadge, hasPreview ? preview.SelfDamage : 0);

            EnemyIntent intent = game.Intent;
            // A phrase that breaks the special makes the lock and modulation badges below render
            // as not visible.
            bool cancelledSpecial = hasPreview && preview.BreaksSpecial;

            // Without an intent the attack badge gets 0 and is hidden.
            SetNumber(enemyAttackBadge, intent == null ? 0 : intent.Attack);
            // Shows the shield the enemy holds now, not a gain from its intent.
            SetNumber(enemyShieldGainBadge, game.EnemyShield);

            // A negative LockPitch means the intent locks no key; the tooltip text is rewritten
            // only when a lock is set.
            if (enemyLockTooltip != null && intent != null && intent.LockPitch >= 0)
            {
                string lockedNote = Music.Note(intent.LockPitch);
                enemyLockTooltip.SetDescription("Заглушение — после хода врага клавиша <color=#FFD34D>" + lockedNote + "</color> будет недоступна в следующем ходу.");
            }

            if (enemyLockBadge != null)
            {
                // Shown only for a real lock that this phrase does not cancel; the badge text is
                // the locked note's name.
                enemyLockBadge.Render(
                    intent != null && intent.LockPitch >= 0 && !cancelledSpecial,
                    intent != null && intent.LockPitch >= 0 ? Music.Note(intent.LockPitch) : string.Empty);
            }

            // A negative NextTonic means no key change; otherwise the tooltip names the next key.
            if (enemyModulationTooltip != null && intent != null && intent.NextTonic >= 0)
            {
                string targetKey = Music.KeyName(intent.NextTonic);
                enemyModulationTooltip.SetDescription(
                    "Смена тональности\nСледующий ход: <color=#FFD34D>" + targetKey + "</color>.\nНоты вне неё без разрешения ранят тебя.");
            }

            if (enemyModulationBadge != null)
            {
                enemyModulationBadge.Render(
                    intent != null && intent.NextTonic >= 0 && !cancelledSpecial,
                    intent != null && intent.NextTonic >= 0 ? Music.KeyName(intent.NextTonic) : string.Empty);
            }
        }

        /// <summary>
        /// Null badges are skipped, so any badge may be left unassigned.
        /// </summary>
        private static void SetNumber(CanvasEffectBadgeView badge, int value, bool cancelled = false)
        {
            if (badge != null)
                badge.RenderNumber(value, cancelled);
        }

        /// <summary>
        /// Hides all nine badges; tooltips keep their last text.
        /// </summary>
        public void HideAll()
        {
            if (attackBadge != null) attackBadge.Hide();
            if (pierceBadge != null) pierceBadge.Hide();
            if (healBadge != null) healBadge.Hide();
            if (shieldBadge != null) shieldBadge.Hide();
            if (selfDamageBadge != null) selfDamageBadge.Hide();
            if (enemyAttackBadge != null) enemyAttackBadge.Hide();
            if (enemyShieldGainBadge != null) enemyShieldGainBadge.Hide();
            if (enemyLockBadge != null) enemyLockBadge.Hide();
            if (enemyModulationBadge != null) enemyModulationBadge.Hide();
        }
    }
}
