using System;
using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// The cards that can be collected for one hack attack, each earned by a match of the given
    /// colour and size, and the attack itself.
    /// </summary>
    public class HackAttackLevelObject : ScriptableObject
    {
        public HackAttackCardConfig[] CardsConfig;
        public HackAttackDatabaseObject ActiveHackAttack;

        [Serializable]
        public class HackAttackCardConfig
        {
            public CardDatabaseObject Card;
            public int Match3ColorIndex;
            public int Match3CountItemsToGenerateCard;
        }
    }
}
