using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// A hack attack and the one protection card that stops it.
    /// </summary>
    public class HackAttackDatabaseObject : ScriptableObject
    {
        public string Title;
        public string Description;
        public Sprite Image;
        public CardDatabaseObject TrueCard;
    }
}
