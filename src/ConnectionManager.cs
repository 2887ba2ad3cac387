/*
 * Runs web downloads and uploads as coroutines through WWW and delivers each result through
 * callbacks. Each public request method starts a coroutine that registers a ConnectionData with
 * Add, waits on the request, then calls Finished. Finished removes the entry and invokes its
 * callbacks. Update finishes any entry older than its Timeout with no result, and Finished ignores
 * entries already removed, so each request reports at most once. HasConnection caches the outcome
 * of a network probe for a number of Update frames. The storage variants also use bundled
 * resources and files under persistentDataPath, and save downloaded bytes to disk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using System;
using System.IO;

/// <summary>
/// Singleton: the first instance to wake is kept across scene loads, and any later one removes only
/// this component.
/// </summary>
public class ConnectionManager : MonoBehaviour {
	static ConnectionManager instance;

	/// <summary>
	/// Requests still in flight, in start order; membership is what Finished checks to decide
	/// whether a request may still report.
	/// </summary>
	List<ConnectionData> m_arrConnections;

	static bool m_bHadConnection;
	/// <summary>
	/// Frames left before HasConnection probes again; Update decrements it once per frame.
	/// </summary>
	static int m_nTimer;
	/// <summary>
	/// Seconds a request may run before Update finishes it with no result.
	/// </summary>
	static int s_nDefaultTimeout = 6;
	/// <summary>
	/// Frames a cached HasConnection answer stays valid, e.g. about 10 seconds at 60 frames per
	/// second.
	/// </summary>
	static int s_nDefaultRecheckTimeout = 600;

	public static ConnectionManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		if (instance != null) {
			DestroyImmediate(this);
		} else {
			instance = this;
			DontDestroyOnLoad(this);
			m_arrConnections = new List<ConnectionData>();
			// Primes the cached connection state and starts the recheck countdown.
			m_bHadConnection = HasConnection();
		}
	}

	public void Update() {
		-- m_nTimer;
		if (m_arrConnections.Count == 0) {
			return;
		}

		// Timed-out entries are collected first because Finished removes them from
		// m_arrConnections, which cannot change while it is being enumerated.
		List<ConnectionData> arrToRemove = new List<ConnectionData>();

		foreach (ConnectionData connection in m_arrConnections) {
			if ((DateTime.Now - connection.Started).TotalSeconds > connection.Timeout) {
				arrToRemove.Add(connection);
			}
		}
		foreach (ConnectionData removeData in arrToRemove) {
			// Calling Finished with no arguments passes null to every callback. When the WWW
			// completes later, its own Finished call returns early because the entry is no longer
			// active.
			removeData.Finished();
		}
	}

	bool Active(ConnectionData data) {
		return m_arrConnections.Contains(data);
	}

	void Add(ConnectionData data) {
		m_arrConnections.Add(data);
		// Index mirrors the entry's position in the list; Remove renumbers the remaining entries
		// to keep that true.
		data.Index = m_arrConnections.Count - 1;
	}

	void Remove(ConnectionData data) {
		m_arrConnections.Remove(data);
		for (int i = 0; i < m_arrConnections.Count; ++ i) {
			m_arrConnections[i].Index = i;
		}
	}

	public void PostForm(string url, byte[] payload, string fieldName, string fileName, string mime, DownloadCallback callback) {
		StartCoroutine(PostFormCoroutine(url, payload, fieldName, fileName, mime, callback));
	}

	IEnumerator PostFormCoroutine(string url, byte[] payload, string fieldName, string fileName, string mime, DownloadCallback callback){
		ConnectionData data = new ConnectionData(url);
		data.DownloadCallback = callback;

		Add(data);

		WWWForm form = new WWWForm();
		form.AddBinaryData(fieldName, payload, fileName, mime);
		WWW webRequest = new WWW(url, form);
		yield return webRequest;
		// An error is treated as present only when it is neither null nor empty.
		if (webRequest.error != string.Empty && webRequest.error != null) {
			// A lone null argument binds to the params array itself, so args is null inside
			// Finished and the no-result branch runs. Every callback then receives null.
			data.Finished(null);
			yield break;
		}
		data.Finished(webRequest);
	}

	/// <summary>
	/// Callback that receives the request and a follow-up callback to run once the result has been
	/// handled.
	/// </summary>
	public delegate void DownloadReturnCallback(WWW webRequest, Util.GenericCallback callback);
	public void GetFile(string url, DownloadReturnCallback callback, Util.GenericCallback returnCallback) {
		StartCoroutine(GetFileCoroutine(url, callback, returnCallback));
	}

	IEnumerator GetFileCoroutine(string url, DownloadReturnCallback callback, Util.GenericCallback returnCallback) {
		ConnectionData data = new ConnectionData(url);
		data.Callback = callback;
		data.ReturnCallback = returnCallback;

		Add(data);

		WWW webRequest = new WWW(url);
		yield return webRequest;
		if (webRequest.error != string.Empty && webRequest.error != null) {
			// The two-argument form reaches only Callback, passing null as the request and
			// returnCallback as the follow-up.
			data.Finished(null, returnCallback);
			yield break;
		}
		data.Finished(webRequest, returnCallback);
	}

	public delegate void DownloadCallback(WWW webRequest);
	public void GetFile(string url, DownloadCallback callback = null) {
		// Without a connection the callback is answered with null at once and no request is
		// tracked.
		if (HasConnection()) {
			StartCoroutine(GetFileCoroutine(url, callback));
		} else if (callback != null) {
			callback(null);
		}
	}

	IEnumerator GetFileCoroutine(string url, DownloadCallback callback) {
		ConnectionData data = new ConnectionData(url);
		data.DownloadCallback = callback;

		Add(data);

		WWW webRequest = new WWW(url);
		yield return webRequest;
		if (webRequest.error != string.Empty && webRequest.error != null) {
			data.Finished(null);
			yield break;
		}
		data.Finished(webRequest);
	}

	public void GetTexturesFromZip(string url, Dictionary<string, Texture2D> textures, Util.GenericCallback callback) {
		StartCoroutine(GetTexturesFromZipCoroutine(url, textures, callback));
	}

	IEnumerator GetTexturesFromZipCoroutine(string url, Dictionary<string, Texture2D> textures, Util.GenericCallback callback) {
		ConnectionData data = new ConnectionData(url);
		data.ReturnCallback = callback;

		Add(data);

		WWW webRequest = new WWW(url);
		yield return webRequest;
		// On error, Finished with no arguments runs ReturnCallback, because this request sets no
		// Callback.
		if (webRequest.error != string.Empty && webRequest.error != null) {
			data.Finished();
			yield break;
		}

		// Sets the zip library's default code page before the archive is opened.
		ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 0;

		byte[] zippedBytes = webRequest.bytes;

		MemoryStream stream = new MemoryStream(zippedBytes);
		stream.Seek(0, SeekOrigin.Begin);

		ICSharpCode.SharpZipLib.Zip.ZipFile file = new ICSharpCode.SharpZipLib.Zip.ZipFile(stream);
		// Each archive entry is decoded as an image and stored under its entry name. A name
		// already present in the dictionary makes Add throw.
		foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in file) {
			Stream fileStream = file.GetInputStream(entry);
			byte[] rawTexture = new byte[entry.Size];
			fileStream.Read(rawTexture, 0, rawTexture.Length);
			Texture2D texture = new Texture2D(4, 4);
			texture.LoadImage(rawTexture);

			textures.Add(entry.Name, texture);
		}
		// With a null callback the entry is not finished here, and it stays tracked until Update
		// times it out.
		if (callback != null) {
			data.Finished();
		}
	}

	public static bool CheckConnectionWithPopup() {
		bool result = HasConnection();

		if (! result) {
			// Shows a one-button popup whose button has no callback; the texts are localisation
			// keys.
			PopupManager.Show(
				"TXT_TITLE_POPUP_NOT_CONNECTED",
				new object[]{ PopupManager.IconType.ConnectLeftIcon, PopupManager.IconType.ConnectRightIcon, "TXT_POPUP_CHECK_INTERNET" },
				new string[]{ "OK" }, new PopupManager.PopupCallback[1], 0, PopupManager.PopupType.IMAGES_AND_TEXT
			);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Static so it can be called without an instance. A cached answer is returned while m_nTimer
	/// is positive. Otherwise the cache is cleared, the countdown restarts, and the probe runs
	/// synchronously on the calling thread.
	/// </summary>
	public static bool HasConnection() {
		if (m_nTimer > 0) {
			return m_bHadConnection;
		}

		m_bHadConnection = false;

		m_nTimer = s_nDefaultRecheckTimeout;

		// With no network reachable, false is returned without attempting a request.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return m_bHadConnection;
		}

		try
		{
			// A successful open of the probe stream counts as connected; any exception counts as
			// not connected.
			using (var client = new System.Net.WebClient())
			using (client.OpenRead("http://www.connectivity-check.example"))
			{
				m_bHadConnection = true;
				return m_bHadConnection;
			}
		}
		catch
		{
			return m_bHadConnection;
		}
	}

	/// <summary>
	/// Receives a Texture2D or string on success, or null.
	/// </summary>
	public delegate void DownloadFileCallback(object file);

	public void GetTextureWithStorage(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback) {
		StartCoroutine(GetTextureWithStorageCoroutine(serverPath, folder, fileName, extension, callback));
	}

	/// <summary>
	/// Order of sources: a bundled resource named fileName, then a file at fileName or docPath,
	/// then the server. The result of any download is written to docPath. Folder is concatenated
	/// directly, so it must be empty or end with a slash.
	/// </summary>
	IEnumerator GetTextureWithStorageCoroutine(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback) {
		ConnectionData data = new ConnectionData(folder + fileName + extension);
		data.FileCallback = callback;
		Add(data);
		string localPath = fileName;
		string webPath = serverPath + "/" + fileName + extension;
		// Example: persistentDataPath "/data", folder "img/", fileName "a", extension ".png" gives
		// "/data/Resources/img/a.png".
		string docPath = Application.persistentDataPath + "/Resources/" + folder + fileName + extension;

			Texture2D texture = Resources.Load<Texture2D>(localPath);

			if (texture != null) {
				data.Url = localPath;
				data.Finished(texture);
				yield break;
			}

		// Check local persistent data.
		if (File.Exists(localPath)) {
			// An existing file is read through a file URL instead of the server, and is then
			// rewritten to docPath below.
			webPath = "file:///" + localPath;
		} else if (File.Exists(docPath)) {
			webPath = "file:///" + docPath;
		}
		
		data.Url = webPath;

		WWW webRequest = new WWW(webPath);
		yield return webRequest;
		if (webRequest.error != string.Empty && webRequest.error != null) {
			data.Finished(null);
			yield break;
		}

		string directory = docPath;
		// Strips the file name to get the folder, e.g. "/data/Resources/img/a.png" becomes
		// "/data/Resources/img".
		directory = directory.Substring(0, directory.LastIndexOf("/"));
		if (!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}
		File.WriteAllBytes(docPath, webRequest.bytes);

			texture = webRequest.texture;

		if (texture != null) {
			data.Finished(texture);
		} else {
			data.Finished(null);
		}
	}
	public void GetTextWithStorage(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback) {
		StartCoroutine(GetTextWithStorageCoroutine(serverPath, folder, fileName, extension, callback));
	}
	/// <summary>
	/// Unlike the texture variant, this tries the server first. Only on a server error does it try
	/// the bundled resource, then a file at fileName or docPath.
	/// </summary>
	IEnumerator GetTextWithStorageCoroutine(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback) {
		ConnectionData data = new ConnectionData(folder + fileName + extension);
		data.FileCallback = callback;
		Add(data);
		string localPath = fileName;
		string webPath = serverPath + "/" + fileName + extension;
		string text = null;
		string docPath = Application.persistentDataPath + "/Resources/" + folder + fileName + extension;

		data.Url = webPath;

		WWW webRequest = new WWW(webPath);
		yield return webRequest;
		if (webRequest.error != string.Empty && webRequest.error != null) {

			text = null;

			try {
				// When the resource is missing, reading text from the null cast throws; the
				// exception is swallowed and text stays null.
				text = ((TextAsset)Resources.Load(localPath, typeof(TextAsset))).text;
			} catch {

			}

			if (text != null) {
				data.Url = localPath;
				data.Finished(text);
				yield break;
			}

			// Check local persistent data.
			if (File.Exists(localPath)) {
				webPath = "file:///" + localPath;
			} else if (File.Exists(docPath)) {
				webPath = "file:///" + docPath;
			}
			data.Url = webPath;
			webRequest = new WWW(webPath);
			yield return webRequest;
			if (webRequest.error != string.Empty && webRequest.error != null) {
				data.Finished(null);
				yield break;
			} 
		}
		string directory = docPath;
		directory = directory.Substring(0, directory.LastIndexOf("/"));
		if (!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}
		// A successful server response refreshes the saved copy in persistent storage.
		File.WriteAllBytes(docPath, webRequest.bytes);

		text = webRequest.text;

		if (text != null) {
			data.Finished(text);
		} else {
			data.Finished(null);
		}
	}

	/// <summary>
	/// One tracked request. Only the callbacks set by the starting method are non-null, and
	/// Finished dispatches to them according to how many arguments it receives.
	/// </summary>
	class ConnectionData {
		public string Url;
		public int Timeout;
		public int Index;
		public DateTime Started;
		public DownloadFileCallback FileCallback;
		public DownloadReturnCallback Callback;
		public DownloadCallback DownloadCallback;
		public Util.GenericCallback ReturnCallback;

		public ConnectionData(string _url) {
			Timeout = s_nDefaultTimeout;
			Url = _url;
			Started = DateTime.Now;
		}

		public override string ToString() {
			return "CONNDATA(" + Url + ", " + Timeout + ", " + Started + ")";
		}

		/// <summary>
		/// With no arguments, every set callback gets null; ReturnCallback is cleared after
		/// Callback so it does not also run directly. With one argument, the callbacks get that
		/// value, cast to WWW where needed. With two arguments, only Callback runs, receiving a WWW
		/// and a follow-up callback.
		/// </summary>
		public void Finished(params object[] args) {
			// A request that was already finished, for example by a timeout in Update, reports
			// nothing further.
			if (!ConnectionManager.GetInstance().Active(this)) {
				return;
			}
			ConnectionManager.GetInstance().Remove(this);

			if (args == null || args.Length == 0) {
				if (Callback != null) {
					Callback(null, ReturnCallback);
					ReturnCallback = null;
				}
				if (FileCallback != null) {
					FileCallback(null);
				}
				if (this.DownloadCallback != null) {
					this.DownloadCallback(null);
				}
				if (ReturnCallback != null) {
					ReturnCallback();
				}
			} else if (args.Length == 1) {
				if (Callback != null) {
					Callback(args[0] as WWW, ReturnCallback);
				}
				if (FileCallback != null) {
					FileCallback(args[0]);
				}
				if (this.DownloadCallback != null) {
					this.DownloadCallback(args[0] as WWW);
				}
			} else if (Callback != null) {
				Callback(args[0] as WWW, args[1] as Util.GenericCallback);
			}
		}
	}
}
