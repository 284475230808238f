/*
 * Holds string constants for prefab paths and names used with Resources loading; the class has no
 * state or methods, so the values are read directly as Util members.
 */
using UnityEngine;

/// <summary>
/// GameTool类，用于加载Prefab
/// </summary>
public class Util
{
    /// <summary>
    /// prefab 默认路径
    /// </summary>
    public const string ResourcesPrefab = "Maps/Prefab/";
    /// <summary>
    /// LotteryItem and AwardItem already include the ResourcesPrefab folder, while the other names
    /// below are bare, with no folder.
    /// </summary>
    public const string PesourcesUIPrefab = "Monsters/Soldier/Prefabs_UI/";
    /// <summary>
    /// 新建一个Panel面板
    /// </summary>
    public const string Item = "newItem";
    /// <summary>
    /// 棋盘
    /// </summary>
    public const string Board = "Board";
    /// <summary>
    /// 怪
    /// </summary>
    public const string monster = "Goblin";
    /// <summary>
    /// 变化的伤害值
    /// </summary>
    public const string HpChgItem = "HpChgItem";
    /// <summary>
    /// 消除
    /// </summary>
    public const string xiaochu = "fx_hecheng";
    /// <summary>
    /// 按下以后
    /// </summary>
    public const string Pressed = "Pressed";
    /// <summary>
    /// 退出
    /// </summary>
    public const string Exit = "Exit";
    /// <summary>
    /// 宝箱
    /// </summary>
    public const string box = "Props/chest/chest";
    /// <summary>
    /// 抽奖预览
    /// </summary>
    public const string LotteryItem = "Maps/Prefab/LotteryItem";
    /// <summary>
    /// 奖励预览
    /// </summary>
    public const string AwardItem = "Maps/Prefab/AwardItem";
}
