using MoxiEnum;

namespace MoxiSdkW {
    // 校準狀態更新
    internal delegate void CalibrationStatusUpdateEventHandler(object sender, CalibrationStatusUpdateEventArgs e);
}
