using UnityEngine;
using UnityEngine.UI;

namespace HackAttackOffice.GUI
{
    /// <summary>
    /// One row of the quiz leaderboard: the player's name and score.
    /// </summary>
    public class UIQuizUser : MonoBehaviour
    {
        public Text userName;
        public Text score;

        public void SetData(FirebaseUserStats stats)
        {
            userName.text = stats.UserName;
            score.text = stats.TotalScore.ToString();
        }
    }
}
