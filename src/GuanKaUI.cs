/*
 * Draws a four-slot level-progress strip for the current level in DataMgr. On every fifth level it
 * also slides in a boss warning banner. InitGuanKa runs once from Awake, after the child lookups.
 * setBossWaring starts the banner tweens and stopWaring arms a timer that Update ticks each frame.
 * The timer's callback, cancel, reverses the tweens, stops the BossWaring sound loop and clears
 * the timer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class GuanKaUI : MonoBehaviour
{
    TableDataMgr tableDataMgr;
    MySoundManager mySoundManager;
    DataMgr dataMgr;
    private GameObject jindu;
    private Image jinduImage;
    private GameObject bg;
    private GameObject bossWaring;
    /// <summary>
    /// Non-null only while a warning is pending; Update ticks it each frame and cancel sets it back
    /// to null.
    /// </summary>
    private Core.Utilities.Timer time;//计数器间隔循环器
    private Time waringTime;
    private int waringCount;
    void Awake()
    {
        tableDataMgr = TableDataMgr.Ins;
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        jindu = transform.Find("jindu").gameObject;
        jinduImage = transform.Find("jindu/Image").GetComponent<Image>();
        bg = transform.Find("bg").gameObject;
        bossWaring = bg.transform.Find("bossWaring").gameObject;
        waringCount = 0;
        InitGuanKa();
    }

    private void Update() {
        if (time!=null)
        {
            time.Tick(Time.deltaTime);
        }
    }
    public void InitGuanKa() {
        int level = dataMgr.level;
        // The slots show the four levels after the block start. Example: level 7 gives start 5 and
        // slots 6..9, with slot 2 current and a fill of 0.25. Level 10 takes the branch below:
        // start 5, slots 6..9 all passed, fill 1 and the boss warning.
        int beginGuanKa = (level/5)*5;
        if (level % 5 == 0) {
            beginGuanKa = level - 5;
            jinduImage.fillAmount = 1;
            setBossWaring();
        }
        for (int i = 1; i <= 4; i++) {
            beginGuanKa++;            
            GameObject go = jindu.transform.Find(i.ToString()).gameObject;
            if (beginGuanKa < level)
            {
                go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Maps/Sprite/guanka/icon_level_di02");
            }
            else if (beginGuanKa == level)
            {
                // The first slot gives a fill of 0 and the fourth 0.75; a full bar is only set on
                // multiples of five.
                jinduImage.fillAmount = 0.25f * (i-1);
                go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Maps/Sprite/guanka/icon_level_di01");
                go.transform.Find("Text").GetComponent<Text>().fontSize =40;
            }
            else {
                go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Maps/Sprite/guanka/icon_level_di03");
            }
            go.GetComponent<Image>().SetNativeSize();
            go.transform.Find("Text").GetComponent<Text>().text = beginGuanKa.ToString();
        }
    }

    public void setBossWaring() {
        bg.SetActive(true);
        // The banner slides to local x 0 over 0.3 s. The warning icon starts at zero scale with
        // the sound and grows to full size once the slide ends.
        bg.transform.DOLocalMoveX(0, 0.3f).OnPlay(delegate
        {
            bossWaring.transform.localScale = Vector3.zero;
            mySoundManager.PlaySound("BossWaring",true,1.5f);
        }).OnComplete(delegate { bossWaring.transform.DOScale(Vector3.one,0.2f);});
        stopWaring();
    }

    void stopWaring() {
        // This guard keeps a second call from replacing a timer that is still pending while the
        // banner is up.
        if (time == null)
        {
            time = new Core.Utilities.Timer(2, cancel);
        }
    }

    public void cancel() {
        bossWaring.transform.DOScale(Vector3.zero,0.2f).OnComplete(delegate {
            bg.transform.DOLocalMoveX(1200, 0.3f).OnComplete(delegate{
                bg.SetActive(false);
                mySoundManager.stopSoundLoop("BossWaring");
            }) ;
        });
        // Cleared at once rather than after the tweens, so Update stops ticking it and a later
        // warning can arm a new timer.
        time = null;
    }
}
