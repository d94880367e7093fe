/*
 * Holds one set of integer accelerometer, gyroscope and magnetometer readings, three axes each,
 * all zero by default, and prints them comma-separated.
 */
namespace MoxiSdk.Model
{
    public class MxRawData
    {
        public int accX;
        public int accY;
        public int accZ;
        public int gyroX;
        public int gyroY;
        public int gyroZ;
        public int magX;
        public int magY;
        public int magZ;

        public MxRawData()
        {
            this.accX = 0;
            this.accY = 0;
            this.accZ = 0;
            this.gyroX = 0;
            this.gyroY = 0;
            this.gyroZ = 0;
            this.magX = 0;
            this.magY = 0;
            this.magZ = 0;
        }

        /// <summary>
        /// Takes the nine values in the same order ToString prints them.
        /// </summary>
        public MxRawData(int accX, int accY, int accZ, int gyroX, int gyroY, int gyroZ, int magX, int magY, int magZ)
        {
            this.accX = accX;
            this.accY = accY;
            this.accZ = accZ;
            this.gyroX = gyroX;
            this.gyroY = gyroY;
            this.gyroZ = gyroZ;
            this.magX = magX;
            this.magY = magY;
            this.magZ = magZ;
        }

        /// <summary>
        /// The order is acc, gyro, mag, each X,Y,Z, with no spaces or trailing comma; e.g. all
        /// zeros give 0,0,0,0,0,0,0,0,0.
        /// </summary>
        public override string ToString()
        {
            return accX.ToString() + ',' + accY.ToString() + ',' + accZ.ToString() + ',' + gyroX.ToString() + ',' + gyroY.ToString() + ',' + gyroZ.ToString() + ',' + magX.ToString() + ',' + magY.ToString() + ',' + magZ.ToString();
        }
    }
}
