/*
 * Shows one reward slot. Awake caches the icon, frame and count widgets, and InitRewardItem picks
 * the icon and an optional quality frame from the item's id range. Ids 10000–20000 and 20001–29999
 * use reward icons with no frame. Ids 1–9999 are equipment looked up in TableDataMgr.equips, and
 * the item's quality chooses the frame sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour
{
    private TableDataMgr tableDataMgr;

    private Image background;
    private Image ItemSpr;
    private Text count;

    public RewardInfo info;

    private void Awake()
    {
        tableDataMgr = TableDataMgr.Ins;
        background = transform.Find("ImgBg").GetComponent<Image>();
        ItemSpr = transform.Find("Image").GetComponent<Image>();
        count = transform.Find("Text").GetComponent<Text>();
    }

    /// <summary>
    /// Id 0, negative ids and ids from 30000 up match no branch: the icon keeps its previous sprite
    /// and the frame is hidden.
    /// </summary>
    public void InitRewardItem(RewardInfo data)
    {
        info = data;
        count.text = "X"+info.num;
        bool flag = false;//背景颜色标记
        string bgPath = "";//装备背景资源路径
        if (info.id >= 10000 && info.id <= 20000)//金币钻石
        {
            // The two reward ranges differ only in the file name: "reward" is followed directly by
            // the id here, and by an underscore and the id in the next branch.
            ItemSpr.sprite = Resources.Load<Sprite>("atlas/reward/reward" + info.id);
            ItemSpr.SetNativeSize();
        }
        else if (info.id >= 20001 && info.id <= 29999)//棋子提升，技能提升
        {
            ItemSpr.sprite = Resources.Load<Sprite>("atlas/reward/reward_" + info.id);
            ItemSpr.SetNativeSize();
        }
        else if(info.id >= 1 && info.id <= 9999)//装备
        {
            string str = (string)tableDataMgr.equips[info.id]["img"];
            ItemSpr.sprite = Resources.Load<Sprite>("atlas/equip/"+ str);
            ItemSpr.SetNativeSize();
            // Example: quality 3 gives the path atlas/equip/quality/img_eqptframe_blue.
            string quality = intToString((int)tableDataMgr.equips[info.id]["quality"]);
            bgPath = string.Format("atlas/equip/quality/{0}", quality);
            flag = true;
        }
        background.gameObject.SetActive(flag);
        if (flag)
        {
            background.sprite = Resources.Load<Sprite>(bgPath);
        }
    }
    /// <summary>
    /// Qualities 1 to 4 map to named frames; any other value, such as 0 or 6, falls through to
    /// orange.
    /// </summary>
    public string intToString(int i)
    {
        string str = "";
        switch (i)
        {
            case 1:
                str = "img_eqptframe_white";
                break;
            case 2:
                str = "img_eqptframe_green";
                break;
            case 3:
                str = "img_eqptframe_blue";
                break;
            case 4:
                str = "img_eqptframe_purple";
                break;
            default:
                str = "img_eqptframe_orange";
                break;
        }
        return str;
    }
}

public class RewardInfo
{
    public int id;//物品id
    public int num;//物品数量

    /// <summary>
    /// Values pass through ToString and int.Parse, so both numbers and numeric strings work; a
    /// missing key or a non-numeric value throws.
    /// </summary>
    public void Parse(Dictionary<string, object> obj)
    {
        id = int.Parse(obj["id"].ToString());
        num = int.Parse(obj["num"].ToString());
    }

    public void Parse(int itemId, int itemNum)
    {
        id = itemId;
        num = itemNum;
    }
}
