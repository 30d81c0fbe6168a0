/*
 * Declares the native entry points that let managed code drive a cryptographic USB key through its
 * SKF library. The handles chain from one call to the next. SKF_ConnectDev yields the device
 * handle that SKF_OpenApplication needs. The application handle is used to check PINs, enumerate
 * and open containers, and work with files. The container handle is what key-pair generation,
 * certificate and public-key export, and ECC signing take. Digest calls share their own handle,
 * from SKF_DigestInit through SKF_DigestUpdate to SKF_DigestFinal. Each open call has a matching
 * close call: SKF_CloseHandle, SKF_CloseContainer, SKF_CloseApplication and SKF_DisConnectDev.
 */
using System;
using System.Runtime.InteropServices;
using BouncyCastle.PRINERA.Sign.UKey;

namespace BouncyCastle.PRINERA.Sign.LoginKey
{
    /// <summary>
    /// Imports that give no CallingConvention use the default Winapi convention, which is StdCall
    /// on Windows, so every entry point shares one convention. A C# bool such as bSignFlag marshals
    /// as a 4-byte Win32 BOOL, and string parameters marshal as ANSI text. A byte[] passes a
    /// pointer to the array's bytes, so for names and PINs given as bytes the caller supplies the
    /// encoding and any terminator. Parameters taken by ref are in-out: sizes, handles and blob
    /// structs are read by the library and written back by it, so each struct must match the native
    /// layout field for field.
    /// </summary>
    public class SKF_Map
    {
        private const string DEFAULT_SYSWOW64_SKF_PATH = "C:\\Windows\\SysWOW64\\SKFAPI20044.dll";
        /// <summary>
        /// Every DllImport in the class names this constant, so the loaded library is chosen here
        /// alone. Because DllImport needs a compile-time constant, the path cannot be picked at run
        /// time through the attribute. The library is loaded on the first call to any import. A
        /// missing file then surfaces as DllNotFoundException from that call, and a library whose
        /// bitness differs from the process surfaces as BadImageFormatException.
        /// </summary>
        private const string DEFAULT_SYSTEM32_SKF_PATH = "C:\\Windows\\System32\\mtoken_gm3000.dll";
        private const string DEFAULT_SYSWOW64_CSP_PATH = "C:\\Windows\\SysWOW64\\GEA20044.dll";
        private const string DEFAULT_SYSTEM32_CSP_PATH = "C:\\Windows\\System32\\GEA20044.dll";

        // 以下方法一次性调用

        //列举设备
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumDev(int bPresent, byte[] szNameList, ref UInt32 pulSize);

        //连接设备
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ConnectDev(byte[] szNameList, ref IntPtr phDev);

        //获取设备状态
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetDevState(byte[] szNameList, ref UInt32 pulDevState);

        //获取设备信息
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetDevInfo(IntPtr hDev, ref DEVINFO pDevInfo);

        //关闭设备
        //完成应用程序与设备通讯后，必须调用SKF_DisConnectDev函数断开设备连接。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern int SKF_DisConnectDev(IntPtr hDev);



        //枚举应用
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumApplication(IntPtr hDev, byte[] szAppName, ref UInt32 pulSize);

        //打开应用
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_OpenApplication(IntPtr hDev, byte[] szAppName, ref IntPtr phApplication);

        //关闭应用
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern int SKF_CloseApplication(IntPtr hApplication);

        //验证PIN
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_VerifyPIN(IntPtr hApplication, UInt32 ulPINType, byte[] szPIN, ref UInt32 pulRetryCount);

        //设置设备标签
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_SetLabel(IntPtr hDev, byte[] szLabel);




        //枚举容器
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumContainer(IntPtr hApplication, byte[] szContainerName, ref UInt32 pulSize);

        //打开容器
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_OpenContainer(IntPtr hApplication, byte[] szContainerName, ref IntPtr phContainer); // IntPtr.Zero

        //删除容器
        //当SKF_DeleteContainer被调用时，与容器相关的资源将被释放。如密钥对等。容器被删除后，必须调用SKF_CloseContainer来关闭应用与容器的连接。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_DeleteContainer(IntPtr hApplication, byte[] szContainerName);




        //导出证书
        //函数功能：获取指定容器中的签名/加密证书。
        /// <summary>
        /// 获取指定容器中的签名/加密证书
        /// </summary>
        /// <param name="hContainer"></param>
        /// <param name="bSignFlag">签名证书则为TRUE,加密证书为FALSE</param>
        /// <param name="pbCert"></param>
        /// <param name="pulCertLen"></param>
        /// <returns></returns>
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ExportCertificate(IntPtr hContainer, bool bSignFlag, byte[] pbCert, ref UInt32 pulCertLen);


