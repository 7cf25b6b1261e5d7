// Stand-in for the maker's device SDK: the native protocol that FlashLib talks to a device.
namespace ObvaRo.RRSystem.FlashLib
{
    public interface IFlashLibDevice
    {
        NativeMessage SendNativeCommand(NativeMessageType command, byte[] data, bool waitForResponse);
    }

    /// <summary>
    /// A device's reply: its status and payload.
    /// </summary>
    public class NativeMessage
    {
        public int nativeMsgType;
        public byte[] data;
    }

    public enum NativeMessageType : byte
    {
        EchoString = 0x40,
        ReadJsonFlashSummary,
        ReadFlashSummary,
        ReadModuleDetails,
        EraseEntry,
        WriteEntryHeader,
        WriteImage,
        WriteData,
        WriteWebData,
        WriteConfigurationCreate,
        WriteConfigurationWrite,
        WriteSystemConfiguration,
        SoftReset,
        NM_READ_AREA,
        NM_READ_DATAPART,
        NM_READ_CONFIGAREA,
        NM_WRITE_AREA,
    }

    public class FlashLibResult
    {
        public enum Message
        {
            Success = 1,
            Failure = 2,
            UnknownCommand = 3,
            InsufficientSpace = 4,
            EchoNotSupported = 5,
        }

        public enum SystemConfig
        {
            Success = 1,
        }
    }

    public static class NativeConstants
    {
        public const int ERR_NONE = 0;
        public const int ERR_INAV = 0x0A;
        public const int ERR_NOIR = 0x0B;
    }
}
