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

        public const string SendMailGuiStr = "SendMail";
        public const string MailSendedGuiStr = "MailSended";
        public const string TryAgainGuiStr = "TryAgain";

        private bool isTryAgainShowed;
        private bool isSendMailShowed;

        /// <summary>
        /// The panel stays hidden until correct plus incorrect answers reach 30.
        /// </summary>
        public const int QuizCount = 30;

        public string CloseText = "CLOSE";
        public string SubmitText = "SUBMIT";

        void Start()
        {
            GlobalGameStateWrapper.OnAnyValueChangedEvent += Show;
            LoadData();
            Close();
        }

        void OnDestroy()
        {
            GlobalGameStateWrapper.OnAnyValueChangedEvent -= Show;
        }

        private void LoadData()
        {
            // The try-again flag and the mail-sent flag persist across sessions. Once set, the
            // matching panel no longer opens.
            isTryAgainShowed = PlayerPrefs.GetInt(TryAgainGuiStr, 0) > 0;
            isSendMailShowed = PlayerPrefs.GetInt(MailSendedGuiStr, 0) > 0;
        }

        private void Show()
        {
            int correct = GlobalGameStateWrapper.GetQuizCorrectAnswersCount();
            int incorrect = GlobalGameStateWrapper.GetQuizIncorrectAnswersCount();
            int totalQ = correct + incorrect;
            if (totalQ < QuizCount)
            {
                return;
            }

            // Scored against the total answered, as Submit scores it: 21 of 30 gives 70 and passes,
            // 21 of 40 gives 52.
            int result = (correct*100) / totalQ;
            if (result < 70)
            {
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
                if (!isSendMailShowed)
                {
                    // The flag is not set here, so this panel reopens on every state change until
                    // a mail is sent.
                    OpenPanel(SendMailGuiStr);
                }
            }       
        }

        private void OpenPanel(string panelName)
        {
            Background.SetActive(true);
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
            // An empty e-mail or name leaves the panel open and sends nothing.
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
            if (totalQ < QuizCount)
            {
                Close();
                return;
            }
            // Here the percentage uses the actual number answered: 21 of 35 gives 60.
            int result = (correct * 100) / totalQ;
            var groupName = PlayerPrefs.GetString("last_saved_group_name");
            // Both flags are persisted before sending, so neither panel opens again even if the
            // request fails.
            isTryAgainShowed = true;
            isSendMailShowed = true;
            PlayerPrefs.SetInt(TryAgainGuiStr, 1);
            PlayerPrefs.SetInt(MailSendedGuiStr, 1);
            PlayerPrefs.Save();

            SendData(email, name, result.ToString(), groupName);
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

        public void SendData(string emailAddress, string name, string totalScore, string groupName)
        {
            Debug.Log("DEF email address = " + emailAddress);
            Debug.Log("DEF score is  = " + totalScore);
            StartCoroutine(PostData(emailAddress, name, totalScore, groupName));
        }
        IEnumerator PostData(string emailAddress, string name, string totalScore, string groupName) {
            SertificateObject pathInfo = SertificateDatabase.Instance.Data;
            string postDataURL = pathInfo.Domain + pathInfo.CertPath;
            var certStr = "CERT";
            // Other version values keep the default "CERT" stage.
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
            // Only the logs use this URL; the request below posts the form to postDataURL. The
            // e-mail is appended here without escaping.
            string post_url = postDataURL + 
                pathInfo.EmailGet + emailAddress + 
                pathInfo.NameGet + UnityWebRequest.EscapeURL(name) +
                pathInfo.StageGet + UnityWebRequest.EscapeURL(certStr) +
                pathInfo.IdentGet + UnityWebRequest.EscapeURL(groupName) + 
                pathInfo.ScoreGet + UnityWebRequest.EscapeURL(totalScore);
            Debug.Log("PostData NEW dest ready = " + postDataURL);
            WWWForm aform = new WWWForm();
            aform.AddField("client_email", emailAddress);
            aform.AddField("client_score", totalScore);
            aform.AddField("client_ident", groupName);
            aform.AddField("client_stage", certStr);
            aform.AddField("client_name", name);
            UnityWebRequest WEBrequest = UnityWebRequest.Post(postDataURL, aform);
            WEBrequest.downloadHandler = new DownloadHandlerBuffer();
            yield return WEBrequest.Send();//send request
            // Only network errors are handled here. HTTP failures come through the else branch,
            // where the JSON status field decides success.
            if (WEBrequest.isNetworkError)
            {
                Debug.Log("fatal err    is " + WEBrequest.isNetworkError);
                Debug.Log("fatal err    is " + WEBrequest.error);
                Debug.Log("fatal resp   is " + WEBrequest.responseCode);
                Debug.Log("fatal buffer is " + WEBrequest.downloadHandler.text);
                Debug.LogError("Error occurred: " + WEBrequest.downloadHandler.text);
            }
            else {
                Debug.Log("req-ok err    is " + WEBrequest.isNetworkError);
                Debug.Log("req-ok error  is " + WEBrequest.error);
                Debug.Log("req-ok resp   is " + WEBrequest.responseCode);
                Debug.Log("req-ok buffer is " + WEBrequest.downloadHandler.text);

                MyRespClass json = JsonUtility.FromJson<MyRespClass>(WEBrequest.downloadHandler.text);

                Debug.Log("status  is " + json.status);
                Debug.Log("msg     is " + json.msg);
                Debug.Log("data    is " + json.data);

                Debug.Log("Responce status: " + json.status);
                if (json.status == 200)
                {
                    Debug.Log("Sucsccess: " + json.data);
                }
                else if (json.status == 202)
                {
                    Debug.LogError("Sucsccess: " + json.data);
                }
                else if (json.status >= 400)
                {
                    Debug.LogError("Error occurred: " + json.data);
                }
                else {
                    Debug.LogError("error buffer is " + json.data);
                }

            }
            WEBrequest.Dispose();

        }
    }

    [Serializable]
    public class MyRespClass
    {
        public string data;
        public string msg;
        public int status;
    }
}
