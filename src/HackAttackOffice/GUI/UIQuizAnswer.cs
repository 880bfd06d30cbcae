using HackAttackOffice.Database;
using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.GUI
{
    /// <summary>
    /// One answer of the quiz window; clicking it answers the quiz with it.
    /// </summary>
    public class UIQuizAnswer : MonoBehaviour
    {
        public Text answerText;
        public Button button;

        private QuizAnswer answer;

        private void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        public void SetAnswer(QuizAnswer _answer, string prefix)
        {
            answer = _answer;
            answerText.text = prefix + " " + _answer.text;
        }

        void OnClick()
        {
            QuizUI.instance.SelectAnswer(answer);
        }
    }
}
