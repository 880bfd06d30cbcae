/*
 * Shows up to four collected cards in a fixed 2x2 grid with a pop-up description.
 * EnterCollectionWindow hides the entry button, closes any open description, empties every slot,
 * sizes the slots to the card field and then fills them from handDatabase.CollectedCards.
 * ShowCardDescription reads the card stored in the chosen slot. ExitCollectionWindow brings the
 * entry button back and hides the collection object, but leaves this GameObject active.
 */
using HackAttackOffice.Database;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CardCollectionWindow : MonoBehaviour
{
    public GameObject windowEnterBtn;
    public RectTransform collectionObject;
    public RectTransform cardsField;
    public GameObject cardDescription;
    public Text descriptionText;
    /// <summary>
    /// The code indexes entries 0 to 3 with no bounds check, so this array needs at least four
    /// slots.
    /// </summary>
    public CardSlot[] cardSlot; 

    public HackAttackHand handDatabase;

    [Serializable]
    public struct CardSlot
    {
        public Image cardImage;
        public Text cardName;

        /// <summary>
        /// Set by SetSlot and reset to null by ClearSlot. GetDescription treats null as an empty
        /// slot.
        /// </summary>
        CardDatabaseObject card;

        public void ClearSlot()
        {
            cardImage.gameObject.SetActive(false);
            cardName.text = string.Empty;
            card = null;
        }

        public void SetSlot(CardDatabaseObject newCard)
        {
            cardImage.sprite = newCard.Image;
            cardName.text = newCard.Title;
            card = newCard;

            cardImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Moves and sizes the image's parent rather than the image, so the parent must carry a
        /// RectTransform.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            cardImage.transform.parent.GetComponent<RectTransform>().anchoredPosition = position;
        }

        public void SetSize(Vector2 sizeDelta)
        {
            cardImage.transform.parent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }

        public string GetDescription()
        {
            if (card != null)
                return card.Description;

            return string.Empty;
        }
    }

    /// <summary>
    /// Clearing runs before filling, so slots beyond the number of collected cards stay hidden. For
    /// example, two collected cards fill slots 0 and 1 and leave slots 2 and 3 empty.
    /// </summary>
    public void EnterCollectionWindow()
    {
        gameObject.SetActive(true);
        windowEnterBtn.SetActive(false);
        collectionObject.gameObject.SetActive(true);
        CloseCardDescription();

        ClearCards();
        ResizeSlots();

        for (int i = 0; i < handDatabase.CollectedCards.Count && i < 4; i++)
        {
            // This mutates the struct inside the array, because array indexing yields a variable.
            // Copying the slot to a local first would lose the stored card.
            cardSlot[i].SetSlot(handDatabase.CollectedCards[i]);
        }
    }

    public void ExitCollectionWindow()
    {
        windowEnterBtn.SetActive(true);
        collectionObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// An empty slot returns an empty string, so the description panel stays closed.
    /// </summary>
    public void ShowCardDescription(int id)
    {
        var descr = cardSlot[id].GetDescription();

        if (descr != string.Empty)
        {
            descriptionText.text = descr;
            cardDescription.SetActive(true);
        }
    }

    public void CloseCardDescription()
    {
        cardDescription.SetActive(false);
        descriptionText.text = string.Empty;
    }

    void ClearCards()
    {
        for (int i = 0; i < 4; i++)
        {
            cardSlot[i].ClearSlot();
        }
    }

    /// <summary>
    /// Splits the field into quarters. A 400x300 field gives four 200x150 slots placed at (0,0),
    /// (200,0), (0,-150) and (200,-150), with y going negative downward.
    /// </summary>
    void ResizeSlots()
    {
        float x = cardsField.rect.width;
        float y = cardsField.rect.height;

        cardSlot[0].SetPosition(new Vector3(0, 0, 0));
        cardSlot[1].SetPosition(new Vector3(x/2f, 0, 0));
        cardSlot[2].SetPosition(new Vector3(0, -y/2f, 0));
        cardSlot[3].SetPosition(new Vector3(x / 2f, -y / 2f, 0));

        for (int i = 0; i < 4; i++)
        {
            cardSlot[i].SetSize(new Vector2(x / 2f, y / 2f));
        }
    }
}
