/*
 * Covers the start of the game from its data folder: the consent screen and its analytics, and the
 * loading bar into level1. It also covers how a save from Game.WriteSave is read back, ignored
 * when its key belongs to another device, and reset on a new day. The events come from the
 * fixture's local listener, and the save checks read kingSaver.dat as text.
 */
using System;
using System.IO;
using Core.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void FreshStartAsksConsentThenAgreeLeadsToTheStory()
    {
        var host = Game.Start();
        host.Execute("wait 1");
        Assert.Contains("agreement [on]", host.Tree("Main"));
        // The listener has received the load and enter events, with is_new at 1 on a fresh folder.
        Assert.Contains("\"type\":\"load_start\"", Game.Events);
        Assert.Contains("\"type\":\"enter_game\"", Game.Events);
        Assert.Contains("\"is_new\":1", Game.Events);

        host.Execute("click Main/agreement/agree");
        host.Execute("wait 1");
        Assert.Equal("Scenario", SceneManager.GetActiveScene().name);
        string save = File.ReadAllText(Game.SaveFile);
        Assert.Contains("<isAgree>true</isAgree>", save);
        // The defaults: three monster types with their cards, the team and four pieces of equipment.
        Assert.Contains("<int>111</int>", save);
        Assert.Contains("<int>311</int>", save);
        // Split yields one more part than there are Equip tags, hence the minus one.
        Assert.Equal(4, save.Split("<Equip>").Length - 1);
    }

    [Fact]
    public void DisagreeQuits()
    {
        var host = Game.Start();
        host.Execute("wait 1");
        Assert.False(host.Execute("click Main/agreement/unAgree"));
    }

    [Fact]
    public void AgreedSaveFillsTheBarAndEntersTheLevelScene()
    {
        var dir = Game.WriteSave(d => d.isAgree = true);
        var host = Game.Start(dir);
        host.Execute("frames 50");
        // The tree dump shows the bar's text at 49% after 50 frames, and level1 is active within 4
        // more seconds.
        Assert.Contains("Text(\"49%\")", host.Tree("Main/jindutiao"));
        host.Execute("wait 4");
        Assert.Equal("level1", SceneManager.GetActiveScene().name);
        Assert.Contains("\"type\":\"load_end\"", Game.Events);
    }

    [Fact]
    public void SaveOfAnotherDeviceIsIgnored()
    {
        var dir = Game.WriteSave(d => { d.coin = 777; d.key = "another-device"; });
        Game.Start(dir);
        // A key other than SystemInfo.deviceUniqueIdentifier discards the saved coins, and the
        // game takes this device's key.
        Assert.Equal(0, DataMgr.instance.coin);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, DataMgr.instance.key);
    }

    [Fact]
    public void SaveRoundTripKeepsThePlayersState()
    {
        var dir = Game.WriteSave(d => { d.coin = 777; d.level = 4; d.equipBagList.Add(new Equip(9, 4, 3)); });
        Game.Start(dir);
        Assert.Equal(777, DataMgr.instance.coin);
        Assert.Equal(4, DataMgr.instance.level);
        Assert.Equal(9, DataMgr.instance.equipBagList[0].id);
        Assert.Equal(3, DataMgr.instance.equipBagList[0].lv);
    }

    [Fact]
    public void ANewDayResetsTheDailyCountersAndSaves()
    {
        // the same day of the month, a month earlier
        int lastMonth = (int)new DateTimeOffset(DateTime.Today.AddMonths(-1).AddHours(12)).ToUnixTimeSeconds();
        var dir = Game.WriteSave(d =>
        {
            d.isAgree = true; d.lstLoginTime = lastMonth; d.lotteryCountToday = 3;
            d.adGetDiamondCountToday = 5; d.adGetDiamondCountTotal = 9;
            d.lotteryCountInfos.Add(new LotteryCountInfo(1, 2));
        });
        bool ended = false;
        // The listener is added in beforeStart, which Game.Start runs after Forget clears
        // EventCenter's table and before host.Start, so it is already in place when the start
        // finds a new day.
        Game.Start(dir, () => EventCenter.AddListener(EventType.dayPassEnd, () => ended = true));
        Assert.True(ended);
        Assert.Equal(0, DataMgr.instance.lotteryCountToday);
        Assert.Equal(0, DataMgr.instance.adGetDiamondCountToday);
        // Today's counters go to zero, but the running total of 9 stays.
        Assert.Equal(9, DataMgr.instance.adGetDiamondCountTotal);
        Assert.Empty(DataMgr.instance.lotteryCountInfos);
        Assert.Contains("<adGetDiamondCountToday>0</adGetDiamondCountToday>", File.ReadAllText(Path.Combine(dir, "kingSaver.dat")));
    }
}
