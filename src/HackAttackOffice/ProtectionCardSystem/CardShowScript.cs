/*
 * Steps through a fixed array of card assets, showing one at a time in a card view with a 1-based
 * number. It is driven by two configurable keys or by calling NextCard and PrevCard directly, and
 * the index wraps around at both ends.
 */
using HackAttackOffice.Database;
using HackAttackOffice.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.ProtectionCardSystem
{
    public class CardShowScript : MonoBehaviour
    {
        [SerializeField]
        private UICardItem _card;

        [SerializeField]
        private Text _cardNumber;
        [SerializeField]
        private CardDatabaseObject[] _cards;

        [SerializeField]
        private KeyCode _keyCodeToNext;
        [SerializeField]
        private KeyCode _keyCodeToPrev;

        /// <summary>
        /// -1 means no card is shown yet, so the first NextCard shows index 0 and the first
        /// PrevCard shows the last card.
        /// </summary>
        private int _id = -1;

        void Update()
        {
            if (Input.GetKeyDown(_keyCodeToNext))
            {
                NextCard();
            }
            if (Input.GetKeyDown(_keyCodeToPrev))
            {
                PrevCard();
            }
        }
        public void NextCard()
        {
            _id++;
            // Wraps forward: with 5 cards, index 4 advances to 5 and resets to 0.
            if (_id >= _cards.Length)
            {
                _id = 0;
            }

            _card.gameObject.SetActive(true);
            _cardNumber.text = "Card #" + (_id + 1).ToString();
            _card.SetCard(_cards[_id]);
        }

        public void PrevCard()
        {
            _id--;
            if (_id < 0)
            {
                _id = _cards.Length - 1;
            }

            _card.gameObject.SetActive(true);
            _cardNumber.text = "Card #" + (_id + 1).ToString();
            _card.SetCard(_cards[_id]);
        }

    }

}
