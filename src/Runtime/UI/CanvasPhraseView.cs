/*
 * Fills the slot views from the current phrase of a Battle and sets the figure and hint labels.
 * Slots past the phrase length render empty: with two notes played, slots 0 and 1 show notes and
 * the rest are blank. The preview title and details appear only when the phrase has exactly
 * Battle.PhraseSize notes; otherwise fixed prompts are shown.
 */
using TMPro;
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasPhraseView : MonoBehaviour
    {
        [SerializeField] private CanvasPhraseSlotView[] slots;
        [SerializeField] private TMP_Text figureLabel;
        [SerializeField] private TMP_Text hintLabel;

        public void Render(Battle game, PhraseResult preview)
        {
            // Without a game nothing is redrawn, so the slots keep what they last showed.
            if (game == null) return;
            if (slots != null)
            {
                for (var index = 0; index < slots.Length; index++)
                {
                    if (slots[index] == null) continue;
                    if (index >= game.Phrase.Count) slots[index].RenderEmpty(index);
                    else
                    {
                        var pitch = game.Phrase[index].Pitch;
                        // The out-of-key flag is the negation of Music.InKey for this pitch
                        // against the current tonic.
                        slots[index].RenderNote(
                            index,
                            Music.Note(pitch),
                            Music.Interval(game.Tonic, pitch),
                            !Music.InKey(pitch, game.Tonic));
                    }
                }
            }

            if (figureLabel != null)
                figureLabel.text = game.Phrase.Count == Battle.PhraseSize ? preview.Title : "Собери фразу";
            if (hintLabel != null)
                hintLabel.text = game.Phrase.Count == Battle.PhraseSize ? string.Join("\n", preview.Details.ToArray()) : "Выбери три разные клавиши";
        }
    }
}
