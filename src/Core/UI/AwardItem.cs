/*
 * Fills in one reward tile from a draw result. It shows either a gear icon or a hero card, a count
 * when more than one was won, a coloured rarity plate, and a selection marker. Init must run
 * first: it stores the item, looks up its config row by id range, finds the child widgets, and
 * only then draws the contents. The id ranges pick both the config table and the image folder, so
 * the same ranges are used in Init, UpdInfo and UpdQua.
 */
using Core.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI {
    public class AwardItem : MonoBehaviour {
        private void InitTrans() {
            ItemQua_Img = transform.Find("ImgQua").GetComponent<Image>();
            Item_Img = transform.Find("ImgItem").GetComponent<Image>();
            ItemNum_Txt = transform.Find("TxtItemNum").GetComponent<Text>();
            Select_Go = transform.Find("UI_selected").gameObject;
            Card_Img = transform.Find("ImgCard").GetComponent<Image>();
        }
        public void Init(LotteryItemInfo itemInfo, int index, bool isSelected) {
            m_ItemInfo = itemInfo;
            m_Index = index;
            m_IsSelected = isSelected;
            // The id is turned into text and then parsed, so any id whose text is not an integer
            // throws here.
            int itemId = int.Parse(itemInfo.id.ToString());
            m_ItemId = itemId;
            int typeId = ToolUtils.GetTypeId(itemId);
            // Ids 1 to 9999 are gear and read the equips table. Ids 20001 to 29999 are cards and
            // read the monsters table. Any other id leaves cfg unset.
            if (itemId >= 1 && itemId <= 9999) {
                cfg = TableDataMgr.Ins.equips[typeId];
            } else if (itemId >= 20001 && itemId <= 29999) {
                cfg = TableDataMgr.Ins.monsters[typeId];
            }
            // The child widgets must be found before UpdInfo and UpdSelect touch them.
            InitTrans();
            UpdInfo();
            UpdSelect(false);
        }
        private void UpdInfo() {
            int itemNum = int.Parse(m_ItemInfo.num.ToString());
            ItemNum_Txt.text = itemNum.ToString();
            // The count label is hidden for a single item, so a count of 1 shows only the icon.
            ItemNum_Txt.gameObject.SetActive(itemNum > 1);
            string atlasType = "equip";
            string image = "";
            int itemId = m_ItemId;
            string atlasPath = "";
            int iconType = 1; 

            if (itemId >= 1 && itemId <= 9999) {
                atlasType = "equip";
                image = cfg["img"].ToString();
                iconType = 1;
            } else if (itemId >= 20001 && itemId <= 29999) {
                atlasType = "reward";
                // Card art is named after the full id. For example, id 20005 loads
                // atlas/reward/reward_20005.
                image = string.Format("{0}_{1}","reward", itemId);
                iconType = 2;
            }

            atlasPath = string.Format("atlas/{0}/{1}", atlasType, image);
            // Only one of the two icon images is visible: Item_Img for gear and Card_Img for
            // cards.
            Item_Img.gameObject.SetActive(iconType == 1);
            Card_Img.gameObject.SetActive(iconType == 2);

            Image img = Item_Img;
            if (iconType == 2) {
                img = Card_Img;
            }
            img.sprite = Resources.Load<Sprite>(atlasPath);
            // The image is resized to the sprite's own pixel size, so the layout follows the art.
            img.SetNativeSize();

            UpdQua();
        }
        private void UpdQua() {
            // Cards have no quality column and keep the default of 3, so they always get the blue
            // plate.
            int quality = 3;
            int itemId = m_ItemId;
            if (itemId >= 1 && itemId <= 9999) {
                quality = int.Parse(cfg["quality"].ToString());
            }

            // Quality 5 maps to orange, 4 to purple and 2 to green. Every other value, 3 included,
            // falls back to blue.
            string qualityImage = "img_prize_plate_blue";
            if (quality == 5) {
                qualityImage = "img_prize_plate_orange";
            } else if (quality == 4) {
                qualityImage = "img_prize_plate_purple";
            } else if (quality == 2) {
                qualityImage = "img_prize_plate_green";
            }
            string path = "atlas/lottery/" + qualityImage; 
            ItemQua_Img.sprite = Resources.Load<Sprite>(path);
        }
        public void UpdSelect(bool isSelected) {
            m_IsSelected = isSelected;
            Select_Go.SetActive(isSelected);
        }
        private int m_Index;
        private LotteryItemInfo m_ItemInfo;
        private Dictionary<string, object> cfg;
        private Image ItemQua_Img;
        private Image Item_Img;
        private Image Card_Img;
        private Text ItemNum_Txt;
        private GameObject Select_Go;
        private int m_ItemId;
        private bool m_IsSelected;
    }
}
