/*
 * Holds session-only values: skill charge counters, the item grid, and feature unlock levels
 * copied from GameController when the singleton is first created.
 */
using UnityEngine;
using Core.Utilities;

public class StaticDataMgr {
	
	private static StaticDataMgr instance;

	public float coinTimeEnough = 60;

	//减速道具次数
	public int iceChargeSum=0;
	public int iceCount=0;
	public int changeChargeSum=0;
	public int changeCount=0;

	public ItemAttr[,] allItemAttrs;

	//度量部分
	public int coinTimeOnline;

	public int shopOpenLevel;
	public int equipmentOpenLevel;
	public int groupOpenLevel;
	public int skillOpenLevel;

	/// <summary>
	/// GameController.instance must already exist when Ins is first read, because the grid size and
	/// the unlock levels come from it.
	/// </summary>
	public StaticDataMgr()
	{
		iceChargeSum=0;
		changeChargeSum=0;
		coinTimeOnline = TimeUtils.Now ();

		allItemAttrs = new ItemAttr[GameController.instance.tableRow,GameController.instance.tableColumn];

		shopOpenLevel = GameController.instance.shopOpenLevel;
		equipmentOpenLevel = GameController.instance.equipmentOpenLevel;
		groupOpenLevel = GameController.instance.groupOpenLevel;
		skillOpenLevel = GameController.instance.skillOpenLevel;
	}

    public static StaticDataMgr Ins
    {
        get
        {
            if (instance == null)
            {
                instance = new StaticDataMgr();
                return StaticDataMgr.instance;
            }
            return StaticDataMgr.instance;
        }
    }

    /// <summary>
    /// Zeros both charge totals and both use counts; coinTimeOnline and the grid are kept.
    /// </summary>
    public void resetSkillCount()
    {
        iceChargeSum=0;
        iceCount = 0;
        changeChargeSum=0;
        changeCount = 0;
    }
}
