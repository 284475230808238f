/*
 * Checks the story scene and the level scene as they run in the player, then tries single
 * components and DOTween on their own. The scene tests start through Game.Start or
 * Game.StartLevel, move time with wait and frames commands and tap objects by hierarchy path. They
 * then read components, the Tree dump of SoundManger and the save file. The last two tests call
 * Runtime.Reset and build their own GameObjects, stepping time with Runtime.Step or Runtime.Run
 * rather than through a host.
 */
using System.IO;
using Core.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelSceneTests
{
    /// <summary>
    /// Looks up a hierarchy path with Host.Lookup and returns the component of type T on that
    /// object.
    /// </summary>
    static T Find<T>(string path) where T : Component => Host.Lookup(path).GetComponent<T>();

    [Fact]
    public void StoryTypesItsTextSlidesThePanelsAndLetsTheLevelIn()
    {
        // A start with no save shows the agreement, and agreeing leads to the Scenario scene.
        var host = Game.Start();
        host.Execute("wait 1");
        host.Execute("click Main/agreement/agree");
        host.Execute("wait 1.5");
        var text = Find<Text>("Scenario/panel/Text");
        // After 1.5 s the text is still typing, so only part of it shows.
        Assert.InRange(text.text.Length, 5, 30);
        host.Execute("click Scenario/over");
        // A press while the text is typing finishes it, and the finished text ends with an
        // ellipsis.
        Assert.EndsWith("...", text.text);
        // Each press in a stage's lead-in completes that stage.
        host.Execute("wait 0.5");
        host.Execute("click Scenario/over");
        // The last argument is a precision of one decimal place, so the panel counts as arrived
        // once its x rounds to 0.
        Assert.Equal(0, Host.Lookup("Scenario/panel/three").transform.localPosition.x, 1);
        host.Execute("click Scenario/over");
        // This press hides panel one and brings panel four in; the next one sets the button's
        // label and brings panel seven in.
        Assert.False(Host.Lookup("Scenario/panel/one").activeSelf);
        Assert.Equal(0, Host.Lookup("Scenario/panel/four").transform.localPosition.x, 1);
        host.Execute("click Scenario/over");
        Assert.Equal("进入战斗", Find<Text>("Scenario/Button").text);
        Assert.Equal(0, Host.Lookup("Scenario/panel/seven").transform.localPosition.x, 1);
        // The button leaves the story and reaches level1 within half a second.
        host.Execute("click Scenario/Button");
        host.Execute("wait 0.5");
        Assert.Equal("level1", SceneManager.GetActiveScene().name);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void LevelSceneHoldsItsScriptsAndLoadsCleanly()
    {
        Game.StartLevel(d => { });
        // Every listed object must exist in the level scene: the UI roots under GameUI as well as
        // the managers and cameras at the top level.
        foreach (var path in new[] { "GameUI/Fight/QiPan/GameController", "GameUI/Team", "GameUI/equip", "GameUI/shop", "GameUI/lottery",
                                     "GameUI/Content", "GameUI/Fight/CoinAndDiamond", "GameUI/Fight/GuanKa", "GameUI/Fight/duihua", "node", "tower",
                                     "GameManager", "GameStateManager", "LevelManager", "Reporter", "Camera_001", "Camera_UI" })
            Assert.NotNull(Host.Lookup(path));
        Assert.NotNull(Find<TowerDefense.Game.Skill>("GameUI/Fight/QiPan/GameController"));
        Assert.NotNull(Find<ReporterGUI>("Reporter"));
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void LevelStripShowsPassedCurrentAndFutureLevels()
    {
        // For level 7, tiles 1, 2 and 3 take three different sprites, tile 4 reads 9, and the
        // progress fill stands at a quarter.
        Game.StartLevel(d => d.level = 7);
        Assert.Equal("icon_level_di02", Find<Image>("GameUI/Fight/GuanKa/jindu/1").sprite.name);
        Assert.Equal("icon_level_di01", Find<Image>("GameUI/Fight/GuanKa/jindu/2").sprite.name);
        Assert.Equal("icon_level_di03", Find<Image>("GameUI/Fight/GuanKa/jindu/3").sprite.name);
        Assert.Equal("9", Find<Text>("GameUI/Fight/GuanKa/jindu/4/Text").text);
        Assert.Equal(0.25f, Find<Image>("GameUI/Fight/GuanKa/jindu/Image").fillAmount);
        // bg is the boss warning: it is off on this level and on at level 5 in the next test.
        Assert.False(Host.Lookup("GameUI/Fight/GuanKa/bg").activeSelf);
    }

    [Fact]
    public void BossLevelWarningComesWithItsLoopAndGoes()
    {
        var host = Game.StartLevel(d => d.level = 5);
        Assert.True(Host.Lookup("GameUI/Fight/GuanKa/bg").activeSelf);
        // Tree lists the audio sources on SoundManger, so the warning loop appears as a looping
        // entry.
        Assert.Contains("Audio(BossWaring, looping)", host.Tree("SoundManger"));
        // An effect played after one pass of the loop takes another source.
        host.Execute("wait 1.2");
        MySoundManager.Insatnce.PlaySound("button");
        Assert.Contains("Audio(BossWaring, looping)", host.Tree("SoundManger"));
        // After 2.5 s in all, the warning hides and its loop is gone from the sources.
        host.Execute("wait 1.3");
        Assert.False(Host.Lookup("GameUI/Fight/GuanKa/bg").activeSelf);
        Assert.DoesNotContain("Audio(BossWaring, looping)", host.Tree("SoundManger"));
    }

    [Fact]
    public void TutorialBubbleOpensAtOnceOnLevelOneAndEveryFifteenSecondsLater()
    {
        var host = Game.StartLevel(d => d.level = 1);
        // On level 1 the bubble is open as soon as the scene is up.
        Assert.True(Host.Lookup("GameUI/Fight/duihua/bubble").activeSelf);
        Assert.StartsWith("通过替换兵的位置", Find<Text>("GameUI/Fight/duihua/bubble/Text").text);

        host = Game.StartLevel(d => d.level = 2);
        Assert.False(Host.Lookup("GameUI/Fight/duihua/bubble").activeSelf);
        // On level 2 it starts closed and is open after 10.5 more seconds, with king_idle's
        // animator on its atk state.
        host.Execute("wait 10.5");
        Assert.True(Host.Lookup("GameUI/Fight/duihua/bubble").activeSelf);
        Assert.Equal("atk", Find<Animator>("king_idle").playing);
    }

    [Fact]
    public void SoundsFollowTheSwitchesAndEffectSourcesAreReused()
    {
        var host = Game.StartLevel(d => { });
        var sound = MySoundManager.Insatnce;
        Assert.Contains("Audio(Kitten-Combat_Looping, looping)", host.Tree("SoundManger"));
        // The first coin sound adds a source; after 1.5 s it has ended, and the second coin sound
        // reuses it rather than adding one.
        sound.PlaySound("coin");
        int sources = Host.Lookup("SoundManger").GetComponents<AudioSource>().Length;
        host.Execute("wait 1.5");
        sound.PlaySound("coin");
        Assert.Equal(sources, Host.Lookup("SoundManger").GetComponents<AudioSource>().Length);
        // With soundOn false, PlaySound adds nothing, so the effect's name never appears in the
        // tree.
        DataMgr.instance.soundOn = false;
        sound.PlaySound("complex");
        Assert.DoesNotContain("complex", host.Tree("SoundManger"));

        var effect = Find<SoundEffect>("GameUI/Fight/QiPan/GameController");
        DataMgr.instance.soundOn = true;
        // Setting isPlaying starts the AudioSource on the next frame, and the flag is back to
        // false once 3 s have passed.
        effect.isPlaying = true;
        host.Execute("frames 1");
        Assert.True(Find<AudioSource>("GameUI/Fight/QiPan/GameController").isPlaying);
        host.Execute("wait 3");
        Assert.False(effect.isPlaying);
    }

    [Fact]
    public void SettingsSwitchMusicAndSoundAndSaveOnlyWhenChanged()
    {
        var host = Game.StartLevel(d => { });
        host.Execute("click GameUI/Fight/CoinAndDiamond/setting/on");
        Assert.True(Host.Lookup("GameUI/Fight/CoinAndDiamond/SettingRel").activeSelf);
        // Closing settings with nothing changed must not rewrite the save, so the file's last
        // write time stays the same.
        var stamp = File.GetLastWriteTimeUtc(Game.SaveFile);
        host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/Btn");
        Assert.Equal(stamp, File.GetLastWriteTimeUtc(Game.SaveFile));

        // Tapping off and then on reopens the settings panel.
        host.Execute("click GameUI/Fight/CoinAndDiamond/setting/off");
        host.Execute("click GameUI/Fight/CoinAndDiamond/setting/on");
        // Turning music off drops the looping background source at once and shows the Off button.
        host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/music/On/Btn");
        Assert.False(DataMgr.instance.musicOn);
        Assert.True(Host.Lookup("GameUI/Fight/CoinAndDiamond/SettingRel/background/music/Off/Btn").activeSelf);
        Assert.DoesNotContain("looping", host.Tree("SoundManger"));
        host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/sound/On/Btn");
        Assert.False(DataMgr.instance.soundOn);
        host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/Btn");
        Assert.False(Host.Lookup("GameUI/Fight/CoinAndDiamond/SettingRel").activeSelf);
        // The change is written to the save when the panel closes.
        Assert.Contains("<musicOn>false</musicOn>", File.ReadAllText(Game.SaveFile));

        host.Execute("click GameUI/Fight/CoinAndDiamond/setting/off");
        host.Execute("click GameUI/Fight/CoinAndDiamond/setting/on");
        host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/music/Off/Btn");
        Assert.Contains("looping", host.Tree("SoundManger"));
        // The Quit tap is expected to make Execute return false, as the disagree tap does, and by
        // then the save holds musicOn true again.
        Assert.False(host.Execute("click GameUI/Fight/CoinAndDiamond/SettingRel/background/Quit"));
        Assert.Contains("<musicOn>true</musicOn>", File.ReadAllText(Game.SaveFile));
    }

    [Fact]
    public void TopBarShowsTotalsAddsCoinsAndRaisesBadges()
    {
        // 1000 stones turn the equipment badge on; the card badge stays off until the cardRed
        // event.
        var host = Game.StartLevel(d => { d.level = 3; d.coin = 50; d.diamond = 7; d.strongNum = 1000; });
        Assert.Equal("50", Find<Text>("GameUI/Fight/CoinAndDiamond/coin/Text").text);
        Assert.Equal("7", Find<Text>("GameUI/Fight/CoinAndDiamond/diamoned/Text").text);
        Assert.True(Host.Lookup("GameUI/Content/BtnEquip/equipRed").activeSelf);
        Assert.False(Host.Lookup("GameUI/Content/BtnCard/cardRed").activeSelf);

        // updateCoin adds its argument to the coins, 50 + 100 = 150, and saves.
        EventCenter.Broadcast(EventType.updateCoin, 100);
        Assert.Equal("150", Find<Text>("GameUI/Fight/CoinAndDiamond/coin/Text").text);
        Assert.Contains("<coin>150</coin>", File.ReadAllText(Game.SaveFile));
        EventCenter.Broadcast(EventType.cardRed);
        Assert.True(Host.Lookup("GameUI/Content/BtnCard/cardRed").activeSelf);
        // A change made directly on DataMgr shows on screen only after coinAndDiamoned is
        // broadcast.
        DataMgr.instance.diamond = 9;
        EventCenter.Broadcast(EventType.coinAndDiamoned);
        Assert.Equal("9", Find<Text>("GameUI/Fight/CoinAndDiamond/diamoned/Text").text);

        Assert.False(Host.Lookup("GameUI/Content/moneyBag").activeSelf);
        // Lowering StaticDataMgr.Ins.coinTimeOnline by 120 lets the money bag appear within the
        // 15.5 s wait.
        StaticDataMgr.Ins.coinTimeOnline -= 120;
        host.Execute("wait 15.5");
        Assert.True(Host.Lookup("GameUI/Content/moneyBag").activeSelf);
    }

    [Fact]
    public void SmallComponentsWorkWhenPlaced()
    {
        // Starts from a reset runtime, where time moves only through Runtime.Step and Runtime.Run.
        Runtime.Reset();
        var camera = new GameObject("cam").AddComponent<Camera>();
        camera.orthographicSize = 5;
        Screen.SetResolution(1080, 2340, false);
        camera.gameObject.AddComponent<CameraAutoFix>();
        // CameraAutoFix sets the size to 18 x 0.5625 / (width / height): 10.125 / (1080 / 2340) =
        // 21.9375, checked to three decimals.
        Assert.Equal(18 * 0.5625f / (1080f / 2340f), camera.orthographicSize, 3);
        camera.gameObject.AddComponent<ScreenInit>();
        Runtime.Step(0.1f);
        // After one step, ScreenInit has halved the width from 1080 to 540.
        Assert.Equal(540, Screen.width);

        var spinner = new GameObject("spin").AddComponent<Rotate>();
        Runtime.Step(0.1f);
        Runtime.Step(0.1f);
        // Two 0.1 s steps turn the object 20 degrees about y, a rate of 100 degrees per second.
        Assert.Equal(20, spinner.transform.eulerAngles.y, 1);

        var reporterGo = new GameObject("Reporter");
        var reporter = reporterGo.AddComponent<Reporter>();
        var lines = new System.Collections.Generic.List<string>();
        // The reporter's output goes into lines, so the logged hello can be found there after a
        // step.
        reporter.output = lines.Add;
        reporter.show = true;
        reporterGo.AddComponent<ReporterGUI>();
        Debug.Log("hello");
        Runtime.Step(0.1f);
        Assert.Contains(lines, l => l.Contains("hello"));

        var page = new GameObject("page").AddComponent<SimpleMainMenuPage>();
        // Without a canvas, Hide deactivates the page; once a canvas is set, Hide disables that
        // canvas.
        page.Hide();
        Assert.False(page.gameObject.activeSelf);
        page.canvas = page.gameObject.AddComponent<Canvas>();
        page.Show();
        page.Hide();
        Assert.False(page.canvas.enabled);
        // The animated page is driven through IMainMenuPage, whose Hide and Show switch its
        // GameObject off and on.
        var animated = new GameObject("animated").AddComponent<BasicAnimatingMainMenuPage>();
        ((IMainMenuPage)animated).Hide();
        Assert.False(animated.gameObject.activeSelf);
        ((IMainMenuPage)animated).Show();
        Assert.True(animated.gameObject.activeSelf);
    }

    [Fact]
    public void TweensCompleteWithTheirCallbackAndSequencesRunInOrder()
    {
        Runtime.Reset();
        var t = new GameObject("t").transform;
        var order = new System.Collections.Generic.List<string>();
        var s = DOTween.Sequence();
        // A moves x to 10 over 1 s at a linear rate, a 0.5 s interval follows, and then B scales
        // to 2 over 1 s.
        s.Append(t.DOLocalMoveX(10, 1).SetEase(Ease.Linear).OnStart(() => order.Add("a start")).OnComplete(() => order.Add("a done")));
        s.AppendInterval(0.5f);
        s.Append(t.DOScale(2, 1).OnStart(() => order.Add("b start")));
        s.OnComplete(() => order.Add("all done"));
        // At 0.5 s the linear move is half done, so x is 5 to the nearest whole number.
        Runtime.Run(0.5f);
        Assert.Equal(5, t.localPosition.x, 0);
        // At 1.3 s A has finished and the interval is running, so B has neither started nor
        // changed the scale.
        Runtime.Run(0.8f);
        Assert.Equal(new[] { "a start", "a done" }, order);
        Assert.Equal(1, t.localScale.x);
        // Complete jumps to the end, firing B's start and then the sequence's completion, and
        // leaves the scale at 2.
        s.Complete();
        Assert.Equal(new[] { "a start", "a done", "b start", "all done" }, order);
        Assert.Equal(2, t.localScale.x);
        Assert.False(s.IsPlaying());
    }
}
