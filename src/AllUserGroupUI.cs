/*
 * Lists a group's players in the players window, one line each with the level reached, the total
 * score and the right quiz answers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllUserGroupUI : MonoBehaviour
{
    public Text usersLabel;

    public void generateUsersList(List<FirebaseUser> _users)
    {
        string text = string.Empty;
        foreach (FirebaseUser user in _users)
        {
            text += user.Login + "  Level " + user.GetMaxLevelIndex() + "  Score " + user.GetTotalScore() + "  Right answers " + user.GetTotalCorrectAnswersCount() + "\n";
        }
        usersLabel.text = text;
    }
}
