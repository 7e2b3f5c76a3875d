/*
 * Measures the network by exchanging numbered spark messages for about four seconds on a named
 * background thread. It uses the stream context that login left in ClientDataBase. Each round
 * writes an up-spark and must read back a down-spark carrying the next expected number, and the
 * last round carries the timing summary and the pass flag. The measured bitrate goes to
 * ClientDataBase and the verdict to SpeedCheckPassed. RequestStopAndWaitForStop lets another
 * thread end the loop early and wait for it.
 */
using Base;
namespace Client {
    public class ClientSpeedThread : ClientThreadBase {
        public Thread? SpeedThread;
        public bool SpeedCheckKeepAlive;
        double DetectedSparkRate;
        public bool SpeedCheckPassed;
        public void Start() {
            // The context is read from ClientDataBase when Start runs and captured by the lambda.
            SpeedThread = new Thread(() => { ThreadFunction(ClientDataBase.Instance.StreamContext); });
            SpeedThread.Name = $"speed{ClientDataBase.Instance.UserId}";
            SpeedThread.Start();
        }
        void ThreadFunction(StreamContext streamContext) {
            try {
                int number = 0;
                int receivedNumber = 0;
                long startTicks = DateTime.Now.Ticks;
                long deltaTicks = 0;
                DetectedSparkRate = 0;
                SpeedCheckKeepAlive = true;
                streamContext.ZeroOutBuffers();
                while (SpeedCheckKeepAlive) {
                    deltaTicks = DateTime.Now.Ticks - startTicks;
                    if (deltaTicks > 40000000) {//4s
                        // The round that sees the time limit has passed is still sent, marked
                        // final, and still waits for its reply before the loop exits.
                        SpeedCheckKeepAlive = false;
                    }
                    SpeedUpSpark speedUpSpark = new SpeedUpSpark();
                    speedUpSpark.Number = number;
                    speedUpSpark.SparkSize = StreamContext.BufferSize;
                    if (!SpeedCheckKeepAlive) {
                        speedUpSpark.IsFinal = 1;
                        speedUpSpark.DeltaTicks = deltaTicks;
                        // Number equals the count of rounds completed before this one, so the rate
                        // is taken from elapsed ticks and sparks already exchanged.
                        DetectedSparkRate = NetworkMetricCalculator.GetSparkRate(deltaTicks, speedUpSpark.Number);
                        // The check passes only when the rate exceeds 10, and in that case the
                        // context is flagged through PreventDisposal.
                        speedUpSpark.CheckPassed = (byte)(DetectedSparkRate > 10 ? 1 : 0);
                        SpeedCheckPassed = speedUpSpark.CheckPassed == 1;
                        streamContext.PreventDisposal = SpeedCheckPassed;
                        Logger.Log(NetworkMetricCalculator.GetSummary(deltaTicks, speedUpSpark.Number, speedUpSpark.SparkSize));
                        ClientDataBase.Instance.Bitrate = NetworkMetricCalculator.GetBitRate(DetectedSparkRate, speedUpSpark.SparkSize);
                    }
                    streamContext.Write(speedUpSpark);
                    number++;
                    streamContext.Read(out SpeedDownSpark speedDownSpark);
                    // Replies must arrive in order, one per sent spark. A mismatch throws, the
                    // catch below logs it, and SpeedCheckPassed stays unchanged.
                    if (speedDownSpark.Number != receivedNumber) {
                        throw new InvalidOperationException($"Expected {receivedNumber} but got {speedDownSpark.Number}.");
                    }
                    receivedNumber++;
                }
            } catch (Exception ex) {
                AnalyzeResult analyzeResult = ExceptionAnalyzer.Analyze(ex);
                Logger.Log(analyzeResult.Text);
            } finally {
                // Dispose is called while PreventDisposal still holds the final-round value; the
                // flag is cleared afterwards.
                streamContext.Dispose();
                streamContext.PreventDisposal = false;
                Ended?.Invoke(this);
            }
        }
        public void RequestStopAndWaitForStop() {
            // Clearing the flag stops the loop after the current round. A final spark goes out
            // only if the in-round check sees the cleared flag before writing.
            SpeedCheckKeepAlive = false;
            if (SpeedThread != null) {
                SpeedThread.Join();
                SpeedThread = null;
            }
        }
    }
}
