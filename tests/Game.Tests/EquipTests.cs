/*
 * Drives the equipment screen of the level scene from end to end. Each test has OpenEquip write a
 * save with two added bag pieces, starts into level1 and taps UI paths through the host. It then
 * checks the tiles' sprites and text, DataMgr.instance's worn and bag lists, the stone count and
 * the save file read back from disk. Save re-reads the file on every use, so an assert sees what
 * the game had written by that tap.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EquipTests
{
    const string Equip = "GameUI/equip";
    /// <summary>
    /// Bag tiles live under this path as bagItem(Clone)#n, with n counting from 1 in the order of
    /// equipBagList.
    /// </summary>
    const string Bag = Equip + "/bag/equipments/scroll/Items";
    static string Text(string path) => Host.Lookup(path).GetComponent<Text>().text;
    static string Save => File.ReadAllText(Game.SaveFile);

    /// <summary>Two bag pieces: an iron sword (position 1, unseen) and a steel helmet (position 3).</summary>
    static Host OpenEquip(int stones = 0, bool open = true)
    {
        // Game.StartLevel writes this save on top of the defaults that checkDataMgr fills, starts
        // the player and waits until level1 is the active scene.
        var host = Game.StartLevel(d =>
        {
            d.level = 3;
            // strongNum is the stone count that strengthening spends and breaking down adds to.
            d.strongNum = stones;
            // Equip takes id, position and level here: the wear test finds id 8 worn at position
            // 3, and the save round trip reads a third argument of 3 back as lv.
            d.equipBagList.Add(new global::Equip(2, 1, 0));
            d.equipBagList.Add(new global::Equip(8, 3, 0) { is_new = 1 });
        });
        // With open set to false the screen stays shut, so the button badges can be checked before
        // it is opened.
        host.Execute("wait 1");
        if (open) host.Execute("click GameUI/Content/BtnEquip/equipment");
        return host;
    }

    [Fact]
    public void EquipmentScreenShowsTheBagTheWornPiecesAndTheTotals()
    {
        var host = OpenEquip();
        Assert.Equal("img_eqptframe_white", Host.Lookup(Bag + "/bagItem(Clone)#1").GetComponent<Image>().sprite.name);
        Assert.Equal("equip_2", Host.Lookup(Bag + "/bagItem(Clone)#1/Image").GetComponent<Image>().sprite.name);
        Assert.Equal("<color=#ffffff>铁剑</color>", Text(Bag + "/bagItem(Clone)#1/Text"));
        Assert.True(Host.Lookup(Bag + "/bagItem(Clone)#1/newEquip").activeSelf);
        Assert.False(Host.Lookup(Bag + "/bagItem(Clone)#2/newEquip").activeSelf);
        // Opening the screen must not have written an is_new of 0 anywhere in the save text after
        // the bag list's opening tag.
        Assert.DoesNotContain("<is_new>0</is_new>", Save.Split("<equipBagList>")[1]);
        Assert.Equal("equip_4", Host.Lookup(Equip + "/king/two/Item(Clone)/Image").GetComponent<Image>().sprite.name);
        Assert.Equal("<color=#55ff55>等级:1</color>", Text(Equip + "/king/two/Item(Clone)/Text"));
        // hp 0.02 + 0.04 x 3, atk 0.01 + 0.02 x 3, each at level 1
        Assert.Equal("14%", Text(Equip + "/king/attr/life/Text"));
        // The sums come to 0.02 + 0.12 = 0.14, shown as 14%, and 0.01 + 0.06 = 0.07, shown as 7%.
        Assert.Equal("7%", Text(Equip + "/king/attr/attack/Text"));
        // The fixture's Debug.sink collects each logged exception, so this fails on any script
        // error thrown while the screen was built.
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void TappingATileSelectsItAndShowsItsStats()
    {
        var host = OpenEquip();
        host.Execute("click " + Bag + "/bagItem(Clone)#2");
        Assert.True(Host.Lookup(Bag + "/bagItem(Clone)#2/selected").activeSelf);
        Assert.True(Host.Lookup(Equip + "/Info/bagInfo").activeSelf);
        // 6% is the bag helmet's quality 3 hp share of 0.06.
        Assert.Equal("6%", Text(Equip + "/Info/bagInfo/life/life"));
        host.Execute("click " + Equip + "/zhezhao");
        // After the tap on zhezhao, the worn tile in slot three opens onInfo, whose 4% is the 0.04
        // share of the piece worn there.
        host.Execute("click " + Equip + "/king/three/Item(Clone)");
        Assert.True(Host.Lookup(Equip + "/Info/onInfo").activeSelf);
        Assert.Equal("4%", Text(Equip + "/Info/onInfo/life/life"));
    }

    [Fact]
    public void WearingSwapsTheBagPieceWithTheWornOneOfItsPosition()
    {
        var host = OpenEquip();
        host.Execute("click " + Bag + "/bagItem(Clone)#2");
        host.Execute("click " + Equip + "/Info/bagInfo/on");
        // The ids swap while the level stays with the slot: id 8 is worn at level 1, and the piece
        // it replaced, id 5, goes back to bag index 1 at level 0.
        var worn = DataMgr.instance.equipList.First(e => e.position == 3);
        Assert.Equal(8, worn.id);
        Assert.Equal(1, worn.lv);
        Assert.Equal(5, DataMgr.instance.equipBagList[1].id);
        Assert.Equal(0, DataMgr.instance.equipBagList[1].lv);
        Assert.Equal("equip_8", Host.Lookup(Equip + "/king/three/Item(Clone)/Image").GetComponent<Image>().sprite.name);
        Assert.Equal("equip_5", Host.Lookup(Bag + "/bagItem(Clone)#2/Image").GetComponent<Image>().sprite.name);
        // helmet 8 is quality 3: hp 0.06 instead of 0.04
        Assert.Equal("16%", Text(Equip + "/king/attr/life/Text"));
        // The 16% is 14 less the old helmet's 4 plus the new one's 6, and wearing also closes
        // bagInfo.
        Assert.False(Host.Lookup(Equip + "/Info/bagInfo").activeSelf);
        // The slice between the equipList tags limits the check to the worn list, because id 8
        // also stood in the bag list before.
        Assert.Contains("<id>8</id>", Save.Split("<equipList>")[1].Split("</equipList>")[0]);
    }

    [Fact]
    public void BreakingDownAPieceGivesStonesAndRemovesIt()
    {
        var host = OpenEquip();
        host.Execute("click " + Bag + "/bagItem(Clone)#1");
        host.Execute("click " + Equip + "/Info/bagInfo/fenjie");
        // One frame is stepped before the asserts; a null for tile #2 then shows the bag was
        // rebuilt with a single tile.
        host.Execute("frames 1");
        Assert.Equal(10, DataMgr.instance.strongNum);
        Assert.Equal("10", Text(Equip + "/bag/strongCoin/Text"));
        Assert.Single(DataMgr.instance.equipBagList);
        Assert.Null(Host.Lookup(Bag + "/bagItem(Clone)#2"));
        Assert.Contains("<strongNum>10</strongNum>", Save);
    }

    [Fact]
    public void StrengtheningSpendsStonesAndRaisesTheWornPiece()
    {
        var host = OpenEquip(stones: 100);
        // With 100 stones the equipment button's red badge is on before the screen opens; with 5
        // in the next test it is off.
        Assert.True(Host.Lookup("GameUI/Content/BtnEquip/equipRed").activeSelf);
        host.Execute("click " + Equip + "/king/two/Item(Clone)");
        host.Execute("click " + Equip + "/zhezhao");
        // Slot two's tile was tapped first, so the panel that qianghua opens works on that piece:
        // a cost of 15 and a level 2 preview.
        host.Execute("click " + Equip + "/bag/qianghua/Btn");
        Assert.True(Host.Lookup(Equip + "/bag/strong").activeSelf);
        Assert.Equal("15", Text(Equip + "/bag/strong/strongBtn/Text"));
        Assert.Equal("<color=#55ff55>等级:2</color>", Text(Equip + "/bag/strong/ItemHigh/Text"));
        host.Execute("click " + Equip + "/bag/strong/strongBtn");
        // 100 - 15 = 85 stones; life then rises 4 points from 14% to 18%, and the next step's cost
        // reads 20.
        Assert.Equal(85, DataMgr.instance.strongNum);
        Assert.Equal(2, DataMgr.instance.equipList.First(e => e.position == 2).lv);
        Assert.Equal("<color=#55ff55>等级:2</color>", Text(Equip + "/king/two/Item(Clone)/Text"));
        Assert.Equal("18%", Text(Equip + "/king/attr/life/Text"));
        Assert.Equal("20", Text(Equip + "/bag/strong/strongBtn/Text"));
        Assert.Contains("<lv>2</lv>", Save.Split("<equipList>")[1]);
    }

    [Fact]
    public void StrengtheningWithTooFewStonesOrAtTheCapChangesNothing()
    {
        // Five stones are short of the 15 cost, so there is no red badge, while equipNew stays on
        // until the screen is opened.
        var host = OpenEquip(stones: 5, open: false);
        Assert.False(Host.Lookup("GameUI/Content/BtnEquip/equipRed").activeSelf);
        Assert.True(Host.Lookup("GameUI/Content/BtnEquip/equipNew").activeSelf);
        host.Execute("click GameUI/Content/BtnEquip/equipment");
        Assert.False(Host.Lookup("GameUI/Content/BtnEquip/equipNew").activeSelf);
        host.Execute("click " + Equip + "/bag/qianghua/Btn");
        // strongEnable shows that strengthening can't go ahead, and the tap changes neither the
        // stones nor any level.
        Assert.True(Host.Lookup(Equip + "/bag/strong/strongBtn/strongEnable").activeSelf);
        host.Execute("click " + Equip + "/bag/strong/strongBtn");
        Assert.Equal(5, DataMgr.instance.strongNum);
        Assert.All(DataMgr.instance.equipList, e => Assert.Equal(1, e.lv));

        // A piece at level 100 is at its cap.
        host = OpenEquip(stones: 1000, open: false);
        // Each OpenEquip is a fresh start. The first worn piece is set to 100 before the screen
        // opens, and the panel, with no worn tile tapped, is expected to act on it, so none of the
        // 1000 stones are spent.
        DataMgr.instance.equipList[0].lv = 100;
        host.Execute("click GameUI/Content/BtnEquip/equipment");
        host.Execute("click " + Equip + "/bag/qianghua/Btn");
        Assert.True(Host.Lookup(Equip + "/bag/strong/strongBtn/strongEnable").activeSelf);
        host.Execute("click " + Equip + "/bag/strong/strongBtn");
        Assert.Equal(1000, DataMgr.instance.strongNum);
        Assert.Equal(100, DataMgr.instance.equipList[0].lv);
    }
}
