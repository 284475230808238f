/*
 * Controls one equipment tile whose look depends on the flag passed to InitItem. "bag" shows the
 * name and new mark and then stores the item as seen, "equip" shows the level and the upgrade
 * badge, and any other flag opens the hp and attack panel, with "strongHigh" previewing the next
 * level and its gains. Clicking selects the tile and broadcasts pointEquip with the tile itself.
 * Every InitItem ends by broadcasting equipRed so the top bar badges recompute.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utilities;
using UnityEngine.UI;
using DG.Tweening;

public class EquipItem : MonoBehaviour
{
    DataMgr dataMgr;
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    /// <summary>
    /// Holds the last flag passed to InitItem.
    /// </summary>
    public string sign;
    string equipLocaltion;
    public Equip info;

    Image qualityImage;
    Button itemButton;
    Image selected;
    Image itemImage;
    Text text;
    GameObject lvUp;

    GameObject message;
    Text life;
    GameObject lifeUp;
    Text lifeUpText;

    Text attack;
    GameObject atkUp;
    Text atkUpText;

    Text Skill;
    GameObject success;

    GameObject redEquip;
    GameObject newEquip;

    private void Awake()
    {
        dataMgr = DataMgr.instance;
        tableDataMgr = TableDataMgr.Ins;
        mySoundManager = MySoundManager.Insatnce;
        qualityImage = transform.GetComponent<Image>();
        itemButton = transform.GetComponent<Button>();
        selected = transform.Find("selected").GetComponent<Image>();
        itemImage = transform.Find("Image").GetComponent<Image>();
        text = transform.Find("Text").GetComponent<Text>();
        lvUp = transform.Find("Text/up").gameObject;

        message = transform.Find("message").gameObject;
        life = message.transform.Find("life/Text").GetComponent<Text>();
        lifeUp = message.transform.Find("life/up").gameObject;
        lifeUpText = lifeUp.transform.Find("Text").GetComponent<Text>();
        attack = message.transform.Find("attack/Text").GetComponent<Text>();
        atkUp = message.transform.Find("attack/up").gameObject;
        atkUpText = atkUp.transform.Find("Text").GetComponent<Text>();
        Skill = message.transform.Find("skill").GetComponent<Text>();
        success = transform.Find("success").gameObject;
        redEquip = transform.Find("red").gameObject;
        newEquip = transform.Find("newEquip").gameObject;
        UIUtils.BindBtnListener(itemButton, checkThis);
    }

    public void InitItem(Equip tmp, string flag)
    {
        sign = flag;
        info = tmp;

        gameObject.SetActive(true);
        // tmp.id must be a key of the equips table or the lookup throws KeyNotFoundException.
        Dictionary<string, object> tmpInfo = tableDataMgr.equips[tmp.id];
        string quality = intToString((int)tmpInfo["quality"]);
        qualityImage.sprite = Resources.Load<Sprite>("atlas/equip/quality/" + quality);
        itemImage.sprite = Resources.Load<Sprite>("atlas/equip/" + tmpInfo["img"]);
        itemImage.SetNativeSize();
        // The level caption is the default and is replaced below for bag tiles.
        text.text = string.Format("<color={0}>等级:{1}</color>", tmpInfo["color"], tmp.lv.ToString());
        if (flag == "bag")
        {
            
            text.text = string.Format("<color={0}>{1}</color>", tmpInfo["color"], tmpInfo["name"].ToString());
            // The mark shows for an unseen item on this draw, and setEquipNoNew then stores it as
            // seen.
            newEquip.SetActive(tmp.is_new == 0);
            setEquipNoNew();
        }
        else if (flag == "equip")
        {
            setEquipStrongRed();
        }
        else
        {

            message.SetActive(true);
            // Each bonus is the per-level factor times the level in percent, e.g. an hp factor of
            // 0.5 at level 2 shows 100%.
            life.text = ((float)tmpInfo["hp"] * tmp.lv * 100).ToString() + "%";
            attack.text = ((float)tmpInfo["atk"] * tmp.lv * 100).ToString() + "%";
            if (flag == "strongHigh")
            {
                // The preview redraws caption and bonuses for one level higher, e.g. level 2 with
                // hp 0.5 shows level 3 and 150%.
                text.text = string.Format("<color={0}>等级:{1}</color>", tmpInfo["color"], (tmp.lv + 1).ToString());
                life.text = ((float)tmpInfo["hp"] * (tmp.lv + 1) * 100).ToString() + "%";
                attack.text = ((float)tmpInfo["atk"] * (tmp.lv + 1) * 100).ToString() + "%";

                lvUp.SetActive(true);
                // The up labels show the gain from one level, which is the bare factor in percent.
                lifeUpText.text = ((float)tmpInfo["hp"] * 100).ToString() + "%";
                lifeUp.SetActive(true);
                atkUpText.text = ((float)tmpInfo["atk"] * 100).ToString() + "%";
                atkUp.SetActive(true);
            }
        }
        
        EventCenter.Broadcast(EventType.equipRed);
    }

    /// <summary>
    /// Qualities 1 to 4 give white, green, blue and purple frames; every other value, including 0,
    /// gives orange.
    /// </summary>
    public string intToString(int i)
    {
        string quality = "";
        if (i == 1)
        {
            quality = "img_eqptframe_white";
        }
        else if (i == 2)
        {
            quality = "img_eqptframe_green";
        }
        else if (i == 3)
        {
            quality = "img_eqptframe_blue";
        }
        else if (i == 4)
        {
            quality = "img_eqptframe_purple";
        }
        else
        {
            quality = "img_eqptframe_orange";
        }
        return quality;
    }

    public void checkThis()
    {
        mySoundManager.PlaySound("button", false, 1);
        selected.gameObject.SetActive(true);
        // This tile passes itself as the event payload; cancelSelected and chooseItem switch the
        // same highlight.
        EventCenter.Broadcast(EventType.pointEquip, this);
    }

    public void cancelSelected()
    {
        selected.gameObject.SetActive(false);
    }
    public void chooseItem()
    {
        selected.gameObject.SetActive(true);
    }

    public void strongSuccess()
    {
        // The label starts 150 below the tile centre and rises to 100 over 0.3 seconds, playing
        // the sound as it starts and hiding when done.
        success.transform.localPosition = new Vector3(0, -150, 0);
        success.SetActive(true);
        success.transform.DOLocalMoveY(100f, 0.3f).OnStart(() =>
          {
              mySoundManager.PlaySound("lvup", false, 1);
          }).OnComplete(() => {
              success.SetActive(false);
          });
    }


    public void setEquipNoNew()
    {
        foreach (Equip item in dataMgr.equipBagList)
        {
            // Bag entries are matched by uuid, and the save runs for each match whose info is
            // still marked unseen.
            if (item.uuid.Equals(info.uuid) && info.is_new == 0)
            {
                item.is_new = 1;
                GameDataManager.instance.Save();
            }
        }
    }


    public void setEquipStrongRed()
    {
        Dictionary<int, Dictionary<string, object>>  tmp = tableDataMgr.strongCost;
        // The badge needs both enough stones for the current level's cost and a level below 100,
        // e.g. 30 stones against a cost of 25 at level 10 shows it.
        bool flag = dataMgr.strongNum >= (int)tmp[info.lv]["stone"] && info.lv < 100;
        redEquip.SetActive(flag);
    }

}
