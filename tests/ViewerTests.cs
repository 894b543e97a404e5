using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PMod.Debug;
using PMod.Gameplay;
using PMod.Simulation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One world and one Load for the whole run: GeometryViewer captures the singletons once. Each test
// leaves the world and the toggles as it found them.
public class ViewerTests
{
    private static readonly GeometryViewer viewer;
    private static readonly GlobalWork work;

    static ViewerTests() {
        ExampleWorld.Start();
        viewer = GeometryViewer.Instance;
        work = ExampleWorld.work;
    }

    /// <summary>
    /// Half a second per frame; the motion-vector test divides the katamari's move by this to get a
    /// velocity.
    /// </summary>
    internal static void Frame() {
        StandInEngine.RunFrame(0.5f);
    }

    /// <summary>
    /// toggle must flip its setting, since it runs again in finally to put it back even when check
    /// fails.
    /// </summary>
    internal static void With(Action toggle, Action check) {
        toggle();
        try {
            check();
        } finally {
            toggle();
        }
    }

    internal static List<(Vector3 from, Vector3 to)> Lines(Color color) {
        // Colours are compared exactly, so a line of a near colour is not counted.
        return GL.lines.Where(line => line.color == color).Select(line => (line.from, line.to)).ToList();
    }

    internal static bool Near(Vector3 a, Vector3 b) {
        return (a - b).magnitude < 1e-3f;
    }

    // Both ends are corners of the box, and they differ along one axis only
    private static bool IsBoxEdge((Vector3 from, Vector3 to) line, Vector3 center, Vector3 half) {
        Vector3 a = line.from - center, b = line.to - center;
        float[] ends = { a.x, a.y, a.z, b.x, b.y, b.z }, halves = { half.x, half.y, half.z };
        // For centre (3, 0, 0) and half 0.5, the line from (2.5, -0.5, -0.5) to (3.5, -0.5, -0.5)
        // passes: each offset is ±0.5 against halves[i % 3], and only x differs.
        return Enumerable.Range(0, 6).All(i => Math.Abs(Math.Abs(ends[i]) - halves[i % 3]) < 1e-3f)
            && Enumerable.Range(0, 3).Count(i => Math.Abs(ends[i] - ends[i + 3]) > 1e-3f) == 1;
    }

    private static float Alpha(GameObject body) {
        // Alpha of the first renderer under the body: 0 while the viewer makes it see-through, 1
        // otherwise.
        return body.transform.GetComponentsInChildren<UnityEngine.Renderer>()[0].material.color.a;
    }

    [Fact]
    public void UnattachedBoxesAreCyanAndTheMultiMeshOneTurnsWithItsMonoRotation() {
        With(viewer.ToggleDrawUnattachedBbox, () => {
            Frame();
            var cyan = Lines(Color.cyan);
            // Thirteen lines per box, for props 0 and 3, the unattached ones, in list order.
            Assert.Equal(26, cyan.Count);
            Assert.Empty(Lines(Color.magenta));
            Assert.All(cyan.Take(13), line => Assert.True(IsBoxEdge(line, new Vector3(3, 0, 0), new Vector3(0.5f, 0.5f, 0.5f))));
            // 90 degrees about y puts the long x side of prop 3 along z
            Assert.All(cyan.Skip(13), line => Assert.True(IsBoxEdge(line, new Vector3(-3, 0, 0), new Vector3(0.25f, 0.25f, 1))));

            // Clearing isMultiMesh for one frame leaves the box unturned, long side along x. The
            // flag is set back before the assert, which reads the lines already captured.
            work.listProp[3].isMultiMesh = false;
            Frame();
            work.listProp[3].isMultiMesh = true;
            Assert.All(Lines(Color.cyan).Skip(13), line => Assert.True(IsBoxEdge(line, new Vector3(-3, 0, 0), new Vector3(1, 0.25f, 0.25f))));
        });
    }

    [Fact]
    public void AttachedBoxesAreMagenta() {
        With(viewer.ToggleDrawAttachedBbox, () => {
            Frame();
            var magenta = Lines(Color.magenta);
            Assert.Equal(13, magenta.Count);
            Assert.Empty(Lines(Color.cyan));
            Assert.All(magenta, line => Assert.True(IsBoxEdge(line, new Vector3(0, 1, 0.3f), new Vector3(0.2f, 0.2f, 0.2f))));
        });
    }

    [Theory]
    [InlineData("hidden")]
    [InlineData("no control index")]
    [InlineData("at the draw distance")]
    public void APropIsDrawnOnlyWhenShownControlledAndWithinTheDrawDistance(string rule) {
        AttachableProp prop = work.listProp[0];
        Vector3 position = prop.transform.position;
        With(viewer.ToggleDrawUnattachedBbox, () => {
            if (rule == "hidden")
                prop.isDisp = false;
            else if (rule == "no control index")
                prop.monoControlIndex = -1;
            else
                // 25 diameters of 40 cm is 10 units, and the limit is not inside
                prop.transform.position = work.katamariPosition + new Vector3(10, 0, 0);
            // Whatever the rule, the prop is restored before asserting; only prop 3's 13 lines
            // remain because prop 0 was left out of that frame.
            Frame();
            prop.isDisp = true;
            prop.monoControlIndex = 0;
            prop.transform.position = position;
            Assert.Equal(13, Lines(Color.cyan).Count);
        });
    }

