/*
 * Drives ElectronicBalanceSerialPortHelper over a linked pseudo-terminal pair. Each test sets the
 * helper's static Setting and calls Init on the scale end, writes raw frames into the cable end,
 * and collects whatever the helper raises through its static DataReceived in a blocking queue. The
 * theories and facts cover each Type from 1 to 5, frames split across writes, sign, pounds and
 * rounding, unknown units, and the errors Init throws.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace EBM.SerialTests
{
    /// <summary>
    /// A socat pty pair stands in for the scale's cable: the helper opens one end, and the test
    /// writes the scale's frames to the other.
    /// </summary>
    public sealed class ElectronicBalanceSerialPortHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and link
        /// paths.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("ebm").FullName;
        private readonly Process socat;
        private readonly BlockingCollection<decimal> weights = new BlockingCollection<decimal>();

        public ElectronicBalanceSerialPortHelperTests()
        {
            // raw with echo=0 makes both ends pass bytes unchanged and echo nothing back.
            socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/scale pty,raw,echo=0,link={folder}/cable");
            // socat creates the links asynchronously, so this waits up to 100 × 50 ms = 5 s for
            // both of them to exist.
            for (var i = 0; i < 100 && !(File.Exists($"{folder}/scale") && File.Exists($"{folder}/cable")); i++)
            {
                Thread.Sleep(50);
            }
            // DataReceived is static, so setting it to null drops handlers left by earlier
            // instances and only this instance's queue receives weights.
            ElectronicBalanceSerialPortHelper.DataReceived = null;
            ElectronicBalanceSerialPortHelper.DataReceived += weights.Add;
        }

        public void Dispose()
        {
            // Killing socat closes both ptys before the folder that holds their links is deleted.
            socat.Kill();
            Directory.Delete(folder, true);
        }

        private void Connect(int type)
        {
            ElectronicBalanceSerialPortHelper.Setting = new ElectronicBalanceSetting { PortName = $"{folder}/scale", Type = type };
            ElectronicBalanceSerialPortHelper.Init();
        }

        private void Send(string frame)
        {
            // The cable is opened and closed for every frame, so each Send is a separate write.
            using (var cable = new FileStream($"{folder}/cable", FileMode.Open, FileAccess.Write))
            {
                var bytes = Encoding.ASCII.GetBytes(frame);
                cable.Write(bytes, 0, bytes.Length);
            }
        }

        private decimal Weigh(string frame)
        {
            Send(frame);
            // TryTake waits at most 5000 ms, and the failure message names the frame that produced
            // no weight.
            Assert.True(weights.TryTake(out var weight, 5000), "no weight arrived for " + frame);
            return weight;
        }

        [Theory]
        [InlineData(1, "+001.250kg\n")]
        [InlineData(2, "ST,GS,   1.250 kg\n")]
        [InlineData(3, "ST,GS,+001.250kg\n")]
        [InlineData(4, "=052.100=052.100=05")]
        [InlineData(5, "=052.10=052.10=052.")]
        public void EachScaleTypeGivesItsWeight(int type, string frame)
        {
            // Every row encodes 1.250 kg in the format its Type selects.
            Connect(type);
            Assert.Equal(1.250m, Weigh(frame));
        }

        [Theory]
        [InlineData(4, "=052.100=052.100=05")]
        [InlineData(5, "=052.10=052.10=052.")]
        public void FrameInTwoPartsIsReadWhole(int type, string frame)
        {
            Connect(type);
            // The first 5 characters go alone, and the 300 ms pause lets the helper take them as
            // an arrival of their own.
            Send(frame.Substring(0, 5));
            Thread.Sleep(300);
            Assert.Equal(1.250m, Weigh(frame.Substring(5)));
            // The whole frame sent afterwards must still give 1.250, so reading the split frame
            // left nothing behind.
            Assert.Equal(1.250m, Weigh(frame));
        }

        [Fact]
        public void SignPoundsAndRoundingUp()
        {
            Connect(1);
            Assert.Equal(-1.250m, Weigh("-001.250kg\n"));
            // 2.000 lb is expected as 0.907 kg.
            Assert.Equal(0.907m, Weigh("+002.000lb\n"));
            // A fourth decimal pushes the value up: 1.2341 becomes 1.235.
            Assert.Equal(1.235m, Weigh("+01.2341kg\n"));
        }

        [Fact]
        public void FrameWithUnknownUnitIsDropped()
        {
            Connect(3);
            // The helper reads one line each time data arrives, so the frames are sent apart.
            Send("ST,GS,+001.000oz\n");
            // The pause lets the oz frame be handled before the kg frame arrives.
            Thread.Sleep(500);
            Assert.Equal(2.5m, Weigh("ST,GS,+002.500kg\n"));
            // After 2.5 is taken the queue is empty, so the oz frame raised nothing.
            Assert.Empty(weights);
        }

        [Fact]
        public void InitRefusesWhatCannotConnect()
        {
            ElectronicBalanceSerialPortHelper.Setting = new ElectronicBalanceSetting { PortName = $"{folder}/scale" };
            // Assert.Throws<Exception> passes only for exactly Exception, not for a subclass; with
            // Type unset the message must mention Type.
            Assert.Contains("Type", Assert.Throws<Exception>(ElectronicBalanceSerialPortHelper.Init).Message);
            ElectronicBalanceSerialPortHelper.Setting = new ElectronicBalanceSetting { PortName = $"{folder}/none", Type = 1 };
            // A port path with nothing behind it must fail with a message containing "failed".
            Assert.Contains("failed", Assert.Throws<Exception>(ElectronicBalanceSerialPortHelper.Init).Message);
        }
    }
}
