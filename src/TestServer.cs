/*
 * Drives server requests from an on-screen test panel. Each button starts a Server.Connection
 * coroutine with the public test fields and two callbacks. GetConnectionInfo gets every request's
 * connection and transaction status for the left pane, and each Success method logs its result
 * into the right pane. Help requests that have been fetched are kept for the Send Help button, a
 * refund request may chain into validation, and received DLC files replace the cached DLC folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ServerNamespace;

public class TestServer : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Filled only by GetHelpRequestsSuccess. While it is empty, the Send Help button is not drawn.
	/// </summary>
	private Dictionary<string, string> testHelpRequests;

	/// <summary>
	/// These rectangles are computed once in Start from the screen width at that moment, so they do
	/// not follow later resizes.
	/// </summary>
	private UnityEngine.Rect changeServers;
	private UnityEngine.Rect CRC32andMD5;
	private UnityEngine.Rect saveGameDataRect;
	private UnityEngine.Rect getHeaderDataRect;
	private UnityEngine.Rect getPublicDataRect;
	private UnityEngine.Rect getPrivateDataRect;
	private UnityEngine.Rect getFriendsPublicDataRect;
	private UnityEngine.Rect sendHelpRequestRect;
	private UnityEngine.Rect getHelpRequestsRect;
	private UnityEngine.Rect sendHelpRect;
	private UnityEngine.Rect getHelpRect;
	private UnityEngine.Rect deleteHelpRect;
	private UnityEngine.Rect requestRefundRect;
	private UnityEngine.Rect getDLCRect;
	private UnityEngine.Rect debugConnectionInfoRect;
	private UnityEngine.Rect debugResultsInfoRect;

	/// <summary>
	/// These are inspector-editable request inputs. testGetFriendsList is comma-separated, and
	/// testGetHelpRequestsAs is the player who reads and answers help requests.
	/// </summary>
	public string testPlayerID = "TestPlayer";
	public int testLevel = 10;
	public string testHeaderData = "Header Data (version, etc).";
	public string testPublicData = "Public Data (level, score, etc).";
	public string testPrivateData = "Private Data (everything else).";
	public string testGetFriendsList = "FriendA,FriendB";
	public string testGetHelpRequestsAs = "FriendB";
	public string testRequestRefund = "CANDY1";
	
	private void Start () {
		// The dictionary is created before any OnGUI call, because OnGUI reads its Count.
		testHelpRequests = new Dictionary<string, string>();
		
		// Rows sit 80 px apart with 60 px buttons. On a 1000 px screen the quarter columns start
		// at 10, 260, 510 and 760, each 230 px wide.
		changeServers = new UnityEngine.Rect(10, 20, UnityEngine.Screen.width*0.25f-20, 60);
		CRC32andMD5 = new UnityEngine.Rect(UnityEngine.Screen.width*0.25f+10, 20, UnityEngine.Screen.width*0.25f-20, 60);
		saveGameDataRect = new UnityEngine.Rect(10, 100, UnityEngine.Screen.width*0.25f-20, 60);
		getHeaderDataRect = new UnityEngine.Rect(10, 180, UnityEngine.Screen.width*0.25f-20, 60);
		getPublicDataRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.25f+10, 180, UnityEngine.Screen.width*0.25f-20, 60);
		getPrivateDataRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.5f+10, 180, UnityEngine.Screen.width*0.25f-20, 60);
		getFriendsPublicDataRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.75f+10, 180, UnityEngine.Screen.width*0.25f-20, 60);
		// This row uses fifths of the width instead of quarters, because it holds five buttons.
		sendHelpRequestRect = new UnityEngine.Rect(10, 260, UnityEngine.Screen.width*0.2f-20, 60);
		getHelpRequestsRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.2f+10, 260, UnityEngine.Screen.width*0.2f-20, 60);
		sendHelpRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.4f+10, 260, UnityEngine.Screen.width*0.2f-20, 60);
		getHelpRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.6f+10, 260, UnityEngine.Screen.width*0.2f-20, 60);
		deleteHelpRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.8f+10, 260, UnityEngine.Screen.width*0.2f-20, 60);
		requestRefundRect = new UnityEngine.Rect(10, 340, UnityEngine.Screen.width*0.25f-20, 60);
		getDLCRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.5f+10, 340, UnityEngine.Screen.width*0.25f-20, 60);
		// The two debug panes split the screen in half below the buttons, each 360 px tall.
		debugConnectionInfoRect = new UnityEngine.Rect(10, 420, UnityEngine.Screen.width*0.5f-20, 360);
		debugResultsInfoRect = new UnityEngine.Rect(UnityEngine.Screen.width*0.5f+10, 420, UnityEngine.Screen.width*0.5f-20, 360);
	}
	
	/// <summary>
	/// The left pane shows status or checksum text, and the right pane shows the latest success
	/// result.
	/// </summary>
	private string debugConnectionInfo = string.Empty;
	private string debugResultsInfo = string.Empty;
	private void OnGUI () {
		// The label shows the current environment. A click sets Development when it is Production,
		// and Production for any other value.
		if(UnityEngine.GUI.Button(changeServers, "Change servers environment\n(Current: " + Server.Connection.Environment + ")")) {
			if(Server.Connection.Environment == Server.ServersEnvironment.Production) {
				Server.Connection.Environment = Server.ServersEnvironment.Development;
			} else {
				Server.Connection.Environment = Server.ServersEnvironment.Production;
			}
		}

		if(UnityEngine.GUI.Button(CRC32andMD5, "Test CRC32 and MD5\n("+Server.ServersEnvironment.Development+" only)")) {
			// Hashes the three test data strings joined end to end, and sends the result to
			// TestCRC32andMD5Success.
			StartCoroutine(Server.Connection.TestCRC32andMD5(testHeaderData+testPublicData+testPrivateData, TestCRC32andMD5Success));
		}

		if(UnityEngine.GUI.Button(saveGameDataRect, "Save Game Data")) {
			StartCoroutine(Server.Connection.SaveGameData(testPlayerID, testLevel, testHeaderData, testPublicData, testPrivateData, true, SaveGameDataSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getHeaderDataRect, "Get Header Data")) {
			// The player ID is trimmed for the three data reads, so stray spaces typed in the
			// inspector do not change the ID used.
			StartCoroutine(Server.Connection.GetGameData(testPlayerID.Trim(), Server.DataSegments.HeaderData, true, GetGameDataSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getPublicDataRect, "Get Public Data")) {
			StartCoroutine(Server.Connection.GetGameData(testPlayerID.Trim(), Server.DataSegments.PublicData, true, GetGameDataSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getPrivateDataRect, "Get Private Data")) {
			StartCoroutine(Server.Connection.GetGameData(testPlayerID.Trim(), Server.DataSegments.PrivateData, true, GetGameDataSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getFriendsPublicDataRect, "Get Friends' Public Data")) {
			// The list is split on commas without trimming, so "FriendA, FriendB" yields "
			// FriendB" with a leading space.
			string[] testFriends = testGetFriendsList.Split(',');
			StartCoroutine(Server.Connection.GetFriends(testPlayerID, testFriends, GetFriendsSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(sendHelpRequestRect, "Send Help Request as:\n"+testPlayerID)) {
			string[] testFriends = testGetFriendsList.Split(',');
			// The level is sent as its decimal string, for example 10 becomes "10".
			StartCoroutine(Server.Connection.SendHelpRequest(testPlayerID, testFriends, testLevel.ToString(), SendHelpRequestSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getHelpRequestsRect, "Get Help Requests as:\n"+testGetHelpRequestsAs)) {
			StartCoroutine(Server.Connection.GetHelpRequests(testGetHelpRequestsAs, GetHelpRequestsSuccess, GetConnectionInfo));
		}
		// Because of short-circuit evaluation, the button is only drawn after a help-request fetch
		// has returned at least one entry.
		if(testHelpRequests.Count > 0 && UnityEngine.GUI.Button(sendHelpRect, "Send Help as:\n"+testGetHelpRequestsAs)) {
			StartCoroutine(Server.Connection.SendHelp(testGetHelpRequestsAs, testHelpRequests, SendHelpSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getHelpRect, "Get Help as:\n"+testPlayerID)) {
			StartCoroutine(Server.Connection.GetHelp(testPlayerID, GetHelpSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(deleteHelpRect, "Delete Help as:\n"+testPlayerID)) {
			StartCoroutine(Server.Connection.DeleteHelp(testPlayerID, DeleteHelpSuccess, GetConnectionInfo));
		}

		if(UnityEngine.GUI.Button(requestRefundRect, "Request Refund Code:\n"+testRequestRefund)) {
			StartCoroutine(Server.Connection.RequestRefund(testPlayerID, testRequestRefund, RequestRefundSuccess, GetConnectionInfo));
		}
		if(UnityEngine.GUI.Button(getDLCRect, "Get DLC")) {
			//get DLC version
			string testVersion = string.Empty;
			// The DLC cache folder under persistent data, ending with a separator.
			string directory = UnityEngine.Application.persistentDataPath+Path.DirectorySeparatorChar+"DLC"+Path.DirectorySeparatorChar;
			try {
				DirectoryInfo di = new DirectoryInfo(directory);
				// Matches subfolders named with the current version followed by a dot. Only a
				// single match gives a version; none or several leave it empty.
				DirectoryInfo[] subDir = di.GetDirectories(Server.Connection.Version+".*");
				if(subDir.Length == 1) {
					testVersion = subDir[0].Name;
				}
			} catch (Exception ex) {
				UnityEngine.Debug.Log("Error: "+ex.Message);
			}
			StartCoroutine(Server.Connection.GetDLC(testPlayerID, testVersion, false, GetDLCSuccess, GetConnectionInfo));
		}
		
		
		// The panes are redrawn every GUI pass from the two strings, so any callback that changes
		// them updates the display.
		UnityEngine.GUI.TextArea(debugConnectionInfoRect, debugConnectionInfo);
		UnityEngine.GUI.TextArea(debugResultsInfoRect, debugResultsInfo);
	}

	/// <summary>
	/// Status callback shared by every request. It receives the connection and transaction status
	/// for that request.
	/// </summary>
	private void GetConnectionInfo(Server.ConnectionStatus connectionStatus, Server.TransactionStatus transactionStatus, string connectionInfo = "") {
		UnityEngine.Debug.Log(connectionInfo);
		UnityEngine.Debug.Log("connectionStatus: "+connectionStatus);
		UnityEngine.Debug.Log("transactionStatus: "+transactionStatus);
		
		debugConnectionInfo = connectionInfo+"\nconnectionStatus: "+connectionStatus+"\ntransactionStatus: "+transactionStatus;
		// Any status other than Success clears the result pane, so an older result is not shown
		// next to a failure.
		if(connectionStatus != Server.ConnectionStatus.Success || transactionStatus != Server.TransactionStatus.Success) {
			debugResultsInfo = string.Empty;
		}
	}

	/// <summary>
	/// The checksum output goes into the connection pane, and the result pane is emptied.
	/// </summary>
	private void TestCRC32andMD5Success(string result) {
		debugConnectionInfo = result;
		debugResultsInfo = string.Empty;
	}

	private void SaveGameDataSuccess(bool wasSuccessful) {
		UnityEngine.Debug.Log("SaveGameDataSuccess:");
		UnityEngine.Debug.Log("wasSuccessful: "+wasSuccessful);
		
		debugResultsInfo = "SaveGameDataSuccess:\nwasSuccessful: "+wasSuccessful;
	}
	
	/// <summary>
	/// dateLastSaved defaults to 0, so a caller that omits it shows 0.
	/// </summary>
	private void GetGameDataSuccess(string gameData, uint dateLastSaved = 0) {
		UnityEngine.Debug.Log("GetGameDataSuccess:");
		UnityEngine.Debug.Log("gameData: "+gameData);
		UnityEngine.Debug.Log("dateLastSaved: "+dateLastSaved);
		
		debugResultsInfo = "GetGameDataSuccess:\ngameData: "+gameData+"\ndateLastSaved: "+dateLastSaved;
	}
	
	private void GetFriendsSuccess(Dictionary<string, string> friends) {
		UnityEngine.Debug.Log("GetFriendsSuccess:");
		UnityEngine.Debug.Log("numOfFriends: "+friends.Count);
		
		string strFriends = string.Empty;
		// Appends one key/value pair per entry. An empty dictionary shows only the count line.
		foreach(KeyValuePair<string,string> pair in friends) {
			UnityEngine.Debug.Log("facebookID: "+pair.Key);
			UnityEngine.Debug.Log("publicData: "+pair.Value);
			
			strFriends += "\nfacebookID: "+pair.Key+"\npublicData: "+pair.Value;
		}
		
		debugResultsInfo = "GetFriendsSuccess:\nnumOfFriends: "+friends.Count+strFriends;
	}
	
	private void SendHelpRequestSuccess(ushort numOfFriends) {
		UnityEngine.Debug.Log("SendHelpRequestSuccess:");
		UnityEngine.Debug.Log("numOfFriends: "+numOfFriends);
		
		debugResultsInfo = "SendHelpRequestSuccess:\nnumOfFriends: "+numOfFriends;
	}
	
	private void GetHelpRequestsSuccess(Dictionary<string, string> helpRequests) {
		UnityEngine.Debug.Log("GetHelpRequestsSuccess:");
		UnityEngine.Debug.Log("numOfHelpRequests: "+helpRequests.Count);
		
		string strHelpRequests = string.Empty;
		foreach(KeyValuePair<string,string> pair in helpRequests) {
			UnityEngine.Debug.Log("facebookID: "+pair.Key);
			UnityEngine.Debug.Log("requestData: "+pair.Value);
			
			strHelpRequests += "\nfacebookID: "+pair.Key+"\nrequestData: "+pair.Value;
		}
		
		debugResultsInfo = "GetHelpRequestsSuccess:\nnumOfHelpRequests: "+helpRequests.Count+strHelpRequests;
		// Keeps the returned dictionary so the Send Help button appears and sends these exact
		// requests back.
		testHelpRequests = helpRequests;
	}
	
	private void SendHelpSuccess(ushort numOfFriends) {
		UnityEngine.Debug.Log("SendHelpSuccess:");
		UnityEngine.Debug.Log("numOfFriends: "+numOfFriends);
		
		debugResultsInfo = "SendHelpSuccess:\nnumOfFriends: "+numOfFriends;
	}

	private void GetHelpSuccess(Dictionary<string, string> helpRequests) {
		UnityEngine.Debug.Log("GetHelpSuccess:");
		UnityEngine.Debug.Log("numOfHelpReceived: "+helpRequests.Count);
		
		string strHelpRequests = string.Empty;
		foreach(KeyValuePair<string,string> pair in helpRequests) {
			UnityEngine.Debug.Log("facebookID: "+pair.Key);
			UnityEngine.Debug.Log("helpRequestData: "+pair.Value);
			
			strHelpRequests += "\nfacebookID: "+pair.Key+"\nhelpRequestData: "+pair.Value;
		}
		
		debugResultsInfo = "GetHelpSuccess:\nnumOfHelpReceived: "+helpRequests.Count+strHelpRequests;
	}
	
	private void DeleteHelpSuccess(bool success) {
		UnityEngine.Debug.Log("DeleteHelpSuccess:");
		UnityEngine.Debug.Log("success: "+success);
		
		debugResultsInfo = "DeleteHelpSuccess:\nsuccess: "+success;
	}
	
	/// <summary>
	/// Receives the refund lookup result and decides whether a validation round trip is needed.
	/// </summary>
	private void RequestRefundSuccess(string playerID, string refundCode, bool infiniteCode, byte resourceType, string value) {
		UnityEngine.Debug.Log("RequestRefundSuccess:");
		UnityEngine.Debug.Log("infiniteCode: "+infiniteCode);
		// An infinite code is reported straight to ValidateRefundSuccess. Otherwise a
		// ValidateRefund request is started, and it reports through the same callbacks.
		if(infiniteCode) {
			ValidateRefundSuccess(resourceType, value);
		} else {
			StartCoroutine(Server.Connection.ValidateRefund(playerID, refundCode, resourceType, value, ValidateRefundSuccess, GetConnectionInfo));
		}
		debugResultsInfo = "RequestRefundSuccess:\ninfiniteCode: "+infiniteCode;
	}

	private void ValidateRefundSuccess(byte resourceType, string value) {
		UnityEngine.Debug.Log("ValidateRefundSuccess:");
		UnityEngine.Debug.Log("resourceType: "+resourceType);
		UnityEngine.Debug.Log("value: "+value);
		
		debugResultsInfo = "ValidateRefundSuccess:\nresourceType: "+resourceType+"\nvalue: "+value;
	}
	

	/// <summary>
	/// Shows the received DLC, then clears every cached version folder and writes the new files
	/// under a folder named by DLCVersion.
	/// </summary>
	private void GetDLCSuccess(string DLCVersion, Dictionary<string, byte[]> DLCFiles) {
		UnityEngine.Debug.Log("GetDLCSuccess:");
		UnityEngine.Debug.Log("numOfDLCFiles: "+DLCFiles.Count);
		
		string strDLCFiles = "\nDLCVersion: "+DLCVersion;
		foreach(KeyValuePair<string,byte[]> pair in DLCFiles) {
			UnityEngine.Debug.Log("DLC filename: "+pair.Key);
			UnityEngine.Debug.Log("DLC data: "+pair.Value);
			
			strDLCFiles += "\nDLC filename: "+pair.Key+"\nDLC data: "+pair.Value;
		}
		debugResultsInfo = "GetDLCSuccess:\nnumOfDLCFiles: "+DLCFiles.Count+strDLCFiles;

		//-------------------Clean directory-------------------
		string directory = UnityEngine.Application.persistentDataPath+Path.DirectorySeparatorChar+"DLC"+Path.DirectorySeparatorChar;
		try {
			//create directory if doesn't exist
			if(!Directory.Exists(directory)) {
				// Created first so that GetDirectories below does not throw on a first run.
				Directory.CreateDirectory(directory);
			}

			//delete all subdirectories (i.e. old versions of DLC)
			DirectoryInfo di = new DirectoryInfo(directory);
			// Each subfolder is deleted recursively. Files sitting directly in the DLC folder are
			// left alone.
			DirectoryInfo[] diSubs = di.GetDirectories();
			foreach(DirectoryInfo dirInfo in diSubs) {
				dirInfo.Delete(true);
			}
			//-------------------Clean directory (end)---------------------
			
			//-------------------Save files into cache directory---------------------
			foreach(KeyValuePair<string,byte[]> file in DLCFiles) {
				string filename = file.Key;
				byte[] data = file.Value;

				// For example, DLCVersion "2.1" and filename "a.bin" give .../DLC/2.1/ and then
				// .../DLC/2.1/a.bin.
				string directoryNew = (di+DLCVersion)+Path.DirectorySeparatorChar;
				// An entry whose version or filename resolves outside the DLC folder, for instance
				// through "..", is logged and skipped, and the other files are still written.
				if(!IsInsideFolder(directory, directoryNew) || !IsInsideFolder(directory, directoryNew+filename)) {
					UnityEngine.Debug.Log("Error: DLC file path outside of DLC directory: "+DLCVersion+Path.DirectorySeparatorChar+filename);
					continue;
				}
				// Creating a folder that already exists does nothing, so calling this once per
				// file is harmless.
				Directory.CreateDirectory(directoryNew);
				// The using block closes the stream even when Write throws.
				using(FileStream stream = File.Open(directoryNew+filename, FileMode.OpenOrCreate)) {
					stream.Write(data, 0, data.Length);
				}
			}
			//-------------------Save files into cache directory (end)---------------------
		} catch (Exception ex) {
			// Any IO error stops the remaining deletions and writes, and is only logged.
			UnityEngine.Debug.Log("Error: "+ex.Message);
		}
	}

	/// <summary>
	/// Resolves both paths to full form and tests a string prefix.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string path) {
		string fullBase = Path.GetFullPath(baseFolder);
		// The trailing separator stops a sibling such as .../DLCX from matching the base .../DLC.
		if(!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
			fullBase += Path.DirectorySeparatorChar;
		}
		// Ordinal comparison, so the check is case-sensitive.
		return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
	}
}
