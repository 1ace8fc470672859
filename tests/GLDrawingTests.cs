/*
 * Calls the GLDrawing routines and inspects what they record into the shared GL.primitives list.
 * For circles, arcs, waves and lines, both solid and dashed, it checks the primitive mode, the
 * vertex count, the colour and a few vertex positions.
 */
using Model;
using UnityEngine;
using Xunit;

// The overlay drawing calls, read back from the primitives GL recorded.
public class GLDrawingTests {
    /// <summary>
    /// Clears the shared list first so only this call's primitives come back, and ToList copies
    /// them so a later Draw can't change the result.
    /// </summary>
    static List<GL.Primitive> Draw(Action draw) {
        GL.primitives.Clear();
        draw();
        return GL.primitives.ToList();
    }

    [Fact]
    public void DrawCircleIsSolidOrDashed() {
        var solid = Draw(() => GLDrawing.DrawCircle(new Vector2(100, 100), 100, new LineParams(Color.red))).Single();
        Assert.Equal(GL.LINES, solid.mode);
        // In line mode, 84 vertices are 42 segments of two points each, and the first vertex sits
        // straight above the centre, at (100, 200).
        Assert.Equal(84, solid.vertices.Count);
        Assert.Equal(new Vector3(100, 200, 0), solid.vertices[0]);
        Assert.Equal(Color.red, solid.color);
        var dashed = Draw(() => GLDrawing.DrawCircle(Vector2.zero, 100, new LineParams(Color.red, 3, dash: 8, gap: 4))).Single();
        // A dashed circle of width 3 is drawn as quads with four vertices each, while the thin
        // dashed circle below stays in line mode.
        Assert.Equal(GL.QUADS, dashed.mode);
        Assert.Equal(52 * 2 * 4, dashed.vertices.Count);
        var thin = Draw(() => GLDrawing.DrawCircle(Vector2.zero, 100, new LineParams(Color.red, dash: 4, gap: 4))).Single();
        Assert.Equal(72 * 2, thin.vertices.Count);
        // Each thin dash spans half of one 72nd of the circumference, about 4.36 units, checked to
        // one decimal place.
        Assert.Equal(100 * 2 * Mathf.PI / 72 / 2, Vector3.Distance(thin.vertices[0], thin.vertices[1]), 1);
    }

    [Fact]
    public void DrawArcAndWaveKeepAtLeastTwelveSegments() {
        var arc = Draw(() => GLDrawing.DrawArc(Vector2.zero, 100, 0, Mathf.PI / 2, new LineParams(Color.white))).Single();
        // A quarter turn still gets 12 segments. Angle 0 starts at x = 0 and the quarter ends at x
        // = 100.
        Assert.Equal(24, arc.vertices.Count);
        Assert.Equal(0, arc.vertices[0].x, 3);
        Assert.Equal(100, arc.vertices[23].x, 3);
        var turn = Draw(() => GLDrawing.DrawArc(Vector2.zero, 100, 0, 2 * Mathf.PI, new LineParams(Color.white))).Single();
        Assert.Equal(42 * 2, turn.vertices.Count);
        // A full turn uses 42 segments, like the circle, so vertex 42 starts the 22nd segment,
        // halfway round at the bottom.
        Assert.Equal(-100, turn.vertices[42].y, 3);
        var wave = Draw(() => GLDrawing.DrawWave(Vector2.zero, 10, 30, 10, 0, Mathf.PI, new LineParams(Color.white, 2)));
        Assert.Equal(3, wave.Count);
        Assert.All(wave, p => Assert.Equal(48, p.vertices.Count));
        Assert.Equal(31, wave[2].vertices[0].y, 3);
    }

    [Fact]
    public void DrawLineStopsShortOfItsArrowheads() {
        var solid = Draw(() => GLDrawing.DrawLine(Vector3.zero, new Vector3(100, 0, 0), new LineParams(Color.white, 2, toArrow: 0)));
        Assert.Equal(new[] { GL.QUADS, GL.QUADS }, solid.Select(p => p.mode));
        Assert.Equal(new Vector3(100, 0, 0), solid[0].vertices[0]);
        // With width 2, the arrowhead quad starts at the end point and the shaft stops 6√3, about
        // 10.39 units, short of it.
        Assert.Equal(100 - 6 * Mathf.Sqrt(3), solid[1].vertices[1].x, 3);
        var dashed = Draw(() => GLDrawing.DrawLine(Vector3.zero, new Vector3(100, 0, 0), new LineParams(Color.white, dash: 6, gap: 4))).Single();
        Assert.Equal(GL.LINES, dashed.mode);
        // Dashes of 6 with gaps of 4 give ten dashes over 100 units, and the second dash starts at
        // x = 10.
        Assert.Equal(20, dashed.vertices.Count);
        Assert.Equal(new Vector3(6, 0, 0), dashed.vertices[1]);
        Assert.Equal(new Vector3(10, 0, 0), dashed.vertices[2]);
    }
}
