/*
 * Checks the hex geometry helpers without starting the game. It covers direction indexes against
 * movementDeltas and rotationAxes, jump pivots, and grid snapping.
 */
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class HexUtilitiesTests
{
    [Fact]
    public void DirectionsMatchTheirDeltasInWorldAndScreenSpaceAndWrapBetweenFiveAndZero()
    {
        for (int i = 0; i < 6; i++)
        {
            Vector3 delta = HexUtilities.movementDeltas[i];
            Assert.Equal(i, HexUtilities.GetNearest60DegreeAngle(delta, false));
            // Screen space gives the world x and z as x and y, and both forms must map to the same
            // index.
            Assert.Equal(i, HexUtilities.GetNearest60DegreeAngle(new Vector3(delta.x, delta.z, 0), true));
            // A positive roll about the direction's axis tips the top of the piece toward the delta.
            Assert.True((Quaternion.AngleAxis(90, HexUtilities.rotationAxes[i]) * Vector3.up - delta.normalized).magnitude < 1e-4f);
        }
        // The vector (100, -20) is about 11° below direction 0, so it rounds to 0. The vector
        // (100, -70) is about 35° below, past the 30° midpoint, so it wraps round to 5 rather than
        // to -1.
        Assert.Equal(0, HexUtilities.GetNearest60DegreeAngle(new Vector3(100, -20, 0), true));
        Assert.Equal(5, HexUtilities.GetNearest60DegreeAngle(new Vector3(100, -70, 0), true));
        // The large y must not sway the world-space result. Only x = 1 and z = -0.2 count, about
        // 11° off direction 0.
        Assert.Equal(0, HexUtilities.GetNearest60DegreeAngle(new Vector3(1, 5, -0.2f), false));
    }

    [Fact]
    public void CalculateJumpRollsOntoANeighbourAndAcrossSeveralHexes()
    {
        Vector3 from = Scenes.Hex(0, 0, 0.4f);
        // The targets are a neighbour in direction 1, a hex three steps along direction 0, and a
        // hex two steps back along direction 3.
        foreach (var (to, direction) in new[] { (Scenes.Hex(0, 1, 0.4f), 1), (Scenes.Hex(3, 0, 0.4f), 0), (Scenes.Hex(-2, 0, 0.4f), 3) })
        {
            HexUtilities.CalculateJump(from, to, out int directionIndex, out Vector3 pivot);
            Assert.Equal(direction, directionIndex);
            // A half turn about an axis through the pivot carries from onto to only if the pivot
            // sits halfway between them across that axis. That holds for long jumps as well as for
            // a single roll.
            Vector3 landing = pivot + Quaternion.AngleAxis(180, HexUtilities.rotationAxes[directionIndex]) * (from - pivot);
            Assert.True((landing - to).magnitude < 1e-4f);
        }
    }

    [Fact]
    public void SnappingRoundsToTheGridAndTo60Degrees()
    {
        // The value is rounded to the nearest multiple of the step. 0.87 / 0.866 ≈ 1.005 rounds to
        // 1, and -0.3 / 0.5 = -0.6 rounds to -1, giving -0.5.
        Assert.Equal(Mathf.Sqrt(3) / 2, HexUtilities.GetNearestValidLocation(0.87f, Mathf.Sqrt(3) / 2), 5);
        Assert.Equal(-0.5f, HexUtilities.GetNearestValidLocation(-0.3f, 0.5f), 5);
        // 359.99 / 60 ≈ 5.9998 rounds to 6, giving 360, not a wrapped 0. 100.5 / 60 = 1.675 rounds
        // to 2, giving 120.
        Assert.Equal(360f, HexUtilities.GetNearestValidLocation(359.99f, 60), 5);
        Assert.Equal(120f, HexUtilities.GetNearestValidLocation(100.5f, 60), 5);
    }
}
