/*
 * Keeps key/value pairs in a JSON file and copies them back into SPlayerPrefs on request.
 * AddToJson reads the whole file, updates or appends one pair, and rewrites the file. RecoverData
 * reads it and sets every pair. GetFile resolves and caches the path and creates the folder on
 * first use.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Backup : MonoBehaviour
{

	static string folder = "com.google.android.app.bckp/" + Application.identifier;
	static string fileName = "sync.dat";
	static string file = string.Empty;

	[System.Serializable]

	public struct DataWrapper
	{
		public BackupData[] data;
	}

	[System.Serializable]
	
	public class BackupData
	{
		public string key;
		public string value;
		public BackupData(string key, string value)
		{
			this.key = key;
			this.value = value;
		}
	}

	static string ToJson(DataWrapper dw)
	{
		// Written with line breaks and indentation; strings inside keys and values stay as they are.
		string json = JsonUtility.ToJson(dw, true);
		return json;
	}

	public static string GetFile()
	{

		if (file == string.Empty)
		{
			// Goes two levels above persistentDataPath. For example, /a/b/c/files resolves to /a/b
			// plus the folder.
			string dirPath = Directory.GetParent(Path.GetDirectoryName(Application.persistentDataPath)).FullName + "/" + folder;
			file = dirPath + "/" + fileName;
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
		}

		return file;
	}

	public static void AddToJson(string key, string value)
	{
		
		bool isNewFile = !File.Exists(GetFile());

		DataWrapper dw;
		if (isNewFile)
		{
			dw = new DataWrapper();
			dw.data = new BackupData[0];
		}
		else
		{
			dw = JsonUtility.FromJson<DataWrapper>(File.ReadAllText(GetFile()));
		}

		List<BackupData> list = new List<BackupData>(dw.data);
		bool found = false;
		foreach (var backupData in dw.data)
		{
			// Only the first entry with a matching key is updated.
			if (backupData.key == key)
			{
				backupData.value = value;
				found = true;
				break;
			}
		}
		if (isNewFile || !found)
		{
			BackupData bd = new BackupData(key, value);
			list.Add(bd);
		}
		
		dw.data = list.ToArray();
		
		File.WriteAllText(GetFile(), ToJson(dw));
	}

	public static void RecoverData()
	{
		DataWrapper dw = JsonUtility.FromJson<DataWrapper>(File.ReadAllText(GetFile()));
		for (int i = 0; i < dw.data.Length; i++)
		{
			BackupData backupData = dw.data[i];
			// A missing file makes File.ReadAllText throw.
			SPlayerPrefs.SetString(backupData.key, backupData.value, false);
		}
	}
}
