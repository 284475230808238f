/*
 * Runs a repeating tutorial speech bubble on a countdown that starts at 15 seconds. When it
 * reaches 5 the bubble opens with a tip and the king plays its attack animation; above 5 the
 * bubble is hidden, and once below zero the countdown goes back to 15. On levels 1 and 5 the first
 * bubble opens almost at once with a fixed tip for that level, and later bubbles show a random tip
 * from the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class duihua : MonoBehaviour {

    public float timer = 15f;
    List<string> infos;

    public GameObject obj;
    Text content;
    int count;
    Animator king;
    private void Awake()
    {
        infos = new List<string>();
        infos.Add("3个相同兵种合成时，会获得一个高级兵，这种事还需要我来教？");
        infos.Add("重型兵种能格挡固定伤害，速射塔打他就是在刮痧");
        infos.Add("结群兵种虽然单体很弱，但是数量多啊，用他们对付剧毒塔试试？");
        infos.Add("再教你一招，快速兵配合我的技能，谁用谁知道");
        infos.Add("你是不是傻？快把高级兵拖上场，打烂他们，救出公主");
        infos.Add("技能不用留着下蛋么？");

        content = obj.transform.Find("Text").GetComponent<Text>();
        // A scene object named king_idle with an Animator must exist when Awake runs.
        king = GameObject.Find("king_idle").GetComponent<Animator>();
    }



    // Use this for initialization
    void Start () {
        count = 0;
	    // count was just set to 0, so only the level decides whether the first bubble comes early.
	    if(DataMgr.instance.level == 1 && count == 0)
        {
            timer = 5;
        }else if (DataMgr.instance.level == 5 && count == 0)
        {
            timer = 5;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        timer -= Time.deltaTime;

        // The active check keeps this branch to once per cycle, so the bubble shows roughly five
        // seconds out of every fifteen.
        if (timer <= 5 && !obj.activeInHierarchy)
        {
            setText();
            obj.gameObject.SetActive(true);
            king.Play("atk");
            count++;
        }
        else if(timer > 5 && obj.activeInHierarchy)
        {
            obj.gameObject.SetActive(false);
        }

        if(timer < 0)
        {
            timer = 15f;
        }
        

    }

    void setText()
    {
        // count is only 0 before the first bubble, so the fixed level tips appear once and later
        // bubbles fall through to a random one.
        if (DataMgr.instance.level == 1 && count == 0)
        {
            content.text = "通过替换兵的位置，让相同的兵连在一起升级吧！";
            timer = 5;
            return;
        }
        if (DataMgr.instance.level == 5 && count == 0)
        {
            timer = 5;
            content.text = "击败boss后所有累积的能量将被重置，把这些高级拖上战场，击溃魔王!";
            return;
        }
        // Random.Range with an int upper bound excludes it, so any of the six tips can be picked.
        content.text = infos[Random.Range(0, infos.Count)];
    }

}
