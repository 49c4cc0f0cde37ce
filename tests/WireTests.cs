/*
 * Builds tiny wire levels from LevelPrefabs pieces through Layout and checks how pulses move. A
 * pulse can travel to a flipper and succeed when the flip ends, split at a tee and succeed once,
 * or be lost at an open end. Layout registers the scene, loads it and fires the terminal. Each
 * test then waits and reads the success count, Terminal.IsNetworkBusy and the remaining Pulse
 * objects.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static LevelPrefabs;

/// <summary>
/// Small wire layouts built with the example's level pieces and opened as a level to test; the
/// terminal at the origin is used without focus and its successes are counted.
/// </summary>
public class WireTests
{
    /// <summary>
    /// xUnit makes a new test class instance for each test, so the count starts at zero every time.
    /// </summary>
    private int _successes;

    /// <summary>
    /// Registers the "wires" scene with the terminal first and the test's pieces after it. It sets
    /// that scene as the level to test and waits 0.2 seconds for it to load. It then subscribes to
    /// Success before Activate, so the first success is counted. The caller disposes of the
    /// returned run.
    /// </summary>
    private GameRun Layout(Action build)
    {
        var run = new GameRun();
        EngineHost.RegisterScene("wires", () =>
        {
            AddTerminal(Vector3.zero, Vector3.back);
            build();
        });
        Game.LevelToTest = "wires";
        run.Run("wait 0.2");
        Terminal terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        terminal.Success += (t, ignoreFocus) => _successes++;
        terminal.Activate(true);
        return run;
    }

    [Fact]
    public void APulseRunsOnAndRoundACornerToAFlipperAndSucceedsWhenTheFlipEnds()
    {
        // Set from inside the build lambda once the scene is built.
        Rigidbody block = null;
        using (var run = Layout(() =>
        {
            // The run goes from the origin forward to z 2, then right to the flipper at x 1.
            AddWireRun(Layers.Positive, Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 2f), new Vector3(1f, 0f, 2f));
            AddFlipper(new Vector3(1f, 0f, 2f), Vector3.right);
            block = AddBlock(new Vector3(2f, 0f, 2f));
        }))
        {
            run.Run("wait 0.5");
            // Half a second in, the flip is under way with the block held under Grip and the
            // network still busy.
            Assert.Equal("Grip", block.transform.parent.name);
            Assert.True(Terminal.IsNetworkBusy);
            Assert.Equal(0, _successes);
            run.Run("wait 1");
            Assert.Equal(1, _successes);
            Assert.False(Terminal.IsNetworkBusy);
            // The flipper at x 1 has carried the block from x 2 across to x 0.
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, 2f), block.position) < 0.01f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pulse>());
        }
    }

    [Fact]
    public void ATeeSplitsThePulseInTwoAndSucceedsOnceWhenBothLinesEnd()
    {
        using (var run = Layout(() =>
        {
            // From the terminal, a cap and a straight lead forward to a tee at z 2. The tee's arms
            // go left and right, each through a straight to an end cap.
            AddWire(PipeShape.Cap, Vector3.zero, Vector3.forward);
            AddWire(PipeShape.Straight, new Vector3(0f, 0f, 1f), Vector3.forward);
            AddWire(PipeShape.Tee, new Vector3(0f, 0f, 2f), Vector3.back, Vector3.right);
            foreach (float side in new[] { 1f, -1f })
            {
                AddWire(PipeShape.Straight, new Vector3(side, 0f, 2f), Vector3.right);
                AddWire(PipeShape.Cap, new Vector3(2f * side, 0f, 2f), Vector3.left * side);
            }
        }))
        {
            run.Run("wait 0.25");
            // The split at the tee counts as one generation.
            Assert.Equal(1, Pulse.Generation);
            // One pulse sits on each side of the tee.
            Assert.Equal(new[] { -1, 1 }, UnityEngine.Object.FindObjectsOfType<Pulse>().Select(p => Math.Sign(p.transform.position.x)).OrderBy(x => x));
            Assert.True(Terminal.IsNetworkBusy);
            Assert.Equal(0, _successes);
            run.Run("wait 0.2");
            // Both branches ended, but Success fires just once.
            Assert.Equal(1, _successes);
            Assert.False(Terminal.IsNetworkBusy);
        }
    }

    [Fact]
    public void AnOpenEndLosesThePulseWithoutSuccess()
    {
        using (var run = Layout(() =>
        {
            AddWire(PipeShape.Cap, Vector3.zero, Vector3.forward);
            AddWire(PipeShape.Straight, new Vector3(0f, 0f, 1f), Vector3.forward);
        }))
        {
            // With no cap at the end of the straight, the pulse disappears without a success and
            // the network is freed.
            run.Run("wait 0.5");
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pulse>());
            Assert.False(Terminal.IsNetworkBusy);
            Assert.Equal(0, _successes);
        }
    }
}