    private static void AssertRays(params Color[] colors) {
        Assert.Equal(colors.Length, GL.lines.Count);
        for (int i = 0; i < colors.Length; ++i)
            Assert.Contains(GL.lines, line => line.color == colors[i] && Near(line.from, work.katamariPosition) && Near(line.to, ExampleWorld.BoundaryPoint(i)));
    }

    [Fact]
    public void BoundaryRaysAreColouredByKindAndThePlayerIsSeeThroughMeanwhile() {
        With(viewer.ToggleDrawKatamariMesh, () => {
            Frame();
            // Record 6 has a zero selector past the internal count, so it ends the list
            AssertRays(Color.black, Color.red, Color.green, Color.red, Color.blue, Color.green);
            // The prince goes see-through along with the katamari, and both return to 1 once the
            // toggle is off.
            Assert.Equal(0, Alpha(work.player[0].katamari));
            Assert.Equal(0, Alpha(work.player[0].objOuji));
        });
        Assert.Equal(1, Alpha(work.player[0].katamari));
        Assert.Equal(1, Alpha(work.player[0].objOuji));
    }

    [Fact]
    public void AZeroSelectorEndsTheBoundaryOnlyPastTheInternalCount() {
        With(viewer.ToggleDrawKatamariMesh, () => {
            // A count of 6 makes record 6 an internal point, so its zero selector no longer ends
            // the list.
            ExampleWorld.Lay(ExampleWorld.BOUNDARY_COUNT, BitConverter.GetBytes((short)6));
            Frame();
            ExampleWorld.Lay(ExampleWorld.BOUNDARY_COUNT, BitConverter.GetBytes((short)ExampleWorld.NUM_INTERNAL_POINTS));
            // Record 6 is kept as internal, 7 follows with its selector, and the empty record 8 ends it
            AssertRays(Color.black, Color.red, Color.green, Color.red, Color.red, Color.green, Color.red, Color.blue);
        });
    }

    [Theory]
    [InlineData("in range", 6)]
    [InlineData("without a mesh", 0)]
    [InlineData("out of range", 0)]
    [InlineData("under a prop that is not attached", 9)]
    public void CollisionMeshesInRangeAndOffTheKatamariAreDrawnInGreen(string rule, int segments) {
        Mesh mesh = ExampleWorld.floor.sharedMesh;
        With(viewer.ToggleDrawCollisionMesh, () => {
            // The floor is put back at a fixed (2, 0, 2) below, so the world must start it there;
            // moving it 20 units along x takes it out of range.
            if (rule == "without a mesh")
                ExampleWorld.floor.sharedMesh = null;
            else if (rule == "out of range")
                ExampleWorld.floor.transform.position += new Vector3(20, 0, 0);
            else if (rule != "in range")
                work.listProp[1].IsAttachedToKatamari = false;
            Frame();
            ExampleWorld.floor.sharedMesh = mesh;
            ExampleWorld.floor.transform.position = new Vector3(2, 0, 2);
            work.listProp[1].IsAttachedToKatamari = true;

            var green = Lines(Color.green);
            Assert.Equal(segments, green.Count);
            // Only green lines are drawn: 6 for the floor in range, none with no mesh or far off,
            // and 9 when prop 1 is detached.
            Assert.Equal(segments, GL.lines.Count);
            if (rule == "in range")
                Assert.Contains((new Vector3(3, 0, 2), new Vector3(3, 0, 3)), green);
        });
    }

    [Fact]
    public void VaultPointsOfUnattachedPropsAreGreenCubes() {
        With(viewer.ToggleDrawPropVaultPoints, () => {
            Frame();
            // Half the 0.05 edge comes off each coordinate of point (3.1, -0.5, 0), giving corner
            // (3.075, -0.525, -0.025). Turning (0.1, -0.5, 0.2) 90 degrees about y gives (0.2,
            // -0.5, -0.1), so from centre (-3, 0, 0) the corner is (-2.825, -0.525, -0.125).
            var green = Lines(Color.green);
            // 3 points of prop 0 and 2 of the multi-mesh prop; the attached prop's are skipped
            Assert.Equal(5 * 12, green.Count);
            // Point 1 of prop 0 is (0.1, -0.5, 0) from its centre, with an edge of 30 / 600
            Assert.Contains(green, line => Near(line.from, new Vector3(3.075f, -0.525f, -0.025f)) && Near(line.to, new Vector3(3.125f, -0.525f, -0.025f)));
            // The multi-mesh prop's point 1, (0.1, -0.5, 0.2), turned 90 degrees about y
            Assert.Contains(green, line => Near(line.from, new Vector3(-2.825f, -0.525f, -0.125f)));
        });
    }

