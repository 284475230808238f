/*
 * Runs the loading scene. Awake loads the save, fills empty save fields with defaults, sends
 * load-start analytics and stamps the login time. Start then follows one of two paths. Without
 * consent, it shows the prompt while the Scenario scene preloads. With consent, it preloads the
 * level scene named in the maps table. Update drives the progress bar from the level load; at 100%
 * it lets the scene activate and sends the load-end event. Both loads are held with
 * allowSceneActivation off until the bar fills or consent is given.
 */
using System.Collections;
using System.Collections.Generic;
using TableData;
using UnityEngine;
using DG.Tweening;
using TowerDefense.Level;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Core.Utilities;
using Http;
public class Main : MonoBehaviour {
        DataMgr dataMgr;
        TableDataMgr tableDataMgr;  
        public static Main main_instance;
        public float time;
        GameObject king_walk;
        AsyncOperation aync;
        Image load;
        /// <summary>
        /// The percentage shown on the bar; it climbs by one per frame toward the real progress.
        /// </summary>
        int culload;
        Text loadtext;
    

        #region  加载剧情配置

        AsyncOperation juqing;   //剧情

        #endregion

        #region 用户协议
        GameObject agreement;
        Button unAgree;
        Button agree;


        #endregion
        void Awake() {
            main_instance = this;
            tableDataMgr = TableDataMgr.Ins;
            dataMgr = DataMgr.instance;
            // Load must run before checkDataMgr so defaults fill only the fields still empty after
            // loading.
            GameDataManager.instance.Load();
            checkDataMgr();
            AddLoadStartBury();
            UpdLoginTimestamp();
            load = transform.Find ("jindutiao/Image").GetComponent<Image> ();
            loadtext = transform.Find ("jindutiao/Text").GetComponent<Text> ();
            king_walk = transform.Find ("jindutiao/king_walk").gameObject;
            agreement = transform.Find("agreement").gameObject;
            unAgree =  agreement.transform.Find("unAgree").GetComponent<Button>();
            agree = agreement.transform.Find("agree").GetComponent<Button>();
            unAgree.BindBtnListener(unAgreeThis);
            agree.BindBtnListener(agreeThis);
        }

        void Start () {
            // On the consent path aync stays null, so Update never drives the bar, and only
            // agreeThis activates the preloaded scene.
            if (!dataMgr.isAgree)
            {
                StartCoroutine("LoadJuQing");
                king_walk.SetActive(false);

                // The prompt waits 0.2 s, then scales from zero to full size over 0.5 s and is
                // activated as the scaling starts.
                DOTween.Sequence().AppendInterval(0.2f).OnStart(delegate{agreement.transform.localScale = Vector3.zero;}).Append(
                    agreement.transform.DOScale(Vector3.one,0.5f).SetEase(Ease.Linear).OnStart(delegate
                    {
                        agreement.SetActive(true);
                    })
                    );
            }
            else
            {
                StartCoroutine ("LoadScence");
            }
        }

        private void Update () {
            if( null == aync ){
                return;
            }
            int tmp = 0 ;
            // A held async load stops reporting at 0.9, so 0.9 or more counts as 100. Example:
            // progress 0.45 gives 45.
            if( aync.progress  < 0.9f ){
                tmp = (int)(aync.progress * 100);
            } else {
                tmp = 100;
            }
            if( culload < tmp ){
                culload += 1;
                load.fillAmount = culload / 100f;
                loadtext.text = culload.ToString() + "%"; 
                // Integer maths maps 0..100 to x -450..450; at 33 the result is -450 + 297 = -153.
                king_walk.transform.localPosition = new Vector3(-450 + 900 * culload / 100 , 0 , 0 );
            }
            if( culload == 100 && !aync.allowSceneActivation ){
                // This branch runs once, on the frame the bar fills; the scene then activates.
                aync.allowSceneActivation = true;
                AddLoadEndBury();
            }
        }

