using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MoxiDevice;
using MoxiEnum;
using MoxiSdk;
using MoxiSdk.Model;
using Xunit;

/// <summary>
/// The Wi-Fi jobs through MoxiManager as the app calls it, against the garment stand-in (upper and
/// lower garment, firmware B13) on 127.0.0.1. MoxiManager is one process-wide hub on port 6000, so
/// these run one at a time and each closes it again.
/// </summary>
[Collection("Wi-Fi hub")]
public class WifiTests : IDisposable
{
    readonly MoxiManager hub = MoxiManager.Instance;
    readonly WifiGarment garment;
    MoxiConnectionCode? connected;
    int acks;

    public WifiTests()
    {
        hub.onConnected = (code, positions) => connected = code;
        hub.onCommandSuccess = () => Interlocked.Increment(ref acks);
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
        hub.onCommandSuccess = null;
        hub.onMoxiError = null;
    }

    [Fact]
    public void ConnectOverWifi()
    {
        Assert.Equal(MoxiConnectionCode.Success, connected);
        Assert.True(hub.IsDeviceConnected);
        Assert.Equal(2, hub.DeviceCount);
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
    public void InitialPoseSensorsAndCalibration()
    {
        hub.SetDeviceInitialPose(InitialPose.Sit);
        Assert.True(TestApp.RunUntil(() => acks == 2));
        hub.SetDeviceSensorDisable(new List<MoxiPosition> { MoxiPosition.LeftArm, MoxiPosition.RightCalf });
        Assert.True(TestApp.RunUntil(() => acks == 4));

        Dictionary<MoxiPosition, bool> status = null;
        hub.onCalibrationStatusChange = s => status = new Dictionary<MoxiPosition, bool>(s);
        hub.StartCalibration();
        Assert.True(TestApp.RunUntil(() => status != null && status[MoxiPosition.Hip]));
        Assert.False(status[MoxiPosition.LeftArm] || status[MoxiPosition.RightCalf]);
        Assert.True(status[MoxiPosition.Chest] && status[MoxiPosition.RightArm] && status[MoxiPosition.LeftThigh]);

        // The file's chest and hip headings are 0 and 30 degrees apart: Poor.
        InitializationResult? result = null;
        hub.onInitializationFinish = r => result = r;
        hub.StartMotionCapture();
        Assert.True(TestApp.RunUntil(() => result != null));
        Assert.Equal(InitializationResult.Poor, result);
    }

    [Fact]
    public void MotionCaptureStreamsTheRecordAndStops()
    {
        hub.StartMotionCapture();
        // The first five blocks after a start are dropped; then both garments' sensors follow the files.
        Assert.True(TestApp.RunUntil(() => !hub.GetMotionData()[MoxiPosition.RightArm].Equals(MxMotionData.identity)));
        Dictionary<MoxiPosition, MxMotionData> data = hub.GetMotionData();
        Assert.Contains(data[MoxiPosition.RightArm], FileValues("wifi_Upper.txt", 5));
        Assert.Contains(data[MoxiPosition.LeftThigh], FileValues("wifi_Lower.txt", 3));
        Assert.Equal(FileValues("wifi_Lower.txt", 1)[0], data[MoxiPosition.Hip]);

        hub.StopMotionCapture();
        Assert.True(TestApp.RunUntil(() => acks == 2));
        Assert.False(hub.IsDeviceRunning);
    }

    [Fact]
    public void RecordWhileStreaming()
    {
        string upper = Path.Combine(Path.GetTempPath(), $"wifi{Environment.ProcessId}_Upper.txt");
        string lower = upper.Replace("_Upper", "_Lower");
        hub.StartMotionCapture();
        hub.StartRecordData(MoxiDeviceType.Upper, new StreamWriter(upper));
        hub.StartRecordData(MoxiDeviceType.Lower, new StreamWriter(lower));
        Thread.Sleep(500);
        hub.StopRecordData();

        List<Dictionary<MoxiPosition, MxMotionData>> frames = MoxiUtil.FileReader.ReadFile(new[] { upper, lower });
        File.Delete(upper);
        File.Delete(lower);
        Assert.True(frames.Count > 20);
        MxMotionData hip = FileValues("wifi_Lower.txt", 1)[0];
        Assert.All(frames, f => Assert.Equal(hip.z, f[MoxiPosition.Hip].z, 5));
    }

    [Fact]
    public void SensorDisconnectReachesOnMoxiError()
    {
        MoxiPosition[] positions = null;
        hub.onMoxiError = (type, code, p) => positions = type == MoxiDeviceType.Lower && code == MoxiErrorCode.SensorDisconnect ? p : null;
        garment.ReportSensorDisconnect(1, 0x02 | 0x20);
        Assert.True(TestApp.RunUntil(() => positions != null));
        Assert.Equal(new[] { MoxiPosition.LeftCalf, MoxiPosition.Hip }, positions);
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

    /// <summary>
    /// The quaternions (w, x, y, z) of one sensor id in every line of a test record file.
    /// </summary>
    static List<MxMotionData> FileValues(string name, int id)
    {
        return File.ReadLines(TestApp.Data(name)).Select(line => line.Split(',').Select(float.Parse).ToArray())
            .Select(f => new MxMotionData(f[3 + (id - 1) * 5], f[4 + (id - 1) * 5], f[5 + (id - 1) * 5], f[6 + (id - 1) * 5])).ToList();
    }
}
