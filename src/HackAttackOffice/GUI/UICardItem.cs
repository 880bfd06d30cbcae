using HackAttackOffice.Database;
using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.GUI
{
    /// <summary>
    /// Shows one protection card; clicking it offers the card to the hack attack window.
    /// </summary>
    public class UICardItem : MonoBehaviour
    {
        public Image cardImage;
        public Text cardTitle;
        public Button button;

        private CardDatabaseObject card;

        private void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        public void SetCard(CardDatabaseObject _card)
        {
            card = _card;
            cardImage.sprite = _card.Image;
            cardTitle.text = _card.Title;
        }

        void OnClick()
        {
            HackAttackWindow.instance.CardSelected(card);
        }
    }
}
