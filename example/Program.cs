using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PMod.Debug;
using PMod.Simulation;

// Starts the mod in the example world, turns on the modes named on the command line, runs two
// frames with the katamari moved between them, and prints what reached GL and GUI in the last one.
var modes = new Dictionary<string, Action>
{
    ["unattached"] = () => GeometryViewer.Instance.ToggleDrawUnattachedBbox(),
    ["attached"] = () => GeometryViewer.Instance.ToggleDrawAttachedBbox(),
    ["boundary"] = () => GeometryViewer.Instance.ToggleDrawKatamariMesh(),
    ["collision"] = () => GeometryViewer.Instance.ToggleDrawCollisionMesh(),
    ["vault"] = () => GeometryViewer.Instance.ToggleDrawPropVaultPoints(),
    ["motion"] = () => GeometryViewer.Instance.ToggleDrawKatMotionVectors(),
    ["labels"] = () => GeometryViewer.Instance.ToggleDrawKatMeshLabels(),
    ["hits"] = () => DebugConfig.settings.drawSimulationHitEvents = true
};
string unknown = args.FirstOrDefault(mode => !modes.ContainsKey(mode));
if (unknown != null) {
    Console.Error.WriteLine($"unknown mode '{unknown}'; modes: {string.Join(" ", modes.Keys)}");
    return 1;
}

ExampleWorld.Start();
foreach (string mode in args.Distinct())
    modes[mode]();
StandInEngine.RunFrame(0.5f);
ExampleWorld.MoveKatamari(new Vector3(0.5f, 0, 0));
StandInEngine.RunFrame(0.5f);

var names = new Dictionary<Color, string>
{
    [Color.black] = "black", [Color.red] = "red", [Color.green] = "green", [Color.blue] = "blue",
    [Color.cyan] = "cyan", [Color.magenta] = "magenta"
};
foreach (var group in GL.lines.GroupBy(line => line.color)) {
    Console.WriteLine($"{names.GetValueOrDefault(group.Key, group.Key.ToString())}: {group.Count()} segments");
    foreach (var line in group)
        Console.WriteLine($"  {line.from} -> {line.to}");
}
foreach (var label in GUI.labels)
    Console.WriteLine($"label {label.text} at ({label.position.x:0.###}, {label.position.y:0.###})");
return 0;
