/*
 * Runs the shop screen: a rewarded-ad button whose diamond payout grows with every claim and is
 * capped per day, plus fixed slots of equipment and card ShopItems filled from the shop table.
 * Slot objects and child references are found in Awake, so the public slot counts must be set
 * before then. While enabled, the screen listens for day change, currency change and item events,
 * and refreshes the slots and the reward popup. OnDisable drops those listeners and any pending ad
 * popup.
 */
using System.Collections.Generic;
using Core.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace Core.UI
{
    public class ShopUI : MonoBehaviour
    {
        Vector3 m_ContentPosition;
        Text GetDiamond_Text;
        Text AdLeftCount_Text;
        Text GetTip_Text;
        Button GetDiamond_Btn;
        Button Mask_Btn;
        GameObject Reward_Go;
        GameObject RewardItem_Go;
        RectTransform ScrollContent_Rect;
        RectTransform Card_Rect;
        RectTransform CardContent_Rect;
        /// <summary>
        /// These values set the daily cap and the growth of the ad reward. With the defaults, the
        /// payout is 100 plus 20 for every claim ever made, with at most 20 claims a day.
        /// </summary>
        public int dailyMaxAdGetDiamondCount = 20;
        public int adGetDiamondCountInitVal = 100;
        public int adGetDiamondCountAddVal = 20;
        /// <summary>
        /// Numbers of equipment and card slot objects, looked up as GoItem1 to GoItemN in
        /// InitTrans.
        /// </summary>
        public int equipCostNum = 2;
        public int cardCostNum = 3;
        /// <summary>
        /// Card rows the content was last sized for. Because it starts at 0, a first refresh with
        /// no visible cards leaves the sizes as they were set up in the scene.
        /// </summary>
        int m_ShowCardRow = 0;
        Dictionary<int, Dictionary<string, object>> tmpCardDic = new Dictionary<int, Dictionary<string, object>>();
        List<GameObject> equipGos = new List<GameObject>();
        List<GameObject> cardGos = new List<GameObject>();
        /// <summary>
        /// Diamonds from the last closed ad, waiting to be shown in the popup; 0 means nothing is
        /// pending.
        /// </summary>
        int m_GetDiamondNum = 0;
        void Awake()
        {
            InitTrans();
            UIUtils.BindBtnListenerWithInterval(GetDiamond_Btn, 0.2f, OnGetDiamond);
            UIUtils.BindBtnListenerWithInterval(Mask_Btn, 0.2f, OnClickMask);
            // Starting position of the scroll content, restored by ResetScroll each time the
            // screen opens.
            m_ContentPosition = new Vector3(ScrollContent_Rect.localPosition.x, ScrollContent_Rect.localPosition.y, ScrollContent_Rect.localPosition.z);
        }

        void OnEnable()
        {
            AddEvt();
            InitShow();
        }
        void OnDisable()
        {
            ClearCache();
        }

        /// <summary>
        /// When focus comes back, shows the popup for a pending ad reward as item type 10001, then
        /// clears the amount so the popup appears only once.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && m_GetDiamondNum > 0)
            {
                UpdReward(10001, m_GetDiamondNum);
                m_GetDiamondNum = 0;
            }
        }

        void OnClickMask()
        {
            MySoundManager.Insatnce.PlaySound("close", false, 1);
            ShowMask(false);
            ShowReward(false);
        }

        void OnGetDiamond()
        {
            MySoundManager.Insatnce.PlaySound("button", false, 1);
            // Subscribes once before the ad is shown, also when an earlier tap found no ad loaded.
            // OnAdClose removes itself again, so one subscription pays out for one closed ad.
            GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
            GameAd.GameAdManager.instance.onAdClose += OnAdClose;
            GameAd.GameAdManager.instance.ShowRewardAd();
        }

        int GetAdDiamond()
        {
            // After three earlier claims this returns 100 + 3 × 20 = 160.
            return adGetDiamondCountInitVal + DataMgr.instance.adGetDiamondCountTotal * adGetDiamondCountAddVal;
        }

        int GetLeftAdCount()
        {
            return dailyMaxAdGetDiamondCount - DataMgr.instance.adGetDiamondCountToday;
        }

        bool CanGetDiamond()
        {
            return GetLeftAdCount() > 0;
        }

        void ClearCache()
        {
            // Leaving the screen removes the ad callback and the event listeners and discards a
            // pending popup amount. The diamonds themselves were already granted in OnAdClose.
            GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
            RmvEvt();
            m_GetDiamondNum = 0;
        }

        void OnAdClose()
        {
            GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
            int diamond = GetAdDiamond();
            // The payout is computed before the counters grow, so the claim pays the amount the
            // button showed.
            DataMgr.instance.diamond += diamond;

            DataMgr.instance.adGetDiamondCountToday += 1;
            DataMgr.instance.adGetDiamondCountTotal += 1;
            GameDataManager.instance.Save();

            EventCenter.Broadcast(EventType.coinAndDiamoned);
            
            m_GetDiamondNum = diamond;
            UpdDiamond();
        }

        /// <summary>
        /// On a day change every section is refreshed; the ad button depends on DataMgr's daily
        /// counter.
        /// </summary>
        void OnDayPassEnd()
        {
            UpdDiamond();
            UpdEquip();
            UpdCard();
        }

        void OnDiamondChg()
        {
            UpdCard();
        }

        void InitShow()
        {
            UpdDiamond();
            UpdEquip();
            UpdCard();
            ShowMask(false);
            ShowReward(false);
            ResetScroll();
        }

        void AddEvt()
        {
            EventCenter.AddListener(EventType.dayPassEnd, OnDayPassEnd);
            EventCenter.AddListener(EventType.coinAndDiamoned, OnDiamondChg);
            EventCenter.AddListener<int, int>(EventType.getItem, UpdReward);
        }

        void RmvEvt()
        {
            EventCenter.RemoveListener(EventType.dayPassEnd, OnDayPassEnd);
            EventCenter.RemoveListener(EventType.coinAndDiamoned, OnDiamondChg);
            EventCenter.RemoveListener<int, int>(EventType.getItem, UpdReward);
        }


        void UpdDiamond()
        {
            GetDiamond_Btn.interactable = CanGetDiamond();
            GetDiamond_Text.text = $"X{GetAdDiamond()}";
            AdLeftCount_Text.text = $"今日剩余{GetLeftAdCount()}次";
            GetTip_Text.text = $"每次领取后永久提升下次领取钻石数量{adGetDiamondCountAddVal}";
        }

        void UpdEquip()
        {
            // Each equipment slot takes the shop id at its own index in the sell type 1 list, so
            // that list has to hold at least as many ids as there are slots.
            Dictionary<int, List<int>> allshopItems = TableDataMgr.Ins.shopItemType2Items;
            int sellType = 1;//“Equip”;
            List<int> curShopIDs = allshopItems[sellType];
            int curEquipIndex = 0;
            int curShopID = 0;
            for(;curEquipIndex < equipGos.Count; curEquipIndex++)
            {
                ShopItem item = equipGos[curEquipIndex].GetComponent<ShopItem>();
                curShopID = curShopIDs[curEquipIndex];
                item.Init(curShopID);
            }
        }

        void UpdCard()
        {
            Dictionary<int, List<int>> allshopItems = TableDataMgr.Ins.shopItemType2Items;
            int sellType = 2;//"Card";
            List<int> curShopIDs = allshopItems[sellType];
            int showCardCount = 0;
            int curCardIndex = 0;
            int curShopID = 0;
            for (; curCardIndex < cardGos.Count; curCardIndex++)
            {
                ShopItem item = cardGos[curCardIndex].GetComponent<ShopItem>();
                curShopID = curShopIDs[curCardIndex];
                item.Init(curShopID);
                // activeSelf is read after Init, because ShopItem.UpdInfo hides a card slot whose
                // card is already owned. Only visible slots count toward the layout.
                if (cardGos[curCardIndex].activeSelf)
                {
                    showCardCount++;
                }
            }

            AdjustContentHeight(showCardCount);
        }

        void ShowMask(bool isShow)
        {
            Mask_Btn.gameObject.SetActive(isShow);
        }

        void ShowReward(bool isShow)
        {
            Reward_Go.SetActive(isShow);
        }

        void UpdReward(int itemType, int num)
        {
            ShowMask(true);
            ShowReward(true);
            RewardItem item = RewardItem_Go.GetComponent<RewardItem>();
            RewardInfo info = new RewardInfo();
            info.Parse(itemType, num);
            item.InitRewardItem(info);
            // One popup object is reused for every reward; it starts at zero scale and grows to
            // full size over 0.25 s.
            RewardItem_Go.transform.localScale = Vector3.zero;
            RewardItem_Go.transform.DOScale(Vector3.one, 0.25f);
        }

        void ResetScroll()
        {
            if (ScrollContent_Rect.localPosition.x != m_ContentPosition.x || ScrollContent_Rect.localPosition.y != m_ContentPosition.y || ScrollContent_Rect.localPosition.z != m_ContentPosition.z)
            {
                ScrollContent_Rect.localPosition = m_ContentPosition;
            }
        }

        void AdjustContentHeight(int showCardNum)
        {
            // Cards sit two per row, each row 515 high with 40 between rows. Three visible cards
            // give 2 rows: 1070 for the card content, 1150 for the card block, and 1800 + 1070 =
            // 2870 for the scroll content.
            int row = Mathf.CeilToInt(showCardNum / 2.0f);
            // Sizes change only when the row count changes, so refreshes with the same number of
            // rows leave the layout alone.
            if (row != m_ShowCardRow)
            {
                float cardContentHeight = 515 * row + 40 * Mathf.Max(row - 1, 0);
                CardContent_Rect.sizeDelta = new Vector2(CardContent_Rect.rect.width, cardContentHeight);
                Card_Rect.sizeDelta = new Vector2(Card_Rect.rect.width, cardContentHeight + 80);
                ScrollContent_Rect.sizeDelta = new Vector2(ScrollContent_Rect.rect.width, 1800 + cardContentHeight);
                m_ShowCardRow = row;
            }
        }
        public void InitTrans()
        {
            GetDiamond_Text = transform.Find("scroll/content/GoDiamond/GoContent/ImgBox/TxtGet").GetComponent<Text>();
            AdLeftCount_Text = transform.Find("scroll/content/GoDiamond/GoContent/GoBtn/TxtLeftCount").GetComponent<Text>();
            GetTip_Text = transform.Find("scroll/content/GoDiamond/GoContent/GoBtn/TxtGetTip").GetComponent<Text>();
            GetDiamond_Btn = transform.Find("scroll/content/GoDiamond/GoContent/GoBtn/BtnGet").GetComponent<Button>();
            Mask_Btn = transform.Find("ImgMask").GetComponent<Button>();
            Reward_Go = transform.Find("GoReward").gameObject;
            RewardItem_Go = transform.Find("GoReward/rewardBg").gameObject;
            ScrollContent_Rect = transform.Find("scroll/content").GetComponent<RectTransform>();
            Card_Rect = transform.Find("scroll/content/GoCard").GetComponent<RectTransform>();
            CardContent_Rect = transform.Find("scroll/content/GoCard/GoContent").GetComponent<RectTransform>();
            for (int i = 1; i <= equipCostNum; i++)
            {
                equipGos.Add(transform.Find($"scroll/content/GoEquip/GoContent/GoItem{i}").gameObject);
            }
            for (int i = 1; i <= cardCostNum; i++)
            {
                cardGos.Add(transform.Find($"scroll/content/GoCard/GoContent/GoItem{i}").gameObject);
            }
        }
    }
}
