using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Net;

public enum FILE_DATA_STATUS
{
	NONE = 0,
	NEED_UPDATE = 1,
	GETTING_DATA = 2,
	ERROR = 3,
	NEED_DOWNLOAD = 4,
	READY = 5,
}

public class RemoteFilesData : MonoBehaviour
{
	public static string configFileName = "songconfig.csv";
	public const string languageFileName = "localization.csv";

	public delegate void SongListLoadedHandler();
	public event SongListLoadedHandler onSongListLoaded;
	public static RemoteFilesData instance = null;

	private WWW www;
	[HideInInspector]
	public FILE_DATA_STATUS currentFileStatus = FILE_DATA_STATUS.NONE;
	private string[] alreadySongs = new string[] { "TrapHipHop.mp3", "Brooklyn_Heights.mp3" };
	public Dictionary<string, Item> songList;
	public Dictionary<string, Item> localSongList;
	public bool isCheckedVersions = false;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			songList = new Dictionary<string, Item>();
			localSongList = new Dictionary<string, Item>();
		}
		else if (instance != null)
		{
			Destroy(gameObject);
		}
	}

	public void CheckVersions()
	{
		if (!isCheckedVersions)
		{
			// Set before any work, so later calls from IsReady do nothing even if a download below
			// fails.
			isCheckedVersions = true;
			System.Version version = new System.Version(Configuration.GetDataVersion());
			System.Version versionOnline = new System.Version(RemoteVariables.DataVersion);
			if (version < versionOnline)
			{
				// The download falls back to LoadConfigData itself if the song list is still
				// empty, so no load is needed here.
				StartCoroutine(DownloadCSVData(configFileName));
			}
			else
			{
				LoadConfigData();
			}
			version = new System.Version(Configuration.GetLanguageVersion());
			versionOnline = new System.Version(RemoteVariables.LanguageVersion);
			if (version < versionOnline)
			{
				StartCoroutine(DownloadCSVData(languageFileName));
			}
			LoadSongLocal();
		}
	}

	public void CopyFileStreaming(string fileName)
	{
		StartCoroutine(IECopyFileStreaming(fileName));
	}

	public bool IsReady()
	{
		if (RemoteVariables.loaded)
		{
			CheckVersions();
		}
		return songList.Count > 0 && RemoteVariables.loaded;
	}

	public bool IsNewData(string song)
	{
		currentFileStatus = FILE_DATA_STATUS.NONE;
		if (File.Exists(LocalPath(song)))
		{
			// Assumes the song is a key in songList; a file on disk with no songList entry throws
			// here. A newer catalogue version than the stored one means the cached file is stale.
			if (songList[song].version > CoreData.GetSongVersion(song))
			{
				currentFileStatus = FILE_DATA_STATUS.NEED_UPDATE;
				return true;
			}
			else
			{
				currentFileStatus = FILE_DATA_STATUS.READY;
				return false;
			}
		}
		else
		{
			// With the bundled list empty, every missing song is copied from streaming assets.
			// Otherwise only listed names are copied and any other missing song returns true so
			// the caller downloads it.
			if (alreadySongs.Length > 0)
			{
				// check song already exists
				for (int i = 0; i < alreadySongs.Length; i++)
				{
					if (song == alreadySongs[i])
					{
						// The copy runs in the background, so the file may not exist yet when
						// false is returned; SaveFileBinary sets READY once it is written.
						StartCoroutine(IECopyFileStreaming(song));
						return false;
					}
				}
			}
			else
			{
				StartCoroutine(IECopyFileStreaming(song));
				return false;
			}
			return true;
		}
	}

	public void PrepareRemoteData(string song)
	{
		StartCoroutine(DownloadMp3Data(song));
	}

	//download song if not downloaded
	IEnumerator DownloadMp3Data(string song)
	{
		// Stored in the field so GetProgress and GetError report on the latest song download.
		www = new WWW(RemotePath(song));
		yield return www;  
		if (www.error == null)
		{
			SaveFileBinary(www.bytes, song);
		}
	}

    //download CSV
    IEnumerator DownloadCSVData(string fileName, string modifiedDate = null)
    {
        WWW www = new WWW(RemotePath(fileName));
        yield return www;

		if(fileName == configFileName)
		{
			// Download info
			if (www.error == null && www.isDone)
			{
				// The cached file and stored version are only updated when the new CSV parses to
				// at least one song, so an empty or broken download keeps the previous data.
				Dictionary<string, Item> dict = CSVReader.GetConfig(www.text);
				if (dict.Count > 0)
				{
					songList = dict;
					if (onSongListLoaded != null)
					{
						onSongListLoaded();
					}
					SaveFile(www.text, fileName);
					Configuration.SetDataVersion(RemoteVariables.DataVersion);
					if (modifiedDate != null)
					{
						PlayerPrefs.SetString("Last-Modified-" + fileName, modifiedDate);
					}
				}
			}

			// Covers a failed request or an empty parse when nothing was loaded before.
			if (songList.Count == 0)
			{
				LoadConfigData();
			}
		}
		else if(fileName == languageFileName)
		{
			if (www.error == null && www.isDone)
			{
				// The translation file is cached and its version stored only when the manager
				// accepts the text.
				if (LocalizationManager.instance.GetDictionary(www.text))
				{
					SaveFile(www.text, fileName);
					Configuration.SetLanguageVersion(RemoteVariables.LanguageVersion);
				}
			}
		}
    }

	public float GetProgress()
	{
		if (www != null)
		{
			return www.progress;
		}
		return 0;
	}
	public string GetError()
	{
		if (www != null)
		{
			return www.error;
		}
		return null;
	}

	public void DownloadConfigFile()
	{
		string modifiedDateOnline = GetModifiedDate(configFileName);
		if (modifiedDateOnline != null)
		{
			StartCoroutine(DownloadCSVData(configFileName, modifiedDateOnline));
		}
		else
		{
			LoadConfigData();
		}
	}

	private string GetModifiedDate(string fileName)
	{
		try
		{
			String theUrl = RemotePath(fileName);
			System.Net.WebRequest req = System.Net.WebRequest.Create(theUrl);
			req.Method = "HEAD";
			string lastDate = null;
			using (System.Net.WebResponse resp = req.GetResponse())
			{
				lastDate = resp.Headers.Get("Last-Modified");
			}
			string lastDateLocal = PlayerPrefs.GetString("Last-Modified-" + fileName);
			// Returns the header when it differs from the stored value or nothing was stored yet.
			// Any network or header failure falls through to null, which makes the caller load
			// local data.
			if (lastDateLocal != lastDate || lastDateLocal == string.Empty)
			{
				return lastDate;//if file updated
			}
		}
		catch
		{
		}
		return null;
	}

	public static string GetFileName(int level)
	{
		return level.ToString();
	}

	public void SaveFile(string data, string fileName)
	{
		try
		{
			FileInfo f = new FileInfo(LocalPath(fileName));
			StreamWriter sw;
			if (!f.Exists)
			{
				sw = f.CreateText();
			}
			else
			{
				f.Delete();
				sw = f.CreateText();
			}
			sw.Write(data);
			sw.Close();
		}
		catch (Exception e)
		{
			Util.ShowMessage(e.Message.ToString());
		}
	}

	private void SaveFileBinary(byte[] data, string fileName)
	{
		try
		{
			FileInfo f = new FileInfo(LocalPath(fileName));
			BinaryWriter sw = new BinaryWriter(f.Create());
			sw.Write(data);
			sw.Close();

			// READY is also set for bundled copies and config-free files; the song version is
			// recorded only for songs in the catalogue.
			currentFileStatus = FILE_DATA_STATUS.READY;

			if (songList.ContainsKey(fileName))
			{
				CoreData.SetSongVersion(fileName, songList[fileName].version);
			}
		}
		catch (Exception e)
		{
			SceneFader.instance.SetError(e.Message.ToString());
			currentFileStatus = FILE_DATA_STATUS.ERROR;
		}
	}

	private static string LoadFile(string fileName)
	{
		string data = string.Empty;
		string path = LocalPath(fileName);
		if (File.Exists(path))
		{
			StreamReader sr = File.OpenText(path);
			data = sr.ReadToEnd();
			sr.Close();
		}
		return data;
	}

	private static byte[] LoadFileBinary(string fileName)
	{
		byte[] buffer = null;
		string path = LocalPath(fileName);
		if (File.Exists(path))
		{
			using(FileStream fs = File.OpenRead(path)) 
			{
				using(BinaryReader sr = new BinaryReader(fs))
				{
					buffer = sr.ReadBytes((int) fs.Length);
				}
			}
		}
		return buffer;
	}

	public void LoadConfigData()
	{
		string data = null;
		// At the default version the bundled asset is used even if a cached file exists.
		if (Configuration.GetDataVersion() != RemoteVariables.DefaultDataVersion)
		{
			data = LoadFile(configFileName);
		}
		if (data == null || data == string.Empty)
		{
			// "songconfig.csv" becomes the resource name "Sound/songconfig".
			TextAsset t = Resources.Load("Sound/" + configFileName.Replace(".csv", string.Empty)) as TextAsset;
			data = t.text;
		}
		Dictionary<string, Item> dict = CSVReader.GetConfig(data);
		if (dict.Count > 0)
		{
			songList = dict;
			if (onSongListLoaded != null)
			{
				onSongListLoaded();
			}
		}
	}

	public void LoadSongLocal()
	{
		Dictionary<string, Item> songLocalList = CSVReader.GetConfig(LoadFile("songlocal.csv"));
		foreach(Item item in songLocalList.Values)
		{
			// Entries whose path contains ".mp3" are skipped; others hold Base64 text that is
			// decoded. If decoding fails, the raw values are kept.
			if (!item.path.Contains(".mp3"))
			{
				try
				{
					item.path = Util.Base64Decode(item.path);
					item.name = Util.Base64Decode(item.name);
				}
				catch { }
				item.type = SONGTYPE.OPEN.ToString();
				// Speeds under 50 are raised to 100.
				if(item.bpm < 50)
				{
					item.bpm = 100;
				}
				// Add throws if two saved entries decode to the same path.
				localSongList.Add(item.path, item);
			}
		}
	}

	public void AddSongLocal(Item song)
	{
		// Rebuilt so the new song comes first in enumeration order. Adding a path that is already
		// in the list throws before anything is saved.
		Dictionary<string, Item> tempList = new Dictionary<string, Item>();
		tempList.Add(song.path, song);
		foreach (Item item in localSongList.Values)
		{
			tempList.Add(item.path, item);
		}
		localSongList = tempList;
		SaveFileLocalSong();
		CoreData.instance.SetSelectedThemeBySong(song.path, true);
	}

	private void SaveFileLocalSong()
	{
		string data = "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n";
		int index = 0;
		foreach (Item item in localSongList.Values)
		{
			index++;
			data += Util.Base64Encode(item.path) + ",";
			data += Util.Base64Encode(item.name) + ",";
			data += item.bpm + ",";
			data += item.startTime + ",";
			data += item.diamonds + ",";
			data += item.type + ",";
			data += item.version;
			// A newline goes only between rows, so the file never ends with a blank line.
			if(index < localSongList.Count)
			{
				data += "\n";
			}
		}
		SaveFile(data, "songlocal.csv");
	}

	public void RemoveSongLocal(string key)
	{
		SuperpoweredSDK.instance.RemoveMusic(key);
		localSongList.Remove(key);
		SaveFileLocalSong();
	}

	public bool IsLocalSong(string songpath)
	{
		return localSongList.ContainsKey(songpath);
	}

	public static string GetLanguageData()
	{
		string data = null;
		if (Configuration.GetLanguageVersion() != RemoteVariables.DefaultLanguageVersion)
		{
			data = LoadFile(languageFileName);
		}
		if (data == null || data == string.Empty)
		{
			TextAsset t = Resources.Load(languageFileName.Replace(".csv", string.Empty)) as TextAsset;
			data = t.text;
		}
		return data;
	}

	public static string RemotePath(string fileName)
	{
		if (fileName == configFileName)
		{
			return RemoteVariables.ConfigPath;
		}
		else if (fileName == languageFileName)
		{
			// The translation file sits in the same remote folder as the config:
			// ".../data/songconfig.csv" gives ".../data/localization.csv".
			int index = RemoteVariables.ConfigPath.LastIndexOf(@"/");
			return RemoteVariables.ConfigPath.Substring(0, index) + "/" + languageFileName;
		}
		else
		{
			return RemoteVariables.DataPath + fileName;
		}
	}

	public static void DeleteLocalFile(string fileName)
	{
		string path = LocalPath(fileName);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static string LocalPath(string fileName)
	{
		return Application.persistentDataPath + "/" + fileName;
	}

	public static string StreamingURL()
	{
		string streamingURL = "file://" + Application.streamingAssetsPath + "/";
#if UNITY_ANDROID
		// On Android the bundled files sit inside the APK, read through its jar URL.
		streamingURL = "jar:file://" + Application.dataPath + "!/assets/";
#endif
		return streamingURL;
	}

	IEnumerator IECopyFileStreaming(string fileName)
	{
		WWW www = new WWW(StreamingURL() + fileName);
		yield return www;
		if (www.error == null)
		{
			SaveFileBinary(www.bytes, fileName);
		}
	}

}