        //获取容器属性
        //函数功能：获取指定容器的属性。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetConProperty(IntPtr hContainer, ref UInt32 pulConProperty);

        //RSA私钥加密数据
        //函数功能：使用容器的签名私钥对数据进行私钥加密，用于兼容不支持摘要运算接口的应用程序。。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_RSAPriKeyEncrypt(IntPtr hContainer, byte[] pbInData, UInt32 dwDataLen, byte[] pbOutData, ref UInt32 pwdOutDataLen);

        //枚举文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_EnumFiles(IntPtr hApplication, byte[] szFileList, ref UInt32 pulSize);

        //获取文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_GetFileInfo(IntPtr hApplication, String szFileName, ref FILEATTRIBUTE pFileInfo);

        //创建文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_CreateFile(IntPtr hApplication, String szFileName, UInt32 ulFileSize, UInt32 ulReadRights, UInt32 ulWriteRights);

        //删除文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_DeleteFile(IntPtr hApplication, String szFileName);

        //写入文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_WriteFile(IntPtr hApplication, String szFileName, UInt32 ulOffset, byte[] pbData, UInt32 ulSize);
        //读取文件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SKF_ReadFile(IntPtr hApplication, String szFileName, UInt32 ulOffset, UInt32 ulSize, byte[] pbOutData, ref UInt32 pulOutLen);


        //修改PIN
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ChangePIN(IntPtr hApplication, UInt32 ulPINType, string szOldPin, string szNewPin, ref UInt32 pulRetryCount);
        //创建容器
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_CreateContainer(IntPtr hApplication, String szContainerName, ref IntPtr phContainer);
        //导入RSA密钥对
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ImportRSAKeyPair(IntPtr hContainer, UInt32 ulSymAlgId, byte[] pbWrappedKey, UInt32 ulWrappedKeyLen, byte[] pbEncryptedData, UInt32 ulEncryptedDataLen);
        //导入证书
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ImportCertificate(IntPtr hContainer, bool bSignFlag, byte[] pbCert, UInt32 ulCertLen);
        //生成RSA密钥
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_GenExtRSAKey(IntPtr hDev, UInt32 SKF_GenExtRSAKey, ref RSAPRIVATEKEYBLOB pBlob);
        //生成RSA密钥对
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_GenRSAKeyPair(IntPtr hContainer, UInt32 ulBitsLen, ref RSAPUBLICKEYBLOB pBlob);

        //生成ECC密钥对
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_GenECCKeyPair(IntPtr hContainer, UInt32 ulAlgId, ref ECCPUBLICKEYBLOB pBlob);

        //导出公钥
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ExportPublicKey(IntPtr hContainer, bool bSignFlag, ref ECCPUBLICKEYBLOB pbBlob, ref UInt32 pulBlobLen);
        //导出公钥，取的使用的时c参数。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ExportPublicKey(IntPtr hContainer, bool bSignFlag, byte[] pbBlob, ref UInt32 pulBlobLen);





        //[self] 接口支持，创建密码杂凑对象
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_DigestInit(IntPtr hDev, UInt32 ulAlgID, ref ECCPUBLICKEYBLOB pPubKey, byte[] pucID, int ulIDLen, ref IntPtr phHash);
        //[self] 接口支持
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_DigestUpdate(IntPtr hHash, byte[] pbData, int ulDataLen);
        //[self] 接口支持
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_DigestFinal(IntPtr hHash, byte[] pHashData, ref UInt32 pulHashLen);
        //关闭密码杂凑对象
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_CloseHandle(IntPtr hHandle);

        //ECC签名
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ECCSignData(IntPtr hContainer, byte[] pbData, UInt32 ulDataLen, ref ECCSIGNATUREBLOB pSignature);
        //ECC验签
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_ECCVerify(IntPtr hDev, ref ECCPUBLICKEYBLOB pECCPubKeyBlob, byte[] pbData, UInt32 ulDataLen, ref ECCSIGNATUREBLOB pSignature);
        //关闭容器
        //函数功能：关闭容器，释放资源。
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern int SKF_CloseContainer(IntPtr hContainer);
        //等待设备插拔事件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_WaitForDevEvent(byte[] szDevName, ref UInt32 pulDevNameLen, ref UInt32 pulEvent);
        //取消等待事件
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_CancelWaitForDevEvent();
        //解锁PIN
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_UnblockPIN(IntPtr hApplication, string szAdminPIN, string szNewUserPIN, ref UInt32 pulRetryCount);
        //生成随机数
        [DllImport(DEFAULT_SYSTEM32_SKF_PATH)]
        public static extern UInt32 SKF_GenRandom(IntPtr hDev, byte[] pbRandom, int ulRandomLen);
    }
}
