/*
 * Board skills. SkillOne freezes play for 8 s: it shows the freeze effect, puts an ice copy on
 * every child of the first tower-tagged object and pauses GameStateManager. A Timer then calls
 * Unpause, which undoes all of that. upQuality upgrades up to five pieces: it gathers every Item
 * on the board, takes pieces at the lowest level that has any, and replaces each with a piece one
 * level higher through complexGem. When a level runs out, it recurses to higher levels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TowerDefense.Game
{
    using Core.Utilities;
    public class Skill : MonoBehaviour
    {
        /// <summary>
        /// Update ticks this timer only while m_IsPlaying is set, so pausing the game does not stop
        /// it.
        /// </summary>
        protected Timer m_WaveTimer;
        protected bool m_IsPlaying = false;
        private DataMgr dataMgr;
        private TableDataMgr tableDataMgr;
        private GameObject skillObj;
        private GameObject ice;
        private GameObject Level1PlacementAreas;
        private Dictionary<int, GameObject> ices;

        private MySoundManager mySoundManager;

        private void Awake()
        {
            dataMgr = DataMgr.instance;
            tableDataMgr = TableDataMgr.Ins;
            mySoundManager = MySoundManager.Insatnce;
            skillObj = GameObject.Find("Skill").transform.Find("scene_FX").gameObject;
            ice = skillObj.transform.Find("ice").gameObject;
            // Takes the first object tagged tower; indexing throws if none exists when Awake runs.
            Level1PlacementAreas = GameObject.FindGameObjectsWithTag("tower")[0];
            ices = new Dictionary<int, GameObject>();
        }

        public void SkillOne()
        {
            // An active effect means the skill is already running, so a second cast returns
            // without restarting the timer.
            if (!skillObj.activeSelf)
            {
                skillObj.SetActive(true);
                for (int i = 0; i < Level1PlacementAreas.transform.childCount; i++) {
                    GameObject o = GameObject.Instantiate(ice, Level1PlacementAreas.transform.GetChild(i).transform);
                    o.SetActive(true);
                    // Keys run from 0 to childCount - 1, so Unpause can index them back in order.
                    ices.Add(i, o);
                }
            }
            else
                return;
            m_IsPlaying = true;
            Singleton<GameStateManager>.instance.Pause();
            // The timer is created once and only reset on later casts.
            if (m_WaveTimer == null)
                m_WaveTimer = new Timer(8, Unpause);
            else
                m_WaveTimer.Reset();
        }

        protected virtual void Update()
        {
            if (m_WaveTimer != null && m_IsPlaying)
                m_WaveTimer.Tick(Time.deltaTime);
        }

        protected void Unpause()
        {
            m_IsPlaying = false;
            Singleton<GameStateManager>.instance.Unpause();
            skillObj.SetActive(false);
            // Relies on the keys being contiguous from 0, as SkillOne adds them.
            for (int i = 0; i < ices.Count; i++) {
                GameObject.Destroy(ices[i]);
            }
            ices.Clear();
        }

        public bool getPlaying() {
            return m_IsPlaying;
        }

        public void upQuality()
        {
            Item[,] allItems = GameController.instance.allItems;
            List<Item> itemList = new List<Item>();
            // foreach over a 2D array visits every cell, row by row.
            foreach (var item in allItems)
            {
                itemList.Add(item);
            }
            upQualityRel(itemList, 1, 5);
        }

        /// <summary>
        /// Returns how many pieces were upgraded. It returns 100 as a stop value when level reaches
        /// the colour count or no piece exists at or above it.
        /// </summary>
        private int upQualityRel(List<Item> items, int level, int count)
        {
            if (level == GameController.instance.backGroundColor.Length)
            {
                Debug.Log("可提升棋子不足5个，技能中止");
                return 100;
            }
            List<Item> levelItem = new List<Item>();
            List<int> idx = new List<int>();
            GameController gameController = GameController.instance;
            int num = 0;
            levelItem = getLevelItem(items, level);
            if (levelItem.Count <= 0)
            {
                Debug.Log("没有可提升的棋子");
                return 100;
            }
            // getLevelItem may return pieces from a higher level than the one asked for, so the
            // working level is read from the first match. It is then raised by one unless that
            // would pass backGroundColor.Length; for example, level 2 with 6 colours gives target
            // 3.
            level = levelItem[0].data.level;
            level = level + 1 > gameController.backGroundColor.Length ? level : level + 1;
            while (num < count)
            {
                if (num == count)
                {
                    return num;
                }
                // Indices are drawn at random and repeats are skipped, so each piece at this level
                // is upgraded at most once; the loop keeps drawing until an unused index comes up.
                int k = UnityEngine.Random.Range(0, levelItem.Count);
                if (!idx.Contains(k))
                {
                    idx.Add(k);
                    Item item = levelItem[k];
                    int randomSprites = gameController.randomSprites;
                    // attrName is parsed as a number, and randomSprites is added unless the sum
                    // would exceed four times randomSprites. Example with randomSprites 5: 12
                    // becomes 17, but 17 stays 17 because 22 > 20.
                    int randomNum =int.Parse(item.data.attrName) + randomSprites > randomSprites*4 ? int.Parse(item.data.attrName) : int.Parse(item.data.attrName) + randomSprites;
                    Item newItem = GameController.instance.complexGem(item, level, item.data.quality, randomNum.ToString());
                    // The new piece is written into both board grids at its own row and column,
                    // and the old piece's object is destroyed below.
                    GameController.instance.allItems[newItem.itemRow, newItem.itemColumn] = newItem;
                    StaticDataMgr.Ins.allItemAttrs[newItem.itemRow, newItem.itemColumn] = newItem.data;
                    newItem.gameObject.SetActive(true);
                    newItem.gameObject.GetComponent<Animator>().SetInteger("Animate", 2);
                    newItem.up.Play();
                    mySoundManager.PlaySound("complex");
                    GameObject.Destroy(item.gameObject);
                    // The new piece joins items so the recursive call can pick it again at its new
                    // level.
                    items.Add(newItem);
                    // When every piece at this level is used and more than one upgrade remains,
                    // the rest are sought at the next level. The piece just upgraded counts as
                    // one, hence count - num - 1; with count 5 and two pieces at level 1, the
                    // recursion after the second asks for 3.
                    if (idx.Count == levelItem.Count && (count - num) > 1)
                    {
                        int rel = upQualityRel(items, level, count - num - 1);
                        num += rel;
                        return num;
                    }
                    else
                    {
                        num++;
                    }
                }
            }
            return num; 
        }

        /// <summary>
        /// Walks upward: it returns the pieces at level or, if there are none, at the next level.
        /// This repeats until some level below backGroundColor.Length has pieces, or the limit is
        /// reached and the list is empty.
        /// </summary>
        public List<Item> getLevelItem(List<Item> items, int level)
        {
            List<Item> rel = new List<Item>();
            foreach (var item in items)
            {
                if (item.data.level == level && level < GameController.instance.backGroundColor.Length)
                {
                    rel.Add(item);
                }
            }
            if(rel.Count == 0 && level < GameController.instance.backGroundColor.Length){
                rel = getLevelItem(items, level+1);
            }
            return rel;
        }
    }
}
