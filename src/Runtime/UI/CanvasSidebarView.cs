/*
 * Side panel that turns battle state and a phrase preview into text: the current key and scale,
 * the enemy intent with its tooltip, the memory tooltip, the preview flags and numbers, and an HP
 * forecast. Render rebuilds every label from its arguments on each call and keeps no state of its
 * own. The static Build helpers produce the multi-line strings, and only the intent tooltip uses
 * TextMeshPro colour tags.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasSidebarView : MonoBehaviour
    {
        [SerializeField] private TMP_Text keyLabel;
        [SerializeField] private TMP_Text scaleLabel;
        [SerializeField] private TMP_Text intentTitleLabel;
        [SerializeField] private HoverTooltipTrigger intentTitleTooltip;
        [SerializeField] private TMP_Text intentDamageLabel;
        [SerializeField] private TMP_Text intentDetailsLabel;
        [SerializeField] private TMP_Text memoryLabel;
        [SerializeField] private TMP_Text previewTitleLabel;
        [SerializeField] private TMP_Text previewFlagsLabel;
        [SerializeField] private TMP_Text damageLabel;
        [SerializeField] private TMP_Text shieldLabel;
        [SerializeField] private TMP_Text healLabel;
        [SerializeField] private TMP_Text riskLabel;
        [SerializeField] private TMP_Text forecastLabel;
        [SerializeField] private HoverTooltipTrigger memoryTooltip;
        [SerializeField] private bool showLegacyEffectLabels = true;

        public void Render(Battle game, PhraseResult preview)
        {
            // Both arguments are required; if either is missing, the panel keeps its previous
            // text.
            if (game == null || preview == null) return;
            if (keyLabel != null) keyLabel.text = Music.KeyName(game.Tonic);
            if (scaleLabel != null) scaleLabel.text = BuildScale(game.Tonic);
            if (intentTitleLabel != null)
            {
                intentTitleLabel.gameObject.SetActive(true);
                intentTitleLabel.text = game.Intent.Title.ToUpperInvariant();
            }
            if (intentTitleTooltip != null)
                intentTitleTooltip.SetDescription(BuildIntentTooltip(game.Intent, preview.BreaksSpecial));
            // Visibility of these labels follows showLegacyEffectLabels on each call, but their
            // text is still written below while they are hidden.
            SetEffectLabelVisible(intentDamageLabel);
            SetEffectLabelVisible(intentDetailsLabel);
            SetEffectLabelVisible(damageLabel);
            SetEffectLabelVisible(shieldLabel);
            SetEffectLabelVisible(healLabel);
            SetEffectLabelVisible(riskLabel);
            if (intentDamageLabel != null) intentDamageLabel.text = game.Intent.Attack + " УРОНА";
            if (intentDetailsLabel != null) intentDetailsLabel.text = BuildIntent(game.Intent);
            if (memoryTooltip != null) memoryTooltip.SetDescription(BuildMemory(game.EnemyMemory));
            if (previewTitleLabel != null) previewTitleLabel.text = game.Phrase.Count == 0 ? "С чего начнём?" : preview.Title;
            if (previewFlagsLabel != null) previewFlagsLabel.text = BuildFlags(preview);
            // The damage figure comes from the battle's prediction for this preview, while shield,
            // heal and self-damage are read straight from the preview.
            if (damageLabel != null) damageLabel.text = game.PredictedEnemyDamage(preview).ToString();
            if (shieldLabel != null) shieldLabel.text = preview.Shield.ToString();
            if (healLabel != null) healLabel.text = preview.Heal.ToString();
            if (riskLabel != null) riskLabel.text = preview.SelfDamage.ToString();
            // With an empty phrase, the title and the forecast show fixed prompts instead of
            // preview values.
            if (forecastLabel != null) forecastLabel.text = game.Phrase.Count == 0 ? "Здесь появится итог хода." : "HP после ответа: " + game.Hp + " → " + game.PredictedHp(preview);
        }

        private void SetEffectLabelVisible(TMP_Text label)
        { if (label != null) label.gameObject.SetActive(showLegacyEffectLabels); }

        private static string BuildScale(int tonic)
        {
            var names = new List<string>();
            // Pitch classes are scanned from 0 to 11, so the scale is listed in pitch order
            // starting at pitch 0, not at the tonic.
            for (var pitch = 0; pitch < 12; pitch++) if (Music.InKey(pitch, tonic)) names.Add(Music.Note(pitch));
            return string.Join(" · ", names.ToArray());
        }

        private static string BuildIntent(EnemyIntent intent)
        {
            var items = new List<string>();
            // A negative LockPitch or NextTonic means no such effect, and a zero ShieldGain is
            // left out. If none of them apply, a single generic line is returned.
            if (intent.ShieldGain > 0) items.Add("После удара получит " + intent.ShieldGain + " щита.");
            if (intent.LockPitch >= 0) items.Add("Заглушит " + Music.Note(intent.LockPitch) + " на следующий ход.");
            if (intent.NextTonic >= 0) items.Add("Далее: " + Music.KeyName(intent.NextTonic) + ".");
            if (items.Count == 0) items.Add("Обычная атака.");
            return string.Join("\n", items.ToArray());
        }

        private static string BuildMemory(List<MemoryEntry> memory)
        {
            // Entries are numbered from 1, one per line, with their notes joined by arrows before
            // the figure title.
            if (memory == null || memory.Count == 0) return "Враг пока не запомнил ни одной фигуры.";
            var items = new List<string>();
            for (var i = 0; i < memory.Count; i++)
            {
                var entry = memory[i];
                var notes = new string[entry.Notes.Length];
                for (var n = 0; n < entry.Notes.Length; n++) notes[n] = Music.Note(entry.Notes[n]);
                items.Add((i + 1) + ". " + string.Join(" → ", notes) + " — " + entry.Title);
            }
            return string.Join("\n", items.ToArray());
        }

        private static string BuildFlags(PhraseResult preview)
        {
            var items = new List<string>();
            if (preview.HasResonance) items.Add("РЕЗОНАНС");
            if (preview.Predicted) items.Add("ВРАГ ПРЕДСКАЗАЛ");
            if (preview.BreaksSpecial) items.Add("ОСОБЫЙ ПРИЁМ СОРВАН");
            // A dash appears when no flag is set, so the label is never blank.
            return items.Count == 0 ? "—" : string.Join(" · ", items.ToArray());
        }

        private static string BuildIntentTooltip(EnemyIntent intent, bool interrupted)
        {
            var lines = new List<string>();
            lines.Add(intent.Title.ToUpperInvariant());
            lines.Add("Атака: <color=#FFD34D>" + intent.Attack + "</color> урона до защиты твоей мелодии.");
            // When the chosen phrase interrupts a special, the tooltip stops after the attack line
            // and the interruption notice, dropping the shield, lock and key-change lines. An
            // interruption without a special changes nothing.
            if (interrupted && intent.HasSpecial)
            {
                lines.Add("Особый приём сорван выбранной мелодией.");
                return string.Join("\n", lines.ToArray());
            }
            if (intent.ShieldGain > 0)
                lines.Add("После удара получит <color=#FFD34D>" + intent.ShieldGain + "</color> щита.");
            if (intent.LockPitch >= 0)
                lines.Add("На следующем ходу заглушит <color=#FFD34D>" + Music.Note(intent.LockPitch) + "</color>.");
            if (intent.NextTonic >= 0)
                lines.Add("Следующий ход: <color=#FFD34D>" + Music.KeyName(intent.NextTonic) + "</color>.");
            return string.Join("\n", lines.ToArray());
        }
    }
}
