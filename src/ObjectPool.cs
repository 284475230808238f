/*
 * Scene-wide pool that parks inactive GameObjects in lists keyed by tag and hands them out by
 * name, instantiating from Maps/Prefab when a list is empty. Returned objects are filed under
 * their tag, so a prefab's tag must equal its resource name for GetGameObject to reuse it.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ObjectPool : MonoBehaviour
{
    public static ObjectPool instance;

    //Pool字典   键：元素名称 值：创建好的游戏物体队列
    private Dictionary<string, List<GameObject>> pool;
    /// <summary>
    /// Awake sets the static instance, so the pool cannot be used before this Awake has run.
    /// </summary>
    void Awake()
    {
        instance = this;
        pool = new Dictionary<string, List<GameObject>>();//构建词典
    }
    
    //设置游戏物体属性
    public void SetGameObject(GameObject current)
    {
        current.SetActive(false);
        if (pool.ContainsKey(current.tag))
        {
            pool[current.tag].Add(current);
        }
        else
        {
            pool[current.tag] = new List<GameObject>() { current };
        }
    }

    //获取游戏物体
    public GameObject GetGameObject(string objName, Transform parent = null)
    {
        GameObject obj;
        if (pool.ContainsKey(objName) && pool[objName].Count > 0)
        {
            obj = pool[objName][0];
            pool[objName].RemoveAt(0);
        }else
        {
            // A missing prefab gives null from Resources.Load, and Instantiate then throws.
            obj = GameObject.Instantiate(Resources.Load<GameObject>("Maps/Prefab/"+objName));
        }
        obj.SetActive(true);
        obj.transform.parent = parent;
        // Scale tweens toward one over 0.1 s, so an object stored at a smaller scale grows back
        // when it is reused.
        obj.transform.DOScale(Vector3.one, 0.1f);
        return obj;
    }
}
