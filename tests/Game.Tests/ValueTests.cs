// Jobs 13, 24, 25: the schooling behaviour assets, the Tweener and the protocol tokens.
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UdpKit;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks pure values: flocking steer vectors, Tweener timing and token serialisation.
/// </summary>
public class ValueTests
{
    [Fact]
    public void SchoolingBehavioursSteerFromNeighbours()
    {
        Game.Boot();
        // A School with default settings supplies MaxAccel for the expected vectors.
        var school = new GameObject("School").AddComponent<School>();
        Fish Make(float x, float z, float yaw)
        {
            var fish = new GameObject("Fish").AddComponent<Fish>();
            fish.transform.position = new Vector3(x, 0, z);
            fish.transform.rotation = Quaternion.Euler(0, yaw, 0);
            fish.school = school;
            return fish;
        }
        var me = Make(0, 0, 0);
        // Both neighbours face +x (yaw 90), at (2, 0) and (4, 2).
        var neighbours = new List<Transform> { Make(2, 0, 90).transform, Make(4, 2, 90).transform };

        var align = ScriptableObject.CreateInstance<AlignmentBehavior>().CalculateMove(me, neighbours);
        // Alignment averages the neighbours' forward vectors, which both point along +x.
        Assert.True(Vector3.Distance(align, Vector3.right) < 0.01f);
        // With no neighbours, alignment returns the fish's own forward, which is +z at yaw 0.
        Assert.Equal(Vector3.forward, ScriptableObject.CreateInstance<AlignmentBehavior>().CalculateMove(me, new List<Transform>()));

        var cohesion = ScriptableObject.CreateInstance<CohesionBehavior>().CalculateMove(me, neighbours);
        // Cohesion points to the neighbours' centre: ((2 + 4) / 2, (0 + 2) / 2) = (3, 1), minus
        // our position (0, 0), gives (3, 0, 1).
        Assert.True(Vector3.Distance(cohesion, new Vector3(3, 0, 1)) < 0.01f);

        // Both neighbours are inside TooCloseRadius (5) and push away; the steer is capped at MaxAccel.
        var separation = ScriptableObject.CreateInstance<SeparationBehavior>().CalculateMove(me, neighbours);
        Assert.True(separation.x < 0 && Mathf.Abs(separation.magnitude - school.MaxAccel) < 0.001f);

        var composite = ScriptableObject.CreateInstance<CompositeBehavior>();
        // The default weights combine all three behaviours.
        var sum = composite.CalculateMove(me, neighbours);
        composite.AlignWeight = composite.SeparationWeight = 0;
        // With only cohesion weighted, the result is its direction scaled to MaxAccel, and it
        // differs from the default-weight sum.
        Assert.True(Vector3.Distance(composite.CalculateMove(me, neighbours), new Vector3(3, 0, 1).normalized * school.MaxAccel) < 0.001f);
        Assert.NotEqual(sum, composite.CalculateMove(me, neighbours));
        // A school swimming higher up is pulled the same way, with no vertical part.
        foreach (var t in neighbours.Append(me.transform)) t.position += Vector3.up * 3;
        Assert.True(Vector3.Distance(composite.CalculateMove(me, neighbours), new Vector3(3, 0, 1).normalized * school.MaxAccel) < 0.001f);
    }

