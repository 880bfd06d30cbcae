/*
 * Shows an end-of-quiz popup once the player has answered at least 30 quiz questions. Under 70
 * percent correct it shows a try-again panel, once ever; otherwise it shows a form asking for
 * e-mail and name. Show runs on every global game state change event, subscribed in Start and
 * removed in OnDestroy. Two PlayerPrefs flags, loaded in Start, record whether the try-again panel
 * was shown and whether the certificate request was sent, so neither panel returns across sessions
 * once set. Submitting the form sets both flags, starts a coroutine that posts the score as a form
 * to a URL from the certificate database, and switches to the sent panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using UnityEngine.Networking;
using HackAttackOffice.Database;
using HackAttackOffice.Versions;

namespace HackAttackOffice.GUI
{
    public class QuizCertificate : MonoBehaviour
    {
        public GameObject Background;
        public GameObject SendMailPanel;
        public GameObject MailSendedPanel;
        public GameObject TryAgainPanel;
        public Button CloseButton;
        public Text ButtonText;
        public InputField EmailInputField;
        public InputField NameInputField;

        /// <summary>
        /// Panel keys passed to OpenPanel; the TryAgain and MailSended keys also name the
        /// PlayerPrefs entries for the two shown flags.
        /// </summary>
        public const string SendMailGuiStr = "SendMail";
        public const string MailSendedGuiStr = "MailSended";
        public const string TryAgainGuiStr = "TryAgain";

        /// <summary>
        /// Cached copies of the PlayerPrefs flags, so Show checks memory instead of reading
        /// PlayerPrefs on every state change.
        /// </summary>
        private bool isTryAgainShowed;
        private bool isSendMailShowed;

        /// <summary>
        /// Minimum number of answered questions, correct plus incorrect, before Show or Submit act.
        /// </summary>
        public const int QuizCount = 30;

        /// <summary>
        /// Button labels; OpenPanel uses SubmitText only for the send-mail panel and CloseText for
        /// the others.
        /// </summary>
        public string CloseText = "CLOSE";
        public string SubmitText = "SUBMIT";

        void Start()
        {
            // Show is not called here, so the popup first appears on the next state change, even
            // if enough questions were answered earlier.
            GlobalGameStateWrapper.OnAnyValueChangedEvent += Show;
            LoadData();
            // Starts with every panel hidden and no button listener attached.
            Close();
        }

        void OnDestroy()
        {
            GlobalGameStateWrapper.OnAnyValueChangedEvent -= Show;
        }

        private void LoadData()
        {
            // Missing keys read as 0, which means not yet shown.
            isTryAgainShowed = PlayerPrefs.GetInt(TryAgainGuiStr, 0) > 0;
            isSendMailShowed = PlayerPrefs.GetInt(MailSendedGuiStr, 0) > 0;
        }

        private void Show()
        {
            int correct = GlobalGameStateWrapper.GetQuizCorrectAnswersCount();
            int incorrect = GlobalGameStateWrapper.GetQuizIncorrectAnswersCount();
            int totalQ = correct + incorrect;
            // Too few answers means no popup; for example, 20 correct and 9 wrong make 29 and
            // leave it closed.
            if (totalQ < QuizCount)
            {
                return;
            }

            // Scored against the total answered, as Submit scores it: 21 of 30 gives 70 and passes,
            // 21 of 40 gives 52.
            int result = (correct*100) / totalQ;
            // Integer division truncates, so 27 of 39 gives 2700 / 39 = 69 and fails.
            if (result < 70)
            {
                // Try-again appears only once; its flag is saved immediately so it stays off after
                // a restart.
                if (!isTryAgainShowed)
                {
                    OpenPanel(TryAgainGuiStr);

                    isTryAgainShowed = true;
                    PlayerPrefs.SetInt(TryAgainGuiStr, 1);
                    PlayerPrefs.Save();
                }
            }
            else
            {
                // Only a completed submit sets this flag, so the form reappears on every later
                // state change until then.
                if (!isSendMailShowed)
                {
                    OpenPanel(SendMailGuiStr);
                }
            }       
        }

        private void OpenPanel(string panelName)
        {
            Background.SetActive(true);
            // Exactly one panel is activated by matching its key; any other key leaves only the
            // background showing.
            SendMailPanel.SetActive(panelName == SendMailGuiStr);
            MailSendedPanel.SetActive(panelName == MailSendedGuiStr);
            TryAgainPanel.SetActive(panelName == TryAgainGuiStr);
            ButtonText.text = SendMailGuiStr == panelName ? SubmitText : CloseText;

            // The button holds only the handler of the panel shown, however often it reopens.
            CloseButton.onClick.RemoveAllListeners();
            if (SendMailGuiStr == panelName)
            {
                CloseButton.onClick.AddListener(OnButtonSubmitClick);
            }
            else
            {
                CloseButton.onClick.AddListener(OnButtonCloseClick);
            }
        }

        private void OnButtonCloseClick()
        {
            Close();
        }

        private void OnButtonSubmitClick()
        {
            string email = EmailInputField.text;
            // An empty e-mail or name leaves the form open and does nothing; no other validation
            // is applied.
            if (string.IsNullOrEmpty(email))
            {
                return;
            }
            
            string name = NameInputField.text;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
           
            int correct = GlobalGameStateWrapper.GetQuizCorrectAnswersCount();
            int incorrect = GlobalGameStateWrapper.GetQuizIncorrectAnswersCount();
            int totalQ = correct + incorrect;
            // Rechecks the count, since the state can change while the form is open; if it is
            // short, the popup closes without sending.
            if (totalQ < QuizCount)
            {
                Close();
                return;
            }
            // Same truncating percentage as Show, sent as text; for example, 24 of 30 gives "80".
            int result = (correct * 100) / totalQ;
            // Group name is read from PlayerPrefs, falling back to GetString's default when the
            // key is absent.
            var groupName = PlayerPrefs.GetString("last_saved_group_name");
            // Both flags are set and saved before sending, so neither panel comes back even if the
            // request later fails.
            isTryAgainShowed = true;
            isSendMailShowed = true;
            PlayerPrefs.SetInt(TryAgainGuiStr, 1);
            PlayerPrefs.SetInt(MailSendedGuiStr, 1);
            PlayerPrefs.Save();

            SendData(email, name, result.ToString(), groupName);
            // The sent panel shows at once; it does not wait for the coroutine's response.
            OpenPanel(MailSendedGuiStr);
        }

        private void Close()
        {
            Background.SetActive(false);
            SendMailPanel.SetActive(false);
            MailSendedPanel.SetActive(false);
            TryAgainPanel.SetActive(false);
            CloseButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// The coroutine runs on this MonoBehaviour, so it stops if this object is deactivated or
        /// destroyed before the reply arrives.
        /// </summary>
        public void SendData(string emailAddress, string name, string totalScore, string groupName)
        {
            Debug.Log("DEF email address = " + emailAddress);
            Debug.Log("DEF score is  = " + totalScore);
            StartCoroutine(PostData(emailAddress, name, totalScore, groupName));
        }
        IEnumerator PostData(string emailAddress, string name, string totalScore, string groupName) {
            // The target URL is the database's Domain followed by CertPath.
            SertificateObject pathInfo = SertificateDatabase.Instance.Data;
            string postDataURL = pathInfo.Domain + pathInfo.CertPath;
            var certStr = "CERT";
            // Stage label depends on the game version; any other version keeps the default "CERT".
            switch (VersionChecker.Instance.Version)
            {
                case VersionType.HomeVersion:
                    certStr = "HOME-CERT";
                    break;
                case VersionType.OfficeVersion:
                    certStr = "CERT";
                    break;
                case VersionType.SchoolVersion:
                    certStr = "SCHOOL-CERT";
                    break;
            }
            Debug.Log("PostData PPref found = " + postDataURL);
            // Built but not used: the logs and the request below take postDataURL, and the request
            // posts the form. The e-mail is appended here without escaping.
            string post_url = postDataURL + 
                pathInfo.EmailGet + emailAddress + 
                pathInfo.NameGet + UnityWebRequest.EscapeURL(name) +
                pathInfo.StageGet + UnityWebRequest.EscapeURL(certStr) +
                pathInfo.IdentGet + UnityWebRequest.EscapeURL(groupName) + 
                pathInfo.ScoreGet + UnityWebRequest.EscapeURL(totalScore);
            Debug.Log("PostData NEW dest ready = " + postDataURL);
            // The request body carries e-mail, score, group name, stage label and player name as
            // form fields.
            WWWForm form = new WWWForm();
            form.AddField("client_email", emailAddress);
            form.AddField("client_score", totalScore);
            form.AddField("client_ident", groupName);
            form.AddField("client_stage", certStr);
            form.AddField("client_name", name);
            UnityWebRequest webRequest = UnityWebRequest.Post(postDataURL, form);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            // Yields until the request finishes; the rest of the method runs in a later frame.
            yield return webRequest.Send();//send request
            // Only network-level failures take this branch; a reply with an HTTP error code goes
            // to the else branch and is judged by the JSON body.
            if (webRequest.isNetworkError)
            {
                Debug.Log("fatal err    is " + webRequest.isNetworkError);
                Debug.Log("fatal err    is " + webRequest.error);
                Debug.Log("fatal resp   is " + webRequest.responseCode);
                Debug.Log("fatal buffer is " + webRequest.downloadHandler.text);
                Debug.LogError("Error occurred: " + webRequest.downloadHandler.text);
            }
            else {
                Debug.Log("req-ok err    is " + webRequest.isNetworkError);
                Debug.Log("req-ok error  is " + webRequest.error);
                Debug.Log("req-ok resp   is " + webRequest.responseCode);
                Debug.Log("req-ok buffer is " + webRequest.downloadHandler.text);

                // The log branch below is chosen by the status field inside the JSON body, not by
                // responseCode.
                MyRespClass response = JsonUtility.FromJson<MyRespClass>(webRequest.downloadHandler.text);

                Debug.Log("status  is " + response.status);
                Debug.Log("msg     is " + response.msg);
                Debug.Log("data    is " + response.data);

                Debug.Log("Responce status: " + response.status);
                // Only 200 logs as normal; 202, any status of 400 or more, and every other value
                // are logged as errors.
                if (response.status == 200)
                {
                    Debug.Log("Sucsccess: " + response.data);
                }
                else if (response.status == 202)
                {
                    Debug.LogError("Sucsccess: " + response.data);
                }
                else if (response.status >= 400)
                {
                    Debug.LogError("Error occurred: " + response.data);
                }
                else {
                    Debug.LogError("error buffer is " + response.data);
                }

            }
            // Reached only when the coroutine runs to its end.
            webRequest.Dispose();

        }
    }

    /// <summary>
    /// Shape of the JSON reply; JsonUtility fills these public fields by matching their names.
    /// </summary>
    [Serializable]
    public class MyRespClass
    {
        public string data;
        public string msg;
        public int status;
    }
}
