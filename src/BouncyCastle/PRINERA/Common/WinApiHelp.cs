/*
 * Asks the Windows wininet library whether the machine reports an internet connection.
 */
using System.Runtime.InteropServices;

namespace BouncyCastle.PRINERA.Common
{
    public class WinApiHelp
    {
        [DllImport("wininet", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(
                out int connectionDescription,
                int reservedValue
        );

        public static bool IsNetWorkConnect()
        {
            int i = 0;

            // The connection-description flags returned through i are ignored, and only the
            // boolean result is used.
            return InternetGetConnectedState(out i, 0) == true;
        }
    }
}
