/*
 * Drives one shop slot from its row in the shop table, choosing its art, title, price and discount
 * badge for the current purchase count. On click it either buys a monster card directly or hands
 * the lottery off through an event. Init must run before anything else. For card slots (sell_type
 * 2) the card is rolled once and stored through DataMgr, so the display and the purchase use the
 * same card. The slot hides itself once that card's type is owned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Utilities;
namespace Core.UI
{
    public class ShopItem : MonoBehaviour
    {
        int m_ShopId;
        Dictionary<string, object> m_Cfg;
        Image Bg_Img;
        Image Box_Img;
        Image Card_Img;
        Image CostItem_Img;
        Text TitleTip_Text;
        Text Discount_Text;
        Text CostNum_Text;
        Text Title_Text;
        GameObject Discount_Go;
        Button Get_Btn;

        void InitTrans()
        {
            Bg_Img = transform.Find("ImgBg").GetComponent<Image>();
            Box_Img = transform.Find("ImgBox").GetComponent<Image>();
            Card_Img = transform.Find("ImgCard").GetComponent<Image>();
            CostItem_Img = transform.Find("BtnGet/ImgItem").GetComponent<Image>();
            TitleTip_Text = transform.Find("ImgBox/TxtTip").GetComponent<Text>();
            Discount_Text = transform.Find("ImgDiscount/TxtDiscount").GetComponent<Text>();
            CostNum_Text = transform.Find("BtnGet/TxtTip").GetComponent<Text>();
            Title_Text = transform.Find("TxtTitle").GetComponent<Text>();
            Discount_Go = transform.Find("ImgDiscount").gameObject;
            Get_Btn = transform.Find("BtnGet").GetComponent<Button>();
        }

        public void Init(int shopId)
        {
            m_ShopId = shopId;
            Dictionary<int, Dictionary<string, object>> data = TableDataMgr.Ins.shop;
            m_Cfg = data[shopId];
            InitTrans();
            UIUtils.BindBtnListenerWithInterval(Get_Btn, 0.2f, OnClick);
            UpdInfo();
        }

        /// <summary>
        /// The three price helpers pass the config's "price" string array to ToolUtils. Cost type
        /// and amount depend on how many times this slot was bought, and the maximum is the base
        /// for the discount.
        /// </summary>
        int GetShopItemCostType(Dictionary<string, object> cfg, int count)
        {
            return ToolUtils.GetCostTypeId((string[])cfg["price"], count);
        }

        int GetShopItemCostNum(Dictionary<string, object> cfg, int count)
        {
            return ToolUtils.GetCostNum((string[])cfg["price"], count);
        }

        int GetShopItemMaxCostNum(Dictionary<string, object> cfg)
        {
            return ToolUtils.GetMaxCostNum((string[])cfg["price"]);
        }

        /// <summary>
        /// Returns a random entry of the array, parsed as an int. Random.Range with int bounds
        /// excludes the upper bound, so every index from 0 to Length-1 can come up. A one-entry
        /// array returns that entry without rolling.
        /// </summary>
        int GetRandomLuck(string[]awards)
        {
            int index = 0;
            if (awards.Length > 1) index = Random.Range(0, awards.Length);
            return int.Parse(awards[index]);
        }

        /// <summary>
        /// Returns the card already stored for this shop id. Otherwise, and only for sell_type 2,
        /// it rolls a luck id from "prize", takes one weighted item from that luck table, stores it
        /// and saves, so later calls return the same card. Any other sell type with nothing stored
        /// gets null.
        /// </summary>
        ShopItemOpenInfo GetCardItem(Dictionary<string, object> cfg)
        {
            ShopItemOpenInfo rtnInfo = null;
            //检查是否已经有抽到过卡牌了
            int id = int.Parse(cfg["id"].ToString());
            ShopItemOpenInfo existInfo = DataMgr.instance.GetOpenInfo(id);
            if (existInfo != null)
            {
                rtnInfo = existInfo;
            }
            else if(int.Parse(cfg["sell_type"].ToString()) == 2)
            {
                int arwardId = GetRandomLuck((string[])(cfg["prize"]));
                List<object> itemInfos = ToolUtils.GetItemsByWeight((List<object>)TableDataMgr.Ins.lucks[arwardId]["items"], 1);
                rtnInfo = new ShopItemOpenInfo(id, (Dictionary<string, object>)itemInfos[0]);
                DataMgr.instance.shopItemOpenInfos.Add(rtnInfo);
                GameDataManager.instance.Save();
            }
            return rtnInfo;
        }

        /// <summary>
        /// Discount in tenths of the maximum price, rounded down: with a maximum of 100, a cost of
        /// 60 gives 6, a cost of 100 gives 10 (no discount), and a cost of 5 gives 0.
        /// </summary>
        int GetDiscount(Dictionary<string, object> cfg, int count)
        {
            int maxCoinNum = GetShopItemMaxCostNum(cfg);
            return Mathf.FloorToInt(GetShopItemCostNum(cfg, count) * 10f / maxCoinNum);
        }

        /// <summary>
        /// A discount of 0 gets a fixed label, 1 to 9 get the ToolUtils.NumToChNum form of the
        /// digit plus a suffix, and 10 or more gets an empty string.
        /// </summary>
        string GetDiscountDes(Dictionary<string, object> cfg, int count)
        {
            int discount = GetDiscount(cfg, count);
            string discountStr = "";
            if(discount < 1)
            {
                discountStr = "骨折!";
            }else if (discount < 10)
            {
                string discountChNum = ToolUtils.NumToChNum(discount);
                discountStr = $"{discountChNum}折!";
            }
            return discountStr;
        }

        void toLottery(int shopId, int normal, int extra)
        {
            EventCenter.Broadcast(EventType.shopToLottery, shopId, normal, extra); 
        }
        void OnClick()
        {
            MySoundManager.Insatnce.PlaySound("button", false, 1);
            int shopId = m_ShopId;
            Dictionary<string, object> cfg = m_Cfg;
            int normal = GetRandomLuck((string[])(cfg["cell"]));
            int extra = GetRandomLuck((string[])(cfg["prize"]));
            //检查抽奖次数
            LotteryCountInfo countInfo = DataMgr.instance.GetCountInfo(shopId);
            //获取消费信息
            int costNum = GetShopItemCostNum(cfg, countInfo.count);
            // Cost type and amount use the purchase count as it stands before this purchase.
            int costType = GetShopItemCostType(cfg, countInfo.count);
            //购买结算
            if (int.Parse(cfg["sell_type"].ToString()) == 2)
            {
                RewardInfo info = new RewardInfo();
                // UpdInfo has already rolled and stored this card when the slot was shown, so the
                // player receives the card the slot displayed.
                ShopItemOpenInfo card = GetCardItem(cfg);
                int cardId = card.info.id;
                int cardNum = card.info.num;
                info.Parse(cardId, cardNum);
                DataMgr.instance.GetGroupReward(info);
                //扣钱
                info.Parse(costType, -costNum);
                DataMgr.instance.GetGroupReward(info);
                //数据存档，货币刷新
                GameDataManager.instance.Save();
                // coinAndDiamoned makes ShopUI re-initialise its card slots, and getItem makes it
                // show the reward popup for the card.
                EventCenter.Broadcast(EventType.coinAndDiamoned);
                EventCenter.Broadcast(EventType.getItem, cardId, cardNum);
            }
            else
            {
                toLottery(shopId, normal, extra);
            }
        }
        void UpdInfo()
        {
            //检查是否已经有抽到过卡牌了
            bool isUnique = false;
            Dictionary<string, object> cfg = m_Cfg;
            ShopItemOpenInfo existInfo = GetCardItem(cfg);
            if (existInfo != null)
            {
                // The slot hides when the player already owns a card whose ToolUtils.GetTypeId
                // matches the stored card's id.
                int cardId = ToolUtils.GetTypeId(existInfo.info.id);
                isUnique = DataMgr.instance.GetCard(cardId) != null;
            }
            gameObject.SetActive(!isUnique);
            if (!isUnique)
            {
                //检查抽奖次数
                LotteryCountInfo countInfo = DataMgr.instance.GetCountInfo(m_ShopId);
                //获取消费信息
                int costNum = GetShopItemCostNum(cfg, countInfo.count);
                int costType = GetShopItemCostType(cfg, countInfo.count);
                CostNum_Text.text = ToolUtils.FormatNum(costNum);
                //更新文本
                int sellType = int.Parse(cfg["sell_type"].ToString());
                string img = "";
                string imgType = cfg["img"].ToString();
                Title_Text.text = cfg["name"].ToString();
                string costIconPath = $"atlas/item/icon{costType}";
                Image curIconImg = null;
                int useAssetType = 1;
                // Sell type 1 shows a box picture with a description, and any other type shows a
                // monster card picture. Only the image object that matches stays active.
                if (sellType == 1)
                {
                    img = $"atlas/shop/{imgType}";
                    curIconImg = Box_Img;
                    TitleTip_Text.text = cfg["des"].ToString();
                    useAssetType = 1;
                }
                else
                {
                    img = $"atlas/monsterCard/{imgType}";
                    curIconImg = Card_Img;
                    useAssetType = 2;
                }
                Box_Img.gameObject.SetActive(useAssetType == 1);
                Card_Img.gameObject.SetActive(useAssetType == 2);
                curIconImg.sprite = Resources.Load<Sprite>(img);
                curIconImg.SetNativeSize();
                CostItem_Img.sprite = Resources.Load<Sprite>(costIconPath);
                CostItem_Img.SetNativeSize();

                //extra ui
                string bg_img = $"atlas/shop/{cfg["bg_img"].ToString()}";
                Bg_Img.sprite = Resources.Load<Sprite>(bg_img);
                // Only card slots are gated by DataMgr.instance.IsNeed on the current cost; other
                // slots stay clickable.
                Get_Btn.interactable = sellType != 2 || DataMgr.instance.IsNeed(costType, costNum);
                // Any integer price below the maximum floors to 9 or less, so the badge shows
                // whenever the price is reduced at all.
                var isDiscountActive = GetDiscount(cfg, countInfo.count) < 10;
                Discount_Go.SetActive(isDiscountActive);
                if (isDiscountActive)
                {
                    Discount_Text.text = GetDiscountDes(cfg, countInfo.count);
                }
            }
        }

    }

}
