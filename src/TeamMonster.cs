/*
 * Drives one card slot in the team screen's scrolling list. Awake caches child objects by fixed
 * hierarchy paths, so the prefab must keep those names. InitItem fills the slot from a Card, or
 * shows the weihuode panel when the card is null. Pressing shangzhen broadcasts this slot through
 * EventCenter for the team screen to handle, and setShangzhenBtn swaps between the two button
 * states. setCardRed works out the upgrade and new-card markers from table data and the player's
 * coin and breakSatrStone counts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/**
 * 布阵界面怪物item
 */
public class TeamMonster : MonoBehaviour
{
    private DataMgr dataMgr;
    private TableDataMgr tableDataMgr;

    private MySoundManager mySoundManager;

    /// <summary>
    /// Null when the slot's monster is not collected; setCardRed returns early in that case.
    /// </summary>
    public Card itemData;

    public int typeId;

    public GameObject yihuode { set; get; }

    private GameObject weihuode { set; get; }

    //怪物等级背景图
    private Image dengji { set; get; }
    //怪物等级
    private Text lv { set; get; }
    //上阵按钮
    private Button shangzhen { set; get; }
    //已上阵状态按钮
    private Button yishangzhen { set; get; }

    //星星 根据怪物数据显示几个星星
     private List<GameObject> stars { set; get; }

    public GameObject red;
    //新卡红点
    public GameObject newCard;  

    void Awake()
    {
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;
        mySoundManager = MySoundManager.Insatnce;
        stars = new List<GameObject>();
        yihuode = this.transform.Find("yihuode").gameObject;
        weihuode = this.transform.Find("weihuode").gameObject;
        dengji = this.transform.Find("yihuode/dengji").GetComponent<Image>();
        lv = this.transform.Find("yihuode/dengji/lv").GetComponent<Text>();
        shangzhen = this.transform.Find("yihuode/Button/shangzhen").GetComponent<Button>();
        yishangzhen = transform.Find("yihuode/Button/yishangzhen").GetComponent<Button>();

        // Order matters: InitItem shows the first item.star entries, so star through star5 must be
        // added in this sequence.
        stars.Add(this.transform.Find("yihuode/stars/star/Image").gameObject);
        stars.Add(this.transform.Find("yihuode/stars/star2/Image").gameObject);
        stars.Add(this.transform.Find("yihuode/stars/star3/Image").gameObject);
        stars.Add(this.transform.Find("yihuode/stars/star4/Image").gameObject);
        stars.Add(this.transform.Find("yihuode/stars/star5/Image").gameObject);

        red = transform.Find("yihuode/red").gameObject;
        newCard = transform.Find("yihuode/newCard").gameObject;

        // Only shangzhen is bound here; the click on the yihuode button is bound by TeamUI.setUI.
        Core.Utilities.UIUtils.BindBtnListener(shangzhen, OnClickShangZhen);
    }

    /**
     * 初始化
     */
    public void InitItem(Card item, int typeId)
    {
        this.typeId = typeId;
        this.itemData = item;
        if (item == null)
        {
            yihuode.SetActive(false);
            weihuode.SetActive(true);
        }
        else
        {
            yihuode.SetActive(true);
            weihuode.SetActive(false);
            // Looks the row up by the card's own typeId; setUI passes the same value as the typeId
            // argument.
            var tableData = tableDataMgr.monsters[item.typeId];

            yihuode.GetComponent<Image>().sprite = Resources.Load<Sprite>("atlas/monsterCard/" + tableData["img"]);
            dengji.sprite = Resources.Load<Sprite>("atlas/lvColor/" + tableData["duty"]);

            lv.text = item.lv+"";
            // Every star is hidden first, then indices below item.star are shown; e.g. star 3
            // shows stars[0] to stars[2]. The loop caps the display at five.
            for(int i = 0; i < 5; i++)
            {
                stars[i].SetActive(false);
                if(i<item.star)
                    stars[i].SetActive(true);
            }

            //判断怪物是否在
            if (dataMgr.fightMonster.Contains(item.typeId))
            {
                // A typeId present in fightMonster shows the yishangzhen state instead of
                // shangzhen.
                setShangzhenBtn(true);
            }
            else
                setShangzhenBtn(false);

            setCardRed();
            // Broadcast once for every collected slot each time InitItem runs.
            EventCenter.Broadcast(EventType.cardRed);
        }
       
    }

    /**
     * 上阵按钮事件绑定
     */
    public void OnClickShangZhen()
    {
        mySoundManager.PlaySound("button", false, 1);
        // TeamUI.preapreShangzhen receives this instance and builds a placement clone from it.
        EventCenter.Broadcast<TeamMonster>(EventType.shangZhenMonster,this);
    }

    /**
     * 已上阵按钮按下
     */
    public void OnClickYiShangZhen()
    {
        // Matching fightMonster entries are set to 0 rather than removed, so the list keeps its
        // length and order.
        for (int i = 0; i < dataMgr.fightMonster.Count; i++)
        {
            if (dataMgr.fightMonster[i] == itemData.typeId)
            {
                dataMgr.fightMonster[i] = 0;
                shangzhen.gameObject.SetActive(true);
                yishangzhen.gameObject.SetActive(false);
            }
        }
    }

    /**
     * 设置上阵按钮显示状态
     */
    public void setShangzhenBtn(bool flag)
    {
        yishangzhen.gameObject.SetActive(flag);
        shangzhen.gameObject.SetActive(!flag);
    }

    /**
     * 删除button事件
     */
    public void removeButton()
    {
        // Called on the clone TeamUI makes, so the copy cannot raise another shangzhen broadcast.
        // Listeners are removed first, then both Button components are destroyed.
        shangzhen.onClick.RemoveAllListeners();
        yihuode.GetComponent<Button>().onClick.RemoveAllListeners();
        Destroy(shangzhen.GetComponent<Button>());
        Destroy(yihuode.GetComponent<Button>());
    }

    /**
     * 是否显示红点
     */
    public void setCardRed()
    {
        var lvCost = tableDataMgr.lvCost;
        var cardList = tableDataMgr.cardList;

       
        // An empty slot returns here with both markers left as they were.
        if (itemData == null) return;

        //升级红点
        bool lvRed = false;
        bool newCardSign = false;
        // is_new 0 marks an unseen card: the new-card marker shows, and saveCardRed writes is_new
        // 1 into the matching dataMgr.cards entry and saves.
        if (itemData.is_new == 0) { newCardSign = true;  saveCardRed(); }
      

            // Upgrade marker when the coin cost for the current level is affordable and lv is
            // below 100; e.g. lv 10 with cost 500 and 600 coins sets it.
            if ((int)lvCost[itemData.lv]["cost"] <= dataMgr.coin && itemData.lv < 100)
            lvRed = true;

        // The same marker also lights when breakSatrStone covers next_star_item of the first card
        // id and that card's star is below 5; either condition alone is enough.
        if ((int)cardList[itemData.cardIds[0]]["next_star_item"] <= dataMgr.breakSatrStone && (int)cardList[itemData.cardIds[0]]["star"] < 5)
            lvRed = true;
    
        red.SetActive(lvRed);
        newCard.SetActive(newCardSign);
    }

    /**
     * 保存红点状态
     */
    public void saveCardRed()
    {
        // Stops at the first card with the same typeId; the save runs only when a match is found.
        foreach (var item in dataMgr.cards)
        {
            if (item.typeId == itemData.typeId)
            {
                item.is_new = 1;
                GameDataManager.instance.Save();
                break;
            }
        }
    }
}
