/*
 * Fills a leaderboard with one spawned row per player stats entry, ordered by total score from
 * highest down, plus a separate box for the local player. A static instance set in Awake lets
 * other code call CallLeaderBoard. ShowLeaderBoard hands off to the quiz manager, which loads the
 * stats and calls back here. Spawned rows are tracked in curUsers so ClearList can destroy them
 * before each refill and on close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace HackAttackOffice.GUI {
    public class QuizLeaderboard : MonoBehaviour, IComparer<FirebaseUserStats> {
        private static QuizLeaderboard internal_instance;
        public static QuizLeaderboard instance {
            get { return internal_instance; }
        }

        public UIQuizUser userPrefab;
        public RectTransform usersList;
        protected List<GameObject> curUsers;
        public UIQuizUser OwnUserBox;

        void Awake() {
            internal_instance = this;
        }

        public void CallLeaderBoard(FirebaseLeaderboard stats) {
            ClearList();

            if (stats != null && stats.Stats != null)
            {
                // Sorts in place by TotalScore, highest first; List.Sort is not stable, so players
                // with equal scores may appear in any order.
                stats.Stats.Sort(Compare);

                UIQuizUser user = null;
                for (int i = 0; i < stats.Stats.Count; i++)
                {
                    user = Instantiate<UIQuizUser>(userPrefab, usersList);
                    user.SetData(stats.Stats[i]);
                    curUsers.Add(user.gameObject);
                }

                // The own box is filled only when stats arrived; with null stats the window opens
                // empty and the box keeps its old data.
                OwnUserBox.SetData(ServerSavesManager.GetLocalPlayerCurrentStats());
            }
            gameObject.SetActive(true);
        }

        public void ShowLeaderBoard()
        {
            Quiz.QuizManager.instance.ShowLeaderBoard();
        }

        public void CloseLeaderBoard()
        {
            ClearList();
            gameObject.SetActive(false);
        }

        private void ClearList() {
            // The first call only creates the list; later calls destroy every row object and empty
            // it.
            if (curUsers == null)
            {
                curUsers = new List<GameObject>();
            }
            else
            {
                while (curUsers.Count > 0)
                {
                    Destroy(curUsers[0]);
                    curUsers.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// Descending comparer: scores of 50 and 30 return -1, which puts 50 before 30.
        /// </summary>
        public int Compare(FirebaseUserStats a, FirebaseUserStats b)
        {
            if (a.TotalScore > b.TotalScore)
            {
                return -1;
            }
            else if (a.TotalScore == b.TotalScore)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
