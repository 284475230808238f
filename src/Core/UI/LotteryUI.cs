/*
 * Runs a paid draw on a 4×4 grid. A draw picks several random cells and plays a cursor animation
 * that settles on them. Completed rows, columns and diagonals then unlock matching bonus items.
 * InitShow loads the shop's saved draw, builds the grid and bonus items from pooled templates, and
 * restores the state. The lottery button then moves the state from Beg to Lottery, an ad close
 * moves it to AdLottery, an ad pick to AdSelected, and collecting to End. After each step the item
 * lists and selected indices are written to the shop's saved lottery info and saved, so a reopened
 * panel resumes where it stopped. Update ticks every timer: the animation ticker, the delayed
 * highlight and the delayed line reveal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;

namespace Core.UI
{
    /// <summary>
    /// Holds the draw for one shop at a time. InitShow must run after Awake and before any button
    /// handler, since the handlers rely on m_LotteryItemInfos, m_SelectedIndexs, m_ShopId and the
    /// pooled cell objects it sets up.
    /// </summary>
    public class LotteryUI : MonoBehaviour
    {
        /// <summary>
        /// The order of these values matters: UpdLotteryBtn compares states with &gt;=, so Lottery,
        /// AdLottery, AdSelected and End must stay after Beg in this order.
        /// </summary>
        public enum LotteryState
        {
            /// <summary>
            /// No draw has been made for the current grid yet; the lottery button spends diamonds.
            /// </summary>
            Beg,
            /// <summary>
            /// The paid draw is made, whether still animating or finished; the lottery button shows
            /// its ad face and starts a rewarded ad.
            /// </summary>
            Lottery,
            /// <summary>
            /// An ad has closed and the unselected cells are overlaid with highlighted copies for
            /// the extra pick.
            /// </summary>
            AdLottery,
            /// <summary>
            /// At least one ad pick has been made; InitShow restores this state when more than
            /// lotteryNormalCount indices are saved.
            /// </summary>
            AdSelected,
            /// <summary>
            /// Rewards are collected; only refresh, which rebuilds the grid, leaves this state.
            /// </summary>
            End
        }

        //奖池行数列数
        private int m_NormalRowNum = 4;
        /// <summary>
        /// Cell index i sits at row i / 4 and column i % 4, so indices run 0..15 row by row. Bonus
        /// items are indexed 0..3 for columns, 4 for the diagonal through cell 0, 5 for the
        /// diagonal through cell 3, and 6..9 for rows 0..3, which fills the 10 bonus slots.
        /// </summary>
        private int m_NormalColumnNum = 4;

        //额外抽奖总数，行没有一行一列，两条对角线
        private int m_ExtraTotalNum = 10;

        //一次抽奖的道具个数
        public int lotteryNormalCount = 6;
        
        //每次抽奖后，看广告，广告是
        public int adNormalCount = 1;

        //最小抽奖间隔
        private float m_MinClickInternal = 0.2f;

        //抽奖得钻石间隔
        public float lotteryMinInternal = 600;

        //普通奖池预制体
        private List<GameObject> m_LotteryItemGos = new List<GameObject>();

        //额外奖池预制体
        private List<GameObject> m_ExtraItemGos = new List<GameObject>();

        //额外奖池的抽选下标
        private List<int> m_ExtraSelectedIndexs = new List<int>();

        //下一个要抽选的下标
        private List<GameObject> m_HighlightLotteryItemGos = new List<GameObject>();

        #region 开奖动画
        /// <summary>
        /// Base tick of the cursor animation; GetAniCheckTime returns it for early rounds and four
        /// times it for later rounds.
        /// </summary>
        public float aniCheckInternal = 0.05f;  //动画的间隔
        /// <summary>
        /// Number of rounds the cursors must move before any of them may stop on its target cell.
        /// </summary>
        public int aniTotalRound = 16;          //动画的总次数
        /// <summary>
        /// Assigned to m_AniLeftTime when a cursor lands on its target.
        /// </summary>
        public float aniItemInternal = 0.3f;    //闪烁的间隔
        /// <summary>
        /// Passed to each landed cell's twinkle, and also used as the delay before lines and bonus
        /// effects are revealed.
        /// </summary>
        public float aniTwinklTime = 1.0f;      //闪烁时间
        /// <summary>
        /// Cells where cursors have already landed; those cursors no longer move, and other cursors
        /// never hop onto these cells.
        /// </summary>
        private List<int> m_AniSelectedIndexs = new List<int>();    //累加动画被选中的
        /// <summary>
        /// Current cell of each cursor; entry i belongs to the target m_SelectedIndexs[i].
        /// </summary>
        private List<int> m_AniIndexs = new List<int>();    //动画即将变成选中的
        /// <summary>
        /// Scratch list that GetNextIndex clears and refills on every hop.
        /// </summary>
        private List<int> m_Tmp = new List<int>();  //临时列表
        #endregion

        #region UI Name Start
        // safe : 安全区域
        //        |-- BtnBack  返回商店按钮

        // GoBg : 框框
        //        |-- BtnRule  规则按钮

        // GoContent : 奖照区域的容器
        //             |-- items : 家放奖照item的地方

        // GoExtraAward1 : Extra 奖照区域1， 对角线的所有道具放这里
        // GoExtraAward2 : Extra 奖照区域2， 每行和每列剩余的放这里

        // GoHighlightItem : 高亮奖照，mark目前可抽选的奖品，如果看了广告，开启一个，其他关闭

        // GoBtns : 按钮容器
        //          |-- BtnRefresh: 刷新按钮
        //          |-- BtnLottery: 抽奖按钮

        // ImgMask : 屏蔽层，所有框框的底层，点击规则按钮开启
        // ImgMaskShow : 屏蔽层的提示

        // GoRule : 规则界面，点击规则按钮显示
        // GoTip : 显示抽奖剩余的次数和时间
        //          |-- TxtTip
        //          |-- TxtCount

        // GoRewards : 抽奖获取到的奖励
        //             |-- RewardItems

        // BtnRefresh
        //      |-- GoRefresh // 刷新的时候的界面
        //      |--GoGet      // 获取奖品的时候的界面

        // BtnLottery
        //      |-- GoLottery // 抽奖的时候的界面

        #endregion
        //返回商店按钮
        private Button Back_Btn;

        //规则按钮
        private Button Rule_Btn;

        //刷新按钮
        private Button Refresh_Btn;

        //抽奖按钮
        private Button Lottery_Btn;

        //屏蔽层按钮
        private Button Mask_Btn;

        //屏蔽层的提示
        private GameObject MaskShow_Go;

        //规则界面
        private GameObject Rule_Go;

        //普通奖品的容器
        private GameObject ItemMount_Go;

        //额外奖品区域
        private GameObject ExtraAward1_Go;
        /// <summary>
        /// Parent for bonus items 5..9; items 0..4 go under ExtraAward1_Go.
        /// </summary>
        private GameObject ExtraAward2_Go;

        //奖品模板
        private GameObject LotteryItem_Go;
        /// <summary>
        /// Template for bonus items; UpdExtraAward parents pooled copies of it into the two bonus
        /// areas.
        /// </summary>
        private GameObject AwardItem_Go;

        //按钮上的界面
        private GameObject RefreshBtn_Go;
        /// <summary>
        /// GoRefresh and GoGet are two faces of the refresh button, and UpdRefreshBtn shows one of
        /// them.
        /// </summary>
        private GameObject GetBtn_Go;
        /// <summary>
        /// GoLottery and GoAd are the two faces of the lottery button, and UpdLotteryBtn shows one
        /// of them.
        /// </summary>
        private GameObject LotteryBtn_Go;
        private GameObject AdBtn_Go;

        //高亮奖品的容器
        private GameObject HighlightItem_Go;

        //提示文字
        private Text LotteryTip_Txt;
        private Text LotteryCount_Txt;

        //奖励界面
        private GameObject RewardsMount_Go;
        /// <summary>
        /// Carries the RewardItems component that ShowRewards fills and animates.
        /// </summary>
        private GameObject Rewards_Go;

        //抽奖花费
        private Text LotteryCostTip_Txt;

        //连线
        private List<GameObject> RowLine_Gos = new List<GameObject>();
        /// <summary>
        /// Row and column lines are indexed by row and by column. Diagonal index 0 is the line
        /// through cell 0 and index 1 is the line through cell 3.
        /// </summary>
        private List<GameObject> ColumnLine_Gos = new List<GameObject>();
        private List<GameObject> DiagonalLine_Gos = new List<GameObject>();

        /// <summary>
        /// InitTrans must run before the bindings, because the button fields are null until it has
        /// found them.
        /// </summary>
        void Awake()
        {
            InitTrans();
            mySoundManager = MySoundManager.Insatnce;
            UIUtils.BindBtnListener(Back_Btn, OnClickBack);
            UIUtils.BindBtnListener(Rule_Btn, OnClickRule);
            UIUtils.BindBtnListener(Refresh_Btn, OnClickRefresh);
            UIUtils.BindBtnListener(Lottery_Btn, OnClickLottery);
            UIUtils.BindBtnListener(Mask_Btn, OnClickMask);
        }

        private void OnEnable()
        {
            StartTimer();
        }

        /// <summary>
        /// Unsubscribing here keeps an ad that closes after the panel is hidden from calling
        /// OnAdClose. ClearCache returns every pooled object first.
        /// </summary>
        private void OnDisable()
        {
            ClearCache();
            GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
        }

        /// <summary>
        /// Returns grid, bonus and overlay objects to the pool and resets the animation and
        /// delayed-highlight flags. The data lists are kept, so InitShow can rebuild the same draw.
        /// Line images are left as they are, and UpdExtraSelectedItem hides them again on the next
        /// rebuild.
        /// </summary>
        private void ClearCache()
        {
            ClearHighlightGos();
            foreach (GameObject go in m_LotteryItemGos)
            {
                go.TryPool();
            }
            m_LotteryItemGos.Clear();
            foreach (GameObject go in m_ExtraItemGos)
            {
                go.TryPool();
            }
            m_ExtraItemGos.Clear();
            m_IsDelayShow = false;
            ClearAniData();
            UpdReward(false);
        }

        //清理下一个高亮选中道具
        private void ClearHighlightGos()
        {
            foreach (GameObject go in m_HighlightLotteryItemGos)
            {
                go.TryPool();
            }
            m_HighlightLotteryItemGos.Clear();
        }

        //清除临时数据
        private void ClearData()
        {
            // Empties the lists in place rather than replacing them. GetLottery then stores these
            // emptied lists as the shop's saved lottery info, which makes the next InitShow draw a
            // new grid.
            m_AdSelectedCount = 0;
            if (m_LotteryItemInfos != null)
            {
                m_LotteryItemInfos.Clear();
            }
            if (m_ExtraItemInfos != null)
            {
                m_ExtraItemInfos.Clear();
            }
            if (m_SelectedIndexs != null)
            {
                m_SelectedIndexs.Clear();
            }
            m_ExtraSelectedIndexs.Clear();
        }

        //广告看的次数
        private int m_AdSelectedCount = 0;

        //普通的道具总数
        private int NormalTotalNum
        {
            get
            {
                // 4 × 4 = 16 cells.
                return m_NormalRowNum * m_NormalColumnNum;
            }
        }

        //上一次点击的时间
        private float m_LstClickTime = 0;
        /// <summary>
        /// The 16 grid items in cell-index order. InitShow takes this list from the shop's saved
        /// lottery info, and UpdNormalAward draws a new one when none applies.
        /// </summary>
        private List<LotteryItemInfo> m_LotteryItemInfos;

        //额外题库的道具列表
        private List<LotteryItemInfo> m_ExtraItemInfos;

        //已抽选的下标表
        private List<int> m_SelectedIndexs;

        //抽奖状态
        private LotteryState m_State = LotteryState.Beg;

        //延时刷新Highlive物件
        private Timer m_DelayTimer;
        /// <summary>
        /// Lets Update tick m_DelayTimer only while a delayed highlight is pending.
        /// </summary>
        private bool m_IsDelayShow = false;

        MySoundManager mySoundManager; //声音管理

        /// <summary>
        /// Set by InitShow and reused by a refresh to rebuild the same shop's grid.
        /// </summary>
        private int m_ShopId;
        private int m_NormalPool;
        private int m_ExtraPool;
        /// <summary>
        /// Diamond price of a draw, read from the shop's price table at the shop's collected-draw
        /// count.
        /// </summary>
        private int m_LotteryCostNum;

        //抽奖次数的剩余时间计时器
        private Timer m_LeftTimer;

        /// <summary>
        /// 是否在播放动画
        /// </summary>
        private bool m_IsPlaying = false;

        /// <summary>
        /// 下一个高亮物件的下标
        /// </summary>
        private int m_AniIndex;

        /// <summary>
        /// 启动动画的timer
        /// </summary>
        private Timer m_AniTimer;

        /// <summary>
        /// 执行动画的轮数
        /// </summary>
        private int m_aniCurRound = 0;

        /// <summary>
        /// 动画时间 = 每次轮回的时间 + 闪烁的时间，t
        /// </summary>
        private float m_AniLeftTime = 0;
        //延时显示额外Award，因为闪烁1s后才开启
        private Timer m_DelayLineTimer;
        /// <summary>
        /// Lets Update tick m_DelayLineTimer only while the line reveal is pending.
        /// </summary>
        private bool m_IsDelayShowLine = false;
        #region 点击规则按键

        public void InitTrans()
        {
            // These paths must match the prefab hierarchy. Transform.Find returns null for a
            // missing child, and the GetComponent or gameObject access that follows then throws.
            Back_Btn = transform.Find("safe/BtnBack").GetComponent<Button>();
            Rule_Btn = transform.Find("GoBg/BtnRule").GetComponent<Button>();
            Refresh_Btn = transform.Find("GoBtns/BtnRefresh").GetComponent<Button>();
            Lottery_Btn = transform.Find("GoBtns/BtnLottery").GetComponent<Button>();
            Mask_Btn = transform.Find("ImgMask").GetComponent<Button>();
            MaskShow_Go = transform.Find("ImgMaskShow").gameObject;
            Rule_Go = transform.Find("GoRule").gameObject;
            ItemMount_Go = transform.Find("GoContent/items").gameObject;
            ExtraAward1_Go = transform.Find("GoExtraAward1").gameObject;
            ExtraAward2_Go = transform.Find("GoExtraAward2").gameObject;
            LotteryItem_Go = transform.Find("GoContent/items/LotteryItem").gameObject;
            AwardItem_Go = transform.Find("GoExtraAward1/AwardItem").gameObject;
            RefreshBtn_Go = transform.Find("GoBtns/BtnRefresh/GoRefresh").gameObject;
            GetBtn_Go = transform.Find("GoBtns/BtnRefresh/GoGet").gameObject;
            LotteryBtn_Go = transform.Find("GoBtns/BtnLottery/GoLottery").gameObject;
            AdBtn_Go = transform.Find("GoBtns/BtnLottery/GoAd").gameObject;
            HighlightItem_Go = transform.Find("GoHighlightItem").gameObject;
            LotteryTip_Txt = transform.Find("GoTip/TxtTip").GetComponent<Text>();
            LotteryCount_Txt = transform.Find("GoTip/TxtCount").GetComponent<Text>();
            RewardsMount_Go = transform.Find("GoRewards").gameObject;
            Rewards_Go = transform.Find("GoRewards/RewardItems").gameObject;
            LotteryCostTip_Txt = transform.Find("GoBtns/BtnLottery/GoLottery/TxtTip").GetComponent<Text>();
            // Line images are numbered from 1, so ImgRowLine1 lands at list index 0 and matches
            // row 0.
            for (int i = 1; i <= m_NormalRowNum; i++)
            {
                RowLine_Gos.Add(transform.Find("GoLines/ImgRowLine" + i).gameObject);
            }
            for (int i = 1; i <= m_NormalColumnNum; i++)
            {
                ColumnLine_Gos.Add(transform.Find("GoLines/ImgColumnLine" + i).gameObject);
            }
            for (int i = 1; i <= 2; i++)
            {
                DiagonalLine_Gos.Add(transform.Find("GoLines/ImgDiagonalLine" + i).gameObject);
            }
        }

        //点击返回按钮
        private void OnClickBack()
        {
            mySoundManager.PlaySound("button");
            EventCenter.Broadcast(EventType.lotteryToShop);
        }

        //点击规则按钮
        private void OnClickRule()
        {
            mySoundManager.PlaySound("button");
            mySoundManager.PlaySound("open");
            ShowRule(true);
        }

        /// <summary>
        /// Debounces clicks by m_MinClickInternal (0.2 s) of real time, which Time.timeScale does
        /// not affect. Refresh, the ad button and SaveData stamp m_LstClickTime.
        /// </summary>
        private bool CanClick()
        {
            return Time.realtimeSinceStartup - m_LstClickTime >= m_MinClickInternal;
        }

        #endregion

        private void OnClickRefresh()
        {
            if (!CanClick())
            {
                return;
            }
            mySoundManager.PlaySound("button");
            m_LstClickTime = Time.realtimeSinceStartup;

            // Before a draw or after collecting, refresh discards the view and rebuilds it from
            // the saved info. After a collect, that means a fresh grid.
            if (m_State == LotteryState.Beg || m_State == LotteryState.End)
            {
                ClearCache();
                InitShow(m_ShopId, m_NormalPool, m_ExtraPool);
            }
            else
            {
                // In every other state the button shows its get face. It ends the round, grants
                // the rewards and reports today's draw count to the server.
                SetState(LotteryState.End);
                GetLottery();
                OnTimerUpd();
                AddLotteryBury();
            }
        }

        //获取抽便当的奖品
        private void GetLottery()
        {
            // Grants every selected grid item, then every bonus item for a completed line, through
            // DataMgr, collecting one RewardInfo each for the rewards popup. Example: selected
            // {0,1,2,3,5,10,15} grants seven grid items plus bonus 6 for row 0 and bonus 4 for the
            // diagonal through cell 0.
            LotteryItemInfo info = null;
            RewardInfo rewardInfo = null;
            List<RewardInfo> rewards = new List<RewardInfo>();
            // A collect before the delayed line reveal shows the lines now, so they are paid.
            if (m_IsDelayShowLine)
            {
                DelayShowLine();
            }
            for(int i = 0; i < m_SelectedIndexs.Count; i++)
            {
                info = m_LotteryItemInfos[m_SelectedIndexs[i]];
                rewardInfo = new RewardInfo();
                rewardInfo.Parse(info.id, info.num);
                DataMgr.instance.GetGroupReward(rewardInfo);
                rewards.Add(rewardInfo);
            }
            EventCenter.Broadcast(EventType.coinAndDiamoned);
            // m_ExtraSelectedIndexs holds the completed lines as last computed by
            // UpdExtraSelectedItem.
            for (int i = 0; i < m_ExtraSelectedIndexs.Count; i++)
            {
                info = m_ExtraItemInfos[m_ExtraSelectedIndexs[i]];
                rewardInfo = new RewardInfo();
                rewardInfo.Parse(info.id, info.num);
                DataMgr.instance.GetGroupReward(rewardInfo);
                rewards.Add(rewardInfo);
            }
            EventCenter.Broadcast(EventType.cardRed);
            EventCenter.Broadcast(EventType.equipRed);
            ShowRewards(rewards);
            // ClearData must run before the assignments below, so the save holds empty lists. The
            // incremented count feeds GetCostNum the next time InitShow runs.
            ClearData();
            ShopLotteryInfo dataInfo = DataMgr.instance.GetLotteryInfo(m_ShopId);
            dataInfo.lotteryItemInfos = m_LotteryItemInfos;
            dataInfo.extraItemInfos = m_ExtraItemInfos;
            dataInfo.lotterySelectedIndexs = m_SelectedIndexs;
            DataMgr.instance.GetCountInfo(m_ShopId).count++;
            GameDataManager.instance.Save();
        }

        //看广告后选中的道具
        public void OnAddSelected(int index)
        {
            // Called with the cell index of an ad pick. The index is saved at once, so a restart
            // restores AdSelected. Lines are recomputed because the new cell may complete one.
            SetState(LotteryState.AdSelected);
            m_SelectedIndexs.Add(index);
            DataMgr.instance.GetLotteryInfo(m_ShopId).lotterySelectedIndexs = m_SelectedIndexs;
            GameDataManager.instance.Save();
            m_AdSelectedCount++;
            UpdExtraSelectedItem();
            PlayExtraSound();
            UpdSelectedNormalItem(index, true);
            ClearHighlightGos();
            // Once adNormalCount picks are made, the mask is dropped and no overlay is rebuilt.
            // Otherwise the remaining unselected cells are highlighted again.
            if (m_AdSelectedCount >= adNormalCount)
            {
                ShowMask(false, false);
                return;
            }
            HighlightItem();
        }

        private void OnClickLottery()
        {
            if (!CanClick())
            {
                return;
            }
            mySoundManager.PlaySound("button");

            // In Lottery the button shows its ad face. OnAdClose is subscribed here once, however
            // often the button is pressed before an ad closes, and unsubscribes itself. Clicks in
            // AdLottery, AdSelected or End do nothing.
            if (m_State == LotteryState.Lottery)
            {
                m_LstClickTime = Time.realtimeSinceStartup;
                GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
                GameAd.GameAdManager.instance.onAdClose += OnAdClose;
                GameAd.GameAdManager.instance.ShowRewardAd();
            }
            else if (m_State == LotteryState.Beg)
            {
                // SaveData must come before StartAniTimer, because the animation's targets are the
                // indices SaveData adds to m_SelectedIndexs. SetState refreshes the buttons before
                // m_IsPlaying is set, so StartAniTimer refreshes them again.
                SetState(LotteryState.Lottery);
                SaveData();
                OnTimerUpd();
                StartAniTimer();
            }
        }

        private void AddLotteryBury()
        {
            // Sends one event, {type: "lottery", data: {lottery_count: today's count}}, wrapped in
            // a one-element list.
            Dictionary<string, object> bury = new Dictionary<string, object>();
            bury.Add("type", "lottery");
            Dictionary<string, int> data = new Dictionary<string, int>();
            data.Add("lottery_count", DataMgr.instance.lotteryCountToday);
            bury.Add("data", data);
            List<object> saveData = new List<object>();
            saveData.Add(bury);
            Http.HttpManager.instance.SendBuryReq(saveData);
        }

        private void OnClickMask()
        {
            // && binds before ||. A mask tap closes the rule and reward popups except while an ad
            // pick is pending (AdLottery, or AdSelected with picks left) and the rule view is
            // hidden.
            if (m_State != LotteryState.AdLottery && m_State != LotteryState.AdSelected || m_State == LotteryState.AdSelected && m_AdSelectedCount >= adNormalCount || Rule_Go.activeSelf)
            {
                mySoundManager.PlaySound("close");
                ShowRule(false);
                if (RewardsMount_Go.activeSelf)
                {
                    UpdReward(false);
                }
            }
        }

        private void OnAdClose()
        {
            // Runs on any ad close. The state change makes CanSelected return true for unselected
            // cells before HighlightItem shows the overlays.
            SetState(LotteryState.AdLottery);
            GameAd.GameAdManager.instance.onAdClose -= OnAdClose;
            HighlightItem();
        }

        private void SaveData()
        {
            // Builds the list 0..Count-1 and takes lotteryNormalCount of its values through
            // GetRandom as the draw's result. The values are appended to m_SelectedIndexs, which
            // is empty at this point after a collect or on a new grid.
            int[] tmp = new int[m_LotteryItemInfos.Count];
            for(int i = 0; i < m_LotteryItemInfos.Count; i++)
            {
                tmp[i] = i;
            }
            int[] random = tmp.GetRandom(lotteryNormalCount, false);
            if(m_SelectedIndexs == null)
            {
                m_SelectedIndexs = new List<int>();
            }
            int pos = 0;
            for(int i = 0; i < random.Length; i++)
            {
                pos = random[i];
                m_SelectedIndexs.Add(pos);
            }
            m_LstClickTime = Time.realtimeSinceStartup;
            ShopLotteryInfo dataInfo = DataMgr.instance.GetLotteryInfo(m_ShopId);
            dataInfo.lotteryItemInfos = m_LotteryItemInfos;
            dataInfo.extraItemInfos = m_ExtraItemInfos;
            dataInfo.lstLotteryTime = TimeUtils.Now();
            dataInfo.lotterySelectedIndexs = m_SelectedIndexs;
            // Diamonds are taken without a check here. UpdLotteryBtn enables the button in Beg
            // only when diamond is at least m_LotteryCostNum.
            DataMgr.instance.diamond -= m_LotteryCostNum;
            DataMgr.instance.lotteryCountToday += 1;
            GameDataManager.instance.Save();
            EventCenter.Broadcast(EventType.coinAndDiamoned);
        }

        /// <summary>
        /// Every state change refreshes both buttons, so their faces and interactable flags follow
        /// the state.
        /// </summary>
        private void SetState(LotteryState state)
        {
            m_State = state;
            UpdRefreshBtn();
            UpdLotteryBtn();
        }

        //点击规则和结果时的界面显示
        #region 显示
        //显示规则
        private void ShowRule(bool isShow)
        {
            Rule_Go.SetActive(isShow);
            ShowMask(isShow, isShow);
        }

        /// <summary>
        /// The first flag shows the blocking mask button and the second shows its hint.
        /// HighlightItem passes (true, false), so no hint shows while the player picks.
        /// </summary>
        private void ShowMask(bool isShow, bool isShowHint)
        {
            Mask_Btn.gameObject.SetActive(isShow);
            MaskShow_Go.SetActive(isShowHint);
        }
        #endregion

        //初始化显示
        public void InitShow(int shopId, int normal, int extra)
        {
            // Restores the shop's saved draw. The saved lists are reused as they are, and the
            // state is derived from the number of saved selected indices.
            m_ShopId = shopId;
            m_NormalPool = normal;
            m_ExtraPool = extra;
            m_LotteryCostNum = GetCostNum(shopId);

            ShopLotteryInfo dataInfo = DataMgr.instance.GetLotteryInfo(shopId);
            m_LotteryItemInfos = dataInfo.lotteryItemInfos;
            m_ExtraItemInfos = dataInfo.extraItemInfos;
            m_SelectedIndexs = dataInfo.lotterySelectedIndexs;
            m_State = LotteryState.Beg;
            m_AdSelectedCount = 0;

            // Example with lotteryNormalCount 6: 0 saved indices give Beg, and 6 give Lottery,
            // since an ad watched without a pick is not kept. 7 give AdSelected with
            // m_AdSelectedCount 1.
            if(m_SelectedIndexs != null && m_SelectedIndexs.Count > 0)
            {
                if (m_SelectedIndexs.Count > lotteryNormalCount)
                {
                    m_State = LotteryState.AdSelected;
                    m_AdSelectedCount = m_SelectedIndexs.Count - lotteryNormalCount;
                }
                else
                {
                    m_State = LotteryState.Lottery;
                }
            }
            ShowRule(false);
            UpdNormalAward();
            UpdExtraAward();
            UpdLotteryBtn();
            UpdRefreshBtn();
            UpdExtraSelectedItem();
            OnTimerUpd();
            UpdReward(false);
            // Only when ad picks are left, the overlay is shown later from m_DelayTimer instead of
            // here. The timer is created on first use and reset on later calls.
            if(m_State == LotteryState.AdSelected && m_AdSelectedCount < adNormalCount)
            {
                
                m_IsDelayShow = true;
                if (m_DelayTimer == null)
                {
                    m_DelayTimer = new Timer(0.1f, DelayShowHighlight);
                    return;
                }
                m_DelayTimer.Reset();
            }
        }

        //延时刷新Highlive
        private void DelayShowHighlight()
        {
            // Clears its flag after running, so Update stops ticking the timer until InitShow sets
            // the flag again.
            HighlightItem();
            if (m_DelayTimer != null)
            {
                m_DelayTimer.Reset();
            }
            m_IsDelayShow = false;
        }

        private void ShowRewards(List<RewardInfo> rewards)
        {
            // The mask and its hint are shown, so a tap on the mask closes the popup through
            // OnClickMask.
            UpdReward(true);
            ShowMask(true, true);
            RewardItems rewardComp = Rewards_Go.GetComponent<RewardItems>();
            rewardComp.Init(rewards);
            rewardComp.ShowAni();
        }

        private void UpdReward(bool isShow)
        {
            RewardsMount_Go.SetActive(isShow);
        }

        //初始化最底层的框框
        private void UpdNormalAward()
        {
            // A new grid of 16 items is drawn by weight from the normal pool's table on first use,
            // or after a collect has emptied the stored lists. Otherwise the saved items are shown
            // again with their selected marks.
            if(m_LotteryItemInfos == null || m_ExtraItemInfos.Count <= 0)
            {
                List<System.Object> items = ((List<System.Object>)TableDataMgr.Ins.lucks[m_NormalPool]["items"]).GetItemsByWeight(NormalTotalNum);
                m_LotteryItemInfos = new List<LotteryItemInfo>();
                LotteryItemInfo itemInfo = null;
                foreach (Dictionary<string, System.Object> item in items)
                {
                    itemInfo = new LotteryItemInfo();
                    itemInfo.Parse(item);
                    m_LotteryItemInfos.Add(itemInfo);
                }
            }
            GameObject go = null;
            bool isSelected = false;
            for(int i = 0; i < m_LotteryItemInfos.Count; i++)
            {
                // A failed pool fetch ends the build, leaving the rest of the grid unbuilt.
                go = Poolable.TryGetPoolable(LotteryItem_Go);
                if(go == null)
                {
                    return;
                }
                go.transform.SetParent(ItemMount_Go.transform, false);
                go.SetActive(true);
                LotteryItem item = go.GetComponent<LotteryItem>();
                isSelected = IsSelected(i);
                item.Init(m_LotteryItemInfos[i], i, isSelected, this);
                // m_LotteryItemGos is filled in cell order. HighlightItem and the per-cell helpers
                // below rely on that order when they index it.
                m_LotteryItemGos.Add(go);
            }
        }

        //初始化额外的奖品
        private void UpdExtraAward()
        {
            if (m_ExtraItemInfos == null || m_ExtraItemInfos.Count <= 0)
            {
                // Bonus items follow the same pattern: 10 are drawn by weight from the extra pool
                // when none are stored.
                List<System.Object> items = ((List<System.Object>)TableDataMgr.Ins.lucks[m_ExtraPool]["items"]).GetItemsByWeight(m_ExtraTotalNum);
                m_ExtraItemInfos = new List<LotteryItemInfo>();
                LotteryItemInfo itemInfo = null;
                foreach (Dictionary<string, System.Object> item in items)
                {
                    itemInfo = new LotteryItemInfo();
                    itemInfo.Parse(item);
                    m_ExtraItemInfos.Add(itemInfo);
                }
            }
            GameObject go = null;
            GameObject parent =  ExtraAward1_Go;
            bool isSelected = false;
            for (int i = 0; i < m_ExtraItemInfos.Count; i++)
            {
                go = Poolable.TryGetPoolable(AwardItem_Go);
                if (go == null)
                {
                    return;
                }
                // With 4 columns, items 0..4 (the columns and the diagonal through cell 0) go to
                // the first area. Items 5..9 (the diagonal through cell 3 and the rows) go to the
                // second, and the parent never switches back.
                if(i >= m_NormalColumnNum + 1)
                {
                    parent = ExtraAward2_Go;
                }
                go.transform.SetParent(parent.transform, false);
                go.SetActive(true);
                AwardItem item = go.GetComponent<AwardItem>();
                isSelected = m_ExtraSelectedIndexs.IndexOf(i) >= 0;
                item.Init(m_ExtraItemInfos[i], i, isSelected);
                m_ExtraItemGos.Add(go);
            }
        }

        //额外的道具闪烁
        private void UpdExtraSelectedItem()
        {
            // Rebuilds m_ExtraSelectedIndexs from scratch. Every selected cell that starts a line
            // checks the rest of that line. Each complete line gets dots on its cells, its bonus
            // index and its line image. All lines are hidden first, so only lines that are
            // complete now show.
            UpdLine();
            bool isBlink = false;
            m_ExtraSelectedIndexs.Clear();
            int index = 0;
            int row = 0;
            int col = 0;
            for(int i =0; i < m_SelectedIndexs.Count; i++)
            {
                index = m_SelectedIndexs[i];
                // Both counts are 4, so index 6 is row 1, column 2.
                row = Mathf.FloorToInt(index / m_NormalColumnNum);
                col = index % m_NormalRowNum;
                isBlink = false;
                // Only column-0 cells start a row check, so each row is tested once while the
                // selected indices are distinct. Index 4 checks 5, 6 and 7 and, if all are
                // selected, adds bonus 1 + 4 + 2 = 7.
                if(col == 0)
                {
                    isBlink = true;
                    for (int k = 1; k < m_NormalColumnNum; k++)
                    {
                        if (!m_SelectedIndexs.Contains(index + k))
                        {
                            isBlink = false;
                            break;
                        }
                    }
                    if(isBlink)
                    {
                        for(int j = 0; j < m_NormalColumnNum; j++)
                        {
                            UpdNormalItemDot(index + j, true);
                        }
                        m_ExtraSelectedIndexs.Add(row + m_NormalColumnNum + 2);
                        RowLine_Gos[row].SetActive(true);
                    }
                }
                // Only row-0 cells start a column check. Index 2 checks 6, 10 and 14 and adds
                // bonus 2 if all are selected.
                if(row == 0)
                {
                    isBlink = true;

                    for (int k = 1; k < m_NormalRowNum; k++)
                    {
                        if (!m_SelectedIndexs.Contains(index + k * m_NormalColumnNum))
                        {
                            isBlink = false;
                            break;
                        }
                    }
                    if (isBlink)
                    {
                        for (int j = 0; j < m_NormalRowNum; j++)
                        {
                            UpdNormalItemDot(index + j * m_NormalColumnNum, true);
                        }
                        m_ExtraSelectedIndexs.Add(col);
                        ColumnLine_Gos[col].SetActive(true);
                    }
                }
                /*对角线*/
                if(row == 0)
                {
                    // Cell 0 steps by 5 (0, 5, 10, 15) for bonus 4, and cell 3 steps by 3 (3, 6,
                    // 9, 12) for bonus 5.
                    if(col == 0)
                    {
                        isBlink = true;
                        //沿 \ 方向移动
                        for (int k = 1; k < m_NormalRowNum; k++)
                        {
                            if (!m_SelectedIndexs.Contains(index + k * (1 + m_NormalColumnNum)))
                            {
                                isBlink = false;
                                break;
                            }
                        }
                        if (isBlink)
                        {
                            for (int j = 0; j < m_NormalRowNum; j++)
                            {
                                UpdNormalItemDot(index + j * (1 + m_NormalColumnNum), true);
                            }
                            m_ExtraSelectedIndexs.Add(m_NormalColumnNum);
                            DiagonalLine_Gos[0].SetActive(true);
                        }
                    }
                    else if(col == m_NormalColumnNum - 1)
                    {
                        isBlink = true;
                        //沿 / 方向移动
                        for (int k = 1; k < m_NormalRowNum; k++)
                        {
                            if (!m_SelectedIndexs.Contains(index + k * (m_NormalColumnNum - 1)))
                            {
                                isBlink = false;
                                break;
                            }
                        }
                        if (isBlink)
                        {
                            for (int j = 0; j < m_NormalRowNum; j++)
                            {
                                UpdNormalItemDot(index + j * (m_NormalColumnNum - 1), true);
                            }
                            m_ExtraSelectedIndexs.Add(m_NormalColumnNum + 1);
                            DiagonalLine_Gos[1].SetActive(true);
                        }
                    }
                }
            }
            // Effects are only switched on here, and effects already on stay on.
            UpdExtraEffects();
        }

        private void PlayExtraSound()
        {
            // Plays whenever any line is complete, including lines completed before the current
            // pick.
            if (m_ExtraSelectedIndexs.Count > 0)
            {
                MySoundManager.Insatnce.PlaySound("lottery_extra");
            }
        }

        //额外道具特效
        private void UpdExtraEffects()
        {
            for(int i= 0; i < m_ExtraSelectedIndexs.Count; i++)
            {
                UpdExtraItemEffect(m_ExtraSelectedIndexs[i], true);
            }
        }

        //下一个道具高亮
        private void HighlightItem()
        {
            // Overlays a pooled copy of each unselected cell under HighlightItem_Go, at that
            // cell's world position and with its click effect on. ClearHighlightGos returns these
            // copies to the pool.
            ShowMask(true, false);
            GameObject go = null;
            bool isSelected = false;
            for (int i = 0; i < m_LotteryItemInfos.Count; i++)
            {
                if (!IsSelected(i))
                {
                    go = Poolable.TryGetPoolable(LotteryItem_Go);
                    if (go == null)
                    {
                        return;
                    }
                    go.transform.SetParent(HighlightItem_Go.transform, false);
                    go.SetActive(true);
                    go.transform.position = m_LotteryItemGos[i].transform.position;
                    LotteryItem item = go.GetComponent<LotteryItem>();
                    isSelected = false;
                    item.Init(m_LotteryItemInfos[i], i, isSelected, this);
                    item.UpdClickEffect(true);
                    m_HighlightLotteryItemGos.Add(go);
                }
            }
        }

        //更新抽奖按钮状态
        private void UpdLotteryBtn()
        {
            // Interactable in Lottery or AdLottery, or in Beg when the player has enough diamonds,
            // and never while the animation plays. Example: in Beg with 50 diamonds and a cost of
            // 60, the button stays disabled.
            int leftTime = GetLeftTime();
            Lottery_Btn.interactable = m_State != LotteryState.AdSelected 
                    && m_State != LotteryState.End
                    && (m_State >= LotteryState.Lottery || (m_State == LotteryState.Beg && DataMgr.instance.diamond >= m_LotteryCostNum && leftTime <= 0) )
                    && HasLeftCount()
                    && !m_IsPlaying;
            // Outside Lottery, AdLottery and AdSelected the lottery face shows the price; in those
            // three states the ad face shows instead.
            bool isShow = m_State != LotteryState.Lottery && m_State != LotteryState.AdLottery && m_State != LotteryState.AdSelected;
            LotteryBtn_Go.SetActive(isShow);
            AdBtn_Go.SetActive(!isShow);
            if(isShow)
            {
                LotteryCostTip_Txt.text = m_LotteryCostNum.ToString();
            }
        }

        //更新刷新按钮状态
        private void UpdRefreshBtn()
        {
            // GetLeftTime returns 0 and HasLeftCount returns true, so refresh is interactable
            // whenever the animation is not playing.
            int leftTime = GetLeftTime();
            Refresh_Btn.interactable = HasLeftCount() 
                && (m_State == LotteryState.Lottery || m_State == LotteryState.AdSelected || leftTime <= 0)
                && !m_IsPlaying;
            // The refresh face shows in Beg and End; the get face shows in the three states where
            // a draw awaits collection.
            bool isShow = m_State == LotteryState.Beg || m_State == LotteryState.End;
            RefreshBtn_Go.SetActive(isShow);
            GetBtn_Go.SetActive(!isShow);
        }

        //更新普通道具的选中状态
        private void UpdSelectedNormalItem(int index, bool isSelected)
        {
            // This helper and the per-cell helpers below index m_LotteryItemGos by cell index and
            // skip cells that have no LotteryItem.
            LotteryItem comp = m_LotteryItemGos[index].GetComponent<LotteryItem>();
            if (comp != null)
            {
                comp.UpdSelected(isSelected);
            }
        }

        //更新目标的特效状态
        private void UpdGoalNormalItem(int index, bool isSelected)
        {
            LotteryItem comp = m_LotteryItemGos[index].GetComponent<LotteryItem>();
            if (comp != null)
            {
                comp.UpdEffect2(isSelected);
            }
        }

        //显示闪烁
        private void ShowTwinkl(int index)
        {
            LotteryItem comp = m_LotteryItemGos[index].GetComponent<LotteryItem>();
            if (comp != null)
            {
                comp.ShowTwinkl(aniTwinklTime);
            }
        }

        //显示红点
        private void UpdNormalItemDot(int index, bool isShow)
        {
            LotteryItem comp = m_LotteryItemGos[index].GetComponent<LotteryItem>();
            if (comp != null)
            {
                comp.UpdDot(isShow);
            }
        }

        //显示额外奖励的特效
        private void UpdExtraItemEffect(int index, bool isShow)
        {
            // The index follows the bonus layout: 0..3 columns, 4 and 5 diagonals, 6..9 rows.
            AwardItem comp = m_ExtraItemGos[index].GetComponent<AwardItem>();
            if (comp != null)
            {
                comp.UpdSelect(isShow);
            }
        }

        //更新连锁的选中线
        private void UpdLine()
        {
            // Hides all 4 row, 4 column and 2 diagonal lines.
            for (int i = 0; i < m_NormalRowNum; i++)
            {
                RowLine_Gos[i].SetActive(false);
            }
            for (int i = 0; i < m_NormalColumnNum; i++)
            {
                ColumnLine_Gos[i].SetActive(false);
            }
            for (int i = 0; i < 2; i++)
            {
                DiagonalLine_Gos[i].SetActive(false);
            }
        }

        //抽奖的剩余时间，秒
        private int GetLeftTime()
        {
            return 0;
        }

        //被选中的道具的下标
        private bool IsSelected(int index)
        {
            // With no saved selection, no cell counts as selected.
            bool isSelected = false;
            if(m_SelectedIndexs != null)
            {
                isSelected = m_SelectedIndexs.IndexOf(index) >= 0;
            }
            return isSelected;
        }

        /// <summary>
        /// Returns true only while an ad pick is open (AdLottery or AdSelected), for a cell not yet
        /// selected, and while m_AdSelectedCount is below adNormalCount.
        /// </summary>
        public bool CanSelected(int index)
        {
            bool isSelected = false;

            if (m_State == LotteryState.AdLottery || m_State == LotteryState.AdSelected)
            {
                if (!m_SelectedIndexs.Contains(index))
                {
                    if (m_AdSelectedCount < adNormalCount)
                    {
                        isSelected = true;
                    }
                }
            }
            return isSelected;
        }

        //是否有剩余的抽奖次数
        private bool HasLeftCount()
        {
            return true;
        }

        #region LeftTime
        //抽奖的剩余时间 时分秒
        private void OnTimerUpd()
        {
            LotteryCount_Txt.gameObject.SetActive(false);
            LotteryTip_Txt.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reads the price from the shop's "price" entry at the shop's collected-draw count, which
        /// GetLottery increments.
        /// </summary>
        private int GetCostNum(int shopId)
        {
            Dictionary<string, System.Object> cfg = TableDataMgr.Ins.shop[shopId];
            LotteryCountInfo countInfo = DataMgr.instance.GetCountInfo(shopId);
            return GetShopItemCostNum(cfg, countInfo.count);
        }

        private int GetShopItemCostNum(Dictionary<string, System.Object> cfg, int count)
        {
            return ToolUtils.GetCostNum((string[])cfg["price"], count);
        }

        /// <summary>
        /// m_LeftTimer is ticked every frame. Each other timer is ticked only while its flag is
        /// set, so a finished timer stays idle until its starter sets the flag again.
        /// </summary>
        private void Update()
        {
            if (m_LeftTimer != null)
            {
                m_LeftTimer.Tick(Time.deltaTime);
            }
            if (m_DelayTimer != null && m_IsDelayShow)
            {
                m_DelayTimer.Tick(Time.deltaTime);
            }
            if (m_AniTimer != null && m_IsPlaying)
            {
                m_AniTimer.Tick(Time.deltaTime);
            }
            if (m_DelayLineTimer != null && m_IsDelayShowLine)
            {
                m_DelayLineTimer.Tick(Time.deltaTime);
            }
        }

        private void StartTimer()
        {
        }

        private void ResetTimer()
        {
            if (m_LeftTimer != null)
            {
                m_LeftTimer.Reset();
            }
        }

        #endregion

        #region 抽奖

        //清除动画数据
        private void ClearAniData()
        {
            // Clearing m_IsPlaying also stops Update from ticking m_AniTimer.
            m_IsPlaying = false;
            m_aniCurRound = 0;
            m_AniLeftTime = 0;
            m_AniSelectedIndexs.Clear();
            m_AniIndexs.Clear();
        }

        /// <summary>
        /// Counts down by frame time on each tick of m_AniTimer. When the countdown runs out, all
        /// cursors hop once and it restarts from GetAniCheckTime for the new round.
        /// </summary>
        private void OnAniTimerUpd()
        {
            m_AniLeftTime -= Time.deltaTime;
            if (m_AniLeftTime <= 0)
            {
                UpdAni();
                // A landing in UpdAni has set its own pause, which stands.
                if (m_AniLeftTime <= 0)
                {
                    m_AniLeftTime = GetAniCheckTime(m_aniCurRound);
                }
            }
        }

        //开始抽奖动画
        private void StartAniTimer()
        {
            // ClearAniData must come first, so the round counter and lists start empty.
            ClearAniData();
            m_IsPlaying = true;
            m_AniLeftTime = GetAniCheckTime(m_aniCurRound);
            int[] tmp = new int[m_LotteryItemInfos.Count];
            for (int i = 0; i < m_LotteryItemInfos.Count; i++)
            {
                tmp[i] = i;
            }
            // Cursor starting cells are a separate random pick, independent of the targets in
            // m_SelectedIndexs.
            int[] random = tmp.GetRandom(lotteryNormalCount, false);
            for (int i = 0; i < random.Length; i++)
            {
                m_AniIndexs.Add(random[i]);
            }
            if (m_AniTimer == null)
            {
                m_AniTimer = new Timer(aniCheckInternal, OnAniTimerUpd);
            }
            else
            {
                ResetAniTimer();
            }
            UpdLotteryBtn();
            UpdRefreshBtn();
        }

        private void ResetAniTimer()
        {
            if (m_AniTimer != null)
            {
                m_AniTimer.Reset();
            }
        }

        private void StartDelayLineTimer()
        {
            // The flag enables ticking in Update, and DelayShowLine clears it.
            m_IsDelayShowLine = true;
            if (m_DelayLineTimer == null)
            {
                m_DelayLineTimer = new Timer(aniTwinklTime, DelayShowLine);
                return;
            }
            m_DelayLineTimer.Reset();
        }

        //延时显示连线和额外奖励
        private void DelayShowLine()
        {
            // Runs after the twinkle, so lines and bonus effects appear once the landed cells have
            // flashed.
            UpdExtraSelectedItem();
            PlayExtraSound();
            if (m_DelayLineTimer != null)
            {
                m_DelayLineTimer.Reset();
            }
            m_IsDelayShowLine = false;
        }

        //随机获取下一个动画的下标，没有返回-1
        private int GetNextIndex(int index)
        {
            // Candidates are all cells except the cursor's own, landed cells and cells that other
            // cursors occupy. With the default 6 cursors on 16 cells at least 10 remain, so -1
            // only occurs when the cursors cover the grid.
            List<int> list = m_Tmp;
            list.Clear();
            for (int i = 0; i < NormalTotalNum; i++)
            {
                if (i != index && m_AniSelectedIndexs.IndexOf(i) < 0 && m_AniIndexs.IndexOf(i) < 0)
                {
                    list.Add(i);
                }
            }
            int next = -1;
            if (list.Count >= 1)
            {
                int pos = Random.Range(0, list.Count);
                next = list[pos];
            }
            return next;
        }

        private void UpdtNextAniIndex()
        {
            // One pass moves every cursor that has not landed by one hop. m_aniCurRound rises once
            // per pass, not once per cursor.
            bool isRoundAdded = false;
            int index = 0;
            int next = 0;
            for (int i = 0; i < m_AniIndexs.Count; i++)
            {
                index = m_AniIndexs[i];
                if (m_AniSelectedIndexs.IndexOf(index) < 0)
                {
                    next = GetNextIndex(index);
                    if (!isRoundAdded)
                    {
                        m_aniCurRound++;
                        isRoundAdded = true;
                    }
                    if (next >= 0)
                    {
                        // Moves the goal effect from the cursor's old cell to its new one.
                        UpdGoalNormalItem(index, false);
                        UpdGoalNormalItem(next, true);
                        m_AniIndexs[i] = next;
                        // Checked after the move; i pairs the cursor with its target in
                        // m_SelectedIndexs.
                        OnAniEnd(i, next);
                    }
                }
            }
        }

        //动画是否停在了选中的道具上
        private bool isAniEnd(int pos, int index)
        {
            // Before aniTotalRound passes nothing stops. After that, a cursor stops only when a
            // random hop lands on its own target, so landing times vary. Example: on pass 17,
            // cursor 2 hopping onto m_SelectedIndexs[2] stops there.
            bool isEnd = false;
            if (m_aniCurRound >= aniTotalRound)
            {
                int selected = m_SelectedIndexs[pos];
                isEnd = index == selected;
            }
            return isEnd;
        }

        private void OnAniEnd(int pos, int index)
        {
            if (isAniEnd(pos, index))
            {
                ShowTwinkl(index);
                MySoundManager.Insatnce.PlaySound("lottery_normal");
                // Recording the cell makes later passes skip this cursor and keeps other cursors
                // off this cell.
                m_AniSelectedIndexs.Add(index);
                //这次不检测完，下次timer来检测
                m_AniLeftTime = aniItemInternal;
                if (m_AniSelectedIndexs.Count >= m_SelectedIndexs.Count)
                {
                    // On the last landing, ClearAniData stops the ticking and empties m_AniIndexs,
                    // which also ends the loop in UpdtNextAniIndex. The buttons are re-enabled,
                    // and the lines are revealed after aniTwinklTime.
                    ClearAniData();
                    UpdRefreshBtn();
                    UpdLotteryBtn();
                    StartDelayLineTimer();
                }
            }
        }

        //安装圈获取检测下次动画的间隔
        private float GetAniCheckTime(int round)
        {
            // With the defaults (aniTotalRound 16, 16 cells) the first branch never applies. Round
            // 0 takes the middle branch, where mod / 16 is 0, giving 0.05 s. Every later round
            // takes the last branch, giving 0.2 s.
            float checkTime = 0;
            int mod = round % NormalTotalNum;
            if (round <= aniTotalRound - 2 * NormalTotalNum)
            {
                checkTime = aniCheckInternal;
            }
            else if (round <= aniTotalRound - NormalTotalNum)
            {
                checkTime = aniCheckInternal * (1 + 3 * (mod / NormalTotalNum));
            }
            else
            {
                checkTime = aniCheckInternal * 4;
            }
            return checkTime;
        }

        //更新策略只管生产下一个，无论是否闪烁
        private void UpdAni()
        {
            // Each time the countdown runs out, every cursor that has not landed makes one hop.
            UpdtNextAniIndex();
        }
        #endregion
    }
}
