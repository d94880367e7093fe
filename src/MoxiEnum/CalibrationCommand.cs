/*
 * Internal integer codes for calibration commands, numbered zero to four.
 */
namespace MoxiEnum {
    internal enum CalibrationCommand : int {
        StartSensorCalibration = 0x00,
        ShowSensorInfo = 0x01,
        x01 = 0x02,
        x02 = 0x03,
        other = 0x04,
    }
} 
