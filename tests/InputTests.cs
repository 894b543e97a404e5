/*
 * Checks that SimulationInput reads both players and writes one player through the pointer at
 * INPUT_POINTER, by laying raw bytes and comparing a text form of RecordingInput. The tests pin
 * down the block layout. Offsets 4 to 11 hold the sticks, alternating player 0 and player 1. Each
 * button then takes a four-byte group from offset 12: player 0's press and held bytes, then player
 * 1's.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using PMod.Recording;
using PMod.Simulation;
using Xunit;

// Through the block that the start hands SimulationMemory; each test moves the input block and
// points the pointer at 1655272 there, then puts the pointer back.
public class InputTests
{
    /// <summary>
    /// 0x100 past the world's own block, so laying test bytes never overwrites the block the
    /// pointer is put back to.
    /// </summary>
    private const long MOVED_BLOCK = ExampleWorld.INPUT_BLOCK + 0x100;

    static InputTests() {
        ExampleWorld.Start();
    }

    private static void PointAt(long blockOffset) {
        // Stores the absolute address, module base plus offset, as 8 bytes in the pointer slot, so
        // the reads and writes below follow it to the moved block.
        ExampleWorld.Lay(ExampleWorld.INPUT_POINTER, BitConverter.GetBytes((long)(ExampleWorld.module + (nint)blockOffset)));
    }

    private static byte[] Block() {
        byte[] block = new byte[40];
        Marshal.Copy(ExampleWorld.module + (nint)MOVED_BLOCK, block, 0, 40);
        return block;
    }

    // Sticks, then l3Press l3 r3Press r3 l1Press l1 l2Press l2 r1Press r1 r2Press r2 b as 0 or 1
    private static string Describe(RecordingInput input) {
        AnalogInput a = input.analog;
        TriggerInput t = input.trigger;
        bool[] buttons = { a.l3Press, a.l3, a.r3Press, a.r3, t.l1Press, t.l1, t.l2Press, t.l2, t.r1Press, t.r1, t.r2Press, t.r2, t.b };
        return $"{a.lsX} {a.lsY} {a.rsX} {a.rsY} " + string.Concat(buttons.Select(b => b ? "1" : "0"));
    }

    [Fact]
    public void ReadInputTakesEachPlayersSticksAndButtonsAndTheGameTime() {
        byte[] block = new byte[40];
        // Sticks are read as signed bytes, alternating by player: 156 at 4 gives player 0's lsX of
        // -100, 100 at 5 gives player 1's lsX of 100, and 251 at 11 gives player 1's rsY of -5.
        new byte[] { 156, 100, 255, 1, 128, 127, 5, 251 }.CopyTo(block, 4);
        // Player 0: l3Press, l1, r1Press, r1, r2, b; player 1: l3, r3Press, l1Press, l2Press, l2, r2Press
        foreach (int i in new[] { 12, 21, 24, 25, 33, 36, 15, 18, 22, 30, 31, 34 })
            block[i] = 1;
        ExampleWorld.Lay(MOVED_BLOCK, block);
        PointAt(MOVED_BLOCK);
        try {
            RecordingInput player0 = SimulationInput.Instance.ReadInput();
            Assert.Equal("-100 -1 -128 5 1000010011011", Describe(player0));
            Assert.Equal("100 1 127 -5 0110101100100", Describe(SimulationInput.Instance.ReadInput(1)));
            // Bytes 0 to 3 of the laid block stay zero, so the game time of 123456 comes from
            // elsewhere in the world.
            Assert.Equal(123456, player0.gameTime);
        } finally {
            PointAt(ExampleWorld.INPUT_BLOCK);
        }
    }

    [Fact]
    public void AnInputWrittenIsReadBackAndEveryOtherByteIsZero() {
        var input = new RecordingInput
        {
            analog = new AnalogInput { lsX = -7, lsY = 8, rsX = -128, rsY = 127, l3Press = true, r3 = true },
            trigger = new TriggerInput { l1 = true, r1Press = true, r1 = true, l2 = false, r2Press = true, b = true }
        };
        // Filling with 0xFF first means any byte the writer leaves alone shows up below as
        // non-zero.
        ExampleWorld.Lay(MOVED_BLOCK, Enumerable.Repeat((byte)0xFF, 40).ToArray());
        PointAt(MOVED_BLOCK);
        try {
            SimulationInput.Instance.WriteSinglePlayerInput(input);
            Assert.Equal(Describe(input), Describe(SimulationInput.Instance.ReadInput()));
            // Player 0's four stick bytes and both of its bytes in each button group from 12 to
            // 37; every other byte, player 1's included, must come out zero.
            int[] filled = { 4, 6, 8, 10, 12, 13, 16, 17, 20, 21, 24, 25, 28, 29, 32, 33, 36, 37 };
            byte[] block = Block();
            Assert.All(Enumerable.Range(0, 40).Except(filled), i => Assert.Equal(0, block[i]));
        } finally {
            PointAt(ExampleWorld.INPUT_BLOCK);
        }
    }
}
