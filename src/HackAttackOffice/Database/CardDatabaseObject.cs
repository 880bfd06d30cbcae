using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// A protection card: its title, description and picture.
    /// </summary>
    public class CardDatabaseObject : ScriptableObject
    {
        public string Title;
        public string Description;
        public Sprite Image;
    }
}