        private IEnumerator LoadJuQing () {
            juqing = SceneManager.LoadSceneAsync("Scenario");
            juqing.allowSceneActivation = false;
            yield return juqing;
        }
        private IEnumerator LoadScence () {
            if (dataMgr.isNew)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Scenario");
            } else {
                Dictionary<int,Dictionary<string,object>> dic = TableDataMgr.Ins.maps;
                int level = DataMgr.instance.level;
                // The maps row for the current level must exist, and its scene_name must be a
                // string for the cast.
                string scenceName = (string)dic[level]["scene_name"];
                aync = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync (scenceName);
                aync.allowSceneActivation = false;
                yield return aync;
            }
        }

        void AddLoadStartBury()
        {
            var data = new Dictionary<string, object>();
            data.Add("type", "load_start");
            var d1 = new Dictionary<string, int>();
            var now = TimeUtils.Now();
            d1.Add("timestamp", now);
            data.Add("data", d1);
            var data2 = new Dictionary<string, object>();
            data2.Add("type", "enter_game");
            var d2 = new Dictionary<string, int>();
            // Whole seconds since the app started, rounded down.
            var costTime = Mathf.FloorToInt(Time.realtimeSinceStartup);
            d2.Add("cost_time", costTime);
            data2.Add("data", d2);

            var list = new List<object>();
            list.Add(data);
            list.Add(data2);
            
            HttpManager.instance.SendBuryReq(list, null);
            // isNew is set false and saved here in Awake on every launch.
            DataMgr.instance.isNew = false;
            GameDataManager.instance.Save();
        }

        void AddLoadEndBury()
        {
            var data = new Dictionary<string, object>();
            data.Add("type", "load_end");
            var d = new Dictionary<string, int>();
            var now = TimeUtils.Now();
            d.Add("timestamp", now);
            data.Add("data", d);

            var list = new List<object>();
            list.Add(data);

            HttpManager.instance.SendBuryReq(list, OnLoadEnd);
        }

        void OnLoadEnd(object responseBody)
        {
            Debug.Log("---->>OnLoadEnd: " + responseBody);
        }

        #region 用户协议
        /// <summary>
        ///  点击同意
        /// </summary>
        public void agreeThis(){
            dataMgr.isAgree = true;
            GameDataManager.instance.Save();
            // juqing is set only in Start's consent branch, which is the branch that shows the
            // prompt.
            juqing.allowSceneActivation = true;
        }
    
    /// <summary>
    /// 点击不同意
    /// </summary>
    public void unAgreeThis(){
        Application.Quit();
    }
    #endregion

        /// <summary>
        /// 上一次登陆时间
        /// </summary>
        public void UpdLoginTimestamp()
        {
            if(DataMgr.instance.lstLoginTime > 0) {
                var lastDt = TimeUtils.TimestampToDateTime(DataMgr.instance.lstLoginTime);
                // The dates are compared, so another day in any month or year counts; a zero
                // timestamp (no earlier login) skips the check.
                if(System.DateTime.Today != lastDt.Date) {
                    EventCenter.Broadcast(EventType.dayPass);//跨天推送
                }
            }
            DataMgr.instance.lstLoginTime = TimeUtils.Now();
        }

    public void checkDataMgr()
    {
        //怪物
        if (dataMgr.monsterType.Count == 0)
        {
        // Monster types must be set first, because the card and coin defaults below are built from
        // them.
        List<int> monsterTypes = new List<int>();
        monsterTypes.Add(1);
        monsterTypes.Add(2);
        monsterTypes.Add(3);
        dataMgr.monsterType = monsterTypes;
        }
        if (dataMgr.cards.Count == 0)
        {
            Dictionary<int, List<int>> dic = TableDataMgr.Ins.monsterType2Cards;
            List<Card> cards = new List<Card>();
            List<int> list = null;
        foreach (var i in dataMgr.monsterType)
        {
            // Every monster type needs an entry in monsterType2Cards, or the lookup throws.
            list = dic[i];
            cards.Add(new Card(i,0,1,1,list.ToArray() ,1));
        }
        dataMgr.cards = cards;
        }
        if (dataMgr.fightMonster.Count == 0)
        {
            dataMgr.fightMonster.Add(1);
            dataMgr.fightMonster.Add(2);
            dataMgr.fightMonster.Add(3);
        }
        if (dataMgr.onLineCoin == 0)
        {
            foreach (var card in dataMgr.cards)
            {
                int lv = card.lv;
                // The unboxing cast needs the table value to be a boxed float; onLineCoin is
                // rebuilt only when it is exactly zero.
                float cos = (float)tableDataMgr.lvCost[lv]["pps"];
                dataMgr.onLineCoin += cos;
            }
        }
        //装备
        if (dataMgr.equipList.Count == 0)
        {
            // Four default equipment entries built with fixed constructor arguments.
            List<Equip> eqip = new List<Equip>();
            eqip.Add(new Equip(1,1,1));
            eqip.Add(new Equip(4,2,1));
            eqip.Add(new Equip(5,3,1));
            eqip.Add(new Equip(6,4,1));
            dataMgr.equipList = eqip;
        }
       
    }
}
