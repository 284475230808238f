/*
 * Loads whitespace-separated text tables from Resources/DataExcel and turns each row into a
 * dictionary keyed by column name. Each row is stored under the integer in its first column. A
 * helper also wraps a string in a readable in-memory stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.Utilities;
using UnityEngine;

public class ReadExcelMgr {
	private static string path = "DataExcel/";

	public static void ReadExcel(string name,Dictionary<int,Dictionary<string,object>> tableList)
	{
		TextAsset textAsset = Resources.Load (path+name, typeof(TextAsset)) as TextAsset;
		// Trailing line breaks are dropped, so a file that ends in a newline has no empty last row.
		string[] lines = textAsset.text.TrimEnd().Split ('\n');
	
		// Row 0 gives the column names and row 1 their types, and data starts at row 2. Example:
		// names "id lv cost", types "int int arr" and row "1001 5 1,2" give key 1001 mapped to
		// {id:1001, lv:5, cost:["1","2"]}.
		string[] head = System.Text.RegularExpressions.Regex.Split(lines[0],@"\s+",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		string[] types = System.Text.RegularExpressions.Regex.Split(lines[1],@"\s+",System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		for(int i = 2;i < lines.Length;i++)
		{
			Dictionary<string,object> obj = new Dictionary<string, object> ();
			string[] valuestr = System.Text.RegularExpressions.Regex.Split(lines[i],@"\s+",System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			int id = int.Parse(valuestr[0]);

			// A column whose type is none of the five listed is skipped.
			for (int j = 0; j < valuestr.Length; j++) {
				if(types[j].Equals("int")){
					int v = int.Parse(valuestr[j]);
					obj.Add(head[j],v);
				}
				else if(types[j].Equals("string")){
					string v = valuestr[j];
					obj.Add(head[j],v);
				}
				else if(types[j].Equals("float")){
					float v = float.Parse(valuestr[j]);
					obj.Add(head[j],v);
				}
				else if(types[j].Equals("arr")){
					string[] v = valuestr[j].Split(',');
					obj.Add(head[j], v);
				}
				else if(types[j].Equals("json")){
					object v = BestHTTP.JSON.Json.Decode(valuestr[j]);
					obj.Add(head[j], v);
				}
			}
			// A repeated id throws, because Dictionary.Add rejects duplicate keys.
			tableList.Add (id,obj);
		}
	}

	private static string GetDataPath()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
			path = path.Substring(0, path.LastIndexOf('/'));
			return path + "/Documents";
		}
		if (Application.platform == RuntimePlatform.Android)
		{
			return Application.persistentDataPath;
		}
		return Application.persistentDataPath;
	}

	public static Stream GenerateStreamFromString(string s)
	{
		MemoryStream stream = new MemoryStream();
		StreamWriter writer = new StreamWriter(stream);
		writer.Write(s);
		writer.Flush();
		// Rewinding to 0 lets a reader start at the written text; the writer is not disposed,
		// because disposing it would also close the stream.
		stream.Position = 0;
		return stream;
	}
}
