/*
 * Loads every game table once, on the first access to Ins, and builds two lookup indexes from
 * them. Each table maps a row id to that row's column dictionary, as produced by ReadExcelMgr.
 * monsterType2Cards lists the ids of each card type's star-1 cards, and shopItemType2Items lists
 * shop row ids by their type column. DataMgr.GetGroupReward reads equips, monsters and
 * monsterType2Cards.
 */
using System.Collections.Generic;
using UnityEngine;
using BestHTTP.JSON;
using Core.Utilities;

public class TableDataMgr {
	private static TableDataMgr instance;

	public static TableDataMgr Ins{
		get{
			if(instance == null){
				instance = new TableDataMgr ();
				// InitData runs inside the first Ins access, before the instance is returned, so
				// the first caller waits for all twelve tables to be read.
				instance.InitData ();
			}
			return instance;
		}
	}
	
	public Dictionary<int,Dictionary<string,object>> cardList = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> monsters = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> lvCost = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> towers = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> charges = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> skills = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> maps = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> times = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> equips = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> strongCost = new Dictionary<int, Dictionary<string, object>>();
	public Dictionary<int,Dictionary<string,object>> lucks = new Dictionary<int, Dictionary<string, object>>();

	public Dictionary<int,Dictionary<string,object>> shop = new Dictionary<int, Dictionary<string, object>>();

	public Dictionary<int, List<int>> monsterType2Cards = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> shopItemType2Items = new Dictionary<int, List<int>>();

	/// <summary>
	/// The tables must be read before the loops below, which walk cardList and shop.
	/// </summary>
	public void InitData(){
		ReadExcelMgr.ReadExcel("card", cardList);
		ReadExcelMgr.ReadExcel("monsterType", monsters);
		ReadExcelMgr.ReadExcel("lvup", lvCost);
		ReadExcelMgr.ReadExcel("tower", towers);
		ReadExcelMgr.ReadExcel("charge", charges);
		ReadExcelMgr.ReadExcel("skill", skills);
		ReadExcelMgr.ReadExcel("group", maps);
		ReadExcelMgr.ReadExcel("times", times);
		ReadExcelMgr.ReadExcel("equip", equips);
		ReadExcelMgr.ReadExcel("strong", strongCost);
		ReadExcelMgr.ReadExcel("luck", lucks);
		ReadExcelMgr.ReadExcel("shop", shop);

		int typeId = 0;
		int id = 0;
		List<int> item = null;
		// Example: card rows 101 (type 5, star 1), 102 (type 5, star 2) and 103 (type 5, star 1)
		// give monsterType2Cards[5] = [101, 103]. Values go through ToString and int.Parse, so a
		// column of any type that prints as an integer works.
		foreach(KeyValuePair<int,Dictionary<string,object>> entry in cardList){
			id = int.Parse(entry.Value["id"].ToString());
			typeId = int.Parse(entry.Value["type_id"].ToString());
			if(int.Parse(entry.Value["star"].ToString()) == 1){
				// TryGetValue sets item to null when the key is absent, which triggers the
				// creation of a new list.
				monsterType2Cards.TryGetValue(typeId, out item);
				if(item == null){
					item = new List<int>();
					monsterType2Cards.Add(typeId, item);
				}
				item.Add(id);
			}
		}

		item = null;
		int subId = 0;
		// Groups every shop row id under its type column, in table order and with no star filter.
		foreach(KeyValuePair<int,Dictionary<string,object>> entry in shop){
			subId = int.Parse(entry.Value["id"].ToString());
			typeId = int.Parse(entry.Value["type"].ToString());
			shopItemType2Items.TryGetValue(typeId, out item);
			if(item == null){
				item = new List<int>();
				shopItemType2Items.Add(typeId, item);
			}
			item.Add(subId);
		}
	}
	
	/// <summary>
	/// Debug helper that logs row 1001 and then the id of every row; it throws KeyNotFoundException
	/// when the table has no row 1001.
	/// </summary>
	public void print(Dictionary<int,Dictionary<string,object>> tableList) {
		Dictionary<string,object> entry = tableList[1001];
		Debug.Log ("excel-----分割线-------------");
		Debug.Log ("excel-----id----"+entry["id"]);
		Debug.Log ("excel-----name-------------" + entry["name"]);
		
		foreach (var item in tableList.Keys) {
			Dictionary<string,object> en = tableList[item];
			Debug.Log ("excel-----分割线-------------");
			Debug.Log ("excel-----id----"+en["id"]);
		}
	}
}
