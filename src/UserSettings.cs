using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Browser;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// The operator's settings. A change is written to isolated storage and sent to the server
	/// with SaveUserSettings; both hold the same XML.
	/// </summary>
	public class UserSettings
	{
		private const string RootNode = "UserSettings";

		private bool _isInsertCursorInFieldEditor = true;
		private bool _isMultipleSelectionForCheckmarks;
		private bool _isServerSaveUnderWay;
		private bool _isServerSaveWaiting;
		private int _pageImageZoomPercentage = 100;
		private bool _selectFirstUncertainCharacter;
		private bool _selectWholeFieldText;
		private bool _shouldSaveSelectionModeForCheckmarks;
		private bool _showPageImagePane = true;
		private bool _showTaskCommentPane = true;
		private bool _showTaskInformationPane = true;

		#region Public methods and properties

		/// <summary>
		/// When isolated storage holds no readable settings, the defaults are returned and the
		/// server's copy is asked for; its answer is applied and stored when it comes.
		/// </summary>
		public static UserSettings LoadFromIsolatedStorage()
		{
			UserSettings settings = new UserSettings();
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					if( isolatedStorage.FileExists( NonLocalizedStrings.UserSettingsFileName ) ) {
						using( IsolatedStorageFileStream fileStream = isolatedStorage.OpenFile( NonLocalizedStrings.UserSettingsFileName, FileMode.Open, FileAccess.Read ) ) {
							using( StreamReader reader = new StreamReader( fileStream ) )
								settings.fromXml( XDocument.Load( reader ) );
						}
						return settings;
					}
				}
			}
			catch {
				settings = new UserSettings();
			}

			ServerActionRequest request = new ServerActionRequest( ServerAction.LoadUserSettings, string.Empty );
			request.ServerActionCompleted += settings.serverSettingsLoaded;
			request.DoAction();
			return settings;
		}

		public bool IsInsertCursorInFieldEditor
		{
			get { return _isInsertCursorInFieldEditor; }
			set { change( ref _isInsertCursorInFieldEditor, value ); }
		}

		public bool IsMultipleSelectionForCheckmarks
		{
			get { return _isMultipleSelectionForCheckmarks; }
			set { change( ref _isMultipleSelectionForCheckmarks, value ); }
		}

		/// <summary>
		/// One of the zoom combo box tags: 25, 50, 75, 100, 150 or 200.
		/// </summary>
		public int PageImageZoomPercentage
		{
			get { return _pageImageZoomPercentage; }
			set { change( ref _pageImageZoomPercentage, value ); }
		}

		public bool SelectFirstUncertainCharacter
		{
			get { return _selectFirstUncertainCharacter; }
			set { change( ref _selectFirstUncertainCharacter, value ); }
		}

		public bool SelectWholeFieldText
		{
			get { return _selectWholeFieldText; }
			set { change( ref _selectWholeFieldText, value ); }
		}

		public bool ShouldSaveSelectionModeForCheckmarks
		{
			get { return _shouldSaveSelectionModeForCheckmarks; }
			set { change( ref _shouldSaveSelectionModeForCheckmarks, value ); }
		}

		public bool ShowPageImagePane
		{
			get { return _showPageImagePane; }
			set { change( ref _showPageImagePane, value ); }
		}

		public bool ShowTaskCommentPane
		{
			get { return _showTaskCommentPane; }
			set { change( ref _showTaskCommentPane, value ); }
		}

		public bool ShowTaskInformationPane
		{
			get { return _showTaskInformationPane; }
			set { change( ref _showTaskInformationPane, value ); }
		}
		#endregion

		/// <summary>
		/// Setting the value a property already has stores and sends nothing.
		/// </summary>
		private void change<T>( ref T field, T value )
		{
			if( field.Equals( value ) )
				return;
			field = value;
			saveToIsolatedStorage();
			saveToServer();
		}

		/// <summary>
		/// One SaveUserSettings is under way at a time, so the server keeps the settings last set:
		/// a change meanwhile is sent, as the settings are then, once it has completed.
		/// </summary>
		private void saveToServer()
		{
			if( _isServerSaveUnderWay ) {
				_isServerSaveWaiting = true;
				return;
			}
			_isServerSaveUnderWay = true;
			ServerActionRequest request = new ServerActionRequest( ServerAction.SaveUserSettings,
				HttpUtility.UrlEncode( toXml().ToString( SaveOptions.DisableFormatting ) ) );
			request.ServerActionCompleted += serverSettingsSaved;
			request.DoAction();
		}

		private void serverSettingsSaved( object sender, ServerActionCompletedEventArgs e )
		{
			_isServerSaveUnderWay = false;
			if( _isServerSaveWaiting ) {
				_isServerSaveWaiting = false;
				saveToServer();
			}
		}

		/// <summary>
		/// An error or an answer that is not settings XML (the server has none) changes nothing.
		/// </summary>
		private void serverSettingsLoaded( object sender, ServerActionCompletedEventArgs e )
		{
			if( e.Error != null )
				return;
			try {
				fromXml( XDocument.Parse( e.Result ) );
			}
			catch {
				return;
			}
			saveToIsolatedStorage();
		}

		#region XML saving and loading

		private XDocument toXml()
		{
			return new XDocument( new XElement( RootNode,
				new XElement( "IsInsertCursorInFieldEditor", _isInsertCursorInFieldEditor ),
				new XElement( "IsMultipleSelectionForCheckmarks", _isMultipleSelectionForCheckmarks ),
				new XElement( "PageImageZoomPercentage", _pageImageZoomPercentage ),
				new XElement( "SelectFirstUncertainCharacter", _selectFirstUncertainCharacter ),
				new XElement( "SelectWholeFieldText", _selectWholeFieldText ),
				new XElement( "ShouldSaveSelectionModeForCheckmarks", _shouldSaveSelectionModeForCheckmarks ),
				new XElement( "ShowPageImagePane", _showPageImagePane ),
				new XElement( "ShowTaskCommentPane", _showTaskCommentPane ),
				new XElement( "ShowTaskInformationPane", _showTaskInformationPane ) ) );
		}

		/// <summary>
		/// A missing element keeps the current value; a value that does not parse throws.
		/// </summary>
		private void fromXml( XDocument settingsXml )
		{
			XElement root = settingsXml.Root;
			Assertions.ArgumentValid( root.Name == RootNode );
			_isInsertCursorInFieldEditor = (bool?)root.Element( "IsInsertCursorInFieldEditor" ) ?? _isInsertCursorInFieldEditor;
			_isMultipleSelectionForCheckmarks = (bool?)root.Element( "IsMultipleSelectionForCheckmarks" ) ?? _isMultipleSelectionForCheckmarks;
			_pageImageZoomPercentage = (int?)root.Element( "PageImageZoomPercentage" ) ?? _pageImageZoomPercentage;
			_selectFirstUncertainCharacter = (bool?)root.Element( "SelectFirstUncertainCharacter" ) ?? _selectFirstUncertainCharacter;
			_selectWholeFieldText = (bool?)root.Element( "SelectWholeFieldText" ) ?? _selectWholeFieldText;
			_shouldSaveSelectionModeForCheckmarks = (bool?)root.Element( "ShouldSaveSelectionModeForCheckmarks" ) ?? _shouldSaveSelectionModeForCheckmarks;
			_showPageImagePane = (bool?)root.Element( "ShowPageImagePane" ) ?? _showPageImagePane;
			_showTaskCommentPane = (bool?)root.Element( "ShowTaskCommentPane" ) ?? _showTaskCommentPane;
			_showTaskInformationPane = (bool?)root.Element( "ShowTaskInformationPane" ) ?? _showTaskInformationPane;
		}

		/// <summary>
		/// Storage failures are ignored; the settings stay in memory for this run.
		/// </summary>
		private void saveToIsolatedStorage()
		{
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					using( IsolatedStorageFileStream fileStream = isolatedStorage.CreateFile( NonLocalizedStrings.UserSettingsFileName ) ) {
						using( StreamWriter writer = new StreamWriter( fileStream ) )
							toXml().Save( writer );
					}
				}
			}
			catch {
			}
		}
		#endregion
	}
}
