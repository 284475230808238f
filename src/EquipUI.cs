/*
 * Runs the equipment screen. Awake finds child UI by path and wires the buttons and event
 * listeners. Start builds the worn-slot views once from dataMgr.equipList, and each OnEnable
 * resets the tabs and syncs backpack views from dataMgr.equipBagList. The pointEquip event opens
 * an info popup and records the tapped view in selectedBag or selectedOn. Swap and decompose act
 * on selectedBag, rewrite the saved lists and call GameDataManager.instance.Save. The strongEquip
 * event redraws selectedOn and the totals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;
using System;

public class EquipUI : MonoBehaviour
{
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    Button btn;
    Text life;
    Text attack;
    GameObject zhuangbeiObj;
    Button zhuangbei;
    GameObject qianghuaObj;
    Button qianghua;
    Text strongStone;
    GameObject item;
    GameObject one;
    GameObject two;
    GameObject three;
    GameObject four;
    GameObject five;
    GameObject six;
    GameObject equipments;
    GameObject items;
    GameObject strong;
    GameObject bagItem;
    GameObject zhezhao;
    GameObject Info;
    GameObject onInfo;
    Text onLife;
    Text onAttack;
    GameObject bagInfo;
    Text bagLife;
    Text bagAttack;
    Button on;
    Button fenjie;
    /// <summary>
    /// Backpack views, matched by uuid in InitUI so that repeated enables update existing views
    /// instead of spawning duplicates.
    /// </summary>
    List<EquipItem> bagList;
    /// <summary>
    /// Bag view whose popup is open; changeOnEquip and decompose read it, so both assume
    /// pointEquipItem set it first.
    /// </summary>
    EquipItem selectedBag;
    /// <summary>
    /// Worn views, filled only by setLifeAndAtkSum(true); switchQianghua falls back to its first
    /// entry.
    /// </summary>
    List<EquipItem> equipList;
    EquipItem selectedOn;
    private void Awake()
    {
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;
        mySoundManager = MySoundManager.Insatnce;
        life = transform.Find("king/attr/life/Text").GetComponent<Text>();
        attack = transform.Find("king/attr/attack/Text").GetComponent<Text>();
        zhuangbeiObj = transform.Find("bag/zhuangbei").gameObject;
        zhuangbei = zhuangbeiObj.transform.Find("Btn").GetComponent<Button>();
        qianghuaObj = transform.Find("bag/qianghua").gameObject;
        qianghua = qianghuaObj.transform.Find("Btn").GetComponent<Button>();
        strongStone = transform.Find("bag/strongCoin/Text").GetComponent<Text>();
        item = transform.Find("king/one/Item").gameObject;
        one = transform.Find("king/one").gameObject;
        two = transform.Find("king/two").gameObject;
        three = transform.Find("king/three").gameObject;
        four = transform.Find("king/four").gameObject;
        five = transform.Find("king/five").gameObject;
        six = transform.Find("king/six").gameObject;
        equipments = transform.Find("bag/equipments").gameObject;
        items = equipments.transform.Find("scroll/Items").gameObject;
        bagItem = items.transform.Find("bagItem").gameObject;
        strong = transform.Find("bag/strong").gameObject;
        zhezhao = transform.Find("zhezhao").gameObject;
        Info = transform.Find("Info").gameObject;
        bagInfo = transform.Find("Info/bagInfo").gameObject;
        bagLife = bagInfo.transform.Find("life/life").GetComponent<Text>();
        bagAttack = bagInfo.transform.Find("attack/attack").GetComponent<Text>();
        on = bagInfo.transform.Find("on").GetComponent<Button>();
        fenjie = bagInfo.transform.Find("fenjie").GetComponent<Button>();
        onInfo = transform.Find("Info/onInfo").gameObject;
        onLife = onInfo.transform.Find("life/life").GetComponent<Text>();
        onAttack = onInfo.transform.Find("attack/attack").GetComponent<Text>();
        equipList = new List<EquipItem>();
        bagList = new List<EquipItem>(); 
        UIUtils.BindBtnListener(zhuangbei, () => { switchZhuangbei(); });
        UIUtils.BindBtnListener(qianghua, () => { switchQianghua(); });
        UIUtils.BindBtnListener(on, () => { changeOnEquip(); });
        UIUtils.BindBtnListener(fenjie, () => { decompose(); });
        UIUtils.BindBtnListener(zhezhao.GetComponent<Button>(), () => { closePanel(); });
        // Added in Awake and removed in OnDestroy, so the listeners stay registered while the
        // screen is merely disabled.
        EventCenter.AddListener<EquipItem>(EventType.pointEquip, pointEquipItem);
        EventCenter.AddListener(EventType.strongEquip, strongEquipSuccess);
    }

    private void OnDestroy()
    {
        EventCenter.RemoveListener<EquipItem>(EventType.pointEquip, pointEquipItem);
        EventCenter.RemoveListener(EventType.strongEquip, strongEquipSuccess);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Slot views are spawned only on this call (flag true); later refreshes pass false so the
        // slots are not filled twice.
        setLifeAndAtkSum(true);
    }

    private void OnEnable()
    {
        switchZhuangbei();
        InitUI();
        initEquipStrongEnable();
        EventCenter.Broadcast(EventType.equipRed);
        // Scrolls the backpack list back to its top on every open.
        items.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
    }

    public void InitUI()
    {
        strongStone.text = dataMgr.strongNum.ToString();
        // Example: if the bag holds uuids A and B and bagList already has a view for A, that view
        // is re-initialised with the new Equip and only B gets a new clone.
        foreach (Equip equip in dataMgr.equipBagList)
        {
            bool flag = false;
            foreach (EquipItem tempItem in bagList)
            {
                if (tempItem.info.uuid == equip.uuid)
                {
                    tempItem.info = equip;
                    tempItem.InitItem(tempItem.info,"bag");
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                // The bagItem template sits under items itself, so clones go under the same
                // parent.
                GameObject tempObj = Instantiate(bagItem, items.transform);
                tempObj.GetComponent<EquipItem>().InitItem(equip, "bag");
                bagList.Add(tempObj.GetComponent<EquipItem>());
            }
        }
    }

    /// <summary>
    /// Maps a slot number to its slot object; any value other than 1 to 5, including 0 or
    /// negatives, returns six.
    /// </summary>
    public GameObject positionToObj(int i)
    {
        if(i==1) return one;
        else if(i==2) return two;
        else if (i == 3) return three;
        else if (i == 4) return four;
        else if (i == 5) return five;
        else return six;
    }

    public void switchZhuangbei()
    {
        mySoundManager.PlaySound("button", false, 1f);
        zhuangbeiObj.SetActive(false);
        equipments.gameObject.SetActive(true);
        qianghuaObj.SetActive(true);
        strong.gameObject.SetActive(false);
    }

    public void switchQianghua()
    {
        mySoundManager.PlaySound("button", false, 1f);
        // With nothing worn selected, the first worn view is picked so the strengthen panel always
        // has an item; this needs at least one worn item.
        if (selectedOn == null)
        {
            equipList[0].chooseItem();
            selectedOn = equipList[0];
        }
        qianghuaObj.SetActive(false);
        strong.SetActive(true);
        strong.GetComponent<EquipStrong>().InitUI(selectedOn.info);
        zhuangbeiObj.SetActive(true);
        equipments.gameObject.SetActive(false);
        
    }

    public void pointEquipItem(EquipItem tmp)
    {
        // The table row is looked up by id; hp and atk are fractions shown as percentages, so 0.05
        // displays "5%".
        Dictionary<string, System.Object> tempProperty = tableDataMgr.equips[tmp.info.id];
        zhezhao.SetActive(true);
        Info.SetActive(true);
        if (tmp.sign.Equals("bag"))
        {
            // The previous selection is cleared so only one view of each kind stays highlighted.
            if (selectedBag != null)
            {
                selectedBag.cancelSelected();
            }
            selectedBag = tmp;
            bagInfo.SetActive(true);
            mySoundManager.PlaySound("open", false, 1f);
            bagLife.text = (((float)tempProperty["hp"]) * 100f).ToString() + "%";
            bagAttack.text = (((float)tempProperty["atk"]) * 100f).ToString() + "%";
        }
        else
        {
            if (selectedOn != null)
            {
                selectedOn.cancelSelected();
            }
            selectedOn = tmp;
            onInfo.SetActive(true);
            mySoundManager.PlaySound("open", false, 1f);
            // A worn item shows its per-level value times lv: hp 0.05 at lv 3 displays "15%".
            // Every entry with a matching id writes the text, so the last match wins.
            foreach (Equip equip in dataMgr.equipList)
            {
                if(equip.id == selectedOn.GetComponent<EquipItem>().info.id)
                {
                    onLife.text = ((((float)tempProperty["hp"]) * 100f)*equip.lv).ToString() + "%";
                    onAttack.text = ((((float)tempProperty["atk"]) * 100f)*equip.lv).ToString() + "%";
                }
            }
            // If the strengthen panel is open, it is retargeted to the newly tapped item.
            if (strong.activeInHierarchy)
            {
                strong.GetComponent<EquipStrong>().InitUI(selectedOn.info);
            }
        }
    }

    /// <summary>
    /// Swaps the selected bag item with the worn item of the same position by exchanging id and
    /// uuid between the two views' Equip objects. No view moves in the hierarchy.
    /// </summary>
    public void changeOnEquip()
    {
        mySoundManager.PlaySound("button", false, 1f);
        Equip tmp1 = new Equip();
        Equip tmp2 = new Equip();
        foreach (EquipItem temp in equipList)
        {
            if (temp.info.position == selectedBag.info.position)
            {
                tmp1.id = temp.info.id;
                tmp1.uuid = temp.info.uuid;
                temp.info.uuid = selectedBag.info.uuid;
                temp.info.id = selectedBag.info.id;
                temp.cancelSelected();
                temp.InitItem(temp.info,"equip");
                selectedBag.info.uuid = tmp1.uuid;
                selectedBag.info.id = tmp1.id;
                selectedBag.InitItem(selectedBag.info,"bag");
                // After the swap, tmp1 and tmp2 refer to the views' own Equip objects, and the two
                // loops below match them against the saved lists by uuid.
                tmp1 = selectedBag.info;
                tmp2 = temp.info;
               
                break;
            }
        }
        foreach (Equip tmp in dataMgr.equipList)
        {
            if (tmp2.uuid.Equals(tmp.uuid))
            {
                tmp.uuid = tmp2.uuid;
                tmp.id = tmp2.id;
            }
        }
        foreach (Equip tmp in dataMgr.equipBagList)
        {
            if (tmp1.uuid.Equals(tmp.uuid))
            {
                tmp.uuid = tmp1.uuid;
                tmp.id = tmp1.id;
            }
        }
        // Saves only after both lists are updated, so a swap is stored as one change.
        GameDataManager.instance.Save();
        selectedBag.cancelSelected();
        // The totals are recomputed with false, so the existing slot views are kept.
        setLifeAndAtkSum(false);
        closePanel();
        if (selectedOn != null)
        {
            selectedOn.cancelSelected();
        }
        // Both selections are cleared so that the next tap starts fresh.
        selectedOn = null;
        selectedBag = null;
    }

    public void decompose()
    {
        mySoundManager.PlaySound("button", false, 1f);
        // The table's "decompose" value is the number of stones the item yields.
        int num = (int)tableDataMgr.equips[selectedBag.info.id]["decompose"];
        dataMgr.strongNum += num;
        strongStone.text = dataMgr.strongNum.ToString();
        // Rebuilds the bag list without the selected uuid; this local list hides the field of the
        // same name.
        List<Equip> equipList = new List<Equip>();
        foreach (Equip tmp in dataMgr.equipBagList)
        {
            if (!tmp.uuid.Equals(selectedBag.info.uuid))
            {
                equipList.Add(tmp);
            }
        }
        dataMgr.equipBagList = equipList;
        GameDataManager.instance.Save();
        Destroy(selectedBag.gameObject);
        closePanel();
        // The stone count changed, so the worn items' red markers and the shared red-dot event are
        // refreshed.
        initEquipStrongEnable();
        EventCenter.Broadcast(EventType.equipRed);
    }

    public void closePanel()
    {
        mySoundManager.PlaySound("close", false, 1f);
        zhezhao.gameObject.SetActive(false);
        onInfo.SetActive(false);
        bagInfo.SetActive(false);
    }

    /// <summary>
    /// Runs on strongEquip and redraws selectedOn from its info, which relies on switchQianghua
    /// having set a selection.
    /// </summary>
    public void strongEquipSuccess()
    {
        selectedOn.InitItem(selectedOn.info, "equip");
        strongStone.text = dataMgr.strongNum.ToString();
        setLifeAndAtkSum(false);
        initEquipStrongEnable();
        EventCenter.Broadcast(EventType.equipRed);
    }

    /// <summary>
    /// Sums hp and atk times lv over worn items. For example, hp 0.05 at lv 2 plus hp 0.1 at lv 1
    /// gives 0.2, shown as "20%".
    /// </summary>
    public void setLifeAndAtkSum(bool flag)
    {
        float lifeSum = 0f;
        float atkSum = 0f;
        foreach (Equip tmp in dataMgr.equipList)
        {
            lifeSum += (((float)tableDataMgr.equips[tmp.id]["hp"])*tmp.lv);
            atkSum += (((float)tableDataMgr.equips[tmp.id]["atk"]) * tmp.lv);
            if (flag)
            {
                GameObject tempItem = positionToObj(tmp.position);//找到对应装备的位置
                // The slot's placeholder Image is removed before the item view is placed in it.
                if (tempItem.GetComponent<Image>())
                {
                    Destroy(tempItem.GetComponent<Image>());
                }
                GameObject tempObj = Instantiate(item.gameObject, tempItem.transform);
                tempObj.GetComponent<EquipItem>().InitItem(tmp,"equip");
                equipList.Add(tempObj.GetComponent<EquipItem>());
            }
        }
        // Rounds to whole percent, unlike the popup texts, which are shown unrounded.
        life.text = Mathf.Round((lifeSum * 100f)).ToString() + "%";
        attack.text = Mathf.Round((atkSum * 100f)).ToString() + "%";
    }

    /// <summary>
    /// Broadcasts teamToFight and then hides this screen.
    /// </summary>
    private void goToFight()
    {
        mySoundManager.PlaySound("button", false, 1f);
        EventCenter.Broadcast(EventType.teamToFight);
        this.gameObject.SetActive(false);
    }

    private void initEquipStrongEnable()
    {
        // Returns early when no worn views exist yet.
        if (equipList.Count <= 0) return;
        foreach (EquipItem tmp in equipList)
        {
            tmp.setEquipStrongRed();
        }
    }
    
}
