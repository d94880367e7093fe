using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MoxiDevice;
using MoxiEnum;
using Xunit;

/// <summary>
/// What the Wi-Fi hub does that the app's device tests don't reach: MoxiManager against the garment
/// stand-in (upper and lower garment, firmware B13) on 127.0.0.1. MoxiManager is one process-wide hub
/// on port 6000, so these run one at a time and each closes it again.
/// </summary>
[Collection("Wi-Fi hub")]
public class WifiTests : IDisposable
{
    readonly MoxiManager hub = MoxiManager.Instance;
    readonly WifiGarment garment;

    public WifiTests()
    {
        Assert.Contains("127.0.0.1:6000", hub.ConnectWifiDevice());
        garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B13");
        garment.Connect();
        Assert.True(TestApp.RunUntil(() => hub.DeviceLinkStatus == DeviceLinkStatus.All));
    }

    public void Dispose()
    {
        if (hub.IsDeviceRunning)
        {
            hub.StopMotionCapture();
        }
        garment.Close();
        TestApp.RunUntil(() => !hub.IsDeviceConnected);
        hub.Disconnect();
    }

    [Fact]
    public void CheckDeviceVersionReportsOlderFirmware()
    {
        bool? outdated = null;
        hub.CheckDeviceVersion("B14", result => outdated = result);
        Assert.True(TestApp.RunUntil(() => outdated != null));
        Assert.True(outdated);
    }

    [Fact]
    public void SensorDisconnectReachesOnMoxiError()
    {
        MoxiPosition[] positions = null;
        var appHook = hub.onMoxiError;
        hub.onMoxiError = (type, code, p) => positions = type == MoxiDeviceType.Lower && code == MoxiErrorCode.SensorDisconnect ? p : null;
        garment.ReportSensorDisconnect(1, 0x02 | 0x20);
        Assert.True(TestApp.RunUntil(() => positions != null));
        hub.onMoxiError = appHook;
        Assert.Equal(new[] { MoxiPosition.LeftCalf, MoxiPosition.Hip }, positions);
    }

    /// <summary>
    /// Another device on the hub's port, which sends the given bytes.
    /// </summary>
    static Socket Device(params byte[] data)
    {
        var device = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        device.Connect(IPAddress.Loopback, 6000);
        device.Send(data);
        return device;
    }

    [Fact]
    public void CalibrationStepOneListsTheMissingSensors()
    {
        MoxiPosition[] positions = null;
        var appHook = hub.onMoxiError;
        hub.onMoxiError = (type, code, p) => positions = type == MoxiDeviceType.Upper && code == MoxiErrorCode.SensorDisconnect ? p : null;
        // Step 1 of the upper garment: every sensor bit but RightArm's (0x04).
        using var device = Device(0xFE, 0x00, 0x00, 0x01, 0x2B, 0, 0, 0, 0xEF);
        Assert.True(TestApp.RunUntil(() => positions != null));
        hub.onMoxiError = appHook;
        Assert.Equal(new[] { MoxiPosition.RightArm }, positions);
    }

    [Fact]
    public void PacketsSplitAcrossReadsArriveWholeWhileAnotherDeviceConnects()
    {
        var outdated = new ConcurrentQueue<bool>();
        hub.CheckDeviceVersion("B12", outdated.Enqueue);
        Assert.True(TestApp.RunUntil(() => outdated.Count == 1));
        // A version answer (AE code readiness EA) from a second device, its header read alone.
        using var first = Device(0xAE);
        Thread.Sleep(200);
        using var second = Device(0xAE, 0x03, 0x01, 0xEA);
        Assert.True(TestApp.RunUntil(() => outdated.Count == 2));
        first.Send(new byte[] { 0x03, 0x01, 0xEA });
        Assert.True(TestApp.RunUntil(() => outdated.Count == 3));
        Assert.Equal(new[] { false, true, true }, outdated);
    }

    [Fact]
    public void DisconnectWhileStreamingDropsTheLink()
    {
        hub.StartMotionCapture();
        hub.Disconnect();
        Assert.True(TestApp.RunUntil(() => !hub.IsDeviceConnected));
        Assert.Equal(DeviceLinkStatus.NoLink, hub.DeviceLinkStatus);
        Assert.True(garment.WaitClosed(TimeSpan.FromSeconds(5)));
    }
}
