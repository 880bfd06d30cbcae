using System;
using System.Collections.Generic;
using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// The protection cards the player holds.
    /// </summary>
    public class HackAttackHand : ScriptableObject
    {
        public List<CardDatabaseObject> CollectedCards = new List<CardDatabaseObject>();

        /// <summary>
        /// Drops from the hand every card that is not the card of one of the given configs.
        /// </summary>
        public void ChekAndClearCards(HackAttackLevelObject.HackAttackCardConfig[] cardsConfig)
        {
            CollectedCards.RemoveAll(card => !Array.Exists(cardsConfig, config => config.Card == card));
        }
    }
}
