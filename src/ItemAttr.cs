/*
 * Plain data for one piece, shared by reference with StaticDataMgr.
 */
using UnityEngine;

public class ItemAttr
{
    public bool hasCheck;
    public string attrName;
    public int level;//等级
    public int quality;//品质
    public int id;
    public int typeId;//类型id
    public int subscript;
}
