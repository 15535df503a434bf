/*
 * Gathers the session's settings once, in the constructor, from the hosting browser page and its
 * cookies, and exposes them as properties. Most values come from calling the page's gsGetAttribute
 * script function with a name from Constants, then HTML-decoding the result or parsing it as int
 * or bool. Login and password come from a cookie and are AES-decrypted. A missing or malformed
 * numeric or boolean attribute makes the constructor throw, except the user role, which falls back
 * to the data-verifier role. Only BatchName, HideAreaWithoutVerificationData and SessionId can
 * change afterwards.
 */
using System;
using System.Windows;
using System.Windows.Browser;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class TaskInformation
    {
        // Используется для методов WCF, которые работают только с HTTPS.
        // Если true - мы на клиенте и можем использовать HTTP и билет, полученный с Проводника Документов.
        private bool _useClientHttp;

        private string _applicationServerUrl;
        private string _userName;
        private string _clientComputer;
        private string _projectGuid;
        private string _projectName;
        /// <summary>
        /// Starts empty rather than null and is filled later only through BatchName.
        /// </summary>
        private string _batchName = string.Empty;
        private bool _hideAreaWithoutVerificationData;
        private string _taskComment;
        private int _userId;
        private int _userRole;
        private int _sessionId;
        private int _projectId;
        private int _batchId;
        private int _taskId;
        private string _userLogin;
        private string _userPassword;
        private bool _shouldUseCustomAuthentication;
        private bool _checkClientFormatErrors;

        private bool _showPosponeButton;
        private bool _showSaveChangesButton;
        private bool _showSendToExceptionButton;
        private bool _showDiscardButton;
        private string _discardButtonCaption;
        private string _discardButtonToolTip;
        private string _discardButtonPrompt;
        private string _rejectButtonCaption;
        private string _rejectButtonToolTip;
        private string _rejectButtonPrompt;

        public TaskInformation()
        {
            ScriptObject window = System.Windows.Browser.HtmlPage.Window;
            // The decoded URL must be absolute, because the next line builds a Uri from it. A null
            // or relative value throws there.
            _applicationServerUrl = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.ApplicationServerUrlAttribute)));

            // Only host names are compared, so a server on the same host but a different port or
            // scheme counts as same-domain. Client HTTP needs both a cross-domain server and a
            // non-empty ticket cookie.
            bool isServerCrossDomain = new Uri(_applicationServerUrl).Host != Application.Current.Host.Source.Host;

            // Пробуем получить билет для использования на клиенте
            _useClientHttp = isServerCrossDomain && !string.IsNullOrEmpty(App.GetCookieValue(App.TicketCookieName, String.Empty));

            // The full name comes URL-encoded from a cookie rather than from a page attribute.
            _userName = System.Windows.Browser.HttpUtility.UrlDecode(App.GetCookieValue("FCUserFullName", String.Empty));
            // These three values are kept exactly as returned, without decoding. The cast gives
            // null if the script call returns null.
            _clientComputer = (string)(window.Invoke("gsGetAttribute", Constants.UserMachineAttribute));
            _projectGuid = (string)(window.Invoke("gsGetAttribute", Constants.ProjectGuidAttribute));
            _projectName = (string)(window.Invoke("gsGetAttribute", Constants.ProjectNameAttribute));
            _taskComment = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.TaskCommentAttribute)));

            // int.Parse throws on a missing or non-numeric value, so the user id and the four ids
            // below must be present.
            _userId = int.Parse((string)(window.Invoke("gsGetAttribute", Constants.UserIdAttribute)));

            string userRole = (string)(window.Invoke("gsGetAttribute", Constants.UserRoleAttribute));

            // Example: an empty role, or one like "admin", gives DataVerificatorRoleId, which is
            // 2. A failed TryParse has already written 0 to _userRole, and this line overwrites
            // it.
            if (string.IsNullOrEmpty(userRole) || !int.TryParse(userRole, out _userRole))
            {
                _userRole = Constants.DataVerificatorRoleId;
            }

            _sessionId = int.Parse((string)(window.Invoke("gsGetAttribute", Constants.SessionIdAttribute)));
            _projectId = int.Parse((string)(window.Invoke("gsGetAttribute", Constants.ProjectIdAttribute)));
            _batchId = int.Parse((string)(window.Invoke("gsGetAttribute", Constants.BatchIdAttribute)));
            _taskId = int.Parse((string)(window.Invoke("gsGetAttribute", Constants.TaskIdAttribute)));

            // На данный момент проверяем только для Windows-авторизации. Для простой авторизации просто берем переданные ДС логин и пароль.
            _userLogin = string.Empty;
            // Login and password are each read from the WelleLiaTmpSts cookie with a different
            // second argument. Each is decrypted only when the value read is non-empty; otherwise
            // the field stays empty.
            string loginCookieValue = App.GetCookieValue("WelleLiaTmpSts", "Key");

            if (string.IsNullOrEmpty(loginCookieValue) == false)
            {
                _userLogin = decryptCookie(loginCookieValue);
            }

            _userPassword = string.Empty;
            string passwordCookieValue = App.GetCookieValue("WelleLiaTmpSts", "Val");

            if (string.IsNullOrEmpty(passwordCookieValue) == false)
            {
                _userPassword = decryptCookie(passwordCookieValue);
            }

            // bool.Parse accepts True or False in any case with surrounding spaces, and throws on
            // anything else, including null, so each of these flags must be present.
            _shouldUseCustomAuthentication = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.UseCustomAuthenticationAttribute)));

            _checkClientFormatErrors = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.CheckClientFormatErrorsAttribute)));

            _showPosponeButton = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.ShowPosponeButtonAttribute)));
            _showSaveChangesButton = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.ShowSaveChangesButtonAttribute)));
            _showSendToExceptionButton = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.ShowSendToExceptionButtonAttribute)));
            _showDiscardButton = bool.Parse((string)(window.Invoke("gsGetAttribute", Constants.ShowDiscardButtonAttribute)));
            // Captions, tooltips and prompts are HTML-decoded, so entities from the page become
            // plain characters.
            _discardButtonCaption = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.DiscardButtonCaptionAttribute)));
            _discardButtonToolTip = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.DiscardButtonToolTipAttribute)));
            _discardButtonPrompt = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.DiscardButtonPromptAttribute)));
            _rejectButtonCaption = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.RejectButtonCaptionAttribute)));
            _rejectButtonToolTip = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.RejectButtonToolTipAttribute)));
            _rejectButtonPrompt = System.Windows.Browser.HttpUtility.HtmlDecode((string)(window.Invoke("gsGetAttribute", Constants.RejectButtonPromptAttribute)));
        }

        /// <summary>
        /// Reverses the cookie encoding in three steps: base64 to bytes, AES decryption with a key
        /// built into the code, then UTF-8 text. Malformed base64 throws FormatException here. A
        /// value that doesn't decrypt with this key normally fails when the stream is closed.
        /// </summary>
        private string decryptCookie(string cookie)
        {
            byte[] cookieBytes = Convert.FromBase64String(cookie);

            byte[] key = Convert.FromBase64String("<COOKIE_KEY_BASE64>");

            string decrypted = string.Empty;

            using (System.Security.Cryptography.AesManaged aesManaged = new System.Security.Cryptography.AesManaged())
            {
                aesManaged.BlockSize = 128;
                aesManaged.KeySize = 128;
                aesManaged.Key = key;
                aesManaged.IV = key;

                using (System.Security.Cryptography.ICryptoTransform decryptor = aesManaged.CreateDecryptor())
                {
                    using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream())
                    {
                        // Decrypts by writing through a CryptoStream into a MemoryStream. Close
                        // flushes the final block and strips padding, so the bytes are taken only
                        // afterwards; ToArray still works once the MemoryStream is closed along
                        // with it.
                        System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Write);
                        csDecrypt.Write(cookieBytes, 0, cookieBytes.Length);
                        csDecrypt.Flush();
                        csDecrypt.Close();

                        byte[] decryptedBytes = msDecrypt.ToArray();
                        decrypted = System.Text.Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
                    }
                }
            }

            return decrypted;
        }

        public string ApplicationServerUrl
        {
            get { return _applicationServerUrl; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string ClientComputer
        {
            get { return _clientComputer; }
        }

        public string ProjectGuid
        {
            get { return _projectGuid; }
        }

        public string ProjectName
        {
            get { return _projectName; }
        }

        public string BatchName
        {
            get { return _batchName; }
            set { _batchName = value; }
        }

        public bool HideAreaWithoutVerificationData
        {
            get { return _hideAreaWithoutVerificationData; }
            set { _hideAreaWithoutVerificationData = value; }
        }

        public string TaskComment
        {
            get { return _taskComment; }
        }

        public int UserId
        {
            get { return _userId; }
        }

        public int UserRole
        {
            get { return _userRole; }
        }

        /// <summary>
        /// SessionId is the only id with a setter, so the value read at construction can be
        /// replaced later.
        /// </summary>
        public int SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        public int ProjectId
        {
            get { return _projectId; }
        }

        public int BatchId
        {
            get { return _batchId; }
        }

        public int TaskId
        {
            get { return _taskId; }
        }

        public string UserLogin
        {
            get { return _userLogin; }
        }

        public string UserLoginWithoutDomain
        {
            get
            {
                int domainSeparatorIndex = _userLogin.IndexOf('\\');

                if (domainSeparatorIndex == -1)
                {
                    return _userLogin;
                }

                return _userLogin.Substring(domainSeparatorIndex + 1);
            }
        }

        public string UserPassword
        {
            get { return _userPassword; }
        }

        public bool ShouldUseCustomAuthentication
        {
            get { return _shouldUseCustomAuthentication; }
        }

        public bool CheckClientFormatErrors
        {
            get { return _checkClientFormatErrors; }
        }

        public bool ShowPosponeButton
        {
            get { return _showPosponeButton; }
        }

        public bool ShowSaveChangesButton
        {
            get { return _showSaveChangesButton; }
        }

        public bool ShowSendToExceptionButton
        {
            get { return _showSendToExceptionButton; }
        }

        public bool ShowDiscardButton
        {
            get { return _showDiscardButton; }
        }

        public string DiscardButtonCaption
        {
            get { return _discardButtonCaption; }
        }

        public string DiscardButtonToolTip
        {
            get { return _discardButtonToolTip; }
        }

        public string DiscardButtonPrompt
        {
            get { return _discardButtonPrompt; }
        }

        public string RejectButtonCaption
        {
            get { return _rejectButtonCaption; }
        }

        public string RejectButtonToolTip
        {
            get { return _rejectButtonToolTip; }
        }

        public string RejectButtonPrompt
        {
            get { return _rejectButtonPrompt; }
        }

        /// <summary>
        /// Fixed at construction: true only for a cross-domain server with a non-empty ticket
        /// cookie.
        /// </summary>
        public bool UseClientHttp
        {
            get { return _useClientHttp; }
        }
    }
}
