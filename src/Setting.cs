/*
 * Settings panel that toggles the music and sound switches on DataMgr and mirrors each with a pair
 * of on/off buttons. It saves through GameDataManager only if something changed while the panel
 * was open. Music toggles also broadcast an event so other code can react to the new switch.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;

public class Setting: MonoBehaviour
{
    private DataMgr dataMgr;
    private MySoundManager mySoundManager;

    private Button returnBtn;
    private Button quietBtn;
    private Button musicBtnOn;
    private Button musicBtnOff;
    private Button soundBtnOn;
    private Button soundBtnOff;
    /// <summary>
    /// Reset on every enable, so a save happens only for changes made during the current opening.
    /// </summary>
    private bool isChange;

    private void Awake()
    {
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        returnBtn = transform.Find("background/Btn").GetComponent<Button>();
        quietBtn = transform.Find("background/Quit").GetComponent<Button>();
        musicBtnOn = transform.Find("background/music/On/Btn").GetComponent<Button>();
        musicBtnOff = transform.Find("background/music/Off/Btn").GetComponent<Button>();
        soundBtnOn = transform.Find("background/sound/On/Btn").GetComponent<Button>();
        soundBtnOff = transform.Find("background/sound/Off/Btn").GetComponent<Button>();
        UIUtils.BindBtnListener(returnBtn, returnGame);
        UIUtils.BindBtnListener(quietBtn, quietGame);
        UIUtils.BindBtnListener(musicBtnOn, switchMusicOn);
        // Both buttons of a pair call the same toggle, because only the one matching the current
        // state is shown.
        UIUtils.BindBtnListener(musicBtnOff, switchMusicOn);
        UIUtils.BindBtnListener(soundBtnOn, switchSoundOn);
        UIUtils.BindBtnListener(soundBtnOff, switchSoundOn);
    }

    /// <summary>
    /// On the first enable this runs after Awake and before Start, so mySoundManager is already
    /// set.
    /// </summary>
    private void OnEnable()
    {
        mySoundManager.PlaySound("open");
        isChange = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        InitSettingUI();
    }

    /// <summary>
    /// Runs only from Start, so later openings rely on the toggles having kept the buttons in step
    /// with the switches.
    /// </summary>
    public void InitSettingUI() {
        musicBtnOn.gameObject.SetActive(dataMgr.musicOn);
        musicBtnOff.gameObject.SetActive(!dataMgr.musicOn);
        soundBtnOn.gameObject.SetActive(dataMgr.soundOn);
        soundBtnOff.gameObject.SetActive(!dataMgr.soundOn);
    }

    public void returnGame() {
        // The button sound plays before a possible save and the close sound after it; both follow
        // the sound switch.
        mySoundManager.PlaySound("button");
        if (isChange) {
            GameDataManager.instance.Save();
        }
        mySoundManager.PlaySound("close");
        gameObject.SetActive(false);
    }

    public void quietGame() {
        mySoundManager.PlaySound("button");
        if (isChange)
        {
            GameDataManager.instance.Save();
        }
        Application.Quit();
    }

    public void switchMusicOn() {
        mySoundManager.PlaySound("button");
        // The buttons are flipped from their own active state rather than reread from musicOn, so
        // they stay correct only if they started in step with it.
        DataMgr.instance.musicOn = !DataMgr.instance.musicOn;
        musicBtnOn.gameObject.SetActive(!musicBtnOn.gameObject.activeInHierarchy);
        musicBtnOff.gameObject.SetActive(!musicBtnOff.gameObject.activeInHierarchy);
        isChange = true;
        // Music is not started or stopped in this method; only the event carries the change.
        EventCenter.Broadcast(EventType.backGroundMusic);
    }

    public void switchSoundOn() {
        mySoundManager.PlaySound("button");
        // Turning sound off still plays this click, because PlaySound ran before the flip; turning
        // it on leaves this click silent for the same reason.
        DataMgr.instance.soundOn = !DataMgr.instance.soundOn;
        soundBtnOn.gameObject.SetActive(!soundBtnOn.gameObject.activeInHierarchy);
        soundBtnOff.gameObject.SetActive(!soundBtnOff.gameObject.activeInHierarchy);
        isChange = true;
    }
}
