/*
 * Saves the DataMgr singleton to a file in a platform-dependent folder and reads it back through
 * XmlSaver. Load writes a fresh file when none exists. Otherwise it deserializes a copy and, only
 * when the copy's key matches this device, copies its public properties onto the live singleton by
 * reflection, so existing references to DataMgr.instance stay valid.
 */
using System;
using UnityEngine;
using System.Reflection;
using Core.Utilities;

public class GameDataManager
{
	private string dataFileName = "kingSaver.dat";

	private static GameDataManager _instance;
	public static GameDataManager instance{//实例化
		get{
			if(_instance == null){
				_instance = new GameDataManager ();
			}
			return _instance;
		}
	}

	XmlSaver xs = new XmlSaver ();

	public void Save(){
		DataMgr _dataMgr = DataMgr.instance;
		string dataFile = GetDataPath() + "/" + dataFileName; 
		string xmlString = xs.SerializeObject (_dataMgr, typeof(DataMgr));
		xs.CreateXML (dataFile, xmlString);
	}
	
	public void Load()
	{
		DataMgr _dataMgr = DataMgr.instance;
		string dataFile = GetDataPath() + "/" + dataFileName;

		if (xs.hasFile (dataFile)) {
			string xmlString = xs.LoadXML (dataFile);
			object o = xs.DeserializeObject (xmlString, typeof(DataMgr));
			DataMgr copy = o as DataMgr;

			// A file whose key differs from this device's identifier is ignored and left on disk
			// unchanged.
			if (copy.key == _dataMgr.key) {
				this.Mapping<DataMgr,DataMgr> (_dataMgr, copy);
			}
		} else {
			//file not exists 
			Save();
		}
	}

	private static string GetDataPath()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// On iOS, the last five characters and then the final path segment of dataPath are
			// removed, and Documents is appended.
			string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
			path = path.Substring(0, path.LastIndexOf('/'));
			return path + "/Documents";
		}
		if (Application.platform == RuntimePlatform.Android)
		{
			return Application.persistentDataPath;
		}
		return Application.dataPath;
	}

	public void Mapping<T,U>(T t,U u) where T: class where U: class
	{
		Type t2 = u.GetType ();
		Type t1 = typeof(T);
		var ps = t2.GetProperties ();
		foreach(var p in ps){
			//以instance为键的键值对不存储
			if(p.Name.Equals("instance")){
				continue;
			}

			PropertyInfo pp = t1.GetProperty (p.Name);
			if (pp != null && pp.GetType () == p.GetType ()) {
				pp.SetValue (t, p.GetValue (u));
			}
		}
	}
}
