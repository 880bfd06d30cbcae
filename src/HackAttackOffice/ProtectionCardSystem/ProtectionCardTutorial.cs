/*
 * Shows a tutorial panel when level 1 loads and starts hidden; CloseTutorial hides it and marks
 * the level manager's first tutorial as shown.
 */
using UnityEngine;

namespace HackAttackOffice.ProtectionCardSystem {
    public class ProtectionCardTutorial : MonoBehaviour {
        void Start() {
            // The event subscription stays registered after the object is deactivated, so
            // LevelLoaded can reactivate it.
            LevelManager.OnLevelLoaded += LevelLoaded;
            gameObject.SetActive(false);
        }

        void OnDestroy() {
            LevelManager.OnLevelLoaded -= LevelLoaded;
        }

        void LevelLoaded() {
            if (GlobalGameStateWrapper.CurrentSelectedLevelIndex == 1)
            {
                gameObject.SetActive(true);
            }
        }

        public void CloseTutorial() {
            LevelManager.THIS.isFirstTutorialShowed = true;
            gameObject.SetActive(false);
        }
    }
}
