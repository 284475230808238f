/*
 * Runs the team screen: a scrolling list of TeamMonster slots, three model positions (one, two,
 * three) showing the fielded monsters, a detail panel and an idle-coin bag. Awake caches children
 * and subscribes to EventCenter events, and OnDestroy unsubscribes the same handlers. Fielding
 * takes two steps: a slot's shangzhen broadcast reaches preapreShangzhen, which stores prepareId
 * and shows a clone and the click markers. OnPointerDown then raycasts the models and swaps the
 * hit model and its fightMonster entry for the prepared one. models maps each fielded typeId to
 * its position object, and prepareId 0 means nothing is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Core.Utilities;
using Core.Components;
using System;

/**
 * 布阵界面总管理类
 */
public class TeamUI : MonoBehaviour, IPointerDownHandler
{
    private TableDataMgr tableDataMgr;
    private DataMgr dataMgr;
    private MySoundManager mySoundManager;

    /// <summary>
    /// One slot per monster table entry, in table order; setUI reuses these by typeId instead of
    /// instantiating again.
    /// </summary>
    public List<TeamMonster> dic_item;
    private MonsterMessage monsterMessage;
    /// <summary>
    /// The UI_click markers under the three positions, shown only while a monster waits to be
    /// placed.
    /// </summary>
    private List<GameObject> ClickEffectGos = new List<GameObject>();
    private Button btn;

    //蒙版
    private GameObject zhezhao;
    //破阵成功升阶界面布阵界面专属
    private GameObject monsterBreak;
    //怪物升级成功后的界面
    private GameObject monsterUp;

    private GameObject objs;
    private GameObject obj;
    //怪物靠近镜头的摆放位置
    private GameObject monsterModels;

    private GameObject one;
    private GameObject two;
    private GameObject three;

    //屏幕的怪物模型
    private Dictionary<int,GameObject> models;
    //即将上阵的怪物id
    private int prepareId;
    //即将上阵的怪物 模型克隆
    private GameObject teamClone;

    //UI摄像机
    private Camera cameraUI;

    //金币袋子
    private GameObject moneyBag;
    //有金币的袋子
    private GameObject money;
    //无金币的袋子
    private GameObject moneyEmpty;
    //金币克隆
    private GameObject goldCoin;
    //飞行目的地
    private GameObject  coinPosition;
    
    void Awake()
    {
       
        tableDataMgr = TableDataMgr.Ins;
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        dic_item = new List<TeamMonster>();
        monsterMessage = this.transform.Find("monsterMessage").GetComponent<MonsterMessage>();

        zhezhao = transform.Find("zhezhao").gameObject;
        monsterModels = transform.Find("MonsterModels").gameObject;

        one = monsterModels.transform.Find("one").gameObject;
        two = monsterModels.transform.Find("two").gameObject;
        three = monsterModels.transform.Find("three").gameObject;

        monsterBreak = transform.Find("break").gameObject;
        monsterUp = transform.Find("up").gameObject;

        objs = this.transform.Find("Panel/scroll/Monsters").gameObject;
        obj = objs.transform.Find("Monster").gameObject;

        // Keyed by fielded typeId; Start fills it and OnPointerDown re-keys an entry on each swap.
        models = new Dictionary<int, GameObject>();

        ClickEffectGos.Add(one.transform.Find("UI_click").gameObject);
        ClickEffectGos.Add(two.transform.Find("UI_click").gameObject);
        ClickEffectGos.Add(three.transform.Find("UI_click").gameObject);

        // Found by scene name, so an object named Camera_UI with a Camera must exist when this
        // screen wakes.
        cameraUI = GameObject.Find("Camera_UI").GetComponent<Camera>();

        moneyBag = transform.Find("Panel/moneyBag").gameObject;
        money = moneyBag.transform.Find("money").gameObject;
        moneyEmpty = moneyBag.transform.Find("moneyEmpty").gameObject;
        goldCoin = moneyBag.transform.Find("TD_glod").gameObject;
        coinPosition = transform.Find("Safe/Coin/coin/coinSpr").gameObject;
        // Only the full bag is clickable; moneyEmpty gets no handler.
        UIUtils.BindBtnListener(money.GetComponent<Button>(), getOnLineCoin);

        // Each subscription is matched one-to-one, with the same handler and type arguments, by a
        // RemoveListener call in OnDestroy.
        EventCenter.AddListener<int, int, int[]>(EventType.breakStarSuccess, breakSuccess);
        EventCenter.AddListener<int, int>(EventType.lvUpSuccess, lvUpSuccess);
        EventCenter.AddListener(EventType.closeMonsterInfo, closePanel);
        EventCenter.AddListener<TeamMonster>(EventType.shangZhenMonster, preapreShangzhen);

        }

