/*
 * Runs the attack window where the player picks a defence card. CallWindow fills in the attack's
 * title, image and description, replaces the previous card items with one prefab instance per
 * offered card, and shows the window. Clicking a card goes through CardSelected, which stores the
 * card and opens a confirmation dialog. CardUsage then passes that card to OnCardSelected. The
 * listener is expected to call ShowCardSelectResult, and OkButtonPressed fires OnOkButtonPressed
 * and hides the result and main groups. Every panel is toggled by SetCanvasGroup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HackAttackOffice.Database;

namespace HackAttackOffice.GUI
{
    public class HackAttackWindow : MonoBehaviour
    {
        public static HackAttackWindow instance;

        public GameObject cardPrefab;

        public GameObject tutorialWindow;
        public GameObject dialogWindow;
        public CanvasGroup canvGroup;
        public CanvasGroup descrGroup;
        public CanvasGroup failGroup;
        public CanvasGroup winGroup;
        
        public RectTransform cardScroll;

        public Text hackAttackName;
        public Text hackAttackDescription;
        public Image hackAttackImage;

        /// <summary>
        /// Created lazily by the first ClearCards call, which CallWindow always makes before adding
        /// cards.
        /// </summary>
        protected List<GameObject> curCards;
        /// <summary>
        /// Kept from CardSelected until CardUsage hands it to listeners.
        /// </summary>
        protected CardDatabaseObject selectedCard;

        public Action<CardDatabaseObject> OnCardSelected;
        public Action OnOkButtonPressed;

        private void Awake()
        {
            instance = this;
            SetDescriptionGroup(false);
            tutorialWindow.SetActive(false);
        }

        public void CallWindow(HackAttackDatabaseObject attack, CardDatabaseObject[] cards)
        {
            hackAttackName.text = attack.Title;
            hackAttackImage.sprite = attack.Image;
            hackAttackDescription.text = attack.Description;

            ClearCards();

            UICardItem card = null;
            for (int i = 0; i < cards.Length; i++)
            {
                // Each instance is parented to cardScroll. The prefab must carry a UICardItem
                // component.
                card = Instantiate(cardPrefab, cardScroll).GetComponent<UICardItem>();
                card.SetCard(cards[i]);
                curCards.Add(card.gameObject);
            }

            SetWindowActive(true);
            // The new children change the scroll content's size, so its layout is flagged to
            // recalculate.
            LayoutRebuilder.MarkLayoutForRebuild(cardScroll);
        }

        public void SetWindowActive(bool state)
        {
            SetCanvasGroup(canvGroup, state);
        }

        public void CardSelected(CardDatabaseObject card)
        {
            selectedCard = card;

            OpenDialogWindow();
        }

        public void CardUsage()
        {
            // With no subscriber the choice is dropped, but the dialog still closes.
            if(OnCardSelected != null)
                OnCardSelected(selectedCard);

            CloseDialogWindow();
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, while the list entry is removed at once.
        /// Removing index 0 each time empties the list from the front.
        /// </summary>
        protected void ClearCards()
        {
            if (curCards == null)
            {
                curCards = new List<GameObject>();
                return;
            }

            while (curCards.Count > 0)
            {
                Destroy(curCards[0], 0);
                curCards.RemoveAt(0);
            }
        }

        protected void DestroyCard(int id)
        {
            Destroy(curCards[id], 0);
        }

        public void SetDescriptionGroup(bool state)
        {
            SetCanvasGroup(descrGroup, state);
        }

        /// <summary>
        /// The callback runs before the groups are hidden, so listeners still see the window open.
        /// </summary>
        public void OkButtonPressed()
        {
            if(OnOkButtonPressed != null)
                OnOkButtonPressed();

            SetCanvasGroup(failGroup, false);
            SetCanvasGroup(winGroup, false);
            SetCanvasGroup(canvGroup, false);
        }

        public void ShowCardSelectResult(bool isCorrect)
        {
            if (isCorrect)
            {
                SetCanvasGroup(winGroup, true);
            }
            else
            {
                SetCanvasGroup(failGroup, true);
            }
        }

        /// <summary>
        /// Alpha, raycast blocking and active state always change together, so a hidden group is
        /// invisible and does not take clicks.
        /// </summary>
        protected void SetCanvasGroup(CanvasGroup grp, bool state)
        {
            if (state)
                grp.alpha = 1;
            else
                grp.alpha = 0;

            grp.blocksRaycasts = state;

            grp.gameObject.SetActive(state);
        }

        public void ShowTutorialWindow()
        {
            tutorialWindow.SetActive(true);
        }

        public void OpenDialogWindow()
        {
            dialogWindow.SetActive(true);
        }

        public void CloseDialogWindow()
        {
            dialogWindow.SetActive(false);
        }

        public void CloseTutorialWindow()
        {
            tutorialWindow.SetActive(false);
        }
    }
}
