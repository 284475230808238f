/*
 * Drives the team screen through a scripted host. Each test starts a level with adjusted save
 * data, opens the screen by clicking the card button, then clicks through object paths and checks
 * active objects, texts, DataMgr state, the save file and emitted events. Screen and Slot look the
 * UI up again on every use, so they see whatever screen the latest host built. Path turns a
 * transform into the clickable path the host takes, and Click joins the two.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TeamTests
{
    const string Team = "GameUI/Team";
    static TeamUI Screen => Host.Lookup(Team).GetComponent<TeamUI>();
    /// <summary>
    /// First throws when no slot has that type, so a missing type fails the test at the lookup.
    /// </summary>
    static TeamMonster Slot(int typeId) => Screen.dic_item.First(t => t.typeId == typeId);
    static string Text(string path) => Host.Lookup(path).GetComponent<Text>().text;

    static Host OpenTeam(System.Action<DataMgr> change)
    {
        // level is set before change runs, so a caller can still override it; the one-second wait
        // comes before the card button is clicked.
        var host = Game.StartLevel(d => { d.level = 3; change(d); });
        host.Execute("wait 1");
        host.Execute("click GameUI/Content/BtnCard/card");
        return host;
    }

    static void Click(Host host, GameObject go) => host.Execute("click " + Path(go.transform));
    static string Path(Transform t)
    {
        if (t.parent == null) return t.name;
        var twins = t.parent.Cast<Transform>().Where(c => c.name == t.name).ToList();
        // A name shared by siblings gets a one-based "#n" suffix from its position among them: two
        // children named star give star#1 and star#2, while a unique name gets none.
        return Path(t.parent) + "/" + t.name + (twins.Count > 1 ? "#" + (twins.IndexOf(t) + 1) : "");
    }

    [Fact]
    public void TeamScreenShowsEveryTypeTheFieldedModelsAndTheBag()
    {
        var host = OpenTeam(d => d.cards[1].is_new = 0);
        Assert.Equal(TableDataMgr.Ins.monsters.Count, Screen.dic_item.Count);
        Assert.True(Slot(1).yihuode.activeSelf);
        Assert.Equal("1", Slot(1).transform.Find("yihuode/dengji/lv").GetComponent<Text>().text);
        Assert.True(Slot(1).transform.Find("yihuode/stars/star/Image").gameObject.activeSelf);
        Assert.False(Slot(1).transform.Find("yihuode/stars/star2/Image").gameObject.activeSelf);
        Assert.True(Slot(1).transform.Find("yihuode/Button/yishangzhen").gameObject.activeSelf);
        Assert.False(Slot(4).yihuode.activeSelf);
        Assert.True(Slot(4).transform.Find("weihuode").gameObject.activeSelf);
        Assert.True(Slot(2).transform.Find("yihuode/newCard").gameObject.activeSelf);
        // Splitting on "<Card>" puts the second card's element at index 2, since index 0 is the
        // text before the first card.
        Assert.Contains("<is_new>1</is_new>", File.ReadAllText(Game.SaveFile).Split("<Card>")[2]);
        // Fielded types 1 and 3 show their tier-4 model under the positions named one and three.
        Assert.NotNull(Host.Lookup(Team + "/MonsterModels/one/model_1_4(Clone)"));
        Assert.NotNull(Host.Lookup(Team + "/MonsterModels/three/model_3_4(Clone)"));
        Assert.True(Host.Lookup(Team + "/Panel/moneyBag/moneyEmpty").activeSelf);
        Assert.False(Host.Lookup(Team + "/Panel/moneyBag/money").activeSelf);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void CardDetailsShowTheCardAndEachFamilyMember()
    {
        var host = OpenTeam(d => { });
        Click(host, Slot(1).yihuode);
        const string msg = Team + "/monsterMessage/background";
        Assert.True(Host.Lookup(Team + "/monsterMessage").activeSelf);
        Assert.Equal("石头人", Text(msg + "/Monster/name"));
        Assert.Equal("1", Text(msg + "/Monster/dengji/Text"));
        Assert.Equal("0/20", Text(msg + "/Monster/suipian/jinduText"));
        Assert.Equal("family_1_2", Host.Lookup(msg + "/Message/MonsterFamily/two/monsterSpr").GetComponent<Image>().sprite.name);
        // Expected stats are written as base plus level times growth at level 1: 12 for the card
        // itself, then 21 once family member two is picked.
        Assert.Equal((10 + 1 * 2).ToString(), Text(msg + "/Message/message/attck_img/attack"));
        host.Execute("click " + msg + "/Message/MonsterFamily/two/monsterSpr");
        Assert.Equal((18 + 1 * 3).ToString(), Text(msg + "/Message/message/attck_img/attack"));
        Assert.True(Host.Lookup(msg + "/Message/MonsterFamily/two/light").activeSelf);
        Assert.False(Host.Lookup(msg + "/Message/MonsterFamily/one/light").activeSelf);
    }

    [Fact]
    public void LevelUpSpendsCoinsAndRaisesTheType()
    {
        // cards[1] is the type 2 card; the ids in these tests follow type, star and tier digits,
        // so 231 to 234 are the star-3 set.
        var host = OpenTeam(d => { d.coin = 1000; d.cards[1].star = 3; d.cards[1].cardIds = new[] { 231, 232, 233, 234 }; });
        Click(host, Slot(2).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/shengji");
        Assert.True(Host.Lookup(Team + "/up/Monster/Stars/star3/lstar").activeSelf);
        // Opening another card refreshes the up panel's stars: three for type 2 above, then one
        // for type 1 here.
        Click(host, Slot(1).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/shengji");
        Assert.True(Host.Lookup(Team + "/up/Monster/Stars/star/lstar").activeSelf);
        Assert.False(Host.Lookup(Team + "/up/Monster/Stars/star2/lstar").activeSelf);
        Assert.True(Host.Lookup(Team + "/up").activeSelf);
        Assert.False(Host.Lookup(Team + "/up/up/noUp").activeSelf);
        host.Execute("click " + Team + "/up/up");
        // Going from level 1 to 2 costs 100 coins here, 1000 to 900, and raises the idle rate to
        // 0.4, compared to three decimals.
        Assert.Equal(900, DataMgr.instance.coin);
        Assert.Equal(2, DataMgr.instance.GetCard(1).lv);
        Assert.Equal(0.4f, DataMgr.instance.onLineCoin, 3);
        Assert.Equal("2", Slot(1).transform.Find("yihuode/dengji/lv").GetComponent<Text>().text);
        Assert.Contains("<lv>2</lv>", File.ReadAllText(Game.SaveFile));
        // The event is checked only after one more frame has run.
        host.Execute("frames 1");
        Assert.Contains("{\"type\":\"card_level_up\",\"data\":{\"card_type_id\":1,\"card_level\":2}}", Game.Events);
    }

    [Fact]
    public void LevelUpStopsAtLevelHundred()
    {
        // cards[0] is the type 1 card; at the level cap the hidden red mark, the noUp state and
        // the unchanged coins all show the level up being refused.
        var host = OpenTeam(d => { d.coin = 30000; d.cards[0].lv = 100; });
        Click(host, Slot(1).yihuode);
        Assert.False(Host.Lookup(Team + "/monsterMessage/background/Button/shengji/shengjiRed").activeSelf);
        host.Execute("click " + Team + "/monsterMessage/background/Button/shengji");
        Assert.True(Host.Lookup(Team + "/up/up/noUp").activeSelf);
        host.Execute("click " + Team + "/up/up");
        Assert.Equal(30000, DataMgr.instance.coin);
        Assert.Equal(100, DataMgr.instance.GetCard(1).lv);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void LevelUpWithTooFewCoinsChangesNothing()
    {
        // 50 coins is under the 100 a level-1 card needs, as the level-up test shows.
        var host = OpenTeam(d => d.coin = 50);
        Click(host, Slot(1).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/shengji");
        Assert.True(Host.Lookup(Team + "/up/up/noUp").activeSelf);
        host.Execute("click " + Team + "/up/up");
        Assert.Equal(50, DataMgr.instance.coin);
        Assert.Equal(1, DataMgr.instance.GetCard(1).lv);
    }

    [Fact]
    public void StarUpSpendsStonesAndMovesTheCardsToTheNextStar()
    {
        var host = OpenTeam(d => d.breakSatrStone = 100);
        Click(host, Slot(2).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/tupo");
        Assert.True(Host.Lookup(Team + "/break").activeSelf);
        host.Execute("click " + Team + "/break/break");
        // The first star up costs 20 stones, 100 to 80, and swaps the ids to the star-2 set 221 to
        // 224.
        Assert.Equal(80, DataMgr.instance.breakSatrStone);
        Assert.Equal(2, DataMgr.instance.GetCard(2).star);
        Assert.Equal(new[] { 221, 222, 223, 224 }, DataMgr.instance.GetCard(2).cardIds);
        Assert.True(Slot(2).transform.Find("yihuode/stars/star2/Image").gameObject.activeSelf);
        Assert.Contains("<int>221</int>", File.ReadAllText(Game.SaveFile));
        host.Execute("frames 1");
        Assert.Contains("{\"type\":\"card_star\",\"data\":{\"card_type_id\":2,\"card_star\":2}}", Game.Events);
    }

    [Fact]
    public void StarUpIsRefusedWithoutStonesOrAtFiveStars()
    {
        // 10 stones is below the star-up cost of 20.
        var host = OpenTeam(d => { d.breakSatrStone = 10; });
        Click(host, Slot(2).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/tupo");
        Assert.True(Host.Lookup(Team + "/break/break/nobreak").activeSelf);
        host.Execute("click " + Team + "/break/break");
        Assert.Equal(1, DataMgr.instance.GetCard(2).star);
        Assert.Equal(10, DataMgr.instance.breakSatrStone);

        // A fresh level starts with the type 2 card at five stars and plenty of stones, so only
        // the star cap can block the star up.
        host = OpenTeam(d => { d.breakSatrStone = 1000; d.cards[1].star = 5; d.cards[1].cardIds = new[] { 251, 252, 253, 254 }; });
        Click(host, Slot(2).yihuode);
        // The fragment progress text is hidden at the top star.
        Assert.False(Host.Lookup(Team + "/monsterMessage/background/Monster/suipian/jinduText").activeSelf);
        host.Execute("click " + Team + "/monsterMessage/background/Button/tupo");
        host.Execute("click " + Team + "/break/break");
        Assert.Equal(1000, DataMgr.instance.breakSatrStone);
        Assert.Equal(5, DataMgr.instance.GetCard(2).star);
        // No next star: the increase arrows hide, and come back for a card that has one.
        Assert.False(Host.Lookup(Team + "/break/MonsterHigh/life_img/up").activeSelf);
        Click(host, Slot(1).yihuode);
        host.Execute("click " + Team + "/monsterMessage/background/Button/tupo");
        Assert.True(Host.Lookup(Team + "/break/MonsterHigh/attack_img/up").activeSelf);
    }

    [Fact]
    public void FieldingSwapsThePickedModelForThePendingType()
    {
        // Type 4 is added as owned but not fielded, so its slot offers shangzhen.
        var host = OpenTeam(d => { d.monsterType.Add(4); d.cards.Add(new Card(4, 0, 1, 1, new[] { 411, 412, 413, 414 }, 1)); });
        Click(host, Slot(4).transform.Find("yihuode/Button/shangzhen").gameObject);
        Assert.True(Host.Lookup(Team + "/zhezhao").activeSelf);
        Assert.True(Host.Lookup(Team + "/MonsterModels/one/UI_click").activeSelf);
        Assert.NotNull(Host.Lookup(Team + "/MonsterModels/Monster(Clone)(Clone)"));
        // Picking the model at position two puts the pending type there: fightMonster goes from 1,
        // 2, 3 to 1, 4, 3.
        host.Execute("click " + Team + "/MonsterModels/two/model_2_4(Clone)");
        Assert.Equal(new[] { 1, 4, 3 }, DataMgr.instance.fightMonster);
        Assert.Contains("<int>4</int>", File.ReadAllText(Game.SaveFile).Split("<fightMonster>")[1].Split("</fightMonster>")[0]);
        // The model swap is checked only after one frame has run.
        host.Execute("frames 1");
        Assert.NotNull(Host.Lookup(Team + "/MonsterModels/two/model_4_4(Clone)"));
        Assert.Null(Host.Lookup(Team + "/MonsterModels/two/model_2_4(Clone)"));
        Assert.True(Slot(4).transform.Find("yihuode/Button/yishangzhen").gameObject.activeSelf);
        Assert.True(Slot(2).transform.Find("yihuode/Button/shangzhen").gameObject.activeSelf);
        Assert.False(Host.Lookup(Team + "/zhezhao").activeSelf);

        // The mask closes the panels.
        Click(host, Slot(1).yihuode);
        // Clicking the mask while the detail panel is open closes it and leaves the team
        // unchanged.
        host.Execute("click " + Team + "/zhezhao");
        Assert.False(Host.Lookup(Team + "/monsterMessage").activeSelf);
        Assert.True(Host.Lookup(Team + "/MonsterModels").activeSelf);
        Assert.Equal(new[] { 1, 4, 3 }, DataMgr.instance.fightMonster);
    }

    [Fact]
    public void IdleCoinsAreCollectedFromTheBag()
    {
        var host = Game.StartLevel(d => { d.level = 3; d.coin = 5; });
        // Moving coinTimeOnline back by 100 makes the bag see about 100 seconds of idle coins when
        // the screen opens.
        StaticDataMgr.Ins.coinTimeOnline -= 100;
        host.Execute("click GameUI/Content/BtnCard/card");
        Assert.True(Host.Lookup(Team + "/Panel/moneyBag/money").activeSelf);
        host.Execute("click " + Team + "/Panel/moneyBag/money");
        // floor(0.3 coins a second x 100 s)
        Assert.InRange(DataMgr.instance.coin, 5 + 30, 5 + 31);
        Assert.Contains($"<coin>{DataMgr.instance.coin}</coin>", File.ReadAllText(Game.SaveFile));
        // After the 1.5-second wait the bag shows empty again, and the fight bar's coin text
        // matches the new total.
        host.Execute("wait 1.5");
        Assert.True(Host.Lookup(Team + "/Panel/moneyBag/moneyEmpty").activeSelf);
        Assert.Equal(DataMgr.instance.coin.ToString(), Text("GameUI/Fight/CoinAndDiamond/coin/Text"));
    }

    [Fact]
    public void RedBadgeMeansAnAffordableLevelOrStar()
    {
        OpenTeam(d => d.coin = 100);
        var slot = Slot(1);
        Assert.True(slot.red.activeSelf);
        // Data is changed directly here, so setCardRed is called each time to recompute the badge.
        DataMgr.instance.coin = 99;
        slot.setCardRed();
        Assert.False(slot.red.activeSelf);
        // 20 stones is the star-up cost, so the badge lights again even with 99 coins.
        DataMgr.instance.breakSatrStone = 20;
        slot.setCardRed();
        Assert.True(slot.red.activeSelf);
        // At five stars and with 99 coins, neither a level up nor a star up is possible.
        slot.itemData.star = 5;
        slot.itemData.cardIds = new[] { 151, 152, 153, 154 };
        slot.setCardRed();
        Assert.False(slot.red.activeSelf);
        // At level 100, plenty of coins does not light the badge either.
        DataMgr.instance.coin = 100000;
        slot.itemData.lv = 100;
        slot.setCardRed();
        Assert.False(slot.red.activeSelf);
    }
}
