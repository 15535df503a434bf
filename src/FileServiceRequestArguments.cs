/*
 * Holds the parameters of one file-service request as a read-only object. Instances come only from
 * the static Create methods, each of which fixes the request type, content type, object type code
 * and stream name and passes everything to the private constructor. SaveDocument and
 * SendToRuleCheck carry an XML document and a multipart content type built from their request id.
 * The load and receive requests use the default content type and no XML. Every request id comes
 * from generateRequestId at creation time.
 */
using System;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.ServerRequests;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class FileServiceRequestArguments
	{
		/// <summary>
		/// Codes passed as ObjectType; rule-check requests use the task code with version
		/// FirstVersion.
		/// </summary>
		private const int DocumentObjectType = 0;
		private const int PageImageObjectType = 1;
		private const int TemplateObjectType = 2;
		private const int TaskObjectType = 8;
		private const int FirstVersion = 1;

	// Private fields ---------------------------------------------------------

		private Uri _fileServiceUri;
		private int _sessionId;
		private int _projectId;
		private int _batchId;
		private FileServiceRequestType _type;
		private string _contentType;
		private int _objectType;
		private string _streamName;
		private int _objectId;
		private int _objectVersion;
		private bool _isColorPageImage;

		/// <summary>
		/// Null except for SaveDocument and SendToRuleCheck requests.
		/// </summary>
		private XDocument _documentXml;
		/// <summary>
		/// Creation time in ticks, taken from generateRequestId.
		/// </summary>
		private long _requestId;
		 
	// Properties -------------------------------------------------------------

		public Uri FileServiceUri
		{
			get { return _fileServiceUri; }
		}

		public int SessionId
		{
			get { return _sessionId; }
		}

		public int ProjectId
		{
			get { return _projectId; }
		}

		public int BatchId
		{
			get { return _batchId; }
		}

		public FileServiceRequestType Type
		{
			get { return _type; }
		}

		public string ContentType
		{
			get { return _contentType; }
		}

		public int ObjectType
		{
			get { return _objectType; }
		}

		public string StreamName
		{
			get { return _streamName; }
		}

		public int ObjectId
		{
			get { return _objectId; }
		}

		public int ObjectVersion
		{
			get { return _objectVersion; }
		}

		public bool IsColorPageImage
		{
			get { return _isColorPageImage; }
		}

		public XDocument DocumentXml
		{
			get{ return _documentXml; }
		}

		public long RequestId
		{
			get { return _requestId; }
		}

	// Public methods -------------------------------------------------------------------------------------------------
		
		public static FileServiceRequestArguments CreateForLoadDocument(
			Uri fileServiceUri, int sessionId, int projectId, int batchId, int documentId, int documentVersion
			)
		{
			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId, 
				batchId,
				FileServiceRequestType.LoadDocument,
				RequestStrings.DefaultContentType,
				DocumentObjectType,
				RequestStrings.DocumentStreamName,
				documentId,
				documentVersion,
				false,
				null,
				generateRequestId()
				);
		}

		public static FileServiceRequestArguments CreateForSaveDocument(
			Uri fileServiceUri, int sessionId, int projectId, int batchId, int documentId, int documentVersion, XDocument documentXml
			)
		{
			// The id is generated once before construction because it appears both in the
			// multipart content type and as RequestId.
			long requestId = generateRequestId();

			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId,
				batchId,
				FileServiceRequestType.SaveDocument,
				string.Format(RequestStrings.MultipartContentTypeFormat, requestId),
				DocumentObjectType,
				RequestStrings.DocumentStreamName,
				documentId,
				documentVersion,
				false,
				documentXml,
				requestId
				);
		}

		public static FileServiceRequestArguments CreateForSendToRuleCheck(
			Uri fileServiceUri, int sessionId, int projectId, int batchId, int taskId, XDocument documentXml
			)
		{
			// Pairs the id and the content type as in CreateForSaveDocument; the object is the
			// task, at version FirstVersion.
			long requestId = generateRequestId();

			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId,
				batchId,
				FileServiceRequestType.SendToRuleCheck,
				string.Format(RequestStrings.MultipartContentTypeFormat, requestId),
				TaskObjectType,
				RequestStrings.RuleCheckStreamName,
				taskId,
				FirstVersion,
				false,
				documentXml,
				requestId
				);
		}

		public static FileServiceRequestArguments CreateForReceiveFromRuleCheck(
			Uri fileServiceUri, int sessionId, int projectId, int batchId, int taskId
			)
		{
			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId,
				batchId,
				FileServiceRequestType.ReceiveFromRuleCheck,
				RequestStrings.DefaultContentType,
				TaskObjectType,
				RequestStrings.RuleCheckStreamName,
				taskId,
				FirstVersion,
				false,
				null,
				generateRequestId()
				);
		}

		public static FileServiceRequestArguments CreateForLoadPageImage(
			Uri fileServiceUri, 
			int sessionId, 
			int projectId, 
			int batchId, 
			int pageId, 
			int pageVersion, 
			bool isColorPageImage)
		{
			// The colour flag picks the stream name and is also stored as IsColorPageImage.
			string streamName = isColorPageImage ? RequestStrings.ColorPageImageStreamName : RequestStrings.BlackWhitePageImageStreamName;

			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId, 
				batchId,
				FileServiceRequestType.LoadPageImage,
				RequestStrings.DefaultContentType,
				PageImageObjectType,
				streamName,
				pageId,
				pageVersion,
				isColorPageImage,
				null,
				generateRequestId()
				);
		}

		public static FileServiceRequestArguments CreateForLoadTemplate(
			Uri fileServiceUri, 
			int sessionId, 
			int projectId, 
			int batchId, 
			int templateId, 
			int templateVersion)
		{
			return new FileServiceRequestArguments(
				fileServiceUri, 
				sessionId, 
				projectId, 
				batchId,
				FileServiceRequestType.LoadTemplate,
				RequestStrings.DefaultContentType,
				TemplateObjectType,
				RequestStrings.TemplateStreamName,
				templateId,
				templateVersion,
				false,
				null,
				generateRequestId()
				);
		}

	// Private methods -----------------------------------------------------------

		private FileServiceRequestArguments(
			Uri fileServiceUri,
			int sessionId,
			int projectId,
			int batchId,
			FileServiceRequestType type,
			string contentType,
			int objectType,
			string streamName,
			int objectId,
			int objectVersion,
			bool isColorPageImage,
			XDocument documentXml,
			long requestId
			)
		{
			_fileServiceUri = fileServiceUri;
			_sessionId = sessionId;
			_projectId = projectId;
			_batchId = batchId;
			_type = type;
			_contentType = contentType;
			_objectType = objectType;
			_streamName = streamName;
			_objectId = objectId;
			_objectVersion = objectVersion;
			_isColorPageImage = isColorPageImage;
			_documentXml = documentXml;
			_requestId = requestId;
		}

		/// <summary>
		/// DateTime.Now.Ticks counts local time in 100-nanosecond units, so the id grows with
		/// creation time.
		/// </summary>
		private static long generateRequestId()
		{
			return DateTime.Now.Ticks;
		}		
	}
}
