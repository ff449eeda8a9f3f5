/*
 * A singleton client for the game's HTTP backend: most public coroutines check their arguments,
 * post a Unity WWWForm to one script under the current base URL, wait for the reply and report
 * back through two callbacks. Those request forms carry the player id in P, a random key in K and,
 * in Id, what Hash.MD5 returns for the salt, that key and the player id joined as text. Each reply
 * starts with a one-byte length and a hex CRC32 text covering the rest, and the payload is decoded
 * only when Hash.CRC32Hex of the remaining bytes matches it. A method's own success callback runs
 * only after that match, and the method then ends by calling GetConnectionInfo with a connection
 * status, a transaction status and the diagnostic text it built up. The base URL comes from the
 * Environment setting with the protocol version appended, so the environment must be set before
 * starting requests meant for the other server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ServerNamespace
{
	/// <summary>
	/// This is Server singleton.
	/// </summary>
	public sealed class Server
	{
		/// <summary>
		/// Game's version of communication between Server and Client.
		/// </summary>
		const string version = "v1.5.0";

		/// <summary>
		/// URL of dev server.
		/// </summary>
		static readonly string urlDevServer = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") is string setting && setting.Trim().Length > 0 ? setting.Trim().TrimEnd('/') + "/" : "";

		/// <summary>
		/// URL of prod server.
		/// </summary>
		const string urlProdServer = "http://www.game-server.example/SnoopysSugarDrop/";

		/// <summary>
		/// Salt for a prefix of MD5 calculation.
		/// </summary>
		const string MD5_Salt = "MD5_SALT_PLACEHOLDER";

		/// <summary>
		/// Connection statuses.
		/// </summary>
		public enum ConnectionStatus
		{
			/// <summary>
			/// Connection unsuccessful.
			/// </summary>
			Fail = 0,

			/// <summary>
			/// Connection successful.
			/// </summary>
			Success = 1,

			/// <summary>
			/// Connection did not start due to missing parameters.
			/// </summary>
			DidNotConnect = 2,

			/// <summary>
			/// Connection unsuccessful. Received curruped data.
			/// </summary>
			CurruptedData = 3
		};

		/// <summary>
		/// Transaction statuses.
		/// </summary>
		public enum TransactionStatus
		{
			/// <summary>
			/// Rejected by server.
			/// </summary>
			Rejected = 0,

			/// <summary>
			/// Successful transation.
			/// </summary>
			Success = 1,

			/// <summary>
			/// Connetion start attempt was rejcted due to missing parameters.
			/// </summary>
			MissingParameters = 2
		};

		/// <summary>
		/// Server's environments.
		/// </summary>
		public enum ServersEnvironment
		{
			/// <summary>
			/// Development server.
			/// </summary>
			Development = 0,

			/// <summary>
			/// Production server.
			/// </summary>
			Production = 1
		};

		/// <summary>
		/// All data needed to save/load a game - it's segmented to optimize traffic.
		/// </summary>
		public enum DataSegments : int
		{
			/// <summary>
			/// Header is used mainly to display info on a levels map - it prevents a need to download private data.
			/// </summary>
			HeaderData = 1,

			/// <summary>
			/// Public  is used mainly to hold usernames and avatars - it prevents a need to download private data.
			/// </summary>
			PublicData = 2,

			/// <summary>
			/// Private holds all the current state of a game, including map of gems and score.
			/// </summary>
			PrivateData = 3
		};

		/// <summary>
		/// Is it a production environment?
		/// </summary>
		bool isProduction = false;

		/// <summary>
		/// URL of a current evironment including game version.
		/// </summary>
		string url;

		/// <summary>
		/// Gets an instance of the Server singleton.
		/// </summary>
		/// <value>Singleton.</value>
		public static Server Connection { get { return connection; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerNamespace.Server"/> class.
		/// </summary>
		Server()
		{
			// isProduction still holds its default false here, so a new instance starts on the
			// development base; urlDevServer is declared above the static connection field, so its
			// initializer has already run when that field invokes this constructor.
			url = isProduction ? urlProdServer : urlDevServer;
			// Appends the protocol version as a path segment, so a dev base of "base/" becomes
			// "base/v1.5.0/", and every request below only concatenates a script name onto this;
			// if the development base is empty, url is just "v1.5.0/".
			url += version + "/";
		}

		/// <summary>
		/// The connection.
		/// </summary>
		static readonly Server connection = new Server();

		/// <summary>
		/// Gets the version.
		/// </summary>
		public string Version { get { return version; } }

		/// <summary>
		/// Gets or sets the environment (developemnt or production).
		/// </summary>
		public ServersEnvironment Environment
		{
			get
			{
				// The environment is not stored separately; it is derived from the single flag
				// each time it is read.
				return (isProduction ? ServersEnvironment.Production :
					ServersEnvironment.Development);
			}

			set
			{
				// Any value other than Production, including an integer cast to this enum that
				// names no member, selects development.
				isProduction = (value == ServersEnvironment.Production);

				// The URL is rebuilt from the base rather than edited in place, so switching
				// environments back and forth never stacks version segments.
				url = isProduction ? urlProdServer : urlDevServer;
				// Must stay in step with the constructor, which builds the URL the same way.
				url += version + "/";
			}
		}

		/// <summary>
		/// Coroutine that tests CRC32 and MD5 hashing algorhitms.
		/// </summary>
		/// <param name="str">String.</param>
		/// <param name="TestCRC32andMD5Success">Test success callback.</param>
		public System.Collections.IEnumerator TestCRC32andMD5(string str,
			Action <string> TestCRC32andMD5Success = null)
		{
			// Sends only the raw test string in field S; unlike the other requests, no player id,
			// key or MD5 token is attached.
			WWWForm form = new WWWForm();
			form.AddField("S", str);

			// Always targets the development base with its own test path instead of url, so
			// neither the Environment setting nor the protocol version affects this request.
			WWW download = new WWW(urlDevServer + "v.TEST/CRC32andMD5.php", form);

			// Yielding the WWW object suspends the coroutine until Unity finishes the request, so
			// this method only does its work when run through StartCoroutine.
			yield return download;

			// A reply with zero bytes is logged as an error even when the request itself reported
			// no error.
			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					// The server's reply is logged as plain text; this test reply is not checked
					// against any CRC prefix.
					Debug.Log("Server side:\n" + download.text);

					// The client-side values are computed from the same input string so both log
					// blocks can be compared directly.
					Debug.Log("Client side:\nCRC32: " + Hash.CRC32(str) + " CRC32 (hex): "
						+ Hash.CRC32Hex(str) + " MD5: " + Hash.MD5(str));

					// The callback is optional and is reached only on a successful download;
					// errors are only logged.
					if (TestCRC32andMD5Success != null)
					{
						// The callback text repeats the two logged blocks in one string, server
						// side first.
						string result = "Server side:\n" + download.text;

						result += "\nClient side:\nCRC32: " + Hash.CRC32(str)
							+ " CRC32 (hex): " + Hash.CRC32Hex(str) + " MD5: " + Hash.MD5(str);

						TestCRC32andMD5Success(result);
					}
				}
				else
				{
					Debug.Log("Error: " + download.error);
				}
			}
			else
			{
				Debug.Log("Error: No download data.");
			}
		}

		/// <summary>
		/// Coroutine that saves game data (if the game data was changed on the client side,
		/// it has to be updated on the server side).
		/// </summary>
		/// <param name="playerID">Play identifier.</param>
		/// <param name="level">Current level.</param>
		/// <param name="headerData">Header data.</param>
		/// <param name="publicData">Public data.</param>
		/// <param name="privateData">Private data.</param>
		/// <param name="SaveGameDataSuccess">Save game data success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator SaveGameData(string playerID, int level,
			string headerData, string publicData, string privateData,
			bool force, Action <bool> SaveGameDataSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			// Every diagnostic line is appended to this text, which goes to GetConnectionInfo at
			// the end.
			string connectionInfo = "SaveGameData connectionInfo:\n";
			// Both statuses start pessimistic and stay Fail and Rejected unless a later branch
			// upgrades them.
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// Both callbacks are required, level must be at least 1 and all three data segments
			// must be non-empty; any failed check returns before a request is built.
			if ((SaveGameDataSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID) || (level <= 0) || string.IsNullOrEmpty(headerData) ||
				string.IsNullOrEmpty(publicData) || string.IsNullOrEmpty(privateData))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				// GetConnectionInfo may itself be the missing parameter, so its absence falls back
				// to Unity's log.
				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				// yield break ends the coroutine without a request, so it finishes on its first
				// step.
				yield break;
			}

			WWWForm form = new WWWForm();

			// Form fields: P the player, L the level, and He, Pu and Pr the header, public and
			// private segments.
			form.AddField("P", playerID);
			form.AddField("L", level);
			form.AddField("He", headerData);
			form.AddField("Pu", publicData);
			form.AddField("Pr", privateData);

			// F is added only when force is true; a normal save is signalled by its absence, not
			// by a zero value.
			if (force)
				form.AddField("F", 1);

			// Unity's integer Range excludes its upper bound, so the key lies in 1 to int.MaxValue
			// - 1 and is never zero.
			int key = UnityEngine.Random.Range(1, int.MaxValue);
			// The hash input is plain string concatenation: with key 42 and player "abc", the text
			// hashed is the salt followed by "42abc"; the key travels in K beside the result in
			// Id.
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			// url already ends with the version segment and a slash, so only the script name is
			// appended.
			WWW download = new WWW(url + "SaveGameData.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					// The connection counts as Success once the transport returned bytes without
					// an error; a checksum mismatch below overrides it with CurruptedData.
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					// The stream is a read-only view over the downloaded bytes, and BinaryReader
					// reads multi-byte values from it in little-endian order.
					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						// Reply layout: one byte N, then N bytes of hex CRC32 text, then the
						// payload that checksum covers.
						byte length = breader.ReadByte();
						// If fewer than N bytes remain, ReadBytes returns only what is left,
						// leaving an empty payload and letting the comparison below decide.
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						// Everything after the checksum text is payload; a 20-byte reply with N =
						// 8 leaves 20 - 1 - 8 = 11 payload bytes.
						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						// The payload is copied out so it can be hashed, while the reader's
						// position stays at the payload's start for the reads that follow.
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						// This is an exact string comparison, so the server's hex text must match
						// Hash.CRC32Hex's output character for character, including letter case.
						if (CRC32HexReceived == CRC32HexExpected)
						{
							// The payload's first byte is the save flag; only the value 1 counts
							// as saved and any other value is reported as false.
							byte saved = breader.ReadByte();
							bool wasSuccessful = (saved == 1 ? true : false);

							if (wasSuccessful)
							{
								transactionStatus = TransactionStatus.Success;
							}

							// Called with false as well, so this callback runs whenever the
							// checksum matches; only transactionStatus tells a saved result from a
							// rejected one.
							SaveGameDataSuccess(wasSuccessful);
						}
						else
						{
							// The diagnostic text keeps both checksum strings so a mismatch can be
							// traced from the info callback alone.
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					// A transport error keeps Fail even though bytes arrived.
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				// A reply with no bytes leaves connectionStatus at its initial Fail.
				connectionInfo += "Error: No download data.\n";
			}

			// Reached after each branch above, so GetConnectionInfo runs once per request and
			// after SaveGameDataSuccess when that one ran.
			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that gets game data (mostly used on player's login).
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="dataSegment">Data segment.</param>
		///  <param name="force">Force the result.</param>
		/// <param name="GetGameDataSuccess">Get game data success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator GetGameData(string playerID,
			DataSegments dataSegment, bool force, Action<string, uint> GetGameDataSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			// The segment name is part of the log header, so concurrent calls for different
			// segments can be told apart in the text.
			string connectionInfo = "GetGameData " + dataSegment + " connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// Only the callbacks and the player id are checked; dataSegment itself is not
			// validated here.
			if ((GetGameDataSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					// The segment name is glued straight onto each status in these log lines.
					Debug.Log("connectionStatus: " + dataSegment + connectionStatus);
					Debug.Log("transactionStatus: " + dataSegment + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);
			// The segment travels as its integer value, 1 to 3 for the declared members.
			form.AddField("D", (int)dataSegment);

			// Here F is the text "1", which WWWForm posts as the same characters SaveGameData
			// produces from the integer 1.
			if (force)
				form.AddField("F", "1");

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "GetGameData.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					// As in the other requests, Success here only means bytes arrived without a
					// transport error.
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						// Same checksum prefix as every other reply: a length byte, hex text, then
						// the covered payload.
						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							// These defaults reach the success callback when parsing fails or the
							// segment matches none of the three branches.
							string data = string.Empty;
							uint dateLastSaved = 0;

							// The payload layout is chosen by the requested segment, not by
							// anything in the reply, so the server must answer in the layout of
							// the segment asked for.
							if (dataSegment == DataSegments.HeaderData)
							{
								try
								{
									// Header layout: an unsigned 32-bit value passed on as
									// dateLastSaved, then a signed 16-bit length and that many
									// UTF-8 bytes.
									dateLastSaved = breader.ReadUInt32();
									
									// A signed 16-bit length caps the header text at 32767 bytes.
									Int16 size = breader.ReadInt16();
									byte[] headerBytes = breader.ReadBytes(size);
									
									data = System.Text.Encoding.UTF8.GetString(headerBytes);
									// The transaction is marked Success only after the text was
									// read in full.
									transactionStatus = TransactionStatus.Success;
								}
								catch (Exception e)
								{
									// An exception leaves transactionStatus Rejected, but
									// execution still falls through to the success callback with
									// an empty string and any dateLastSaved already read.
									connectionInfo += "Exception: " + e.Message + "\n";
									Debug.Log("Server::GetGameData headerData exception:" + e.Message);
								}
							}
							else if (dataSegment == DataSegments.PublicData)
							{
								try
								{
									// Public layout: a signed 16-bit length then UTF-8 text, with
									// no saved-date value, so dateLastSaved stays 0.
									Int16 size = breader.ReadInt16();
									byte[] publicBytes = breader.ReadBytes(size);
									data = System.Text.Encoding.UTF8.GetString(publicBytes);
									transactionStatus = TransactionStatus.Success;
								}
								catch (Exception e)
								{
									connectionInfo += "Exception: " + e.Message + "\n";
									Debug.Log("Server::GetGameData publicData exception:" + e.Message);
								}
							}
							else if (dataSegment == DataSegments.PrivateData)
							{
								try
								{
									// Private data uses a 32-bit length, allowing payloads beyond
									// the 16-bit limit of the other two segments.
									Int32 size = breader.ReadInt32();
									byte[] privateBytes = breader.ReadBytes(size);
									data = System.Text.Encoding.UTF8.GetString(privateBytes);
									transactionStatus = TransactionStatus.Success;
								}
								catch (Exception e)
								{
									connectionInfo += "Exception: " + e.Message + "\n";
									// As with the other segments, the exception is recorded in the
									// diagnostic text and Unity's log rather than thrown out of
									// the coroutine.
									Debug.Log("Server::GetGameData privateData exception:" + e.Message);
								}
							}

							// Invoked after any matching checksum, even when parsing threw or no
							// branch matched; only transactionStatus shows whether data was
							// decoded.
							GetGameDataSuccess(data, dateLastSaved);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							// A mismatch skips the success callback entirely.
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			// The info callback always follows the data callback when both run.
			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that polls the server for friends' public data.
		/// </summary>
		/// <param name="playerID">Player's identifier.</param>
		/// <param name="friendIDs">Friends identifiers.</param>
		/// <param name="GetFriendsSuccess">Get friends success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator GetFriends(string playerID, string[] friendIDs,
			Action<Dictionary<string, string>> GetFriendsSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "GetFriends connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// An empty friend list is refused the same way as a missing one.
			if ((GetFriendsSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID) || (friendIDs == null) || (friendIDs.Length == 0))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			// IDs are joined with a comma after each one, so ["a", "b"] becomes "a,b," with a
			// trailing comma.
			string friendsIDsList = string.Empty;

			foreach (string friendID in friendIDs)
				friendsIDsList += friendID + ",";

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);
			form.AddField("F", friendsIDsList);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "GetFriends.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{


							// The transaction is marked Success as soon as the checksum matches,
							// before the count and entries are parsed.
							transactionStatus = TransactionStatus.Success;

							// Payload layout: an unsigned 16-bit entry count, then per entry a
							// signed 16-bit id length, the id bytes, a signed 16-bit data length
							// and the data bytes.
							UInt16 numOfFriends = breader.ReadUInt16();
							// The count only sizes the dictionary's initial capacity; the entries
							// still decide how many keys end up inside.
							Dictionary<string, string> friendsDictionary =
								new Dictionary<string, string>(numOfFriends);

							if (numOfFriends > 0)
							{
								for (int i = 0; i < numOfFriends; i++)
								{
									Int16 idSize = breader.ReadInt16();
									byte[] friendIDBytes = breader.ReadBytes(idSize);
									string friendID = System.Text.Encoding.UTF8.GetString(friendIDBytes);

									Int16 bytesSize = breader.ReadInt16();
									byte[] publicBytes = breader.ReadBytes(bytesSize);
									string publicData = System.Text.Encoding.UTF8.GetString(publicBytes);

									// Entries with an empty id are read past but dropped, and for
									// a repeated id the first entry wins, so the dictionary can
									// hold fewer keys than numOfFriends.
									if (friendID.Length > 0)
									{
										if (!friendsDictionary.ContainsKey(friendID))
											friendsDictionary.Add(friendID, publicData);
									}
								}
							}

							// Compares the server's entry count with the requested count; 3
							// returned for 5 requested adds a warning, but the transaction stays
							// Success.
							if (numOfFriends != friendIDs.Length)
							{
								connectionInfo += "Warning: Only " + numOfFriends
									+ " out of " + friendIDs.Length + " were found.\n";
							}

							// The dictionary maps each friend id to its public data text.
							GetFriendsSuccess(friendsDictionary);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that sends help request(s) to friend(s).
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="friendIDs">Friends identifiers.</param>
		/// <param name="helpRequest">Help request.</param>
		/// <param name="SendHelpRequestSuccess">Send help request successcCallback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator SendHelpRequest(string playerID,
			string[] friendIDs, string helpRequest, Action<UInt16> SendHelpRequestSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "SendHelpRequest connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// Besides the shared checks, the help request text must be non-empty and at least one
			// friend id is required.
			if ((SendHelpRequestSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID) || (friendIDs == null) || (friendIDs.Length == 0) ||
				string.IsNullOrEmpty(helpRequest))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			// Same trailing-comma join as GetFriends.
			string friendsIDsList = string.Empty;

			foreach (string friendID in friendIDs)
				friendsIDsList += friendID + ",";

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);
			form.AddField("F", friendsIDsList);
			// One request text in D is sent for every friend listed in F.
			form.AddField("D", helpRequest);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "SendHelpRequest.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							transactionStatus = TransactionStatus.Success;

							// The payload is only an unsigned 16-bit count, passed straight to the
							// success callback; nothing else is read.
							UInt16 numOfFriends = breader.ReadUInt16();

							// A count below the number of friends asked for adds a warning without
							// changing the Success status.
							if (numOfFriends != friendIDs.Length)
							{
								connectionInfo += "Warning: Only " + numOfFriends
									+ " out of " + friendIDs.Length + " were found.\n";
							}

							// The callback receives the server's count, not the number of ids
							// sent.
							SendHelpRequestSuccess(numOfFriends);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}


		/// <summary>
		/// Coroutine that polls the server for help request(s).
		/// </summary>
		/// <param name="playerID">Player's identifier.</param>
		/// <param name="GetHelpRequestsSuccess">Get help requests success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator GetHelpRequests(string playerID,
			Action<Dictionary<string, string>> GetHelpRequestsSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "GetHelpRequests connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			if ((GetHelpRequestsSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			// Only the player id is sent besides the key and token.
			form.AddField("P", playerID);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "GetHelpRequests.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							transactionStatus = TransactionStatus.Success;

							// Same entry layout as GetFriends: a 16-bit count, then a
							// 16-bit-length id and 16-bit-length data per entry.
							UInt16 numOfFriends = breader.ReadUInt16();
							Dictionary<string, string> helpRequestsDictionary =
								new Dictionary<string, string>(numOfFriends);

							if (numOfFriends > 0)
							{
								for (int i = 0; i < numOfFriends; i++)
								{
									Int16 idSize = breader.ReadInt16();
									byte[] friendIDBytes = breader.ReadBytes(idSize);
									string friendID = System.Text.Encoding.UTF8.GetString(friendIDBytes);

									Int16 bytesSize = breader.ReadInt16();
									byte[] helpRequestBytes = breader.ReadBytes(bytesSize);
									string helpRequestData = System.Text.Encoding.UTF8.GetString(helpRequestBytes);

									// Empty ids are skipped and the first entry for an id wins.
									if (friendID.Length > 0)
									{
										if (!helpRequestsDictionary.ContainsKey(friendID))
											helpRequestsDictionary.Add(friendID, helpRequestData);
									}
								}
							}
							else
							{
								// A zero count adds a warning but still hands an empty dictionary
								// to the callback with Success status.
								connectionInfo += "Warning: No help requests at this moment.\n";
							}

							GetHelpRequestsSuccess(helpRequestsDictionary);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that sends help to player's friends.
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="helpRequests">Help request(s).</param>
		/// <param name="SendHelpSuccess">Send help success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator SendHelp(string playerID,
			Dictionary<string, string> helpRequests,
			Action<UInt16> SendHelpSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "SendHelp connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// A null or empty dictionary is refused before any request.
			if ((SendHelpSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID) || (helpRequests == null) || (helpRequests.Count == 0))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			// Keys and values are appended in one enumeration pass, so the n-th id in F lines up
			// with the n-th value in D; {a: x, b: y} gives F "a,b," and D "x,y,".
			string friendsIDsList = string.Empty;
			string dataHelpRequestsList = string.Empty;
			foreach (KeyValuePair<string, string> help in helpRequests)
			{
				friendsIDsList += help.Key + ",";
				dataHelpRequestsList += help.Value + ",";
			}

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);
			form.AddField("F", friendsIDsList);
			form.AddField("D", dataHelpRequestsList);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "SendHelp.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							transactionStatus = TransactionStatus.Success;

							UInt16 numOfFriends = breader.ReadUInt16();

							// The server's count is compared with the number of dictionary entries
							// sent, and a shortfall only adds a warning.
							if (numOfFriends != helpRequests.Count)
							{
								connectionInfo += "Warning: Only " + numOfFriends
									+ " out of " + helpRequests.Count + " were found.\n";
							}

							// The callback receives the server's count as read.
							SendHelpSuccess(numOfFriends);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that gets help from player's Facebook friends (if any).
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="GetHelpSuccess">Get helo success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator GetHelp(string playerID,
			Action<Dictionary<string, string>> GetHelpSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "GetHelp connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// Only the callbacks and the player id are required.
			if ((GetHelpSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "GetHelp.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							transactionStatus = TransactionStatus.Success;

							// The count only sizes the dictionary; the loop reads exactly that
							// many entries.
							UInt16 numOfFriends = breader.ReadUInt16();
							Dictionary<string, string> helpRequestsDictionary =
								new Dictionary<string, string>(numOfFriends);

							if (numOfFriends > 0)
							{
								for (int i = 0; i < numOfFriends; i++)
								{
									// Unlike GetHelpRequests, the id length here is a single byte,
									// limiting each id to 255 bytes, while the data length stays
									// signed 16-bit.
									byte idSize = breader.ReadByte();
									byte[] friendIDBytes = breader.ReadBytes(idSize);
									string friendID = System.Text.Encoding.UTF8.GetString(friendIDBytes);

									Int16 bytesSize = breader.ReadInt16();
									byte[] helpRequestBytes = breader.ReadBytes(bytesSize);
									string helpRequestData = System.Text.Encoding.UTF8.GetString(helpRequestBytes);

									// Empty ids are skipped and the first entry for a repeated id
									// wins.
									if (friendID.Length > 0)
									{
										if (!helpRequestsDictionary.ContainsKey(friendID))
											helpRequestsDictionary.Add(friendID, helpRequestData);
									}
								}
							}

							// An empty list reaches the callback as an empty dictionary, with no
							// warning added here.
							GetHelpSuccess(helpRequestsDictionary);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that deletes help for player (for security reasons).
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="DeleteHelpSuccess">Delete help success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator DeleteHelp(string playerID,
			Action<bool> DeleteHelpSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "DeleteHelp connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			if ((DeleteHelpSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(playerID))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			form.AddField("P", playerID);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			// The request goes to the ValidateHelp script rather than a script named after this
			// method.
			WWW download = new WWW(url + "ValidateHelp.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							// Only a flag byte of 1 counts as deleted; the callback receives false
							// for any other value and the transaction stays Rejected.
							byte isDeleted = breader.ReadByte();
							bool helpDeleted = (isDeleted == 1 ? true : false);

							if (helpDeleted)
							{
								transactionStatus = TransactionStatus.Success;
							}

							DeleteHelpSuccess(helpDeleted);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that requests validation of a refund code to check if validation is possible.
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="refundCode">Refund code.</param>
		/// <param name="RequestRefundSuccess">Refund request success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator RequestRefund(string playerID, string refundCode,
			Action<string, string, bool, byte, string> RequestRefundSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "RequestRefund connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// playerID is not required here; only the refund code and both callbacks are.
			if ((RequestRefundSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(refundCode))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			// Null is normalised to an empty string so the P field and the hash input use the same
			// text.
			if (string.IsNullOrEmpty(playerID))
				playerID = string.Empty;

			form.AddField("P", playerID);
			// The refund code travels in C beside the player id.
			form.AddField("C", refundCode);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "RequestCode.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							// Any non-zero first byte means the code exists, unlike SaveGameData
							// and DeleteHelp, which require exactly 1.
							byte existsByte = breader.ReadByte();
							bool codeExists = (existsByte != 0 ? true : false);

							// When the code does not exist, the success callback is not called and
							// transactionStatus stays Rejected while connectionStatus remains
							// Success.
							if (codeExists)
							{
								transactionStatus = TransactionStatus.Success;

								// Layout after the existence byte: an infinite-use flag byte, a
								// resource type byte, a signed 16-bit length and that many UTF-8
								// bytes of value.
								byte infiniteByte = breader.ReadByte();
								bool infiniteCode = (infiniteByte != 0 ? true : false);

								byte resourceType = breader.ReadByte();
								short size = breader.ReadInt16();

								byte[] valueBytes = breader.ReadBytes(size);

								string value = System.Text.Encoding.UTF8.GetString(valueBytes);

								// Returns the normalised playerID and the refund code with the
								// decoded fields, matching the parameters ValidateRefund takes.
								RequestRefundSuccess(playerID, refundCode, infiniteCode, resourceType, value);
							}
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that validates refund code. This is the 2-nd step of offline refunding.
		/// Zero value is send to refund code does not exist or has been used. 
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="refundCode">Refund code.</param>
		/// <param name="resourceType">Resource type.</param>
		/// <param name="value">Value.</param>
		/// <param name="ValidateRefundSuccess">Validate refund success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator ValidateRefund(string playerID, string refundCode,
			byte resourceType, string value,
			Action<byte, string> ValidateRefundSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "ValidateRefund connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// As in RequestRefund, the player id may be empty; resourceType and value are not
			// checked.
			if ((ValidateRefundSuccess == null) || (GetConnectionInfo == null) ||
				string.IsNullOrEmpty(refundCode))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			if (string.IsNullOrEmpty(playerID))
				playerID = string.Empty;

			// Only the player id and the code are sent; resourceType and value never leave the
			// client.
			form.AddField("P", playerID);
			form.AddField("C", refundCode);

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "ValidateCode.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							// The payload is not read at all, so a matching checksum alone marks
							// the transaction a success.
							transactionStatus = TransactionStatus.Success;

							// Hands back the caller's own resourceType and value, not anything
							// taken from the reply.
							ValidateRefundSuccess(resourceType, value);
						}
						else
						{
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				connectionInfo += "Error: No download data.\n";
			}

			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}

		/// <summary>
		/// Coroutine that gets downloadable content (if needed).
		/// </summary>
		/// <param name="playerID">Player identifier.</param>
		/// <param name="GetDLCSuccess">Get game data success callback.</param>
		/// <param name="GetConnectionInfo">Connection status and info callback.</param>
		public System.Collections.IEnumerator GetDLC(string playerID,
			string currentVersion, bool force,
			Action<string, Dictionary<string, byte[]>> GetDLCSuccess,
			Action<ConnectionStatus, TransactionStatus, string> GetConnectionInfo)
		{
			string connectionInfo = "GetDLC connectionInfo:\n";
			ConnectionStatus connectionStatus = ConnectionStatus.Fail;
			TransactionStatus transactionStatus = TransactionStatus.Rejected;

			// Only the callbacks are required; the player id and current version may be empty.
			if ((GetDLCSuccess == null) || (GetConnectionInfo == null))
			{
				connectionInfo += "Error: Missing parameters.";
				connectionStatus = ConnectionStatus.DidNotConnect;
				transactionStatus = TransactionStatus.MissingParameters;

				if (GetConnectionInfo != null)
					GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
				else
				{
					Debug.Log(connectionInfo);
					Debug.Log("connectionStatus: " + connectionStatus);
					Debug.Log("transactionStatus: " + transactionStatus);
				}

				yield break;
			}

			WWWForm form = new WWWForm();

			if (string.IsNullOrEmpty(playerID))
				playerID = string.Empty;

			form.AddField("P", playerID);

			// V is sent only when a current version is known, and F only when forcing.
			if (!string.IsNullOrEmpty(currentVersion))
				form.AddField("V", currentVersion);

			if (force)
				form.AddField("F", "1");

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			string MD5 = Hash.MD5(MD5_Salt + key + playerID);

			form.AddField("Id", MD5);
			form.AddField("K", key);

			WWW download = new WWW(url + "GetDLC.php", form);

			yield return download;


			if (download.bytesDownloaded > 0)
			{
				if (string.IsNullOrEmpty(download.error))
				{
					connectionStatus = ConnectionStatus.Success;

					byte[] fullResponse = download.bytes;

					using (MemoryStream memStream = new MemoryStream(fullResponse, false))
					{
						BinaryReader breader = new BinaryReader(memStream);

						byte length = breader.ReadByte();
						byte[] CRC32Bytes = breader.ReadBytes(length);
						string CRC32HexReceived = System.Text.Encoding.UTF8.GetString(CRC32Bytes);

						long dataLength = memStream.Length - memStream.Position;
						byte[] dataReceived = new byte[dataLength];
						Array.Copy(download.bytes, memStream.Position, dataReceived, 0, dataLength);

						string CRC32HexExpected = Hash.CRC32Hex(dataReceived);

						if (CRC32HexReceived == CRC32HexExpected)
						{
							// All payload parsing sits in one try block, so any read failure skips
							// the success callback and leaves the transaction Rejected.
							try
							{
								// Layout: a one-byte version length and version text, an unsigned
								// 16-bit file count, then per file a one-byte name length, the
								// name, a signed 16-bit byte count and the file bytes, so each
								// file holds at most 32767 bytes.
								Int16 versionSize = breader.ReadByte();
								byte[] versionBytes = breader.ReadBytes(versionSize);
								string DLCVersion = Encoding.UTF8.GetString(versionBytes);


								UInt16 numOfDLCFiles = breader.ReadUInt16();
								Dictionary<string, byte[]> DLCDictionary = new Dictionary<string, byte[]>(numOfDLCFiles);

								for (int i = 0; i < numOfDLCFiles; i++)
								{
									Int16 filenameSize = breader.ReadByte();
									byte[] filenameBytes = breader.ReadBytes(filenameSize);
									string filename = Encoding.UTF8.GetString(filenameBytes);

									Int16 bytesSize = breader.ReadInt16();
									byte[] DLCBytes = breader.ReadBytes(bytesSize);

									// Files with an empty name are read past but dropped, and the
									// first file wins for a repeated name.
									if (filename.Length > 0)
									{
										if (!DLCDictionary.ContainsKey(filename))
											DLCDictionary.Add(filename, DLCBytes);
									}
								}

								// Success is set only after every file was read, right before the
								// callback.
								transactionStatus = TransactionStatus.Success;
								GetDLCSuccess(DLCVersion, DLCDictionary);
							}
							catch (Exception e)
							{
								connectionInfo += "Exception: " + e.Message + "\n";
								Debug.Log("GetDLC exception:" + e.Message);
							}
						}
						else
						{
							// A mismatch here is also written to Unity's log, not only to the
							// diagnostic text.
							Debug.Log("CRC32HexReceived: " + CRC32HexReceived);
							Debug.Log("CRC32HexExpected: " + CRC32HexExpected);
							connectionInfo += "Error: CRC32HexReceived = " + CRC32HexReceived
								+ " was received, but CRC32HexExpected = "
								+ CRC32HexExpected + " was expected.\n";
							connectionStatus = ConnectionStatus.CurruptedData;
						}
					}
				}
				else
				{
					connectionInfo += "Error: " + download.error + "\n";
					connectionStatus = ConnectionStatus.Fail;
				}
			}
			else
			{
				// Unlike the other requests, an empty reply here is reported as connection Success
				// with a warning, while transactionStatus stays Rejected and GetDLCSuccess is not
				// called.
				connectionStatus = ConnectionStatus.Success;
				connectionInfo += "Warning: No download data.\n";
			}

			// The info callback runs after GetDLCSuccess when that one ran.
			GetConnectionInfo(connectionStatus, transactionStatus, connectionInfo);
		}
	}
}
