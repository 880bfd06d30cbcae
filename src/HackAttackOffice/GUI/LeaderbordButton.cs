/*
 * Keeps the last awakened component in a static instance, so other code can show or hide this
 * GameObject by toggling its active state.
 */
using UnityEngine;

namespace HackAttackOffice.GUI
{
    public class LeaderbordButton : MonoBehaviour
    {
        public static LeaderbordButton instance;

        private void Awake()
        {
            instance = this;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
