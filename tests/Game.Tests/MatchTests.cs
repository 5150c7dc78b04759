// Match jobs on the host alone (scene NetworkProto): rounds, HUD, driving, nets, fish, shark, pickups, torpedo, shop,
// currents, camera, debug keys, caustics and menu switching, plus the player-ID rules the lobby rests on.
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = ShowdownMatchController.ERoundState;

/// <summary>
/// Every test here starts a fresh game with Game.Boot or Game.Match, then drives it through Game.Do
/// input steps and checks the resulting state, HUD text and log output on the host side.
/// </summary>
public class MatchTests
{
    [Fact]
    public void RoundsRunInOrderThenTheHostQuits()
    {
        Game.Boot();
        Game.HostLobby();
        var states = new List<State>();
        var menus = new List<string>();
        // The handler is attached only after StartMatch, so the recorded list starts at the first
        // transition seen from then on; the assertion below expects that to be RoundCountdown.
        Game.StartMatch(1);
        Game.Controller.OnStateChanged += s =>
        {
            // Repeated notifications of the same state are collapsed, so each transition is
            // recorded once.
            if (states.Count == 0 || states[states.Count - 1] != s) states.Add(s);
        };
        Assert.True(Game.Until(() =>
        {
            // Menus are sampled on every poll, with consecutive repeats dropped the same way,
            // until the host asks the engine to quit, which must happen within 40.
            var menu = UIController.Singleton ? UIController.Singleton.CurrentMenu.name : null;
            if (menu != null && (menus.Count == 0 || menus[menus.Count - 1] != menu)) menus.Add(menu);
            return EngineLoop.QuitRequested;
        }, 40));
        // Expected sequence: three rounds of countdown, active and ended, with a shopping phase
        // between each pair, then MatchComplete, for 3 × 3 + 2 + 1 = 12 states.
        var round = new[] { State.RoundCountdown, State.RoundActive, State.RoundEnded };
        var shop = new[] { State.Shopping };
        Assert.Equal(round.Concat(shop).Concat(round).Concat(shop).Concat(round).Append(State.MatchComplete), states);
        // Because repeats are dropped, countdown, play and round end all share GameHUD, and only
        // the shopping phase switches to ShopMenu.
        Assert.Equal(new[] { "GameHUD", "ShopMenu", "GameHUD", "ShopMenu", "GameHUD" }, menus);
        Assert.NotNull(GameObject.Find("MatchOverHUD"));

        // A state change out of order is refused.
        Assert.False(Game.Controller.StartNextRound());
        // The refusal is logged with both the expected and the actual state.
        Assert.True(Game.Logged("expected state to be RoundEnded, but it is MatchComplete"));
    }

    [Fact]
    public void HudShowsCountdownThenRoundLabelsAndLeaderboard()
    {
        Game.Boot();
        Game.HostLobby();
        Game.StartMatch(60);
        Assert.True(Game.Until(() => Game.Controller.RoundState == State.RoundCountdown, 1));
        // The short wait gives the HUD a frame to refresh before its labels are read.
        Game.Do("wait 0.1");
        Assert.Equal("3...", Game.Text("CountdownLabel"));
        // During the countdown only the countdown HUD exists; the round HUD replaces it once the
        // round is active.
        Assert.Null(GameObject.Find("RoundHUD"));
        Assert.True(Game.Until(() => Game.Controller.IsRoundActive, 4));
        Game.Do("wait 0.1");
        // With a 60-second round read 0.1 s after it starts, the timer must show
        // 59-point-something.
        Assert.StartsWith("Time: 59.", Game.Text("TimeLabel"));
        Assert.Equal("Score: 0", Game.Text("ScoreLabel"));
        Assert.Equal("Treasure: 0", Game.Text("TreasureLabel"));
        Assert.Null(GameObject.Find("CountdownHUD"));
        // The only leaderboard row is the host's own player, Ann, drawn green; the two-peer test
        // shows that the green colour marks the local player's row rather than first place.
        Assert.Equal("Ann", Game.Text("EntryName"));
        Assert.Equal(Color.green, Game.Find<Text>("EntryName").color);
    }

