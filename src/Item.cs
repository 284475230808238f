/*
 * Holds one grid piece's view and its ItemAttr, finds its child visuals in Awake, and passes merge
 * checks to GameController and sounds to MySoundManager. setData replaces the default attr with
 * the shared one stored at its row and column. SeteMonsterModule spawns the model chosen by that
 * attr.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TowerDefense.Level;
using Core.Utilities;
public class Item : MonoBehaviour
{
    public int itemRow;//横向坐标
    public int itemColumn;//纵向坐标
    public Image currentImg;
    GameController controller;
    public Text qualityText;
    public Image sanlian;//三连体
    public GameObject module;
    public GameObject modelRel;//怪物模型
    public List<GameObject> modules;
    public ParticleSystem shansuo;
    public ParticleSystem up;
    public ItemAttr data;
    MySoundManager mySoundManager;
    void Awake() {
        data = new ItemAttr();
        currentImg = transform.Find("background").GetComponent<Image>();
        qualityText = transform.Find("level").GetComponent<Text>();
        sanlian = transform.Find("sanlian").GetComponent<Image>();
        module = transform.Find("module").gameObject;
        data.quality = 0;
        shansuo = transform.Find("UI_piece_02_b").GetComponent<ParticleSystem>();
        up = transform.Find("UI_up").GetComponent<ParticleSystem>();;
        mySoundManager = MySoundManager.Insatnce;
    }
    private void OnEnable() {
        controller = GameController.instance;
    }
    public void setData() {
        // ItemAttr is a class, so afterwards this piece and the static grid hold the same object;
        // a null cell keeps the quality-0 default made in Awake.
        if (StaticDataMgr.Ins.allItemAttrs[itemRow, itemColumn] != null) {
            data = StaticDataMgr.Ins.allItemAttrs[itemRow, itemColumn];
        }
    }

    /// <summary>
    /// 检查周围物体
    /// </summary>
    public void CheckAroundBoom(bool flag = true)
    {
        // Both lists are cleared first so results from an earlier check don't leak into this one.
        controller.sameItemsList.Clear();
        controller.boomList.Clear();
        controller.FillSameItemsList(this,flag);
    }

    public void PlayMusic() {
        mySoundManager.PlaySound("complex",false,1);
    }

    public void PointMusic() {
        mySoundManager.PlaySound("point",false,1);
    }

    public void SeteMonsterModule() {
        // attrName must parse as an integer index into modules, otherwise Parse or the list
        // indexer throws.
        GameObject go = Instantiate(modules[int.Parse(data.attrName)],module.transform);
        modelRel = go;
        go.transform.localPosition = new Vector3(0,-35,-60);
        go.transform.localRotation = Quaternion.Euler(-45,0,0);
        go.transform.localScale = new Vector3(60,60,60);
    }

}
