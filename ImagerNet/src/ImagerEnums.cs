/*
 * Defines the option sets for the scanner library: device models, scan sound, save naming, Code 39
 * format, decode mode, camera resolution and format, OCR mode and IQ_TYPE.
 */
namespace ImagerNet
{
    /// <summary>
    /// Each enum starts at 0 and counts up by one in declared order, so inserting or reordering
    /// members shifts the integer value of every later member.
    /// </summary>
    public enum SCAN_DEVICE_TYPE
    {
        DEVICE_M3SKY = 0,
        DEVICE_M3SKYSAM,
        DEVICE_MM3,
        DEVICE_M3ORANGE,
        DEVICE_M3SMART_CE,
        DEVICE_M3SMART_WM,
        DEVICE_M3GREEN,
        DEVICE_M3T,
        DEVICE_M3POS
    }

    public enum SCAN_SOUND
    {
        SOUND_DEFAULT = 0,
        SOUND_BEEP,
        SOUND_NONE
    }

    public enum SAVE_MODE
    {
        SAVE_DATE = 0,
        SAVE_CUSTOM_WITH_NUM,
        SAVE_CUSTOM
    }

    public enum CODE39_FORMAT
    {
        CODE39_STANDARD = 0,
        CODE39_CODE32,
        CODE39_TRIOPTIC
    }

    public enum DECODEMODE
    {
        DECODE_STANDARD = 0,
        DECODE_QUICK_OMNI,
        DECODE_LINEAR_PRIORITY
    }

    public enum CAM_RESOLUTION
    {
        CAM_640X480 = 0,
        CAM_320X240,
        CAM_160X120
    }

    public enum CAM_FORMAT
    {
        CAM_JPG = 0,
        CAM_BMP
    }
    public enum OCR_MODE
    {
        MODE_OCR_DISABLED = 0,
        MODE_OCR_A,
        MODE_OCR_B,
        MODE_OCR_MONEY,
        MODE_OCR_MICR_UNSUPPORTED
    }
    public enum IQ_TYPE
    {
        IQ_AZTEC = 0,
        IQ_CODE39
    }
}
