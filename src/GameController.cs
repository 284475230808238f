/*
 * Runs a merge board of Item cards laid out in a tableRow by tableColumn grid, together with the
 * bottom tab bar, level-clear rewards and analytics events. Awake finds the scene objects and
 * primes the Item prefab, then Start builds the grid with InitGame, which restores saved cells
 * from staticDataMgr.allItemAttrs except on levels where level % 5 == 1. FillSameItemsList finds
 * a straight run of three, ManipulateBoomList replaces it with one higher-tier card, ItemsDrop and
 * CreateNewItem compact and refill the columns, and AllBoom looks for cascades. Every step that
 * moves or removes a card keeps allItems, allPos and staticDataMgr.allItemAttrs in step, and
 * operationTime blocks tab and skill input while that chain runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Core.Utilities;
using Core.UI;
using TowerDefense.Level;
using TowerDefense.Game;

/// <summary>
/// The static instance field points at the most recently awakened controller. The scene must
/// contain the GameUI canvas, the two named cameras and every object InitTrans looks up by path.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// 数据仓库
    /// </summary>
    private DataMgr dataMgr;

    /// <summary>
    /// 表格数据仓库
    /// </summary>
    private TableDataMgr tableDataMgr;

    /// <summary>
    /// 静态数据仓库
    /// </summary>
    private StaticDataMgr staticDataMgr;

    /// <summary>
    /// LazyLoad takes this from the LevelManager singleton, and only when it is not set yet. Start
    /// then hooks ToSuccess onto its levelFailed event.
    /// </summary>
    protected LevelManager m_LevelManager;

    // 设计的表格的行数
    [SerializeField]
    [Range(4, 8)]
    public int tableRow = 7;

    // 设计的表格的列数
    [SerializeField]
    [Range(4, 8)]
    public int tableColumn = 7;

    // 参照的设计列数
    [SerializeField]
    [Range(4, 8)]
    public int designRow = 6;

    // 参照的设计行数
    [SerializeField]
    [Range(4, 8)]
    public int designColumn = 6;

    //偏移的距离
    public Vector2 offset = new Vector2(0, 0);

    /// <summary>
    /// Awake assigns this after addItemMondel, so the Awake of a later GameController overwrites
    /// it.
    /// </summary>
    public static GameController instance;

    /// <summary>
    /// 随机数大小
    /// </summary>
    public int randomSprites;

    /// <summary>
    /// 每个格的背景随机数组
    /// </summary>
    public Sprite[] randomBackGround;

    /// <summary>
    /// 每个格的颜色变化数组
    /// </summary>
    public Sprite[] backGroundColor;

    /// <summary>
    /// Live cards indexed [row, column]. Row 0 is the lowest on screen because InitGame gives
    /// higher rows a larger y. A null cell holds a consumed card that has not been refilled yet.
    /// </summary>
    public Item[,] allItems = null;

    /// <summary>
    /// Local centre of every cell. InitGame writes it once, and merges, drops, refills and both
    /// guidance hands use it as their target.
    /// </summary>
    public Vector3[,] allPos = null;

    /// <summary>
    /// Scratch list shared by getAllDirectionItemBoom and getItemBoom. FillSameItemsList clears it
    /// before each use, so its contents only hold during one check.
    /// </summary>
    public List<Item> sameItemsList;

    /// <summary>
    /// AllBoom reads its Count after each CheckAroundBoom call, and the diagonal branch of
    /// FillSameItemsList appends to it.
    /// </summary>
    public List<Item> boomList;

    /// <summary>
    /// 是否处于连消等待状态
    /// </summary>
    public float operationTime = 0;

    /// <summary>
    /// 是否处于堆爆、爆炸、连击中
    /// </summary>
    public bool isOperation;

    /// <summary>
    /// 直接爆炸
    /// </summary>
    public bool allBoom;

    /// <summary>
    /// 伤害飘字预制体
    /// </summary>
    public GameObject hgChgItem;

    float itemSize;

    /// <summary>
    /// Width of the canvas reference resolution, set by InitScreen, so all layout maths works in
    /// canvas units rather than device pixels.
    /// </summary>
    float screenWidth;

    float screenHeight;

    /// <summary>
    /// Lifetime of the combo display in seconds. checkComboCount resets it to 2, and Update hides
    /// the combo and zeroes comnboCount once it runs out.
    /// </summary>
    public float timer = 2f;

    /// <summary>
    /// Counts setCurrentItem attempts for the cell being built. InitGame resets it before each new
    /// cell, and setCurrentItem stops trying once it passes randomSprites.
    /// </summary>
    private int structCount;

    public GameObject board;

    /// <summary>
    /// 连击计数
    /// </summary>
    private List<int> comboList = new List<int>();

    /// <summary>
    /// ManipulateBoomList raises this by one per merge. Update zeroes it once 2 s pass without a
    /// merge, so merges less than 2 s apart keep adding up.
    /// </summary>
    public int comnboCount = 0;

    /// <summary>
    /// 冰冻技能图标
    /// </summary>
    public Sprite box;

    /// <summary>
    /// 斜向连击
    /// </summary>
    public bool isSlant;

    /// <summary>
    /// ids[k] is the starting card id for fightMonster[k]. CreateNewItem, setCurrentItem and the
    /// retargeting in toFight index it by the fighter index.
    /// </summary>
    public List<int> ids;

    /// <summary>
    /// 奖励界面
    /// </summary>
    private List<GameObject> rewards = new List<GameObject>();

    /// <summary>
    /// 商店开启关数
    /// </summary>
    public int shopOpenLevel;

    /// <summary>
    /// 装备开启关数
    /// </summary>
    public int equipmentOpenLevel;

    /// <summary>
    /// 分组开启关数
    /// </summary>
    public int groupOpenLevel;

    /// <summary>
    /// 技能开启关数
    /// </summary>
    public int skillOpenLevel;

    /// <summary>
    /// 时间控制器
    /// </summary>
    private TimeCtrl timeCtrl;

    /// <summary>
    /// Update advances this with the frame delta, and only while it is non-null.
    /// </summary>
    private Timer time;

    /// <summary>
    /// 技能快速计时
    /// </summary>
    float iceNum;
    /// <summary>
    /// 手指快速计时
    /// </summary>
    float changeNum;

    /// <summary>
    /// Prefab loaded in Awake. addItemMondel, setCardModel and setCardIds write into its Item, and
    /// every board card is instantiated from it, so those writes reach new cards.
    /// </summary>
    GameObject ItemGameObject;

    MySoundManager mySoundManager;

    /// <summary>
    /// 最近一次在前台的时间
    /// </summary>
    float lstFocusTime = 0;

    /// <summary>
    /// The tab currently shown. The tab-switch methods compare against it to ignore repeat clicks,
    /// and UpdFuncTab hides it before another tab is shown.
    /// </summary>
    private GameFuncTab funcTab = GameFuncTab.Fight;

    /// <summary>
    /// Target that flyCoin sends each coin to after its hop.
    /// </summary>
    Transform coinPostion;

    GameObject canvas;

    /// <summary>
    /// 去下一关按钮
    /// </summary>
    private Button GoToNext_Btn;

    /// <summary>
    /// 场景相机
    /// </summary>
    Camera Scene_Camera;
    /// <summary>
    /// UI相机
    /// </summary>
    Camera UI_Camera;

    /// <summary>
    /// 连击
    /// </summary>
    private Text comboText;
    /// <summary>
    /// checkComboCount shows this, and Update hides it when timer runs out.
    /// </summary>
    public GameObject combo;
    /// <summary>
    /// Awake sets its onComplete to replay combo counts that were queued while it was playing.
    /// </summary>
    private DOTweenAnimation comboTwn;

    /// <summary>
    /// 伤害特效挂载
    /// </summary>
    GameObject HpChgMount_Go;
    /// <summary>
    /// 通关音效播放器
    /// </summary>
    private AudioSource TongGuan_Ad;

    /// <summary>
    /// 奖励面板
    /// </summary>
    GameObject rewardBg;
    /// <summary>
    /// 卡牌奖励
    /// </summary>
    GameObject Card1_Go;

    GameObject Card2_Go;

    GameObject Card3_Go;
    /// <summary>
    /// 通关闪光
    /// </summary>
    GameObject SucLight_Go;
    /// <summary>
    /// 成功标志
    /// </summary>
    GameObject Suc_Go;

    /// <summary>
    /// Turned on when the success banner starts to scale in during ToSuccess.
    /// </summary>
    GameObject Mask_Go;

    /// <summary>
    /// Shown and set playing once the success banner finishes scaling.
    /// </summary>
    GameObject Chest_Go;
    /// <summary>
    /// 冰冻技能按钮
    /// </summary>
    private Button iceSkill;
    /// <summary>
    /// 冰冻技能数量
    /// </summary>
    private Text iceSkillCount;
    /// <summary>
    /// 冰冻技能蓄能
    /// </summary>
    private Image iceSkillCharge;
    /// <summary>
    /// 冰冻技能进度
    /// </summary>
    private Image iceSkillPrecent;

    /// <summary>
    /// 切换技能按钮
    /// </summary>
    private Button changeSkill;
    /// <summary>
    /// 切换技能数量
    /// </summary>
    private Text changeSkillCount;
    /// <summary>
    /// 切换技能蓄能
    /// </summary>
    private Image changeSkillCharge;
    /// <summary>
    /// 切换技能进度
    /// </summary>
    private Image changeSkillPrecent;

    /// <summary>
    /// 金币动画物体
    /// </summary>
    GameObject coin;

    /// <summary>
    /// 商店按钮
    /// </summary>
    private Button shop;
    /// <summary>
    /// 装备按钮
    /// </summary>
    private Button equipment;
    /// <summary>
    /// 卡牌按钮
    /// </summary>
    private Button card;
    /// <summary>
    /// 技能按钮
    /// </summary>
    private Button skill;

    private Button fighting;

    /// <summary>
    /// Fight panel. InitTrans also uses it as the root for the coin, hand, next-button and
    /// ad-button lookups.
    /// </summary>
    GameObject fight;

    GameObject team;

    GameObject equipPanel;
    /// <summary>
    /// 快速广告
    /// </summary>
    private Button ExpressRewardAd_Btn;
    /// <summary>
    /// 广告
    /// </summary>
    private Button RewardAd_Btn;

    /// <summary>
    /// 抽奖
    /// </summary>
    private GameObject Lottery_Go;

    /// <summary>
    /// 商店
    /// </summary>
    private GameObject Shop_Go;

    /// <summary>
    /// 手指提示
    /// </summary>
    GameObject handGuidance;

    GameObject colldierItem;

    private Image Shop_Img;

    private Image Equip_Img;

    private Image Group_Img;

    private Image Skill_Img;

    /// <summary>
    /// UpdFuncTab uses this highlight for both the Shop and Lottery tabs.
    /// </summary>
    private Image ShopSelected_Img;

    private Image EquipSelected_Img;

    private Image GroupSelected_Img;

    private Image SkillSelected_Img;

    private Image FightingSelected_Img;

    private Text ShopTip_Txt;

    private Text EquipTip_Txt;

    private Text GroupTip_Txt;

    /// <summary>
    /// Reporter object found by name in InitTrans, if one exists. UpdReporter hides it.
    /// </summary>
    GameObject Reporter_Go;

    /// <summary>
    /// Object tagged node. flyMonster reads the startNode of its MonsterManager as the point each
    /// spawned card flies to.
    /// </summary>
    public GameObject levelBorn;

    /// <summary>
    /// Screen point of the QiPan line object as seen by the UI camera, taken once in InitTrans.
    /// </summary>
    public Vector3 line;

    private void Awake()
    {
        // addItemMondel reads dataMgr and tableDataMgr, so both must be set before it runs.
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;
        mySoundManager = MySoundManager.Insatnce;
        timeCtrl = new TimeCtrl(false);
        // InitTrans must run first, because every UI field used below comes from it, including
        // comboTwn and the bound buttons.
        InitTrans();
        // The prefab must be loaded before addItemMondel, which writes into its Item component.
        ItemGameObject = Resources.Load<GameObject>("Maps/Prefab/newItem");
        ids = new List<int>();
        addItemMondel();
        instance = this;
        staticDataMgr = StaticDataMgr.Ins;
        // Sized from the serialized tableRow and tableColumn. GameInitRect reallocates them the
        // same way when it rebuilds.
        allItems = new Item[tableRow, tableColumn];
        allPos = new Vector3[tableRow, tableColumn];
        sameItemsList = new List<Item>();
        boomList = new List<Item>();
        // When the combo pop finishes, the oldest count queued by checkComboCount is shown and the
        // tween replays, so counts that arrived mid-animation appear one after another in order.
        comboTwn.onComplete.AddListener(() =>
        {
            if (comboList.Count > 0)
            {
                int count = comboList[0];
                comboList.RemoveAt(0);
                comboText.text = count.ToString();
                comboTwn.DORestart();
            }
        });

        // 隐藏去下一个关卡按钮
        GoToNext_Btn.gameObject.SetActive(false);

        // 去下一关按钮
        UIUtils.BindBtnListener(GoToNext_Btn, OnBtnToNext);

        // Each skill handler checks its own charge before it acts, so pressing a button with
        // nothing stored does nothing.
        UIUtils.BindBtnListener(iceSkill, releaseIceSkill);
        UIUtils.BindBtnListener(changeSkill, releaseUpSkill);
        //卡牌模块
        UIUtils.BindBtnListener(card, toTeam);
        //装备模块
        UIUtils.BindBtnListener(equipment, toEquipment);
        //商店模块
        UIUtils.BindBtnListener(shop, toShop);
        //战斗模块
        UIUtils.BindBtnListener(fighting, toFight);
        //派系事件监听
        EventCenter.AddListener(EventType.teamToFight, TeamToFight);
        // OnDestroy removes these event handlers one for one.
        EventCenter.AddListener(EventType.lotteryToShop, LotteryToShop);
        EventCenter.AddListener(EventType.backGroundMusic, BackGroundMusic);
        EventCenter.AddListener<int, int, int>(EventType.shopToLottery, toLottery);
        //看广告造杀机
        UIUtils.BindBtnListener(RewardAd_Btn, ShowRewardAd);
        UIUtils.BindBtnListener(ExpressRewardAd_Btn, ShowExpressRewardAd);

        //广告开启
        GameAd.GameAdManager _ = GameAd.GameAdManager.instance;
    }

    private void Start()
    {
        // Order matters here. LazyLoad fills m_LevelManager before its event is used, InitScreen
        // sets the canvas size that InitGame lays out against, and setSkill and the guidance steps
        // read the grid that InitGame builds.
        BackGroundMusic();
        LazyLoad();
        InitScreen();
        InitGame();
        setSkill();
        UpdShop();
        UpdEquip();
        UpdGroup();
        UpdSkill();
        UpdReporter();

        //先注册通关/失败事件监听
        m_LevelManager.levelFailed += ToSuccess;
        // 第一关引导
        if (dataMgr.level == 1)
        {
            // Level 1 points a hand at a pair of matching neighbours, and level 5 points one from
            // the highest-tier card. Both need every cell filled.
            GuidanceTwo();
        }

        if (dataMgr.level == 5)
        {
            Guidance();
        }

        var pp = GameObject.Find("GameUI").GetComponent<CanvasScaler>();
        // A screen wider than 9:16, with width / height above 0.5625, gives 100. Anything at or
        // below gives 0, including exactly 1080×1920.
        pp.matchWidthOrHeight = (float)Screen.width / Screen.height > .5625f ? 100 : 0;

        // 初始化默认面板
        SetFuncTab(GameFuncTab.Fight);
        // Every tab is reset here, so only the fight panel and its highlight are on, whatever
        // state the scene was saved in.
        UpdFuncTab(GameFuncTab.Shop, false);
        UpdFuncTab(GameFuncTab.Fight, true);
        UpdFuncTab(GameFuncTab.Skill, false);
        UpdFuncTab(GameFuncTab.Equip, false);
        UpdFuncTab(GameFuncTab.Team, false);
        UpdFuncTab(GameFuncTab.Lottery, false);
    }

    private void OnEnable()
    {
        // MRGS数据更新
        if (Singleton<GameStateManager>.instanceExists)
        {
            // GameStart is called only when a GameStateManager already exists.
            Singleton<GameStateManager>.instance.GameStart();
        }
    }

    /// <summary>
    /// 打开某界面埋点
    /// </summary>
    private void AddFuncBury(string panelName)
    {
        // Builds a one-element batch with type open_panel and data.panel_name. AddLevelBury and
        // AddAdBury use the same envelope with other types.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("type", "open_panel");
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("panel_name", panelName);
        dic.Add("data", data);
        List<object> list = new List<object>();
        list.Add(dic);
        Http.HttpManager.instance.SendBuryReq(list);
    }

    /// <summary>
    /// 初始化引用
    /// </summary>
    protected void LazyLoad()
    {
        // Leaves an existing reference alone. When no LevelManager singleton exists,
        // m_LevelManager stays null.
        if (null == m_LevelManager
            && Singleton<LevelManager>.instanceExists)
        {
            m_LevelManager = Singleton<LevelManager>.instance;
        }
    }

    private void OnDestroy()
    {
        // DOTween.KillAll stops every running tween in the game, not only those started here. The
        // OnComplete callbacks of killed tweens, including their Destroy calls, do not run.
        DOTween.KillAll();
        EventCenter.RemoveListener(EventType.teamToFight, TeamToFight);
        EventCenter.RemoveListener(EventType.lotteryToShop, LotteryToShop);
        EventCenter.RemoveListener(EventType.backGroundMusic, BackGroundMusic);
        EventCenter.RemoveListener<int, int, int>(EventType.shopToLottery, toLottery);
    }

    /// <summary>
    /// 初始化宝石模型信息
    /// </summary>
    public void addItemMondel()
    {
        // The writes go into the loaded prefab's Item, so every later Instantiate of
        // ItemGameObject starts with these modules.
        Item ItemScript = ItemGameObject.GetComponent<Item>();
        // randomSprites becomes the number of fighter types in the team. Every random card index
        // is drawn from 0 to randomSprites - 1.
        randomSprites = dataMgr.fightMonster.Count;

        ItemScript.modules = new List<GameObject>();
        setCardModel(ItemScript);

        setCardIds(ItemScript);

    }

    public void setCardModel(Item item)
    {
        item.modules = new List<GameObject>();
        // Modules are stored tier-major, with index = tier × randomSprites + fighter. With 3
        // fighters, tier 0 uses 0–2 and tier 1 uses 3–5, the same stride ManipulateBoomList adds
        // to attrName on each upgrade.
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < randomSprites; j++)
            {
                // Each fighter's model entry must hold at least four prefab names, one per tier.
                string[] model = (string[])tableDataMgr.monsters[dataMgr.fightMonster[j]]["model"];
                item.modules.Add(Resources.Load<GameObject>("Monsters/Soldier/Prefabs_UI/" + model[i]));
            }
        }
    }
    public void setCardIds(Item item)
    {
        // Rebuilt from scratch. For each fighter in team order, the first card id of every card
        // with that typeId is appended, so ids[k] matches fightMonster[k] only when each fighter
        // type has exactly one card.
        ids = new List<int>();
        for (int i = 0; i < dataMgr.fightMonster.Count; i++)
        {
            for (int j = 0; j < dataMgr.cards.Count; j++)
            {
                if (dataMgr.fightMonster[i] == dataMgr.cards[j].typeId)
                {
                    ids.Add(dataMgr.cards[j].cardIds[0]);
                }
            }
        }
    }
    /// <summary>
    /// 获取宝石源始宽
    /// </summary>
    private float GetItemSrcWidth()
    {
        // Size of the prefab's RectTransform before scaling. InitGame multiplies it by the scale
        // factors.
        return ItemGameObject.GetComponent<RectTransform>().rect.width;
    }

    /// <summary>
    /// 获取宝石源始高
    /// </summary>
    private float GetItemSrcHeight()
    {
        return ItemGameObject.GetComponent<RectTransform>().rect.height;
    }

    /// <summary>
    /// 获得宝石横轴的变换比例根据表格和设计尺寸的比例
    /// </summary>
    private float GetItemScaleX()
    {
        // Ratio of designed columns to actual columns; designColumn 6 and tableColumn 7 give
        // 0.857. tableColumn scaled cells then span exactly designColumn unscaled widths, so the
        // board width stays the same whatever the cell count.
        return (float)designColumn / tableColumn;
    }

    private float GetItemScaleY()
    {
        // Same rule for height: tableRow scaled cells cover designRow unscaled heights.
        return (float)designRow / tableRow;
    }

    /// <summary>
    /// 获取屏幕的宽高
    /// </summary>
    private void InitScreen()
    {
        // Uses the reference resolution rather than Screen size, so positions stay in the canvas's
        // own coordinate space.
        CanvasScaler m_iphoneX = canvas.GetComponent<CanvasScaler>();
        screenWidth = m_iphoneX.referenceResolution.x;
        screenHeight = m_iphoneX.referenceResolution.y;
    }

    /// <summary>
    /// 初始化游戏界面
    /// </summary>
    private bool InitGame()
    {

        // The margins centre designColumn × designRow unscaled cells on the reference canvas. With
        // a 1080-wide canvas, 150-wide cells and designColumn 6, Left = (1080 - 900) / 2 = 90
        // before offset.x is added.
        float itemSrcWidth = GetItemSrcWidth();
        float itemSrcHeight = GetItemSrcHeight();
        float screenWidth = this.screenWidth;
        float screenHeight = this.screenHeight;
        //计算出左边距
        float Left = (screenWidth - itemSrcWidth * designColumn) / 2 + offset.x;
        //计算出上边距
        float Up = (screenHeight - itemSrcHeight * designRow) / 2 + offset.y;
        //动态获得放缩的大小
        float itemScaleX = GetItemScaleX();
        float itemScaleY = GetItemScaleY();

        // Picks between the two background sprites cell by cell. The extra flip after each row
        // decides whether rows alternate.
        bool isBackGroundOne = true;
        // Cells are filled row by row from the bottom, left to right. That is why checkNoSame only
        // looks at cells below and to the left, which already exist.
        for (int i = 0; i < tableRow; i++)
        {
            for (int j = 0; j < tableColumn; j++)
            {
                /** 创建一个item背景图**/
                GameObject itemBackground = Instantiate(Resources.Load<GameObject>("Maps/Prefab/Board"), transform);
                itemBackground.transform.localScale = new Vector3(itemScaleX, itemScaleY, 1);
                // Local positions are measured from the canvas centre, hence the - screenWidth / 2
                // and - screenHeight / 2 terms. With the numbers above, column 0 sits at 0.5 × 150
                // × 0.857 + 90 - 540 ≈ -385.7.
                itemBackground.transform.localPosition = new Vector3(((j + 0.5f) * itemSrcWidth * itemScaleX + Left - screenWidth / 2), ((i + 0.5f) * itemSrcHeight * itemScaleY + Up - screenHeight / 2), 0);
                if (isBackGroundOne)
                {
                    //设置背景图
                    itemBackground.GetComponent<Image>().sprite = randomBackGround[0];
                }
                else
                {
                    itemBackground.GetComponent<Image>().sprite = randomBackGround[1];
                }
                isBackGroundOne = !isBackGroundOne;

                GameObject _currentItem = Instantiate(ItemGameObject, transform);
                _currentItem.transform.localScale = new Vector3(itemScaleX, itemScaleY, 1);
                _currentItem.transform.localPosition = new Vector3(((j + 0.5f) * itemSrcWidth * itemScaleX + Left - screenWidth / 2), ((i + 0.5f) * itemSrcHeight * itemScaleY + Up - screenHeight / 2), 0);
                //设置icon图
                Item current = _currentItem.GetComponent<Item>();
                // Row and column are set before setCurrentItem, because checkNoSame reads them to
                // find neighbours.
                current.itemRow = i;
                current.itemColumn = j;
                // Level 6 gives 6 % 5 = 1 and a fresh board. Level 7 restores every cell that has
                // a saved record and generates only the rest.
                if (dataMgr.level % 5 != 1 && staticDataMgr.allItemAttrs[i, j] != null)
                {
                    ItemAttr oldItem = staticDataMgr.allItemAttrs[i, j];
                    copyItem(current, oldItem);
                    allItems[i, j] = current;
                    allPos[i, j] = _currentItem.transform.localPosition;
                    // Quality 0 leaves the label as the prefab has it; 1 and up show as +N.
                    if (oldItem.quality >= 1)
                    {
                        current.qualityText.text = "+" + oldItem.quality;
                    }
                }
                else
                {
                    // New cells always start at tier 1, so they use the first colour sprite.
                    current.currentImg.sprite = backGroundColor[0];
                    // Reset per cell, so every cell gets up to randomSprites attempts to avoid a
                    // ready-made run.
                    structCount = 0;
                    int random = UnityEngine.Random.Range(0, randomSprites);
                    //初始设定的点，需要进行检测，是不是和相邻的点不同，不同就设置点；
                    if (!setCurrentItem(random, current))
                    {
                        return false;
                    }
                    current.SeteMonsterModule();
                    //记录,并添加点击事件
                    allItems[i, j] = current;
                    // Storing the card's data here lets the next level restore this cell.
                    staticDataMgr.allItemAttrs[i, j] = current.data;
                    allPos[i, j] = _currentItem.transform.localPosition;
                }
            }
            // With an even tableColumn, this flip makes rows alternate into a checkerboard. With
            // an odd count such as 7, the seven in-row flips already land on the opposite sprite.
            if (tableColumn % 2 == 0)
            {
                isBackGroundOne = !isBackGroundOne;
            }
        }

        return true;
    }

    /// <summary>
    /// 技能初始化设置
    /// </summary>
    private void setSkill()
    {
        // Charges and counts reset on the same levels where the board is rebuilt: 1, 6, 11 and so
        // on.
        if (dataMgr.level % 5 == 1)
        {
            staticDataMgr.resetSkillCount();
        }
        //冰冻技能设置
        iceSkillPrecent.fillAmount = 1f - (float)staticDataMgr.iceChargeSum % 100 / 100;
        // At 100 or more a whole charge is ready, so the charging graphic is hidden and the count
        // is shown. Otherwise only the charging graphic is shown.
        if (staticDataMgr.iceChargeSum >= 100)
        {
            iceSkillCharge.gameObject.SetActive(false);
            iceSkillCount.text = "X" + staticDataMgr.iceCount;
        }
        else
        {
            iceSkillCount.gameObject.SetActive(false);
        }
        //切换技能设置
        changeSkillPrecent.fillAmount = 1f - (float)staticDataMgr.changeChargeSum % 100 / 100;
        if (staticDataMgr.changeChargeSum >= 100)
        {
            changeSkillCharge.gameObject.SetActive(false);
            changeSkillCount.text = "X" + staticDataMgr.changeCount;
        }
        else
        {
            changeSkillCount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 有连击的情况下重排界面
    /// </summary>
    private void GameInitRect()
    {
        // Destroys the object of every card before allocating fresh arrays, so every cell must
        // hold a card when this runs.
        foreach (var item in allItems)
        {
            Destroy(item.gameObject);
        }
        allItems = new Item[tableRow, tableColumn];
        allPos = new Vector3[tableRow, tableColumn];

        //重新初始化界面
        if (!InitGame())
        {
            // Repeats the clear-and-build until InitGame reports success.
            GameInitRect();
        }
    }

    /// <summary>
    /// copy已有的宝石数据
    /// </summary>
    public void copyItem(Item current, ItemAttr oldItem)
    {
        current.data.id = oldItem.id;
        current.data.subscript = oldItem.subscript;
        current.data.typeId = oldItem.typeId;
        current.data.level = oldItem.level;
        current.data.attrName = oldItem.attrName;
        current.data.quality = oldItem.quality;
        // The saved level indexes the colour sprites, so it must lie between 1 and
        // backGroundColor.Length.
        current.currentImg.sprite = backGroundColor[oldItem.level - 1];
        // Runs after the fields are copied, so the model matches the restored card.
        current.SeteMonsterModule();
    }

    /// <summary>
    /// 初始化宝石数据
    /// </summary>
    public bool setCurrentItem(int random, Item current)
    {
        // structCount counts attempts for this cell across the whole recursion. Once it passes
        // randomSprites the call stops without writing anything.
        structCount++;
        if (structCount > randomSprites)
        {
            return false;
        }
        // At tier 1, attrName is the plain fighter index. Higher tiers add randomSprites per tier,
        // and that string is what every neighbour check compares.
        current.data.id = ids[random];
        current.data.subscript = random;
        current.data.typeId = dataMgr.fightMonster[random];
        current.data.level = 1;
        current.data.attrName = random.ToString();
        // On a conflict the next index is tried, wrapping from randomSprites - 1 back to 0; with 4
        // fighters, a start at 3 tries 3, 0, 1, 2. The returned value comes only from this call's
        // own cap check, and the card keeps the last index that was written.
        if (!checkNoSame(current))
        {
            if (random + 1 < randomSprites)
            {
                setCurrentItem(random + 1, current);
            }
            else
            {
                setCurrentItem(0, current);
            }
        }
        return true;
    }

    /// <summary>
    /// 检查点周围是否有相同的两个点，所有情况
    /// </summary>
    public bool checkNoSame(Item current)
    {
        // A value is rejected only when both cells before it in a line hold the same attrName,
        // which would complete a run of three. If (0,2) and (1,2) are both "1" and (2,2) is tried
        // as "1", the count is 2 and the result is false.
        int count = 0;
        // Rows below 2 have fewer than two cells underneath, so the vertical test is skipped for
        // them.
        if (current.itemRow >= 2)
        {
            for (int j = 1; j < 3; j++)
            {
                if (allItems[current.itemRow - j, current.itemColumn].data.attrName == current.data.attrName)
                {
                    count++;
                }
            }
            if (count > 1)
            {
                return false;
            }
        }
        count = 0;
        // Same test along the row, using the two cells to the left.
        if (current.itemColumn >= 2)
        {
            for (int j = 1; j < 3; j++)
            {
                if (allItems[current.itemRow, current.itemColumn - j].data.attrName == current.data.attrName)
                {
                    count++;
                }
            }
            if (count > 1)
            {
                return false;
            }
        }

        // With diagonal runs on, both downward diagonals are checked as well, because those cells
        // are already built.
        if (isSlant)
        {
            count = 0;
            if ((current.itemColumn >= 2) && (current.itemRow >= 2))
            {
                for (int j = 1; j < 3; j++)
                {
                    if (allItems[current.itemRow - j, current.itemColumn - j].data.attrName == current.data.attrName)
                    {
                        count++;
                    }
                }
                if (count > 1)
                {
                    return false;
                }
            }
            count = 0;
            // The down-right diagonal needs column + 2 to stay inside the grid, so it only applies
            // up to column tableColumn - 3.
            if ((current.itemColumn < tableColumn - 2) && (current.itemRow >= 2))
            {
                for (int j = 1; j < 3; j++)
                {
                    if (allItems[current.itemRow - j, current.itemColumn + j].data.attrName == current.data.attrName)
                    {
                        count++;
                    }
                }
                if (count > 1)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// 世界核爆
    /// </summary>
    private void AllBoom()
    {
        // Scans every card not yet marked hasCheck and asks it to look for a merge around itself.
        // A non-empty boomList after any of those calls marks the board busy.
        bool flag = false;
        foreach (var item in allItems)
        {
            if (item && !item.data.hasCheck)
            {
                //检测周围是否有大于3个的方块，有就爆炸
                item.CheckAroundBoom(true);
                if (boomList.Count > 0)
                {
                    flag = true;
                    isOperation = true;
                }
            }
        }
        if (!flag)
        {
            // isOperation returns to false only when no card produced anything, which ends a
            // cascade.
            isOperation = false;
        }
    }

    /// <summary>
    /// 处理boomList
    /// </summary>
    IEnumerator ManipulateBoomList(List<Item> tempBoomList, Item current)
    {
        // Each merge locks input for half a second and advances the combo. CheckSkill then turns
        // the merge size into skill charge.
        operationTime = 0.5f;
        comnboCount++;
        checkComboCount(comnboCount);
        //检查技能等级
        CheckSkill(tempBoomList);
        //获取等级
        int sumLevel = getSumLevel(tempBoomList);
        //获得升级后的等级和名称
        int quility = current.data.level + 1 > backGroundColor.Length ? current.data.level : current.data.level + 1;
        // The next tier's attrName is the current one plus randomSprites, kept unchanged when that
        // would exceed randomSprites × 4. With 3 fighters, "2" becomes "5", while "11" stays "11"
        // because 14 > 12. The new level is likewise capped at backGroundColor.Length.
        int attrName = int.Parse(current.data.attrName) + randomSprites > randomSprites * 4 ? int.Parse(current.data.attrName) : int.Parse(current.data.attrName) + randomSprites;
        // complexGem takes (level, quality), so the new level is quility and the new quality is
        // the summed merge quality.
        Item newItem = complexGem(current, quility, sumLevel, attrName.ToString());

        // Coins scale with merge size and with the multiplier for the merged tier. Three tier-1
        // cards with a multiplier of 1.5 give floor(3 × 5 × 1.5) = 22.
        int coinNum = Mathf.FloorToInt(tempBoomList.Count * 5f * (float)tableDataMgr.times[tempBoomList[0].data.level]["times"]);

        Sequence s = DOTween.Sequence();
        foreach (var item in tempBoomList)
        {
            // hasCheck stops AllBoom from starting another merge on a card that is already being
            // consumed.
            item.data.hasCheck = true;
            if (item != current)
            {
                item.gameObject.GetComponent<Animator>().SetInteger("Animate", 0);
                // Each absorbed card's model flies to the core in 0.35 s, and its whole object is
                // destroyed on arrival.
                Tween T1 = item.module.transform.DOMove(current.transform.position, 0.35f)
                        .SetEase(Ease.OutCirc)
                        .OnComplete(() =>
                        {
                            Destroy(item.gameObject);
                        });
                s.Join(T1);
            }
            // Every merged cell, the core included, is emptied in both grids. The core's object is
            // not destroyed here; flyMonster destroys it later.
            allItems[item.itemRow, item.itemColumn] = null;
            staticDataMgr.allItemAttrs[item.itemRow, item.itemColumn] = null;
        }

        s.OnPlay(() =>
        {
            newItem.PlayMusic();
        });
        // The new card stays hidden until every absorbed model arrives. It then appears, plays its
        // animation and releases coins, while the old core flies to the lane.
        s.OnComplete(() =>
        {
            newItem.gameObject.SetActive(true);
            newItem.gameObject.GetComponent<Animator>().SetInteger("Animate", 2);
            newItem.shansuo.Play();
            flyCoin(coinNum, newItem);
            //卡牌飞行
            flyMonster(current);
        });
        // The new card is written before the drop, so ItemsDrop moves it with the rest of its
        // column even while it is still hidden.
        allItems[newItem.itemRow, newItem.itemColumn] = newItem;
        staticDataMgr.allItemAttrs[newItem.itemRow, newItem.itemColumn] = newItem.data;

        // The 0.5 s wait covers the 0.35 s absorb tween before cards start falling. ItemsDrop ends
        // with AllBoom, which may start the next merge of a cascade.
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(ItemsDrop());
        yield return new WaitForSeconds(0.2f);
    }

    private void flyCoin(int coinNum, Item newItem)
    {
        Sequence seq = DOTween.Sequence();

        // Two coins are launched. Each hops up 3 units and back down in two 0.2 s steps while
        // sliding right; the second slides one unit further and takes 0.1 s longer. Only when its
        // slide ends is a coin sent to the counter over flyTime.
        float flyTime = 0.8f;
        float moveStart = 0.4f;
        float jumpStart = 0.2f;
        float xStart = 0f;
        for (int i = 0; i < 2; i++)
        {
            GameObject coinObj = Instantiate(coin, transform);
            coinObj.transform.SetAsLastSibling();
            coinObj.SetActive(true);
            coinObj.transform.position = newItem.transform.position;
            // Both arguments are integers, so the tilt is a whole number of degrees from 1 to 89.
            float roleY = UnityEngine.Random.Range(1, 90);
            coinObj.transform.localRotation = Quaternion.Euler(0, roleY, 0);
            seq.Insert(0, coinObj.transform.DOMoveX(coinObj.transform.position.x + 1 + xStart, moveStart).SetEase(Ease.Linear)
                .OnPlay(() =>
                {
                    coinObj.GetComponent<DOTweenAnimation>().DORestart();
                })
                .OnComplete(() =>
                {
                    coinObj.transform.DOMove(coinPostion.position, flyTime)
                    .OnComplete(() =>
                    {
                        Destroy(coinObj);
                    });
                })
            );
            seq.Insert(0, coinObj.transform.DOMoveY(coinObj.transform.position.y + 3, jumpStart).SetEase(Ease.OutCirc));
            seq.Insert(0.2f, coinObj.transform.DOMoveY(coinObj.transform.position.y, jumpStart).SetEase(Ease.InCirc));
            moveStart += 0.1f;
            xStart += 1f;
        }
        seq.OnStart(() =>
        {
            mySoundManager.PlaySound("coin");
        });
        // The sequence ends when the slides end, so updateCoin carries the full coinNum while the
        // coins are still flying to the counter.
        seq.OnComplete(() =>
        {
            EventCenter.Broadcast(EventType.updateCoin, coinNum);
        });
    }

    /// <summary>
    /// 飞卡牌
    /// </summary>
    private void flyMonster(Item current)
    {
        // current is the consumed core. Its background image is hidden, so only the model travels.
        Item tempItem = current.GetComponent<Item>();
        tempItem.currentImg.gameObject.SetActive(false);
        var startNode = levelBorn.GetComponent<MonsterManager>().startNode;
        Vector3 tempVec3 = startNode.transform.position;
        // The lane start goes from world to screen through the main camera, then from screen to
        // world through the UI camera, giving a point in the UI's space. z is zeroed before the
        // second step.
        Vector3 screenPostion = Camera.main.WorldToScreenPoint(new Vector3(tempVec3.x, tempVec3.y, tempVec3.z));
        screenPostion.z = 0;
        screenPostion = UI_Camera.ScreenToWorldPoint(screenPostion);
        tempItem.transform.DOMove(screenPostion, 0.5f).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // The monster is built from the consumed core's id and quality, not from the new
                // card's, and only when a MonsterManager exists. The core object is destroyed
                // either way.
                if (Singleton<MonsterManager>.instanceExists)
                {
                    Singleton<MonsterManager>.instance.CreateMonster(tempItem.data.id, tempItem.data.quality);
                }
                Destroy(current.gameObject);
            });
    }

    /// <summary>
    /// 计算蓄能
    /// </summary>
    private void CheckSkill(List<Item> tmpList)
    {
        // The merge size and the tier of the first merged card together pick the charge from
        // tableDataMgr.charges.
        int count = tmpList.Count;
        int level = tmpList[0].data.level;
        string ex = changeIntToText(count);
        // A merge of fewer than three cards maps to no key, so nothing is charged.
        if (ex == null)
        {
            return;
        }
        int per = (int)tableDataMgr.charges[level][ex];
        //计算冰冻技能蓄能
        staticDataMgr.iceChargeSum = (staticDataMgr.iceChargeSum + per) >= 500 ? 500 : (staticDataMgr.iceChargeSum + per);
        // Both sums are capped at 500, which is five charges. iceNum queues the same amount in
        // bars for Update to animate: a charge of 30 adds 0.3, which drains at 0.01 per frame over
        // 30 frames.
        iceNum += (float)per / 100;

        //计算切换技能蓄能
        staticDataMgr.changeChargeSum = (staticDataMgr.changeChargeSum + per) >= 500 ? 500 : (staticDataMgr.changeChargeSum + per);
        changeNum += (float)per / 100;

        // At 100 or more the count replaces the charging graphic, matching what setSkill shows at
        // start.
        bool iceIsFull = staticDataMgr.iceChargeSum >= 100;
        iceSkillCharge.gameObject.SetActive(!iceIsFull);
        iceSkillCount.gameObject.SetActive(iceIsFull);

        bool changeIsFull = staticDataMgr.changeChargeSum >= 100;
        changeSkillCharge.gameObject.SetActive(!changeIsFull);
        changeSkillCount.gameObject.SetActive(changeIsFull);
    }

    public string changeIntToText(int level)
    {
        // Sizes 3 to 6 map to their own key, and 7 or more share "seven". Anything smaller returns
        // null, which CheckSkill treats as no charge.
        if (level == 3)
        {
            return "three";
        }
        else if (level == 4)
        {
            return "four";
        }
        else if (level == 5)
        {
            return "five";
        }
        else if (level == 6)
        {
            return "six";
        }
        else if (level >= 7)
        {
            return "seven";
        }
        return null;
    }

    /// <summary>
    /// 查询连击次数
    /// </summary>
    private void checkComboCount(int count)
    {
        // Every merge restarts the 2 s timer. Combos below 3 are counted but not shown, and while
        // the pop tween is playing the count is queued rather than cutting the animation short.
        timer = 2.0f;
        if (count >= 3)
        {
            combo.transform.SetAsLastSibling();
            combo.SetActive(true);
            if (comboTwn.tween.IsPlaying())
            {
                comboList.Add(count);
            }
            else
            {
                comboText.text = count.ToString();
                comboTwn.DORestart();
            }
        }
    }

    private int getSumLevel(List<Item> tempBoomList)
    {
        // Adds every card's quality, plus a bonus of 1 for each card from the fourth on. Five
        // quality-0 cards give 0+0+0+1+1 = 2, three quality-1 cards give 3, and an empty list
        // gives 0.
        int sumLevel = 0;
        int N = 0;
        if (tempBoomList.Count > 0)
        {
            foreach (var item in tempBoomList)
            {
                N++;
                sumLevel += item.data.quality;
                if (N >= 4)
                {
                    sumLevel++;
                }
            }
        }
        return sumLevel;
    }

    public Item complexGem(Item current, int level, int quality, string attrName)
    {
        // The card is built at the core's cell with the grid's scale, then returned inactive for
        // ManipulateBoomList to reveal.
        GameObject _currentItem = Instantiate(ItemGameObject, transform);
        _currentItem.transform.localPosition = allPos[current.itemRow, current.itemColumn];
        // 重新创建新的元素位置要设置为之前的位置
        float itemScaleX = GetItemScaleX();
        float itemScaleY = GetItemScaleY();
        _currentItem.transform.localScale = new Vector3(itemScaleX, itemScaleY, 1);
        Item newItem = _currentItem.GetComponent<Item>();
        newItem.data.level = level;
        newItem.data.attrName = attrName;
        // level indexes backGroundColor, so it must lie between 1 and its length.
        newItem.currentImg.sprite = backGroundColor[level - 1];
        newItem.data.quality = quality;
        if (quality >= 1)
        {
            newItem.qualityText.text = "+" + quality;
        }
        newItem.itemRow = current.itemRow;
        newItem.itemColumn = current.itemColumn;
        newItem.data.subscript = current.data.subscript;

        // If several cards share the typeId, the last one in dataMgr.cards decides the id.
        foreach (var temp in dataMgr.cards)
        {
            if (temp.typeId == current.data.typeId)
            {
                int index = System.Array.IndexOf(temp.cardIds, current.data.id);
                // The id becomes the next entry in cardIds after the current id, or index 3 when
                // there is no next entry. With four ids, an id at index 1 becomes index 2 and one
                // at index 3 stays at 3. An id missing from the list gives IndexOf -1, so index 0.
                index = index + 1 < temp.cardIds.Length ? index + 1 : 3;
                newItem.data.id = temp.cardIds[index];
            }
        }
        newItem.data.typeId = current.data.typeId;

        newItem.SeteMonsterModule();
        _currentItem.SetActive(false);
        return newItem;
    }

    /// <summary>
    /// 宝石下落
    /// </summary>
    IEnumerator ItemsDrop()
    {
        // Marks the board busy for the whole drop, refill and cascade check.
        operationTime = 0.5f;
        isOperation = true;
        //遍历每一列
        for (int i = 0; i < tableColumn; i++)
        {
            //遍历每一行，查看每列的宝石个数 （len）
            int length = 0;
            Queue<Item> queue = new Queue<Item>();
            // Cards are queued from the bottom row up, so their order within the column is kept.
            for (int j = 0; j < tableRow; j++)
            {
                if (allItems[j, i] != null)
                {
                    length++;
                    queue.Enqueue(allItems[j, i]);
                }
            }
            // Each card moves to the lowest free row, so a column with cards at rows 0, 2 and 5
            // ends with them at rows 0, 1 and 2. A card never moves above its old row, so clearing
            // its old cell before writing the new one never overwrites a card that has not moved
            // yet.
            for (int j = 0; j < length; j++)
            {
                Item currentItem = queue.Dequeue();
                allItems[currentItem.itemRow, currentItem.itemColumn] = null;
                staticDataMgr.allItemAttrs[currentItem.itemRow, currentItem.itemColumn] = null;
                currentItem.itemRow = j;
                allItems[currentItem.itemRow, currentItem.itemColumn] = currentItem;
                staticDataMgr.allItemAttrs[currentItem.itemRow, currentItem.itemColumn] = currentItem.data;
                //播放宝石下落动画
                currentItem.GetComponent<ItemOperation>().CurrentItemDrop(allPos[currentItem.itemRow, currentItem.itemColumn]);
            }
        }
        // CreateNewItem starts without being awaited. AllBoom runs 0.2 s later to look for
        // cascades on the settled board.
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(CreateNewItem());
        yield return new WaitForSeconds(0.2f);
        AllBoom();
    }

    /// <summary>
    /// 创建宝石物体
    /// </summary>
    public IEnumerator CreateNewItem()
    {
        operationTime = 0.5f;
        isOperation = true;
        float itemScaleX = GetItemScaleX();
        float itemScaleY = GetItemScaleY();
        for (int i = 0; i < tableColumn; i++)
        {
            int num = 0;
            Queue<GameObject> gameObjectsQueue = new Queue<GameObject>();
            //遍历每一行
            for (int j = 0; j < tableRow; j++)
            {
                // After ItemsDrop every empty cell sits at the top of its column, so only the
                // count num matters.
                if (allItems[j, i] == null)
                {
                    GameObject _currentItem = Instantiate(ItemGameObject, transform);
                    // New cards start hidden at the top cell's position and fall from there.
                    _currentItem.transform.localPosition = allPos[tableRow - 1, i];
                    _currentItem.transform.localScale = new Vector3(itemScaleX, itemScaleY, 1);
                    _currentItem.SetActive(false);
                    gameObjectsQueue.Enqueue(_currentItem);
                    num++;
                }
            }
            Sequence s = DOTween.Sequence();
            for (int k = 0; k < num; k++)
            {
                GameObject currentObj = gameObjectsQueue.Dequeue();
                Item currentItem = currentObj.GetComponent<Item>();
                int random = UnityEngine.Random.Range(0, randomSprites);
                currentItem.data.id = ids[random];
                currentItem.data.subscript = random;
                currentItem.data.typeId = dataMgr.fightMonster[random];
                currentItem.modelRel = currentObj;
                currentItem.currentImg.sprite = backGroundColor[0];
                // Rows are filled bottom to top among the empty ones: tableRow 7 and num 2 give
                // rows 5 and 6.
                int row = tableRow - num + k;
                currentItem.data.level = 1;
                // New cards are always tier 1, with attrName equal to the fighter index. Unlike
                // InitGame, nothing here stops a new card from matching its neighbours, so AllBoom
                // can find runs that refills created.
                currentItem.data.attrName = random.ToString();

                currentItem.SeteMonsterModule();

                currentItem.transform.SetAsLastSibling();

                currentItem.itemRow = row;
                currentItem.itemColumn = i;
                allItems[row, i] = currentItem;
                staticDataMgr.allItemAttrs[row, i] = currentItem.data;
                // Tweens are appended, so cards in one column drop one after another at 0.2 s
                // each, and each appears as its tween starts. Every column gets its own sequence,
                // so columns fall at the same time.
                Tween T2 = currentItem.transform.DOLocalMove(allPos[row, i], 0.2f).OnStart(() =>
                {
                    currentItem.gameObject.SetActive(true);
                });
                s.Append(T2);
            }
            s.Play();
        }
        yield break;
    }

    public void createItemOne(Item item)
    {
        // Empties one cell in both grids, then runs the usual drop, refill and cascade check. The
        // card's object is not destroyed here.
        allItems[item.itemRow, item.itemColumn] = null;
        staticDataMgr.allItemAttrs[item.itemRow, item.itemColumn] = null;
        StartCoroutine(ItemsDrop());
    }

    /// <summary>
    /// 获取相应移动点的宝石
    /// </summary>
    private Item getAllDirectionItem(Item current, int row, int column)
    {
        // Returns null both for positions outside the grid and for empty cells, so callers test
        // the result only for null.
        int getRow = current.itemRow + row;
        int getColumn = current.itemColumn + column;
        if (!CheckRCLegal(getRow, getColumn))
        {
            return null;
        }
        return allItems[getRow, getColumn];
    }

    public bool CheckRCLegal(int itemRow, int itemColumn)
    {
        // Bounds come from tableRow and tableColumn, the same sizes that allItems and allPos were
        // allocated with.
        if (itemRow < 0 || itemRow >= tableRow || itemColumn < 0 || itemColumn >= tableColumn)
        {
            return false;
        }
        return true;
    }

    private void Update()
    {
        // Space reloads the first scene in the build list.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            SceneManager.LoadScene(0);
        }
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        // The combo display and the combo count end together when the timer runs out.
        if (comnboCount > 0 && timer <= 0)
        {
            combo.SetActive(false);
            comnboCount = 0;
        }
        timeCtrl.Update();

        // operationTime is the input lock that every busy step sets. It counts down here and may
        // finish slightly below zero.
        if (operationTime > 0)
        {
            operationTime -= Time.deltaTime;
        }
        // Each frame moves 0.01 of a bar from iceNum into the fill. When the fill reaches 0.01 or
        // less, it refills to 1 and one more use is counted, up to 5. The speed depends on frame
        // rate, about 100 frames per bar.
        if (iceNum > 0)
        {
            if (staticDataMgr.iceCount < 5)
            {
                iceNum -= 0.01f;
                iceSkillPrecent.fillAmount -= 0.01f;
                if (iceSkillPrecent.fillAmount <= 0.01f)
                {
                    iceSkillPrecent.fillAmount = 1f;
                    staticDataMgr.iceCount++;
                    if (staticDataMgr.iceCount == 5)
                    {
                        iceNum = 0f;
                    }
                    iceSkillCount.text = "X" + staticDataMgr.iceCount;
                }
            }
            else
            {
                // Once five uses are held, pending charge is dropped so it is not animated later.
                if (staticDataMgr.iceCount == 5 && iceNum > 0)
                {
                    iceNum = 0;
                }
            }
        }
        // The change skill follows the same drain, refill and five-use limit.
        if (changeNum > 0)
        {
            if (staticDataMgr.changeCount < 5)
            {
                changeNum -= 0.01f;
                changeSkillPrecent.fillAmount -= 0.01f;
                if (changeSkillPrecent.fillAmount <= 0.01f)
                {
                    changeSkillPrecent.fillAmount = 1f;
                    staticDataMgr.changeCount++;
                    if (staticDataMgr.changeCount == 5)
                    {
                        changeNum = 0f;
                    }
                    changeSkillCount.text = "X" + staticDataMgr.changeCount;
                }
            }
            else
            {
                if (changeNum > 0 && staticDataMgr.changeCount == 5)
                {
                    changeNum = 0f;
                }
            }
        }
        if (time != null)
        {
            time.Tick(Time.deltaTime);
        }
    }

    /// <summary>
    /// 根据点获取其占的八方向的点，递归再获取其其占的八个方向的方向点
    /// </summary>
    public void FillSameItemsList(Item current, bool flag = true)
    {
        // A card at the top tier cannot merge further, so it is marked checked and AllBoom skips
        // it.
        if (current.data.level == backGroundColor.Length)
        {
            current.data.hasCheck = true;
            return;
        }
        List<Item> tempBoomList = new List<Item>();
        Item core = current;
        sameItemsList.Clear();
        // Collects the connected group of cards that share the start card's attrName and level.
        getAllDirectionItemBoom(current);
        // A group of three or more is cut down to the cards that lie on a straight run of three.
        if (sameItemsList.Count >= 3)
        {
            tempBoomList = checkThreeItem(sameItemsList);
        }
        else
        {
            return;
        }

        if (tempBoomList.Count <= 0)
        {
            return;
        }

        // When flag is true, the new card goes to the card nearest the group centre. When it is
        // false, the card that started the check is kept as the core.
        if (flag)
        {
            core = getItemsCenter(tempBoomList);
        }


        //计算斜向爆炸
        if (isSlant)
        {
            sameItemsList.Clear();
            // Diagonal runs through the start card are counted without it, because flag is false
            // on the first step. Two or more further matches along one diagonal line are added to
            // boomList, not to the merge list.
            getItemBoom(current, 1, 1, false);
            getItemBoom(current, -1, -1, false);
            if (sameItemsList.Count >= 2)
            {
                boomList.AddRange(sameItemsList);
            }

            sameItemsList.Clear();
            getItemBoom(current, -1, 1, false);
            getItemBoom(current, 1, -1, false);
            if (sameItemsList.Count >= 2)
            {
                boomList.AddRange(sameItemsList);
            }
        }
        StartCoroutine(ManipulateBoomList(tempBoomList, core));
    }

    /// <summary>
    /// 获取某项改变后的相等的颜色的点
    /// </summary>
    public void getItemBoom(Item current, int row, int column, bool flag)
    {
        // Walks one direction from current while the cards match in attrName and level, adding
        // each one. flag false on the first call keeps the start card out of the list.
        if (flag)
        {
            sameItemsList.Add(current);
        }
        Item temp = getAllDirectionItem(current, row, column);
        if (temp != null && current.data.attrName == temp.data.attrName && current.data.level == temp.data.level)
        {
            getItemBoom(temp, row, column, true);
        }
    }

    /// <summary>
    /// 根据点获取其占的四方向的点，递归再获取其占的四个方向的方向点
    /// </summary>
    public void getAllDirectionItemBoom(Item current)
    {
        // Depth-first flood fill over the four orthogonal neighbours with the same attrName and
        // level. The Contains check stops revisits, so each card is added once; sameItemsList must
        // be cleared before the first call.
        if (sameItemsList.Contains(current))
        {
            return;
        }
        sameItemsList.Add(current);
        Item[] temp = {		//所有方向上的点
            getAllDirectionItem(current, 1, 0),getAllDirectionItem(current, 0, 1),
            getAllDirectionItem(current,-1,0),getAllDirectionItem(current,0,-1),
        };

        for (int i = 0; i < temp.Length; i++)
        {
            if (temp[i] != null && current.data.attrName == temp[i].data.attrName && current.data.level == temp[i].data.level)
            {
                getAllDirectionItemBoom(temp[i]);
            }
        }
    }

    /// <summary>
    /// 检查有无大于3个的宝石
    /// </summary>
    public List<Item> checkThreeItem(List<Item> sameItemList)
    {
        // A card is kept when it has two group members in line with it along its row, or, failing
        // that, along its column. For an L of (0,0), (0,1), (0,2) and (1,0), the three row cards
        // pass the row test, while (1,0) has only one column neighbour, so three cards are
        // returned.
        List<Item> tempBoomList = new List<Item>();
        foreach (var item in sameItemList)
        {
            int count = 0;
            // getAllDirectionItem(item, 0, 1) is the next column. The LeftError and RightError
            // checks below step through rows instead.
            Item ForError = getAllDirectionItem(item, 0, 1);
            if (ForError != null && sameItemList.Contains(ForError))
            {
                count++;
                Item ForError1 = getAllDirectionItem(ForError, 0, 1);
                if (ForError1 != null && sameItemList.Contains(ForError1))
                {
                    count++;
                }
            }
            Item BackError = getAllDirectionItem(item, 0, -1);
            if (BackError != null && sameItemList.Contains(BackError))
            {
                count++;
                Item BackError1 = getAllDirectionItem(BackError, 0, -1);
                if (BackError1 != null && sameItemList.Contains(BackError1))
                {
                    count++;
                }
            }
            if (count >= 2)
            {
                tempBoomList.Add(item);
            }
            else
            {
                int count1 = 0;
                Item LeftError = getAllDirectionItem(item, 1, 0);
                if (LeftError != null && sameItemList.Contains(LeftError))
                {
                    count1++;
                    Item LeftError1 = getAllDirectionItem(LeftError, 1, 0);
                    if (LeftError1 != null && sameItemList.Contains(LeftError1))
                    {
                        count1++;
                    }
                }
                Item RightError = getAllDirectionItem(item, -1, 0);
                if (RightError != null && sameItemList.Contains(RightError))
                {
                    count1++;
                    Item RightError1 = getAllDirectionItem(RightError, -1, 0);
                    if (RightError1 != null && sameItemList.Contains(RightError1))
                    {
                        count1++;
                    }
                }
                if (count1 >= 2)
                {
                    tempBoomList.Add(item);
                }
            }
        }
        return tempBoomList;
    }

    /// <summary>
    /// 计算连击卡牌的品质计算位置
    /// </summary>
    public Item getItemsCenter(List<Item> itmes)
    {
        // Averages rows and columns with integer division, then takes the card whose squared
        // distance from that point is at most 1, with later cards winning ties. (0,0), (0,1),
        // (0,2) give centre (0,1) and that card. If no card lies within distance 1, null is
        // returned.
        int size1 = 0;
        int size2 = 0;
        foreach (var item in itmes)
        {
            size1 += item.itemRow;
            size2 += item.itemColumn;
        }
        size1 = size1 / itmes.Count;
        size2 = size2 / itmes.Count;

        double minLength = 1;
        Item item1 = null;

        foreach (var item in itmes)
        {
            double length = System.Math.Pow(size1 - item.itemRow, 2) + System.Math.Pow(size2 - item.itemColumn, 2);
            item1 = length <= minLength ? item : item1;
            minLength = length <= minLength ? length : minLength;
        }
        return item1;
    }

    /// <summary>
    /// 当前等级和历史最高
    /// </summary>
    public void AddLevelBury()
    {
        // Sends group_level with the level number as it stands when called, which ToSuccess has
        // already advanced.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("type", "group_level");
        Dictionary<string, int> data = new Dictionary<string, int>();
        data.Add("level", DataMgr.instance.level);
        dic.Add("data", data);
        List<object> list = new List<object>();
        list.Add(dic);
        Http.HttpManager.instance.SendBuryReq(list);
    }

    /// <summary>
    /// 过关奖励
    /// </summary>
    public void ToSuccess()
    {
        // The reward table is read before the level number moves on, so the rewards belong to the
        // level just cleared.
        Dictionary<string, object> config = tableDataMgr.maps[DataMgr.instance.level];
        // 已经是最后一关不要改变Level
        if (!Singleton<LevelManager>.instance.IsLast())
        {
            // On the final level the number stays put, and no level event is sent.
            DataMgr.instance.level = Singleton<LevelManager>.instance.GetNextId();
            AddLevelBury();
        }
        // Marks the fight as over before any animation starts.
        Singleton<GameStateManager>.instance.GameOver();

        Sequence s = DOTween.Sequence();
        if (dataMgr.musicOn)
        {
            mySoundManager.stopBgm();
            mySoundManager.PlaySound("win1");
        }

        // The banner scales in over 0.4 s, switching on the light and the board mask as it starts
        // and opening the chest when it ends, followed by a 0.8 s pause.
        s.Append(
            Suc_Go.transform.DOScale(Vector3.one, 0.4f).OnPlay(() =>
            {
                SucLight_Go.SetActive(true);
                Mask_Go.SetActive(true);
            })
            .OnComplete(() =>
            {
                Chest_Go.SetActive(true);
                Chest_Go.GetComponent<Animator>().Play("Take 001");
            })
        );

        s.AppendInterval(0.8f);

        // The light spins forever, 90° every 2 s, outside the sequence, so it keeps turning after
        // the rewards finish.
        SucLight_Go.transform.DOLocalRotate(new Vector3(0, 0, 90), 2f)
                                .SetEase(Ease.Linear)
                                .SetLoops(-1, LoopType.Incremental);
        List<object> list = (List<object>)config["reward"];
        Dictionary<int, GameObject> items = new Dictionary<int, GameObject>();
        RewardInfo info = new RewardInfo();
        // Only as many rewards as there are card slots, three, are shown, and extra entries are
        // ignored. Each slot scales in from zero, grants its reward at once, clones rewardBg into
        // itself and is recorded by reward id. Ids in one reward list must be distinct, because
        // Dictionary.Add throws on a duplicate key.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (i < list.Count)
            {
                rewards[i].transform.localScale = Vector3.zero;
                rewards[i].SetActive(true);
                var item = list[i];
                info.Parse((Dictionary<string, object>)item);
                getGroupReward(info);
                GameObject reAtt;
                reAtt = Instantiate(rewardBg, rewards[i].transform);
                reAtt.SetActive(true);
                reAtt.GetComponent<RewardItem>().InitRewardItem(info);
                items.Add(info.id, reAtt);
                var tt = rewards[i].transform.DOScale(Vector3.one, 0.2f);
                // The last card's pop-in reveals the next-level button, unless this is the final
                // level.
                if (i == Mathf.Min(list.Count, rewards.Count) - 1)
                {
                    tt.OnComplete(() =>
                    {
                        bool isLast = Singleton<LevelManager>.instance.IsLast();
                        GoToNext_Btn.gameObject.SetActive(!isLast);
                    });
                }
                s.Append(tt);
                s.AppendInterval(0.5f);
            }
        }
        // The unlock flights start only after every reward card has appeared.
        s.OnComplete(() =>
        {
            unLockCard(items);
            unLockEquip(items);
        });

        // 数据面板更新
        EventCenter.Broadcast(EventType.coinAndDiamoned);

        // 存储游戏数据
        GameDataManager.instance.Save();
    }

    /// <summary>
    /// 解锁卡牌
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    private Sequence unLockCard(Dictionary<int, GameObject> items)
    {
        Sequence s = DOTween.Sequence();
        Vector3 destination = card.transform.position;
        bool haveR = false;
        foreach (var itemId in items.Keys)
        {
            // Reward ids 20001 to 29999 are cards and fly to the card tab; unLockEquip handles ids
            // 1 to 9999.
            if (itemId >= 20001 && itemId <= 29999)
            {
                Tween T1 = items[itemId].transform.DOMove(destination, 0.5f).
                    OnComplete(() =>
                    {
                        items[itemId].gameObject.SetActive(false);
                    });
                s.Append(T1);
                haveR = true;
            }
        }
        // With no card reward there is nothing to fly, and the card tab is not unlocked here.
        if (!haveR)
        {
            return null;
        }

        s.OnComplete(() =>
        {
            // 解锁卡牌底栏按钮
            if (dataMgr.level == groupOpenLevel)
            {
                // dataMgr.level already holds the next level, so the tab unlocks when the level
                // just before groupOpenLevel is cleared. With groupOpenLevel 3, clearing level 2
                // plays the unlock.
                string imgStr = "btn_group";
                GroupTip_Txt.gameObject.SetActive(false);
                Group_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
                Group_Img.GetComponent<DOTweenAnimation>().DORestart();
            }
            // 卡牌未读
            EventCenter.Broadcast(EventType.cardRed);
        });
        return s;
    }

    /// <summary>
    /// 解锁装备
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    private Sequence unLockEquip(Dictionary<int, GameObject> items)
    {
        Sequence s = DOTween.Sequence();
        Vector3 destination = equipment.transform.position;
        bool haveR = false;
        foreach (var itemId in items.Keys)
        {
            // Reward ids 1 to 9999 are equipment and fly to the equipment tab.
            if (itemId >= 1 && itemId <= 9999)
            {
                Tween T1 = items[itemId].transform.DOMove(destination, 0.5f).
                    OnComplete(() =>
                    {
                        items[itemId].gameObject.SetActive(false);
                    });
                s.Append(T1);
                haveR = true;
            }
        }
        if (!haveR)
        {
            return null;
        }

        s.OnComplete(() =>
        {
            // 解锁装备+商店底栏按钮
            if (dataMgr.level == equipmentOpenLevel)
            {
                string imgStr = "btn_equipment";
                EquipTip_Txt.gameObject.SetActive(false);
                Equip_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
                Equip_Img.GetComponent<DOTweenAnimation>().DORestart();
                // The shop tab's unlock waits for the equipment tab's own animation to finish, and
                // plays only when both tabs open at the same level. A listener is added each time
                // this branch runs.
                Equip_Img.GetComponent<DOTweenAnimation>().onComplete.AddListener(delegate
                {
                    if (dataMgr.level == shopOpenLevel)
                    {
                        ShopTip_Txt.gameObject.SetActive(false);
                        Shop_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", "btn_shop"));
                        Shop_Img.GetComponent<DOTweenAnimation>().DORestart();
                    }
                });
            }
            // 装备未读
            EventCenter.Broadcast(EventType.equipRed);
        });
        return s;
    }

    /// <summary>
    /// 获取派系奖励
    /// </summary>
    public void getGroupReward(RewardInfo reward)
    {
        // Grants the reward through DataMgr as soon as its card is set up, before any animation
        // has played.
        DataMgr.instance.GetGroupReward(reward);
    }

    /// <summary>
    /// 伤害飘字效果
    /// </summary>
    /// <param name="position"></param>
    /// <param name="healthDifference"></param>
    public void FloatHpChgInfo(Vector3 position, float healthDifference)
    {
        // Does nothing when no prefab is assigned.
        if (hgChgItem != null)
        {
            GameObject m_HpChgItem = Poolable.TryGetPoolable(hgChgItem);
            // The text is raised 4 world units above the hit point, then mapped from the scene
            // camera's viewport to the UI camera's world, so it appears over the right spot on the
            // UI.
            position.y += 4;
            Vector3 scenePoint = Scene_Camera.WorldToViewportPoint(position);
            Vector3 uiPosition = UI_Camera.ViewportToWorldPoint(scenePoint);
            m_HpChgItem.transform.position = uiPosition;
            m_HpChgItem.transform.SetParent(HpChgMount_Go.transform);
            m_HpChgItem.transform.Find("Text").GetComponent<Text>().text = healthDifference.ToString();
            m_HpChgItem.transform.rotation = HpChgMount_Go.transform.rotation;
            m_HpChgItem.transform.localScale = Vector3.one;
            Sequence s = DOTween.Sequence();
            // The text grows to twice its size over 0.5 s and then goes back to the pool.
            Tween T1 = m_HpChgItem.transform.DOScale(new Vector3(2, 2, 2), 0.5f).OnComplete(() =>
            {
                Poolable.TryPool(m_HpChgItem);
            });
            s.Append(T1);
        }
    }

    /// <summary>
    /// 更新底栏页签
    /// </summary>
    /// <param name="tab"></param>
    /// <param name="isShow"></param>
    private void UpdFuncTab(GameFuncTab tab, bool isShow)
    {
        GameObject panel = null;
        Image selectedImg = null;
        // Maps each tab to its panel and highlight. The caller hides the old tab before showing
        // the new one.
        if (tab == GameFuncTab.Team)
        {
            panel = team;
            selectedImg = GroupSelected_Img;
        }
        else if (tab == GameFuncTab.Shop)
        {
            panel = Shop_Go;
            selectedImg = ShopSelected_Img;
        }
        else if (tab == GameFuncTab.Fight)
        {
            panel = fight;
            selectedImg = FightingSelected_Img;
        }
        else if (tab == GameFuncTab.Equip)
        {
            panel = equipPanel;
            selectedImg = EquipSelected_Img;
        }
        else if (tab == GameFuncTab.Lottery)
        {
            // Lottery reuses the shop highlight, so the shop tab stays lit while the lottery is
            // open.
            panel = Lottery_Go;
            selectedImg = ShopSelected_Img;
        }
        else
        {
            // Skill has no panel, so only its highlight is toggled.
            selectedImg = SkillSelected_Img;
        }

        if (panel != null)
        {
            panel.SetActive(isShow);
        }
        selectedImg.gameObject.SetActive(isShow);
    }

    private void SetFuncTab(GameFuncTab tab)
    {
        // Records the current tab only; panels change through UpdFuncTab.
        funcTab = tab;
    }

    /// <summary>
    /// 跳转放置卡牌界面
    /// </summary>
    public void toFight()
    {
        // 特殊情况：1-战斗中 2-当前只有一个页面
        if (operationTime > 0 || funcTab == GameFuncTab.Fight)
        {
            // Blocked while the board is busy, or when the board is already shown.
            return;
        }

        mySoundManager.PlaySound("open");
        BackGroundMusic();

        // The old tab is hidden first, then Fight is recorded and shown. Every tab switch uses
        // this order.
        UpdFuncTab(funcTab, false);
        SetFuncTab(GameFuncTab.Fight);
        UpdFuncTab(funcTab, true);

        // The team may have changed while another tab was open, so the prefab's modules and ids
        // are rebuilt from fightMonster before any card is retargeted.
        setCardModel(ItemGameObject.GetComponent<Item>());
        setCardIds(ItemGameObject.GetComponent<Item>());
        // 各开面板操作
        SetFuncTab(GameFuncTab.Fight);
        foreach (var item in allItems)
        {
            // A card is retargeted when the fighter at its subscript no longer matches its typeId.
            // Tier 1 takes ids[subscript], and higher tiers take the matching card's cardIds[level
            // - 1]. Position, tier and attrName are kept, so existing runs and merges are
            // unchanged.
            if (dataMgr.fightMonster[item.data.subscript] != item.data.typeId)
            {
                Destroy(item.modelRel);
                item.data.typeId = dataMgr.fightMonster[item.data.subscript];
                if (item.data.level != 1)
                {
                    for (int i = 0; i < dataMgr.cards.Count; i++)
                    {
                        if (dataMgr.cards[i].typeId == item.data.typeId)
                        {
                            item.data.id = dataMgr.cards[i].cardIds[item.data.level - 1];
                        }
                    }
                }
                else
                {
                    item.data.id = ids[item.data.subscript];
                }
                // Each card takes the prefab's modules list before its model is rebuilt.
                item.modules = ItemGameObject.GetComponent<Item>().modules;
                item.SeteMonsterModule();
            }
        }
    }

    /// <summary>
    /// 跳转卡牌设置界面
    /// </summary>
    public void toTeam()
    {
        // 特殊情况：1-战斗中 2-新手引导 3-当前只有一个页面
        if (operationTime > 0
            || dataMgr.level < groupOpenLevel
            || funcTab == GameFuncTab.Team
        )
        {
            return;
        }
        // Leaving the board calls GameOver on the game state, as the equipment and shop tabs also
        // do.
        Singleton<GameStateManager>.instance.GameOver();
        mySoundManager.PlaySound("open");
        BackGroundMusic();

        UpdFuncTab(funcTab, false);
        SetFuncTab(GameFuncTab.Team);
        UpdFuncTab(funcTab, true);

        // Reports the panel opening with the name team.
        AddFuncBury("team");
    }

    /// <summary>
    /// 跳转装备界面
    /// </summary>
    public void toEquipment()
    {
        // Same guards as the team tab, with equipmentOpenLevel as the unlock level.
        if (operationTime > 0
            || dataMgr.level < equipmentOpenLevel
            || funcTab == GameFuncTab.Equip
        )
        {
            return;
        }
        Singleton<GameStateManager>.instance.GameOver();
        mySoundManager.PlaySound("open");
        BackGroundMusic();

        UpdFuncTab(funcTab, false);
        SetFuncTab(GameFuncTab.Equip);
        UpdFuncTab(funcTab, true);

        AddFuncBury("equipment");
    }

    public void toLottery(int shopId, int normal, int extra)
    {
        // Runs from the shopToLottery event, without the busy or level checks the tab buttons use.
        // A missing LotteryUI only skips InitShow.
        UpdFuncTab(funcTab, false);
        SetFuncTab(GameFuncTab.Lottery);
        UpdFuncTab(funcTab, true);
        AddFuncBury("lottery");
        LotteryUI lottery = Lottery_Go.GetComponent<LotteryUI>();
        if (lottery != null)
        {
            lottery.InitShow(shopId, normal, extra);
        }
    }

    /// <summary>
    /// 跳转商店界面
    /// </summary>
    public void doShop()
    {
        // Has no guards of its own. toShop adds the checks, and LotteryToShop calls it directly to
        // return from the lottery. It plays the shop music instead of the battle track.
        Singleton<GameStateManager>.instance.GameOver();
        mySoundManager.PlaySound("open");
        mySoundManager.PlayBGM("Game-World-Silliness");

        UpdFuncTab(funcTab, false);
        SetFuncTab(GameFuncTab.Shop);
        UpdFuncTab(funcTab, true);

        AddFuncBury("shop");
    }
    /// <summary>
    /// 跳转商店界面
    /// </summary>
    public void toShop()
    {
        // 特殊情况：1-战斗中 2-新手引导 3-当前只有一个页面
        if (operationTime > 0
            || dataMgr.level < shopOpenLevel
            || funcTab == GameFuncTab.Shop
            || funcTab == GameFuncTab.Lottery
        )
        {
            return;
        }

        // Also blocked while the lottery is open, so the shop button does nothing there;
        // LotteryToShop is the way back.
        doShop();
    }

    /// <summary>
    ///关卡结算
    /// </summary>
    public void OnBtnToNext()
    {
        // 音乐
        mySoundManager.PlaySound("button");
        // 跳转到下一个关卡
        Singleton<LevelManager>.instance.GoToNextLevel();
    }

    /// <summary>
    /// 重新进入战斗
    /// </summary>
    public void TeamToFight()
    {
        // Unlike toFight, only the fight panel is switched on. Other panels and tab highlights are
        // not touched, and there is no busy check.
        fight.SetActive(true);

        setCardModel(ItemGameObject.GetComponent<Item>());
        setCardIds(ItemGameObject.GetComponent<Item>());
        // 各开面板操作

        SetFuncTab(GameFuncTab.Fight);
        // Same retargeting as toFight, so cards follow the current team.
        foreach (var item in allItems)
        {
            if (dataMgr.fightMonster[item.data.subscript] != item.data.typeId)
            {
                Destroy(item.modelRel);
                item.data.typeId = dataMgr.fightMonster[item.data.subscript];
                if (item.data.level != 1)
                {
                    for (int i = 0; i < dataMgr.cards.Count; i++)
                    {
                        if (dataMgr.cards[i].typeId == item.data.typeId)
                        {
                            item.data.id = dataMgr.cards[i].cardIds[item.data.level - 1];
                        }
                    }
                }
                else
                {
                    item.data.id = ids[item.data.subscript];
                }
                item.modules = ItemGameObject.GetComponent<Item>().modules;
                item.SeteMonsterModule();
            }
        }
    }

    #region 技能

    /// <summary>
    /// 释放可消除的冰冻技能
    /// </summary>
    private void releaseIceSkill()
    {
        // Refused while the Skill component is still playing, or when less than one full charge is
        // stored.
        if (GetComponent<Skill>().getPlaying() || staticDataMgr.iceChargeSum < 100)
        {
            return;
        }
        GetComponent<Skill>().SkillOne();
        GetComponent<SoundEffect>().isPlaying = true;
        // Spends one charge of 100. With 230 stored, 130 remains and the count stays visible; with
        // 130 stored, 30 remains and the charging graphic returns.
        staticDataMgr.iceChargeSum -= 100;
        if (staticDataMgr.iceChargeSum < 100)
        {
            iceSkillCharge.gameObject.SetActive(true);
            iceSkillCount.gameObject.SetActive(false);
        }
        staticDataMgr.iceCount--;
        iceSkillCount.text = "X" + staticDataMgr.iceCount;
    }

    /// <summary>
    /// 释放切换等级的技能
    /// </summary>
    private void releaseUpSkill()
    {
        // Refused while the board is busy or less than one charge is stored. It then locks input
        // itself for half a second.
        if (operationTime > 0 || staticDataMgr.changeChargeSum < 100)
        {
            return;
        }
        operationTime = 0.5f;
        staticDataMgr.changeChargeSum -= 100;
        if (staticDataMgr.changeChargeSum < 100)
        {
            changeSkillCharge.gameObject.SetActive(true);
            changeSkillCount.gameObject.SetActive(false);
        }
        staticDataMgr.changeCount--;
        changeSkillCount.text = "X" + staticDataMgr.changeCount;
        // upQuality changes the cards. AllBoom then merges any new runs it made and keeps
        // isOperation set while it does.
        transform.GetComponent<Skill>().upQuality();
        AllBoom();
    }
    #endregion

    #region 激励视频广告

    private void ShowRewardAd()
    {
        GameAd.GameAdManager.instance.ShowRewardAd();
    }

    private void ShowExpressRewardAd()
    {
        //快速广告：向激励视频返回视频广告展示成功 
        GameAd.GameAdManager.instance.ShowExpressRewardAd();
    }
    #endregion

    // 派系 跳转商店与抽奖
    public void LotteryToShop()
    {
        doShop();
    }

    // 播放背景音乐
    public void BackGroundMusic()
    {
        // The battle track. toFight, toTeam, toEquipment and the backGroundMusic event also replay
        // it.
        mySoundManager.PlayBGM("Kitten-Combat_Looping");
    }

    #region 新手引导
    /*
     * 出现一个手指，从等级最高的卡牌位置，移动到通关位置；
     */
    public void Guidance()
    {
        //禁止玩家点击
        operationTime = 3.5f;
        // Input is locked for 3.5 s, the length of the 1 s + 1.5 s + 1 s hand sequence below. The
        // hand is a fresh copy that is destroyed at the end.
        GameObject handGuidanceNew = Instantiate(handGuidance, transform);
        Item itemNew = null;
        int maxLevel = 0;
        // Picks the highest-tier card. The strict > keeps the first one found in row order on
        // ties, and every cell must hold a card.
        for (int i = 0; i < tableRow; i++)
        {
            for (int j = 0; j < tableColumn; j++)
            {
                Item item = allItems[i, j];
                if (item.data.level > maxLevel)
                {
                    itemNew = item;
                    maxLevel = item.data.level;
                }
            }
        }
        Vector3 start = allPos[itemNew.itemRow, itemNew.itemColumn];
        handGuidanceNew.transform.localPosition = new Vector3(start.x, start.y, -200);
        handGuidanceNew.transform.localScale = new Vector3(2, 2, 2);
        handGuidanceNew.SetActive(true);

        Sequence s = DOTween.Sequence();
        Tween T1 = handGuidanceNew.transform.DOScale(new Vector3(1, 1, 1), 1f);
        s.Append(T1);
        // The hand moves from that card to the local position of TongGuan_Ad.
        Tween T2 = handGuidanceNew.transform.DOLocalMove(TongGuan_Ad.transform.localPosition, 1.5f);
        s.Append(T2);
        Tween T3 = handGuidanceNew.transform.DOScale(new Vector3(2, 2, 2), 1f).OnComplete(() =>
        {
            Destroy(handGuidanceNew);
        });
        s.Append(T3);
    }

    /*
     * 任意消除对应的怪
     */
    public void GuidanceTwo()
    {
        // Finds the first card, scanning rows from the bottom, that has an orthogonal neighbour
        // with the same card id, and guides on that pair. index is +1 or -1 for the side the
        // neighbour is on, and nothing is shown when no pair exists.
        for (int i = 0; i < tableRow; i++)
        {
            for (int j = 0; j < tableColumn; j++)
            {
                Item item = allItems[i, j];
                int row = item.itemRow;
                int column = item.itemColumn;
                if (CheckRCLegal(row, column + 1))
                {
                    Item two = allItems[row, column + 1];
                    if (two.data.id == item.data.id)
                    {
                        GuidanceTwoRel(item, two, 1, "Horizontal");
                        return;
                    }
                }
                if (CheckRCLegal(row, column - 1))
                {
                    Item two = allItems[row, column - 1];
                    if (two.data.id == item.data.id)
                    {
                        GuidanceTwoRel(item, two, -1, "Horizontal");
                        return;
                    }
                }
                if (CheckRCLegal(row + 1, column))
                {
                    Item two = allItems[row + 1, column];
                    if (two.data.id == item.data.id)
                    {
                        GuidanceTwoRel(item, two, 1, "Vertical");
                        return;
                    }
                }
                if (CheckRCLegal(row - 1, column))
                {
                    Item two = allItems[row - 1, column];
                    if (two.data.id == item.data.id)
                    {
                        GuidanceTwoRel(item, two, -1, "Vertical");
                        return;
                    }
                }
            }
        }
    }
    public void GuidanceTwoRel(Item item, Item two, int index, string direction)
    {
        // 4.5 s matches the 1 s wait, 1 s shrink, 1.5 s move and 1 s grow below.
        operationTime = 4.5f;
        Vector3 start = Vector3.zero;
        Vector3 end = Vector3.zero;
        Sequence s = DOTween.Sequence();
        if (direction.Equals("Horizontal"))
        {
            // The hand starts on the cell on the far side of item from two or, at the edge, on the
            // cell beyond two. Item (0,0) with two at (0,1) and index 1 has no column -1, so the
            // hand starts at (0,2).
            if (CheckRCLegal(item.itemRow, item.itemColumn - index))
            {
                start = allPos[item.itemRow, item.itemColumn - index];
            }
            else
            {
                start = allPos[item.itemRow, item.itemColumn + index * 2];
            }
        }
        else
        {
            if (CheckRCLegal(item.itemRow - index, item.itemColumn))
            {
                start = allPos[item.itemRow - index, item.itemColumn];
            }
            else
            {
                start = allPos[item.itemRow + index * 2, item.itemColumn];
            }
        }
        handGuidance.transform.localPosition = new Vector3(start.x, start.y, -200);
        bool found = false;
        // The end point is the first card with the same id whose row and column both differ from
        // those of item and two. When none is found, end stays at Vector3.zero.
        for (int i = 0; i < tableRow; i++)
        {
            for (int j = 0; j < tableColumn; j++)
            {
                Item guidanceTwo = allItems[i, j];
                if (guidanceTwo.data.id == item.data.id && guidanceTwo.itemRow != item.itemRow && guidanceTwo.itemColumn != item.itemColumn && guidanceTwo.itemRow != two.itemRow && guidanceTwo.itemColumn != two.itemColumn)
                {
                    end = allPos[guidanceTwo.itemRow, guidanceTwo.itemColumn];
                    found = true;
                    break;
                }
            }
            if (found)
            {
                break;
            }
        }
        Vector3 realEnd = new Vector3(end.x, end.y, -200);
        handGuidance.transform.localScale = new Vector3(2, 2, 2);
        s.AppendInterval(1);
        s.Append(handGuidance.transform.DOScale(new Vector3(1, 1, 1), 1f).OnStart(() =>
        {
            handGuidance.SetActive(true);
        }));
        s.Append(handGuidance.transform.DOLocalMove(realEnd, 1.5f));
        // This OnComplete is attached to the whole sequence and hides the hand at the end.
        s.Append(handGuidance.transform.DOScale(new Vector3(2, 2, 2), 1f)).OnComplete(() => handGuidance.SetActive(false));
    }
    #endregion

    /// <summary>
    /// 更新商店小红点
    /// </summary>
    private void UpdShop()
    {
        string imgStr = "btn_shop";
        int openLv = shopOpenLevel;
        // A locked tab swaps to the _lock sprite and shows its opening level; an open tab uses the
        // plain sprite.
        bool isOpen = DataMgr.instance.level >= openLv;
        ShopTip_Txt.gameObject.SetActive(!isOpen);
        if (!isOpen)
        {
            imgStr += "_lock";
            ShopTip_Txt.text = string.Format("第{0}关开放", openLv);
        }
        Shop_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
    }

    /// <summary>
    /// 更新装备小红点
    /// </summary>
    private void UpdEquip()
    {
        string imgStr = "btn_equipment";
        int openLv = equipmentOpenLevel;
        // Same rule as the shop tab, using equipmentOpenLevel.
        bool isOpen = DataMgr.instance.level >= openLv;
        EquipTip_Txt.gameObject.SetActive(!isOpen);
        if (!isOpen)
        {
            imgStr += "_lock";
            EquipTip_Txt.text = string.Format("第{0}关开放", openLv);
        }
        Equip_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
    }

    /// <summary>
    /// 更新分组小红点
    /// </summary>
    private void UpdGroup()
    {
        string imgStr = "btn_group";
        int openLv = groupOpenLevel;
        // Same rule as the shop tab, using groupOpenLevel.
        bool isOpen = DataMgr.instance.level >= openLv;
        GroupTip_Txt.gameObject.SetActive(!isOpen);
        if (!isOpen)
        {
            imgStr += "_lock";
            GroupTip_Txt.text = string.Format("第{0}关开放", openLv);
        }
        Group_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
    }

    /// <summary>
    /// 更新技能小红点
    /// </summary>
    private void UpdSkill()
    {
        string imgStr = "btn_skill";
        // The skill tab is always shown locked.
        imgStr += "_lock";
        Skill_Img.sprite = Resources.Load<Sprite>(string.Format("Maps/Sprite/content/{0}", imgStr));
    }

    private void UpdReporter()
    {
        // Hides the Reporter object when InitTrans found one.
        if (Reporter_Go != null)
        {
            Reporter_Go.SetActive(false);
        }
    }

    /// <summary>
    /// 记录在线时长
    /// </summary>
    /// <param name="hasFocus"></param>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Time on the real clock, so pauses and time scale do not affect the measurement.
            lstFocusTime = Time.realtimeSinceStartup;
        }
        else
        {
            // On losing focus, the foreground stretch is sent in whole seconds: gained at 12.3 s
            // and lost at 75.9 s gives 63. A loss before any gain is measured from startup.
            float now = Time.realtimeSinceStartup;
            AddAdBury(Mathf.FloorToInt(now - lstFocusTime));
        }
    }

    /// <summary>
    /// 在线时长埋点
    /// </summary>
    public void AddAdBury(int time)
    {
        // Sends online_time with the whole seconds passed in, using the same one-element batch
        // envelope as the other events.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("type", "online_time");
        Dictionary<string, int> data = new Dictionary<string, int>();
        data.Add("time", time);
        dic.Add("data", data);
        List<object> list = new List<object>();
        list.Add(dic);
        Http.HttpManager.instance.SendBuryReq(list);
    }

    /// <summary>
    /// 初始化组件对象
    /// </summary>
    public void InitTrans()
    {
        // Every lookup uses a fixed path. Transform.Find returns null for a missing path, and the
        // following .gameObject or GetComponent then throws, so the scene layout must match these
        // paths.
        canvas = GameObject.Find("GameUI").gameObject;

        fight = canvas.transform.Find("Fight").gameObject;
        team = canvas.transform.Find("Team").gameObject;
        equipPanel = canvas.transform.Find("equip").gameObject;
        Lottery_Go = canvas.transform.Find("lottery").gameObject;
        Shop_Go = canvas.transform.Find("shop").gameObject;

        combo = canvas.transform.Find("Fight/Combo").gameObject;
        comboText = combo.transform.Find("Text").GetComponent<Text>();

        GoToNext_Btn = fight.transform.Find("BtnToNext").gameObject.GetComponent<Button>();

        Scene_Camera = GameObject.Find("Camera_001").GetComponent<Camera>();
        UI_Camera = GameObject.Find("Camera_UI").GetComponent<Camera>();

        comboTwn = combo.GetComponent<DOTweenAnimation>();

        HpChgMount_Go = GameObject.Find("Fight/GoHpChgMount").gameObject;
        TongGuan_Ad = canvas.transform.Find("Fight/TongGuan").gameObject.GetComponent<AudioSource>();

        Card1_Go = canvas.transform.Find("Fight/Card/card1").gameObject;

        // Template child of the first slot. ToSuccess clones it into each reward slot.
        rewardBg = Card1_Go.transform.Find("rewardBg").gameObject;
        Card2_Go = canvas.transform.Find("Fight/Card/card2").gameObject;
        Card3_Go = canvas.transform.Find("Fight/Card/card3").gameObject;
        // The slot order card1, card2, card3 is the order in which ToSuccess shows rewards.
        rewards.Add(Card1_Go);
        rewards.Add(Card2_Go);
        rewards.Add(Card3_Go);

        SucLight_Go = canvas.transform.Find("Fight/TongGuan/SuccessLight").gameObject;
        Suc_Go = canvas.transform.Find("Fight/TongGuan/Success").gameObject;
        Mask_Go = canvas.transform.Find("Fight/QiPan/Mask").gameObject;
        Chest_Go = canvas.transform.Find("Fight/Chest").gameObject;

        iceSkill = canvas.transform.Find("Fight/QiPan/Image/Diban/ice").GetComponent<Button>();
        iceSkillCount = iceSkill.transform.Find("Text").GetComponent<Text>();
        iceSkillCharge = iceSkill.transform.Find("iceCharge").GetComponent<Image>();
        iceSkillPrecent = iceSkill.transform.Find("Image").GetComponent<Image>();

        changeSkill = canvas.transform.Find("Fight/QiPan/Image/Diban/change").GetComponent<Button>();
        changeSkillCount = changeSkill.transform.Find("Text").GetComponent<Text>();
        changeSkillCharge = changeSkill.transform.Find("changeCharge").GetComponent<Image>();
        changeSkillPrecent = changeSkill.transform.Find("Image").GetComponent<Image>();

        coin = fight.transform.Find("TD_glod").gameObject;
        coinPostion = fight.transform.Find("CoinAndDiamond/coin/coinSpr").transform;

        shop = canvas.transform.Find("Content/BtnShop/shop").GetComponent<Button>();
        equipment = canvas.transform.Find("Content/BtnEquip/equipment").GetComponent<Button>();
        card = canvas.transform.Find("Content/BtnCard/card").GetComponent<Button>();
        skill = canvas.transform.Find("Content/BtnSkill/skill").GetComponent<Button>();
        fighting = canvas.transform.Find("Content/BtnFight").GetComponent<Button>();

        handGuidance = fight.transform.Find("hand").gameObject;

        // Computed once, so it does not follow later layout changes.
        line = UI_Camera.WorldToScreenPoint(fight.transform.Find("QiPan/Image/Diban/line").transform.position);
        RewardAd_Btn = fight.transform.Find("UI/BtnRewardAd").GetComponent<Button>();
        ExpressRewardAd_Btn = fight.transform.Find("UI/BtnExpressRewardAd").GetComponent<Button>();

        Shop_Img = canvas.transform.Find("Content/BtnShop/shop").GetComponent<Image>();

        Equip_Img = canvas.transform.Find("Content/BtnEquip/equipment").GetComponent<Image>();

        Group_Img = canvas.transform.Find("Content/BtnCard/card").GetComponent<Image>();

        Skill_Img = canvas.transform.Find("Content/BtnSkill/skill").GetComponent<Image>();

        ShopSelected_Img = canvas.transform.Find("Content/BtnShop/ImgSelected").GetComponent<Image>();

        EquipSelected_Img = canvas.transform.Find("Content/BtnEquip/ImgSelected").GetComponent<Image>();

        GroupSelected_Img = canvas.transform.Find("Content/BtnCard/ImgSelected").GetComponent<Image>();

        SkillSelected_Img = canvas.transform.Find("Content/BtnSkill/ImgSelected").GetComponent<Image>();

        FightingSelected_Img = canvas.transform.Find("Content/BtnFight/ImgSelected").GetComponent<Image>();

        ShopTip_Txt = canvas.transform.Find("Content/BtnShop/TxtShopTip").GetComponent<Text>();

        EquipTip_Txt = canvas.transform.Find("Content/BtnEquip/TxtEquipTip").GetComponent<Text>();

        GroupTip_Txt = canvas.transform.Find("Content/BtnCard/TxtCardTip").GetComponent<Text>();
        // The Reporter object is optional. When it is missing, Reporter_Go stays null and
        // UpdReporter skips it.
        var repoter = GameObject.Find("Reporter");
        if (repoter != null)
        {
            Reporter_Go = repoter.gameObject;
        }
        // FindWithTag returns null when no object carries the node tag, and the .gameObject access
        // then throws.
        levelBorn = GameObject.FindWithTag("node").gameObject;
    }

    /// <summary>
    /// 底栏页签
    /// </summary>
    private enum GameFuncTab
    {
        /// <summary>
        /// Shop, Lottery, Equip, Fight and Team have panels in UpdFuncTab, while Skill maps to a
        /// highlight only.
        /// </summary>
        Shop = 0,
        Lottery = 1,
        Equip = 2,
        Fight = 3,
        Team = 4,
        Skill = 5,
    }
}
