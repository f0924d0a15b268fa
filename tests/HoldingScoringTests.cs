/*
 * Plays a round and checks holding and scoring from input to result. A held object hangs on a
 * ConfigurableJoint with gravity off, the scroll sets its distance within limits, Z turns it, and
 * letting go restores gravity. An object hit by a held one scores when it reaches the ground, then
 * breaks into debris that is later merged into one mesh.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HoldingScoringTests : GameTest
{
    public HoldingScoringTests() => Do("click PlayButton", "wait 1");

    [Fact]
    public void AimedHoldableIsHeldScrolledTurnedAndDropped()
    {
        Do("aim Crate", "mouse down");
        var joint = Find<ConfigurableJoint>("Crate");
        Assert.NotNull(joint);
        Assert.False(Find<Rigidbody>("Crate").useGravity);
        Assert.Equal(Find("Player"), Find<HitNotifier>("Crate").localHolderFallback);

        // One scroll step gives 5 m, and the larger scrolls stop at 8 and 3, so the hold distance
        // is clamped to that range.
        Do("scroll 1");
        Assert.Equal("Hold Distance: 5.00 m", Text("DistanceText"));
        Do("scroll 5");
        Assert.Equal("Hold Distance: 8.00 m", Text("DistanceText"));
        Do("scroll -9");
        Assert.Equal("Hold Distance: 3.00 m", Text("DistanceText"));

        Do("hold Z", "release Z");
        // One frame of Z turns the joint's target by 5 degrees about y; the 2 is the number of
        // decimal places compared.
        Assert.Equal(5f, joint.targetRotation.eulerAngles.y, 2);

        // Releasing the mouse removes the joint, turns gravity back on and clears the distance
        // readout.
        Do("mouse up", "wait 0.1");
        Assert.Null(Find<ConfigurableJoint>("Crate"));
        Assert.True(Find<Rigidbody>("Crate").useGravity);
        Assert.Equal("", Text("DistanceText"));

        // The next object starts from no turn, not from the last one's.
        Do("aim Keyboard", "mouse down", "hold Z", "release Z");
        Assert.Equal(5f, Find<ConfigurableJoint>("Keyboard").targetRotation.eulerAngles.y, 2);
    }

    [Fact]
    public void AnObjectThatIsNotHoldableIsRefused()
    {
        Do("aim Desk", "mouse down");
        Assert.True(Logged("[Pickup] Failed: Desk does not have 'Holdable' tag."));
        Assert.Null(Find<ConfigurableJoint>("Desk"));
    }

    [Fact]
    public void HitObjectScoresItsFlightOnTheGroundAndBreaksIntoDebris()
    {
        // The held crate hits the monitor, the monitor is moved nine metres along z, and one frame
        // later it hits the ground.
        Do("aim Crate", "mouse down", "collide Crate Monitor 5", "move Monitor 0 3 9", "wait 0.1", "collide Monitor Ground 8");

        // 4.717 m of travel and an impact of 8: 0.943 + 4.
        Assert.Equal(4.943f, PlayerScore.Local.localTotalScore, 2);
        // The floating score shows one decimal.
        Assert.Equal("+4.9", Text("ScoreText"));
        Assert.True(Logged("[Audio] Hit at"));
        Assert.True(Logged("[Audio] Destruction at"));
        Do("wait 0.1");
        Assert.Null(Find("Monitor"));
        var debris = Find("DebrisContainer(Clone)");
        // The destroyed monitor leaves 27 debris pieces.
        Assert.Equal(27, debris.transform.childCount);

        Do("wait 5");
        Assert.Equal(0, debris.transform.childCount);
        // After five seconds the pieces are gone from the container and the combined mesh holds 24
        // vertices for each of the 27.
        Assert.Equal(27 * 24, Find<MeshFilter>("CombinedDebris").sharedMesh.vertexCount);
        Do("wait 2");
        // The floating score text is gone within 7.1 s of the hit.
        Assert.Null(Find("FloatingScore(Clone)"));
    }

    [Fact]
    public void GroundScoresOnlyOnceAndOnlyAfterAHeldHit()
    {
        // A ground hit with no earlier hit from a held object scores nothing and leaves the
        // monitor in place.
        Do("collide Monitor Ground 8");
        Assert.Equal(0f, PlayerScore.Local.localTotalScore);
        Assert.True(Shown("Monitor"));

        Do("aim Crate", "mouse down", "collide Crate Monitor 5");
        // A bounce in the same frame, before the object is gone, adds nothing.
        Physics.ReportCollision(Find<Collider>("Monitor"), Find<Collider>("Ground"), 8);
        Physics.ReportCollision(Find<Collider>("Monitor"), Find<Collider>("Ground"), 8);
        // Only the impact part, 4 for a strength of 8, is expected, since the monitor did not
        // travel.
        Assert.Equal(4f, PlayerScore.Local.localTotalScore, 3);
    }
}
