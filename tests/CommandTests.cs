/*
 * These tests play whole sessions through Play: each starts a fresh save with Play.Start, clicks
 * with button 0 to select and button 1 to give orders, then advances simulated time with Play.Run
 * or Simulation.Step. After that they check positions, the selection, health and the highlight
 * rings. The rings are child objects whose active flag Lit reads. The services reached through
 * PointClickServices.Instance and WaveSystem.Current are static and are set up by Play.Start, so
 * each test calls it first. Play's assembly attribute turns off parallel runs so those statics are
 * never shared between running tests.
 */
using System.Linq;
using Project.Source.Core;
using Project.Source.PointClick;
using Project.Source.PointClick.Commands;
using Project.Source.PointClick.Targets;
using Project.Source.PointClick.Test;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class CommandTests
{
    /// <summary>
    /// Transform.Find gives null for a missing child, so a renamed ring makes the test fail with an
    /// exception rather than read as unlit.
    /// </summary>
    static bool Lit(Component c, string ring) => c.transform.Find(ring).gameObject.activeSelf;

    [Fact]
    public void Selection_LeftClicksSelectGolem_HighlightTargets_AndGroundClears()
    {
        Play.Start();
        var golem = Play.Golem.GetComponent<SelectableUnit>();
        var villager = Play.Villagers[0];
        GameObject house = Play.Scene("BreedingHouse"), totem = Play.Scene("SacrificeTotem");

        // A left click on a unit's box collider selects it and lights its golem ring.
        Play.Click(0, golem);
        Assert.Same(golem, PointClickServices.Instance.Selection.Selected);
        Assert.True(golem.IsSelected && Lit(golem, "golem_selected_object"));

        // With the golem selected, left clicks on a villager and then on each building only move
        // the target highlight, one ring lit at a time, and the golem stays selected throughout.
        Play.Click(0, villager);
        Assert.True(Lit(villager, "unit_selection_object"));
        Play.Click(0, house.transform);
        Assert.True(Lit(house.transform, "building_selection_object"));
        Assert.False(Lit(villager, "unit_selection_object"));
        Play.Click(0, totem.transform);
        Assert.True(Lit(totem.transform, "building_selection_object"));
        Assert.False(Lit(house.transform, "building_selection_object"));
        Assert.Same(golem, PointClickServices.Instance.Selection.Selected);

        // A left click on empty ground at (6, 0, 6) clears the selection and turns off both the
        // golem's ring and the totem's ring.
        Play.Click(0, new Vector3(6, 0, 6));
        Assert.Null(PointClickServices.Instance.Selection.Selected);
        Assert.False(golem.IsSelected || Lit(golem, "golem_selected_object") || Lit(totem.transform, "building_selection_object"));
    }

    [Fact]
    public void Move_RightClickOnGround_WalksTheSelectedGolemThere()
    {
        Play.Start();
        Play.Click(0, Play.Golem);
        // A right click gives a move order to the ground point. Within 3 s the golem must be
        // within 0.5 of (5, 0, 5) with hasPath false, meaning it has arrived rather than still
        // walking.
        Play.Click(1, new Vector3(5, 0, 5));
        Play.Run(3f);
        Assert.True(Vector3.Distance(Play.Golem.transform.position, new Vector3(5, 0, 5)) < 0.5f);
        Assert.False(Play.Golem.GetComponent<NavMeshAgent>().hasPath);
    }

    [Fact]
    public void Escort_GolemFetchesTheVillager_WhichFollowsWithItsTopMarker()
    {
        Play.Start();
        var villager = Play.Villagers[0];
        Play.Click(0, Play.Golem);
        Play.Click(1, villager);
        // Following does not start on the click itself. The villager only follows after the golem
        // has walked to it during the 5 s below.
        Assert.False(villager.IsFollowingGolem);
        Play.Run(5f);

        Assert.True(villager.IsFollowingGolem);
        Assert.Contains(villager, Play.Golem.Followers);
        Assert.True(villager.transform.Find("unit_selection_top_object").gameObject.activeSelf);

        // Sending the golem 10 units away must bring the villager along, ending within 5 units of
        // the golem after 5 s.
        Play.Click(1, new Vector3(10, 0, 0));
        Play.Run(5f);
        Assert.True(Vector3.Distance(villager.transform.position, Play.Golem.transform.position) < 5f);
    }

    [Fact]
    public void Follow_RefusedForADeadVillager_AnotherGolemTakesTheFollowerFromTheFirst()
    {
        Play.Start();
        var first = Play.Golem;
        // After this spawn Play.Golem would throw, since it expects exactly one golem, so the test
        // keeps its own reference in first.
        var second = Game.SpawnAt("Golem", new Vector3(4, 0, 4)).GetComponent<GolemBehaviour>();
        VillagerBehaviour dead = Play.Villagers[0], villager = Play.Villagers[1];
        // RulesTests shows a villager starting at 40 of 40 health, so 40 damage kills it before
        // BeginFollow is tried.
        Play.Health(dead).TakeDamage(40f);
        dead.BeginFollow(first);
        Assert.False(first.HasFollower);

        // Following a second golem moves the villager to it: the follower counts go from (1, 0) to
        // (0, 1).
        villager.BeginFollow(first);
        villager.BeginFollow(second);
        Assert.Equal((0, 1), (first.Followers.Count, second.Followers.Count));
    }

    [Fact]
    public void BreedingHouse_FollowersCheckIn_OffspringAppearAtPreparation_OccupantsComeOut()
    {
        Play.Start();
        GameObject house = Play.Scene("BreedingHouse");
        var label = house.GetComponentInChildren<TMP_Text>();
        VillagerBehaviour[] first = Play.Villagers;
        // The house label counts checked-in villagers against 2 and starts at 0/2.
        Assert.Equal("0/2", label.text);

        foreach (string expected in new[] { "1/2", "2/2" })
        {
            // Each round escorts a villager that is still wandering and right-clicks the house.
            // Six seconds later the label must read 1/2, then 2/2.
            Play.Escort(Play.Villagers.First(v => v.CurrentState == VillagerStateId.Wandering));
            Play.Click(1, house.transform);
            Play.Run(6f);
            Assert.Equal(expected, label.text);
        }
        // first holds the three starting villagers, so the two checked in can still be counted
        // while they are hidden and their objects inactive.
        Assert.Equal(2, first.Count(v => v.CurrentState == VillagerStateId.Hidden && !v.gameObject.activeSelf));

        WaveSystem.Current.StartPreparation();
        Play.Run(0.1f);
        // Five villagers means two were added to the three starting ones. All five must be
        // wandering on the navmesh again, and the label resets to 0/2.
        Assert.Equal(5, Play.Villagers.Length);
        Assert.All(Play.Villagers, v => Assert.Equal(VillagerStateId.Wandering, v.CurrentState));
        Assert.All(Play.Villagers, v => Assert.True(v.GetComponent<NavMeshAgent>().isOnNavMesh));
        Assert.Equal("0/2", label.text);
    }

    [Fact]
    public void Sacrifice_FollowersAtTheTotemAreRemoved_GolemGains70MaxHealthEach_AndAWaveFollows()
    {
        Play.Start();
        VillagerBehaviour a = Play.Villagers[0], b = Play.Villagers[1];
        Play.Escort(a);
        Play.Escort(b);
        Play.Click(1, Play.Scene("SacrificeTotem").transform);
        // Steps at most 500 frames until both victims are gone; a || b uses Unity's object truth
        // test, which is false once an object is destroyed.
        for (int i = 0; i < 500 && (a || b); i++)
            Simulation.Step();
        // One heart-break effect per victim, the second after the ritual's interval.
        Assert.Single(Play.All<Transform>(), t => t.name == "health_break_fx(Clone)");
        // After 0.4 s more, both break effects exist.
        Play.Run(0.4f);
        Assert.Equal(2, Play.All<Transform>().Count(t => t.name == "health_break_fx(Clone)"));
        Play.Run(8f);

        Assert.False(a || b);
        Assert.Single(Play.Villagers);
        HealthComponent health = Play.Health(Play.Golem);
        // Max and current health must both be 440: at 70 per victim, as the test name states, that
        // is a 300 start plus 2 × 70.
        Assert.Equal(440f, health.MaxHealth);
        Assert.Equal(440f, health.CurrentHealth);
        // The ritual also starts wave 1.
        Assert.Equal(WaveSystem.WavePhase.Wave, WaveSystem.Current.Phase);
        Assert.Equal(1, WaveSystem.Current.CurrentWave);
    }

    [Fact]
    public void AttackOrder_RightClickOnAMonster_SendsTheGolemToHitIt()
    {
        Play.Start();
        GameObject monster = Game.SpawnAt("Enemy", new Vector3(-12, 0, -4));
        monster.GetComponent<NavMeshAgent>().speed = 0f;
        Play.Run(0.1f);
        // Speed is zeroed again after the first frames run, so the monster stays at (-12, 0, -4)
        // even if its start-up sets a speed.
        monster.GetComponent<NavMeshAgent>().speed = 0f;
        Play.Click(0, Play.Golem);
        Play.Click(1, monster.transform);
        Play.Run(6f);

        // The golem must end within 2.2 of the monster, and the monster must be destroyed or below
        // 50 health.
        Assert.True(Vector3.Distance(Play.Golem.transform.position, monster.transform.position) <= 2.2f);
        Assert.True(!monster || Play.Health(monster.transform).CurrentHealth < 50f);
    }

    [Fact]
    public void ExampleMoveHandler_MovesByMoveAndApproachCommandsFromClicks()
    {
        Play.Start();
        // A unit built from NavMeshMoveHandler, SelectableUnit and a BoxCollider; the collider is
        // also what Play.Click aims at.
        var unit = new GameObject("Scout");
        unit.transform.position = new Vector3(-4, 0, -12);
        unit.AddComponent<NavMeshMoveHandler>();
        unit.AddComponent<SelectableUnit>();
        unit.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        var post = new GameObject("Post");
        post.transform.position = new Vector3(4, 0, -14);
        post.AddComponent<ApproachTarget>();
        post.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);

        Play.Click(0, unit.transform);
        Assert.Same(unit.GetComponent<SelectableUnit>(), PointClickServices.Instance.Selection.Selected);
        Play.Click(1, new Vector3(-4, 0, -6));
        Play.Run(3f);
        Assert.True(Vector3.Distance(unit.transform.position, new Vector3(-4, 0, -6)) < 0.3f);

        Play.Click(1, post.transform);
        Play.Run(5f);
        float distance = Vector3.Distance(unit.transform.position, post.transform.position);
        // An approach order stops short of the post: the unit ends 1 to 1.6 away, not on it.
        Assert.InRange(distance, 1f, 1.6f);
        // The unselected golem never moved from the origin, so orders reached only the selected
        // unit.
        Assert.Equal(Vector3.zero, Play.Golem.transform.position);
    }
}
