/*
 * Exercises the shop and its lottery in the level scene. OpenShop writes a level 3 save with the
 * given changes, starts into level1 and taps the shop button, and OpenLottery opens the first
 * equipment slot's draw from there. The tests tap paths and step frames or seconds, then read
 * screen text, DataMgr.instance's shop and lottery records, the save file and the analytics
 * events. Game.StartLevel seeds Random with 1 by default, so rolls start from the same seed unless
 * a test reseeds. The last test calls the price and random helpers directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ByteDance.Union;
using Core.UI;
using Core.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    const string Shop = "GameUI/shop";
    /// <summary>
    /// The slot groups sit under this path: GoDiamond for the ad reward, GoEquip for draws and
    /// GoCard for cards.
    /// </summary>
    const string Slots = Shop + "/scroll/content";
    const string Lottery = "GameUI/lottery";
    static string Text(string path) => Host.Lookup(path).GetComponent<Text>().text;
    static bool On(string path) => Host.Lookup(path).activeSelf;
    static string Save => File.ReadAllText(Game.SaveFile);

    static Host OpenShop(System.Action<DataMgr> change)
    {
        var host = Game.StartLevel(d => { d.level = 3; change(d); });
        host.Execute("wait 1");
        host.Execute("click GameUI/Content/BtnShop/shop");
        return host;
    }

    static Host OpenLottery(int diamonds)
    {
        var host = OpenShop(d => d.diamond = diamonds);
        host.Execute("click " + Slots + "/GoEquip/GoContent/GoItem1/BtnGet");
        return host;
    }

    /// <summary>
    /// The cell indexes picked so far in draw 1, the draw that GoItem1's button opens.
    /// </summary>
    static List<int> Picks => DataMgr.instance.GetLotteryInfo(1).lotterySelectedIndexs;

    [Fact]
    public void ShopShowsTheAdCardAndFillsItsSlotsFromTheTable()
    {
        OpenShop(d => { d.adGetDiamondCountTotal = 2; d.adGetDiamondCountToday = 5; });
        // The ad card shows the next claim's reward, 140 with two claims in total so far, and 20 -
        // 5 = 15 claims left today.
        Assert.Equal("X140", Text(Slots + "/GoDiamond/GoContent/ImgBox/TxtGet"));
        Assert.Equal("今日剩余15次", Text(Slots + "/GoDiamond/GoContent/GoBtn/TxtLeftCount"));
        Assert.Equal("装备宝箱", Text(Slots + "/GoEquip/GoContent/GoItem1/TxtTitle"));
        // The equipment slot costs 100 and shows icon10001 as its cost picture.
        Assert.Equal("100", Text(Slots + "/GoEquip/GoContent/GoItem1/BtnGet/TxtTip"));
        Assert.Equal("icon10001", Host.Lookup(Slots + "/GoEquip/GoContent/GoItem1/BtnGet/ImgItem").GetComponent<Image>().sprite.name);
        Assert.Equal("五折!", Text(Slots + "/GoEquip/GoContent/GoItem1/ImgDiscount/TxtDiscount"));
        Assert.Equal("shop_card_2", Host.Lookup(Slots + "/GoCard/GoContent/GoItem2/ImgCard").GetComponent<Image>().sprite.name);
        // The three rolled slots are kept in shopItemOpenInfos and written to the save.
        Assert.Equal(3, DataMgr.instance.shopItemOpenInfos.Count);
        Assert.Contains("<ShopItemOpenInfo>", Save);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void CardSlotsKeepTheirRollAndHideOnceThatTypeIsOwned()
    {
        var host = OpenShop(d => { });
        var rolled = DataMgr.instance.shopItemOpenInfos.Select(i => i.info.id).ToList();
        // Going to the fight tab and coming back keeps the same rolled ids.
        host.Execute("click GameUI/Content/BtnFight");
        host.Execute("wait 0.5");
        host.Execute("click GameUI/Content/BtnShop/shop");
        Assert.Equal(rolled, DataMgr.instance.shopItemOpenInfos.Select(i => i.info.id).ToList());

        // With the fixed seed, owning types 4 and 5 hides card slots 1 and 3, while the equipment
        // slot stays.
        OpenShop(d => { foreach (int t in new[] { 4, 5 }) { d.monsterType.Add(t); d.cards.Add(new Card(t, 0, 1, 1, TableDataMgr.Ins.monsterType2Cards[t].ToArray(), 1)); } });
        Assert.False(On(Slots + "/GoCard/GoContent/GoItem1"));
        Assert.False(On(Slots + "/GoCard/GoContent/GoItem3"));
        Assert.True(On(Slots + "/GoEquip/GoContent/GoItem1"));
    }

    [Fact]
    public void WatchingAnAdPaysDiamondsAndCountsTheClaim()
    {
        var host = OpenShop(d => { d.diamond = 3; d.adGetDiamondCountTotal = 1; });
        // A tap while no ad is loaded only starts a load; the next tap shows it and is paid once.
        GameAd.GameAdManager.instance.rewardAd = null;
        host.Execute("click " + Slots + "/GoDiamond/GoContent/GoBtn/BtnGet");
        host.Execute("wait 0.5");
        host.Execute("click " + Slots + "/GoDiamond/GoContent/GoBtn/BtnGet");
        host.Execute("frames 2");
        // With a total of 1, the claim pays 120, so 3 + 120 = 123; with the total now 2, the card
        // shows 140, as in the first test.
        Assert.Equal(3 + 120, DataMgr.instance.diamond);
        Assert.Equal(1, DataMgr.instance.adGetDiamondCountToday);
        Assert.Equal(2, DataMgr.instance.adGetDiamondCountTotal);
        Assert.Contains("<diamond>123</diamond>", Save);
        Assert.Equal("123", Text("GameUI/Fight/CoinAndDiamond/diamoned/Text"));
        Assert.Equal("X140", Text(Slots + "/GoDiamond/GoContent/ImgBox/TxtGet"));
        Assert.False(On(Shop + "/GoReward"));
        // GoReward shows only after focus goes off and comes back on.
        host.Execute("focus off");
        host.Execute("focus on");
        Assert.True(On(Shop + "/GoReward"));
        Assert.Equal("X120", Text(Shop + "/GoReward/rewardBg/Text"));
        Assert.Contains("{\"type\":\"show_ad\",\"data\":{\"ad_type\":\"reward_ad\"}}", Game.Events);
        Assert.Contains("{\"type\":\"show_ad_result\",\"data\":{\"is_completed\":1}}", Game.Events);

        // viewOutcome is static, so the finally block restores Complete for the tests that follow;
        // a skipped view reports is_completed 0.
        RewardVideoAd.viewOutcome = ViewOutcome.Skip;
        try
        {
            host.Execute("wait 0.5");
            host.Execute("click " + Slots + "/GoDiamond/GoContent/GoBtn/BtnGet");
            host.Execute("frames 2");
            Assert.Contains("{\"type\":\"show_ad_result\",\"data\":{\"is_completed\":0}}", Game.Events);
        }
        finally { RewardVideoAd.viewOutcome = ViewOutcome.Complete; }
    }

    [Fact]
    public void NoAdClaimsAreLeftAfterTwentyADay()
    {
        OpenShop(d => d.adGetDiamondCountToday = 20);
        // At 20 claims today the button is disabled and no claims remain.
        Assert.False(Host.Lookup(Slots + "/GoDiamond/GoContent/GoBtn/BtnGet").GetComponent<Button>().interactable);
        Assert.Equal("今日剩余0次", Text(Slots + "/GoDiamond/GoContent/GoBtn/TxtLeftCount"));
    }

    [Fact]
    public void BuyingACardGrantsItAndAnEquipmentSlotOpensTheLottery()
    {
        var host = OpenShop(d => d.coin = 5000);
        // The card id is read before buying so that its monster type can be checked afterwards.
        int card = DataMgr.instance.GetOpenInfo(3).info.id;
        host.Execute("click " + Slots + "/GoCard/GoContent/GoItem1/BtnGet");
        Assert.Contains(ToolUtils.GetTypeId(card), DataMgr.instance.monsterType);
        // The card costs 1000 of the 5000 coins, and the purchase is saved and shows the reward
        // popup.
        Assert.Equal(4000, DataMgr.instance.coin);
        Assert.Contains("<coin>4000</coin>", Save);
        Assert.True(On(Shop + "/GoReward"));

        host.Execute("wait 0.5");
        // The equipment slot's button swaps the shop for the lottery.
        host.Execute("click " + Slots + "/GoEquip/GoContent/GoItem1/BtnGet");
        Assert.True(On(Lottery));
        Assert.False(On(Shop));
    }

    [Fact]
    public void DrawingPaysPicksSixCellsAndRunsTheCursor()
    {
        var host = OpenLottery(diamonds: 1000);
        // The board has 16 cells, and the two bonus groups hold 10 tiles between them.
        Assert.Equal(16, Host.Lookup(Lottery + "/GoContent/items").GetComponentsInChildren<LotteryItem>().Length);
        Assert.Equal(10, Host.Lookup(Lottery + "/GoExtraAward1").GetComponentsInChildren<AwardItem>().Length
                       + Host.Lookup(Lottery + "/GoExtraAward2").GetComponentsInChildren<AwardItem>().Length);
        // Every bonus tile shows its item's picture.
        foreach (var tile in Host.Lookup(Lottery).GetComponentsInChildren<AwardItem>())
            Assert.Matches("^(equip_|reward_2)", tile.transform.Find(tile.transform.Find("ImgItem").gameObject.activeSelf ? "ImgItem" : "ImgCard").GetComponent<Image>().sprite.name);
        // A draw takes the 100-diamond price, picks six distinct cells, saves them and disables
        // the button while the cursor runs.
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        Assert.Equal(900, DataMgr.instance.diamond);
        Assert.Equal(6, Picks.Distinct().Count());
        Assert.Contains("<lotterySelectedIndexs>", Save);
        Assert.False(Host.Lookup(Lottery + "/GoBtns/BtnLottery").GetComponent<Button>().interactable);
        // The title's lights chase: each dot flips every 0.2 s.
        var dot = Host.Lookup(Lottery + "/GoTitle/ImgTitle/GoDotItem1/ImgOn");
        int flips = 0;
        // Counts the dot's state changes frame by frame; the range of 3 to 5 allows for where the
        // first 0.2 s boundary falls.
        for (int i = 0; i < 30; i++) { bool was = dot.activeSelf; host.Execute("frames 1"); if (dot.activeSelf != was) flips++; }
        Assert.InRange(flips, 3, 5);
        // After 8 s the cursor has landed on every pick, each picked cell shows ImgEffect, and the
        // button works again.
        host.Execute("wait 8");
        var cells = Host.Lookup(Lottery + "/GoContent/items").GetComponentsInChildren<LotteryItem>();
        foreach (int i in Picks) Assert.True(cells[i].transform.Find("ImgEffect").gameObject.activeSelf);
        Assert.True(Host.Lookup(Lottery + "/GoBtns/BtnLottery").GetComponent<Button>().interactable);
    }

    [Fact]
    public void AnAdAfterTheDrawOffersOneMorePick()
    {
        var host = OpenLottery(diamonds: 1000);
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        host.Execute("wait 8");
        // After the draw the same button offers the ad; once it is watched, the 16 - 6 = 10
        // unpicked cells are offered in GoHighlightItem.
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        host.Execute("frames 2");
        var offered = Host.Lookup(Lottery + "/GoHighlightItem").GetComponentsInChildren<LotteryItem>();
        Assert.Equal(10, offered.Length);
        // Taking the first offered cell adds a seventh distinct pick, and that pick is written
        // into the save's selected list.
        host.Execute("click " + Lottery + "/GoHighlightItem/LotteryItem(Clone)#1");
        Assert.Equal(7, Picks.Count);
        Assert.Equal(7, Picks.Distinct().Count());
        Assert.Contains("<int>" + Picks[6] + "</int>", Save.Split("<lotterySelectedIndexs>")[1]);

        // The next shop's draw takes its own ad pick.
        host.Execute("click " + Lottery + "/safe/BtnBack");
        host.Execute("wait 0.5");
        // GoItem2 opens draw 2, which keeps its own picks and gets its own ad offer.
        host.Execute("click " + Slots + "/GoEquip/GoContent/GoItem2/BtnGet");
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        var ad = Host.Lookup(Lottery + "/GoBtns/BtnLottery").GetComponent<Button>();
        // Steps frames, at most 600, until the button works again, which is when the ad offer is
        // ready.
        Game.FramesUntil(host, () => ad.interactable, 600);
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        host.Execute("frames 2");
        host.Execute("click " + Lottery + "/GoHighlightItem/LotteryItem(Clone)#1");
        Assert.Equal(7, DataMgr.instance.GetLotteryInfo(2).lotterySelectedIndexs.Count);
    }

    [Fact]
    public void CollectingGrantsThePicksAndCountsTheDraw()
    {
        var host = OpenLottery(diamonds: 1000);
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        host.Execute("wait 8");
        // The expected totals add the amounts of won items with id 10000 to the coins, and one bag
        // piece for each won id below 10000.
        var won = Picks.Select(i => DataMgr.instance.GetLotteryInfo(1).lotteryItemInfos[i]).ToList();
        int coins = DataMgr.instance.coin + won.Where(w => w.id == 10000).Sum(w => w.num);
        int bag = DataMgr.instance.equipBagList.Count + won.Count(w => w.id < 10000);
        // BtnRefresh after a draw collects it: it pays the picks, shows six reward items and sets
        // draw 1's count to 1.
        host.Execute("click " + Lottery + "/GoBtns/BtnRefresh");
        Assert.Equal(coins, DataMgr.instance.coin);
        Assert.Equal(bag, DataMgr.instance.equipBagList.Count);
        Assert.True(On(Lottery + "/GoRewards"));
        Assert.Equal(6, Host.Lookup(Lottery + "/GoRewards/RewardItems/scroll/items").GetComponentsInChildren<RewardItem>().Length);
        Assert.Equal(1, DataMgr.instance.GetCountInfo(1).count);
        Assert.Contains("<count>1</count>", Save);
        // The lottery analytics event goes out only after a frame is stepped.
        host.Execute("frames 1");
        Assert.Contains("{\"type\":\"lottery\",\"data\":{\"lottery_count\":1}}", Game.Events);

        host.Execute("click " + Lottery + "/ImgMask");
        host.Execute("wait 0.5");
        host.Execute("click " + Lottery + "/GoBtns/BtnRefresh");
        // After one counted draw, the price shown rises to 150.
        Assert.Equal("150", Text(Lottery + "/GoBtns/BtnLottery/GoLottery/TxtTip"));
        // A collect as soon as the last cursor lands, before the lines show, still pays the
        // completed row's bonus (this seed picks 15, 11, 10, 9, 8, 3: row 8-11).
        host.Execute("wait 0.5");
        // Seed 10 makes this draw's six picks complete the row 8 to 11.
        UnityEngine.Random.InitState(10);
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        var refresh = Host.Lookup(Lottery + "/GoBtns/BtnRefresh").GetComponent<Button>();
        Game.FramesUntil(host, () => refresh.interactable, 600);
        host.Execute("click " + Lottery + "/GoBtns/BtnRefresh");
        // The six picks plus that row's bonus make seven reward items.
        Assert.Equal(7, Host.Lookup(Lottery + "/GoRewards/RewardItems/scroll/items").GetComponentsInChildren<RewardItem>().Length);
        host.Execute("click " + Lottery + "/ImgMask");
        host.Execute("click " + Lottery + "/GoBg/BtnRule");
        Assert.True(On(Lottery + "/GoRule"));
        host.Execute("click " + Lottery + "/safe/BtnBack");
        Assert.True(On(Shop));
        Assert.False(On(Lottery));
    }

    [Fact]
    public void RefreshRerollsBeforeADrawAndADrawNeedsTheDiamonds()
    {
        // 50 diamonds are short of the 100 price, so the draw button is disabled and a tap spends
        // nothing and picks nothing.
        var host = OpenLottery(diamonds: 50);
        Assert.False(Host.Lookup(Lottery + "/GoBtns/BtnLottery").GetComponent<Button>().interactable);
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        Assert.Equal(50, DataMgr.instance.diamond);
        Assert.Empty(Picks);

        // Joins each cell's sprite name and count, so a reroll shows up as a different string.
        string Cells() => string.Join(",", Host.Lookup(Lottery + "/GoContent/items").GetComponentsInChildren<LotteryItem>()
            .Select(c => c.transform.Find("ImgItem").GetComponent<Image>().sprite.name + "x" + c.transform.Find("TxtItemNum").GetComponent<Text>().text));
        string before = Cells();
        host.Execute("wait 1");
        host.Execute("click " + Lottery + "/GoBtns/BtnRefresh");
        Assert.NotEqual(before, Cells());
    }

    [Fact]
    public void CompletedLinesLightTheirBonusTiles()
    {
        var host = OpenShop(d =>
        {
            // The save is built with a full draw: 16 cells weighed from lucks[1], 10 bonus items
            // from lucks[2] and six picks, of which 0 to 3 complete the first row.
            var draw = d.GetLotteryInfo(1);
            var pool = (List<object>)TableDataMgr.Ins.lucks[1]["items"];
            foreach (var item in pool.GetItemsByWeight(16)) { var info = new LotteryItemInfo(); info.Parse((Dictionary<string, object>)item); draw.lotteryItemInfos.Add(info); }
            foreach (var item in ((List<object>)TableDataMgr.Ins.lucks[2]["items"]).GetItemsByWeight(10)) { var info = new LotteryItemInfo(); info.Parse((Dictionary<string, object>)item); draw.extraItemInfos.Add(info); }
            draw.lotterySelectedIndexs.AddRange(new[] { 0, 1, 2, 3, 5, 10 });
        });
        host.Execute("click " + Slots + "/GoEquip/GoContent/GoItem1/BtnGet");
        // Opening the lottery lights the first row's line and its bonus tile, while the diagonal's
        // line and tile stay off.
        Assert.True(On(Lottery + "/GoLines/ImgRowLine1"));
        Assert.False(On(Lottery + "/GoLines/ImgDiagonalLine1"));
        Assert.True(On(Lottery + "/GoExtraAward2/AwardItem(Clone)#2/UI_selected"));
        Assert.False(On(Lottery + "/GoExtraAward1/AwardItem(Clone)#5/UI_selected"));

        // the pick that completes the diagonal 0, 5, 10, 15
        host.Execute("click " + Lottery + "/GoBtns/BtnLottery");
        host.Execute("frames 2");
        // The cells offered are the unpicked ones, in order.
        int at = Enumerable.Range(0, 16).Where(i => !Picks.Contains(i)).ToList().IndexOf(15);
        host.Execute("click " + Lottery + "/GoHighlightItem/LotteryItem(Clone)#" + (at + 1));
        // That pick completes 0, 5, 10 and 15, which lights the diagonal line and its tile in
        // GoExtraAward1.
        Assert.True(On(Lottery + "/GoLines/ImgDiagonalLine1"));
        Assert.True(On(Lottery + "/GoExtraAward1/AwardItem(Clone)#5/UI_selected"));
    }

    [Fact]
    public void ANewDayResetsTheShopsDailyCountOnScreen()
    {
        OpenShop(d => d.adGetDiamondCountToday = 20);
        // dayPass puts the on-screen count back to 20 and enables the claim button again.
        EventCenter.Broadcast(EventType.dayPass);
        Assert.Equal("今日剩余20次", Text(Slots + "/GoDiamond/GoContent/GoBtn/TxtLeftCount"));
        Assert.True(Host.Lookup(Slots + "/GoDiamond/GoContent/GoBtn/BtnGet").GetComponent<Button>().interactable);
    }

    [Fact]
    public void PricesFollowThePurchaseCountAndPicksGiveTheCountAsked()
    {
        var price = new[] { "10001:100", "10000:150", "10001:200" };
        // Each price entry is written as type:amount, and the amount is chosen by the purchase
        // count.
        Assert.Equal(10001, ToolUtils.GetCostTypeId(price, 0));
        Assert.Equal(150, ToolUtils.GetCostNum(price, 1));
        // A count past the end of the list takes the last entry, 200, which is also the largest.
        Assert.Equal(200, ToolUtils.GetCostNum(price, 7));
        Assert.Equal(200, ToolUtils.GetMaxCostNum(price));
        var pool = (List<object>)TableDataMgr.Ins.lucks[3]["items"];
        Assert.Equal(16, pool.GetItemsByWeight(16).Count);
        // Without repeats, six values from seven all come back distinct; with repeats allowed,
        // seven can be drawn from two.
        var picked = new[] { 0, 1, 2, 3, 4, 5, 6 }.GetRandom(6, false);
        Assert.Equal(6, picked.Distinct().Count());
        Assert.Equal(7, new[] { 0, 1 }.GetRandom(7, true).Length);
    }
}
