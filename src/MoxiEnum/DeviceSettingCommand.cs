/*
 * Internal codes for device setting items, starting at 0x01 rather than zero: angle output mode,
 * calibration behaviour, initial pose, sensor disabling and a reverse flag.
 */
namespace MoxiEnum {
    internal enum DeviceSettingCommand {
        //角度回転角度
        AngleRotationAngle = 0x01,
        //角度重力
        AngleAngleGravity = 0x02,
        //初回キャリブレーション時センサ状態チェック
        CalibrationSensorStatusCheck = 0x03,
        //一回目のキャリブレーションは初期姿勢のみ取得
        CalibrationOnlyInitialPose = 0x04,
        //ポーズ設定
        SelectInitialPose = 0x05,
        //disable sensor
        SelectSensorDisable = 0x06,
        //反転フラグ
        ReverseFlag = 0x07
    }
}
