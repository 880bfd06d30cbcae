/*
 * Drives the quiz question window. CallWindow writes the question text and spawns one answer
 * button per answer, labelled A) to F), after destroying the previous buttons. Answer clicks go
 * through SelectAnswer to the quiz manager, which calls back ShowWinWindow or ShowFailWindow and
 * updates the counters. CloseResult hides the window and both result panels, then tells the
 * manager to fire its result callback. A one-time tutorial popup appears with the first question
 * ever opened, tracked in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using HackAttackOffice.Database;
using HackAttackOffice.Quiz;

namespace HackAttackOffice.GUI {
    public class QuizUI : MonoBehaviour {
        /// <summary>
        /// Last awakened instance, exposed through instance so other code can reach the window.
        /// </summary>
        private static QuizUI currentUI;
        public UIQuizAnswer answerPrefab;
        public RectTransform answerField;

        public Text questionText;
        public Text rightAnswerCounter;
        public Text wrongAnswerCounter;

        public GameObject answeredStar;
        public GameObject winWindow;
        public GameObject failWindow;

        private List<UIQuizAnswer> currentAnswers;

        public static QuizUI instance {
            get { return currentUI; }
        }

        private const string ShowedTutorialWindow = "ShowedTutorialWindow";

        void Awake() {
            currentUI = this;

            // Counters show zero until the manager's refresh sets the real values.
            rightAnswerCounter.text = "0";
            wrongAnswerCounter.text = "0";
        }

        public void CallWindow(QuizCard quiz) {
            questionText.text = quiz.question;
            ClearAnswer();
            
            for (int i = 0; i < quiz.answers.Count; i++)
            {
                UIQuizAnswer ans = Instantiate<UIQuizAnswer>(answerPrefab, answerField);
                // The index picks the letter prefix; a seventh or later answer gets an empty
                // prefix.
                ans.SetAnswer(quiz.answers[i], GeneratePrefix(i));
                currentAnswers.Add(ans);
            }
            // The star is cleared for each new question; QuizManager sets it again if this
            // question's status is already positive.
            answeredStar.SetActive(false);
            gameObject.SetActive(true);

            // The tutorial shows only while the flag is 0, then the flag is stored as 1 so later
            // questions skip it.
            if (PlayerPrefs.GetInt(ShowedTutorialWindow, 0) == 0)
            {
                PopQuizTutorialWindow.instance.Show();
                PlayerPrefs.SetInt(ShowedTutorialWindow, 1);
                PlayerPrefs.Save();
            }
        }

        public void SelectAnswer(QuizAnswer answer) {
            Quiz.QuizManager.instance.Answer(answer);
        }

        public void ShowWinWindow()
        {
            winWindow.SetActive(true);
        }

        public void ShowFailWindow()
        {
            failWindow.SetActive(true);
        }

        public void CloseResult() {
            winWindow.SetActive(false);
            failWindow.SetActive(false);
            gameObject.SetActive(false);
            // Called last, so the result callback runs with the window already hidden.
            QuizManager.instance.SignalResult();
        }

        /// <summary>
        /// Creates the list on first use, then destroys every spawned answer object before clearing
        /// the list.
        /// </summary>
        private void ClearAnswer() {
            if (currentAnswers == null) {
                currentAnswers = new List<UIQuizAnswer>();
            }

            for (int i = 0; i < currentAnswers.Count; i++)
            {
                Destroy(currentAnswers[i].gameObject);
            }
            currentAnswers.Clear();
        }

        public void SetAnswersCounter(int right, int wrong)
        {
            rightAnswerCounter.text = right.ToString();
            wrongAnswerCounter.text = wrong.ToString();
        }

        public void SetQuestionAnswered() {
            answeredStar.SetActive(true);
        }

        /// <summary>
        /// Maps 0 through 5 to A) through F); any other number returns an empty string.
        /// </summary>
        private string GeneratePrefix(int number)
        {
            switch (number)
            {
                case 0:
                    return "A)";
                case 1:
                    return "B)";
                case 2:
                    return "C)";
                case 3:
                    return "D)";
                case 4:
                    return "E)";
                case 5:
                    return "F)";
            }
            return string.Empty;
        }
    }
}