    [Theory]
    [InlineData(0)]
    [InlineData(8)]
    public void APropWithNoneOrAllEightVaultPointsValidIsSkipped(byte count) {
        // Holds 3 before and after, matching prop 0's three points. With 0 or 8 laid there, only
        // the multi-mesh prop's 2 cubes remain.
        long field = ExampleWorld.NAME_RECORDS + SimulationValues.NAME_PROPS_0x30_FIELDS["numVaultPoints"].offset;
        With(viewer.ToggleDrawPropVaultPoints, () => {
            ExampleWorld.Lay(field, new byte[] { count });
            Frame();
            ExampleWorld.Lay(field, new byte[] { 3 });
            Assert.Equal(2 * 12, Lines(Color.green).Count);
        });
    }

    [Fact]
    public void MotionVectorsShowFacingAndObservedVelocityWithTheTurnGauge() {
        With(viewer.ToggleDrawKatMotionVectors, () => {
            // The first frame records where the katamari is, so the move lands between two frames;
            // it is undone inside check.
            Frame();
            ExampleWorld.MoveKatamari(new Vector3(0.5f, 0, 0));
            Frame();
            Vector3 katamari = work.player[0].katamari.transform.position;
            // From the prince at (0, 1, -1) to the katamari, 40 cm long
            Assert.Single(Lines(Color.green), line => Near(line.from, katamari) && Near(line.to, katamari + new Vector3(0.5f, 0, 1).normalized * 0.4f));
            // 0.5 units in half a second, scaled down by 10
            Assert.Single(Lines(Color.red), line => Near(line.from, katamari) && Near(line.to, katamari + new Vector3(0.1f, 0, 0)));
            // While the toggle is on, the turn gauge shows and the katamari, not the prince, is
            // see-through.
            Assert.True(PModGameplay.Instance.showTurnGauge);
            Assert.Equal(0, Alpha(work.player[0].katamari));
            Assert.Equal(1, Alpha(work.player[0].objOuji));
            ExampleWorld.MoveKatamari(new Vector3(-0.5f, 0, 0));
        });
        Assert.False(PModGameplay.Instance.showTurnGauge);
        Assert.Equal(1, Alpha(work.player[0].katamari));
    }

    [Fact]
    public void QueriesAnswerFromTheTogglesAndTheSimulation() {
        Assert.False(viewer.IsDqableGeometryDrawn());
        // Labels alone do not count as such geometry, while the collision mesh does.
        With(viewer.ToggleDrawKatMeshLabels, () => Assert.False(viewer.IsDqableGeometryDrawn()));
        With(viewer.ToggleDrawCollisionMesh, () => Assert.True(viewer.IsDqableGeometryDrawn()));
        Assert.Equal(ExampleWorld.NUM_INTERNAL_POINTS, viewer.GetNumInternalKatamariBoundaryPoints());
        // Prop 0 reports its 3 vault points and index 2 reports 2.
        Assert.Equal(3, viewer.GetNumPropVaultPoints(0));
        Assert.Equal(2, viewer.GetNumPropVaultPoints(2));
    }

    [Fact]
    public void LabelsNameEachBoundaryPointByItsIndex() {
        With(viewer.ToggleDrawKatMeshLabels, () => {
            Frame();
            Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, GUI.labels.Select(label => label.text));
            // There is no screen here: the point as it is, with GUI's y counted down from the top
            Vector3 point = ExampleWorld.BoundaryPoint(4);
            Assert.Equal(point.x, GUI.labels[4].position.x, 3);
            Assert.Equal(Screen.height - point.y, GUI.labels[4].position.y, 3);
        });
        // A frame with the toggle off clears the labels.
        Frame();
        Assert.Empty(GUI.labels);
    }

    [Fact]
    public void HitEventsAreDrawnWhileTheSettingIsOn() {
        DebugConfig.settings.drawSimulationHitEvents = true;
        Frame();
        // The setting is cleared before asserting; the lines of the frame just run stay until the
        // next one.
        DebugConfig.settings.drawSimulationHitEvents = false;
        // The first hit includes no objects and has a contact point; the second is call type 1
        Assert.Equal(new[] { (new Vector3(1, 0, 1), new Vector3(1, 1, 1)) }, Lines(Color.green));
        Assert.Equal(new[] { (new Vector3(-1, 0, 1), new Vector3(-1, 1, 1)) }, Lines(Color.blue));
        var cube = Lines(Color.cyan);
        Assert.Equal(12, cube.Count);
        // A small cube with half edge 0.005 around (1, 0.5, 1).
        Assert.Contains(cube, line => Near(line.from, new Vector3(0.995f, 0.495f, 0.995f)) && Near(line.to, new Vector3(1.005f, 0.495f, 0.995f)));
        Frame();
        // With the setting off, the next frame draws nothing.
        Assert.Empty(GL.lines);
    }
}
