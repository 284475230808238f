/*
 * Shows a star-upgrade popup that puts a card beside its next-star version and spends star stones
 * to raise the star of every owned card of that type. Init fills both MonsterItem widgets and
 * stores the card in dataItemSelf and the stone price in costInt. breakStar reads both, so Init
 * must run before the button is clicked. After an upgrade, the card data in DataMgr is changed,
 * saved and announced through EventCenter, then shown again by calling Init without the open
 * animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class MonsterBreak : MonoBehaviour
{
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    Text MonsterName;
    GameObject monster;
    GameObject monsterHigh;
    MonsterItem item = new MonsterItem();
    MonsterItem itemHigh = new MonsterItem();
    GameObject breakBtn;
    GameObject nobreak;
    Image cost;
    Text costText;
    int costInt;
    Card dataItemSelf;

    private void Awake()
    {
        tableDataMgr = TableDataMgr.Ins;
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        this.MonsterName = this.transform.Find("Text").GetComponent<Text>();
        monster = transform.Find("Monster").gameObject;
        monsterHigh = this.transform.Find("MonsterHigh").gameObject;
        breakBtn = this.transform.Find("break").gameObject;
        cost = breakBtn.transform.Find("suipian/cost").GetComponent<Image>();
        costText = breakBtn.transform.Find("suipian/Text").GetComponent<Text>();
        nobreak = breakBtn.transform.Find("nobreak").gameObject;
        // getItem must run once before any setItemData call, because it fills every Text and Image
        // reference that setItemData writes to; item shows the current card and itemHigh the
        // next-star card.
        item.getItem(monster);
        itemHigh.getItem(monsterHigh);
        breakBtn.GetComponent<Button>().onClick.AddListener(() =>
        {
            breakStar();
        });
    }

    /// <summary>
    /// 进阶弹窗显示
    /// </summary>
    /// <param name="dataItem">卡牌数据</param>
    /// <param name="flag">是否当前状态改变</param>
    public void Init(Card dataItem,bool flag)
    {
        // When flag is true the popup opens with a 0.3 s scale tween from zero; breakStar passes
        // false, so a refresh only rewrites the contents in place.
        if (flag)
        {
            this.transform.localScale = Vector3.zero;
            this.gameObject.SetActive(true);
            mySoundManager.PlaySound("open");
            transform.DOScale(Vector3.one, 0.3f);
        }
        // Stats and price come from the first of the card's four ids, while the top-star test uses
        // the card's own star field.
        int id = dataItem.cardIds[0];
        Dictionary<string, object> cardData = tableDataMgr.cardList[id];
        Dictionary<string, object> monsterData = tableDataMgr.monsters[dataItem.typeId];
        MonsterName.text = monsterData["name"].ToString();
        costInt = (int)cardData["next_star_item"];
        // The fill is the stone count divided by the price. For example, 30 stones against a price
        // of 60 gives 0.5, and Unity clamps anything above 1.
        cost.fillAmount = (dataMgr.breakSatrStone * 1f) / costInt;
        costText.text = dataMgr.breakSatrStone + "/" + cardData["next_star_item"].ToString();
        // nobreak covers the button when stones fall short or the card already has 5 stars.
        if (costInt > dataMgr.breakSatrStone || dataItem.star == 5)
        {
            nobreak.SetActive(true);
        }
        else
        {
            nobreak.SetActive(false);
        }
        
        item.setItemData(id, dataItem.typeId, dataItem.lv,tableDataMgr);
        // A next_star_id of 0 means there is no higher entry, so the right side repeats the
        // current card and the increase arrows are hidden.
        int idhigh = (int)cardData["next_star_id"] == 0 ? id : (int)cardData["next_star_id"];
        itemHigh.setItemData(idhigh,dataItem.typeId,dataItem.lv,tableDataMgr);
        if (idhigh != id)
        {
            Dictionary<string, object> cardDatahigh = tableDataMgr.cardList[(int)cardData["next_star_id"]];
            // The increase at the card's level is the base difference plus the level times the
            // growth difference. For example, life 100 to 150 with growth 10 to 12 at level 5
            // gives 50 + 5 × 2 = 60.
            int lifeData = (int)cardDatahigh["life"] - (int)cardData["life"] + (dataItem.lv * ((int)cardDatahigh["life_grow"] - (int)cardData["life_grow"]));
            int attackData = (int)cardDatahigh["attack"] - (int)cardData["attack"] + (dataItem.lv * ((int)cardDatahigh["attack_grow"] - (int)cardData["attack_grow"]));
            itemHigh.setUpData(lifeData, attackData);
        }
        else
        {
            itemHigh.NoBreak();
        }

        // Kept for breakStar, which reads its star, typeId and cardIds.
        dataItemSelf = dataItem;
    }

    /// <summary>
    /// 进阶
    /// </summary>
    public void breakStar()
    {
        // Repeats the Init condition, since a click still reaches this method while nobreak is
        // shown.
        if(dataItemSelf.star == 5 || dataMgr.breakSatrStone < costInt)
        {
            return;
        }
        mySoundManager.PlaySound("button");
        // The success label tween on the right-hand widget starts before any data changes.
        itemHigh.breakSuccess();
        int typeId = dataItemSelf.typeId;
        int star = dataItemSelf.star + 1;
        int[] ids = new int[4] ;
        // Every card sharing the typeId is upgraded, and each of its four ids is replaced by that
        // entry's next_star_id. ids ends up holding the new ids of the last matching card, and
        // those are what the event carries.
        foreach(Card card in dataMgr.cards)
        {
            if(typeId == card.typeId)
            {
                int[] cardIds = card.cardIds;
                int one = (int)tableDataMgr.cardList[cardIds[0]]["next_star_id"];
                int two = (int)tableDataMgr.cardList[cardIds[1]]["next_star_id"];
                int three = (int)tableDataMgr.cardList[cardIds[2]]["next_star_id"];
                int four = (int)tableDataMgr.cardList[cardIds[3]]["next_star_id"];
                ids = new int[4] { one, two, three, four};
                card.star = star;
                card.cardIds = ids;
            }
        }
        // Stones are taken before Save, so the saved data and the currency broadcast already
        // include the payment.
        dataMgr.breakSatrStone = dataMgr.breakSatrStone - costInt;
        EventCenter.Broadcast(EventType.coinAndDiamoned);
        GameDataManager.instance.Save();
        // Listeners receive typeId, the new star and the new ids, and cardRed is broadcast only
        // after the data has changed.
        EventCenter.Broadcast<int,int,int[]>(EventType.breakStarSuccess, typeId, star, ids);
        EventCenter.Broadcast(EventType.cardRed);
        dataItemSelf.star = star;
        // Re-running Init with the raised star refreshes the price, the nobreak cover and both
        // widgets without replaying the open tween.
        Init(dataItemSelf,false);
        AddStarBury(typeId,star);
    }

    //行为埋点-升星
    public void AddStarBury(int typeId,int star)
    {
        // Sends one analytics record with type card_star and data holding card_type_id and
        // card_star, wrapped in a one-item list and sent with no callback.
        Dictionary<string, object> bury = new Dictionary<string, object>();
        bury.Add("type", "card_star");
        Dictionary<string, int> data = new Dictionary<string, int>();
        data.Add("card_type_id", typeId);
        data.Add("card_star", star);
        bury.Add("data", data);
        List<object> sendBuryList = new List<object>();
        sendBuryList.Add(bury);
        Http.HttpManager.instance.SendBuryReq(sendBuryList, null);
    }
}

/// <summary>
/// Holds the UI references of one card widget that uses a fixed child layout, and writes a table
/// card entry into them.
/// </summary>
public class MonsterItem
{
    /// <summary>
    /// Monster图片
    /// </summary>
    public Image Monster;
    /// <summary>
    /// 生命
    /// </summary>
    public Text life;
    /// <summary>
    /// 攻击
    /// </summary>
    public Text attack;
    /// <summary>
    /// 等级
    /// </summary>
    public Text lv;
    /// <summary>
    /// 等级框
    /// </summary>
    public Image dengji;
    /// <summary>
    /// 星星
    /// </summary>
    public List<GameObject> stars;
    /// <summary>
    /// 技能
    /// </summary>
    public Text Skill;
    /// <summary>
    /// 生命上升
    /// </summary>
    public GameObject lifeUp;
    public Text lifeUpText;
    /// <summary>
    /// 攻击上升
    /// </summary>
    public GameObject atkUp;
    public Text attackUpText;
    /// <summary>
    /// 标签 进阶升级成功
    /// </summary>
    public GameObject success;

    public void getItem(GameObject go)
    {
        stars = new List<GameObject>();
        Monster = go.GetComponent<Image>();
        life = go.transform.Find("life_img/life").GetComponent<Text>();
        attack = go.transform.Find("attack_img/attack").GetComponent<Text>();
        lv = go.transform.Find("dengji/lv").GetComponent<Text>();
        dengji = go.transform.Find("dengji").GetComponent<Image>();
        // stars keeps the five lit-star objects in order, so setItemData can index them 0 to 4.
        stars.Add(go.transform.Find("Stars/star/lstar").gameObject);
        stars.Add(go.transform.Find("Stars/star2/lstar").gameObject);
        stars.Add(go.transform.Find("Stars/star3/lstar").gameObject);
        stars.Add(go.transform.Find("Stars/star4/lstar").gameObject);
        stars.Add(go.transform.Find("Stars/star5/lstar").gameObject);
        Skill = go.transform.Find("Skill").GetComponent<Text>();
        lifeUp = go.transform.Find("life_img/up").gameObject;
        lifeUpText = go.transform.Find("life_img/up/Text").GetComponent<Text>();
        atkUp = go.transform.Find("attack_img/up").gameObject;
        attackUpText = go.transform.Find("attack_img/up/Text").GetComponent<Text>();
        success = go.transform.Find("success").gameObject;
    }

    public void setItemData(int id,int typeId,int lvText, TableDataMgr tableDataMgr)
    {
        Dictionary<string, object> cardData = tableDataMgr.cardList[id];
        Dictionary<string, object> monsterData = tableDataMgr.monsters[typeId];
        Monster.sprite = Resources.Load<Sprite>("atlas/monsterCard/" + tableDataMgr.monsters[typeId]["img"]);
        // Each shown stat is the base plus growth times level. For example, life 100 with growth
        // 10 at level 3 gives 130.
        life.text = ((int)cardData["life"] + ((int)cardData["life_grow"] * lvText)).ToString();
        attack.text = ((int)cardData["attack"] + ((int)cardData["attack_grow"] * lvText)).ToString();
        lv.text = lvText.ToString();
        dengji.sprite = Resources.Load<Sprite>("atlas/lvColor/" + monsterData["duty"]);
        // Lights the first N stars, where N comes from the table entry's star column and not from
        // the card's star field.
        for (int i = 0; i < 5; i++)
        {
            stars[i].SetActive(false);
            if (i < (int)cardData["star"])
            {
                stars[i].SetActive(true);
            }
        }
        // A skill_id of 0 means no skill, so a fixed text is shown instead of a skills table
        // lookup.
        if ((int)cardData["skill_id"] != 0)
        {
            this.Skill.text = tableDataMgr.skills[(int)cardData["skill_id"]]["des"].ToString();
        }
        else
        {
            this.Skill.text = "无技能";
        }
    }

    /// <summary>
    /// Writes the increase numbers and shows lifeUp and atkUp, which NoBreak hides.
    /// </summary>
    public void setUpData(int lifeData,int attackData)
    {
        lifeUp.SetActive(true);
        atkUp.SetActive(true);
        lifeUpText.text = lifeData.ToString();
        attackUpText.text = attackData.ToString();
    }

    /// <summary>
    /// 设置为不能进阶
    /// </summary>
    public void NoBreak()
    {
        lifeUp.SetActive(false);
        atkUp.SetActive(false);
    }

    public void breakSuccess()
    {
        // The label is reset to y −20 before each run, so repeated clicks restart it from the same
        // place. It rises to 40 over 0.3 s, plays the lvup sound when the tween starts and hides
        // itself when done.
        success.transform.localPosition = new Vector3(0, -20, 0);
        success.SetActive(true);
        success.transform.DOLocalMoveY(40, 0.3f).OnPlay(() =>
        {
            MySoundManager.Insatnce.PlaySound("lvup");
        }).OnComplete(() =>
        {
            success.SetActive(false);
        });
    }
}
