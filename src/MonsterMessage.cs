/*
 * Fills an information panel for one Card: portrait, name, level frame, stars, star-stone
 * progress, description, four family portraits, and the stats and skill of the first family
 * member. Clicking a family portrait switches the stats to that member's table entry at the card's
 * shared level and moves the highlight. The two buttons hide the panel background and pass the
 * stored card in message to MonsterUp or MonsterBreak. InitMonsterMessage turns the background
 * back on the next time it runs, and closing hides the panel and broadcasts closeMonsterInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class MonsterMessage : MonoBehaviour
{
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    /// <summary>
    /// 怪兽图片
    /// </summary>
    Image monster;
    Text nmonsterName;
    List<GameObject> stars = new List<GameObject>();
    Image dengji;
    Text lv;
    Image jinduImage;
    Text jinduText;
    Text describe;
    GameObject lightOne;
    Image monsterSprOne;
    GameObject lightTwo;
    Image monsterSprTwo;
    GameObject lightThree;
    Image monsterSprThree;
    GameObject lightFour;
    Image monsterSprFour;
    Text life;
    Text attack;
    Text speed;
    Text skill;
    Button shengji;
    GameObject shengjiEnable;
    GameObject shengjiRed;
    Button tupo;
    GameObject tupoEnable;
    GameObject tupoRed;
    /// <summary>
    /// Assigned in the scene. Their MonsterBreak and MonsterUp components are fetched on each
    /// button click.
    /// </summary>
    public GameObject monsterBreak;
    public GameObject monsterUp;
    /// <summary>
    /// The card currently shown. InitMonsterMessage replaces it and the upgrade panels receive this
    /// same object, so their changes to star or level land on it.
    /// </summary>
    public Card message = new Card();

    private void Awake()
    {
        tableDataMgr = TableDataMgr.Ins;
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        // Every reference comes from a fixed child path found once here, so the panel's prefab
        // hierarchy must keep these names.
        this.monster = this.transform.Find("background/Monster").GetComponent<Image>();
        this.nmonsterName = this.transform.Find("background/Monster/name").GetComponent<Text>();
        dengji = this.transform.Find("background/Monster/dengji").GetComponent<Image>();
        this.lv = dengji.transform.Find("Text").GetComponent<Text>();
        stars.Add(this.transform.Find("background/Monster/Stars/star/lstar").gameObject);
        stars.Add(this.transform.Find("background/Monster/Stars/star2/lstar").gameObject);
        stars.Add(this.transform.Find("background/Monster/Stars/star3/lstar").gameObject);
        stars.Add(this.transform.Find("background/Monster/Stars/star4/lstar").gameObject);
        stars.Add(this.transform.Find("background/Monster/Stars/star5/lstar").gameObject);
        jinduImage = this.transform.Find("background/Monster/suipian/jingdu").GetComponent<Image>();
        jinduText = this.transform.Find("background/Monster/suipian/jinduText").GetComponent<Text>();
        describe = this.transform.Find("background/Monster/describe").GetComponent<Text>();
        lightOne = this.transform.Find("background/Message/MonsterFamily/one/light").gameObject;
        monsterSprOne = this.transform.Find("background/Message/MonsterFamily/one/monsterSpr").GetComponent<Image>();
        lightTwo = this.transform.Find("background/Message/MonsterFamily/two/light").gameObject;
        monsterSprTwo = this.transform.Find("background/Message/MonsterFamily/two/monsterSpr").GetComponent<Image>();
        lightThree = this.transform.Find("background/Message/MonsterFamily/three/light").gameObject;
        monsterSprThree = this.transform.Find("background/Message/MonsterFamily/three/monsterSpr").GetComponent<Image>();
        lightFour = this.transform.Find("background/Message/MonsterFamily/four/light").gameObject;
        monsterSprFour = this.transform.Find("background/Message/MonsterFamily/four/monsterSpr").GetComponent<Image>();
        life = this.transform.Find("background/Message/message/life_img/life").GetComponent<Text>();
        attack = this.transform.Find("background/Message/message/attck_img/attack").GetComponent<Text>();
        speed = this.transform.Find("background/Message/message/speed_img/speed").GetComponent<Text>();
        skill = this.transform.Find("background/Message/message/skill_img/skill").GetComponent<Text>();
        shengji = this.transform.Find("background/Button/shengji").GetComponent<Button>();
        shengjiEnable = shengji.transform.Find("shengjiEnable").gameObject;
        shengjiRed = shengji.transform.Find("shengjiRed").gameObject;
        tupo = this.transform.Find("background/Button/tupo").GetComponent<Button>();
        tupoEnable = tupo.transform.Find("tupoEnable").gameObject;
        tupoRed = tupo.transform.Find("tupoRed").gameObject;
        // Both buttons are bound once here; their handlers return early while the matching cover
        // object is active.
        Core.Utilities.UIUtils.BindBtnListener(shengji, openUpPanel);
        Core.Utilities.UIUtils.BindBtnListener(tupo, openBreakPanel);
    }

    /// <summary>
    /// 怪兽信息面板显示
    /// </summary>
    /// <param name="item">卡牌数据</param>
    public void InitMonsterMessage(Card item)
    {
        // Every call replays the 0.3 s scale-in from zero, even when the panel is already open.
        mySoundManager.PlaySound("open");
        this.transform.localScale = Vector3.zero;
        this.gameObject.SetActive(true);
        transform.DOScale(Vector3.one, 0.3f);
        message = item;
        // Stats, stone price and skill start from the first of the four ids; the family buttons
        // can switch to the other three.
        int id = item.cardIds[0];
        Dictionary<string, object> cardData = tableDataMgr.cardList[id];
        Dictionary<string, object> monsterData = tableDataMgr.monsters[item.typeId];
        // lvCost is keyed by the current level, and its cost column is what levelling up from that
        // level charges, as in MonsterUp.
        Dictionary<string, object> lvData = tableDataMgr.lvCost[item.lv];
        // Re-enables the background that openUpPanel or openBreakPanel hid.
        transform.Find("background").gameObject.SetActive(true);
        monster.sprite = Resources.Load<Sprite>("atlas/monsterCard/" + tableDataMgr.monsters[item.typeId]["img"]);
        nmonsterName.text = monsterData["name"].ToString();
        dengji.sprite = Resources.Load<Sprite>("atlas/lvColor/" + monsterData["duty"]);
        lv.text = item.lv.ToString();
        //设置碎片
        if ((int)cardData["star"] < 5)
        {
            jinduText.gameObject.SetActive(true);
            jinduImage.gameObject.SetActive(true);
            // Progress shows stones over next_star_item. For example, 45 stones against 90 shows
            // 45/90 and a half-filled bar.
            jinduText.text = dataMgr.breakSatrStone + "/" + cardData["next_star_item"].ToString();
            jinduImage.fillAmount = (dataMgr.breakSatrStone * 1f) / (int)cardData["next_star_item"];
        }
        else
        {
            jinduText.gameObject.SetActive(false);
            jinduImage.gameObject.SetActive(false);
        }
        describe.text = monsterData["des"].ToString();
        // The lit stars come from the card's own star field, whereas the stone check above reads
        // the table star column.
        for (int i = 0; i < 5; i++)
        {
            stars[i].SetActive(false);
            if (i < item.star)
            {
                stars[i].SetActive(true);
            }
        }

        // family must hold at least four resource names and positionX at least four numbers as
        // strings, matched by index to the four portraits.
        string[] monsterFamily = (string[])monsterData["family"];
        monsterSprOne.sprite = Resources.Load<Sprite>("atlas/monsterFamily/" + monsterFamily[0]);
        // SetNativeSize runs before setTmpHight, so the heights measured there are the sprites'
        // own sizes.
        monsterSprOne.SetNativeSize();
        monsterSprTwo.sprite = Resources.Load<Sprite>("atlas/monsterFamily/" + monsterFamily[1]);
        monsterSprTwo.SetNativeSize();
        monsterSprThree.sprite = Resources.Load<Sprite>("atlas/monsterFamily/" + monsterFamily[2]);
        monsterSprThree.SetNativeSize();
        monsterSprFour.sprite = Resources.Load<Sprite>("atlas/monsterFamily/" + monsterFamily[3]);
        monsterSprFour.SetNativeSize();
        Image[] monsterCards = new Image[4] { monsterSprOne, monsterSprTwo, monsterSprThree, monsterSprFour };
        string[] positionArr = (string[])monsterData["positionX"];
        setTmpHight(monsterCards, positionArr);
        // Each stat is base plus level times growth. For example, attack 20 with growth 4 at level
        // 10 gives 60.
        life.text = ((int)cardData["life"] + (message.lv * (int)cardData["life_grow"])).ToString();
        attack.text = ((int)cardData["attack"] + (message.lv * (int)cardData["attack_grow"])).ToString();
        speed.text = cardData["speed"].ToString();
        if ((int)cardData["skill_id"] != 0)
        {
            skill.text = tableDataMgr.skills[(int)cardData["skill_id"]]["des"].ToString();
        }
        else
        {
            skill.text = "无技能";
        }
        
        //判断进阶、升级按钮是否可用
        shengjiRed.SetActive(dataMgr.coin >= (int)lvData["cost"] && item.lv < 100);
        tupoRed.SetActive((int)cardData["star"] < 5 && !(dataMgr.breakSatrStone < (int)cardData["next_star_item"]));
        // Listeners are cleared first because this method runs on every open. Otherwise each open
        // would add another closure, and one click would switch several times using older cards.
        monsterSprOne.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        monsterSprOne.gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            switchMonsterInfo(item.cardIds[0],lightOne);
        });
        monsterSprTwo.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        monsterSprTwo.gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            switchMonsterInfo(item.cardIds[1],lightTwo);
        });
        monsterSprThree.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        monsterSprThree.gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            switchMonsterInfo(item.cardIds[2],lightThree);
        });
        monsterSprFour.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        monsterSprFour.gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            switchMonsterInfo(item.cardIds[3],lightFour);
        });
    }

    /// <summary>
    /// 设置探索怪兽列表位置
    /// </summary>
    /// <param name="imgs">怪兽集合</param>
    private void setTmpHight(Image[] imgs,string[] positionArr)
    {
        float maxHeight = 0;
        int k = 0;
        foreach (Image item in imgs)
        {
            // Pins each portrait to its parent's bottom edge at its current height, sets its x
            // from positionArr parsed as a float, and keeps the tallest height.
            item.transform.transform.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, item.rectTransform.rect.height);
            item.transform.localPosition = new Vector3(float.Parse(positionArr[k]), item.transform.localPosition.y, item.transform.localPosition.z);
            if (item.rectTransform.rect.height > maxHeight)
            {
                maxHeight = item.rectTransform.rect.height;
            }
            k++;
        }
        // The highlight starts on the first member, and all four lights are sized to the tallest
        // portrait so they match whichever member is selected.
        setLight(lightOne);
        lightOne.transform.transform.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight);
        lightTwo.transform.transform.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight);
        lightThree.transform.transform.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight);
        lightFour.transform.transform.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight);
    }

    public void openUpPanel()
    {
        // While shengjiEnable is active the click is ignored.
        if (shengjiEnable.activeInHierarchy)
        {
            return;
        }
        mySoundManager.PlaySound("button");
        // Hiding only the background leaves this panel object active, and InitMonsterMessage
        // re-enables the background on the next open.
        transform.Find("background").gameObject.SetActive(false);
        monsterUp.GetComponent<MonsterUp>().InitUp(message,true);
    }

    public void openBreakPanel()
    {
        // While tupoEnable is active the click is ignored.
        if (tupoEnable.activeInHierarchy)
        {
            return;
        }
        mySoundManager.PlaySound("button");
        transform.Find("background").gameObject.SetActive(false);
        // A flag of true makes MonsterBreak play its open animation.
        monsterBreak.GetComponent<MonsterBreak>().Init(message,true);
    }

    public void closeMonsterInfo()
    {
        mySoundManager.PlaySound("close");
        this.gameObject.SetActive(false);
        // Other screens learn of the close only through this event; no card data changes here.
        EventCenter.Broadcast(EventType.closeMonsterInfo);
    }

    /// <summary>
    /// 切换怪兽信息
    /// </summary>
    /// <param name="id">怪兽id</param>
    /// <param name="light">怪兽高亮</param>
    public void switchMonsterInfo(int id,GameObject light)
    {
        // The level comes from message because all members of a type share one level, so only the
        // table entry changes. For example, level 10 gives each member its own base plus 10 × its
        // growth.
        mySoundManager.PlaySound("button");
        Dictionary<string, object> cardData = tableDataMgr.cardList[id];
        life.text = life.text = ((int)cardData["life"] + (message.lv * (int)cardData["life_grow"])).ToString();
        attack.text = ((int)cardData["attack"] + (message.lv * (int)cardData["attack_grow"])).ToString();
        speed.text = cardData["speed"].ToString();
        if ((int)cardData["skill_id"] != 0)
        {
            skill.text = tableDataMgr.skills[(int)cardData["skill_id"]]["des"].ToString();
        }
        else
        {
            skill.text = "无技能";
        }
        setLight(light);
    }

    private void setLight(GameObject light)
    {
        // All four lights are turned off before one is turned on, so exactly one stays lit.
        lightOne.SetActive(false);
        lightTwo.SetActive(false);
        lightThree.SetActive(false);
        lightFour.SetActive(false);
        light.SetActive(true);
    }
}
