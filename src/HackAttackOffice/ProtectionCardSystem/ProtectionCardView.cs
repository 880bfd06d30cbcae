using HackAttackOffice.Database;
using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.ProtectionCardSystem
{
    /// <summary>
    /// Shows a newly collected card in its window, and the card tutorial.
    /// </summary>
    public class ProtectionCardView : MonoBehaviour
    {
        public GameObject cardWindow;
        public Image cardImage;
        public Text cardTitle;
        public GameObject tutorialWindow;

        public void ShowCardWindow(CardDatabaseObject card)
        {
            cardImage.sprite = card.Image;
            cardTitle.text = card.Title;
            cardWindow.SetActive(true);
        }

        public void ShowTutorial()
        {
            tutorialWindow.SetActive(true);
        }
    }
}
