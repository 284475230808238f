/*
 * Controls one clickable tile in the draw grid. The tile shows the item icon and count, a selected
 * glow, a dot and a click effect, and can run a timed blink. Clicks go to the owning LotteryUI,
 * which decides whether this index may be picked. The blink runs on a Timer that Update ticks only
 * while m_IsPlaying is set. Each callback toggles the second glow every aniInterval, and once the
 * total time is used up the tile settles into the selected state.
 */
using Core.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI {
    public class LotteryItem : MonoBehaviour {
        public float aniInterval = 0.1f;
        private LotteryItemInfo m_ItemInfo;
        private bool m_IsSelected;
        private int m_Index;

        private void InitTrans() {
            mySoundManager = MySoundManager.Insatnce;
            ItemBg_Img = transform.Find("ImgItemBg").GetComponent<Image>();
            Effect_Img = transform.Find("ImgEffect").GetComponent<Image>();
            Item_Img = transform.Find("ImgItem").GetComponent<Image>();
            ItemNum_Txt = transform.Find("TxtItemNum").GetComponent<Text>();
            ItemBg_Btn = transform.GetComponent<Button>();
            Dot_Img = transform.Find("ImgDot").GetComponent<Image>();
            Click_Go = transform.Find("UI_click").gameObject;
            Effect2_Go = transform.Find("ImgEffect2").gameObject;
            // Init runs InitTrans, so the click listener is bound each time Init is called.
            UIUtils.BindBtnListener(ItemBg_Btn, OnClick);
        }
        public void Init(LotteryItemInfo itemInfo, int index, bool isSelected, LotteryUI main) {
            m_ItemInfo = itemInfo;
            m_IsSelected = isSelected;
            m_Index = index;
            m_Main = main;
            InitTrans();
            UpdInfo();
            UpdSelected(isSelected);
            UpdDot(false);
            UpdClickEffect(false);
        }
        private void UpdInfo() {
            int itemNum = int.Parse(m_ItemInfo.num.ToString());
            ItemNum_Txt.text = itemNum.ToString();
            int itemId = int.Parse(m_ItemInfo.id.ToString());
            // The icon path is built straight from the id. For example, id 305 loads
            // atlas/item/icon305.
            string imgPath = "atlas/item/icon" + itemId;
            Item_Img.sprite = Resources.Load<Sprite>(imgPath);
            Item_Img.SetNativeSize();
        }
        private float m_AniTotalTime = 1f;
        /// <summary>
        /// Selection drives both glows together. UpdSelected(false) hides Effect_Img and Effect2_Go
        /// at the same time.
        /// </summary>
        public void UpdSelected(bool isSelected) {
            m_IsSelected = isSelected;
            Effect_Img.gameObject.SetActive(isSelected);
            UpdEffect2(isSelected);
        }
        public void UpdDot(bool isShow) {
            Dot_Img.gameObject.SetActive(isShow);
        }
        public void UpdClickEffect(bool isShow) {
            Click_Go.gameObject.SetActive(isShow);
        }
        public void UpdEffect2(bool isShow) {
            Effect2_Go.SetActive(isShow);
        }
        private Timer m_AniTimer;
        private float m_AniLeftTime;
        private bool m_IsShowOn;
        private bool m_IsPlaying;
        /// <summary>
        /// The tile is first cleared, so during the blink only Effect2_Go flashes and Effect_Img
        /// stays hidden until the blink ends.
        /// </summary>
        public void ShowTwinkl(float totalTime) {
            UpdSelected(false);
            m_AniTotalTime = totalTime;
            StartAniTimer();
        }
        /// <summary>
        /// Zeroing the counters and clearing m_IsPlaying stops an unfinished blink. A tile that is
        /// enabled again stays still until ShowTwinkl is called again.
        /// </summary>
        private void OnDisable() {
            m_AniLeftTime = 0f;
            m_AniTotalTime = 0f;
            m_IsShowOn = false;
            m_IsPlaying = false;
        }
        private void Update() {
            if (m_AniTimer != null && m_IsPlaying) {
                m_AniTimer.Tick(Time.deltaTime);
            }
        }
        private void OnAniTimerUpd() {
            // Both counters drop by the frame time on each callback. With aniInterval 0.1 and
            // frames of 0.02 seconds, the glow flips on every fifth callback.
            m_AniLeftTime -= Time.deltaTime;
            m_AniTotalTime -= Time.deltaTime;
            if (m_AniLeftTime <= 0f) {
                UpdState();
                m_AniLeftTime = aniInterval;
            }
            // When the total time runs out, ticking stops, the timer is reset, and the tile ends
            // in the selected state with both glows shown.
            if (m_AniTotalTime <= 0f) {
                m_IsPlaying = false;
                ResetAniTimer();
                UpdSelected(true);
            }
        }
        private void StartAniTimer() {
            // The first toggle waits one full interval. Because m_IsShowOn is false after
            // OnDisable, that first toggle turns the glow on.
            m_AniLeftTime = aniInterval;
            m_IsPlaying = true;
            if (m_AniTimer == null) {
                m_AniTimer = new Timer(aniInterval, OnAniTimerUpd);
            } else {
                ResetAniTimer();
            }
        }
        private void ResetAniTimer() {
            if (m_AniTimer != null) {
                m_AniTimer.Reset();
            }
        }
        private void UpdState() {
            m_IsShowOn = !m_IsShowOn;
            UpdImg();
        }
        private void UpdImg() {
            UpdEffect2(m_IsShowOn);
        }
        public void OnClick() {
            mySoundManager.PlaySound("button", false, 1f);
            // The click only counts if the owner allows this index. The tile lights up before the
            // owner is told about the new pick.
            if (m_Main.CanSelected(m_Index)) {
                UpdSelected(true);
                m_Main.OnAddSelected(m_Index);
            }
        }

        private UnityEngine.UI.Image ItemBg_Img;
        private UnityEngine.UI.Image Effect_Img;
        private UnityEngine.UI.Image Item_Img;
        private UnityEngine.UI.Text ItemNum_Txt;
        private UnityEngine.UI.Button ItemBg_Btn;
        private UnityEngine.UI.Image Dot_Img;
        private UnityEngine.GameObject Click_Go;
        private UnityEngine.GameObject Effect2_Go;
        private LotteryUI m_Main;
        private MySoundManager mySoundManager;
    }
}
