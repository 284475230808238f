/*
 * Builds a list of reward entries from pooled copies of the template under scroll/items and fills
 * each one through RewardItem.InitRewardItem. It can then pop the entries in one after another
 * with a scale tween. Init must run first, because it caches the transforms and fills m_ItemGos.
 * The copies go back to the pool only when the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;
using DG.Tweening;
using Core;
namespace Core.UI
{
    public class RewardItems : MonoBehaviour
    {
        List<RewardInfo> m_Items;
        /// <summary>
        /// Holds the spawned copies so that OnDisable can return each one to the pool and ShowAni
        /// can animate them.
        /// </summary>
        List<GameObject> m_ItemGos = new List<GameObject>();
        GameObject ItemMount_Go;
        GameObject Item_Go;
        void InitTrans()
        {
            ItemMount_Go = transform.Find("scroll/items").gameObject;
            Item_Go = transform.Find("scroll/items/rewardBg").gameObject;
        }

        public void Init(List<RewardInfo> items)
        {
            m_Items = items;
            InitTrans();
            UpdItems();
        }

        void OnDisable()
        {
            ClearHighlightGos();
        }

        void ClearHighlightGos()
        {
            foreach(GameObject go in m_ItemGos)
            {
                go.TryPool();
            }
            m_ItemGos.Clear();
        }
        
        void UpdItems()
        {
            GameObject item;
            for (int i = 0; i < m_Items.Count; i++)
            {
                item = Item_Go.TryGetPoolable();
                if (item != null)
                {
                    item.transform.SetParent(ItemMount_Go.transform, false);
                    item.SetActive(true);
                    item.GetComponent<RewardItem>().InitRewardItem(m_Items[i]);
                    m_ItemGos.Add(item);
                }
            }
        }

        public void ShowAni()
        {
            GameObject go = null;
            Sequence seq = DOTween.Sequence();
            for(int i = 0; i < m_ItemGos.Count; i++)
            {
                go = m_ItemGos[i];
                go.transform.localScale = Vector3.zero;
                // Append chains the tweens: with four items, each grows from zero over 0.25 s, and
                // the last one finishes after one second.
                seq.Append(go.transform.DOScale(Vector3.one, 0.25f));
            }
        }
    }

}
