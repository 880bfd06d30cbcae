/*
 * Picks the quiz card for the current level, records answers as per-question status in global
 * state and relays the results. CallQuiz derives a card index from the level and a step, opens
 * that card in QuizUI, and marks it answered if its status is positive. Answer stores the outcome,
 * updates the status and shows the win or fail panel; when QuizUI closes the result, SignalResult
 * passes the stored outcome to AnswerResult. QuizUI's counters refresh on each global state
 * change.
 */
using UnityEngine;
using System.Collections.Generic;
using HackAttackOffice.Database;
using HackAttackOffice.GUI;

namespace HackAttackOffice.Quiz {
    public class QuizManager : MonoBehaviour {
        private static QuizManager currentManager;

        public static QuizManager instance {
            get { return currentManager; }
        }

        public QuizDatabase database;
        public System.Action<bool> AnswerResult;

        private bool answerResult;
        /// <summary>
        /// Index of the card last returned by GetQuiz; Answer reads and writes the status at this
        /// index.
        /// </summary>
        private int currentQuizID;

        void Awake() {
            currentManager = this;
            // Needs QuizUI.instance to exist already, since the refresh writes to its counters.
            RefreshQuizViewDisplay();
            GlobalGameStateWrapper.OnAnyValueChangedEvent += RefreshQuizViewDisplay;
        }

        void OnDestroy() {
            GlobalGameStateWrapper.OnAnyValueChangedEvent -= RefreshQuizViewDisplay;
        }

        public void CallQuiz(int step) {
            QuizCard card = GetQuiz(step);
            // When the index is past the end of the database, the card is null and nothing opens.
            if (card != null)
            {
                QuizUI.instance.CallWindow(card);
                if (GlobalGameStateWrapper.GetQuizStatus(currentQuizID) > 0) {
                    QuizUI.instance.SetQuestionAnswered();
                }
            }
        }

        private QuizCard GetQuiz(int step) {
            int levelIndex = GlobalGameStateWrapper.CurrentSelectedLevelIndex;
            // Skips one index every step levels: with step 5, level 7 gives 7 - 1 - 1 = 5, and
            // level 10 gives 10 - 1 - 2 = 7.
            int quizIndex = levelIndex - 1 - Mathf.FloorToInt((float)levelIndex / step);
            if (quizIndex < database.Cards.Count) {
                currentQuizID = quizIndex;
                return database.Cards[quizIndex];
            }
            return null;
        }

        public void ShowLeaderBoard() {
            FirebaseUserController.instanse.RequestGetAllPlayerStats(OnLeaderboardStatsLoaded, () =>
            {
                Debug.LogError("Stats request failed.");
                ShowEmptyLeaderboard();
            });
        }

        private void ShowEmptyLeaderboard() {
            FirebaseLeaderboard lb = new FirebaseLeaderboard();
            // Fallback leaderboard that holds only the local player's stats.
            lb.Stats = new List<FirebaseUserStats>(new FirebaseUserStats[] { ServerSavesManager.GetLocalPlayerCurrentStats() });
            OnLeaderboardStatsLoaded(lb);
        }

        private void OnLeaderboardStatsLoaded(FirebaseLeaderboard stats) {
            if (stats != null && stats.Stats!=null)
            {
                // Orders by TotalQuiz, highest first, with ties compared as equal; CallLeaderBoard
                // then sorts again by TotalScore.
                stats.Stats.Sort((a, b) => {
                    if (a.TotalQuiz >= b.TotalQuiz)
                    {
                        return a.TotalQuiz > b.TotalQuiz ? -1 : 0;
                    }
                    else {
                        return 1;
                    }
                });

                QuizLeaderboard.instance.CallLeaderBoard(stats);
           }
        }

        public void Answer(QuizAnswer answer) {
            answerResult = answer.isValid;
            int curValue = GlobalGameStateWrapper.GetQuizStatus(currentQuizID);

            if (answerResult)
            {
                
                QuizUI.instance.ShowWinWindow();
                Debug.Log("Current quiz(level) ID: " + currentQuizID);
                // A positive status is kept as it is; 0 or a negative status becomes 1 on a
                // correct answer.
                if (curValue <= 0)
                {
                    GlobalGameStateWrapper.SetQuizStatus(currentQuizID, 1);
                }

                
            }
            else
            {
                // A wrong answer lowers an unsolved status, so 0 becomes -1 and -2 becomes -3; a
                // solved status of 1 is left alone.
                if (curValue <= 0)
                {
                    GlobalGameStateWrapper.SetQuizStatus(currentQuizID, curValue - 1);
                }
                QuizUI.instance.ShowFailWindow();
            }
           
        }

        private void RefreshQuizViewDisplay()
        {
            QuizUI.instance.SetAnswersCounter(GlobalGameStateWrapper.GetQuizCorrectAnswersCount(), GlobalGameStateWrapper.GetQuizIncorrectAnswersCount());
        }

        public void SignalResult()
        {
            // Fires with the outcome of the last Answer call; nothing happens if no one has
            // subscribed.
            if (AnswerResult != null)
            {
                AnswerResult.Invoke(answerResult);
            }
        }
    }
}