    [Fact]
    public void SubTurnsThrustsAndRespawnsAtTheNextCountdown()
    {
        Game.Match(6);
        var sub = Game.Sub;
        var spawn = sub.transform.position;
        // The short wait lets the sub settle before its heading and paint colour are recorded for
        // later comparison.
        Game.Do("wait 0.04");
        var heading = sub.transform.forward;
        var paint = sub.subBody.GetComponent<Renderer>().material;
        var color = paint.color;
        // Holding thrust for 1 s must set the replicated IsAccelerating flag and turn on the
        // bubble emission; releasing it clears both.
        Game.Do("hold ThrustAction", "wait 1");
        Assert.True(sub.state.IsAccelerating && sub.bubbles.emission.enabled);
        Game.Do("release ThrustAction", "wait 0.04");
        Assert.False(sub.state.IsAccelerating || sub.bubbles.emission.enabled);
        var moved = sub.transform.position - spawn;
        // The sub must have moved more than 1 unit, and along its negative forward axis.
        Assert.True(moved.magnitude > 1 && Vector3.Dot(moved, -sub.transform.forward) > 0);

        var angle = sub.angle;
        Game.Do("hold TurnLeftAction", "wait 0.5", "release TurnLeftAction");
        // Holding turn-left for 0.5 s adds 20 degrees to the angle, to one decimal place, which is
        // 40 degrees per second.
        Assert.Equal(angle + 20, sub.angle, 1);
        Game.Do("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
        // A positive Horizontal axis held for the same 0.5 s turns the other way and brings the
        // angle back to within 1.5 degrees of where it started.
        Assert.InRange(sub.angle, angle - 1.5f, angle + 1.5f);

        var body = sub.GetComponent<Rigidbody>();
        Game.Do("hold ThrustAction", "wait 1");
        var plain = body.velocity.magnitude;
        // Powerup index 0 is the speed powerup (see hasSpeedPowerup below); after another second
        // of thrust the speed must exceed 1.5 times the plain speed.
        sub.ActivatePowerup(0);
        Game.Do("wait 1", "release ThrustAction");
        Assert.True(body.velocity.magnitude > plain * 1.5f);
        // Turning away here means the heading check after respawn can only pass if the respawn
        // really restores the spawn rotation.
        Game.Do("hold TurnRightAction", "wait 1", "release TurnRightAction");

        // With 6-second rounds the next countdown must come within 12; the sub is back exactly at
        // its spawn point.
        Assert.True(Game.Until(() => Game.Controller.RoundState == State.RoundCountdown, 12));
        Game.Do("wait 0.04");
        Assert.Equal(spawn, sub.transform.position);
        Assert.True(Game.Until(() => Game.Controller.IsRoundActive, 4));
        Game.Do("wait 0.04");
        Assert.True(Vector3.Distance(heading, sub.transform.forward) < 0.01f);

        // Bumping another sub flashes the body red for 0.2 s.
        BoltNetwork.Instantiate(BoltPrefabs.Submarine, new SubmarineSetupToken { id = 9, color = Color.blue }, spawn + new Vector3(2, 0, 0), Quaternion.identity);
        Game.Do("wait 0.1");
        // A second sub with id 9 placed 2 units east overlaps ours, so the bump turns our paint
        // red.
        Assert.Equal(Color.red, paint.color);
        Game.Do("wait 0.2");
        Assert.Equal(color, paint.color);
    }

    /// Moves the sub in steps so that its propeller, where the net is drawn, reaches the point.
    static void DrawTo(Transform sub, Vector3 to, float step)
    {
        // Distances are measured from the propeller rather than the sub's origin, since that is
        // where the net point is drawn.
        var propeller = sub.GetComponent<SubmarineEntity>().subPropeller.transform;
        // Pinning the target to the propeller's height keeps every step horizontal; with any
        // vertical gap left, the 0.01 distance test could never be met.
        to.y = propeller.position.y;
        while (Vector3.Distance(propeller.position, to) > 0.01f)
        {
            var left = to - propeller.position;
            // Each move is at most one step, and the last one lands exactly on the target; for
            // example, 55 units at step 1.5 takes 36 full steps plus one of 1.0. A step of 100
            // jumps there in one move.
            sub.position += left.magnitude <= step ? left : left.normalized * step;
            // The wait after each move gives the net a frame to record the propeller's new
            // position.
            Game.Do("wait 0.02");
        }
    }

    [Fact]
    public void NetDropsOldPointsAndALoopCatchesTheFishInside()
    {
        Game.Match();
        var net = Game.Net;
        var sub = Game.Sub.transform;
        Game.Do("hold Space");
        DrawTo(sub, sub.position + new Vector3(0, 0, 55), 1.5f);
        // A 55-unit straight run fills the net to its 32-point cap, and a BaseIndex above 0 shows
        // that the oldest points were dropped by advancing the ring's start.
        Assert.Equal(32, net.state.PointCount);
        Assert.True(net.state.BaseIndex > 0);
        Game.Do("release Space", "wait 0.04");
        // Releasing Space clears every point.
        Assert.Equal(0, net.state.PointCount);

        Assert.True(Game.Until(() => NetworkCore.fishList.Count > 1, 2));
        var target = NetworkCore.fishList.Values.First();
        var outside = NetworkCore.fishList.Values.Last();
        var c = target.transform.position;
        // A step of 100 jumps the sub to the loop's start at (-7, -6) from the fish without
        // drawing, because Space is not yet held.
        DrawTo(sub, c + new Vector3(-7, 0, -6), 100);
        Game.Do("hold Space", "wait 0.04");
        // Around the fish and back down the west side; the newest edge runs from z + 2 to z - 4.
        foreach (var corner in new[] { new Vector3(6, 0, -6), new Vector3(6, 0, 6), new Vector3(-6, 0, 6), new Vector3(-6, 0, -4) })
            DrawTo(sub, c + corner, 2f);
        // The fish are pinned only after the loop is drawn, because they keep swimming while it is
        // drawn: the target goes back to the centre and the other fish goes to x - 7, west of the
        // loop's side at x - 6.
        target.transform.position = c;
        outside.transform.position = c + new Vector3(-7, 0, -3);
        // The last leg from (-6, -4) to (-6, -8) crosses the first edge, which runs along z - 6
        // from x - 7 to x + 6, and so closes the loop.
        DrawTo(sub, c + new Vector3(-6, 0, -8), 2f);
        Game.Do("release Space", "wait 0.04");
        // The catch scores at least one point, destroys only the enclosed fish and clears the net.
        Assert.True(Game.Me.state.Score >= 1);
        Assert.False(target);
        Assert.True(outside);
        Assert.Equal(0, net.state.PointCount);

        // With Net Length the ring holds 28 of its 32 slots; this loop starts at slot 30 and wraps past slot 0.
        Game.Me.state.Treasure = 3;
        Assert.True(Game.Sub.TryBuyUpgrade(UpgradeType.NetLength));
        var p = new Vector3(-10, 0, -35);
        DrawTo(sub, p + new Vector3(43.5f, 0, 0), 100);
        Game.Do("hold Space", "wait 0.04");
        // The 43.5-unit run back to p at 1.5 per step takes exactly 29 steps, filling the ring
        // before the loop's corners are drawn.
        DrawTo(sub, p, 1.5f);
        foreach (var corner in new[] { new Vector3(0, 0, 9), new Vector3(-9, 0, 9), new Vector3(-9, 0, 0.75f) })
            DrawTo(sub, p + corner, 1.5f);
        // The fish that stayed outside before is now placed inside this 9 by 9 loop.
        outside.transform.position = p + new Vector3(-4.5f, 0, 2);
        // The closing leg along z + 0.75 crosses the loop's first side, from p to p + (0, 0, 9),
        // at x = 0.
        DrawTo(sub, p + new Vector3(1, 0, 0.75f), 1.5f);
        Game.Do("release Space", "wait 0.04");
        Assert.False(outside);
    }

    [Fact]
    public void SchoolsSpawnFlockAvoidWallsAndClearAtRoundEnd()
    {
        Game.Match(20);
        // Forty-five fish must appear within a second, split into three schools.
        Assert.True(Game.Until(() => NetworkCore.fishList.Count == 45, 1));
        Assert.Equal(3, FishSpawner.SharedInstance.schools.Count);
        var fish = NetworkCore.fishList.Values.First().GetComponent<Fish>();
        var before = fish.transform.position;
        Game.Do("wait 1");
        Assert.NotEqual(before, fish.transform.position);
        // After a second of flocking the fish has moved, and its speed lies between 0.01 and the
        // school's MaxSpeed.
        Assert.InRange(fish.Velocity.magnitude, 0.01f, fish.school.MaxSpeed + 0.001f);

        // Heading straight at the east wall (layer 8), the fish turns away.
        fish.transform.position = new Vector3(37, 0, 0);
        fish.transform.forward = Vector3.right;
        // With zero steering passed in, only wall avoidance can change the heading, so any drop in
        // forward.x shows the fish turning from the wall.
        fish.Move(Vector3.zero);
        Assert.True(fish.transform.forward.x < 0.99f);

        // A school left with fewer than three fish dissolves.
        var school = FishSpawner.SharedInstance.schools.Values.First();
        var members = NetworkCore.fishList.Values.Select(e => e.GetComponent<Fish>()).Where(f => f.school == school).ToList();
        // Removing all but two members leaves the school below three fish.
        foreach (var member in members.Take(members.Count - 2)) school.RemoveFish(member);
        Assert.DoesNotContain(school, FishSpawner.SharedInstance.schools.Values);
        Game.Do("wait 0.04");
        // After one frame every member is destroyed, including the two that were never removed by
        // hand.
        Assert.All(members, member => Assert.False(member));

        // The spawner refills back to three schools within 17.
        Assert.True(Game.Until(() => FishSpawner.SharedInstance.schools.Count == 3, 17));
        Assert.True(Game.Until(() => !Game.Controller.IsRoundActive, 20));
        Game.Do("wait 0.04");
        // When the round ends, all fish, all schools and every School object are gone.
        Assert.Empty(NetworkCore.fishList);
        Assert.Empty(FishSpawner.SharedInstance.schools);
        Assert.Null(GameObject.Find("School(Clone)"));
    }

    [Fact]
    public void SharkWandersStrikesScoringSubsAndTorpedoesStunIt()
    {
        Game.Match();
        var shark = Object.FindObjectOfType<Shark>();
        var start = shark.transform.position;
        Game.Do("wait 1");
        Assert.Equal(SharkState.wandering, shark.GetSharkState());
        Assert.NotEqual(start, shark.transform.position);

        // A torpedo (with no fish in its way) stuns it while it wanders to a target and is spent; a sub entering
        // meanwhile is not struck.
        FishSpawner.SharedInstance.ClearAllFish();
        // The shark's turn speed is recorded so that the end of the test can check it is restored
        // after the stun and the strike.
        var turning = shark.Agent.angularSpeed;
        // A torpedo owned by player 1 is placed 8 units ahead of the shark along z.
        var torpedo = BoltNetwork.Instantiate(BoltPrefabs.Torpedo, new TorpedoSetupToken { playerId = 1 },
            shark.transform.position + new Vector3(0, 0, 8), Quaternion.identity);
        Assert.True(Game.Until(() => shark.GetSharkState() == SharkState.stunned, 2));
        // The torpedo is destroyed on the hit.
        Assert.False(torpedo);
        // A score of 20 makes the strike certain; the sub enters the proximity sphere at its edge.
        Game.Me.state.Score = 20;
        var sub = Game.Sub;
        // Enter puts the sub 9.3 units east of the shark, at the sub's own height.
        void Enter() { var s = shark.transform.position; sub.transform.position = new Vector3(s.x + 9.3f, sub.transform.position.y, s.z); }
        Enter();
        Game.Do("wait 0.1");
        // While stunned, the shark ignores a scoring sub inside its sphere.
        Assert.Equal(SharkState.stunned, shark.GetSharkState());
        // The sub is moved 20 units away so it is not already inside the sphere when the stun
        // ends.
        sub.transform.position += new Vector3(20, 0, 0);

        // After six seconds it wanders again, before it picks a target, and strikes the sub.
        Assert.True(Game.Until(() => shark.GetSharkState() == SharkState.wandering, 6.1f));
        Enter();
        // Re-entering must trigger a strike within 0.1 s of the shark waking.
        Assert.True(Game.Until(() => shark.GetSharkState() == SharkState.striking, 0.1f));
        Assert.True(Game.Until(() => sub.state.IsStunned, 2));
        Assert.Equal(SharkState.wandering, shark.GetSharkState());
        // After striking, the shark wanders again with its strike cooldown set and its turn speed
        // back at the value recorded before the stun.
        Assert.True((bool)Game.Get(shark, "_StrikeOnCooldown"));
        Assert.Equal(turning, shark.Agent.angularSpeed);
    }

    /// <summary>
    /// Sends a pickup event with any ID and picker, so tests can fake pickups the normal collision
    /// path would not produce; used for both powerups and treasure.
    /// </summary>
    static void Pickup(PickupEvent evnt, int id, NetworkId by)
    {
        evnt.ID = id;
        evnt.PickedUpBy = by;
        evnt.Send();
    }

    [Fact]
    public void PowerupPickupGivesItsEffectAndFreesTheSpawnPoint()
    {
        Game.Match();
        Powerup powerup = null;
        // Waits up to 2 for a powerup to exist and be Active.
        Assert.True(Game.Until(() => (powerup = Object.FindObjectOfType<Powerup>()) && powerup.State == Powerup.PowerupState.Active, 2));
        var sub = Game.Sub;
        sub.transform.position = powerup.transform.position;
        Game.Do("wait 0.1");
        Assert.Equal(Powerup.PowerupState.PickedUp, powerup.State);
        // typeIdx 0 must set the speed flag on the sub; any other index must set the torpedo flag.
        Assert.True((bool)Game.Get(sub, powerup.typeIdx == 0 ? "hasSpeedPowerup" : "hasTorpedoPowerup"));
        // The spawn slot is freed at the moment of pickup, not when the object is destroyed.
        Assert.DoesNotContain(true, (bool[])Game.Get(PowerupManager.Singleton, "occupiedLocations"));
        Game.Do("wait 1.1");
        // The picked-up powerup is destroyed within 1.1 s.
        Assert.False(powerup);

        // A pickup by an entity that is no sub removes the powerup alone.
        Game.Set(PowerupManager.Singleton, "nextSpawnTime", 0f);
        Assert.True(Game.Until(() => (powerup = Object.FindObjectOfType<Powerup>()) && powerup.State == Powerup.PowerupState.Active, 2));
        // The picker is the player entity, not its sub, so no powerup effect can be applied.
        Pickup(PowerupPickupEvent.Create(), powerup.ID, Game.Me.entity.NetworkId);
        Game.Do("wait 0.1");
        Assert.False(powerup);
        // No NullReferenceException is logged, and the spawn slot is freed here too.
        Assert.False(Game.Logged("NullReferenceException"));
        Assert.DoesNotContain(true, (bool[])Game.Get(PowerupManager.Singleton, "occupiedLocations"));
    }

    [Fact]
    public void TorpedoLaunchesAndAHitStunsTheSubForThreeSeconds()
    {
        Game.Match();
        var sub = Game.Sub;
        // Index 1 is the torpedo powerup.
        sub.ActivatePowerup(1);
        Game.Do("press Fire1");
        // The first press launches a torpedo owned by the host's player ID 1.
        Assert.Equal(1, Object.FindObjectOfType<TorpedoEntity>().owningPlayerId);
        Game.Do("press Fire1");
        // The second press leaves only one torpedo in the scene.
        Assert.Single(Object.FindObjectsOfType<TorpedoEntity>());

        // Another player's torpedo homes on our sub.
        BoltNetwork.Instantiate(BoltPrefabs.Torpedo, new TorpedoSetupToken { playerId = 9 },
            sub.transform.position + new Vector3(15, 0, 0), Quaternion.LookRotation(Vector3.right));
        Assert.True(Game.Until(() => sub.state.IsStunned, 2));
        var stunnedAt = sub.transform.position;
        Game.Do("hold ThrustAction", "wait 2");
        // Thrust held while stunned moves the sub less than 0.5 over 2 s.
        Assert.True(Vector3.Distance(stunnedAt, sub.transform.position) < 0.5f);
        // The stun ends within a further 1.5 s, after which thrust moves the sub more than 1 unit
        // in one second.
        Assert.True(Game.Until(() => !sub.state.IsStunned, 1.5f));
        Game.Do("wait 1", "release ThrustAction");
        Assert.True(Vector3.Distance(stunnedAt, sub.transform.position) > 1);
    }

    [Fact]
    public void TreasurePickupAddsTreasureAndScoreAndLeftoversGoNextRound()
    {
        Game.Match(3);
        var manager = Object.FindObjectOfType<TreasureManager>();
        // A spawn rate of 0.5 per player and a next spawn time of 0 produce at least two active
        // treasures within 2.
        Game.Set(manager, "spawnRatePerPlayer", 0.5f);
        Game.Set(manager, "nextSpawnTime", 0f);
        Treasure[] spawned = null;
        Assert.True(Game.Until(() => (spawned = Object.FindObjectsOfType<Treasure>().Where(t => t.State == Treasure.TreasureState.Active).ToArray()).Length >= 2, 2));
        var volumes = Object.FindObjectsOfType<TreasureSpawnVolume>().Select(v => v.GetComponent<Collider>());
        // Collider.ClosestPoint returns the point itself when the point is inside, so every
        // treasure must lie inside some spawn volume.
        Assert.All(spawned, t => Assert.Contains(volumes, v => v.ClosestPoint(t.transform.position) == t.transform.position));
        var treasure = spawned[0];
        Game.Sub.transform.position = treasure.transform.position;
        Game.Do("wait 0.1");
        Assert.Equal(Treasure.TreasureState.PickedUp, treasure.State);
        // Starting from zero, the player's treasure and score equal the picked treasure's values.
        Assert.Equal(treasure.treasureValue, Game.Me.state.Treasure);
        Assert.Equal(treasure.treasureScoreValue, Game.Me.state.Score);
        // A second pickup of the same treasure, as from another player, is ignored.
        Pickup(TreasurePickupEvent.Create(), treasure.ID, Game.Sub.entity.NetworkId);
        Game.Do("wait 1.1");
        Assert.False(treasure);
        // After 1.1 s the picked treasure is destroyed, while the untouched one remains.
        Assert.True(spawned[1]);
        Assert.False(Game.Logged("KeyNotFoundException"));

        Assert.True(Game.Until(() => Game.Controller.RoundState == State.RoundCountdown, 12));
        Assert.True(Game.Until(() => Game.Controller.IsRoundActive, 4));
        Game.Do("wait 0.04");
        // Treasure left over from the previous round is removed when the next round becomes
        // active.
        Assert.False(spawned[1]);
    }

    [Fact]
    public void ShopSellsUpgradesUntilMaxLevelAndTheyTakeEffect()
    {
        Game.Match(1);
        // Each T press adds 2 treasure (see DebugKeysAddTreasureAndScore), giving 6 for the shop.
        Game.Do("press T", "press T", "press T");
        Assert.True(Game.Until(() => Game.Controller.RoundState == State.Shopping, 6));
        Game.Do("wait 0.1");
        Assert.Equal("6", Game.Text("ShopTreasureValue"));
        // The shop's remaining time is read shortly after it opens and must lie between 2.5 and 3.
        Assert.InRange(float.Parse(Game.Text("ShopTimeValue")), 2.5f, 3f);
        Assert.Equal("0", Game.Text("SpeedUpButtonLevel"));
        Assert.Equal("3", Game.Text("SpeedUpButtonCost"));

        // Level 0 costs 3, so buying Speed Up leaves 6 - 3 = 3 treasure, raises the level to 1 and
        // raises the next cost to 6.
        Game.Do("click SpeedUpButton");
        Assert.Equal("3", Game.Text("ShopTreasureValue"));
        Assert.Equal("1", Game.Text("SpeedUpButtonLevel"));
        Assert.Equal("6", Game.Text("SpeedUpButtonCost"));
        // With 3 treasure against a cost of 6, the button is disabled and the cost label turns
        // dark red.
        Assert.False(Game.Find<Button>("SpeedUpButton").interactable);
        Assert.Equal(new Color(0.5f, 0f, 0f), Game.Find<Text>("SpeedUpButtonCost").color);
        // These two clicks leave no treasure, and with none left a Turn Speed purchase is refused.
        Game.Do("click NetLengthButton", "click TurnSpeedButton");
        Assert.Equal("0", Game.Text("ShopTreasureValue"));
        Assert.False(Game.Sub.TryBuyUpgrade(UpgradeType.TurnSpeed));

        Game.Me.state.Treasure = 100;
        // Switching menus away and back refreshes the shop so it shows the new treasure of 100.
        UIController.Singleton.SwitchToMenu("GameHUD");
        UIController.Singleton.SwitchToMenu("ShopMenu");
        Game.Do("click SpeedUpButton", "click SpeedUpButton", "click SpeedUpButton");
        Assert.Equal("Reached Max Level!", Game.Text("SpeedUpButtonBottomText"));
        Assert.False(Game.Find<Button>("SpeedUpButton").interactable);
        // The three clicks reach the maximum level and spend 16 treasure in total; buying once
        // more is refused.
        Assert.Equal(84, Game.Me.state.Treasure);
        Assert.False(Game.Sub.TryBuyUpgrade(UpgradeType.SpeedUp));

        var upgrades = UpgradeManager.Singleton.Upgrades;
        // At max level the sub's speed modifier is the last level's StatMod.
        Assert.Equal(upgrades[UpgradeType.SpeedUp].Levels.Last().StatMod, Game.Sub.GetUpgradeMod(UpgradeType.SpeedUp));
        Assert.True(Game.Until(() => Game.Controller.RoundState == State.RoundCountdown, 4));
        Game.Do("wait 0.04");
        // The Net Length upgrade bought in the shop takes effect by the next countdown: draw
        // distance equals the base distance times the first level's StatMod, to 3 decimal places.
        Assert.Equal(Game.Net.baseDrawDistance * upgrades[UpgradeType.NetLength].Levels[0].StatMod, Game.Net.drawDistance, 3);
    }

    [Fact]
    public void FanCurrentPushesSubsScaledByItsTween()
    {
        Game.Match();
        var current = Object.FindObjectOfType<Current>();
        var body = Game.Sub.GetComponent<Rigidbody>();
        Game.Sub.transform.position = current.transform.position;
        Game.Do("wait 0.5");
        // Half a second inside the current gives the sub a velocity along targetForce.
        Assert.True(Vector3.Dot(body.velocity, current.targetForce) > 0.5f);

        // Set to push every body, it pushes one whose collider sits on a child.
        current.onlySubs = false;
        // The crate's Rigidbody is on the parent while its only collider is on a child, so the
        // push must find the body through the child's collider.
        var crate = new GameObject("Crate").AddComponent<Rigidbody>();
        new GameObject("CratePart").AddComponent<BoxCollider>().transform.SetParent(crate.transform, false);
        crate.transform.position = current.transform.position;
        Game.Do("wait 0.5");
        Assert.True(Vector3.Dot(crate.velocity, current.targetForce) > 0.5f);

        // Forcing the fan's tween to 0 scales the push to nothing.
        Object.FindObjectOfType<SpinningFan>().tweenController.ForceValue(0);
        Game.Do("wait 0.02");
        body.velocity = Vector3.zero;
        Game.Do("wait 0.5");
        // Once stopped, the sub stays at rest inside the current.
        Assert.Equal(Vector3.zero, body.velocity);
    }

    [Fact]
    public void CameraFollowsFromAboveLeadingTheSub()
    {
        Game.Match();
        var camera = Object.FindObjectOfType<CameraScript>();
        Assert.Equal(Game.Sub.transform, camera.target);
        Game.Do("hold ThrustAction", "wait 2");
        var sub = Game.Sub.transform.position;
        var lead = camera.transform.position - sub;
        // The camera sits cameraHeight above the sub, to 0 decimal places.
        Assert.Equal(camera.cameraHeight, lead.y, 0);
        // Its horizontal offset points along the sub's velocity, so the camera leads the sub.
        Assert.True(Vector3.Dot(new Vector3(lead.x, 0, lead.z), Game.Sub.GetComponent<Rigidbody>().velocity) > 0);
    }

    [Fact]
    public void DebugKeysAddTreasureAndScore()
    {
        Game.Match();
        Game.Do("press T");
        // T adds 2 treasure and 2 score.
        Assert.Equal((2, 2), (Game.Me.state.Treasure, Game.Me.state.Score));
        Game.Do("press Y");
        // Y adds 10 score, bringing the total from 2 to 12.
        Assert.Equal(12, Game.Me.state.Score);
    }

    [Fact]
    public void WaterProjectorCyclesItsFrames()
    {
        Game.Match();
        var projector = Object.FindObjectOfType<WaterProjector>();
        var shown = new List<Texture>();
        // Twelve samples 0.02 apart record the projected texture, keeping only changes.
        for (int i = 0; i < 12; i++)
        {
            Game.Do("wait 0.02");
            var texture = projector.projector.material.GetTexture("_ShadowTex");
            if (shown.Count == 0 || shown[shown.Count - 1] != texture) shown.Add(texture);
        }
        var frames = projector.frames.ToList<Texture>();
        Assert.True(shown.Count >= 6);
        // At least six changes are seen, and each new texture is the frame after the previous one,
        // wrapping from the last frame to the first, so no frame is skipped at this sampling rate.
        for (int i = 1; i < shown.Count; i++) Assert.Equal(frames[(frames.IndexOf(shown[i - 1]) + 1) % frames.Count], shown[i]);
    }

    [Fact]
    public void UIControllerSwitchesMenusByName()
    {
        Game.Match();
        UIController.Singleton.SwitchToMenu("ShopMenu");
        Assert.NotNull(GameObject.Find("ShopMenu"));
        Assert.Null(GameObject.Find("GameHUD"));
        // An unknown menu name is logged and leaves the current menu as it was.
        UIController.Singleton.SwitchToMenu("Missing");
        Assert.True(Game.Logged("Could not switch to menu \"Missing\""));
        Assert.Equal("ShopMenu", UIController.Singleton.CurrentMenu.name);
    }

    [Fact]
    public void PlayerIdsAreUniqueAndADisconnectedIdStaysOut()
    {
        Game.Boot();
        Game.HostLobby();
        // ID 1 already belongs to the host's player, Ann; the duplicate is logged and the original
        // entry is kept.
        BoltNetwork.Instantiate(BoltPrefabs.Player, new PlayerSetupToken { Name = "Dup", ID = 1 });
        Assert.True(Game.Logged("but we already have a player by that ID"));
        Assert.Equal("Ann", NetworkCore.Players[1].Name);

        var gone = BoltNetwork.Instantiate(BoltPrefabs.Player, new PlayerSetupToken { Name = "Gone", ID = 7 });
        Assert.True(NetworkCore.Players.ContainsKey(7));
        // Destroying a player entity removes its ID from the player list.
        BoltNetwork.Destroy(gone.gameObject);
        Assert.False(NetworkCore.Players.ContainsKey(7));
        // Its ID stays barred: a new player with ID 7 is not added, and the rejection is logged.
        BoltNetwork.Instantiate(BoltPrefabs.Player, new PlayerSetupToken { Name = "Back", ID = 7 });
        Assert.False(NetworkCore.Players.ContainsKey(7));
        Assert.True(Game.Logged("with disconnected ID 7"));
    }
}
