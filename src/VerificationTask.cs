/*
 * Drives one verification task through its lifecycle. It loads the task XML, preferring a copy in
 * isolated storage saved for the same task, and parses it into group, checkmark and context sets.
 * It optionally loads document templates one at a time, then chooses the first verification stage
 * that has work. Group results are pushed into checkmarks and context fields, and sets needing no
 * checking are dropped. Each finishing action saves the XML where needed, then chains server GET
 * requests by callback and ends by navigating to the task page. A lost connection writes the XML
 * locally and switches to offline mode, and a timer periodically requests a ticket update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class VerificationTask
    {
        #region Static Methods and Fields

        /// <summary>
        /// Names of the two isolated-storage files: TaskDataFile holds the task identity lines
        /// written by saveTaskDataFile, XmlFile the saved task XML; clearIsolatedStorage deletes
        /// both together.
        /// </summary>
        public const string TaskDataFile = "TaskData.txt";
        public const string XmlFile = "Task.xml";

        #endregion

        #region Private Fields

        /// <summary>
        /// These lists are filled by ParseXml in taskXmlLoaded and later pruned by
        /// removeUncertainObjects; the public properties return the same instances, so callers
        /// share every mutation.
        /// </summary>
        private List<GroupVerificationSet> _groupSets = new List<GroupVerificationSet>();
        private List<CheckmarkGroupSet> _checkmarkSets = new List<CheckmarkGroupSet>();
        private List<ContextVerificationSet> _contextSets = new List<ContextVerificationSet>();
        private Dictionary<string, PageInformation> _pageInformations = new Dictionary<string, PageInformation>();
        private PageImageCollection _pageImages = new PageImageCollection();
        private TaskInformation _taskInformation = new TaskInformation();
        private TaskStatistics _taskStatistics = new TaskStatistics();
        
        /// <summary>
        /// Exposed through ShouldConfirmExit; cleared before each finishing request and set back to
        /// true when a request reports an error or the connection is lost.
        /// </summary>
        private bool _shouldConfirmExit = true;
        /// <summary>
        /// Created in startUpdateTicketTimer on each taskXmlLoaded call; this field holds the timer
        /// reference.
        /// </summary>
        private Timer _updateTicketTimer;
        private bool _isInOfflineMode;

        /// <summary>
        /// Holds the current task XML: ParseXml reads from it, and SaveChangesToXml writes the
        /// in-memory sets back into it before every upload or local save.
        /// </summary>
        private VerificationXmlProcessor _verificationXmlProcessor = new VerificationXmlProcessor();
        /// <summary>
        /// Keyed by "TemplateId_TemplateVersion"; a template whose load failed is stored as null
        /// under its key.
        /// </summary>
        private Dictionary<string, DocumentTemplate> _templates = new Dictionary<string, DocumentTemplate>();
        /// <summary>
        /// Queue of template keys still to load; loadTemplate always reads the first entry and
        /// templateLoaded removes it.
        /// </summary>
        private List<string> _templateStrings = new List<string>();
        /// <summary>
        /// True when the parsed XML came from isolated storage rather than the server response; it
        /// decides between the two nothing-to-verify stages.
        /// </summary>
        private bool _isFromLocalStorage;

        #endregion

        #region Public Properties

        public IList<GroupVerificationSet> GroupSets
        {
            get { return _groupSets; }
        }

        public IList<CheckmarkGroupSet> CheckmarkSets
        {
            get { return _checkmarkSets; }
        }

        public IList<ContextVerificationSet> ContextSets
        {
            get { return _contextSets; }
        }

        public Dictionary<string, PageInformation> PageInformations
        {
            get { return _pageInformations; }
        }

        public Dictionary<string, DocumentTemplate> Templates
        {
            get { return _templates; }
        }

        public PageImageCollection PageImages
        {
            get { return _pageImages; }
        }

        public TaskInformation TaskInformation
        {
            get { return _taskInformation; }
        }

        public TaskStatistics TaskStatistics
        {
            get { return _taskStatistics; }
        }

        /// <summary>
        /// Returns null for an id not in the dictionary; a null or empty id fails the argument
        /// assertion instead.
        /// </summary>
        public PageInformation GetPageInformation(string pageId)
        {
            Assertions.ArgumentValid(!string.IsNullOrEmpty(pageId));

            PageInformation pageInformation;
            if (_pageInformations.TryGetValue(pageId, out pageInformation))
            {
                return pageInformation;
            }
            return null;
        }

        public bool ShouldConfirmExit
        {
            get { return _shouldConfirmExit; }
            set { _shouldConfirmExit = value; }
        }

        public bool IsInOfflineMode
        {
            get { return _isInOfflineMode; }
            set { _isInOfflineMode = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only starts the request; all further loading runs in taskXmlLoaded when XmlLoaded is
        /// raised.
        /// </summary>
        public void LoadXml()
        {
            LoadXmlRequest request = new LoadXmlRequest();
            request.XmlLoaded += taskXmlLoaded;
            request.DoRequest();
        }

        /// <summary>
        /// The user's choice is applied only after the window closes, in exceptionsWindowClosed.
        /// </summary>
        public void SendToExceptions()
        {
            SendToExceptionsChildWindow childWindow = new SendToExceptionsChildWindow();
            childWindow.Closed += exceptionsWindowClosed;
            childWindow.Show();
        }

        /// <summary>
        /// Skips the dialog and never saves changes; the comment must be non-empty or
        /// sendToExceptions fails its assertion.
        /// </summary>
        public void SendToExceptionsSilently( string comment )
        {
            sendToExceptions( comment, false );
        }

        /// <summary>
        /// Applies each verified group symbol back to its source. For sets whose original symbol is
        /// the checked or unchecked symbol, every symbol also updates its checkmark. Then, for
        /// every set, each symbol whose reference resolves to a character of a context field
        /// updates that character.
        /// </summary>
        public void UpdateContextSetsAfterGroupVerification()
        {
            foreach (GroupVerificationSet groupSet in _groupSets)
            {
                if (groupSet.OriginalSymbolValue == Constants.CheckedSymbol || groupSet.OriginalSymbolValue == Constants.UncheckedSymbol)
                {
                    foreach (GroupVerificationObject groupObject in groupSet.Symbols)
                    {
                        correctCheckmarkGroups(groupObject);
                    }
                }
                foreach (GroupVerificationObject groupObject in groupSet.Symbols)
                {
                    ContextVerificationObject contextObject = null;
                    // Both out values come from findContextObject and are used only when it
                    // returns true.
                    int symbolIndex = 0;
                    if (findContextObject(groupObject, out contextObject, out symbolIndex))
                    {
                        correctContextObject(groupObject, contextObject, symbolIndex);
                    }

                }
            }
            // Pruning runs after all corrections, so the checks for uncertain symbols and verified
            // checkmarks see the updated values.
            removeUncertainObjects();
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// The local copy is tried first, so work saved during an earlier lost connection for the
        /// same task replaces the downloaded document. Any exception while parsing, reading task
        /// information or starting the template chain moves the app to the InvalidXml stage.
        /// </summary>
        private void taskXmlLoaded(object sender, XmlLoadedEventArgs e)
        {
            // The ticket timer starts before parsing, so it keeps running even when the XML turns
            // out to be invalid.
            startUpdateTicketTimer();

            // Reset before each attempt so the flag reflects only the current load.
            _isFromLocalStorage = false;
            try
            {
                XDocument localXml = tryLoadXmlFromIsolatedStorage();
                if (localXml != null)
                {
                    _isFromLocalStorage = true;
                }
                else
                {
                    localXml = e.Document;
                }

                _verificationXmlProcessor.VerificationXml = localXml;
                _verificationXmlProcessor.ParseXml(_groupSets, _checkmarkSets, _contextSets, _pageInformations);
                _taskInformation.BatchName = _verificationXmlProcessor.GetBatchName();
                _taskInformation.HideAreaWithoutVerificationData = _verificationXmlProcessor.HideAreaWithoutVerificationData;
                // Statistics are set up before templatesLoaded can prune any set, so they cover
                // every parsed object.
                initStatistics();

                // Templates are fetched only when client format checking is on; otherwise the
                // stage is chosen immediately.
                if (App.CurrentTask.TaskInformation.CheckClientFormatErrors)
                {
                    loadDocumentTemplates();
                }
                else
                {
                    templatesLoaded();
                }
            }
            catch (Exception ex)
            {
                App.SetInvalidXmlError(ex);
                App.ChangeVerificationStage(VerificationStage.InvalidXml);
            }
        }

        /// <summary>
        /// Builds the distinct template keys across all pages: for example, pages with (12,3),
        /// (12,3) and (12,4) yield "12_3" and "12_4". The templates are then loaded one key at a
        /// time.
        /// </summary>
        private void loadDocumentTemplates()
        {
            _templateStrings.Clear();
            foreach (PageInformation info in _pageInformations.Values)
            {
                string templateString = info.TemplateId + "_" + info.TemplateVersion;
                if (!_templateStrings.Contains(templateString))
                {
                    _templateStrings.Add(templateString);
                }
            }
            loadTemplate();
        }

        /// <summary>
        /// Handles the head of the queue; when the queue is empty, including when there were no
        /// pages, the chain ends in templatesLoaded.
        /// </summary>
        private void loadTemplate()
        {
            if (_templateStrings.Count == 0)
            {
                templatesLoaded();
            }
            else
            {
                string templateString = _templateStrings[0];
                // For example, "12_4" becomes template 12, version 4; int.Parse throws on a
                // non-numeric part.
                string[] splittedString = templateString.Split("_".ToCharArray());
                int templateId = int.Parse(splittedString[0]);
                int templateVersion = int.Parse(splittedString[1]);
                DocumentTemplateLoader loader = new DocumentTemplateLoader(templateId, templateVersion);
                loader.TemplateLoaded += templateLoaded;
                loader.Load();
            }
        }

        /// <summary>
        /// Stores the result under the head key, dequeues it and loads the next, so templates load
        /// strictly one after another.
        /// </summary>
        private void templateLoaded(object sender, RequestCompletedEventArgs e)
        {
            DocumentTemplateLoader loader = (DocumentTemplateLoader)sender;
            string templateString = _templateStrings[0];
            DocumentTemplate template = null;
            if (e.IsSuccessful)
            {
                template = loader.Template;
            }
            // A failed load leaves a null entry instead of stopping the chain, so templatesLoaded
            // is still reached.
            _templates[templateString] = template;
            _templateStrings.RemoveAt(0);
            loadTemplate();
        }

        /// <summary>
        /// Picks the first stage with work, in the order group, checkmark, context. With no group
        /// sets, group results are applied at once, which also prunes sets, so the checkmark and
        /// context counts are checked after pruning.
        /// </summary>
        private void templatesLoaded()
        {
            if (_groupSets.Count > 0)
            {
                App.ChangeVerificationStage(VerificationStage.GroupVerification);
            }
            else
            {
                UpdateContextSetsAfterGroupVerification();
                if (_checkmarkSets.Count > 0)
                {
                    App.ChangeVerificationStage(VerificationStage.CheckmarkGroupVerification);
                }
                else
                {
                    if (_contextSets.Count > 0)
                    {
                        App.ChangeVerificationStage(VerificationStage.ContextVerification);
                    }
                    else
                    {
                        if (_isFromLocalStorage)
                        {
                            App.ChangeVerificationStage(VerificationStage.NothingToVerifyFromLocalStorage);
                        }
                        else
                        {
                            App.ChangeVerificationStage(VerificationStage.NothingToVerify);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers each parsed object with the statistics, by kind.
        /// </summary>
        private void initStatistics()
        {
            foreach (GroupVerificationSet set in _groupSets)
            {
                foreach (GroupVerificationObject obj in set.Symbols)
                {
                    _taskStatistics.InitStatisticsForGroupVerificationObject(obj);
                }
            }
            foreach (CheckmarkGroupSet set in _checkmarkSets)
            {
                foreach (CheckmarkGroupObject obj in set.CheckmarkGroups)
                {
                    _taskStatistics.InitStatisticsForCheckmarkVerificationObject(obj);
                }
            }
            foreach (ContextVerificationSet set in _contextSets)
            {
                foreach (ContextVerificationObject obj in set.Fields)
                {
                    _taskStatistics.InitStatisticsForContextVerificationObject(obj);
                }
            }
        }

        private void startUpdateTicketTimer()
        {
            // Constants.UpdateTicketIntervalInMinutes serves as both due time and period, so the
            // first tick comes one interval after loading. The callback runs on a thread-pool
            // thread.
            _updateTicketTimer = new Timer(updateTicketTimerFired,null,TimeSpan.FromMinutes(Constants.UpdateTicketIntervalInMinutes),TimeSpan.FromMinutes(Constants.UpdateTicketIntervalInMinutes));
        }

        private void updateTicketTimerFired(object state)
        {
            // хак, чтобы обновление вызывалось в UI-потоке
            App.CurrentDispatcher.BeginInvoke(
                delegate
                {
                    // Each tick sends a new request whether or not earlier ones succeeded.
                    MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "UpdateTicket.aspx"), ticketUpdateCompleted);
                });
        }

        private void ticketUpdateCompleted(object sender, MyWebClientCompletedEventArgs e)
        {
            // ничего не делаем, чтобы, если не получилось, не беспокоить пользователя
        }

        /// <summary>
        /// An Unknown result returns without sending anything; the two save choices differ only in
        /// whether the XML is uploaded first.
        /// </summary>
        private void exceptionsWindowClosed(object sender, EventArgs e)
        {
            SendToExceptionsChildWindow childWindow = (SendToExceptionsChildWindow)sender;
            switch (childWindow.Result)
            {
                case SendToExceptionsResult.Unknown:
                    return;

                case SendToExceptionsResult.SaveChanges:
                    sendToExceptions( childWindow.Comment, true );
                    break;

                case SendToExceptionsResult.DoNotSaveChanges:
                    sendToExceptions( childWindow.Comment, false );
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Set in sendToExceptions and read later in sendToExceptionsAtServer, so the comment is
        /// still available after the asynchronous save.
        /// </summary>
        private string _sendToExceptionsComment;

        /// <summary>
        /// Shows the wait window and turns off exit confirmation before any request. When saving,
        /// the sets are written into the XML and uploaded; the server call waits for XmlSaved, and
        /// a lost connection goes to connectionToServerLost instead. Without saving, the server is
        /// called at once.
        /// </summary>
        private void sendToExceptions( string comment, bool shouldSaveChanges )
        {
            Assertions.ArgumentValid(!string.IsNullOrEmpty(comment));

            _sendToExceptionsComment = comment;

            App.ShowWaitWindow(StringRes.WaitSendToExceptions);
            _shouldConfirmExit = false;

            if (shouldSaveChanges)
            {
                _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
                SaveXmlRequest request = new SaveXmlRequest(_verificationXmlProcessor.VerificationXml);
                request.ConnectionLost += connectionToServerLost;
                request.XmlSaved += sendToExceptionsXmlSaved;
                request.DoRequest();
            }
            else
            {
                sendToExceptionsAtServer( false );
            }
        }

        private void sendToExceptionsXmlSaved( object sender, EventArgs e )
        {
            sendToExceptionsAtServer( true );
        }

        /// <summary>
        /// The URL is the page constant, then "True" when changes were saved or nothing otherwise,
        /// then "&amp;Comment=" and the URL-encoded comment; for example, saving with comment "ab"
        /// gives a tail of "True&amp;Comment=ab".
        /// </summary>
        private void sendToExceptionsAtServer( bool shouldSaveChanges)
        {
            App.CurrentDispatcher.BeginInvoke(
                delegate
                {
                    MyWebClient.InvokeGetRequest(
                        new Uri(App.GetServerUrl() + NonLocalizedStrings.SendTaskToExceptionsPage + (shouldSaveChanges ? shouldSaveChanges.ToString() : string.Empty) + "&Comment=" + HttpUtility.UrlEncode(_sendToExceptionsComment)),
                        sentToExceptions);
                });
        }

        /// <summary>
        /// On error the wait window closes and exit confirmation is restored. A WebException shows
        /// the server-not-found text, and any other error shows its own message. On success the
        /// browser navigates to the task page.
        /// </summary>
        private void sentToExceptions(object sender, MyWebClientCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                App.HideWaitWindow();
                _shouldConfirmExit = true;
                MessageBoxChildWindow window = new MessageBoxChildWindow(e.Error is System.Net.WebException ? StringRes.ServerNotFound : e.Error.Message);
                window.Show();
            }
            else
            {
                HtmlPage.Window.Navigate(new Uri(App.GetPageUrl(NonLocalizedStrings.GetTaskPage)));
            }
        }

        /// <summary>
        /// Saves the XML, then chains by callback: request_XmlSaved, saveStatisticsAndCloseTask,
        /// goToCloseTask and finally client_NothingToVerifyCompleted, which navigates away.
        /// </summary>
        public void FinishVerification()
        {
            App.ShowWaitWindow(StringRes.WaitSaveChanges);
            _shouldConfirmExit = false;

            _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
            SaveXmlRequest request = new SaveXmlRequest(_verificationXmlProcessor.VerificationXml);
            request.ConnectionLost += connectionToServerLost;
            request.XmlSaved += request_XmlSaved;
            request.DoRequest();
        }
        



        /// <summary>
        /// Local copies are removed before the request, so even a failed cancel request leaves no
        /// offline copy behind.
        /// </summary>
        public void Cancel()
        {
            App.ShowWaitWindow(StringRes.WaitCancelTask);
            _shouldConfirmExit = false;
            clearIsolatedStorage();
            
            MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "CancelTask.aspx"), cancelTaskCompleted);
        }

        /// <summary>
        /// The completion handler navigates to the task page without checking for an error.
        /// </summary>
        public void NothingToVerify()
        {
            App.ShowWaitWindow(StringRes.WaitCloseTask);
            _shouldConfirmExit = false;

            MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "NothingToVerify.aspx"), client_NothingToVerifyCompleted);
        }

        /// <summary>
        /// Saves first; nothingToVerifyAfterSave then shows the message and calls NothingToVerify.
        /// </summary>
        public void SaveChangesAndNothingToVerify()
        {
            App.ShowWaitWindow(StringRes.WaitSaveChanges);
            _shouldConfirmExit = false;

            _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
            SaveXmlRequest request = new SaveXmlRequest(_verificationXmlProcessor.VerificationXml);
            request.ConnectionLost += connectionToServerLost;
            request.XmlSaved += nothingToVerifyAfterSave;
            request.DoRequest();
        }

        private void nothingToVerifyAfterSave(object sender, EventArgs e)
        {
            App.CurrentDispatcher.BeginInvoke(
                delegate
                    {
                        // MessageBox.Show is modal, so NothingToVerify runs only after the message
                        // is dismissed.
                        MessageBox.Show(StringRes.NothingToVerify, StringRes.MessageBoxCaption, MessageBoxButton.OK);
                        NothingToVerify();
                    });
        }

        /// <summary>
        /// Shared failure handler for every save request. It restores exit confirmation and tries
        /// to store the current task's data and XML locally. In the finally block it still shows
        /// the message and enters offline mode, even when the storage write threw.
        /// </summary>
        private void connectionToServerLost(object sender, EventArgs e)
        {
            App.HideWaitWindow();
            _shouldConfirmExit = true;
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    App.CurrentTask.SaveXmlToIsolatedStorage(isolatedStorage);
                }
            }
            catch (Exception)
            {
                // хранилище помечается битым после обрывов соединений, ничего с этим сделать нельзя, поэтому и обрабатывать здесь не стоит
            }
            finally
            {
                MessageBoxChildWindow window = new MessageBoxChildWindow(StringRes.ConnectionLost);
                window.Show();
                _isInOfflineMode = true;
            }
        }

        /// <summary>
        /// Same chain as SaveChangesAndNothingToVerify but ending in the cancel request; isolated
        /// storage is cleared only after the save succeeds.
        /// </summary>
        public void SaveChangesAndCancelTask()
        {
            App.ShowWaitWindow(StringRes.WaitSaveChanges);
            _shouldConfirmExit = false;

            _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
            SaveXmlRequest request = new SaveXmlRequest(_verificationXmlProcessor.VerificationXml);
            request.ConnectionLost += connectionToServerLost;
            request.XmlSaved += request_CancelAfterSavingChanges;
            request.DoRequest();
        }

        /// <summary>
        /// Same error handling as sentToExceptions.
        /// </summary>
        private void cancelTaskCompleted(object sender, MyWebClientCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                App.HideWaitWindow();
                _shouldConfirmExit = true;
                MessageBoxChildWindow window = new MessageBoxChildWindow(e.Error is System.Net.WebException ? StringRes.ServerNotFound : e.Error.Message);
                window.Show();
            }
            else
            {
                HtmlPage.Window.Navigate(new Uri(App.GetPageUrl(NonLocalizedStrings.GetTaskPage)));
            }
        }

        private void client_NothingToVerifyCompleted(object sender, MyWebClientCompletedEventArgs e)
        {
            HtmlPage.Window.Navigate(new Uri(App.GetPageUrl(NonLocalizedStrings.GetTaskPage)));
        }

        /// <summary>
        /// Continues the finish chain on the UI thread.
        /// </summary>
        private void request_XmlSaved(object sender, EventArgs e)
        {
            App.CurrentDispatcher.BeginInvoke(
                delegate
                {
                    saveStatisticsAndCloseTask();
                });
        }

        /// <summary>
        /// Clears local copies before cancelling, as Cancel does.
        /// </summary>
        private void request_CancelAfterSavingChanges(object sender, EventArgs e)
        {
            App.CurrentDispatcher.BeginInvoke(
                delegate
                {
                    clearIsolatedStorage();
                    MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "CancelTask.aspx"), cancelTaskCompleted);
                });
        }

        /// <summary>
        /// Sends the three character counts as query values; for example, counts 10, 2 and 3 give
        /// "...saveStat&amp;confirmed=10&amp;postponed=2&amp;corrected=3". Its completion continues
        /// in goToCloseTask.
        /// </summary>
        private void saveStatisticsAndCloseTask()
        {
            MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "TaskAction.aspx?action=saveStat&confirmed=" + _taskStatistics.ConfirmedCharacterCount
                                        + "&postponed=" + _taskStatistics.PostponedCharacterCount
                                        + "&corrected=" + _taskStatistics.CorrectedCharacterCount),
                                        goToCloseTask);
        }

        /// <summary>
        /// Runs without checking e, so the close request is sent even when the statistics request
        /// failed.
        /// </summary>
        private void goToCloseTask(object sender, MyWebClientCompletedEventArgs e)
        {
            App.ShowWaitWindow(StringRes.WaitCloseTask);
            _shouldConfirmExit = false;
            MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + "CloseTask.aspx"), client_NothingToVerifyCompleted);
        }

        /// <summary>
        /// Resolves a group symbol to one character of a context field, with the reference in the
        /// form "field_index". For example, "F7_3" looks up field "F7" and index 3, which is
        /// accepted only if that field's text has at least 4 characters. Postponed or uncertain
        /// symbols, references without exactly one underscore, a negative or non-numeric index and
        /// unknown fields all return false.
        /// </summary>
        private bool findContextObject(GroupVerificationObject groupObject, out ContextVerificationObject contextObject, out int symbolIndex)
        {
            contextObject = null;
            symbolIndex = 0;

            if (groupObject.State == VerificationObjectState.Postponed ||
                groupObject.State == VerificationObjectState.Uncertain)
            {
                return false;
            }

            string[] referenceParts = groupObject.ReferenceString.Split('_');
            if (referenceParts.Length != 2)
            {
                return false;
            }
            string fieldReferenceString = referenceParts[0];
            if (!int.TryParse(referenceParts[1], out symbolIndex) || symbolIndex < 0)
            {
                return false;
            }
            if (!_verificationXmlProcessor.FieldReferenceStrings.TryGetValue(fieldReferenceString, out contextObject))
            {
                return false;
            }
            return symbolIndex < contextObject.Text.Length;
        }

        /// <summary>
        /// Only called after findContextObject succeeded, so symbolIndex is inside Text. Confirmed
        /// clears the symbol's flags, and Corrected also replaces the character; for example, "abc"
        /// at index 1 corrected to "x" becomes "axc". Any other state fails the assertion.
        /// </summary>
        private void correctContextObject(GroupVerificationObject groupObject, ContextVerificationObject contextObject, int symbolIndex)
        {
            switch (groupObject.State)
            {
                case VerificationObjectState.Confirmed:
                    contextObject.SymbolFlags[symbolIndex] = SymbolProperties.None;
                    break;

                case VerificationObjectState.Corrected:
                    contextObject.SymbolFlags[symbolIndex] = SymbolProperties.None;
                    contextObject.Text = contextObject.Text.Remove(symbolIndex, 1).Insert(symbolIndex, groupObject.CorrectedSymbolValue);
                    break;

                case VerificationObjectState.Deleted:
                    // Deleted removes both the flag entry and the character, so SymbolFlags and
                    // Text stay aligned position by position.
                    contextObject.SymbolFlags.RemoveAt(symbolIndex);
                    contextObject.Text = contextObject.Text.Remove(symbolIndex, 1);
                    break;

                default:
                    Assertions.ArgumentValid(false);
                    break;
            }
        }

        /// <summary>
        /// Only confirmed or corrected symbols touch a checkmark: corrected flips IsChecked, and
        /// both mark it verified. A reference with no matching checkmark is ignored.
        /// </summary>
        private void correctCheckmarkGroups(GroupVerificationObject groupObject)
        {
            if (groupObject.State == VerificationObjectState.Confirmed ||
                groupObject.State == VerificationObjectState.Corrected)
            {
                CheckmarkObject correctedCheckmark = findCheckmark(groupObject.ReferenceString);
                if (correctedCheckmark != null)
                {
                    if (groupObject.State == VerificationObjectState.Corrected)
                    {
                        correctedCheckmark.IsChecked = !correctedCheckmark.IsChecked;
                    }
                    correctedCheckmark.IsVerified = true;
                }
            }
        }

        /// <summary>
        /// The group reference is everything before the last backslash. For example, "G\C2" looks
        /// up group "G", then returns the checkmark whose reference matches "G\C2" by NoCaseEquals.
        /// Returns null when there is no backslash, the group is unknown or no checkmark matches.
        /// </summary>
        private CheckmarkObject findCheckmark( string referenceString )
        {
            int pos = referenceString.LastIndexOf('\\');
            if (pos == -1)
            {
                return null;
            }
            string groupReferenceString = referenceString.Substring(0, pos);
            CheckmarkGroupObject checkmarkGroup;
            if (_verificationXmlProcessor.CheckmarkGroupReferenceStrings.TryGetValue(groupReferenceString, out checkmarkGroup))
            {
                foreach (CheckmarkObject checkmark in checkmarkGroup.Checkmarks)
                {
                    if (referenceString.NoCaseEquals(checkmark.ReferenceString))
                    {
                        return checkmark;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks backwards so RemoveAt leaves the unvisited indexes valid. VerifyUncertain keeps
        /// only fields with errors or an uncertain symbol, VerifyNever drops all fields and
        /// VerifyAlways keeps all of them. A set left with no fields is removed, and checkmark
        /// groups are pruned afterwards.
        /// </summary>
        private void removeUncertainObjects()
        {
            for (int i = _contextSets.Count - 1; i >= 0; i--)
            {
                ContextVerificationSet contextSet = _contextSets[i];
                List<ContextVerificationObject> fields = contextSet.Fields;
                switch (contextSet.VerificationMode)
                {
                    case FieldVerificationMode.VerifyUncertain:
                        for (int j = fields.Count - 1; j >= 0; j--)
                        {
                            if (!fields[j].HasErrors && !fields[j].SymbolFlags.Contains(SymbolProperties.Uncertain))
                            {
                                fields.RemoveAt(j);
                            }
                        }
                        break;

                    case FieldVerificationMode.VerifyNever:
                        fields.Clear();
                        break;

                    case FieldVerificationMode.VerifyAlways:
                        break;

                    default:
                        Assertions.ArgumentValid(false);
                        break;
                }
                if (fields.Count == 0)
                {
                    _contextSets.RemoveAt(i);
                }
            }
            removeCertainCheckmarkGroups();
        }

        /// <summary>
        /// Same backward walk for checkmark sets. Under VerifyUncertain a certain group is set to
        /// Confirmed and then removed; VerifyNever clears its groups without changing their state.
        /// Sets left empty are removed.
        /// </summary>
        private void removeCertainCheckmarkGroups()
        {
            for (int i = _checkmarkSets.Count - 1; i >= 0; i--)
            {
                CheckmarkGroupSet checkmarkSet = _checkmarkSets[i];
                List<CheckmarkGroupObject> checkmarkGroups = checkmarkSet.CheckmarkGroups;
                switch (checkmarkSet.VerificationMode)
                {
                    case FieldVerificationMode.VerifyNever:
                        checkmarkGroups.Clear();
                        break;

                    case FieldVerificationMode.VerifyUncertain:
                        for (int j = checkmarkGroups.Count - 1; j >= 0; j--)
                        {
                            if (!isCheckmarkGroupUncertain(checkmarkGroups[j]))
                            {
                                checkmarkGroups[j].State = VerificationObjectState.Confirmed;
                                checkmarkGroups.RemoveAt(j);
                            }
                        }
                        break;

                    case FieldVerificationMode.VerifyAlways:
                        break;

                    default:
                        Assertions.ArgumentValid(false);
                        break;
                }
                if (checkmarkGroups.Count == 0)
                {
                    _checkmarkSets.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A group needs checking if it has errors, any checkmark is unverified, or the checked
        /// count is outside MinSelectedCount to MaxSelectedCount inclusive. For example, with both
        /// limits at 1, two checked verified boxes make it uncertain, while one makes it certain.
        /// </summary>
        private bool isCheckmarkGroupUncertain(CheckmarkGroupObject checkmarkGroup)
        {
            if (checkmarkGroup.HasErrors)
            {
                return true;
            }
            int checkmarkCount = 0;
            foreach (CheckmarkObject checkmark in checkmarkGroup.Checkmarks)
            {
                if (!checkmark.IsVerified)
                {
                    return true;
                }
                if (checkmark.IsChecked)
                {
                    checkmarkCount++;
                }
            }
            return checkmarkCount < checkmarkGroup.MinSelectedCount || checkmarkCount > checkmarkGroup.MaxSelectedCount;
        }

        #endregion

        #region Save and load to IsolatedStorage methods and properties

        /// <summary>
        /// Counts characters of the XML text, not bytes; with no XML loaded, the operation
        /// assertion fails first.
        /// </summary>
        public int XmlSize
        {
            get
            {
                if (_verificationXmlProcessor.VerificationXml == null)
                {
                    Assertions.OperationValid(false);
                }

                return _verificationXmlProcessor.VerificationXml.ToString().Length;
            }
        }

        /// <summary>
        /// The identity file is written first; the sets are then written into the XML before it is
        /// saved, so the stored copy includes changes not yet sent.
        /// </summary>
        public void SaveXmlToIsolatedStorage(IsolatedStorageFile isolatedStorage)
        {
            saveTaskDataFile(isolatedStorage);
            _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
            saveXmlFile(isolatedStorage);
        }

        /// <summary>
        /// Writes six lines in the same order that checkTaskDataFile reads them, replacing any
        /// earlier file.
        /// </summary>
        private void saveTaskDataFile(IsolatedStorageFile isolatedStorage)
        {
            if (isolatedStorage.FileExists(TaskDataFile))
            {
                isolatedStorage.DeleteFile(TaskDataFile);
            }            
            using (IsolatedStorageFileStream stream = isolatedStorage.CreateFile(TaskDataFile))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(_taskInformation.TaskId);
                    writer.WriteLine(_taskInformation.UserLoginWithoutDomain);
                    writer.WriteLine(_taskInformation.ProjectGuid);
                    writer.WriteLine(_taskInformation.ProjectId);
                    writer.WriteLine(_taskInformation.ProjectName);
                    writer.WriteLine(_taskInformation.BatchId);
                }
            }
        }

        private void saveXmlFile(IsolatedStorageFile isolatedStorage)
        {
            if (isolatedStorage.FileExists(XmlFile))
            {
                isolatedStorage.DeleteFile(XmlFile);            
            }
            using (IsolatedStorageFileStream stream = isolatedStorage.CreateFile(XmlFile))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    _verificationXmlProcessor.VerificationXml.Save(writer);
                }                
            }
        }

        /// <summary>
        /// Returns null when the identity file is missing or belongs to another task, when the XML
        /// file is missing, or on any storage or parse error; the caller then uses the server's
        /// document.
        /// </summary>
        private XDocument tryLoadXmlFromIsolatedStorage()
        {
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (checkTaskDataFile(isolatedStorage))
                    {
                        return loadXmlFile(isolatedStorage);
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops reading at the first mismatch; a missing line reads as null
        /// and fails against any non-null value. Numeric fields are compared through ToString,
        /// matching how WriteLine wrote them.
        /// </summary>
        private bool checkTaskDataFile(IsolatedStorageFile isolatedStorage)
        {
            if (!isolatedStorage.FileExists(TaskDataFile))
            {
                return false;
            }
            using (IsolatedStorageFileStream stream = isolatedStorage.OpenFile(TaskDataFile, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadLine() == _taskInformation.TaskId.ToString() &&
                            reader.ReadLine() == _taskInformation.UserLoginWithoutDomain &&
                            reader.ReadLine() == _taskInformation.ProjectGuid &&
                            reader.ReadLine() == _taskInformation.ProjectId.ToString() &&
                            reader.ReadLine() == _taskInformation.ProjectName &&
                            reader.ReadLine() == _taskInformation.BatchId.ToString();
                }
            }
        }

        private XDocument loadXmlFile(IsolatedStorageFile isolatedStorage)
        {
            if( !isolatedStorage.FileExists( XmlFile ) )
            {
                return null;
            }
            using( IsolatedStorageFileStream stream = isolatedStorage.OpenFile( XmlFile, FileMode.Open, FileAccess.Read ) )
            {
                using( StreamReader reader = new StreamReader( stream ) )
                {
                    return XDocument.Load( reader );
                }
            }
        }

        #endregion

        /// <summary>
        /// Any storage error is swallowed, so the cancel request that follows is still sent.
        /// </summary>
        private void clearIsolatedStorage()
        {
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(TaskDataFile))
                    {
                        isolatedStorage.DeleteFile(TaskDataFile);
                    }
                    if (isolatedStorage.FileExists(XmlFile))
                    {
                        isolatedStorage.DeleteFile(XmlFile);
                    }
                }
            }
            catch (Exception)
            {
            }            
        }

        /// <summary>
        /// Like FinishVerification, except that the documents are marked invalid in the XML before
        /// upload; after saving, it also posts statistics and closes the task.
        /// </summary>
        public void Discard()
        {
            App.ShowWaitWindow(StringRes.WaitSaveChanges);
            _shouldConfirmExit = false;

            _verificationXmlProcessor.SaveChangesToXml(_groupSets, _checkmarkSets, _contextSets);
            _verificationXmlProcessor.MarkTaskDocumentsAsInvalid();
            SaveXmlRequest request = new SaveXmlRequest(_verificationXmlProcessor.VerificationXml);
            request.ConnectionLost += connectionToServerLost;
            request.XmlSaved += xmlSavedBeforeDiscard;
            request.DoRequest();
        }

        private void xmlSavedBeforeDiscard(object sender, EventArgs e)
        {
            App.CurrentDispatcher.BeginInvoke(
                delegate
                    {
                        saveStatisticsAndCloseTask();
                    });
        }
    }
}
