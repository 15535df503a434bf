/*
 * Gets a document template by id and version, first from an XML copy in isolated storage and
 * otherwise from the file service, parses it into Template and raises TemplateLoaded. Both paths
 * meet in templateXmlLoaded, which stores the XML locally, builds the template and signals
 * completion with the error, or with null on success. Cached copies sit in one directory per
 * database identifier, and copies for other databases are deleted when the current database's
 * directory is first created.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class DocumentTemplateLoader
	{
		private int _templateId;
		private int _templateVersion;

		/// <summary>
		/// Null until templateXmlLoaded parses successfully; read it only after TemplateLoaded
		/// reports no error.
		/// </summary>
		private DocumentTemplate _template;

		#region Constructor, public methods and properties

		public DocumentTemplateLoader( int templateId, int templateVersion )
		{
			this._templateId = templateId;
			this._templateVersion = templateVersion;
		}

		public void Load()
		{
			try {
				XDocument loadedTemplateXml = loadTemplateXmlFromIsolatedStorage();
				if( loadedTemplateXml != null )
					templateXmlLoaded( null, new XmlFileLoadedEventArgs( loadedTemplateXml, null ) );
				else {
					FileServiceRequestArguments loadFileArguments = FileServiceRequestArguments.CreateForLoadTemplate( new Uri(
						App.CurrentTask.TaskInformation.ApplicationServerUrl ), App.CurrentTask.TaskInformation.SessionId,
						App.CurrentTask.TaskInformation.ProjectId, App.CurrentTask.TaskInformation.BatchId, _templateId, _templateVersion );
					FileServiceRequest loadTemplateXmlRequest = new FileServiceRequest( loadFileArguments );
					loadTemplateXmlRequest.TemplateLoaded += new EventHandler<XmlFileLoadedEventArgs>( templateXmlLoaded );
					loadTemplateXmlRequest.DoRequest();
				}
			}
			catch( Exception exception ) {
				// Errors from building the request or from the direct handler call are reported
				// through the event instead of being thrown.
				raiseTemplateLoaded( exception );
			}
		}

		public event EventHandler<RequestCompletedEventArgs> TemplateLoaded;

		public DocumentTemplate Template
		{
			get { return _template; }
		}
		#endregion

		private void raiseTemplateLoaded( Exception error )
		{
			if( TemplateLoaded != null )
				TemplateLoaded( this, new RequestCompletedEventArgs( error ) );
		}

		#region XML saving and loading

		private XDocument loadTemplateXmlFromIsolatedStorage()
		{
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					// The path is the template directory, then the database identifier, then a
					// name formed from project id, template id and version.
					string templateFilePath = combinePath( NonLocalizedStrings.TemplateDirectory, App.DatabaseGuid,
						string.Format( NonLocalizedStrings.TemplateNameFormat, App.CurrentTask.TaskInformation.ProjectId,
						_templateId, _templateVersion ) );
					if( !isolatedStorage.FileExists( templateFilePath ) )
						return null;

					using( IsolatedStorageFileStream fileStream = isolatedStorage.OpenFile( templateFilePath, FileMode.Open, FileAccess.Read ) ) {
						using( StreamReader reader = new StreamReader( fileStream ) )
							return XDocument.Load( reader );
					}
				}
			}
			catch {
				// Any failure to read or parse the cached file counts as a cache miss, and the
				// template is then fetched from the service.
				return null;
			}
		}

		private string combinePath( string part1, string part2 )
		{
			return string.Format( NonLocalizedStrings.Path2Format, part1, part2 );
		}

		private string combinePath( string part1, string part2, string part3 )
		{
			return string.Format( NonLocalizedStrings.Path3Format, part1, part2, part3 );
		}

		private void templateXmlLoaded( object sender, XmlFileLoadedEventArgs e )
		{
			if( !e.IsSuccessful ) {
				raiseTemplateLoaded( e.Error );
				return;
			}

			try {
				// Saving comes before parsing, so a downloaded file is stored even if parsing then
				// fails; storage errors are swallowed inside the save and do not stop loading.
				saveTemplateXmlToIsolatedStorage( e.FileXml );

				TemplateXmlParser xmlParser = new TemplateXmlParser( e.FileXml );
				_template = new DocumentTemplate( _templateId, _templateVersion, xmlParser.GetTemplateName(),
					xmlParser.CreateTemplateSections() );
			}
			catch( Exception exception ) {
				raiseTemplateLoaded( exception );
				return;
			}
			// Raised outside the try, so an exception thrown by a subscriber is not reported as a
			// second, failed completion.
			raiseTemplateLoaded( null );
		}

		private void saveTemplateXmlToIsolatedStorage( XDocument templateXml )
		{
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					createRootTemplateDirectory( isolatedStorage );

					deleteUnnecessaryTemplates( isolatedStorage );

					createTemplateXmlFile( isolatedStorage, templateXml );
				}
			}
			catch {
			}
		}

		private void createRootTemplateDirectory( IsolatedStorageFile isolatedStorage )
		{
			if( !isolatedStorage.DirectoryExists( NonLocalizedStrings.TemplateDirectory ) )
				isolatedStorage.CreateDirectory( NonLocalizedStrings.TemplateDirectory );
		}

		private void deleteUnnecessaryTemplates( IsolatedStorageFile isolatedStorage )
		{
			string currentDatabaseDirectory = combinePath( NonLocalizedStrings.TemplateDirectory, App.DatabaseGuid );
			// Only when the current database has no directory yet are all database directories and
			// their files removed, before the current one is created.
			if( !isolatedStorage.DirectoryExists( currentDatabaseDirectory ) ) {
				string[] databaseDirectories = isolatedStorage.GetDirectoryNames( combinePath( NonLocalizedStrings.TemplateDirectory, "*" ) );
				foreach( string databaseDirectory in databaseDirectories ) {
					string databaseDirectoryPath = combinePath( NonLocalizedStrings.TemplateDirectory, databaseDirectory );
					string[] templateFiles = isolatedStorage.GetFileNames( combinePath( databaseDirectoryPath, "*" ) );
					foreach( string templateFile in templateFiles ) {
						string templateFilePath = combinePath( databaseDirectoryPath, templateFile );
						isolatedStorage.DeleteFile( templateFilePath );
					}

					isolatedStorage.DeleteDirectory( databaseDirectoryPath );
				}

				isolatedStorage.CreateDirectory( currentDatabaseDirectory );
			}
		}

		private void createTemplateXmlFile( IsolatedStorageFile isolatedStorage, XDocument templateXml )
		{
			string templateFilePath = combinePath( NonLocalizedStrings.TemplateDirectory, App.DatabaseGuid,
				string.Format( NonLocalizedStrings.TemplateNameFormat, App.CurrentTask.TaskInformation.ProjectId,
				_templateId, _templateVersion ) );
			// An existing file is left as it is, so a template that came from the cache is not
			// written again.
			if( !isolatedStorage.FileExists( templateFilePath ) ) {
				using( IsolatedStorageFileStream fileStream = isolatedStorage.CreateFile( templateFilePath ) ) {
					using( StreamWriter writer = new StreamWriter( fileStream ) )
						templateXml.Save( writer );
				}
			}
		}
		#endregion
	}
}