    private void OnDestroy()
    {
        EventCenter.RemoveListener<int, int, int[]>(EventType.breakStarSuccess, breakSuccess);
        EventCenter.RemoveListener<int, int>(EventType.lvUpSuccess, lvUpSuccess);
        EventCenter.RemoveListener(EventType.closeMonsterInfo, closePanel);
        EventCenter.RemoveListener<TeamMonster>(EventType.shangZhenMonster, preapreShangzhen);
    }

    private void Start()
    {
        // Positions follow fightMonster order: the first typeId goes to one, the second to two,
        // any later one to three. The block runs only while one is inactive, because
        // intToGameObject activates each position it returns.
        int n = 1;
        if (!one.activeInHierarchy)
        {
            foreach (int typeId in dataMgr.fightMonster)
            {
                var model = intToGameObject(n);
                setMonsterModel(typeId, model);
                n++;
                // Dictionary.Add throws on a repeated key, so every fielded typeId must be
                // distinct.
                models.Add(typeId, model);
            }
        }


    }

     void OnEnable()
    {
        // Each time the screen is shown, all slots are refreshed, the markers are hidden and the
        // list is scrolled back to its start.
        setUI();
        UpdClickEffect(false);
        objs.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0f);
        setMoneyBag();
    }

    /**
     * 设置ui
     */
    public void setUI()
    {
       
        // One slot per key of the monster table. A slot in dic_item whose typeId matches type_id
        // is reused; otherwise the template obj is cloned under objs.
        foreach (int typeId in tableDataMgr.monsters.Keys)
        {
            GameObject moneObj = null;
            var tableData = tableDataMgr.monsters[typeId];
            if (dic_item.Count != 0)
            {
                foreach (var item in dic_item)
                {
                    if (item.typeId == (int)tableData["type_id"])
                    {
                        
                        moneObj = item.gameObject;
                        break;
                    }
                }

            }
            if (moneObj == null)
                moneObj = Instantiate(obj, objs.transform);
           
            moneObj.gameObject.SetActive(true);
                var monsterItem = moneObj.GetComponent<TeamMonster>();

                bool flag = false;

                // The first card with this type id fills the slot, and the yihuode button is
                // rebound so a click opens that card's detail. RemoveAllListeners first keeps
                // repeated setUI calls from stacking handlers.
                foreach (var card in dataMgr.cards)
                {
                     if (card.typeId == (int)tableData["type_id"])
                    {
                        monsterItem.InitItem(card, card.typeId);
                        monsterItem.yihuode.GetComponent<Button>().onClick.RemoveAllListeners();
                        monsterItem.yihuode.GetComponent<Button>().onClick.AddListener(() => getMonsterInfo(card));
                        flag = true;
                        break;
                    }
                    
                }
                // No matching card, so the slot shows as not collected.
                if (!flag) monsterItem.InitItem(null, (int)tableData["type_id"]);
                // Adds only until the list matches the table size; on later calls the reused slots
                // are already present.
                if(dic_item.Count < tableDataMgr.monsters.Count)
                dic_item.Add(monsterItem);
            
        }
        // Rebuilding the list drops any pending placement.
        prepareId = 0;
    }

    /**
     * 设置怪物模型
     */
    public void setMonsterModel(int typeId,GameObject positionObj)
    {
        // Loads the prefab named by element 3 of the model array. Layer, rotation and scale are
        // set on the loaded object before Instantiate, so the copy carries them; layer 5 matches
        // the raycast mask in OnPointerDown.
        string[] str = (string[])tableDataMgr.monsters[typeId]["model"];
        GameObject monsterObj = Resources.Load("Monsters/Soldier/maxMonster/" + str[3]) as GameObject;
        monsterObj.layer = 5;
        monsterObj.transform.localEulerAngles = new Vector3(15, 180, 0);
        monsterObj.transform.localScale = new Vector3(130, 130, 130);
        Instantiate(monsterObj, positionObj.transform);
    }

    /**
     * 根据传入数字返回不同模型
     */
    public GameObject intToGameObject(int i)
    {
        // 1 and 2 map to one and two; every other value, 0 or above 3 included, gives three.
        if (i == 1)
        {
            one.SetActive(true);
            return one;
        }
        else if (i == 2)
        {
            two.SetActive(true);
            return two;
        }
        else
        {
            three.SetActive(true);
            return three;
        }
       
    }

    /**
     * 请求数据成功打开该界面
     */
    public void getMonsterInfo(Card item)
    {
        mySoundManager.PlaySound("button", false, 1);
        // monsterModels stays hidden while the detail panel is open, and closePanel shows it
        // again.
        zhezhao.SetActive(true);
        this.transform.Find("monsterMessage").gameObject.SetActive(true);
        setMonsterActive(false);
        monsterMessage.InitMonsterMessage(item);
    }

    /**
     * monsterModels是否显示
     */
    private void setMonsterActive(bool flag)
    {
        monsterModels.SetActive(flag);
    }

    /**
     * 切换怪物等级显示
     */
    public void switchMonsterLv(GameObject obj)
    {
        obj.transform.Find("foot").gameObject.SetActive(true);
    }

    /**
     * 跳转
     */
   public void loadLevel()
    {
        mySoundManager.PlaySound("button", false, 1);
        EventCenter.Broadcast(EventType.teamToFight);
        this.gameObject.SetActive(false);
       
    }

    /**
     * 关闭怪物信息页面
     */
    public void closePanel()
    {
        // Closes the up or the break panel (up is checked first), then resets the detail view, the
        // markers, the pending id and any placement clone. It also handles closeMonsterInfo and is
        // the cancel path of OnPointerDown.
        mySoundManager.PlaySound("close", false, 1);
        if (monsterUp.activeInHierarchy)
        {
            monsterUp.SetActive(false);
        }else if (monsterBreak.activeInHierarchy)
        {
            monsterBreak.SetActive(false);
        }
        monsterMessage.gameObject.SetActive(false);
        zhezhao.SetActive(false);
        UpdClickEffect(false);
        setMonsterActive(true);
        prepareId = 0;
        if (teamClone != null)
            Destroy(teamClone);
    }

    /**
     * 破阵成功后改变显示星星数量
     */
    public void breakSuccess(int typeId,int star ,int[] cardsId)
    {
        // Updates the slot of the given type, then recalculates markers on every slot; setCardRed
        // returns early for empty ones.
        foreach (var item in dic_item)
        {
            if (item.itemData != null)
            {
                if(item.itemData.typeId == typeId)
                {
                    item.itemData.star = star;
                    item.itemData.cardIds = cardsId;
                    // Only switches stars on, up to the new count, picking children of
                    // yihuode/stars by index; stars already shown stay on.
                    for(int i = 0; i < star; i++)
                        item.transform.Find("yihuode/stars").GetChild(i).Find("Image").gameObject.SetActive(true);
                }
            }
            item.setCardRed();
        }
    }

    /**
     * 升级成功修改卡牌数据 修改等级显示
     */
    public void lvUpSuccess(int typeId,int lv)
    {
        // Same pattern as breakSuccess for levels: the matching slot's label changes, and markers
        // are recalculated on every slot.
        foreach(var item in dic_item)
        {
            if (item.itemData != null)
            {
                if (item.itemData.typeId == typeId)
                {
                    item.itemData.lv = lv;
                    item.transform.Find("yihuode/dengji/lv").GetComponent<Text>().text = lv + "";
                }
            }

            item.setCardRed();
        }
    }

    /**
     * 准备上阵一个怪物
     */
    public void preapreShangzhen(TeamMonster monster)
    {
        // Assumes monster.itemData is set; shangzhen sits under yihuode, which InitItem shows only
        // for a non-null card.
        prepareId = monster.itemData.typeId;
        zhezhao.SetActive(true);
        UpdClickEffect(true);
        // The clone sits under monsterModels at the slot's world position, with its buttons
        // stripped; closePanel or a completed placement destroys it.
        teamClone = Instantiate(monster.gameObject, monsterModels.transform);
        teamClone.GetComponent<TeamMonster>().removeButton();
        teamClone.transform.position = monster.transform.position;
    }

    /**
     *  准备上阵怪物时按下
     */
    public void OnPointerDown(PointerEventData eventData)
    {
        int monsterTypeId = 0;
        // Casts from the UI camera up to 1000 units, against layer 5 only (mask 1 << 5), the layer
        // setMonsterModel gives the models.
        Ray ray = cameraUI.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        int layer = 1 << 5;
        if (!Physics.Raycast(ray, out hit, 1000, layer))
        { return; }
       
        else
        {
            // Hitting the zhezhao collider, or pressing with nothing pending, cancels through
            // closePanel.
            if(hit.collider.name == "zhezhao"|| prepareId==0)
            {
               closePanel();
                return;
            }
           
                // Finds the hit monster by matching the collider name to its prefab name plus
                // "(Clone)", the name Instantiate gives copies. The prepared monster is loaded
                // into the same position and models is re-keyed; e.g. {12: two} with prepareId 7
                // becomes {7: two}.
                foreach (var item in tableDataMgr.monsters)
                {
                    string[] str = (string[])item.Value["model"];
                    if ((str[3] + "(Clone)").Equals(hit.collider.name))
                    {
                        monsterTypeId = (int)item.Value["type_id"];
                        var obj = models[monsterTypeId];
                        setMonsterModel(prepareId, obj);
                        models.Remove(monsterTypeId);
                        models.Add(prepareId, obj);
                        break;
                    }
                }
   
                // Replaces the first fightMonster entry equal to the hit id, keeping the order the
                // positions were built from.
                for(int i=0;i< dataMgr.fightMonster.Count; i++)
                {
                    if (dataMgr.fightMonster[i] == monsterTypeId)
                    {
                        dataMgr.fightMonster[i] = prepareId;
                        break;
                    }
                }

                GameDataManager.instance.Save();
                // The prepared slot switches to yishangzhen and the replaced one back to
                // shangzhen; prepareId is cleared only when the prepared slot is found.
                foreach(var team in dic_item)
                {
                    if (team.itemData != null && team.itemData.typeId == prepareId)
                    {
                        team.setShangzhenBtn(true);
                        prepareId = 0;
                    }
                    if (team.itemData != null && team.itemData.typeId == monsterTypeId)
                        team.setShangzhenBtn(false);
                }
                  
            

            

            // Removes the replaced model's hit object and the clone, then hides the mask and
            // markers.
            Destroy(hit.collider.gameObject);
            Destroy(teamClone);
            zhezhao.SetActive(false);
            UpdClickEffect(false);
            
        }
    }

    /**
     * 升级点击指示
     */
    private void UpdClickEffect(bool isShow)
    {
        foreach (var item in ClickEffectGos)
        {
            item.SetActive(isShow);
        }
    }

    /**
     * 挂机产出金币 领取
     */
    private void getOnLineCoin()
    {
        // Elapsed time since coinTimeOnline, in TimeUtils.Now units, is floored, multiplied by
        // onLineCoin and floored again; e.g. 3600 at 0.5 gives 1800 coins. The timestamp is reset
        // before the save, so the same span cannot be collected twice.
        float offLineTime = Mathf.Floor((TimeUtils.Now() - StaticDataMgr.Ins.coinTimeOnline));
        int OnCoin = (int)Math.Floor(dataMgr.onLineCoin * offLineTime);
        StaticDataMgr.Ins.coinTimeOnline = TimeUtils.Now();
        dataMgr.coin += OnCoin;
       
        GameDataManager.instance.Save();
        var sequece = DOTween.Sequence();
       
        // Seven coins start 0.1 s apart and each flies to coinPosition in 0.8 s, then destroys
        // itself. number copies i so each closure keeps its own index; the last coin's start
        // refreshes the bag, which now shows empty because the timestamp was reset.
        for(int i = 0; i < 7; i++)
        {
            int number = i;
             var obj = Instantiate(goldCoin, moneyBag.transform);
            var tween = obj.transform.DOMove(coinPosition.transform.position, 0.8f).OnPlay(() =>
            {
                obj.SetActive(true);
                obj.GetComponent<DOTweenAnimation>().DORestart();
                if (number == 6)
                    setMoneyBag();
            }
            ).OnComplete(() => Destroy(obj));
            sequece.Insert(0.1f * i, tween);
        }
        // The coin sound plays once at the start, and coinAndDiamoned is broadcast once, after the
        // last coin lands at about 1.4 s.
        sequece.OnStart(() =>
        {
            mySoundManager.PlaySound("coin", false, 1);
        }).OnComplete(() =>
        {
            EventCenter.Broadcast(EventType.coinAndDiamoned);
        });
    }

    /**
     * 设置1小时时间到显示金币光特效
     */
    void setMoneyBag()
    {
        var staticData = StaticDataMgr.Ins;
        // The bag shows full only when elapsed time strictly exceeds coinTimeEnough; an equal
        // value shows the empty bag.
        bool value = (TimeUtils.Now() - staticData.coinTimeOnline) > staticData.coinTimeEnough;
        money.SetActive(value);
        moneyEmpty.SetActive(!value);

        if (value) money.GetComponent<DOTweenAnimation>().DORestart();
    }
}
