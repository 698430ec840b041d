// Stand-in for CodeStage's Advanced FPS Counter (the plugin is not rebuilt): while the component is on an object it
// counts frames of the frame loop; memory readings come from the .NET runtime; Refresh writes the values to the log.
using System;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public class AFPSCounter : MonoBehaviour
    {
        public class FpsValues
        {
            private int frames;
            private float time;
            public float LastAverageValue;
            /// <summary>-1 until a frame was counted since the last ResetMinMax.</summary>
            public float LastMinimumValue = -1, LastMaximumValue = -1;

            internal void Count(float deltaTime)
            {
                if (deltaTime <= 0) return;
                frames++;
                time += deltaTime;
                float fps = 1f / deltaTime;
                if (LastMinimumValue < 0 || fps < LastMinimumValue) LastMinimumValue = fps;
                if (fps > LastMaximumValue) LastMaximumValue = fps;
            }

            public void Refresh()
            {
                if (time > 0) LastAverageValue = frames / time;
                Debug.Log($"[AFPSCounter] fps avg {LastAverageValue:F1} min {LastMinimumValue:F1} max {LastMaximumValue:F1}");
            }

            public void ResetAverage() { frames = 0; time = 0; }

            public void ResetMinMax(bool refreshNow) { LastMinimumValue = LastMaximumValue = -1; }
        }

        public class MemoryValues
        {
            public long LastAllocatedValue, LastMonoValue, LastTotalValue;

            public void Refresh()
            {
                LastMonoValue = GC.GetTotalMemory(false);
                LastTotalValue = Environment.WorkingSet;
                Debug.Log($"[AFPSCounter] memory mono {LastMonoValue} total {LastTotalValue}");
            }
        }

        public static AFPSCounter Instance { get; private set; }

        public readonly FpsValues fpsCounter = new FpsValues();
        public readonly MemoryValues memoryCounter = new MemoryValues();

        private void Awake() { Instance = this; }

        private void OnDestroy() { if (Instance == this) Instance = null; }

        private void Update() { fpsCounter.Count(Time.unscaledDeltaTime); }
    }
}
