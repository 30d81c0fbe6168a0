/*
 * Declares P/Invoke entry points into a native SKF token library at a fixed System32 path. Each
 * method maps straight to a native export of the same name, and status codes come back unchanged
 * for the caller to check. Handles form a chain: SKF_ConnectDev yields a device handle,
 * SKF_OpenApplication takes it and yields an application handle, and SKF_OpenContainer or
 * SKF_CreateContainer take that and yield a container handle. The close and disconnect imports
 * take those handles back. The runtime loads the library on the first call to any of these
 * methods, so a missing DLL only shows up then, as a DllNotFoundException.
 */
using System;
using System.Runtime.InteropServices;
namespace BouncyCastle.PRINERA.Sign.UKey
{

    public class SKF_Map
    {

        /// <summary>
        /// Other locations of the same SKF library, and of a second native library, under SysWOW64
        /// and System32; the imports below write the System32 path directly instead of using these
        /// constants.
        /// </summary>
        private const String DEFAULT_SYSWOW64_SKF_PATH = "C:\\Windows\\SysWOW64\\SKFAPI20044.dll";

        private const String DEFAULT_SYSTEM32_SKF_PATH = "C:\\Windows\\System32\\SKFAPI20044.dll";

        private const String DEFAULT_SYSWOW64_CSP_PATH = "C:\\Windows\\SysWOW64\\GEA20044.dll";

        private const String DEFAULT_SYSTEM32_CSP_PATH = "C:\\Windows\\System32\\GEA20044.dll";

        /// <summary>
        /// Public static and not readonly, so an assignment anywhere changes the value every later
        /// reader of SGD_SM3 sees.
        /// </summary>
        public static UInt32 SGD_SM3 = 0x00000001;


        /// <summary>
        /// StdCall is set explicitly on this first group of imports; later imports omit it and get
        /// DllImport's default of Winapi, which is StdCall on x86 Windows. Under WOW64 a 32-bit
        /// process asking for the System32 path is redirected to SysWOW64, so the process bitness
        /// decides which copy is loaded. szNameList is a caller-owned buffer, and pulSize is passed
        /// by reference so the native side can read its capacity and write back a length.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumDev(int bPresent, byte[] szNameList, out UInt32 pulSize);

        /// <summary>
        /// Writes the device handle into phDev; that handle is what SKF_GetDevInfo,
        /// SKF_EnumApplication, SKF_OpenApplication, SKF_GenRandom and the digest and external-key
        /// calls take as hDev.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ConnectDev(byte[] szNameList, out System.IntPtr phDev);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetDevState(byte[] szNameList, ref UInt32 pulDevState);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetDevInfo(System.IntPtr hDev, out DEVINFO pDevInfo);

        /// <summary>
        /// Follows the same caller-buffer and by-reference length pattern as SKF_EnumDev, here for
        /// application names under an open device; SKF_EnumContainer and SKF_EnumFiles follow it
        /// for containers and files.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumApplication(System.IntPtr hDev, byte[] szAppName, out UInt32 pulSize);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_OpenApplication(System.IntPtr hDev, byte[] szAppName, out System.IntPtr phApplication);

        /// <summary>
        /// pulRetryCount is passed by reference so the native side can report a count back
        /// alongside the status code; the PIN goes as raw bytes, so its encoding is whatever the
        /// caller put in the array.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_VerifyPIN(System.IntPtr hApplication, UInt32 ulPINType, byte[] szPIN, out UInt32 pulRetryCount);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_SetLabel(System.IntPtr hDev, byte[] szLabel);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumContainer(System.IntPtr hApplication, byte[] szContainerName, out UInt32 pulSize);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_OpenContainer(System.IntPtr hApplication, byte[] szContainerName, out System.IntPtr phContainer);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_DeleteContainer(System.IntPtr hApplication, byte[] szContainerName);

        /// <summary>
        /// A C# bool parameter is marshaled by default as a 4-byte Win32 BOOL, so bSignFlag arrives
        /// as 0 or 1; pbCert and pulCertLen follow the caller-buffer and length pattern.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ExportCertificate(System.IntPtr hContainer, bool bSignFlag, byte[] pbCert, out UInt32 pulCertLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetConProperty(System.IntPtr hContainer, ref UInt32 pulConProperty);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_RSAPriKeyEncrypt(System.IntPtr hContainer, byte[] pbInData, UInt32 dwDataLen, byte[] pbOutData, ref UInt32 pwdOutDataLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumFiles(System.IntPtr hApplication, byte[] szFileList, out UInt32 pulSize);

        /// <summary>
        /// File names in these file calls are String, which DllImport marshals by default as a
        /// null-terminated ANSI string in the system code page, unlike the byte[] names used above.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetFileInfo(System.IntPtr hApplication, String szFileName, out FILEATTRIBUTE pFileInfo);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_CreateFile(System.IntPtr hApplication, String szFileName, UInt32 ulFileSize, UInt32 ulReadRights, UInt32 ulWriteRights);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_DeleteFile(System.IntPtr hApplication, String szFileName);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_WriteFile(System.IntPtr hApplication, String szFileName, UInt32 ulOffset, byte[] pbData, UInt32 ulSize);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ReadFile(System.IntPtr hApplication, String szFileName, UInt32 ulOffset, UInt32 ulSize, byte[] pbOutData, out UInt32 pulOutLen);

