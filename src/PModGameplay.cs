using UnityEngine;

namespace PMod.Gameplay
{
    public class PModGameplay : SingletonMonoBehaviour<PModGameplay>
    {
        // Nothing here draws the gauge; this only holds whether it should be shown.
        public bool showTurnGauge;

        private Vector3? lastKatamariPosition;
        private Vector3 observedVelocity;

        public float CurrentDiameterCm() {
            return GlobalWork.Instance.katamariDiameter[0];
        }

        // The katamari's change of position per second over the last frame
        public Vector3 CurrentObservedVelocity() {
            return observedVelocity;
        }

        private void Update() {
            Vector3 position = GlobalWork.Instance.player[0].katamari.transform.position;
            if (lastKatamariPosition != null && Time.deltaTime > 0)
                observedVelocity = (position - lastKatamariPosition.Value) / Time.deltaTime;
            lastKatamariPosition = position;
        }

        /// <summary>
        /// Sets the alpha of every renderer under player 0's katamari and prince: 0 is see-through,
        /// 1 opaque.
        /// </summary>
        public void SetPlayerVisibility(float katamari, float prince) {
            SetAlpha(GlobalWork.Instance.player[0].katamari, katamari);
            SetAlpha(GlobalWork.Instance.player[0].objOuji, prince);
        }

        private void SetAlpha(GameObject root, float alpha) {
            // PMod.Renderer hides UnityEngine.Renderer inside PMod
            foreach (UnityEngine.Renderer renderer in root.transform.GetComponentsInChildren<UnityEngine.Renderer>()) {
                Color color = renderer.material.color;
                color.a = alpha;
                renderer.material.color = color;
            }
        }
    }
}