    [Fact]
    public void TweenerRepeatsStopsAndForces()
    {
        // A 2-second tween that does not repeat; before StartIncrementing, Update leaves the value
        // at 0.
        var once = new Tweener(2, Tweener.TweenRepeat.NoRepeat);
        once.Initialize();
        once.Update(1);
        Assert.Equal(0, once.Value);
        once.StartIncrementing();
        once.Update(1);
        // One second of a two-second tween gives 0.5.
        Assert.Equal(0.5f, once.Value, 3);
        once.Update(5);
        Assert.Equal(1, once.Value, 3);
        // Overshooting clamps the value at 1 and stops the tween.
        Assert.Equal(Tweener.TweenState.Stopped, once.State);

        var loop = new Tweener(2, Tweener.TweenRepeat.Loop);
        loop.StartIncrementing();
        loop.Update(2.5f);
        loop.Update(0.5f);
        // The 2.5 s step past the end restarts the tween at 0 without carrying the extra 0.5 s, so
        // the next 0.5 s step gives 0.5 / 2 = 0.25.
        Assert.Equal(0.25f, loop.Value, 3);

        var backwards = new Tweener(2, Tweener.TweenRepeat.LoopBackwards);
        backwards.StartDecrementing();
        backwards.Update(2.5f);
        Assert.Equal(Tweener.TweenState.Decrementing, backwards.State);
        backwards.Update(0.5f);
        // Decrementing past 0 restarts at 1 while still decrementing, and 0.5 s more gives 1 -
        // 0.25 = 0.75.
        Assert.Equal(0.75f, backwards.Value, 3);

        var pingPong = new Tweener(2, Tweener.TweenRepeat.PingPong);
        pingPong.StartIncrementing();
        pingPong.Update(2.5f);
        Assert.Equal(Tweener.TweenState.Decrementing, pingPong.State);
        pingPong.Update(0.5f);
        // PingPong turns at 1 into decrementing, giving 0.75 after 0.5 s; two further seconds
        // reach 0 and turn it back to incrementing.
        Assert.Equal(0.75f, pingPong.Value, 3);
        pingPong.Update(2);
        Assert.Equal(Tweener.TweenState.Incrementing, pingPong.State);

        pingPong.Stop();
        var kept = pingPong.Value;
        pingPong.Update(1);
        Assert.Equal(kept, pingPong.Value);
        pingPong.ForceValue(0.3f);
        Assert.Equal(0.3f, pingPong.Value);
        // Stop freezes the value; ForceValue sets it directly and leaves the tween stopped.
        Assert.Equal(Tweener.TweenState.Stopped, pingPong.State);
    }

    /// <summary>
    /// Writes the token to a packet, then reads a fresh instance from a new packet built on the
    /// written bytes, so only serialised fields survive.
    /// </summary>
    static T RoundTrip<T>(T token) where T : IProtocolToken, new()
    {
        var packet = new UdpPacket();
        token.Write(packet);
        var copy = new T();
        copy.Read(new UdpPacket(packet.ToArray()));
        return copy;
    }

    [Fact]
    public void TokensReadBackWhatTheyWrite()
    {
        var color = new Color(0.25f, 0.5f, 0.75f);
        var player = RoundTrip(new PlayerSetupToken { Name = "Ann", CustomColor = color, CustomShape = 5, ID = 3 });
        Assert.Equal(("Ann", color, 5, 3), (player.Name, player.CustomColor, player.CustomShape, player.ID));
        var sub = RoundTrip(new SubmarineSetupToken { color = color, id = 4 });
        Assert.Equal((color, 4), (sub.color, sub.id));
        // Nonzero high and low 32-bit halves check that all 64 bits of subEntityID round-trip.
        var net = RoundTrip(new NetSetupToken { playerID = 2, subEntityID = (5UL << 32) | 7, color = color });
        Assert.Equal((2, (5UL << 32) | 7, color), (net.playerID, net.subEntityID, net.color));
        var fish = RoundTrip(new FishSetupToken { id = 11, schoolID = 2 });
        Assert.Equal((11, 2), (fish.id, fish.schoolID));
        Assert.Equal(9, RoundTrip(new TorpedoSetupToken { playerId = 9 }).playerId);
        Assert.Equal(NetworkCore.ERoomStatus.InMatch, RoundTrip(new SeafloorLobbyToken { status = NetworkCore.ERoomStatus.InMatch }).status);
        var request = RoundTrip(new ConnectionRequestToken { name = "Bob", password = "pw" });
        Assert.Equal(("Bob", "pw"), (request.name, request.password));
        Assert.Equal(6, RoundTrip(new ConnectionAcceptToken { playerID = 6 }).playerID);
        Assert.Equal(42, RoundTrip(new ConnectionRejectToken { reason = 42 }).reason);
    }
}
