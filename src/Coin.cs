/*
 * Shows the player's coin and diamond totals from DataMgr in the top bar and runs the settings
 * toggle. The coinAndDiamoned event redraws both totals, while the updateCoin event adds an amount
 * to the stored coins, redraws them and saves. The settings control swaps between the setting/on
 * and setting/off buttons, and pressing setting/on also opens the SettingRel panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;

public class Coin : MonoBehaviour {

    DataMgr dataMgr;
    MySoundManager mySoundManager;
    Text coin;
    Button coinAdd;
    Text diamoned;
    Button diamonedAdd;
    Button settingOn;
    Button settingInfo;
    Button settingOff;
    GameObject settingRel;



    private void Awake()
    {
        dataMgr = DataMgr.instance;
        mySoundManager = MySoundManager.Insatnce;
        coin = transform.Find("coin/Text").GetComponent<Text>();
        coinAdd = transform.Find("coin/add").GetComponent<Button>();
        diamoned = transform.Find("diamoned/Text").GetComponent<Text>();
        diamonedAdd = transform.Find("diamoned/add").GetComponent<Button>();
        settingInfo = transform.Find("setting/on").GetComponent<Button>();
        settingOff = transform.Find("setting/off").GetComponent<Button>();
        // This button is a child of setting/on, so it hides whenever settingInfo hides; it and
        // settingOff both only flip the toggle.
        settingOn = transform.Find("setting/on/Image").GetComponent<Button>();
        settingRel = transform.Find("SettingRel").gameObject;


        InitUI();
        UIUtils.BindBtnListener(settingOff, switchSetting);
        UIUtils.BindBtnListener(settingInfo, getSettingRel);
        UIUtils.BindBtnListener(settingOn, switchSetting);
        EventCenter.AddListener(EventType.coinAndDiamoned, InitUI);        
        EventCenter.AddListener<int>(EventType.updateCoin, UpdateCoin);    

    }

    private void OnDestroy()
    {
        // Listeners added in Awake are removed here so broadcasts never reach a destroyed
        // component.
        EventCenter.RemoveListener(EventType.coinAndDiamoned, InitUI);
        EventCenter.RemoveListener<int>(EventType.updateCoin, UpdateCoin);  
    }


    public void InitUI()
    {
        coin.text = dataMgr.coin.ToString();
        diamoned.text = dataMgr.diamond.ToString();
    }

    void UpdateCoin(int coinNum)
    {
        // A positive or negative amount is added to the stored total, e.g. 120 coins plus 30 shows
        // 150, and the result is saved at once.
        dataMgr.coin += coinNum;
        coin.text = dataMgr.coin.ToString();
        GameDataManager.instance.Save();
    }

    public void switchSetting()
    {
        mySoundManager.PlaySound("button",false,1);
        // Both buttons flip on every call, so with one shown and one hidden they keep trading
        // places.
        settingInfo.gameObject.SetActive(!settingInfo.gameObject.activeInHierarchy);
        settingOff.gameObject.SetActive(!settingOff.gameObject.activeInHierarchy);
    }

    public void getSettingRel()
    {
        // The flip runs first, so setting/on is hidden by the time the panel opens.
        switchSetting();
        settingRel.gameObject.SetActive(true);
    }

}
