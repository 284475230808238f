/*
 * Runs the upgrade panel for one equipped item. InitUI fills two EquipItem tiles with the current
 * and next-level stats, shows the stone cost for the current level, and shows strongEnable when
 * stones fall short. Pressing the button while strongEnable is hidden spends the stones, raises
 * the matching equipped item's level by one, saves, redraws with the new level and broadcasts
 * strongEquip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;


public class EquipStrong : MonoBehaviour {
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;

    GameObject Item;
    GameObject ItemHigh;
    Button strongBtn;
    GameObject strongEnable;
    Text strongCost;

    Equip info;
    private void Awake()
    {
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;
        mySoundManager = MySoundManager.Insatnce;


        Item = transform.Find("Item").gameObject;
        ItemHigh = transform.Find("ItemHigh").gameObject;

        strongBtn = transform.Find("strongBtn").GetComponent<Button>();
        strongEnable = strongBtn.transform.Find("strongEnable").gameObject;
        strongCost = transform.Find("strongBtn/Text").GetComponent<Text>();


        UIUtils.BindBtnListener(strongBtn, strongEquip);
    }

    public void InitUI(Equip tmp)
    {
        // A null item leaves the panel and info as they were.
        if(tmp == null)
        {
            return;
        }
        Dictionary<string, object> strong = tableDataMgr.strongCost[tmp.lv];
        info = tmp;
        strongCost.text = strong["stone"].ToString();
        Item.GetComponent<EquipItem>().InitItem(info,"strong");
        ItemHigh.GetComponent<EquipItem>().InitItem(info, "strongHigh");
        // Level 100 is the cap, as on the worn piece's red badge; the lock also shows there.
        if(dataMgr.strongNum < (int)strong["stone"] || tmp.lv >= 100)
        {
            strongEnable.SetActive(true);
        }
        else
        {
            strongEnable.SetActive(false);
        }
    }
    public void strongEquip()
    {
        // info must have been set by an earlier InitUI, or reading info.lv throws
        // NullReferenceException.
        Dictionary<string, object> strongItem = tableDataMgr.strongCost[info.lv];
        // strongEnable is the lock for a shortage or the level cap, so its visibility alone
        // decides whether the upgrade goes ahead.
        if (strongEnable.activeInHierarchy)
        {
            return;
        }
        mySoundManager.PlaySound("button", false, 1);

        ItemHigh.GetComponent<EquipItem>().strongSuccess();
        dataMgr.strongNum -= (int)strongItem["stone"];
        // If no equipped item shares info's uuid, this blank Equip is what the panel redraws with.
        Equip tmpInfo = new Equip();
        foreach (Equip item in dataMgr.equipList)
        {
            if(item.uuid.Equals(info.uuid))
            {
                item.lv++;
                tmpInfo = item;
            }
        }
        GameDataManager.instance.Save();
        // The redraw uses the raised level, so cost and preview move on, e.g. upgrading from level
        // 4 shows the level 5 cost.
        InitUI(tmpInfo);
        EventCenter.Broadcast(EventType.strongEquip);
    }

}
