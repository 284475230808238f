/*
 * Plays the match-three board through pointer commands and direct calls, checking its effects.
 * Covered are a board built without runs, swaps and merges, launching cards as monsters, merge
 * rewards, combo, skills, tabs, tutorial hands and focus time. Drag turns an item's world position
 * into a screen point through the UI camera and sends press, move and release, so input goes
 * through the same path a player uses. FindSwap and TierTwoRow edit item data in place: the first
 * restores it before returning, the second leaves a forged run for CheckAroundBoom to merge.
 * GameController.instance, StaticDataMgr.Ins and DataMgr.instance are shared state read after each
 * step.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TowerDefense.Agents;
using TowerDefense.Game;
using Core.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BoardTests
{
    /// <summary>
    /// Read on each access, so after a new StartLevel it points at that level's controller.
    /// </summary>
    static GameController Board => GameController.instance;

    /// <summary>
    /// The pointer commands take screen coordinates, so items are projected through the UI camera.
    /// </summary>
    static Vector3 ScreenOf(Item item) => Host.Lookup("Camera_UI").GetComponent<Camera>().WorldToScreenPoint(item.transform.position);

    /// <summary>A run of three anywhere on the board, along a row or a column.</summary>
    static bool HasRun(Item[,] cells)
    {
        // Compares attrName only; each cell is checked against the two to its right and the two
        // below it, and the bounds keep those checks on the board.
        int rows = cells.GetLength(0), cols = cells.GetLength(1);
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                string a = cells[r, c].data.attrName;
                if (c + 2 < cols && cells[r, c + 1].data.attrName == a && cells[r, c + 2].data.attrName == a) return true;
                if (r + 2 < rows && cells[r + 1, c].data.attrName == a && cells[r + 2, c].data.attrName == a) return true;
            }
        return false;
    }

    /// <summary>Two neighbours whose swap makes a run of three.</summary>
    static (Item, Item) FindSwap()
    {
        // Tries each cell's right and lower neighbour, swaps their attrName, checks the whole
        // board and swaps back, so the board is left unchanged. Equal pairs are skipped because
        // swapping them changes nothing. If no swap makes a run, the result is (null, null).
        var cells = Board.allItems;
        for (int r = 0; r < Board.tableRow; r++)
            for (int c = 0; c < Board.tableColumn; c++)
                foreach (var (dr, dc) in new[] { (0, 1), (1, 0) })
                {
                    if (r + dr >= Board.tableRow || c + dc >= Board.tableColumn) continue;
                    Item a = cells[r, c], b = cells[r + dr, c + dc];
                    if (a.data.attrName == b.data.attrName) continue;
                    (a.data.attrName, b.data.attrName) = (b.data.attrName, a.data.attrName);
                    bool run = HasRun(cells);
                    (a.data.attrName, b.data.attrName) = (b.data.attrName, a.data.attrName);
                    if (run) return (a, b);
                }
        return (null, null);
    }

    static void Drag(Host host, Item from, Vector3 to)
    {
        // Presses where the item is drawn, then moves to the target and releases.
        Vector3 a = ScreenOf(from);
        host.Execute($"press {(int)a.x} {(int)a.y}");
        // The lifted model is held 40 pixels above the pointer.
        host.Execute($"move {(int)to.x} {(int)to.y - 40}");
        host.Execute("release");
    }

    /// <summary>Makes three cells of row 0 one tier-2 card kind, as a merge would leave them.</summary>
    static Item[] TierTwoRow(int quality)
    {
        // Takes the card whose type is in the first team slot; its cardIds[1] is the id given to
        // these tier-2 items.
        var card = DataMgr.instance.cards.First(c => c.typeId == DataMgr.instance.fightMonster[0]);
        var row = new[] { Board.allItems[0, 0], Board.allItems[0, 1], Board.allItems[0, 2] };
        foreach (var item in row)
        {
            item.data.id = card.cardIds[1];
            item.data.typeId = card.typeId;
            item.data.subscript = 0;
            item.data.level = 2;
            item.data.quality = quality;
            // The same attrName on all three makes them a run at once, with no swap needed.
            item.data.attrName = Board.randomSprites.ToString();
        }
        return row;
    }

    /// <summary>
    /// A full board has every slot filled with an active item, as after the refill that follows a
    /// merge or a launch.
    /// </summary>
    static bool NoEmptyCell() => Board.allItems.Cast<Item>().All(i => i != null && i.gameObject.activeSelf);

    [Fact]
    public void BoardIsBuiltWithoutRunsAndRestoredOnTheNextLevel()
    {
        Game.StartLevel(d => d.level = 2);
        Assert.Equal(49, Host.Lookup("GameUI/Fight/QiPan/GameController").GetComponentsInChildren<Item>().Length);
        // Each of the 49 items has its own Board(Clone) background under the controller.
        Assert.Equal(49, Host.Lookup("GameUI/Fight/QiPan/GameController").transform.Cast<Transform>().Count(t => t.name == "Board(Clone)"));
        Assert.False(HasRun(Board.allItems));
        var before = Board.allItems.Cast<Item>().Select(i => i.data.attrName).ToList();

        // Reloading the scene and stepping two fixed steps rebuilds the board; its attrName
        // sequence must match the one recorded before.
        UnityEngine.SceneManagement.SceneManager.LoadScene("level1");
        Runtime.Step(Runtime.fixedStep);
        Runtime.Step(Runtime.fixedStep);
        Assert.Equal(before, Board.allItems.Cast<Item>().Select(i => i.data.attrName).ToList());
    }

    [Fact]
    public void DraggingOntoANeighbourSwapsAndMerges()
    {
        var host = Game.StartLevel(d => d.level = 2);
        var (a, b) = FindSwap();
        int rowA = a.itemRow, colA = a.itemColumn, rowB = b.itemRow, colB = b.itemColumn;
        Drag(host, a, ScreenOf(b));
        // operationTime above 0 right after the drag means the board is busy with the swap.
        Assert.True(Board.operationTime > 0);
        host.Execute("wait 0.1");
        Assert.Same(a, Board.allItems[rowB, colB]);
        Assert.Same(b, Board.allItems[rowA, colA]);
        // The swap updates both the item grid and the stored attribute grid.
        Assert.Same(a.data, StaticDataMgr.Ins.allItemAttrs[rowB, colB]);
        host.Execute("wait 4");
        Assert.Contains(Board.allItems.Cast<Item>(), i => i.data.level == 2);
        // After the merge has played out, the coins are at least 15, saved and shown in the coin
        // text.
        Assert.True(DataMgr.instance.coin >= 15);
        Assert.Contains($"<coin>{DataMgr.instance.coin}</coin>", File.ReadAllText(Game.SaveFile));
        Assert.Equal(DataMgr.instance.coin.ToString(), Host.Lookup("GameUI/Fight/CoinAndDiamond/coin/Text").GetComponent<Text>().text);
        Assert.NotNull(Object.FindObjectOfType<Agent>());
        // The merge also spawns a monster and adds at least 10 to the ice charge, while the board
        // ends full and without runs.
        Assert.True(StaticDataMgr.Ins.iceChargeSum >= 10);
        Assert.True(NoEmptyCell());
        Assert.False(HasRun(Board.allItems));
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void ReleasedOnNothingTheCardGoesBackAndAboveTheLineItLaunches()
    {
        var host = Game.StartLevel(d => d.level = 2);
        var card = Board.allItems[3, 3];
        Vector3 home = card.module.transform.localPosition;
        // Released far from any item, the card returns to its cell and to its original local
        // position.
        Drag(host, card, new Vector3(5, 300));
        host.Execute("wait 0.5");
        Assert.Same(card, Board.allItems[3, 3]);
        Assert.Equal(home, card.module.transform.localPosition);

        host.Execute("wait 0.5");
        int id = card.data.id;
        // Released high above the board, the card is used up and a monster named after its id
        // appears.
        Drag(host, card, new Vector3(270, 700));
        host.Execute("wait 4");
        Assert.False(card);
        var monster = Object.FindObjectOfType<Agent>();
        Assert.Equal("monster" + id, monster.name);
        Assert.True(NoEmptyCell());
    }

    [Fact]
    public void ALaunchedCardsQualityCountsAsMoreLevelsOfGrowth()
    {
        var host = Game.StartLevel(d => d.level = 2);
        var card = Board.allItems[3, 3];
        card.data.quality = 2;
        // The card's table row gives the base values and per-level growth used in the expected
        // health and attack.
        var row = TableDataMgr.Ins.cardList[card.data.id];
        Drag(host, card, new Vector3(270, 700));
        host.Execute("wait 1");
        var monster = Object.FindObjectOfType<Agent>();
        // level 1 and quality 2: three levels of growth
        Assert.Equal((int)row["life"] + 3 * (int)row["life_grow"], monster.configuration.maxHealth);
        Assert.Equal((int)row["attack"] + 3 * (int)row["attack_grow"], monster.attack);
    }

    [Fact]
    public void MergeMakesOneHigherCardWithTheQualityAndCoinRules()
    {
        var host = Game.StartLevel(d => d.level = 2);
        var row = TierTwoRow(quality: 1);
        int paid = 0;
        // Keeps only the first updateCoin value, which is the payment for this merge.
        EventCenter.AddListener<int>(EventType.updateCoin, n => { if (paid == 0) paid = n; });
        // Merges around the middle cell of the forged row, so the result lands in that middle
        // cell.
        row[1].CheckAroundBoom(false);
        host.Execute("wait 0.4");
        Item merged = Board.allItems[0, 1];
        Assert.Equal(3, merged.data.level);
        Assert.Equal((Board.randomSprites * 2).ToString(), merged.data.attrName);
        // Three cards of quality 1 give quality 3, shown as "+3".
        Assert.Equal(3, merged.data.quality);
        Assert.Equal("+3", merged.qualityText.text);
        host.Execute("wait 1");
        // floor(3 cards x 5 x the tier-2 multiplier 1.5)
        Assert.Equal(22, paid);
        // The merged card takes the next id in the card's list, cardIds[2].
        Assert.Equal(DataMgr.instance.cards.First(c => c.typeId == merged.data.typeId).cardIds[2], merged.data.id);
    }

    [Fact]
    public void WhatCountsAsARunAndTopTierCardsStayPut()
    {
        Game.StartLevel(d => d.level = 2);
        var g = Board.allItems;
        // checkThreeItem judges the given cells by position alone: a row of three plus one stray
        // cell gives 3, a 2x2 square gives nothing, a column of three gives 3 and a row of four
        // gives all 4.
        Assert.Equal(3, Board.checkThreeItem(new List<Item> { g[0, 0], g[0, 1], g[0, 2], g[1, 0] }).Count);
        Assert.Empty(Board.checkThreeItem(new List<Item> { g[0, 0], g[0, 1], g[1, 0], g[1, 1] }));
        Assert.Equal(3, Board.checkThreeItem(new List<Item> { g[0, 0], g[1, 0], g[2, 0] }).Count);
        Assert.Equal(4, Board.checkThreeItem(new List<Item> { g[0, 0], g[0, 1], g[0, 2], g[0, 3] }).Count);

        var row = TierTwoRow(0);
        // Sets the cards to the highest tier, one per background colour.
        foreach (var item in row) item.data.level = Board.backGroundColor.Length;
        row[1].CheckAroundBoom(false);
        Assert.True(row[1].data.hasCheck);
        Assert.Empty(Board.boomList);
        // At top tier the cell is marked as checked, nothing goes to boomList and the item stays
        // in place.
        Assert.Same(row[1], Board.allItems[0, 1]);
    }

    [Fact]
    public void ThirdMergeInARowShowsTheComboForTwoSeconds()
    {
        // A board (seed) on which the merge sets off no cascade that would show the combo again.
        var host = Game.StartLevel(d => d.level = 2, seed: 2);
        // Starts the combo count at 2, so this merge is the third in a row.
        Board.comnboCount = 2;
        TierTwoRow(0)[1].CheckAroundBoom(false);
        host.Execute("frames 1");
        Assert.True(Board.combo.activeSelf);
        Assert.Equal("3", Host.Lookup("GameUI/Fight/Combo/Text").GetComponent<Text>().text);
        host.Execute("wait 1.5");
        // The combo is still up after 1.5 seconds and gone by 2.5.
        Assert.True(Board.combo.activeSelf);
        host.Execute("wait 1");
        Assert.False(Board.combo.activeSelf);
    }

    [Fact]
    public void MergesChargeBothSkillBarsAndCountUses()
    {
        var host = Game.StartLevel(d => d.level = 2);
        StaticDataMgr.Ins.iceChargeSum = 90;
        StaticDataMgr.Ins.changeChargeSum = 90;
        TierTwoRow(0)[1].CheckAroundBoom(false);
        host.Execute("wait 0.1");
        // tier 2, three cards: the charge table gives 20
        Assert.True(StaticDataMgr.Ins.iceChargeSum >= 110);
        Assert.True(StaticDataMgr.Ins.changeChargeSum >= 110);
        host.Execute("wait 4");
        // Once the merge has settled, the ice text shows one use, the upgrade text is shown and
        // the ice charge bar is hidden.
        Assert.Equal("X1", Host.Lookup("GameUI/Fight/QiPan/Image/Diban/ice/Text").GetComponent<Text>().text);
        Assert.True(Host.Lookup("GameUI/Fight/QiPan/Image/Diban/change/Text").activeSelf);
        Assert.False(Host.Lookup("GameUI/Fight/QiPan/Image/Diban/ice/iceCharge").activeSelf);
    }

    [Fact]
    public void IceSkillFreezesTheTowersAndTheBattleForEightSeconds()
    {
        var host = Game.StartLevel(d => d.level = 2);
        // Gives the ice skill a full charge and one use, so the click fires it.
        StaticDataMgr.Ins.iceChargeSum = 100;
        StaticDataMgr.Ins.iceCount = 1;
        host.Execute("click GameUI/Fight/QiPan/Image/Diban/ice");
        Assert.True(Host.Lookup("Skill/scene_FX").activeSelf);
        foreach (Transform tower in Host.Lookup("tower").transform)
            Assert.Contains(tower.Cast<Transform>(), c => c.name == "ice(Clone)" && c.gameObject.activeSelf);
        Assert.True(Singleton<GameStateManager>.instance.isPaused);
        // The battle is paused through GameStateManager while time scale stays at 1, so the rest
        // of the game keeps running.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Host.Lookup("GameUI/Fight/QiPan/GameController").GetComponent<SoundEffect>().isPlaying);
        // Firing the skill empties its charge.
        Assert.Equal(0, StaticDataMgr.Ins.iceChargeSum);
        host.Execute("wait 8.2");
        Assert.False(Host.Lookup("Skill/scene_FX").activeSelf);
        // After 8.2 seconds the effect, the pause and every tower's ice clone are gone.
        Assert.False(Singleton<GameStateManager>.instance.isPaused);
        foreach (Transform tower in Host.Lookup("tower").transform)
            Assert.DoesNotContain(tower.Cast<Transform>(), c => c.name == "ice(Clone)");
    }

    [Fact]
    public void UpgradeSkillRaisesFiveLowestTierCards()
    {
        var host = Game.StartLevel(d => d.level = 2);
        host.Execute("wait 1");
        StaticDataMgr.Ins.changeChargeSum = 100;
        StaticDataMgr.Ins.changeCount = 1;
        // Cards that a merge has taken are still there while they fly to their core.
        int TierTwo() => Host.Lookup("GameUI/Fight/QiPan/GameController").GetComponentsInChildren<Item>(true).Count(i => i.data.level == 2);
        int before = TierTwo();
        host.Execute("click GameUI/Fight/QiPan/Image/Diban/change");
        // One use raises exactly five items to tier 2, counting inactive items too.
        Assert.Equal(before + 5, TierTwo());
        Assert.Equal("X0", Host.Lookup("GameUI/Fight/QiPan/Image/Diban/change/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void HoldingASkillShowsItsDescriptionUntilReleased()
    {
        var host = Game.StartLevel(d => d.level = 2);
        host.Execute("press GameUI/Fight/QiPan/Image/Diban/ice");
        host.Execute("hold 0.3");
        // The description is still hidden after 0.3 seconds of holding, shown after 0.6, and
        // hidden again on release.
        Assert.False(Host.Lookup("GameUI/Fight/QiPan/Image/Diban/ice/desc").activeSelf);
        host.Execute("hold 0.3");
        Assert.True(Host.Lookup("GameUI/Fight/QiPan/Image/Diban/ice/desc").activeSelf);
        host.Execute("release");
        Assert.False(Host.Lookup("GameUI/Fight/QiPan/Image/Diban/ice/desc").activeSelf);
    }

    [Fact]
    public void TabsSwitchPanelsOnlyFromTheirOpenLevels()
    {
        var host = Game.StartLevel(d => d.level = 1);
        host.Execute("wait 5");
        var tip = Host.Lookup("GameUI/Content/BtnCard/TxtCardTip");
        Assert.True(tip.activeSelf);
        // At level 1 the card tab shows its lock tip and lock sprite, and clicking it leaves the
        // team panel closed.
        Assert.Equal("第2关开放", tip.GetComponent<Text>().text);
        Assert.Equal("btn_group_lock", Host.Lookup("GameUI/Content/BtnCard/card").GetComponent<Image>().sprite.name);
        host.Execute("click GameUI/Content/BtnCard/card");
        Assert.False(Host.Lookup("GameUI/Team").activeSelf);

        host = Game.StartLevel(d => d.level = 3);
        host.Execute("wait 1");
        Assert.True(Host.Lookup("GameUI/Content/BtnFight/ImgSelected").activeSelf);
        host.Execute("click GameUI/Content/BtnCard/card");
        Assert.True(Host.Lookup("GameUI/Team").activeSelf);
        Assert.False(Host.Lookup("GameUI/Fight").activeSelf);
        Assert.True(Host.Lookup("GameUI/Content/BtnCard/ImgSelected").activeSelf);
        // From level 3 the card tab opens the team panel, hides the fight and stops the game from
        // running.
        Assert.False(Singleton<GameStateManager>.instance.isRunning);
        host.Execute("wait 0.5");
        host.Execute("click GameUI/Content/BtnEquip/equipment");
        Assert.True(Host.Lookup("GameUI/equip").activeSelf);
        Assert.False(Host.Lookup("GameUI/Team").activeSelf);
        host.Execute("wait 0.5");
        host.Execute("click GameUI/Content/BtnShop/shop");
        Assert.True(Host.Lookup("GameUI/shop").activeSelf);
        host.Execute("wait 0.5");
        // Each panel that was opened is reported with its name.
        Assert.Contains("\"panel_name\":\"team\"", Game.Events);
        Assert.Contains("\"panel_name\":\"equipment\"", Game.Events);
        Assert.Contains("\"panel_name\":\"shop\"", Game.Events);

        // Back on the fight, the cards follow the team as it now stands.
        DataMgr.instance.fightMonster[0] = 4;
        DataMgr.instance.monsterType.Add(4);
        // Puts type 4 in the first team slot and gives it a card built from its table card list.
        DataMgr.instance.cards.Add(new Card(4, 0, 1, 1, TableDataMgr.Ins.monsterType2Cards[4].ToArray(), 1));
        host.Execute("click GameUI/Content/BtnFight");
        Assert.True(Host.Lookup("GameUI/Fight").activeSelf);
        Assert.False(Host.Lookup("GameUI/shop").activeSelf);
        // Returning to the fight rebuilds the cells whose subscript is 0 with the new team's type.
        Assert.All(Board.allItems.Cast<Item>().Where(i => i.data.subscript == 0), i => Assert.Equal(4, i.data.typeId));
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void TutorialHandsShowTheFirstMoveAndLockInput()
    {
        var host = Game.StartLevel(d => d.level = 1, seed: 3);
        // On the tutorial board the input is locked from the start.
        Assert.True(Board.operationTime > 0);
        host.Execute("wait 1");
        var hand = Host.Lookup("GameUI/Fight/hand");
        Assert.True(hand.activeSelf);
        Vector3 first = hand.transform.localPosition;
        host.Execute("wait 2");
        // The hand is shown after 1 second, moves by 3 seconds and is hidden by 6.
        Assert.NotEqual(first, hand.transform.localPosition);
        host.Execute("wait 3");
        Assert.False(hand.activeSelf);

        host = Game.StartLevel(d => d.level = 5);
        Assert.True(Board.operationTime > 0);
        var clone = Host.Lookup("GameUI/Fight/QiPan/GameController/hand(Clone)");
        Assert.True(clone.activeSelf);
        host.Execute("wait 4");
        // At level 5 a hand clone appears on the board and is destroyed within 4 seconds.
        Assert.False(clone);
    }

    [Fact]
    public void LosingFocusSendsTheTimeInTheForeground()
    {
        var host = Game.StartLevel(d => d.level = 2);
        host.Execute("focus on");
        host.Execute("wait 12");
        host.Execute("focus off");
        host.Execute("frames 1");
        // Twelve seconds in focus are sent as an online_time event of 12 once focus is lost.
        Assert.Contains("{\"type\":\"online_time\",\"data\":{\"time\":12}}", Game.Events);
    }
}
