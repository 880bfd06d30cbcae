/*
 * Runs a quiz tutorial pop-up. Awake stores the component in a static instance, wires the close
 * button and hides the object. Show reactivates it. Awake only runs if the object starts active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.GUI
{
    public class PopQuizTutorialWindow : MonoBehaviour
    {
        public Button closeButton;

        public static PopQuizTutorialWindow instance;

        private void Awake()
        {
            instance = this;

            closeButton.onClick.AddListener(OnButtonClick);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        void OnButtonClick()
        {
            gameObject.SetActive(false);
        }
    }
}
