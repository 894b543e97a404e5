using System;
using System.Collections.Generic;
using UnityEngine;

namespace PMod.Renderer
{
    public class WorldText
    {
        public string text;
        public Vector3 worldPosition;
    }

    /// <summary>
    /// Draws the labels of its sources with GUI, each at the screen point of its world position.
    /// </summary>
    public class WorldTextRenderer : SingletonMonoBehaviour<WorldTextRenderer>
    {
        private readonly List<Func<List<WorldText>>> sources = new List<Func<List<WorldText>>>();

        public void AddSource(Func<List<WorldText>> source) {
            sources.Add(source);
        }

        private void OnGUI() {
            foreach (var source in sources) {
                foreach (var label in source()) {
                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(label.worldPosition);
                    // Screen points count up from the bottom, GUI rects down from the top
                    GUI.Label(new Rect(screenPoint.x, Screen.height - screenPoint.y, 100, 20), label.text);
                }
            }
        }
    }
}
