/*
 * Each class is one client request paired with the decoding of its reply. The constructor builds a
 * Packet tagged with a ClientOpCode and writes the request fields in order. PacketToRX then reads
 * a status byte as ServerError, and on success reads the reply fields in a fixed order to build
 * the result type. Every read must follow the order the server writes in, because a misplaced read
 * shifts every later field. The AllowInState attributes list the connection states in which each
 * message may be used. Only INIT_2 is marked for TcpConnected, while the login and registration
 * messages are marked for DATABASE_SELECTED.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Enums;
using Converter = System.Converter<IxvoNo.API.Types.DocumentShort, IxvoNo.DTS.ClientInfo.Document>;
using IxvoNo.Common;
using static IxvoNo.DTS.Inbox;

namespace IxvoNo.API.Messages
{
	/// <summary>
	/// Fetches a client record by id and is allowed only after authorisation; the reply's document
	/// list arrives as DocumentShort entries.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_CLIENT_2 :	BaseMessage<ClientInfo>
	{
		public GET_CLIENT_2 (Guid clientId) {
			request = new Packet (ClientOpCode.GET_CLIENT_2, Packet.GUID_SIZE)
				.WriteGuid (clientId);
		}
		
		/// <summary>
		/// On any non-success status the response is default(ClientInfo) and no more bytes are
		/// read. On success the fields are read as id, name, contact name, contact info, logo id,
		/// then the document array.
		/// </summary>
		protected override void PacketToRX (Packet packet, out ClientInfo response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(ClientInfo);
				return;
			}
				
			var clientId = (GuidSerializable)packet.ReadGuid();
			var name = packet.ReadText();
			var contactName = packet.ReadText();
			var contactInfo = packet.ReadText();
			var logoId = (GuidSerializable)packet.ReadGuid();
			var docs = new List<DocumentShort>(packet.ReadArray<DocumentShort>()).ConvertAll(
				new Converter ((DocumentShort x) => { return x.ToDocument(); })
			);
			response = new ClientInfo(
				clientId, name, contactName, contactInfo, logoId, docs
				);
		}
	}

	/// <summary>
	/// Fetches document metadata by id and is allowed both after a database is selected and after
	/// authorisation.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_DOCUMENT_2 : BaseMessage<DocumentInfo_OLD>
	{
		public GET_DOCUMENT_2 (Guid documentId)
		{
			request = new Packet (ClientOpCode.GET_DOCUMENT_2, Packet.GUID_SIZE)
				.WriteGuid (documentId);
		}
		
		protected override void PacketToRX(Packet packet, out DocumentInfo_OLD response, out ServerError error)
		{
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(DocumentInfo_OLD);
				return;
			}

			// The wire order is id, name, language GUID array, three booleans, then a nullable
			// share key; reading a boolean out of place would misread the share key.
			var id = packet.ReadGuid();
			var name = packet.ReadText();
			var language_ids = packet.ReadGuidArray();
			var isPublic = packet.ReadBoolean();
			var useVoiceProfilesSet = packet.ReadBoolean();
			var useAudioLoudnessSet = packet.ReadBoolean();
			var shareKey = packet.ReadGuidNullable();

			// ConvertArray turns the raw Guid array into GuidSerializable values so the list
			// matches the DocumentInfo_OLD constructor's parameter type.
			var language_ids_serialised = new List<GuidSerializable> (GuidSerializable.ConvertArray (language_ids));

			response = new DocumentInfo_OLD (
				(GuidSerializable)id,
				name,
				language_ids_serialised,
				isPublic,
				useVoiceProfilesSet,
				useAudioLoudnessSet,
				shareKey);
		}
	}

	/// <summary>
	/// Requests one revision by its id and parses the revision body from JSON.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_DOCUMENT_REVISION : BaseMessage<DocumentRevisionInfo>
	{
		public GET_DOCUMENT_REVISION(Guid revisionId)
		{
			request = new Packet(ClientOpCode.GET_DOCUMENT_REVISION, Packet.GUID_SIZE)
				.WriteGuid (revisionId);
		}

		protected override void PacketToRX(
			Packet packet,
			out DocumentRevisionInfo response,
			out ServerError error)
		{
			error = (ServerError)packet.ReadByte ();
			if (error != ServerError.SUCCESS) {
				response = default(DocumentRevisionInfo);
				return;
			}
			// The reply carries the document id and author id, followed by JSON text.
			// DocumentRevisionSerializator.ToRevisionData parses that text, the counterpart of the
			// ToJson call that POST_DOCUMENT_BYTES makes when uploading.
			var documentId = (GuidSerializable)packet.ReadGuid ();
			var authorId = (GuidSerializable)packet.ReadGuid ();
			string jsonData = packet.ReadText ();
			var revisionData = DocumentRevisionSerializator.ToRevisionData (jsonData);
			// The last constructor argument is false for every revision fetched through this
			// message.
			response = new DocumentRevisionInfo (
				documentId,
				authorId,
				revisionData,
				false
				);
		}
	}

	/// <summary>
	/// Looks a revision up by share key, using the GET_DOCUMENT_BY_SHARE_KEY opcode, and is allowed
	/// only after authorisation.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_DOCUMENT_REVISION_BY_SHARE_KEY : BaseMessage<DTS.RevisionInfo>
	{
		public GET_DOCUMENT_REVISION_BY_SHARE_KEY (Guid shareKey)
		{
			request = new Packet (ClientOpCode.GET_DOCUMENT_BY_SHARE_KEY, Packet.GUID_SIZE)
				.WriteGuid (shareKey);
		}

		protected override void PacketToRX(
			Packet packet,
			out DTS.RevisionInfo response,
			out ServerError error)
		{
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(DTS.RevisionInfo);
				return;
			}

			var documentId = (GuidSerializable)packet.ReadGuid();
			var authorId = (GuidSerializable)packet.ReadGuid();
			// Unlike GET_DOCUMENT_REVISION, the JSON text is passed to DTS.RevisionInfo unparsed.
			var jsonData = packet.ReadText ();
			response = new DTS.RevisionInfo (
				documentId,
				authorId,
				jsonData
			);
		}
	}

	/// <summary>
	/// Requests a file by a single text field holding both its path and its name.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_FILE : BaseMessage<FileWrapper>
	{
		public GET_FILE (string filePathAndName) {
			request = new Packet (ClientOpCode.GET_FILE, 16)
				.WriteText (filePathAndName);
		}
		
		protected override void PacketToRX(Packet packet, out FileWrapper response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = null;
				return;
			}

			// The reply echoes a path, followed by the byte body, and FileWrapper.FromFullPath
			// builds the result from both. On failure the response is null.
			string filepath = packet.ReadText ();
			byte[] body = packet.ReadBytes ();
			response = FileWrapper.FromFullPath (filepath, body);
		}
	}

	/// <summary>
	/// Downloads the stored bytes and details of one image by id.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_IMAGE_BYTES : BaseMessage<Image>
	{
		public GET_IMAGE_BYTES (Guid imageId) {
			request = new Packet (ClientOpCode.GET_IMAGE_BYTES, Packet.GUID_SIZE)
				.WriteGuid (imageId);
		}
		
		protected override void PacketToRX(Packet packet, out Image response, out ServerError error)  {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS ) {
				response = default(Image);
				return;
			}

			// The fields are read as id, file name, description and raw data, the same order in
			// which POST_IMAGE_BYTES writes them.
			Guid id = packet.ReadGuid ();
			string file_name = packet.ReadText ();
			string description = packet.ReadText ();
			byte[] data = packet.ReadBytes ();
			response = Image.Create (id, file_name, description, data);
		}
	}
	
	/// <summary>
	/// Asks for the available language pack identifiers; the request has no payload after the
	/// opcode.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_LANGUAGE_PACKS : BaseMessage<string[]>
	{
		public GET_LANGUAGE_PACKS () {
			request = new Packet(ClientOpCode.GET_LANGUAGE_PACKS, 0);
		}

		protected override void PacketToRX(Packet packet, out string[] response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS ) {
				response = null;
				return;
			}

			// On success the remaining reply is one text array. On failure the caller receives
			// null, so the error must be checked before the array is used.
			response = packet.ReadTextArray ();
		}
	}
	
	/// <summary>
	/// Fetches one inbox message by id and is allowed only after authorisation.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_MESSAGE : BaseMessage<IxvoNo.DTS.Inbox.Message>
	{
		public GET_MESSAGE (Guid messageId) {
			request = new Packet(ClientOpCode.GET_MESSAGE, Packet.GUID_SIZE)
				.WriteGuid(messageId);
		}

		protected override void PacketToRX(Packet packet, out IxvoNo.DTS.Inbox.Message response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS ) {
				response = default(IxvoNo.DTS.Inbox.Message);
				return;
			}

			var id = packet.ReadGuid ();
			var senderId = packet.ReadGuid ();
			var text = packet.ReadText ();

			// The id and sender id are cast to GuidSerializable and set through an object
			// initializer together with the text.
			response = new IxvoNo.DTS.Inbox.Message {
				id = (GuidSerializable)id,
				senderId = (GuidSerializable)senderId,
				text = text
			};
		}
	}
	
	/// <summary>
	/// Returns only message ids; the text of each message has to be fetched separately, for example
	/// with GET_MESSAGE.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_MESSAGES_LIST : BaseMessage<Guid[]>
	{
		public GET_MESSAGES_LIST() {
			request = new Packet (ClientOpCode.GET_MESSAGES_LIST, 0);
		}

		protected override void PacketToRX(Packet packet, out Guid[] response, out ServerError error) {
			error = (ServerError)packet.ReadByte ();
			if (error != ServerError.SUCCESS) {
				response = null;
				return;
			}

			response = packet.ReadGuidArray();
		}
	}
	
	/// <summary>
	/// The teamScope flag defaults to false and is written as one boolean. The reply is a
	/// DocumentShort array, converted as in GET_CLIENT_2.
	/// </summary>
	[AllowInState (ConnectionState.AUTHORISED)]
	public class GET_MY_DOCUMENTS : BaseMessage<List<ClientInfo.Document>>
	{
		public GET_MY_DOCUMENTS (bool teamScope = false)
		{
			request = new Packet(ClientOpCode.GET_MY_DOCUMENTS, Packet.BOOLEAN_SIZE)
				.WriteBoolean (teamScope);
		}

		protected override void PacketToRX (
			Packet packet,
			out List<ClientInfo.Document> response,
			out ServerError error)
		{
			// Failure yields null, while success with zero documents yields an empty list, so the
			// two cases stay distinguishable.
			error = (ServerError)packet.ReadByte ();
			if (error != ServerError.SUCCESS) {
				response = null;
				return;
			}
			
			var docs = packet.ReadArray<DocumentShort> ();
			response = new List<DocumentShort> (docs).ConvertAll (new Converter ((DocumentShort x) => {
					return x.ToDocument ();
				}));
		}
	}
	
	/// <summary>
	/// Fetches the product list and is allowed before and after authorisation.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_PRODUCTS : BaseMessage<ProductsList>
	{
		public GET_PRODUCTS()
		{
			request = new Packet(ClientOpCode.GET_PRODUCTS, 0);
		}

		protected override void PacketToRX(
			Packet packet,
			out ProductsList response,
			out ServerError error
		) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(ProductsList);
				return;
			}
			// Each wire Product is mapped through ToProductInfo, and the converted list is wrapped
			// in a ProductsList through its products field.
			var origList = packet.ReadArray<IxvoNo.API.Types.Product>();
			var outList = new List<IxvoNo.API.Types.Product>(origList).ConvertAll(x => {return x.ToProductInfo();});
			response = new ProductsList{ products = outList };
		}
	}
	
	/// <summary>
	/// Fetches one team by id, including its teammates with their roles and its administrator ids.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_TEAM_BY_ID_SR : BaseMessage<TeamInfo>  {
		public GET_TEAM_BY_ID_SR (Guid teamId) {
			request = new Packet(ClientOpCode.GET_TEAM_BY_ID_SR, Packet.GUID_SIZE)
				.WriteGuid(teamId);
		}
	
		protected override void PacketToRX(Packet packet, out TeamInfo response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(TeamInfo);
				return;
			}

			var id = packet.ReadGuid();
			var logoId = packet.ReadGuid();
			var ownerId = packet.ReadGuid();
			var name = packet.ReadText();
			var showDocuments = packet.ReadBoolean();
			var teammatesWithRoles = packet.ReadArray<Teammate>();
			var administratorsIds = packet.ReadGuidArray();
			var autogenerated = packet.ReadBoolean();
			var externalRendererEnabled = packet.ReadBoolean();

			// Teammate entries are converted with ToTeammate, and administrator Guids are
			// converted with GuidSerializable.ConvertArray.
			var teammatesWithRoles_serialized = new List<Teammate> (teammatesWithRoles).ConvertAll (x => x.ToTeammate());
			var administratorsIds_serialized = new List<GuidSerializable>(GuidSerializable.ConvertArray(administratorsIds));

			response = new TeamInfo (
				(GuidSerializable)id,
				(GuidSerializable)logoId,
				(GuidSerializable)ownerId,
				name,
				showDocuments,
				autogenerated,
				externalRendererEnabled,
				teammatesWithRoles_serialized,
				administratorsIds_serialized
			);
		}
	}

	/// <summary>
	/// Reads all metadata key/value pairs of one team.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]       
	public class GET_TEAM_META_DATA_ALL : BaseMessage<KeyValuePairs>
	{
		public GET_TEAM_META_DATA_ALL (Guid teamId)
		{
			request = new Packet(ClientOpCode.GET_TEAM_META_DATA_ALL, Packet.GUID_SIZE)
				.WriteGuid(teamId);
		}

		protected override void PacketToRX (Packet packet, out KeyValuePairs response, out ServerError error)
		{
			error = (ServerError)packet.ReadByte ();
			if (error != ServerError.SUCCESS) {
				response = default(KeyValuePairs);
				return;
			}

			// The response starts from KeyValuePairs.Empty, and each wire pair is appended through
			// ToPair in the order received. An empty array leaves it with no values added.
			var pairs = packet.ReadArray<IxvoNo.API.Types.KeyValuePair> ();

			response = KeyValuePairs.Empty;

			foreach (var packetKeyValuePair in pairs) {
				response.values.Add(packetKeyValuePair.ToPair());
			}
		}
	}
	
	/// <summary>
	/// Fetches the translation pairs for one language pack id, such as an entry returned by
	/// GET_LANGUAGE_PACKS. The decoding matches GET_TEAM_META_DATA_ALL.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_TRANSLATIONS : BaseMessage<KeyValuePairs> {
		public GET_TRANSLATIONS (string languagePackId) {
			request = new Packet(ClientOpCode.GET_TRANSLATIONS, 16)
				.WriteText(languagePackId);
		}

		protected override void PacketToRX(
			Packet packet,
			out KeyValuePairs response,
			out ServerError error
		) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(KeyValuePairs);
				return;
			}
			
			var pairs = packet.ReadArray<IxvoNo.API.Types.KeyValuePair>();
			response = KeyValuePairs.Empty;

			foreach (var packetKeyValuePair in pairs) {
				response.values.Add(packetKeyValuePair.ToPair());
			}
		}
	}
	
	/// <summary>
	/// Fetches a user's profile details by user id.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_USER_INFO : BaseMessage<UserInfoLight>
	{
		public GET_USER_INFO (Guid userId) {
			request = new Packet(ClientOpCode.GET_USER_INFO, Packet.GUID_SIZE)
				.WriteGuid(userId);
		}

		protected override void PacketToRX(Packet packet, out UserInfoLight response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(UserInfoLight);
				return;
			}

			var userId = (GuidSerializable)packet.ReadGuid();
			var displayName = packet.ReadText();
			var eMail = packet.ReadText();
			// Localization and access level each arrive as one byte cast to their enum. Every
			// field, including each boolean, has to be read in this order so that the avatar GUID
			// at the end lands on the right bytes.
			var localization = (Language)packet.ReadByte();
			var functionalityAccessBlocked = packet.ReadBoolean();
			var accessLevel = (AccessLevel)packet.ReadByte();
			var useCustomRendererAllowed = packet.ReadBoolean();
			GuidSerializable avatarId = (GuidSerializable)packet.ReadGuid();

			// The constructor takes the access level before the localization, the reverse of the
			// order in which they arrive on the wire.
			response = new UserInfoLight (userId, displayName, eMail, accessLevel, localization, avatarId, useCustomRendererAllowed);
		}
	}
	
	/// <summary>
	/// Uses the same pair decoding as GET_TEAM_META_DATA_ALL, keyed by user id instead of team id.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class GET_USER_META_DATA_ALL : BaseMessage<KeyValuePairs>
	{
		public GET_USER_META_DATA_ALL (Guid userId)
		{
			request = new Packet(ClientOpCode.GET_USER_META_DATA_ALL, Packet.GUID_SIZE)
				.WriteGuid(userId);
		}

		protected override void PacketToRX (Packet packet, out KeyValuePairs response, out ServerError error)
		{
			error = (ServerError)packet.ReadByte ();
			if (error != ServerError.SUCCESS) {
				response = default(KeyValuePairs);
				return;
			}

			var pairs = packet.ReadArray<IxvoNo.API.Types.KeyValuePair> ();
			response = KeyValuePairs.Empty;

			foreach (var packetKeyValuePair in pairs) {
				response.values.Add (packetKeyValuePair.ToPair ());
			}
		}
	}
	
	/// <summary>
	/// The opening handshake that exchanges protocol versions; it is the only message here allowed
	/// in the TcpConnected state.
	/// </summary>
	[AllowInState(ConnectionState.TcpConnected)]
	public class INIT_2 : BaseMessage<INIT_2.RX>
	{
		/// <summary>
		/// Holds the server's protocol version from the handshake reply.
		/// </summary>
		public struct RX
		{
			public ushort ServerProtocolVersion;
		}

		/// <summary>
		/// The values the client announces: its protocol version, the database instance to use, and
		/// its client and session ids as text.
		/// </summary>
		public struct InitData
		{
			public ushort ClientProtocolVersion;
			public byte DatabaseInstanceID;
			public string ClientID;
			public string SessionID;
		}

		public INIT_2 (InitData initData)
		{
			// The fields are written as a UInt16, a byte, then two texts; the 2 and the 1 in the
			// size expression match the first two fields.
			request = new Packet (ClientOpCode.INIT_2, 2 + 1 + 47)
				.WriteUInt16 (initData.ClientProtocolVersion)
				.WriteByte (initData.DatabaseInstanceID)
				.WriteText (initData.ClientID)
				.WriteText (initData.SessionID);
		}

		protected override void PacketToRX (Packet packet, out RX response, out ServerError error)
		{
			// On success only the server version is read. On ERROR_BAD_DATA the server version is
			// still read so it can be logged as a NotSupportedException next to
			// Vars.clientProtocolVersion. Control then falls through to the last line, which
			// resets the response to default, so the caller sees version 0 for this error and for
			// any other failure.
			error = (ServerError)packet.ReadByte ();
			if (error == ServerError.SUCCESS) {
				response.ServerProtocolVersion = packet.ReadUInt16 ();
				return;
			} else if (error == ServerError.ERROR_BAD_DATA) {
				response.ServerProtocolVersion = packet.ReadUInt16 ();
				LogHelper.Collector.LogException (
					new NotSupportedException (string.Format("cient API version: {0}, server API version: {1}",
														Vars.clientProtocolVersion,
														response.ServerProtocolVersion)));
			}
			response = default(RX);
		}
	}
	
	/// <summary>
	/// Authenticates with e-mail and password and is allowed only in the DATABASE_SELECTED state.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class LOGIN : BaseMessage<LoginResult>
	{
		public LOGIN (string eMail, string password) {
			request = new Packet(ClientOpCode.LOGIN, 100)
				.WriteText(eMail)
				.WriteText(password);
		}

		protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(LoginResult);
				return;
			}
		
			// Success yields the user id, the team id and a token; the token is the value RELOGIN
			// accepts later.
			response.userId = packet.ReadGuid();
			response.teamId = packet.ReadGuid();
			response.token = packet.ReadText();
		}
	}
	
	/// <summary>
	/// Ends the session; the reply carries only the status byte, since Empty holds no data.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class LOGOUT : BaseMessage<Empty> {
		public LOGOUT() {
			request = new Packet(ClientOpCode.LOGOUT, 0);
		}
	
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}

	/// <summary>
	/// Periodic check for new mail and for whether an external renderer is available.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	[AllowInState(ConnectionState.AUTHORISED)]
	public class PING : BaseMessage<PING.RX> {
		public PING() {
			request = new Packet(ClientOpCode.PING, 0);
		}

		public struct RX
		{
			public bool newMailAvailable;
			public bool externalRendererAvailable;
		}

		/// <summary>
		/// Unlike most messages here, both booleans are read regardless of the status byte.
		/// </summary>
		protected override void PacketToRX(Packet packet, out RX response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			response.newMailAvailable = packet.ReadBoolean ();
			response.externalRendererAvailable = packet.ReadBoolean ();
		}
	}

	/// <summary>
	/// Sends the seconds left on the last job as an Int32 and learns whether a new job request is
	/// waiting.
	/// </summary>
	[AllowInState (ConnectionState.DATABASE_SELECTED)]
	[AllowInState (ConnectionState.AUTHORISED)]
	public class PING_SR : BaseMessage<PING_SR.RX>
	{
		public PING_SR (int secondsLeftToCompleteLastJob)
		{
			request = new Packet (ClientOpCode.PING_SR, 0)
				.WriteInt32 (secondsLeftToCompleteLastJob);
		}

		public struct RX
		{
			public bool newJobRequestAvailable;
		}

		protected override void PacketToRX (Packet packet, out RX response, out ServerError error)
		{
			// As in PING, the flag is read without checking the status byte.
			error = (ServerError)packet.ReadByte ();
			response.newJobRequestAvailable = packet.ReadBoolean ();
		}
	}
	
	/// <summary>
	/// Uploads one document revision and is allowed only after authorisation.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]  
	public class POST_DOCUMENT_BYTES : BaseMessage<Empty> {
		public POST_DOCUMENT_BYTES (Guid documentId, IxvoNo.DTS.DocumentRevisionInfo revisionInfo) {
			// The revision data is serialized to JSON first. The name and description are also
			// sent as separate text fields ahead of the JSON.
			var jsonData = DocumentRevisionSerializator.ToJson (revisionInfo.data);

			request = new Packet(ClientOpCode.POST_DOCUMENT_BYTES, 16384)
				.WriteGuid (documentId)
				.WriteGuid (revisionInfo.id)
				.WriteGuid (revisionInfo.authorId)
				.WriteText (revisionInfo.data.name)
				.WriteText (revisionInfo.data.description)
				.WriteText (jsonData);
		}

		/// <summary>
		/// This property is overridden to return true, as it is in POST_IMAGE_BYTES and
		/// REGISTER_NEW_CLIENT.
		/// </summary>
		public override bool AllowDeferredSending {
			get {
				return true;
			}
		}
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// Uploads an image as id, file name and description from its ImageFile, followed by the raw
	/// body. This mirrors the order GET_IMAGE_BYTES reads.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]       
	public class POST_IMAGE_BYTES : BaseMessage<Empty>  {
		public POST_IMAGE_BYTES (Image image) {
			request = new Packet(ClientOpCode.POST_IMAGE_BYTES, 16384)
				.WriteGuid(image.id)
				.WriteText(image.ImageFile.FileName)
				.WriteText(image.description)
				.WriteBytes(image.ImageFile.Body);
		}

		public override bool AllowDeferredSending {
			get {
				return true;
			}
		}
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// Sends a new client's id, name, contact fields and logo id before authorisation; the reply is
	/// only a status.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class REGISTER_NEW_CLIENT : BaseMessage<Empty>  {
		public REGISTER_NEW_CLIENT (ClientCreationKit client) {
			request = new Packet(ClientOpCode.REGISTER_NEW_CLIENT, 200)
				.WriteGuid(client.id)
				.WriteText(client.name)
				.WriteText(client.contactName)
				.WriteText(client.contactInfo)
				.WriteGuid(client.logoId);
		}

		public override bool AllowDeferredSending {
			get {
				return true;
			}
		}
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// The language is written as a single byte, the same width GET_USER_INFO reads for
	/// localization, and the avatar and team ids close the packet.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class REGISTER_NEW_USER : BaseMessage<Empty> {
		public REGISTER_NEW_USER (UserCreationKit user) {
			request = new Packet(ClientOpCode.REGISTER_NEW_USER, 200)
				.WriteGuid(user.id)
				.WriteText(user.displayName)
				.WriteText(user.eMail)
				.WriteText(user.password)
				.WriteByte((byte)user.language)
				.WriteGuid(user.avatarId)
				.WriteGuid(user.teamId);
		}
	
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// Logs in again with a stored token instead of a password.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class RELOGIN : BaseMessage<LoginResult>
	{
		/// <summary>
		/// The token is kept because the success reply carries only the user and team ids. It is
		/// copied into the LoginResult so the result has the same shape as one from LOGIN.
		/// </summary>
		private readonly string token;
		public RELOGIN (string eMail, string token) {
			request = new Packet(ClientOpCode.RELOGIN, 100)
				.WriteText(eMail)
				.WriteText(token);
			this.token = token;
		}
		
		protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(LoginResult);
				return;
			}
		
			response.userId = packet.ReadGuid();
			response.teamId = packet.ReadGuid();
			response.token = this.token;
		}
	}
	
	/// <summary>
	/// Removes the share key of a document, the kind of key GET_DOCUMENT_REVISION_BY_SHARE_KEY
	/// looks up.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class REMOVE_DOC_SHARE_KEY : BaseMessage<Empty> {
		public REMOVE_DOC_SHARE_KEY(Guid documentId) {
			request = new Packet(ClientOpCode.REMOVE_DOC_SHARE_KEY, Packet.GUID_SIZE)
				.WriteGuid(documentId);
		}

		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// Starts a password reset by sending the user's e-mail along with the sender, subject and the
	/// two body text parts of the reset mail.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class RESET_PASSWORD : BaseMessage<Empty> {
		public RESET_PASSWORD (ResetPasswordMail mail) {
			request = new Packet(ClientOpCode.RESET_PASSWORD, 50)
				.WriteText(mail.userEMail)
				.WriteText(mail.sender)
				.WriteText(mail.subject)
				.WriteText(mail.bodyTextBefore)
				.WriteText(mail.bodyTextAfter);
		}
		
		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// Completes the reset with the e-mail, the code and the new password. Success returns a user
	/// id, team id and token, read as in LOGIN.
	/// </summary>
	[AllowInState(ConnectionState.DATABASE_SELECTED)]
	public class RESET_PASSWORD_CONFIRM : BaseMessage<LoginResult>	{
		public RESET_PASSWORD_CONFIRM (string eMail, string code, string newPassword) {
			request = new Packet(ClientOpCode.RESET_PASSWORD_CONFIRM, 100)
				.WriteText(eMail)
				.WriteText(code)
				.WriteText(newPassword);
		}

		protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
			if (error != ServerError.SUCCESS) {
				response = default(LoginResult);
				return;
			}

			response.userId = packet.ReadGuid();
			response.teamId = packet.ReadGuid();
			response.token = packet.ReadText();
		}
	}
	
	/// <summary>
	/// The write order is id, logo id, name, then isAutogenerated, showDocuments and
	/// externalRendererEnabled. The booleans are in a different order from the reply of
	/// GET_TEAM_BY_ID_SR, so their positions must be kept on both ends.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]
	public class SAVE_TEAM_SR : BaseMessage<Empty> {
		public SAVE_TEAM_SR (TeamEditingKit teamEditingKit) {
			request = new Packet(ClientOpCode.SAVE_TEAM_SR, 100)
				.WriteGuid(teamEditingKit.id)
				.WriteGuid(teamEditingKit.logoId)
				.WriteText(teamEditingKit.name)
				.WriteBoolean(teamEditingKit.isAutogenerated)
				.WriteBoolean(teamEditingKit.showDocuments)
				.WriteBoolean(teamEditingKit.externalRendererEnabled);
		}

		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
	
	/// <summary>
	/// The passwordChanged flag is written ahead of newPassword, and the new password text is
	/// written whatever the flag holds.
	/// </summary>
	[AllowInState(ConnectionState.AUTHORISED)]  
	public class SAVE_USER : BaseMessage<Empty> {
		public SAVE_USER (UserEditingKit user) {
			request = new Packet(ClientOpCode.SAVE_USER, 200)
				.WriteGuid(user.id)
				.WriteText(user.displayName)
				.WriteText(user.eMail)
				.WriteGuid(user.avatarId)
				.WriteBoolean(user.passwordChanged)
				.WriteText(user.newPassword);
		}

		protected override void PacketToRX(Packet packet, out Empty response, out ServerError error) {
			error = (ServerError)packet.ReadByte();
		}
	}
}
