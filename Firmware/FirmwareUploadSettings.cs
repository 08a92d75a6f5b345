/*
 * Holds upload settings; HeaderOffset locates the program header and ExternalFlashBlocksize sets
 * the external erase step.
 */
using SensorData;

namespace Firmware
{
    public class FirmwareUploadSettings
    {
        public int HeaderOffset;
        public int Baudrate;
        public eMbWordOrder WordOrder;
        public int Pagesize;
        public int StartPage;
        public int ExternalFlashBlocksize;
    }
}
