/*
 * Fills a monster level card from table data. getItem must run first to cache the card's child
 * widgets by fixed hierarchy paths. setItemData then writes sprites, stats and stars into those
 * widgets, and upSuccess plays a short rising badge with a sound when the card levels up. The
 * class is a plain object, so the caller owns the card GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MonsterLv
{
    public Image Monster;
    public Text life;
    public Text attack;
    public Text lv;
    public Image dengji;
    public GameObject stars;
    public Text lifeUpText;
    public Text attackUpText;
    public GameObject success;

    /// <summary>
    /// Each Find path must exist under go, or GetComponent on the null result throws, so these
    /// paths fix the card prefab's layout.
    /// </summary>
    public void getItem(GameObject go)
    {
        Monster = go.GetComponent<Image>();
        life = go.transform.Find("life_img/life").GetComponent<Text>();
        attack = go.transform.Find("attack_img/attack").GetComponent<Text>();
        lv = go.transform.Find("dengji/lv").GetComponent<Text>();
        dengji = go.transform.Find("dengji").GetComponent<Image>();
        stars = go.transform.Find("Stars").gameObject;
        lifeUpText = go.transform.Find("life_img/up/Text").GetComponent<Text>();
        attackUpText = go.transform.Find("attack_img/up/Text").GetComponent<Text>();
        success = go.transform.Find("success").gameObject;
    }

    /// <summary>
    /// id picks the cardList row for stats, and typeId picks the monsters row for the art and the
    /// dengji frame. Stats grow linearly with level: with life 100, life_grow 10 and lvText 3, the
    /// shown life is 130.
    /// </summary>
    public void setItemData(int id, int typeId, int lvText, TableDataMgr tableDataMgr, bool upFlag)
    {
        Dictionary<string, object> data = tableDataMgr.cardList[id];
        Dictionary<string, object> typeData = tableDataMgr.monsters[typeId];
        Monster.sprite = Resources.Load<Sprite>("atlas/monsterCard/"+tableDataMgr.monsters[typeId]["img"]);
        life.text = ((int)data["life"] + lvText * (int)data["life_grow"]).ToString();
        attack.text = ((int)data["attack"] + lvText * (int)data["attack_grow"]).ToString();
        lv.text = lvText.ToString();
        dengji.sprite = Resources.Load<Sprite>("atlas/lvColor/" + typeData["duty"]);
        // Exactly the card's stars are lit. The star value must not exceed the number of children
        // under Stars.
        for (int i = 0; i < stars.transform.childCount; i++)
        {
            stars.transform.GetChild(i).Find("lstar").gameObject.SetActive(i < (int)data["star"]);
        }
        // The up texts show one level's growth, which is the gain from the next upgrade; without
        // upFlag they keep whatever text they had.
        if (upFlag) {
            lifeUpText.text = data["life_grow"].ToString();
            attackUpText.text = data["attack_grow"].ToString();
        }
    }

    /// <summary>
    /// The badge is reset to y -20 on each call so repeated upgrades replay from the same start. It
    /// rises to 40 over 0.3 s and then hides; a repeat call ends the earlier rise first.
    /// </summary>
    public void upSuccess() {
        success.transform.DOKill();
        success.transform.localPosition = new Vector3(0, -20,0);
        success.SetActive(true);
        success.transform.DOLocalMoveY(40, 0.3f).OnPlay(() =>
        {
            MySoundManager.Insatnce.PlaySound("lvup");
        }).OnComplete(() =>
        {
            success.SetActive(false);
        });
    }
}