        /// <summary>
        /// The old and new PINs go as String here while SKF_VerifyPIN takes a byte[], so the two
        /// calls encode PINs differently: ANSI conversion here, raw bytes there.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ChangePIN(System.IntPtr hApplication, UInt32 ulPINType, string szOldPin, string szNewPin, out UInt32 pulRetryCount);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_CreateContainer(System.IntPtr hApplication, string szContainerName, out System.IntPtr phContainer);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ImportRSAKeyPair(System.IntPtr hContainer, UInt32 ulSymAlgId, byte[] pbWrappedKey, UInt32 ulWrappedKeyLen, byte[] pbEncryptedData, UInt32 ulEncryptedDataLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ImportCertificate(System.IntPtr hContainer, bool bSignFlag, byte[] pbCert, UInt32 ulCertLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_GenExtRSAKey(System.IntPtr hDev, UInt32 SKF_GenExtRSAKey, ref RSAPRIVATEKEYBLOB pBlob);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_GenRSAKeyPair(System.IntPtr hContainer, UInt32 ulBitsLen, ref RSAPUBLICKEYBLOB pBlob);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_GenECCKeyPair(System.IntPtr hContainer, UInt32 ulAlgId, out ECCPUBLICKEYBLOB pBlob);

        /// <summary>
        /// Two overloads of one export: this one fills an ECCPUBLICKEYBLOB structure in place, and
        /// the next writes into a raw byte[]; in both, pulBlobLen carries the buffer size.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ExportPublicKey(System.IntPtr hContainer, bool bSignFlag, out ECCPUBLICKEYBLOB pbBlob, out uint pulBlobLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ExportPublicKey(System.IntPtr hContainer, bool bSignFlag, byte[] pbBlob, out uint pulBlobLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_DigestInit(System.IntPtr hDev, UInt32 ulAlgID, ref ECCPUBLICKEYBLOB pPubKey, byte[] pucID, int ulIDLen, out System.IntPtr phHash);

        /// <summary>
        /// The byte[] form lets a caller pass null for pPubKey, which marshals as a null pointer,
        /// whereas the ref-struct form above always passes a structure's address.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_DigestInit(System.IntPtr hDev, UInt32 ulAlgID, byte[] pPubKey, byte[] pucID, int ulIDLen, ref System.IntPtr phHash);

        /// <summary>
        /// The hash handle written by SKF_DigestInit is what SKF_DigestUpdate and SKF_DigestFinal
        /// take as hHash, so a digest runs Init, any number of Updates, then Final.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_DigestUpdate(System.IntPtr hHash, byte[] pbData, int ulDataLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_DigestFinal(System.IntPtr hHash, byte[] pHashData, out UInt32 pulHashLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_CloseHandle(IntPtr hHandle);

        /// <summary>
        /// The signature comes back in the ECCSIGNATUREBLOB passed by reference; the container
        /// handle is one from SKF_OpenContainer or SKF_CreateContainer.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ECCSignData(System.IntPtr hContainer, byte[] pbData, UInt32 ulDataLen, out ECCSIGNATUREBLOB pSignature);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ECCVerify(System.IntPtr hDev, ref ECCPUBLICKEYBLOB pECCPubKeyBlob, byte[] pbData, UInt32 ulDataLen, ref ECCSIGNATUREBLOB pSignature);

        /// <summary>
        /// The close and disconnect imports return int while the rest return UInt32, so callers
        /// compare these status codes as signed values.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern int SKF_CloseApplication(IntPtr hApplication);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern int SKF_CloseContainer(IntPtr hContainer);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern int SKF_DisConnectDev(IntPtr hDev);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_WaitForDevEvent(System.Text.StringBuilder szDevName, ref UInt32 pulDevNameLen, ref UInt32 pulEvent);

        /// <summary>
        /// Overloaded on the device-name argument: one form takes a byte[] the native side writes
        /// into, the other a StringBuilder.
        /// </summary>
        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_WaitForDevEvent(byte[] szDevName, ref UInt32 pulDevNameLen, ref UInt32 pulEvent);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_CancelWaitForDevEvent();

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_GenRandom(IntPtr hDev, byte[] pbRandom, int ulRandomLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ExtECCEncrypt(IntPtr hDev, ref ECCPUBLICKEYBLOB pECCPubKeyBlob, byte[] pbPlainText, int ulPlainTextLen, out ECCCIPHERBLOB pCipherText);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ExtECCDecrypt(IntPtr hDev, ref PECCPRIVATEKEYBLOB pECCPriKeyBlob, ref ECCCIPHERBLOB pCipherText, byte[] pbPlainText, out UInt32 ulPlainTextLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ImportECCKeyPair(IntPtr hContainer, ref ENVELOPEDKEYBLOB pEnvelopedKeyBlob);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ExtECCVerify(IntPtr hDev, ref ECCPUBLICKEYBLOB pECCPubKeyBlob, byte[] pbData, UInt32 ulDataLen, ref PECCSIGNATUREBLOB pSignature);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_EncryptInit(IntPtr hKey, ref BLOCKCIPHERPARAM EncryptParam);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_Encrypt(IntPtr hKey, byte[] pbData, UInt32 ulDataLen, Byte[] pbEncryptedData, ref UInt32 pulEncryptedLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_EncryptFinal(IntPtr hKey, Byte[] pbEncryptedData, ref UInt32 pulEncryptedDataLen);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ECCExportSessionKey(IntPtr hContainer, UInt32 ulAlgId, ref ECCPUBLICKEYBLOB pPubKeya, ref PECCCIPHERBLOB pData, ref IntPtr phSessionKey);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_ImportSessionKey(IntPtr hContainer, UInt32 ulAlgId, byte[] pbWrapedData, UInt32 ulWrapedLen, ref IntPtr phKey);

        [DllImport("C:\\Windows\\System32\\SKFAPI20044.dll")]
        public static extern UInt32 SKF_UnblockPIN(IntPtr hApplication, String szAdminPIN, String szNewUserPIN, out UInt32 pulRetryCount);

    }
}
