/*
 * Drives the top bar badges and the coin reward bag. Equipment and card badges are computed from
 * DataMgr counts against TableDataMgr cost tables, on Start and whenever the equipRed or cardRed
 * event fires. Update ticks two Timers by frame time: time, which getRed creates to rerun the card
 * check after 300 seconds, and coinTime, which Awake creates to run coinRewardHint every 15
 * seconds. The bag appears once enough online time has passed and hideMoneyBag shrinks it away.
 */
using System.Collections.Generic;
using DG.Tweening;
using Core.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ContentRed : MonoBehaviour {
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    GameObject shopRed;
    GameObject equipRed;
    GameObject equipNew;
    GameObject cardRed;
    GameObject cardNew;
    GameObject moneyBag;
    GameObject cardSelected;

    void Awake() {
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;

        shopRed = transform.Find("BtnShop/shopRed").gameObject;
        equipRed = transform.Find("BtnEquip/equipRed").gameObject;
        equipNew = transform.Find("BtnEquip/equipNew").gameObject;
        cardRed = transform.Find("BtnCard/cardRed").gameObject;
        cardNew = transform.Find("BtnCard/cardNew").gameObject;
        cardSelected = transform.Find("BtnCard/ImgSelected").gameObject;

        moneyBag = transform.Find("moneyBag").gameObject;

        EventCenter.AddListener(EventType.equipRed, updEquipRed);
        EventCenter.AddListener(EventType.cardRed, updCardRed);
        coinReward();

    }

    void Start()
    {
        updEquipRed();
        updCardRed();
    }
    /// <summary>
    /// time stays null until getRed is called; coinTime is created in Awake through coinReward.
    /// </summary>
    Timer time;
    Timer coinTime;
    private void Update()
    {
        if (time != null)
        {
            time.Tick(Time.deltaTime);
        }
        if (coinTime != null)
        {
            coinTime.Tick(Time.deltaTime);
        }
    }

    private void OnDestroy()
    {
        EventCenter.RemoveListener(EventType.equipRed, updEquipRed);
        EventCenter.RemoveListener(EventType.cardRed, updCardRed);
    }

    public void updEquipRed()
    {
        // Below the unlock level the method returns early, so both badges keep whatever state they
        // had.
        if (dataMgr.level < StaticDataMgr.Ins.equipmentOpenLevel)
        {
            return;
        }
        bool CanIChange = false;
        bool haveNewEquip = false;
        Dictionary<int, Dictionary<string, object>> tmp;

        foreach (Equip item in dataMgr.equipBagList)
        {
            // An is_new of 0 marks an unseen bag item, and one is enough to show the new mark.
            if (item.is_new == 0)
            {
                haveNewEquip = true;
                break;
            }
        }

        tmp = tableDataMgr.strongCost;
       
        foreach (Equip item in dataMgr.equipList)
        {
            // Cost is looked up by the equipped item's level, e.g. a level 3 item costing 20
            // stones lights the badge with 25 stones; a level missing from strongCost throws
            // KeyNotFoundException.
            if ((int)tmp[item.lv]["stone"] <= dataMgr.strongNum)
            {
                CanIChange = true;
                break;
            }
        }

        equipRed.SetActive(CanIChange);
        equipNew.SetActive(haveNewEquip);
    }

    public void updCardRed()
    {
        if (dataMgr.level < StaticDataMgr.Ins.groupOpenLevel)
        {
            return;
        }
        Dictionary<int, Dictionary<string, object>> lvCost = tableDataMgr.lvCost;
        Dictionary<int, Dictionary<string, object>> cardList = tableDataMgr.cardList;
        bool CanIChange = false;
        bool haveNewCard = false;
        foreach (Card item in dataMgr.cards)
        {
            // Both flags are latched, so once set the remaining cards skip their checks.
            if (!haveNewCard && item.is_new == 0)
            {
                haveNewCard = true;
            }
            if (!CanIChange && (int)lvCost[item.lv]["cost"] <= dataMgr.coin)
            {
                CanIChange = true;
            }
            else if (!CanIChange && (int)cardList[item.cardIds[0]]["next_star_item"] <= dataMgr.breakSatrStone)
            {
                CanIChange = true;
            }
        }

        cardRed.SetActive(CanIChange);
        cardNew.SetActive(haveNewCard);

        // Each refresh restarts the 300-second timer, but only after getRed has created it.
        if(time != null)
        {
            time.Reset();
        }
    }

    public void allRedSet()
    {
        updEquipRed();
        updCardRed();
    }

    public void getRed()
    {
        if (time == null)
        {
            time = new Timer(300f, updCardRed);
        }
        else
        {
            time.Reset();
        }
        
    }


    public void coinReward()
    {
        if(coinTime == null)
        {
            // The timer is built once; later calls only restart its countdown.
            coinTime = new Timer(15f, coinRewardHint);
        }
        resetCoinTime();
    }

    public void coinRewardHint()
    {
        // While the card tab is selected or the group feature is locked, the bag is not shown and
        // the countdown just restarts.
        if (cardSelected.activeInHierarchy || dataMgr.level < GameController.instance.groupOpenLevel)
        {
            resetCoinTime();
            return;
        }
        long now = TimeUtils.Now();
        // The bag shows once time since coinTimeOnline exceeds coinTimeEnough, e.g. now 1000,
        // online 700 and enough 240 gives 300, which shows it.
        bool coins = now - StaticDataMgr.Ins.coinTimeOnline > StaticDataMgr.Ins.coinTimeEnough;
        moneyBag.SetActive(coins);
        if (coins)
        {
            // Scale is restored because hideMoneyBag leaves it at zero, and moving it to last
            // sibling draws it above the other children.
            moneyBag.transform.localScale = Vector3.one;
            moneyBag.transform.SetAsLastSibling();
            moneyBag.GetComponent<DOTweenAnimation>().DORestart();
        }
        // Every path ends with a reset, so the check repeats on each 15-second cycle.
        resetCoinTime();

    }

    void resetCoinTime()
    {
        if (coinTime != null)
        {
            coinTime.Reset();
        }
    }

    public void hideMoneyBag()
    {
        // The bag stays two seconds, shrinks to zero over 0.2 seconds, and is only deactivated
        // when the sequence completes.
        Sequence seq = DOTween.Sequence();

        seq.AppendInterval(2f);
        seq.Append(moneyBag.transform.DOScale(Vector3.zero, 0.2f));
        seq.OnComplete(() => {
            moneyBag.SetActive(false);
        });
    }

}
