/*
 * Carries one diagnostic sample from a sensor: raw and calibrated accelerometer, gyroscope and
 * magnetometer axes, the resulting quaternion, and status, bias and statistics values.
 * SetDirection derives a heading angle from two calibrated magnetometer axes. ToString lays every
 * field out as a labelled multi-line report, so SetDirection must run first for magDirection to be
 * current.
 */
using System;

namespace MoxiSdk.Model
{
    public class EngineerData
    {
        // raw data
        public int accX;
        public int accY;
        public int accZ;
        public int gyroX;
        public int gyroY;
        public int gyroZ;
        public int magX;
        public int magY;
        public int magZ;

        // calibrate data
        public float accCalX;
        public float accCalY;
        public float accCalZ;
        public float gyroCalX;
        public float gyroCalY;
        public float gyroCalZ;
        public float magCalX;
        public float magCalY;
        public float magCalZ;

        // result
        public MxMotionData quaternion;
        public int sensor_status;
        public float mag_norm;

        public float magBiasX;
        public float magBiasY;
        public float magBiasZ;
        public float sumOfAvg1;
        public float sumOfAvg2;
        public float sumOfAvg3;
        public float sumOfAvg4;
        public float var1;
        public float var2;
        public float var3;
        public float var4;
        public float gyroBiasX;
        public float gyroBiasY;
        public float gyroBiasZ;

        public float magDirection;

        /// <summary>
        /// Chooses the axis pair by i: 0 uses atan2(Y, Z), 1 or 2 uses atan2(Z, -Y), and any other
        /// value uses atan2(-Z, Y), each converted to degrees between -180 and 180. For example,
        /// magCalY=1 and magCalZ=0 give 90, 180 and 0 for those three cases.
        /// </summary>
        public void SetDirection(int i)
        {
            if (i == 0)
            {
                magDirection = (float)(Math.Atan2(magCalY, magCalZ) * (180 / Math.PI));
            }
            else if (i == 1 || i == 2)
            {
                magDirection = (float)(Math.Atan2(magCalZ, -magCalY) * (180 / Math.PI));
            }
            else
            {
                magDirection = (float)(Math.Atan2(-magCalZ, magCalY) * (180 / Math.PI));
            }
        }

        /// <summary>
        /// Status 0 prints as 9 Axis, 1 prints as 6 Axis, and any other value prints as its number;
        /// floats use the current culture's formatting.
        /// </summary>
        public override string ToString()
        {
            string statusText;
            if (sensor_status == 0)
            {
                statusText = "9 Axis";
            }
            else if (sensor_status == 1)
            {
                statusText = "6 Axis";
            }
            else
            {
                statusText = sensor_status.ToString();
            }
            // Placeholders 0 to 38 follow the argument order below, so adding a field means
            // changing both the format and the list.
            return string.Format("Raw Data\nAcc X:{0}\nAcc Y:{1}\nAcc Z:{2}\nGyro X:{3}\nGyro Y:{4}\nGyro Z:{5}\nMag X:{6}\nMag Y:{7}\nMag Z:{8}\n\nRaw Data Calibrated\nAcc X:{9}\nAcc Y:{10}\nAcc Z:{11}\nGyro X:{12}\nGyro Y:{13}\nGyro Z:{14}\nMag X:{15}\nMag Y:{16}\nMag Z:{17}\n\nQuaternion\nW: {18}\nX: {19}\nY: {20}\nZ: {21}\n\nSensor Status\n{22}\n\nMag Norm\n{23}\n\nMag Bias\nX: {24}\nY: {25}\nZ: {26}\n\nSum Of Avg\n1: {27}\n2: {28}\n3: {29}\n4: {30}\n\nVAR\n1: {31}\n2: {32}\n3: {33}\n4: {34}\n\nGyro Bias\nX: {35}\nY: {36}\nZ: {37}\nMag Direction\n{38}",
                accX, accY, accZ, gyroX, gyroY, gyroZ, magX, magY, magZ, accCalX, accCalY, accCalZ, gyroCalX, gyroCalY, gyroCalZ, magCalX, magCalY, magCalZ, quaternion.w, quaternion.x, quaternion.y, quaternion.z, statusText, mag_norm, magBiasX, magBiasY, magBiasZ, sumOfAvg1, sumOfAvg2, sumOfAvg3, sumOfAvg4, var1, var2, var3, var4, gyroBiasX, gyroBiasY, gyroBiasZ, magDirection);
        }
    }
}
