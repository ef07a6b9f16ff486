/*
 * Pages through a serialized list of tutorial pages on a canvas, each with a title, a description
 * and an optional video clip. Enabling the component hooks up the previous and next buttons and
 * resets to the first page. Disabling it unhooks them and stops the video. Every page change goes
 * through ShowPage, which rebuilds the labels, counter, button states and video from pageIndex
 * alone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasTutorialPager : MonoBehaviour
    {
        [System.Serializable]
        public class TutorialPage
        {
            public string title;

            [TextArea(2, 5)]
            public string description;

            public VideoClip video;
        }

        [SerializeField]
        private TutorialPage[] pages;

        [SerializeField]
        private TMP_Text titleLabel;

        [SerializeField]
        private TMP_Text bodyLabel;

        [SerializeField]
        private TMP_Text pageCounter;

        [SerializeField]
        private Button previousButton;

        [SerializeField]
        private Button nextButton;

        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private RawImage videoImage;

        /// <summary>
        /// Zero-based index into pages, kept within bounds by the clamps in PreviousPage and
        /// NextPage.
        /// </summary>
        private int pageIndex;

        private void OnEnable()
        {
            if (previousButton != null)
            {
                previousButton.onClick.AddListener(PreviousPage);
            }

            if (nextButton != null)
            {
                nextButton.onClick.AddListener(NextPage);
            }

            // Reopening the tutorial starts from the first page rather than where it was left.
            pageIndex = 0;
            ShowPage();
        }

        private void OnDisable()
        {
            if (previousButton != null)
            {
                // Listeners are removed here so that re-enabling does not add a second handler per
                // click.
                previousButton.onClick.RemoveListener(PreviousPage);
            }

            if (nextButton != null)
            {
                nextButton.onClick.RemoveListener(NextPage);
            }

            if (videoPlayer != null)
            {
                videoPlayer.Stop();
            }
        }

        private void PreviousPage()
        {
            // Clamped at 0, so pressing previous on the first page just redraws it.
            pageIndex = Mathf.Max(0, pageIndex - 1);
            ShowPage();
        }

        private void NextPage()
        {
            // Clamped to the last index, so with 3 pages an index of 2 stays 2.
            pageIndex = Mathf.Min(pages.Length - 1, pageIndex + 1);
            ShowPage();
        }

        private void ShowPage()
        {
            // With no pages, the counter shows 0 / 0 and both buttons are disabled, so paging
            // cannot be triggered.
            if (pages == null || pages.Length == 0)
            {
                if (pageCounter != null)
                    pageCounter.text = "0 / 0";
                if (previousButton != null)
                    previousButton.interactable = false;
                if (nextButton != null)
                    nextButton.interactable = false;
                return;
            }

            var page = pages[pageIndex];

            if (titleLabel != null)
                titleLabel.text = page.title;

            if (bodyLabel != null)
                bodyLabel.text = page.description;

            // The counter is one-based, so index 0 of 3 pages shows 1 / 3.
            if (pageCounter != null)
                pageCounter.text = (pageIndex + 1) + " / " + pages.Length;

            if (previousButton != null)
                previousButton.interactable = pageIndex > 0;

            if (nextButton != null)
                nextButton.interactable = pageIndex < pages.Length - 1;

            // The video surface is hidden on pages without a clip.
            if (videoImage != null)
                videoImage.enabled = page.video != null;

            if (videoPlayer != null)
            {
                // Stopping before swapping the clip keeps the previous page's video from carrying
                // on. The player only restarts when the new page has a clip.
                videoPlayer.Stop();
                videoPlayer.clip = page.video;

                if (page.video != null)
                {
                    videoPlayer.Play();
                }
            }
        }
    }
}
