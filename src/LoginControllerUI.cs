/*
 * Handles login at startup: it can wipe PlayerPrefs and keep the screen awake, then, if a group id
 * is saved, asks ServerSavesManager to load everything and shows the login window only when
 * nothing is saved or the load fails. The login button passes the typed group and name to
 * FirebaseUserController's registration, and its reply either hides the window and loads the new
 * player or appears in errorLabel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoginControllerUI : MonoBehaviour
{

    public GameObject loginWindow;
    public InputField groupLoginInput;
    public InputField groupUserNameInput;
    public Text errorLabel;
    /// <summary>
    /// Clearing PlayerPrefs also removes the saved group and user ids, so the login window always
    /// appears.
    /// </summary>
    public bool deleteSavesOnStart;

    public bool setScoreOnRegister;
    public int tournamentScore;
    public int quizScore;

    public bool setTimeoutNeverSleep = true;

    void Start()
    {
        if(deleteSavesOnStart)
        {
            PlayerPrefs.DeleteAll();
        }

        if(setTimeoutNeverSleep)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        CheckActiveGroup();
    }

    void CheckActiveGroup()
    {
        // Written by FirebaseUserController on registration; empty means no player has registered
        // on this device.
        string requestGroup = PlayerPrefs.GetString("last_saved_group");
        if (string.IsNullOrEmpty(requestGroup))
        {
            ShowLoginWindow();
        }
        else
        {
            ServerSavesManager.Instance.RequestLoadAll(charLoaded =>
            {
                if(!charLoaded) {
                    ShowLoginWindow();
                }
            });
        }
    }

    void LeaderboardAction(List<FirebaseUser> _users)
    {
        foreach(FirebaseUser user in _users)
        {
            Debug.Log(user.Login);
        }
    }

    

    void ShowLoginWindow()
    {
        loginWindow.SetActive(true);
    }

    public void OnLogin()
    {

        string group = groupLoginInput.text;
        string user = groupUserNameInput.text;

        // The result arrives later through LoginResponse.
        FirebaseUserController.instanse.RequestRegisterPlayerInGroup(group, user, LoginResponse);
    }

    public void LoginResponse(string _respone)
    {
        // "ok" is the only success reply; every other string is a message meant for the player.
        if (_respone == "ok")
        {
            loginWindow.SetActive(false);

            // Loads the just-created user through the ids that registration saved.
            ServerSavesManager.Instance.RequestLoadAll(loaded => {
                if (!loaded)
                {
                    Debug.LogError("Fatal Error! User was not loaded after registration. User creation on server failed.");
                }
            });
        }
        else
        {
            errorLabel.text = _respone;
        }
        Debug.Log("login response = " + _respone);
    }

    /// <summary>
    /// ContextMenu puts this in the component's inspector menu for clearing local saves by hand.
    /// </summary>
    [ContextMenu("Delete player prefs")]
    void DeletePlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
}
