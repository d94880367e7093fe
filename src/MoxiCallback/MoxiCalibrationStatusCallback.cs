using MoxiEnum;

namespace MoxiCallback {
    // 校準狀態更新
    internal delegate void OnCalibrationStatusUpdate(MoxiDeviceType type, int step, byte[] data);
}
