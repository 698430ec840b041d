/*
 * Reports performance as an analytics event once the game signals that it is ready.
 * GameInitialized starts, at most once per run, a coroutine that every 120 seconds refreshes the
 * frame-rate and memory counters, fills a parameter dictionary and logs it as performanceReport
 * through the Monitor created in Awake. It then resets the counters, so each report covers one
 * interval.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AdvancedFPSCounter;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace BRIBEVEL.Modules {
    public class GameMonitor : AutoCreateManager<GameMonitor> {
        /// <summary>
        /// Seconds to wait between two reports.
        /// </summary>
        private static float _performanceReportInterval = 120;

        // ReSharper disable once UnusedMember.Local
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnLoadMethod() {
            Initialize();
        }

        // This is used in the CI to lazy init the monitor.
        private static void Initialize() {
            Create();
        }

        /// <summary>
        /// Static, so repeated GameInitialized calls start only a single reporter.
        /// </summary>
        private static bool _gameInitialized;

        private Monitor logger;
        private bool    isGameplay;


        /// <summary>
        /// Write-only; the value is sent as isGameplay with each report.
        /// </summary>
        public static bool IsGameplay {
            set { Instance.isGameplay = value; }
        }

        /// <summary>
        /// Called when the game is ready after assets are loaded, player id is received and any int time system has run.
        /// </summary>
        public static void GameInitialized() {
            Instance.MarkGameAsInitialized();
        }

        protected override void Awake() {
            base.Awake();
            InitializeGameMonitor();
        }

        private void InitializeGameMonitor() {
            logger = new Monitor("GameMonitor");
        }

        private void MarkGameAsInitialized() {
            if (!_gameInitialized) {
                _gameInitialized = true;
                StartCoroutine(PerformanceReporter());
            }
        }

        /// <summary>
        /// The dictionary is reused across reports, so a maxFps or minFps key written once stays in
        /// later reports whose new value is negative.
        /// </summary>
        private IEnumerator PerformanceReporter() {
            var parameters = new Dictionary<string, string>();
            while (true) {
                yield return new WaitForSeconds(_performanceReportInterval);
                // Without a counter it waits one frame and then the full interval again before
                // retrying.
                if (AFPSCounter.Instance == null) {
                    yield return null;
                    continue;
                }

                AFPSCounter.Instance.fpsCounter.Refresh();
                AFPSCounter.Instance.memoryCounter.Refresh();
                parameters["fps"] = string.Format("{0}", AFPSCounter.Instance.fpsCounter.LastAverageValue);
                
                if (AFPSCounter.Instance.fpsCounter.LastMaximumValue >= 0) {
                    parameters["maxFps"] = string.Format("{0}", AFPSCounter.Instance.fpsCounter.LastMaximumValue);
                }

                if (AFPSCounter.Instance.fpsCounter.LastMinimumValue >= 0) {
                    parameters["minFps"] = string.Format("{0}", AFPSCounter.Instance.fpsCounter.LastMinimumValue);
                }

                long memAlloc = AFPSCounter.Instance.memoryCounter.LastAllocatedValue + AFPSCounter.Instance.memoryCounter.LastMonoValue;
                long memTotal = AFPSCounter.Instance.memoryCounter.LastTotalValue;
                // Percentage of total memory in use; for example, 300 allocated out of 1200 total
                // gives 25.00.
                float mem = 100f * memAlloc / memTotal;
                parameters["mem"] = $"{mem:N2}";
                parameters["memAlloc"] = $"{memAlloc:N2}";
                parameters["memTotal"] = $"{memTotal:N2}";
                parameters["isGameplay"] = $"{isGameplay}";

                logger.LogEvent("performanceReport", parameters);
                
                // Resetting after sending makes the next average, minimum and maximum cover only
                // the next interval.
                AFPSCounter.Instance.fpsCounter.ResetAverage();
                AFPSCounter.Instance.fpsCounter.ResetMinMax(false);
            }
        }
    }
}
