/*
 * Runs Player forms on a real message loop against generated silent WAV files. One test checks
 * that a one-second file closes its form on its own, in about that time. The other checks that
 * CloseForm ends a five-second file early.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace ExternalMotionPlayer.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// 8000 samples a second at 16 bits, mono, is 16000 bytes a second, so 1 second gives 16000
        /// bytes of silence.
        /// </summary>
        private static string WriteWav(int seconds)
        {
            var path = Path.GetTempFileName();
            using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
                writer.Write(new byte[16000 * seconds], 0, 16000 * seconds);
            return path;
        }

        [Fact]
        public void PlaysToTheEndAndCloses()
        {
            var player = new Player(WriteWav(1));
            var clock = Stopwatch.StartNew();
            Application.Run(player);
            Assert.InRange(clock.ElapsedMilliseconds, 1000, 3000);
            Assert.True(player.IsDisposed);
        }

        [Fact]
        public void CloseFormStopsEarly()
        {
            var player = new Player(WriteWav(5));
            // A Windows Forms timer ticks on the thread that runs the message loop, so CloseForm
            // runs on the form's own thread about 300 ms after Application.Run starts.
            var timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += (s, e) => player.CloseForm();
            var clock = Stopwatch.StartNew();
            Application.Run(player);
            timer.Dispose();
            Assert.True(clock.ElapsedMilliseconds < 2000);
        }
    }
}
