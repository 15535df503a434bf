/*
 * Hosts the verification client in a browser page and drives it through its stages. At startup it
 * reads the culture, user token, database id and date/time format lists from the host page through
 * the script function gsGetAttribute. It then builds the root grid, loads user settings and a
 * VerificationTask, and loads the task XML. ChangeVerificationStage moves the work forward by
 * swapping the page in the root grid through SetPage or by handing off to the task. Page script
 * calls back into the scriptable members, and clicks and key presses update the activity time
 * those members read. Once OnBeforeUnload sets the session id to -1, the next mouse entry or focus
 * on the root grid navigates to the get-task page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Net;
using System.Net.Browser;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	public partial class App : Application {
		/// <summary>
		/// Name of the cookie holding the ticket.
		/// </summary>
		public static readonly String TicketCookieName = "WelleLiaTmpPrn";
		
		/// <summary>
		/// Hooks the startup, exit and unhandled-exception handlers; the root visual is built later
		/// in applicationStarted, not here.
		/// </summary>
		public App() {
			this.Startup += this.applicationStarted;
			this.Exit += this.applicationExiting;
			this.UnhandledException += this.applicationExceptionUnhandled;

			this.InitializeComponent();
		}

		#region WebStation activity
		// This code tracks user activity to log off the user
		public const String ScriptableObjectName = @"DataVerificationSilverlightApplication";

		/// <summary>
		/// Starts at object creation, so inactivity is counted from load until the first click or
		/// key press.
		/// </summary>
		private DateTime _lastUserActivity = DateTime.Now;
		private String _userToken;

		[ScriptableMember]
		public void LogOff() {
			try {
				using( IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication() ) {
					// Saves only with room to spare: an XmlSize of 500 KB needs at least 1000 KB
					// free in the store.
					if(isoStore.AvailableFreeSpace >= 2 * CurrentTask.XmlSize)
						CurrentTask.SaveXmlToIsolatedStorage(isoStore);
				}
			} catch( Exception ) {
			}

			// Turning off exit confirmation makes OnBeforeUnload return an empty string, so the
			// navigation below does not raise a leave-page prompt.
			_currentTask.ShouldConfirmExit = false;
			ShowWaitWindow(StringRes.VerificationAborted);
			HtmlPage.Window.Navigate(new Uri(GetServerUrl() + "Login.aspx"));
		}

		[ScriptableMember]
		public int GetUserInactivityPeriod() {
			// The cast truncates, so 4 minutes 59 seconds of inactivity reports 4.
			return (int) (DateTime.Now - _lastUserActivity).TotalMinutes;
		}

		/// <summary>
		/// Returns "" when there are no cookies and the whole cookie string when name is empty;
		/// otherwise it looks for "name=" and, with a subName, for "subName=" inside that value's
		/// '&amp;'-separated parts.
		/// </summary>
		public static String GetCookieValue(String name, String subName) {
			if( String.IsNullOrEmpty(HtmlPage.Document.Cookies) )
				return "";

			if( String.IsNullOrEmpty(name) )
				return HtmlPage.Document.Cookies;

			// Splitting on spaces and semicolons turns "a=1; t=x=5&y=7" into "a=1" and
			// "t=x=5&y=7"; with name "t" and subName "y" the result is "7".
			String[] splittedCookies = HtmlPage.Document.Cookies.Split(new Char[] {' ', ';'}, StringSplitOptions.RemoveEmptyEntries);
			foreach( String cookie in splittedCookies ) {
				if( cookie.StartsWith(name + '=') ) {
					String value = cookie.Substring(name.Length + 1);
					if( String.IsNullOrEmpty(subName) )
						return value;
					String[] subValues = value.Split(new Char[] {'&'}, StringSplitOptions.RemoveEmptyEntries);
					foreach( String subValue in subValues ) {
						// If this cookie matches the name but has no such sub-key, the outer loop
						// goes on to later cookies and ends with "".
						if( subValue.StartsWith(subName + '=') )
							return subValue.Substring(subName.Length + 1);
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Registered with handledEventsToo set to true, so clicks that a control already handled
		/// still count as activity.
		/// </summary>
		private void mouseClicked(Object sender, MouseButtonEventArgs e) {
			_lastUserActivity = DateTime.Now;
		}

		private void keyPressed(Object sender, KeyEventArgs e) {
			_lastUserActivity = DateTime.Now;
		}
		#endregion

		#region Accessors
		/// <summary>
		/// Each static accessor reaches the single App through App.Current and returns null until
		/// applicationStarted has set the field.
		/// </summary>
		public static VerificationTask CurrentTask {
			get {
				App thisApp = (App) App.Current;
				return thisApp._currentTask;
			}
		}

		public static UserSettings CurrentSettings {
			get {
				App thisApp = (App) App.Current;
				return thisApp._currentUserSettings;
			}
		}

		/// <summary>
		/// The UI-thread dispatcher that SetPage and InvokeMessageBox use to marshal work from any
		/// thread.
		/// </summary>
		public static Dispatcher CurrentDispatcher {
			get {
				return Deployment.Current.Dispatcher;
			}
		}

		public static String DatabaseGuid {
			get {
				App thisApp = (App) App.Current;
				return thisApp._databaseGuid;
			}
		}

		public static String GetServerUrl() {
			String pageUrl = Application.Current.Host.Source.AbsoluteUri;
			int lastSlashPos = pageUrl.LastIndexOf('/');
			Assertions.OperationValid(lastSlashPos > 0);
			return pageUrl.Substring(0, lastSlashPos + 1);
		}

		public static String UserToken {
			get {
				App thisApp = (App) App.Current;
				return thisApp._userToken;
			}
		}

		/// <summary>
		/// With token T, "GetTask.aspx" becomes "...GetTask.aspx?hash=T" and "GetTask.aspx?x=1"
		/// becomes "...GetTask.aspx?x=1&amp;hash=T"; an empty token adds nothing.
		/// </summary>
		public static String GetPageUrl(String pageName) {
			String pageUrl = GetServerUrl() + pageName;
			if( !String.IsNullOrEmpty(UserToken) ) {
				if( pageName.IndexOf("?") >= 0 )
					pageUrl = pageUrl + "&hash=" + UserToken;
				else
					pageUrl = pageUrl + "?hash=" + UserToken;
			}
			return pageUrl;
		}
		#endregion

		#region Page management
		public static void SetPage(ApplicationPage page) {
			// Queued on the dispatcher so callers on any thread can switch pages; the grid always
			// holds at most one page, and an unknown value fails the assertion with the grid
			// already cleared.
			CurrentDispatcher.BeginInvoke(() => {
				App thisApp = (App) App.Current;
				thisApp._rootGrid.Children.Clear();
				switch(page) {
				case ApplicationPage.GroupVerificationPage:
					thisApp._rootGrid.Children.Add(new GroupVerification());
					break;
				case ApplicationPage.CheckmarkVerificationPage:
					thisApp._rootGrid.Children.Add(new CheckmarkVerification());
					break;
				case ApplicationPage.ContextVerificationPage:
					thisApp._rootGrid.Children.Add(new ContextVerification());
					break;
				default:
					Assertions.ArgumentValid(false);
					break;
				}
			});
		}

		// Retrieves a resource declared in App.xaml. Used to get commonly used brushes and styles
		public static Style GetXamlStyle(String styleName) {
			App thisApp = (App) App.Current;
			// The cast throws if the named resource is not a Style.
			return (Style) thisApp.Resources[styleName];
		}

		public static Brush GetXamlBrush(String brushName) {
			App thisApp = (App) App.Current;
			return (Brush) thisApp.Resources[brushName];
		}
		#endregion

		#region ChildWindows
		// Invoke Wait window (WaitChildWindow.xaml) and messageBox to inform user about application state 
		public static void ShowWaitWindow(String prompt) {
			App thisApp = (App) App.Current;
			if( thisApp._waitWindow != null )
				thisApp._waitWindow.Close();
			thisApp._waitWindow = new WaitChildWindow(prompt);
			thisApp._waitWindow.Show();
		}

		/// <summary>
		/// Closes the window but keeps the reference, so a later ShowWaitWindow calls Close on it
		/// again before replacing it.
		/// </summary>
		public static void HideWaitWindow() {
			App thisApp = (App) App.Current;
			if( thisApp._waitWindow != null )
				thisApp._waitWindow.Close();
		}

		public static void InvokeMessageBox(String message) {
			// Dispatched so it can be called from background threads, unlike the direct
			// MessageBox.Show calls in ChangeVerificationStage.
			CurrentDispatcher.BeginInvoke(() => {
				MessageBox.Show(message, StringRes.MessageBoxCaption, MessageBoxButton.OK);
			});
		}

		/// <summary>
		/// Keeps the exception that stopped the task XML from loading; this file only writes it.
		/// </summary>
		public static void SetInvalidXmlError(Exception error) {
			App thisApp = (App) App.Current;
			thisApp._invalidXmlError = error;
		}
		#endregion

		#region Host page events processing
		private WaitChildWindow _waitWindow;
		private VerificationTask _currentTask;
		private UserSettings _currentUserSettings;
		/// <summary>
		/// Limits page-image loading errors to a single message box per application run.
		/// </summary>
		private Boolean _hasPageImageLoadingError;
		private Exception _invalidXmlError;
		private String _databaseGuid;

		// Registers page activity and loads user settings from IsoStore
		private void applicationStarted(Object sender, StartupEventArgs e) {
			// The host page must define gsGetAttribute; the language attribute sets both the UI
			// culture and the formatting culture.
			String attrLanguage = (String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.LanguageAttribute});

			Thread.CurrentThread.CurrentUICulture = new CultureInfo(attrLanguage);
			Thread.CurrentThread.CurrentCulture = new CultureInfo(attrLanguage);

			_userToken = (String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {"token"});
			_databaseGuid = (String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.DatabaseGuidAttribute});

			// The separator and format lists are HTML-decoded; each raw list becomes the tip text
			// and is split into formats with empty entries dropped, so separator "|" and
			// "dd.MM.yyyy|yyyy-MM-dd" give two formats.
			String dateTimeFormatsSeparator = HttpUtility.HtmlDecode((String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.DateTimeFormatsSeparatorAttribute}));
			String dtFormats = HttpUtility.HtmlDecode((String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.DateTimeFormatsAttribute}));
			FormatErrorChecker.DateTimeFormatTip = dtFormats;
			FormatErrorChecker.DateTimeFormatList = dtFormats.Split(new String[] {dateTimeFormatsSeparator}, StringSplitOptions.RemoveEmptyEntries);
			
			String dateFormats = HttpUtility.HtmlDecode((String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.DateFormatsAttribute}));
			FormatErrorChecker.DateFormatTip = dateFormats;
			FormatErrorChecker.DateFormatList = dateFormats.Split(new String[] {dateTimeFormatsSeparator}, StringSplitOptions.RemoveEmptyEntries);

			String timeFormats = HttpUtility.HtmlDecode((String) HtmlPage.Window.Invoke("gsGetAttribute", new Object[] {Constants.TimeFormatsAttribute}));
			FormatErrorChecker.TimeFormatTip = timeFormats;
			FormatErrorChecker.TimeFormatList = timeFormats.Split(new String[] {dateTimeFormatsSeparator}, StringSplitOptions.RemoveEmptyEntries);
			
			// Without a token it goes to the login page before any UI or task exists, so
			// CurrentTask stays null and applicationExiting returns early.
			if( String.IsNullOrEmpty(_userToken) ) {
				HtmlPage.Window.Navigate(new Uri(GetServerUrl() + "Login.aspx"));
				return;
			}

			// The literal token "hash" is cleared, so GetPageUrl adds no hash parameter.
			if (_userToken == "hash") {
				_userToken = "";
			}

			this._rootGrid = new Grid();
			// Both handlers check for a session invalidated by OnBeforeUnload.
			this._rootGrid.GotFocus += this.rootGridGotFocus;
			this._rootGrid.MouseEnter += this.rootGridMouseEnter;
			this.RootVisual = this._rootGrid;
			
			// handledEventsToo is set to true so activity is recorded even when child controls
			// mark the events handled.
			RootVisual.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(mouseClicked), true);
			RootVisual.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(keyPressed), true);
			// Exposes LogOff and GetUserInactivityPeriod to page script under the name "activity".
			HtmlPage.RegisterScriptableObject("activity", this);

			_currentUserSettings = UserSettings.LoadFromIsolatedStorage();
			this._currentTask = new VerificationTask();

			// The ClientHttp prefix registration affects every later http and https WebRequest in
			// the application, so it comes before the task issues any request.
			if (this._currentTask.TaskInformation.UseClientHttp)
            {
                //ClientHttp works only for ONE server - clientaccesspolicy.xml - <allow-http-request-header-from domain="*" headers="*"/>
                WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
                WebRequest.RegisterPrefix("https://", WebRequestCreator.ClientHttp);
            }

			// Any exception in this block, from script evaluation or from LoadXml, switches the
			// application to the InvalidXml stage.
			try {
				string closeSessionUrlParams = "id=" + CurrentTask.TaskInformation.SessionId;
				// Defines a script function that sends a synchronous GET to
				// CloseSessionHandler.ashx, in the same directory as the page, with the session
				// id; applicationExiting calls it.
				HtmlPage.Window.Eval(String.Format(@"window.closeWelleLiaSession = function() {{
						var url = document.URL;
						var index = url.lastIndexOf('/');
						var postRequest = new XMLHttpRequest();
						var requestUrl = url.substring(0, index + 1) + 'CloseSessionHandler.ashx?' + '{0}';
						postRequest.open('GET', requestUrl, false);
						postRequest.send();
					}}", closeSessionUrlParams));
				
				// Only Chrome and Firefox user agents get the beforeunload listener, which calls
				// OnBeforeUnload and shows the escaped VerificationAborted text when the result is
				// non-empty.
				if (HtmlPage.BrowserInformation.UserAgent.IndexOf("Chrome/") != -1
					|| HtmlPage.BrowserInformation.UserAgent.IndexOf("Firefox/") != -1) {
					HtmlPage.RegisterScriptableObject(ScriptableObjectName, this);
					// Backslashes are escaped first so that the backslashes added for quotes, CR
					// and LF are not doubled again inside the single-quoted script literal.
					HtmlPage.Window.Eval(String.Format(
						@"if (window.addEventListener) {{
					window.addEventListener('beforeunload', registerListeners, false);
				}} else {{
					window.onbeforeunload = registerListeners;
				}}

				function registerListeners(e) {{
					var silverlightPluginElement = document.getElementById('{0}');
					var result = silverlightPluginElement.Content.{1}.OnBeforeUnload();
					if (result.length > 0) {{
						result = '{2}';
						if (e) {{
							e.returnValue = result;
						}}
						return result;
					}}
				}}",
						HtmlPage.Plugin.Id,
						App.ScriptableObjectName,
						StringRes.VerificationAborted.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n"),
						closeSessionUrlParams));
				}
				
				// Loading the XML comes last, after the session scripts are in place.
				CurrentTask.LoadXml();
			} catch( Exception ex ) {
				SetInvalidXmlError(ex);
				ChangeVerificationStage(VerificationStage.InvalidXml);
			}
		}

		[ScriptableMember]
		public String OnBeforeUnload() {
			// Any call marks the session as no longer valid (-1) in finally, so later focus or mouse
			// activity sends the user to get a new task.
			try {
				if( _currentTask != null && _currentTask.ShouldConfirmExit )
					return StringRes.VerificationAborted;
				return String.Empty;
			} catch {
				return StringRes.VerificationAborted;
			} finally {
				if (_currentTask != null) {
					_currentTask.TaskInformation.SessionId = -1;
				}
			}
		}

		private void applicationExceptionUnhandled(Object sender, ApplicationUnhandledExceptionEventArgs e) {
			try {
				// Marking the exception handled keeps the plug-in running.
				e.Handled = true;
                // Only the first image loading error shows a message and cancels the task; later
                // ones return at once.
                if (e.ExceptionObject is PageImageLoadingException) {
					if( _hasPageImageLoadingError )
                    {
						return;
                    }
					_hasPageImageLoadingError = true;
                    InvokeMessageBox(StringRes.PageImageLoadingError);
                }
                else if (e.ExceptionObject is LayoutCycleException ||
                        (!String.IsNullOrEmpty(e.ExceptionObject.Message) && e.ExceptionObject.Message.StartsWith(StringRes.LayoutCycleExceptionMessagePrefix)))
                {
                    //ignore layout cycle error
                    return;
                }
                else {
					InvokeMessageBox(e.ExceptionObject.Message + "\r\n" + e.ExceptionObject.StackTrace);
                }

				// The first image loading error and all other errors also cancel the current task
				// on the UI thread.
				CurrentDispatcher.BeginInvoke(() => {
					CurrentTask.Cancel();
				});
			} catch( Exception anotherException ) {
				// If reporting itself fails, the new exception is passed to the browser script
				// instead.
				Deployment.Current.Dispatcher.BeginInvoke(() => {
					ReportErrorToDOM(anotherException);
				});
			}
		}

		/// <summary>
		/// Backslashes are escaped first, double quotes become single quotes and every line ending
		/// becomes \n so the text fits the double-quoted script literal; the evaluated throw
		/// reaches browser script error handling, and any failure here is swallowed.
		/// </summary>
		private void ReportErrorToDOM(Exception error) {
			try {
				// Signal to JavaScript
				String message = error.Message + error.StackTrace;
				message = message.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
				HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + message + "\");");
			} catch( Exception ) {
			}
		}

		/// <summary>
		/// Closes the server session only while the task still wants exit confirmation, through the
		/// script function defined at startup.
		/// </summary>
		private void applicationExiting(Object sender, EventArgs e) {
			if(CurrentTask == null || !CurrentTask.ShouldConfirmExit)
				return;

			String closeSessionUrlParams = "id=" + CurrentTask.TaskInformation.SessionId;
			// The property is absent, and the call skipped, when startup failed before the
			// function was defined.
			var closeSessionHandler = (ScriptObject) HtmlPage.Window.GetProperty("closeWelleLiaSession");
			if (closeSessionHandler != null) {
				closeSessionHandler.InvokeSelf(new object[] { closeSessionUrlParams });
			}
		}
		#endregion

		#region Commonly used functions
		/// <summary>
		/// Null or empty input gives an empty string; otherwise UTF-8 bytes are base64-encoded, so
		/// "é" (bytes C3 A9) becomes "w6k=".
		/// </summary>
		public static String EncodeBase64String(String plainString) {
			if(String.IsNullOrEmpty(plainString))
				return String.Empty;
			Byte[] plainBuffer = Encoding.UTF8.GetBytes(plainString);
			return Convert.ToBase64String(plainBuffer);
		}
		#endregion

		/// <summary>
		/// Must run on the UI thread because some stages call MessageBox.Show directly.
		/// </summary>
		public static void ChangeVerificationStage(VerificationStage newStage) {
			App thisApp = (App) App.Current;
			// Once verification is completed, stage changes are ignored unless the task is in
			// offline mode; every call that passes clears that flag.
			if(thisApp._currentStage == VerificationStage.VerificationCompleted && !thisApp._currentTask.IsInOfflineMode)
				return;
			thisApp._currentTask.IsInOfflineMode = false;
			thisApp._currentStage = newStage;
			switch(newStage) {
			case VerificationStage.InvalidXml:
				MessageBox.Show(StringRes.InvalidXml, StringRes.MessageBoxCaption, MessageBoxButton.OK);
				App.CurrentTask.SendToExceptionsSilently(StringRes.InvalidXml);
				break;
			case VerificationStage.NothingToVerifyFromLocalStorage:
				App.CurrentTask.SaveChangesAndNothingToVerify();
				break;
			case VerificationStage.NothingToVerify:
				MessageBox.Show(StringRes.NothingToVerify, StringRes.MessageBoxCaption, MessageBoxButton.OK);
				App.CurrentTask.NothingToVerify();
				break;
			case VerificationStage.GroupVerification:
				SetPage(ApplicationPage.GroupVerificationPage);
				break;
			// Stages cascade: with 0 checkmark sets and 3 context sets this goes on to
			// ContextVerification and shows the context page; with no sets of either kind it ends
			// in VerificationCompleted.
			case VerificationStage.CheckmarkGroupVerification:
				App.CurrentTask.UpdateContextSetsAfterGroupVerification();
				if( App.CurrentTask.CheckmarkSets.Count > 0 )
					SetPage(ApplicationPage.CheckmarkVerificationPage);
				else
					ChangeVerificationStage(VerificationStage.ContextVerification);
				break;
			case VerificationStage.ContextVerification:
				if( App.CurrentTask.ContextSets.Count > 0 )
					SetPage(ApplicationPage.ContextVerificationPage);
				else
					ChangeVerificationStage(VerificationStage.VerificationCompleted);
				break;
			case VerificationStage.VerificationCompleted:
				App.CurrentTask.FinishVerification();
				break;
			default:
				Assertions.OperationValid(false);
				break;
			}
		}

		/// <summary>
		/// Starts at NothingToVerify, so the completed-stage guard does not block the first change.
		/// </summary>
		private VerificationStage _currentStage = VerificationStage.NothingToVerify;

		private Grid _rootGrid;

		/// <summary>
		/// After OnBeforeUnload has set the session id to -1, the next mouse entry turns off exit
		/// confirmation and sends the user to the get-task page with the hash parameter.
		/// </summary>
		private void rootGridMouseEnter(object sender, MouseEventArgs e) {
			if (_currentTask != null && _currentTask.TaskInformation.SessionId == -1) {
				_currentTask.ShouldConfirmExit = false;
				ShowWaitWindow(StringRes.VerificationAborted);
				HtmlPage.Window.Navigate(new Uri(GetPageUrl(NonLocalizedStrings.GetTaskPage)));
			}
		}

		/// <summary>
		/// Same check as rootGridMouseEnter, triggered when focus returns to the grid.
		/// </summary>
		private void rootGridGotFocus(object sender, RoutedEventArgs e) {
			if (_currentTask != null && _currentTask.TaskInformation.SessionId == -1) {
				_currentTask.ShouldConfirmExit = false;
				ShowWaitWindow(StringRes.VerificationAborted);
				HtmlPage.Window.Navigate(new Uri(GetPageUrl(NonLocalizedStrings.GetTaskPage)));
			}
		}
	}
}
