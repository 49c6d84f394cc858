/*
 * Drives the Elzab and Fawag scale services against FakeSerial, an in-memory serial port that is
 * also its own factory. Each service therefore opens it and gets the queued reads back in order.
 * The tests check which weight WaitUntilStable returns and which frames reach the port. For Fawag
 * they also check the readings raised through WeightRecived.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using zaltelin.Scale;
using zaltelin.Scale.Services;

namespace zaltelin.Fiscalization.Tests;

public class ScaleTests
{
    /// <summary>Port szeregowy zwracający kolejne przygotowane odczyty.</summary>
    private sealed class FakeSerial(params byte[][] reads) : ISerialConnection, ISerialConnectionFactory
    {
        private readonly Queue<byte[]> reads = new(reads);
        public List<byte[]> Written { get; } = new();
        public bool IsOpen { get; private set; }
        public void Open() => IsOpen = true;
        public void Close() => IsOpen = false;
        public void Write(byte[] buffer) => Written.Add(buffer);
        /// <summary>
        /// Each read returns the next queued array whatever size or timeout is asked for. Dequeue
        /// throws once the queue is empty, so a service that reads more times than prepared fails
        /// the test.
        /// </summary>
        public Task<byte[]> ReadAsync(int maximumBytes, int timeoutMilliseconds, CancellationToken cancellationToken = default) => Task.FromResult(reads.Dequeue());
        public void DiscardInBuffer() { }
        public void Dispose() { }
        public IReadOnlyList<string> GetPortNames() => new[] { "COM1" };
        public Task<bool> RequestPermissionAsync(string portName, CancellationToken cancellationToken = default) => Task.FromResult(true);
        /// <summary>
        /// Returns itself for any port and settings, so the test keeps access to Written and
        /// IsOpen.
        /// </summary>
        public ISerialConnection Create(string portName, BaudRate rate, ConnectionParameters parameters) => this;
    }

    [Fact]
    public async Task Elzab_skips_a_malformed_frame_and_reads_the_weight()
    {
        // The first read is cut short and must be skipped. The second carries the weight text
        // 1.234 between its leading bytes and the closing CR LF.
        var serial = new FakeSerial(new byte[] { 0x1B, 0x53, 0x20 }, new byte[] { 0x1B, (byte)'S', (byte)' ', (byte)' ', (byte)'1', (byte)'.', (byte)'2', (byte)'3', (byte)'4', 0x0D, 0x0A });
        var scale = new ElzabScaleService(NullLogger<FawagScaleService>.Instance, serial);
        Assert.True(scale.Initialize("COM1"));

        Assert.Equal(1.234m, await scale.WaitUntilStable(delay: 1));
        Assert.All(serial.Written, x => Assert.Equal(new byte[] { 0x1B, 0x4D, 0x03, 0x82, 0x0A }, x));
        // Two identical requests reach the port: one before the malformed reply and one before the
        // good one.
        Assert.Equal(2, serial.Written.Count);
    }

    [Fact]
    public async Task Fawag_waits_past_an_unstable_frame()
    {
        byte[] Frame(byte status) => new byte[] { 0x02, (byte)'4', (byte)'3', (byte)'2', (byte)'1', (byte)'0', (byte)'0', (byte)'3', status, 0x03 };
        var serial = new FakeSerial(Frame(0x00), Frame(0x20));
        var scale = new FawagScaleService(NullLogger<FawagScaleService>.Instance, serial);
        var seen = new List<WeightResult>();
        scale.WeightRecived += x => seen.Add(x);
        scale.Initialize("COM1", BaudRate.Baud_9600, ConnectionParameters.NO_PARITY_7BIT_DATA_1STOP);

        Assert.Equal(1.234m, await scale.WaitUntilStable(delay: 1));
        // The first frame is reported unstable with the same weight, and WaitUntilStable keeps
        // reading until the second frame arrives.
        Assert.False(seen[0].Stable);
        Assert.Equal(1.234m, seen[0].Weight);
        Assert.All(serial.Written, x => Assert.Equal(new byte[] { 0x05 }, x));
    }
}
