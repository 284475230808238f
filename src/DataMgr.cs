/*
 * Holds the whole saved player state as one lazily created singleton: currencies, cards,
 * equipment, shop and lottery records, daily counters and sound switches. The constructor sets
 * first-run defaults and subscribes to the day-pass event. That handler resets the daily counters,
 * saves through GameDataManager and then broadcasts dayPassEnd. Lookup helpers find per-shop
 * records by shopId, and the cost and reward helpers dispatch on item id ranges, reading game
 * tables from TableDataMgr. The member methods act on DataMgr.instance rather than on the object
 * they are called on.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utilities;

public class DataMgr {

	/// <summary>
	/// Defaults to the device's unique identifier; GameDataManager.Load applies a saved file only
	/// when the file's key equals this value.
	/// </summary>
	public string key { get; set; }//本设备唯一
	public bool isNew { get; set; }//是否第一次玩，第一次玩不显示分享能力提示界面 
	
	public bool isAgree { get; set; }//是否同意用户协议

	private int kr;
	/// <summary>
	/// coin, diamond and breakSatrStone are plain pass-through properties over kr, ks and kt; as
	/// public properties they are among the values copied back on load.
	/// </summary>
	public int coin
	{
		get
		{ 
			return kr;
		}
		set
		{
			kr=value;
		}
	}//金币
	
	private int ks;
	public int diamond
	{
		get
		{
			return ks;
		}
		set
		{
			ks=value;
		}
	}//钻石

	private int kt;
	public int breakSatrStone
	{
		get
		{
			return kt;
		}
		set
		{
			kt=value;
		}
	}//合并利器代币

	public int level { get; set; }
	public List<Card> cards { get; set; }//玩家卡牌数据
	public List<int> monsterType { get; set; }//玩家目前获得的卡牌种类
	public List<int> fightMonster { get; set; }//上阵的怪物类型，最多3个空间位置为等级和3X3数组
	public int fightCount { get; set; }//出战次数

	public float onLineCoin { get; set; }//离线期间可获得的最大的金币数量
    public List<Equip> equipList { get; set; }//玩家已经装备的装备列表
    public List<Equip> equipBagList { get; set; }//玩家装备背包
	
	public int strongNum{ get; set; }//强化石

	public int lotteryCountToday { get; set; }//每日抽奖次数
	public string userId { get; set; }
	//背景音乐
	public bool musicOn { get; set; }
	public bool soundOn { get; set; }
	public int lstLoginTime { get; set; }

	public int adGetDiamondCountToday { get; set; }
	public int adGetDiamondCountTotal { get; set; }

	public List<LotteryCountInfo> lotteryCountInfos { get; set; }//抽奖次数
	public List<ShopLotteryInfo> shopLotteryInfos { get; set; }//抽奖数据
	public List<ShopItemOpenInfo> shopItemOpenInfos { get; set; }//金币随机

	/// <summary>
	/// Defaults for a first run; a loaded save later overwrites them property by property. Both key
	/// and userId take the device identifier.
	/// </summary>
	public DataMgr(){
		isNew = true;
		isAgree = false;
		key = SystemInfo.deviceUniqueIdentifier;
		coin = 0;
		diamond = 0;
		breakSatrStone = 0;
		level = 1;
		fightCount = 3;
		onLineCoin = 0;
		strongNum=0;
		lotteryCountToday = 0;
		musicOn = true;
		soundOn = true;
		cards = new List<Card> ();
		monsterType = new List<int> ();
		fightMonster = new List<int> ();
        equipList = new List<Equip>();
        equipBagList = new List<Equip>();
        userId = SystemInfo.deviceUniqueIdentifier;
		lstLoginTime = 0;
		adGetDiamondCountToday = 0;
		adGetDiamondCountTotal = 0;
		lotteryCountInfos = new List<LotteryCountInfo>();
        shopLotteryInfos = new List<ShopLotteryInfo>();
        shopItemOpenInfos = new List<ShopItemOpenInfo>();

        // Every DataMgr that is constructed subscribes OnDayPass, so the singleton handles the day
        // rollover from the moment it exists.
        EventCenter.AddListener(EventType.dayPass, new CallBack(OnDayPass));
	}

	/// <summary>
	/// Order matters: counters and per-shop lottery counts are cleared and lstLoginTime is stamped
	/// before saving, and dayPassEnd is broadcast only after the save, so listeners see a reset
	/// state that is already on disk. adGetDiamondCountTotal and shopLotteryInfos are kept.
	/// </summary>
	void OnDayPass()
	{
		lotteryCountToday = 0;
		lstLoginTime = TimeUtils.Now();
		adGetDiamondCountToday = 0;
		lotteryCountInfos.Clear();
		GameDataManager.instance.Save();
		EventCenter.Broadcast(EventType.dayPassEnd);
	}

	/// <summary>
	/// 检测商品解锁时间
	/// </summary>
	/// <param name="shopId"></param>
	/// <returns></returns>
	public LotteryCountInfo GetCountInfo(int shopId)
	{
		// Linear search by shopId; a missing entry is created with count 0 and stored, so callers
		// always get a live object they can increment. Because OnDayPass clears the list, every
		// shop's count starts again from 0 each day.
		LotteryCountInfo data = null;

		foreach(LotteryCountInfo item in lotteryCountInfos)
		{
			if(item.shopId == shopId)
			{
				data = item;
				break;
			}
		}

		//没有数据，创建
		if(data == null)
		{
			data = new LotteryCountInfo(shopId, 0);
			lotteryCountInfos.Add(data);
		}

		return data;
	}

	/// <summary>
	/// 商品抽奖信息
	/// </summary>
	/// <param name="shopId"></param>
	/// <returns></returns>
	public ShopLotteryInfo GetLotteryInfo(int shopId)
	{
		// Same find-or-create pattern as GetCountInfo, but OnDayPass does not clear these records,
		// so they persist across days.
		ShopLotteryInfo data = null;
		
		foreach(ShopLotteryInfo item in shopLotteryInfos)
		{
			if(item.shopId == shopId)
			{
				data = item;
				break;
			}
		}
		
		//没有数据，创建
		if(data == null)
		{
			data = new ShopLotteryInfo(shopId);
			shopLotteryInfos.Add(data);
		}
		
		return data;
	}

	/// <summary>
	/// 金币随机产出的物品信息
	/// </summary>
	/// <param name="shopId"></param>
	/// <returns></returns>
	public ShopItemOpenInfo GetOpenInfo(int shopId)
	{
		// Unlike the two lookups above, this one never creates an entry: it returns null when
		// there is no record for shopId, so callers must check.
		ShopItemOpenInfo data = null;

		foreach(ShopItemOpenInfo item in shopItemOpenInfos)
		{
			if(item.shopId == shopId)
			{
				data = item;
				break;
			}
		}

		return data;
	}

	/// <summary>
	/// 是否足够消耗：10000金币，10001钻石，10002合并利器代币，10003强化石
	/// </summary>
	/// <param name="itemId"></param>
	/// <param name="num"></param>
	/// <returns></returns>
	public bool IsNeed(int itemId, int num){
		// Ids 10000 to 10003 map to coin, diamond, breakSatrStone and strongNum; any other id
		// returns false. Example: IsNeed(10001, 50) with 30 diamonds gives false.
		bool flag = false;

		if(itemId == 10000){
			flag = (instance.coin >= num);
		}
		else if(itemId == 10001){
			flag = (instance.diamond >= num);
		}
		else if(itemId == 10002){
			flag = (instance.breakSatrStone >= num);
		}
		else if(itemId == 10003)
		{
			flag = (instance.strongNum >= num);
		}
		
		return flag;
	}

    /// <summary>
    /// Grants one reward by id. Currency ids 10000 to 10003 add num to the matching balance. Ids 1
    /// to 9999 add one new level-0 equipment to the bag, and ids 20001 to 29999 unlock a card type.
    /// Any other id changes nothing. For equipment and cards num is not read, so each call grants
    /// exactly one item.
    /// </summary>
    public void GetGroupReward(RewardInfo reward)
    {
        int id = reward.id;

        //金币
        if (id == 10000)
        {
            instance.coin += reward.num;
            return;
        }

        //钻石
        if (id == 10001)
        {
            instance.diamond += reward.num;
            return;
        }

        //合并利器宝石
        if (id == 10002)
        {
            instance.breakSatrStone += reward.num;
            return;
        }

        //强化石
        if (id == 10003)
        {
            instance.strongNum += reward.num;
            return;
        }

        Dictionary<string, object> excelData = null;
        // typeId is derived from id by ToolUtils.GetTypeId and is the key into the equips and
        // monsters tables.
        int typeId = ToolUtils.GetTypeId(id);

        //装备类型
        if (id >= 1 && id <= 9999)
        {
            excelData = TableDataMgr.Ins.equips[typeId];
            // The equipment takes its id and position from the table row rather than from the
            // reward id, and it gets a fresh uuid.
            Equip item = new Equip((int)excelData["id"], (int)excelData["position"], 0);//直接使用装备类型新建一个装备
            instance.equipBagList.Add(item);
            return;
        }

        //卡牌类型
        if (id >= 20001 && id <= 29999)
        {
            List<int> cardIds = null;
            Dictionary<int, Dictionary<string, object>> table = TableDataMgr.Ins.monsters;
            Dictionary<int, List<int>> cardTable = TableDataMgr.Ins.monsterType2Cards;
            List<Card> playerCards = instance.cards;
            List<int> monsterType = instance.monsterType;
            excelData = table[typeId];
            
            //重复抽中卡牌
            if (GetCard(typeId) != null)
            {
                // A card type the player already owns is converted into 100 breakSatrStone instead
                // of a second card.
                instance.breakSatrStone += 100;//发宝石转生石
                return;
            }

            // cardTable holds only the star-1 card ids of each type, as built by
            // TableDataMgr.InitData.
            cardIds = cardTable[typeId];
            // By the constructor's parameter order, this creates the card with 0 fragments, level
            // 1, star 1 and is_new 0.
            Card newCard = new Card(typeId, 0, 1, 1, cardIds.ToArray(), 0);//type 等级 碎片 星级

            // monsterType and cards are updated together, so each unlocked type appears once in
            // each list.
            monsterType.Add(typeId);
            playerCards.Add(newCard);
        }
    }

    /// <summary>
    /// 获取卡牌
    /// </summary>
    /// <param name="typeId"></param>
    /// <returns></returns>
    public Card GetCard(int typeId)
    {
        // Returns the first card whose typeId matches, or null when the type is not owned;
        // GetGroupReward relies on that null to recognise a new card.
        List<Card> cards = instance.cards;
        Card playerCard = null;
        foreach (Card item in cards)
        {
            if (item.typeId == typeId)
            {
                playerCard = item;
                break;
            }
        }

        return playerCard;
    }

	private static DataMgr _instance;
	public static DataMgr instance
	{
		get
		{
			// Created on first access with the constructor defaults; GameDataManager.Load copies
			// saved values into this same object instead of replacing it.
			if(_instance == null)
			{
				_instance = new DataMgr ();
			}
			return _instance;
		}
	}
}

/// <summary>
/// Per-type card record; the parameterless constructor leaves cardIds null.
/// </summary>
public class Card{
    public int typeId;//卡牌类型
    public int lv;//卡牌等级
    public int suipian;//碎片
    public int star;//星级
    public int[] cardIds;//对应类型的所有卡牌的ID，每个星级一个
    public int is_new;//新获得的打开界面时将看到‘新’的标志 1新 0不新

    public Card()
    {
        this.typeId = 1;
        this.suipian = 0;
        this.lv = 1;
        this.star = 1;
        this.is_new = 0;
    }

    public Card(int id, int suipian, int lv, int star, int[] cardIds, int is_new = 0)
    {
        typeId = id;
        this.suipian = suipian;
        this.lv = lv;
        this.star = star;
        this.cardIds = cardIds;
        this.is_new = is_new;
    }
}

public class Equip{
    public string uuid;//全局ID
	public int id;//装备ID
	public int position;//装备位置
	public int lv;//强化等级
    public int is_new;//新获得的标志

    public Equip()
    {
        // Every equipment gets a new GUID written as 32 hex digits without hyphens, so two items
        // with the same id stay distinguishable.
        this.uuid = System.Guid.NewGuid().ToString("N");
        this.id = 0;
        this.position = 0;
        this.lv = 0;
        this.is_new = 0;
    }

    /// <summary>
    /// This constructor leaves is_new at its default of 0.
    /// </summary>
    public Equip(int id, int position, int lv)
    {
        this.uuid = System.Guid.NewGuid().ToString("N");
        this.id = id;
        this.position = position;
        this.lv = lv;
    }
}

public class LotteryItemInfo{
	public int id;
	public int num;
	public float weight;
	
	/// <summary>
	/// Reads one table row; weight is parsed as an integer and then stored as a float.
	/// </summary>
	public void Parse(Dictionary<string, object> obj){
		id = int.Parse(obj["id"].ToString());
		num = int.Parse(obj["num"].ToString());
		weight = int.Parse(obj["weight"].ToString());
	}
}

public class LotteryCountInfo{
	public int shopId;
	public int count;

	public LotteryCountInfo(){
	}

	public LotteryCountInfo(int typeId, int num){
		shopId = typeId;
		count = num;
	}
}

public class ShopLotteryInfo{
	public int shopId;
	public int lstLotteryTime;
	public List<LotteryItemInfo> lotteryItemInfos = new List<LotteryItemInfo>();
	public List<LotteryItemInfo> extraItemInfos = new List<LotteryItemInfo>();
	public List<int> lotterySelectedIndexs = new List<int>();
	public ShopLotteryInfo(){}

	public ShopLotteryInfo(int typeId){
		shopId = typeId;
	}
}

public class ShopItemOpenInfo{
	public int shopId;
	public RewardInfo info;

	public ShopItemOpenInfo(){}

	/// <summary>
	/// info is still null at this point, so a new RewardInfo is always created here and filled from
	/// the row by RewardInfo.Parse.
	/// </summary>
	public ShopItemOpenInfo(int typeId, Dictionary<string, object> obj){
		shopId = typeId;
		if(info == null){
			info = new RewardInfo();
		}

		info.Parse(obj);
	}
}
