/*
 * Shows a level-up popup with the card at its current level beside the next level, and spends
 * coins to raise the level of every owned card of that type. InitUp stores the card and fills both
 * MonsterLv widgets; lvUp reads that stored card, so InitUp must run first. A level-up updates
 * levels, coin and onLineCoin in DataMgr, then saves and broadcasts. It then redraws through
 * InitUp without the open animation and sends an analytics record.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class MonsterUp : MonoBehaviour
{
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    Text MonsterName;
    Card dataItemSelf;
    GameObject monster;
    GameObject monsterHigh;
    GameObject upBtn;
    GameObject noUp;
    Text costText;
    MonsterLv item = new MonsterLv();
    MonsterLv itemHigh = new MonsterLv();

    private void Awake()
    {
        tableDataMgr = TableDataMgr.Ins;
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        MonsterName = this.transform.Find("Text").GetComponent<Text>();
        monster = transform.Find("Monster").gameObject;
        monsterHigh = this.transform.Find("MonsterHigh").gameObject;
        upBtn = this.transform.Find("up").gameObject;
        noUp = upBtn.transform.Find("noUp").gameObject;
        costText = upBtn.transform.Find("Text").GetComponent<Text>();
        item.getItem(monster);
        itemHigh.getItem(monsterHigh);
        upBtn.GetComponent<Button>().onClick.AddListener(() =>
        {
            lvUp();
        });
    }

    public void InitUp(Card dataItem,bool flag)
    { 
        if(flag)
        {
            this.transform.localScale = Vector3.zero;
            this.gameObject.SetActive(true);
            mySoundManager.PlaySound("open");
            transform.DOScale(Vector3.one, 0.3f);
        }
        dataItemSelf = dataItem;
        int id = dataItem.cardIds[0];
        Dictionary<string, object> cardData = tableDataMgr.cardList[id];
        Dictionary<string, object> monsterData = tableDataMgr.monsters[dataItem.typeId];
        // The price of going up from a level is the cost in lvCost at that level; for example,
        // level 4 charges lvCost[4]'s cost.
        Dictionary<string, object> lvData = tableDataMgr.lvCost[dataItem.lv];
        MonsterName.text = monsterData["name"].ToString();
        costText.text = lvData["cost"].ToString();
        // noUp covers the button when coins fall short or the card's level is 100; lvUp repeats this
        // test because clicks still arrive.
        if ((int)lvData["cost"] > dataMgr.coin || dataItem.lv == 100)
        {
            noUp.SetActive(true);
        }
        else
        {
            noUp.SetActive(false);
        }
        item.setItemData(id,dataItem.typeId,dataItem.lv,tableDataMgr,false);
        // The right-hand widget gets the same table entry at level plus one.
        itemHigh.setItemData(id,dataItem.typeId,dataItem.lv+1,tableDataMgr,true);
    }

    /// <summary>
    /// 升级
    /// </summary>
    public void lvUp()
    {
        int cost = (int)tableDataMgr.lvCost[dataItemSelf.lv]["cost"];
        if (dataMgr.coin < cost || dataItemSelf.lv == 100)
        {
            return;
        }
        mySoundManager.PlaySound("button");
        itemHigh.upSuccess();
        int lv = dataItemSelf.lv + 1;
        int typeId = dataItemSelf.typeId;
        // Every card with the same typeId gets the new level, not only the card on screen.
        foreach(Card card in dataMgr.cards)
        {
            if(card.typeId == typeId)
            {
                card.lv = lv;
            }
        }
        dataMgr.coin = dataMgr.coin - cost;
        // onLineCoin is recomputed after the levels change and before the broadcasts and Save, so
        // both already use the new rate.
        setOnLineCoin();
        EventCenter.Broadcast(EventType.coinAndDiamoned);
        GameDataManager.instance.Save();
        EventCenter.Broadcast<int,int>(EventType.lvUpSuccess,typeId, lv);
        EventCenter.Broadcast(EventType.cardRed);
        dataItemSelf.lv = lv;
        InitUp(dataItemSelf,false);
        AddLevelBury(typeId,lv);
    }

    public void setOnLineCoin()
    {
        // Reset to 0 first so repeated calls don't accumulate. It becomes the sum of pps for each
        // card's level; for example, two cards whose levels give 1.5 and 2 make 3.5.
        dataMgr.onLineCoin = 0;
        foreach (Card card in dataMgr.cards)
        {
            int itemLv = card.lv;
            float itemOnlineCoin = (float)tableDataMgr.lvCost[itemLv]["pps"];
            dataMgr.onLineCoin = dataMgr.onLineCoin + itemOnlineCoin;
        }
    }

    //行为埋点-升级
    public void AddLevelBury(int typeId,int level)
    {
        // Sends one card_level_up record holding card_type_id and card_level, wrapped in a
        // one-item list and sent with no callback.
        Dictionary<string, object> bury = new Dictionary<string, object>();
        bury.Add("type", "card_level_up");
        Dictionary<string, int> data = new Dictionary<string, int>();
        data.Add("card_type_id", typeId);
        data.Add("card_level", level);
        bury.Add("data", data);
        List<object> sendBuryList = new List<object>();
        sendBuryList.Add(bury);
        Http.HttpManager.instance.SendBuryReq(sendBuryList, null);
    }
}
