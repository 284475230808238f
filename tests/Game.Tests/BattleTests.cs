/*
 * Drives the battle side of a started level and checks it through its visible effects. Monsters
 * are launched by card id, then tested on movement, fighting, damage rules, poison, slowing,
 * shots, pause and level clearing, plus a few helper components used outside a level. Each test
 * starts from Game.StartLevel, which returns the host whose "wait", "frames" and "click" commands
 * advance simulated time or send input. Between steps the tests read shared singletons such as
 * MonsterManager, LevelManager, GameStateManager and DataMgr. Host.Lookup finds objects by
 * hierarchy path, so many asserts depend on the scene's object names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActionGameFramework.Health;
using Core.Health;
using Core.Utilities;
using TowerDefense.Affectors;
using TowerDefense.Agents;
using TowerDefense.Agents.Data;
using TowerDefense.Effects;
using TowerDefense.Game;
using TowerDefense.Level;
using TowerDefense.Towers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests
{
    /// <summary>
    /// Creates a monster from a card id through MonsterManager, passing the second argument as 0,
    /// and returns its Agent so tests can read its position and configuration.
    /// </summary>
    static Agent Launch(int cardId) => Singleton<MonsterManager>.instance.CreateMonster(cardId, 0);
    /// <summary>
    /// Evaluated on every access, so after each wait the list holds only the towers still present
    /// under the "tower" object.
    /// </summary>
    static List<Tower> Towers => Host.Lookup("tower").GetComponentsInChildren<Tower>().ToList();
    /// <summary>
    /// Passed as the damage source so direct TakeDamage calls count as hits from the tower side.
    /// </summary>
    static SimpleAlignment TowerSide => Singleton<LevelManager>.instance.towerAlignment;

    [Fact]
    public void MonsterWalksToTheTowersAndBothSidesFightUntilOneFalls()
    {
        var host = Game.StartLevel(d => d.level = 1);
        var monster = Launch(211);
        Vector3 start = monster.transform.position;
        // A launched monster starts exactly on the start node.
        Assert.Equal(Host.Lookup("node/start").transform.position, start);
        host.Execute("wait 1");
        Assert.True(monster.transform.position.x > start.x);
        host.Execute("wait 2");
        Assert.True(monster.configuration.currentHealth < monster.configuration.maxHealth);
        Assert.Contains(Towers, t => t.configuration.currentHealth < t.configuration.maxHealth);
        // Damage taken during the fight leaves at least one child under the health-change mount.
        Assert.True(Host.Lookup("GameUI/Fight/GoHpChgMount").transform.childCount > 0);
        host.Execute("wait 10");
        // Unity objects compare as false once destroyed, so this expects the monster dead within
        // the extra 10 seconds.
        Assert.False(monster);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void ArmorTakesAFixedAmountAndGuardBlocksAFewHits()
    {
        Game.StartLevel(d => d.level = 1);
        var heavy = Launch(111);
        heavy.TakeDamage(6, heavy.position, TowerSide, false);
        // Armor takes 2 from each hit: a hit of 6 costs 4, leaving 86 of 90.
        Assert.Equal(90 - (6 - 2), heavy.configuration.currentHealth);
        heavy.TakeDamage(1, heavy.position, TowerSide, false);
        // A hit of 1 is smaller than the armor and leaves health unchanged at 86.
        Assert.Equal(86, heavy.configuration.currentHealth);

        var knight = Launch(411);
        knight.TakeDamage(6, knight.position, TowerSide, false);
        // The first hit on this monster puts a shield clone under its firing point.
        Assert.NotNull(Host.Lookup("monster411/Visuals/FiringPoint/Soldier_shield(Clone)"));
        knight.TakeDamage(6, knight.position, TowerSide, false);
        knight.TakeDamage(6, knight.position, TowerSide, false);
        // two blocks of 5, then the whole hit
        Assert.Equal(80 - 1 - 1 - 6, knight.configuration.currentHealth);
        // After the two blocked hits the shield object is switched off, which is why the third hit
        // lands in full.
        Assert.False(Host.Lookup("monster411/Visuals/FiringPoint/Soldier_shield(Clone)").activeSelf);
    }

    [Fact]
    public void PoisonTowerPoisonsMonstersInRangeUntilTheyLeave()
    {
        var host = Game.StartLevel(d => d.level = 5);
        // Level 5 is expected to have at least one PoisonAffector among its towers.
        Assert.Contains(Host.Lookup("tower").GetComponentsInChildren<PoisonAffector>(), p => p != null);
        var monster = Launch(211);
        host.Execute("wait 0.2");
        // After only 0.2 seconds the monster has not yet been poisoned.
        Assert.Null(monster.GetComponent<AgentPoison>());
        host.Execute("wait 1.5");
        Assert.NotNull(monster.GetComponent<AgentPoison>());
        var inRange = monster.transform.position;
        var away = new Vector3(-50, 0, 0);
        // Moving it far to the left with zero speed keeps it out of the tower's range for the rest
        // of the test.
        monster.transform.position = away;
        monster.speed = 0;
        host.Execute("wait 1");
        // The poison outlasts leaving the range by at least a second and keeps costing health
        // during the next 1.2 seconds.
        Assert.NotNull(monster.GetComponent<AgentPoison>());
        float hp = monster.configuration.currentHealth;
        host.Execute("wait 1.2");
        Assert.True(monster.configuration.currentHealth < hp);
        host.Execute("wait 2");
        // It is gone within 4.2 seconds of leaving.
        Assert.Null(monster.GetComponent<AgentPoison>());

        // Leaving and coming back before its time runs out: after the last exit the poison ends
        // on time, and it stays on while the monster is back inside.
        monster.GetComponent<DamageCollider>().damageScale = 0;
        // Shots deal nothing through the collider, and the raised maximum keeps the monster alive
        // through the longer sequence.
        monster.configuration.SetMaxHealth(1000);
        foreach (var to in new[] { inRange, away, inRange, away }) { monster.transform.position = to; host.Execute("wait 0.5"); }
        host.Execute("wait 3.2");
        // Two in-and-out visits of 0.5 seconds each, then 3.7 seconds after the last exit: the
        // poison must be off.
        Assert.Null(monster.GetComponent<AgentPoison>());
        foreach (var to in new[] { inRange, away, inRange }) { monster.transform.position = to; host.Execute("wait 0.5"); }
        host.Execute("wait 3");
        // This sequence ends inside the range, so 3.5 seconds later the poison must still be on.
        Assert.NotNull(monster.GetComponent<AgentPoison>());
    }

    [Fact]
    public void PoisonStacksByItsStrongestFactor()
    {
        var host = Game.StartLevel(d => d.level = 1);
        // The pause holds the battle still; the asserts below expect the poison to keep ticking
        // anyway.
        Singleton<GameStateManager>.instance.Pause();
        var monster = Launch(311);
        var poison = monster.gameObject.AddComponent<AgentPoison>();
        poison.Initialize(2, 1, 5);
        poison.Initialize(7, 1, 5);
        float hp = monster.configuration.currentHealth;
        host.Execute("wait 1.05");
        // With factors 2 and 7 applied, one second costs 7: only the strongest factor counts, not
        // their sum.
        Assert.Equal(hp - 7, monster.configuration.currentHealth);
        poison.RemovePoison(7);
        host.Execute("wait 1");
        // With 7 removed the next second costs 2, so the total loss reaches 9.
        Assert.Equal(hp - 9, monster.configuration.currentHealth);
        poison.RemovePoison(2);
        host.Execute("frames 1");
        // Removing the last factor takes the component away within one frame.
        Assert.Null(monster.GetComponent<AgentPoison>());

        // One delayed removal ends a factor however often it was applied.
        poison = monster.gameObject.AddComponent<AgentPoison>();
        poison.Initialize(3, 1, 1);
        poison.Initialize(3, 1, 1);
        poison.DelayRemovePoison(3);
        host.Execute("wait 1.1");
        // A factor of 3 applied twice is gone 1.1 seconds after a single delayed removal.
        Assert.Null(monster.GetComponent<AgentPoison>());
    }

    [Fact]
    public void PoisonShotsPoisonTheirTargetAndHitThroughItsTrigger()
    {
        var host = Game.StartLevel(d => d.level = 6);
        var monster = Launch(311);
        // the plain tower's shots do nothing here; the poison shot's hit lands at half
        monster.GetComponent<DamageCollider>().damageScale = 0;
        // The collider scale of 0 cancels the plain tower's shots; the trigger scale halves the
        // poison shot's hit.
        monster.GetComponent<DamageTrigger>().damageScale = 0.5f;
        float max = monster.configuration.maxHealth;
        // Steps at most 90 frames until the poison appears.
        Game.FramesUntil(host, () => monster.GetComponent<AgentPoison>() != null, 90);
        Assert.NotNull(Host.Lookup("tower/tower13/attack/poisonShot(Clone)"));
        Assert.NotNull(monster.GetComponent<AgentPoison>());
        // A hit of 11 through a trigger scaled at 0.5 costs 5.5 health.
        Assert.Equal(max - 11 * 0.5f, monster.configuration.currentHealth);
        monster.transform.position = new Vector3(-50, 0, 0);
        monster.speed = 0;
        host.Execute("wait 1.1");
        // Out of range, the poison wears off within 1.1 seconds.
        Assert.Null(monster.GetComponent<AgentPoison>());
    }

    [Fact]
    public void DragonSlowsTheTowersInItsRangeUntilItLeaves()
    {
        var host = Game.StartLevel(d => d.level = 1);
        var dragon = Launch(511);
        host.Execute("wait 0.2");
        var gun = Towers[0].GetComponentInChildren<AttackAffector>();
        Assert.NotNull(Towers[0].GetComponent<TowerReduceSpeed>());
        // Within 0.2 seconds the first tower carries TowerReduceSpeed, and its gun's reduceSpeed
        // drops to 0.8.
        Assert.Equal(0.8f, gun.reduceSpeed);
        var inRange = dragon.transform.position;
        dragon.transform.position = new Vector3(-50, 0, 0);
        dragon.speed = 0;
        host.Execute("wait 2.5");
        Assert.Null(Towers[0].GetComponent<TowerReduceSpeed>());
        // With the dragon held out of range, the slow is removed within 2.5 seconds and the gun is
        // back at 1.
        Assert.Equal(1f, gun.reduceSpeed);

        // Out and back in: the slow holds while the dragon stays in range.
        dragon.transform.position = inRange;
        host.Execute("wait 0.5");
        dragon.transform.position = new Vector3(-50, 0, 0);
        host.Execute("wait 0.5");
        dragon.transform.position = inRange;
        host.Execute("wait 3.5");
        // The slow still holds 3.5 seconds after the dragon returns to range.
        Assert.Equal(0.8f, gun.reduceSpeed);

        // One delayed removal ends a slow however often it was applied.
        var slow = Towers[1].gameObject.AddComponent<TowerReduceSpeed>();
        slow.Initialize(1, 0.5f);
        slow.Initialize(1, 0.5f);
        slow.DelayRemoveSlow(0.5f);
        host.Execute("wait 1.1");
        // A slow applied twice to the second tower is gone within 1.1 seconds of one delayed
        // removal.
        Assert.Null(Towers[1].GetComponent<TowerReduceSpeed>());
    }

    [Fact]
    public void TowersShootAndTheShotHitsThroughTheMonstersZone()
    {
        var host = Game.StartLevel(d => d.level = 1);
        var monster = Launch(311);
        // A collider scale of 2 doubles each hit the monster takes.
        monster.GetComponent<DamageCollider>().damageScale = 2;
        float max = monster.configuration.maxHealth;
        const string fired = "tower/tower1/attack/shot(Clone)";
        // Steps up to 60 frames until the first tower's shot exists.
        Game.FramesUntil(host, () => Host.Lookup(fired) != null, 60);
        var shot = Host.Lookup(fired).GetComponent<DragonDamager>();
        Assert.Equal(6, shot.damage);
        int hits = 0;
        // Counts hits through the shot's hasDamaged event, so the test can step until the first
        // impact.
        shot.hasDamaged += _ => hits++;
        Game.FramesUntil(host, () => hits > 0, 30);
        // The shot's damage of 6 times the scale of 2 costs exactly 12.
        Assert.Equal(max - 12, monster.configuration.currentHealth);
        // the impact ends the shot at once
        Assert.False(shot);
    }

    [Fact]
    public void PauseHoldsTheBattleAndUnpauseLetsItGoOn()
    {
        var host = Game.StartLevel(d => d.level = 1);
        var monster = Launch(211);
        host.Execute("wait 0.5");
        Singleton<GameStateManager>.instance.Pause();
        // The position and health recorded after this point must hold for the 2 paused seconds.
        host.Execute("wait 0.5"); // a shot already on its way lands
        Vector3 at = monster.transform.position;
        float hp = monster.configuration.currentHealth;
        host.Execute("wait 2");
        Assert.Equal(at, monster.transform.position);
        Assert.Equal(hp, monster.configuration.currentHealth);
        Singleton<GameStateManager>.instance.Unpause();
        host.Execute("wait 1");
        // After unpausing, one second is enough for the monster to move again.
        Assert.NotEqual(at, monster.transform.position);
    }

    [Fact]
    public void BreakingTheLastTowerClearsTheLevelOnceAndLeadsToTheNext()
    {
        var host = Game.StartLevel(d => d.level = 1);
        int cleared = 0;
        // Counts how often the level's levelFailed event fires while the towers are broken.
        Singleton<LevelManager>.instance.levelFailed += () => cleared++;
        // Launches another card 214 monster each second, for at most 40 rounds, until no tower is
        // left.
        for (int i = 0; i < 40 && Towers.Count > 0; i++)
        {
            Launch(214);
            host.Execute("wait 1");
        }
        Assert.Empty(Towers);
        // The event fires exactly once, even though monsters keep arriving after the last tower
        // falls.
        Assert.Equal(1, cleared);
        host.Execute("wait 3");
        // Three seconds later the level has advanced to 2, and monster type 4 is among the
        // unlocked types.
        Assert.Equal(2, DataMgr.instance.level);
        Assert.Contains(4, DataMgr.instance.monsterType);
        Assert.True(Host.Lookup("GameUI/Fight/Card/card1").activeSelf);
        Assert.True(Host.Lookup("GameUI/Fight/Card/card2").activeSelf);
        // The first two card slots are shown and the third stays hidden.
        Assert.False(Host.Lookup("GameUI/Fight/Card/card3").activeSelf);
        Assert.True(Host.Lookup("GameUI/Fight/BtnToNext").activeSelf);
        string save = File.ReadAllText(Game.SaveFile);
        // The new level is written to the save file and reported as a group_level event.
        Assert.Contains("<level>2</level>", save);
        Assert.Contains("\"type\":\"group_level\",\"data\":{\"level\":2}", Game.Events);

        host.Execute("click GameUI/Fight/BtnToNext");
        host.Execute("frames 2");
        // The next level starts with two towers at full health and a board of 49 items.
        Assert.Equal(2, Towers.Count);
        Assert.All(Towers, t => Assert.Equal(t.configuration.maxHealth, t.configuration.currentHealth));
        Assert.Equal(49, Host.Lookup("GameUI/Fight/QiPan/GameController").GetComponentsInChildren<Item>().Length);
        Assert.Empty(Game.exceptions);
    }

    [Fact]
    public void ClearingTheSecondToLastLevelLeadsToTheLastAndTheLastStays()
    {
        var host = Game.StartLevel(d => d.level = 9);
        // Breaks every tower at once with a 10000 hit from the monster side, then waits 3 seconds
        // for the level change.
        void BreakTowers() { foreach (var t in Towers) t.TakeDamage(10000, t.position, Singleton<LevelManager>.instance.monsterAlignment, false); host.Execute("wait 3"); }
        BreakTowers();
        // Clearing level 9 moves on to 10.
        Assert.Equal(10, DataMgr.instance.level);
        Assert.True(Host.Lookup("GameUI/Fight/BtnToNext").activeSelf);
        host.Execute("click GameUI/Fight/BtnToNext");
        host.Execute("frames 2");
        Assert.Equal(3, Towers.Count);
        BreakTowers();
        // Clearing level 10 hides the next button, and the save file still holds 10.
        Assert.False(Host.Lookup("GameUI/Fight/BtnToNext").activeSelf);
        Assert.Contains("<level>10</level>", File.ReadAllText(Game.SaveFile));
    }

    [Fact]
    public void PoolsAndHelpersWorkWhenPlaced()
    {
        // Resets the runtime without starting a level, so these objects are built directly.
        Runtime.Reset();
        var pool = new GameObject("pool").AddComponent<ObjectPool>();
        var coin = pool.GetGameObject("coin");
        // The pool hands out a clone named after the requested key.
        Assert.Equal("coin(Clone)", coin.name);
        coin.tag = "coin";
        // The object is tagged with the key before it goes back to the pool; the next request must
        // return this same instance, active again.
        pool.SetGameObject(coin);
        Assert.False(coin.activeSelf);
        Assert.Same(coin, pool.GetGameObject("coin"));
        Assert.True(coin.activeSelf);

        var a = new GameObject("a").AddComponent<Rigidbody>();
        var b = new GameObject("b").AddComponent<Rigidbody>();
        b.transform.position = new Vector3(2, 4, 0);
        b.velocity = new Vector3(0, 2, 0);
        // Positions (0,0,0) and (2,4,0) average to (1,2,0).
        Assert.Equal(new Vector3(1, 2, 0), VectorHelper.FindAveragePosition(new[] { a, b }));
        // Velocities (0,0,0) and (0,2,0) average to (0,1,0).
        Assert.Equal(new Vector3(0, 1, 0), VectorHelper.FindAverageVelocity(new List<Rigidbody> { a, b }));

        var fx = new GameObject("fx");
        // The object stays inactive while both particle fields are set, so its activation sees
        // them filled.
        fx.SetActive(false);
        var selector = fx.AddComponent<MobileParticleSelector>();
        selector.defaultParticles = new GameObject("default").AddComponent<ParticleSystem>();
        selector.mobileParticles = new GameObject("mobile").AddComponent<ParticleSystem>();
        fx.SetActive(true);
        Assert.False(selector.defaultParticles.gameObject.activeSelf);
        // Here the default particles end up off and the mobile particles on.
        Assert.True(selector.mobileParticles.gameObject.activeSelf);

        var config = ScriptableObject.CreateInstance<AgentConfiguration>();
        config.agentPrefab = new GameObject("agent").AddComponent<Agent>();
        // A prefab set on an AgentConfiguration instantiates into an object that carries an Agent.
        Assert.NotNull(Object.Instantiate(config.agentPrefab).GetComponent<Agent>());
    }
}
