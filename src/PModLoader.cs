using System;
using UnityEngine;
using PMod.Gameplay;
using PMod.Renderer;
using PMod.Simulation;

namespace PMod
{
    public static class PModLoader
    {
        /// <summary>
        /// Called once by the host, after GlobalWork exists. The order matters: GeometryViewer
        /// captures the singletons added before it when its type is initialised.
        /// </summary>
        public static void Load(IntPtr simulationModule) {
            var pmod = new GameObject("PMod");
            pmod.AddComponent<SimulationMemory>().moduleBase = simulationModule;
            pmod.AddComponent<EventBus>();
            pmod.AddComponent<PModGameplay>();
            pmod.AddComponent<GLRenderer>();
            pmod.AddComponent<WorldTextRenderer>();
            pmod.AddComponent<GeometryViewer>();
            pmod.AddComponent<SimulationInput>();
        }
    }
}
