/*
 * Bottom strip showing the run seed, a context hint and short timed messages. ShowMessage writes
 * the text. When a message group is assigned, a coroutine keeps that group visible for
 * messageDuration real seconds and then hides it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasFooterView : MonoBehaviour
    {
        [SerializeField] private TMP_Text hintLabel;
        [SerializeField] private TMP_Text seedLabel;
        [SerializeField] private CanvasGroup messageGroup;
        [SerializeField] private TMP_Text messageLabel;
        [SerializeField, Min(0.1f)] private float messageDuration = 2.4f;

        private Coroutine messageRoutine;

        public void Render(Battle game)
        {
            if (game == null)
                return;

            if (seedLabel != null)
                seedLabel.text = "SEED " + game.Seed;

            if (hintLabel != null)
            {
                // The tutorial hint appears only on the first turn of the first stage.
                hintLabel.text = game.Stage == 0 && game.Turn == 1
                    ? "ОБУЧЕНИЕ: выбери До, Ми и Соль, затем нажми «Сыграть»"
                    : "Левая кнопка — выбрать · правая — послушать · F1 — помощь";
            }
        }

        public void ShowMessage(string message)
        {
            if (messageLabel != null)
                messageLabel.text = message;

            // Without a group the text is still written but no timer runs.
            if (messageGroup == null)
                return;

            // A new message restarts the timer, so an older timer cannot cut the new message
            // short.
            if (messageRoutine != null)
                StopCoroutine(messageRoutine);
            messageRoutine = StartCoroutine(MessageRoutine());
        }

        private IEnumerator MessageRoutine()
        {
            messageGroup.gameObject.SetActive(true);
            messageGroup.alpha = 1f;
            // The realtime wait keeps the timer running while the time scale is zero.
            yield return new WaitForSecondsRealtime(messageDuration);
            messageGroup.alpha = 0f;
            messageGroup.gameObject.SetActive(false);
            messageRoutine = null;
        }
    }
}
