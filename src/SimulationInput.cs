/*
 * Moves one player's controller state between RecordingInput objects and a 40-byte input block in
 * simulation memory. Each read or write first follows a stored pointer to find the block, so both
 * directions always use wherever that pointer currently points. Writing fills only player 0's
 * slots and zeroes every other byte, while reading picks slots by player index and also attaches
 * the current game time.
 */
using System;
using PMod.Debug;
using PMod.Recording;

namespace PMod.Simulation
{
    internal class SimulationInput : SingletonMonoBehaviour<SimulationInput>
    {
        private SimulationMemory simulationMemory = SimulationMemory.Instance;
        private readonly SimulationValue inputStatePtr = new SimulationValue
        {
            offset = 1655272L,
            bytes = 8
        };

        /// <summary>
        /// The whole 40-byte block is replaced, so any other player's slots are cleared to zero.
        /// Stick values are cast to byte and read back as sbyte, so -1 is stored as 255 and comes
        /// back as -1.
        /// </summary>
        public void WriteSinglePlayerInput(RecordingInput input) {
            // Write the inputs to player 1 only
            byte[] inputState = new byte[40]
            {
                0, 0, 0, 0, (byte)input.analog.lsX, 0, (byte)input.analog.lsY,
                0, (byte)input.analog.rsX, 0, (byte)input.analog.rsY, 0, B(input.analog.l3Press),
                B(input.analog.l3), 0, 0, B(input.analog.r3Press), B(input.analog.r3), 0, 0,
                B(input.trigger.l1Press), B(input.trigger.l1), 0, 0, B(input.trigger.r1Press),
                B(input.trigger.r1), 0, 0, B(input.trigger.l2Press), B(input.trigger.l2),
                0, 0, B(input.trigger.r2Press), B(input.trigger.r2), 0, 0, B(input.trigger.b),
                B(input.trigger.b), 0, 0
            };

            simulationMemory.Write(GetInputStateSimulationValue(), inputState);
        }

        /// <summary>
        /// Stick bytes are spaced one per player (base + player) and buttons two per player (base +
        /// player * 2). For player 1, lsX comes from byte 5 and l1 from byte 23.
        /// </summary>
        public RecordingInput ReadInput(int player = 0) {
            byte[] inputState = simulationMemory.Read(GetInputStateSimulationValue());
            byte[] gameTimeMs = simulationMemory.Read(SimulationValues.GAMETIME_MS);

            return new RecordingInput
            {
                gameTime = BitConverter.ToInt32(gameTimeMs, 0),
                analog = new AnalogInput
                {
                    lsX = (sbyte)inputState[4 + player],
                    lsY = (sbyte)inputState[6 + player],
                    rsX = (sbyte)inputState[8 + player],
                    rsY = (sbyte)inputState[10 + player],
                    l3Press = inputState[12 + player * 2] > 0,
                    l3 = inputState[13 + player * 2] > 0,
                    r3Press = inputState[16 + player * 2] > 0,
                    r3 = inputState[17 + player * 2] > 0
                },
                trigger = new TriggerInput
                {
                    l1Press = inputState[20 + player * 2] > 0,
                    l1 = inputState[21 + player * 2] > 0,
                    l2Press = inputState[28 + player * 2] > 0,
                    l2 = inputState[29 + player * 2] > 0,
                    r1Press = inputState[24 + player * 2] > 0,
                    r1 = inputState[25 + player * 2] > 0,
                    r2Press = inputState[32 + player * 2] > 0,
                    r2 = inputState[33 + player * 2] > 0,
                    b = inputState[36 + player * 2] > 0
                }
            };
        }

        /// <summary>
        /// Reads the 8-byte absolute address stored at inputStatePtr and converts it to a module
        /// offset before building a 40-byte value.
        /// </summary>
        private SimulationValue GetInputStateSimulationValue() {
            long inputStateAddr = BitConverter.ToInt64(simulationMemory.Read(inputStatePtr), 0);
            return new SimulationValue
            {
                offset = simulationMemory.AbsoluteAddrToModuleOffset(inputStateAddr),
                bytes = 40
            };
        }

        /// <summary>
        /// Encodes a flag as 1 or 0, which ReadInput's "&gt; 0" test turns back into true or false.
        /// </summary>
        private byte B(bool b)
        {
            return b ? (byte)1 : (byte)0;
        }

    }

}
