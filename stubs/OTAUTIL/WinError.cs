// Stand-in for the Win32 error codes of the maker's HID library (OTAUTIL.Win32.WinError), which
// cannot be had; see README, "stubs".
namespace OTAUTIL.Win32
{
    public static class WinError
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_OPERATION_ABORTED = 995;
        public const int ERROR_DEVICE_NOT_CONNECTED = 1167;
    }
}
