/*
 * Wraps a native smart-key interface, reached through SKF_Map, into one-call operations: list and
 * connect keys, verify or change the user PIN, generate an SM2 key pair, hash, sign and verify on
 * the key, import and export the container certificate, and store, split, reassemble and delete
 * files in the key's application. Nearly every method walks the same chain: connect the device,
 * enumerate and open the application, often verify the PIN, then enumerate and open the container,
 * storing each handle in the three shared fields. Every native call returns a UInt32 where 0 means
 * success, and nonzero values become an HTException. Each operation replaces the handles left by
 * the previous one, so CloseHandler releases only the set held at that moment and belongs after
 * each operation. BouncyCastle turns the key's raw X/Y and r/s byte arrays into EC public key
 * objects and DER signatures, and parses the exported certificate.
 */
using BouncyCastle.PRINERA.Sign.UKey;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BouncyCastle.PRINERA.Sign.LoginKey
{
    /// <summary>
    /// The only state is the three native handles, so two calls running at once on one instance
    /// would overwrite each other's handles; every public or internal method opens its own chain
    /// from the device down.
    /// </summary>
    public class HTUKeyUtil
    {
        /// <summary>
        /// Device, application and container handles, filled by ref from SKF_Map calls and read by
        /// CloseHandler, which skips any still equal to IntPtr.Zero. Many methods reset a field to
        /// zero just before the call that fills it.
        /// </summary>
        private IntPtr phDev, phApplication, phContainer;


        /// <summary>
        /// 使用ukey中的密钥ID生成SM2公钥对象
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        internal Org.BouncyCastle.Crypto.AsymmetricKeyParameter GenECCKeyPair(string device, string pin)
        {
            // Connects by the given name; phDev then feeds the application enumeration below.
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            // Every nonzero code is shown as eight lowercase hex digits before ToSKFMessage maps
            // it, e.g. 255 becomes "000000ff"; the same pattern follows almost every native call
            // in this class.
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 ulSize = 0;
            // Size query: with a null buffer the call only reports in ulSize how many bytes the
            // NUL-separated application list needs, and a zero size means the key has no
            // application yet.
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (ulSize == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            byte[] szAppName = new byte[ulSize];
            // Second pass of the two-step pattern: the buffer sized from the first pass is filled
            // with the names.
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            // The list is ASCII names separated by NUL with extra NULs at the end; splitting and
            // dropping empty strings turns "APP1\0\0" into one entry. Only the first application
            // is opened, while most other methods pass the raw buffer to open instead of a split
            // name.
            string[] apps = Encoding.ASCII.GetString(szAppName).Split('\0').Where(s => s.Length > 0).ToArray();
            if (apps.Length == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, Encoding.ASCII.GetBytes(apps[0]), ref phApplication);//打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 userPinRetry = 0;
            // PIN type 1 is the value every method here passes for the user PIN. On failure
            // userPinRetry holds the tries the key reports as left, and it goes into the message.
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("PIN码输入有误，剩余次数：" + userPinRetry);
            }

            UInt32 ulContainerNameLen = 0;//读取应用中容器列表的长度
            // Same size-query pattern for containers; a length of 0 decides between creating a
            // container and opening an existing one.
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (ulContainerNameLen == 0)
            {
                // An empty key gets a new container named by a GUID in format "N", 32 hex digits
                // without dashes, so each run on an empty key yields a different name.
                nRetCode = SKF_Map.SKF_CreateContainer(phApplication, Guid.NewGuid().ToString("N"), ref phContainer);//创建一个容器
                if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            else
            {
                byte[] szContainerName = new byte[ulContainerNameLen];

                nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);

                string[] containers = Encoding.ASCII.GetString(szContainerName).Split('\0').Where(s => s.Length > 0).ToArray();
                // Only the first container is kept: every other listed name is deleted with its
                // return code ignored, and the key pair below is generated in containers[0].
                if (containers.Length > 1)
                {//删除多余容器
                    for (int i = 1; i < containers.Length; i++)
                    {
                        SKF_Map.SKF_DeleteContainer(phApplication, Encoding.ASCII.GetBytes(containers[i]));
                    }
                }
                // Opens by the split first name, so phContainer points at the one container left
                // after the deletions.
                nRetCode = SKF_Map.SKF_OpenContainer(phApplication, Encoding.ASCII.GetBytes(containers[0]), ref phContainer);
                if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }

            //使用有效容器
            ECCPUBLICKEYBLOB ukeyPublicKey = new ECCPUBLICKEYBLOB();
            // Generates the pair inside the container; the only output is the public half in
            // ukeyPublicKey, and the method returns that, never a private key.
            nRetCode = SKF_Map.SKF_GenECCKeyPair(phContainer, (UInt32)ECCEnum.SGD_SM2_1, ref ukeyPublicKey);//生成密钥对
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            // The coordinates arrive as big-endian byte arrays; going through hex and radix-16
            // parsing reads them as unsigned, so a first byte of 0x80 or above never makes the
            // value negative and leading zero bytes add nothing.
            var kx = new BigInteger(Hex.ToHexString(ukeyPublicKey.XCoordinate), 16);//点x坐标
            var ky = new BigInteger(Hex.ToHexString(ukeyPublicKey.YCoordinate), 16);//点y坐标

            // Only the Curve of these domain parameters is used to build the point; N, H and the
            // seed are loaded alongside it.
            X9ECParameters x9EcParameters = ECNamedCurveTable.GetByOid(Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm2p256v1);//默认椭圆曲线256v1
            ECDomainParameters ecDomainParameters = new ECDomainParameters(x9EcParameters.Curve, x9EcParameters.G, x9EcParameters.N, x9EcParameters.H, x9EcParameters.GetSeed());
            Org.BouncyCastle.Math.EC.ECCurve curve = ecDomainParameters.Curve;
            var point = curve.CreatePoint(kx, ky);
            // Tagged with the sm2p256v1 OID, so callers receive an SM2 public key object rather
            // than a bare EC point.
            var params_ = new ECPublicKeyParameters("EC", point, Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm2p256v1);
            return params_;
        } 

        /// <summary>
        /// 写入证书和登录信息
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        /// <param name="cert">证书字节</param>
        /// <param name="login">登录信息字节</param>
        internal void WriteLoginInfo(string device, string pin, byte[] cert, byte[] login)
        {
            // Needs an initialised key with a PIN and an existing container: unlike GenECCKeyPair,
            // a missing container throws instead of being created.
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);//连接到key设备
            if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (ulSize == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            // The whole application buffer goes to open, not a split name as in GenECCKeyPair.
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 userPinRetry = 0;
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + userPinRetry);
            }
            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // A zero-length container list means no key pair was ever made on this key, so there
            // is nothing to attach the certificate to.
            if (ulContainerNameLen == 0)
            {
                throw new HTException("未找到容器");
            }
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            // The raw container buffer is passed to open as well, the same way in every method
            // after GenECCKeyPair.
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // Imported with the flag set to true, the same flag ExportCertificate and
            // ECCSignatureVerify use to read it back, so this is the certificate they later
            // return.
            nRetCode = SKF_Map.SKF_ImportCertificate(phContainer, true, cert, (UInt32)cert.Length);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }

            #region 证书签章
            string fileName = "LoginInfo";
            // The previous LoginInfo is deleted first; any nonzero return other than a missing
            // file aborts, so the first write on a key creates the file.
            nRetCode = SKF_Map.SKF_DeleteFile(phApplication, fileName);
            if (nRetCode != 0 && nRetCode != SKFErrorMessage.SAR_FILE_NOT_EXIST)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            // The file size is fixed at creation to login.Length, then the whole array is written
            // at offset 0; the two 0xFF arguments are passed unchanged to every CreateFile call in
            // this class.
            nRetCode = SKF_Map.SKF_CreateFile(phApplication, fileName, (UInt32)login.Length, 0x000000FF, 0x000000FF);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            nRetCode = SKF_Map.SKF_WriteFile(phApplication, fileName, 0, login, (UInt32)login.Length);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            #endregion

        }
        
        /// <summary>
        /// 写入证书和印章图片
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        /// <param name="seal">图片字节</param>
        /// <param name="cert">证书字节</param>
        internal void GenSeal(string device, string pin, byte[] seal, byte[] cert)
        {
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);//连接到key设备
            if(nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (ulSize == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 userPinRetry = 0;
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + userPinRetry);
            }
            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (ulContainerNameLen == 0)
            {
                throw new HTException("未找到容器");
            }
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // Same certificate import as WriteLoginInfo; the seal files are only written after it
            // succeeds.
            nRetCode = SKF_Map.SKF_ImportCertificate(phContainer, true, cert, (UInt32)cert.Length);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }

            #region 写印章图片
            // Seals longer than 31744 bytes are split: the first 31744 bytes go to SignetInfo,
            // further full pieces to SignetInfo_1, SignetInfo_2 and so on, and the remainder to
            // the last suffix, the order ExportFile reads them back in. With 70000 bytes: i=0
            // writes 31744; i=1 checks 2*31744=63488 ≤ 70000 and writes a full piece; i=2 checks
            // 95232 > 70000 and writes 70000-63488=6512 bytes to SignetInfo_2.
            int i = 0;
            int totalLength = seal.Length;
            byte[] bytes = seal;
            string filename = "SignetInfo";
            // Exactly 31744 bytes takes the single-file branch. Above it, a length that is an
            // exact multiple, e.g. 63488, still reaches the last branch at i=2 with 63488-2*31744
            // = 0 bytes, which creates a zero-length SignetInfo_2.
            if (totalLength > 31744)
            {
                while (true)
                {
                    // Piece 0 keeps the bare name, so a small seal and a split one share the same
                    // first file and a reader can always start from SignetInfo.
                    if (i == 0)
                    {
                        byte[] first = new byte[31744];
                        Array.Copy(bytes, i * 31744, first, 0, 31744);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename, 31744, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename, 0, first, 31744);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                    }
                    else if ((i + 1) * 31744 > totalLength)
                    {
                        byte[] left = new byte[totalLength - i * 31744];
                        Array.Copy(bytes, i * 31744, left, 0, left.Length);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + i.ToString(), (uint)left.Length, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + i.ToString(), 0, left, (UInt32)left.Length);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        break;
                    }
                    else
                    {
                        // Middle piece: a full 31744-byte slice from offset i*31744, stored under
                        // the suffix _i.
                        byte[] next = new byte[31744];
                        Array.Copy(bytes, i * 31744, next, 0, 31744);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + i.ToString(), (uint)next.Length, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + i.ToString(), 0, next, (UInt32)next.Length);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                    }
                    // Moves to the next piece; i is both the slice index and the file name suffix,
                    // which keeps them in step.
                    i++;
                }
            }
            else
            {
                //写印章图片
                nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename, (UInt32)totalLength, 0x000000FF, 0x000000FF);
                if (nRetCode != 0)
                {
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                }
                // Single-file case: the whole seal is written at offset 0 into the bare-named file
                // created at its exact size.
                nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename, 0, bytes, (UInt32)totalLength);
                if (nRetCode != 0)
                {
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                }
            }
            #endregion
        }
        /// <summary>
        /// 获取设备序列号
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal string GetSerialNumber(string device)
        {
            // Needs only the device, with no application, PIN or container.
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);//连接到key设备
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            DEVINFO devInfo = new DEVINFO();

            // DEVINFO is filled by ref, and its whole SerialNumber array is decoded as ASCII, with
            // no trimming here.
            nRetCode =SKF_Map.SKF_GetDevInfo(phDev,ref devInfo);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            return Encoding.ASCII.GetString(devInfo.SerialNumber);
        }

        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <returns></returns>
        internal string[] GetDevices()
        {
            UInt32 devslen = 0;
            
            // Size query with a null buffer. A size of 0 means no key is present, and the method
            // returns an empty array instead of throwing.
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (devslen == 0)
            {
                return new string[0];
            }
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // Splitting on NUL and dropping empty entries leaves only real names, which the
            // methods taking a device argument can connect by.
            return Encoding.ASCII.GetString(devs).Split('\0').Where(s => s.Length > 0).ToArray();
        }//获得key设备列表

        /// <summary>
        /// 删除Key容器中以特定名称开头的所有文件
        /// </summary>
        /// <param name="filename">特定名称文件开头部分</param>
        /// <returns></returns>
        public bool DeleteFile(string filename)
        {
            // Takes no device name: it enumerates keys and hands the raw enumeration buffer
            // straight to connect. WriteFile, SM3Hash, ECCSignatureVerify and the device-less
            // overloads pick their key the same way.
            UInt32 devslen = 0;            
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(devs, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // No PIN is verified before files are listed and deleted.
            //枚举文件
            UInt32 ulFileSize = 0;
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, null, ref ulFileSize);
            // Buffer sized from the preceding length query, then filled with NUL-separated file
            // names.
            byte[] szFileName = new byte[ulFileSize];
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, szFileName, ref ulFileSize);
            string str = Encoding.ASCII.GetString(szFileName);
            // Prefix match: "SignetInfo" matches SignetInfo, SignetInfo_1 and SignetInfo_2, so a
            // split file goes with all its pieces, and any other name that starts the same way
            // goes too. An empty prefix matches every entry, including the empty strings left by
            // trailing NULs.
            string[] strs = str.Split('\0').Where(s => s.StartsWith(filename)).ToArray();
            foreach (var file in strs)
            {
                nRetCode = SKF_Map.SKF_DeleteFile(phApplication, file);

            }
            // The result reflects only the last call made: the last delete, or the file
            // enumeration when no name matched.
            return nRetCode == 0;
        }

        /// <summary>
        /// 向Key中写入文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns></returns>
        public bool WriteFile(string filename,byte[] filebyte)
        {
            // Single-file write to the enumerated key, with no PIN check and no splitting, so the
            // data must fit in one file created at filebyte.Length.
            UInt32 devslen = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(devs, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            
            // A create failure throws, but the boolean returned below comes only from the write
            // that follows.
            nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename, (UInt32)filebyte.Length, 0x000000FF, 0x000000FF);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename, 0, filebyte, (UInt32)filebyte.Length);
            return nRetCode == 0;
        }

        /// <summary>
        /// 向Key中分段写入文件，超出单个文件长度的部分以“_序号”结尾的文件保存
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns></returns>
        public bool WriteFile2(string device, string filename, byte[] filebyte, int length)
        {            
            // Same splitting as GenSeal under a caller-chosen name, with no PIN check and no
            // certificate import. The split is driven by the length argument, not filebyte.Length:
            // filebyte must hold at least length bytes or Array.Copy throws, and bytes past length
            // are not stored.
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            if (ulSize == 0)
            {
                // Zero size means the key has no application to hold files.
                throw new HTException("未找到应用");
            }
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            

            //写印章图片
            int i = 0;
            // With length 40000: filename gets the first 31744 bytes, then i=1 sees 2*31744=63488
            // > 40000 and writes the remaining 8256 bytes to filename_1.
            if (length > 31744)
            {
                while (true)
                {
                    // First piece: the bare name, so ExportFile can start from filename whether or
                    // not pieces follow.
                    if (i == 0)
                    {
                        byte[] first = new byte[31744];
                        Array.Copy(filebyte, i * 31744, first, 0, 31744);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename, 31744, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename, 0, first, 31744);
                        if (nRetCode != 0)
                            return false;
                    }
                    else if ((i + 1) * 31744 > length)
                    {
                        byte[] left = new byte[length - i * 31744];
                        Array.Copy(filebyte, i * 31744, left, 0, left.Length);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + i.ToString(), (uint)left.Length, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + i.ToString(), 0, left, (UInt32)left.Length);
                        break;
                    }
                    else
                    {
                        byte[] next = new byte[31744];
                        Array.Copy(filebyte, i * 31744, next, 0, 31744);
                        nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + i.ToString(), (uint)next.Length, 0x000000FF, 0x000000FF);
                        if (nRetCode != 0)
                        {
                            throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                        }
                        nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + i.ToString(), 0, next, (UInt32)next.Length);
                        if (nRetCode != 0)
                            return false;
                    }
                    i++;
                }
            }
            else
            {
                //写印章图片
                nRetCode = SKF_Map.SKF_CreateFile(phApplication, filename, (UInt32)length, 0x000000FF, 0x000000FF);
                if (nRetCode != 0)
                {
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                }
                // Writes the first length bytes of filebyte at offset 0.
                nRetCode = SKF_Map.SKF_WriteFile(phApplication, filename, 0, filebyte, (UInt32)length);
            }
          
            // False as soon as a piece's write fails, else the result of the last write.
            return nRetCode == 0;
        }

        /// <summary>
        /// 获取所有UKey的整数指针
        /// </summary>
        /// <returns></returns>
        public List<IntPtr> GetDevPtrs()
        {
            // Connects to every listed key and returns the handles. Each connect overwrites phDev,
            // so afterwards the field, and with it CloseHandler, covers only the last key in the
            // list.
            UInt32 devslen = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // Split names are connected one by one; the first failing connect disconnects the
            // handles already collected and throws.
            List<string> devName = Encoding.ASCII.GetString(devs).Split('\0').Where(s => s.Length > 0).ToList();
            List<IntPtr> ptrs = new List<IntPtr>();
            foreach (var dev in devName)
            {
                phDev = IntPtr.Zero;
                nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(dev), ref phDev);
                if (nRetCode != 0)
                {
                    ptrs.ForEach(p => SKF_Map.SKF_DisConnectDev(p));
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                }
                ptrs.Add(phDev);
            }
            return ptrs;
        }

        /// <summary>
        /// 将Key中的文件读取出来并中在将其合并在一起
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public byte[] ExportFile(string pin, string filename,ref uint retryPin)
        {
            // Reassembles a file stored by GenSeal or WriteFile2: reads the bare name, then
            // filename_1 up to the highest suffix found, and appends the bytes in that order.
            UInt32 devslen = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(devs, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            // retryPin is a ref argument, so the caller's variable receives the remaining tries
            // even when this check throws.
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref retryPin);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("SKF_VerifyPIN-->"+nRetCode.ToString("x8").ToSKFMessage());
            }

            

            //枚举文件
            UInt32 ulFileSize = 0;
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, null, ref ulFileSize);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            // Two-step listing as elsewhere: size query first, then this buffer is filled with
            // NUL-separated names.
            byte[] szFileName = new byte[ulFileSize];
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, szFileName, ref ulFileSize);
			string str = Encoding.ASCII.GetString(szFileName);
            // Keeps every name starting with filename; the empty strings from trailing NULs are
            // dropped unless filename itself is empty.
            string[] strs=str.Split('\0').Where(s => s.StartsWith(filename)).ToArray();
            int maxcount = 0;
            for (int i = 0; i < strs.Length; i++)
			{
                var file = strs[i];
                 // Only names that split into exactly two parts on '_' count: SignetInfo_3 gives
                 // 3, and the bare SignetInfo has one part and is skipped. A filename containing
                 // '_' gives its pieces three parts, so maxcount stays 0. A different file such as
                 // SignetInfoX_9 also counts, and a non-numeric suffix makes int.Parse throw
                 // FormatException.
                 if(file.Split(new char[]{'_'}).Length==2){
                    if(maxcount<int.Parse(file.Split(new char[]{'_'})[1])){
                        maxcount=int.Parse(file.Split(new char[]{'_'})[1]);
                    }
                 }
				
			}
            FILEATTRIBUTE fa = new FILEATTRIBUTE();
            // The file info gives the exact size, so the buffer and the read length match; the
            // read starts at offset 0 and covers the whole file.
            nRetCode = SKF_Map.SKF_GetFileInfo(phApplication, filename, ref fa);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            List<byte> firstbyte = new List<byte>();
            byte[] bytess = new byte[fa.FileSize];
            UInt32 pulOffset1 = fa.FileSize;
            nRetCode = SKF_Map.SKF_ReadFile(phApplication, filename, 0, pulOffset1, bytess, ref pulOffset1);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            firstbyte.AddRange(bytess);
            // Pieces are read in numeric order 1..maxcount whatever their order in the listing.
            // For SignetInfo, SignetInfo_1 and SignetInfo_2 this gives maxcount 2 and
            // 31744+31744+6512 = 70000 bytes, matching the GenSeal example.
            for ( int j = 1;  j <= maxcount; j++)
            {
                fa = new FILEATTRIBUTE();
                // Each piece is sized from its own file info, so a shorter last piece is read at
                // its real length.
                nRetCode = SKF_Map.SKF_GetFileInfo(phApplication, filename + "_" + j.ToString(), ref fa);
                bytess = new byte[fa.FileSize];
                UInt32 pulOffset = fa.FileSize;
                nRetCode = SKF_Map.SKF_ReadFile(phApplication, filename + "_" + j.ToString(), 0, pulOffset, bytess, ref pulOffset);
                if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                firstbyte.AddRange(bytess);
            }
            
            // Bytes are collected in a List and copied out once, so the result is one contiguous
            // array in piece order.
            return firstbyte.ToArray();
        }

        /// <summary>
        /// 将Key中的文件读取出来并中在将其合并在一起
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public byte[] ExportFile(string device, string pin, string filename, ref uint retryPin)
        {
            // Same reassembly as the other overload, but it connects by the given device name
            // instead of by enumeration.
            phDev = IntPtr.Zero;

            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            // As in the other overload, retryPin reaches the caller through ref even when this
            // throws.
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref retryPin);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + nRetCode.ToString("x8").ToSKFMessage());
            }



            //枚举文件
            UInt32 ulFileSize = 0;
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, null, ref ulFileSize);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            byte[] szFileName = new byte[ulFileSize];
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, szFileName, ref ulFileSize);
            string str = Encoding.ASCII.GetString(szFileName);
            // Same prefix filter and suffix scan as the overload above, with the same limits on
            // names containing '_'.
            string[] strs = str.Split('\0').Where(s => s.StartsWith(filename)).ToArray();
            int maxcount = 0;
            for (int i = 0; i < strs.Length; i++)
			{
                var file = strs[i];
                 if(file.Split(new char[]{'_'}).Length==2){
                    if(maxcount<int.Parse(file.Split(new char[]{'_'})[1])){
                        maxcount=int.Parse(file.Split(new char[]{'_'})[1]);
                    }
                 }
				
			}
            FILEATTRIBUTE fa = new FILEATTRIBUTE();
            nRetCode = SKF_Map.SKF_GetFileInfo(phApplication, filename, ref fa);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            List<byte> firstbyte = new List<byte>();
            byte[] bytess = new byte[fa.FileSize];
            UInt32 pulOffset1 = fa.FileSize;
            // The first piece under the bare name must exist; a failed GetFileInfo on it throws
            // before anything is read.
            nRetCode = SKF_Map.SKF_ReadFile(phApplication, filename, 0, pulOffset1, bytess, ref pulOffset1);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            firstbyte.AddRange(bytess);
            // Pieces 1..maxcount are appended after the first, rebuilding the bytes in the order
            // WriteFile2 split them.
            for (int j = 1; j <= maxcount; j++)
            {
                fa = new FILEATTRIBUTE();
                nRetCode = SKF_Map.SKF_GetFileInfo(phApplication, filename + "_" + j.ToString(), ref fa);
                bytess = new byte[fa.FileSize];
                UInt32 pulOffset = fa.FileSize;
                nRetCode = SKF_Map.SKF_ReadFile(phApplication, filename + "_" + j.ToString(), 0, pulOffset, bytess, ref pulOffset);
                if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                firstbyte.AddRange(bytess);
            }

            return firstbyte.ToArray();
        }
        /// <summary>
        /// Computes the SM3 digest on the key rather than in BouncyCastle. After PIN and container,
        /// it exports the container's signing public key, because DigestInit takes that key and a
        /// user ID, and this is the same digest ECCSignature signs.
        /// </summary>
        public byte[] SM3Hash(string pin, byte[] inData)
        {
            UInt32 ulSize = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szDevName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumDev(1, szDevName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            // Connects through the raw enumeration buffer, like the other device-less methods.
            nRetCode = SKF_Map.SKF_ConnectDev(szDevName, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            UInt32 userPinRetry = 0;
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + nRetCode.ToString("x8").ToSKFMessage());
            }


            UInt32 ulContainerNameLen = 0;
            // The container is only needed for its public key, which DigestInit requires.
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //使用有效容器
            ECCPUBLICKEYBLOB ukeyPublicKey = new ECCPUBLICKEYBLOB();
            ulSize = 0;

            // Two-step export: the null-buffer call reports the size, and the second call fills
            // the blob.
            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, ref ulSize);//确定公钥数据的长度
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, ref ukeyPublicKey, ref ulSize);//导出用于验证签名的SM2公钥
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //初始化哈希函数
            var ulAlgID = SKFErrorMessage.SGD_SM3; // 国密sm3杂凑算法
            IntPtr phHash = IntPtr.Zero;
            // The same fixed 16-byte ASCII ID is used in SM3Hash, ECCSignatureVerify and both
            // ECCSignature overloads, so all of them compute the same digest for the same data and
            // key; changing it in one place stops signatures made in another from verifying.
            byte[] szUserId = Encoding.ASCII.GetBytes("1234567812345678");//用户的标识16字节
            // The hash handle is created on phDev and bound to the exported public key and the ID
            // before any data goes in.
            nRetCode = SKF_Map.SKF_DigestInit(phDev, ulAlgID, ref ukeyPublicKey, szUserId, szUserId.Length, ref phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // 将用户的标识、首部等信息进行sm3杂凑
            nRetCode = SKF_Map.SKF_DigestUpdate(phHash, inData, inData.Length);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //对于SM3算法，在SKF_NOTE_8_2_5节中对具体的杂凑值的计算方法进行了说明

            // 获取digest的长度
            uint digestLen = 0;
            // Length query then fill: the first call returns digestLen, which sizes the buffer for
            // the second.
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, null, ref digestLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] digest = new byte[digestLen];
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, digest, ref digestLen);
            SKF_Map.SKF_CloseHandle(phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            return digest;
        }
        /// <summary>
        /// Verifies a DER signature over inData on the key. It recomputes the device digest exactly
        /// as ECCSignature does, decodes sigData into r and s, and lets the device check them
        /// against the container's exported public key. The certificate is read only to get the
        /// curve order for DER decoding.
        /// </summary>
        public bool ECCSignatureVerify(string pin, byte[] inData, byte[] sigData)
        {
            UInt32 ulSize = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szDevName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumDev(1, szDevName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(szDevName, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            UInt32 userPinRetry = 0;
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + nRetCode.ToString("x8").ToSKFMessage());
            }


            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //使用有效容器
            ECCPUBLICKEYBLOB ukeyPublicKey = new ECCPUBLICKEYBLOB();
            ulSize = 132;
            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, ref ukeyPublicKey, ref ulSize);//导出用于mi的SM2公钥
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //初始化哈希函数
            var ulAlgID = SKFErrorMessage.SGD_SM3; // 国密sm3杂凑算法
            IntPtr phHash = IntPtr.Zero;
            byte[] szUserId = Encoding.ASCII.GetBytes("1234567812345678");//用户的标识16字节
            // Same ID and public key binding as in ECCSignature, so a signature that ECCSignature
            // made over the same data is checked against the same digest.
            nRetCode = SKF_Map.SKF_DigestInit(phDev, ulAlgID, ref ukeyPublicKey, szUserId, szUserId.Length, ref phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // 将用户的标识、首部等信息进行sm3杂凑
            nRetCode = SKF_Map.SKF_DigestUpdate(phHash, inData, inData.Length);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //对于SM3算法，在SKF_NOTE_8_2_5节中对具体的杂凑值的计算方法进行了说明
            // 获取digest的长度
            uint digestLen = 0;
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, null, ref digestLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] digest = new byte[digestLen];
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, digest, ref digestLen);
            SKF_Map.SKF_CloseHandle(phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //导出证书
            UInt32 certlen = 0;
            // Certificate export uses the same size-then-fill pattern, with the true flag used at
            // import.
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, null, ref certlen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] certificateRaw = new byte[certlen];
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, certificateRaw, ref certlen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            var certParser = new X509CertificateParser();
            var cert = certParser.ReadCertificate(certificateRaw);

            //开始验签
            IDsaEncoding derEncoding = StandardDsaEncoding.Instance;
            // The cast assumes the certificate holds an EC key; any other key type throws
            // InvalidCastException here.
            AsymmetricKeyParameter _publicKeyParameter = cert.GetPublicKey();
            var sm2p256v1 = (ECPublicKeyParameters)_publicKeyParameter;

            BigInteger[] sign;

            // The DER SEQUENCE of two INTEGERs becomes r and s; a malformed encoding throws rather
            // than returning false.
            sign = derEncoding.Decode(sm2p256v1.Parameters.N,sigData);
            // Each value is right-aligned in a 64-byte array with zero padding on the left, the
            // layout this code gives the blob fields. A 32-byte r lands in bytes 32..63, and a
            // 31-byte one in bytes 33..63.
            byte[] r = new byte[64];
            byte[] s = new byte[64];
            byte[] rBytes = sign[0].ToByteArrayUnsigned();
            byte[] sBytes = sign[1].ToByteArrayUnsigned();
            Array.Copy(rBytes, 0, r, r.Length - rBytes.Length, rBytes.Length);
            Array.Copy(sBytes, 0, s, s.Length - sBytes.Length, sBytes.Length);
            var eccsignatureblob = new ECCSIGNATUREBLOB
            {
                r = r,
                s = s
            };


            // Returns true only for result 0. Any nonzero code gives false rather than an
            // exception, whether the signature is bad or the device failed.
            nRetCode = SKF_Map.SKF_ECCVerify(phDev, ref ukeyPublicKey, digest, digestLen, ref eccsignatureblob);
            return nRetCode == 0;


        }

        /// <summary>
        /// Signs on the named key: the device hashes inData with the fixed ID and public key,
        /// SKF_ECCSignData signs that digest in the container, and the r and s from the blob are
        /// DER-encoded as a SEQUENCE of two INTEGERs, the form ECCSignatureVerify decodes.
        /// </summary>
        public byte[] ECCSignature(string device, string pin, byte[] inData)
        {
            //开始签名
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 userPinRetry = 0;
            // A failed PIN check reports the remaining tries only in the message; the overload
            // below also returns them through ref.
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + userPinRetry);
            }


            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //使用有效容器
            ECCPUBLICKEYBLOB ukeyPublicKey = new ECCPUBLICKEYBLOB();
            ulSize = 0;

            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, ref ulSize);//确定公钥数据的长度
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // The public key goes only into DigestInit; the signature itself comes from the
            // container's private key.
            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, ref ukeyPublicKey, ref ulSize);//导出用于验证签名的SM2公钥
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //初始化哈希函数
            var ulAlgID = SKFErrorMessage.SGD_SM3; // 国密sm3杂凑算法
            IntPtr phHash = IntPtr.Zero;
            byte[] szUserId = Encoding.ASCII.GetBytes("1234567812345678");//用户的标识16字节
            nRetCode = SKF_Map.SKF_DigestInit(phDev, ulAlgID, ref ukeyPublicKey, szUserId, szUserId.Length, ref phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // 将用户的标识、首部等信息进行sm3杂凑
            nRetCode = SKF_Map.SKF_DigestUpdate(phHash, inData, inData.Length);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //对于SM3算法，在SKF_NOTE_8_2_5节中对具体的杂凑值的计算方法进行了说明

            // 获取digest的长度
            uint digestLen = 0;
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, null, ref digestLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] digest = new byte[digestLen];
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, digest, ref digestLen);
            SKF_Map.SKF_CloseHandle(phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //开始签名
            ECCSIGNATUREBLOB sigData = new ECCSIGNATUREBLOB();
            // The device signs the digest computed above, not inData itself, so a verifier must
            // hash with the same ID and public key.
            nRetCode = SKF_Map.SKF_ECCSignData(phContainer, digest, digestLen, ref sigData);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //生成签名
            IDsaEncoding derEncoding = StandardDsaEncoding.Instance;
            // Blob r and s are read as unsigned big-endian numbers through hex, so leading zero
            // padding drops out before encoding.
            BigInteger r = new BigInteger(Hex.ToHexString(sigData.r), 16);
            BigInteger s = new BigInteger(Hex.ToHexString(sigData.s), 16);
            // Only N is used, as the group order the encoder takes; the curve is looked up by name
            // here and by OID in GenECCKeyPair, and both name sm2p256v1.
            X9ECParameters x9EcParameters = ECNamedCurveTable.GetByName("sm2p256v1");
            ECDomainParameters ecDomainParameters = new ECDomainParameters(x9EcParameters.Curve, x9EcParameters.G, x9EcParameters.N, x9EcParameters.H, x9EcParameters.GetSeed());

            return derEncoding.Encode(ecDomainParameters.N, r, s);
        }

        /// <summary>
        /// Same signing chain as the overload that takes a device name, but on the key found by
        /// enumeration. The remaining tries come back through retryPin even when the PIN check
        /// throws.
        /// </summary>
        public byte[] ECCSignature(string pin, byte[] inData, ref uint retryPin)
        {
            //开始签名
            UInt32 ulSize = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szDevName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumDev(1, szDevName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(szDevName, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            
            // retryPin doubles as the out value of the PIN check and as the count shown in the
            // error message.
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref retryPin);
            if (nRetCode != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + retryPin);
            }

            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //使用有效容器
            ECCPUBLICKEYBLOB ukeyPublicKey = new ECCPUBLICKEYBLOB();
            ulSize = 0;

            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, ref ulSize);//确定公钥数据的长度
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            nRetCode = SKF_Map.SKF_ExportPublicKey(phContainer, true, ref ukeyPublicKey, ref ulSize);//导出用于验证签名的SM2公钥
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //初始化哈希函数
            var ulAlgID = SKFErrorMessage.SGD_SM3; // 国密sm3杂凑算法
            IntPtr phHash = IntPtr.Zero;
            byte[] szUserId = Encoding.ASCII.GetBytes("1234567812345678");//用户的标识16字节
            nRetCode = SKF_Map.SKF_DigestInit(phDev, ulAlgID, ref ukeyPublicKey, szUserId, szUserId.Length, ref phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            // 将用户的标识、首部等信息进行sm3杂凑
            nRetCode = SKF_Map.SKF_DigestUpdate(phHash, inData, inData.Length);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            //对于SM3算法，在SKF_NOTE_8_2_5节中对具体的杂凑值的计算方法进行了说明

            // 获取digest的长度
            uint digestLen = 0;
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, null, ref digestLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] digest = new byte[digestLen];
            nRetCode = SKF_Map.SKF_DigestFinal(phHash, digest, ref digestLen);
            SKF_Map.SKF_CloseHandle(phHash);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //开始签名
            ECCSIGNATUREBLOB sigData = new ECCSIGNATUREBLOB();
            // Same signing step as the other overload: the device signs the digest, and its r and
            // s are DER-encoded below.
            nRetCode = SKF_Map.SKF_ECCSignData(phContainer, digest, digestLen, ref sigData);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //生成签名
            IDsaEncoding derEncoding = StandardDsaEncoding.Instance;
            BigInteger r = new BigInteger(Hex.ToHexString(sigData.r), 16);
            BigInteger s = new BigInteger(Hex.ToHexString(sigData.s), 16);
            X9ECParameters x9EcParameters = ECNamedCurveTable.GetByName("sm2p256v1");
            ECDomainParameters ecDomainParameters = new ECDomainParameters(x9EcParameters.Curve, x9EcParameters.G, x9EcParameters.N, x9EcParameters.H, x9EcParameters.GetSeed());

            return derEncoding.Encode(ecDomainParameters.N, r, s);//DER编码
        }

        /// <summary>
        /// Reads the certificate stored with the true flag in the named key's container after
        /// verifying the PIN, and parses the raw bytes with BouncyCastle's X509CertificateParser.
        /// </summary>
        public X509Certificate ExportCertificate(string device, string pin)
        {
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 userPinRetry = 0;
            nRetCode = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), ref userPinRetry);//验证用户PIN码
            if (nRetCode != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + userPinRetry);
            }
            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;

            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            // Size query first; certlen then sizes the buffer the second export fills.
            UInt32 certlen = 0;
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, null, ref certlen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] certificateRaw = new byte[certlen];
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, certificateRaw, ref certlen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            var certParser = new X509CertificateParser();
            var cert = certParser.ReadCertificate(certificateRaw);
            return cert;
        }
        /// <summary>
        /// Parameterless overload: it enumerates keys, connects through the raw enumeration buffer
        /// and reads the same certificate without verifying any PIN.
        /// </summary>
        public X509Certificate ExportCertificate()
        {
            UInt32 ulSize = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szDevName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumDev(1, szDevName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;

            nRetCode = SKF_Map.SKF_ConnectDev(szDevName, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            // With no PIN step, the container list is taken right after the application is opened.
            UInt32 ulContainerNameLen = 0;
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, null, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szContainerName = new byte[ulContainerNameLen];
            nRetCode = SKF_Map.SKF_EnumContainer(phApplication, szContainerName, ref ulContainerNameLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;

            nRetCode = SKF_Map.SKF_OpenContainer(phApplication, szContainerName, ref phContainer);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            UInt32 certlen = 0;
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, null, ref certlen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());

            byte[] certificateRaw = new byte[certlen];
            nRetCode = SKF_Map.SKF_ExportCertificate(phContainer, true, certificateRaw, ref certlen);

            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());


            // The same parse as the device-named overload, so both return the certificate
            // WriteLoginInfo or GenSeal imported.
            var certParser = new X509CertificateParser();
            var cert = certParser.ReadCertificate(certificateRaw);
            return cert;
        }

        /// <summary>
        /// 修改U盾PIN码
        /// </summary>
        /// <param name="device">设备号</param>
        /// <param name="oldPin">原始密码</param>
        /// <param name="newPin">新密码</param>
        internal void ChangePassword(string device, string oldPin, string newPin)
        {
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            // A zero-size list means the key was never initialised, so there is no PIN to change.
            if (ulSize == 0)
            {
                throw new HTException("该Key未初始化");
            }
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            // Like GenECCKeyPair, it opens the first split application name rather than the raw
            // buffer.
            string[] apps = Encoding.ASCII.GetString(szAppName).Split('\0').Where(s => s.Length > 0).ToArray();
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, Encoding.ASCII.GetBytes(apps[0]), ref phApplication);//打开应用
            if (nRetCode != 0)
            {
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            }
            UInt32 retryCount = 0;
            // Changes the user PIN (type 1, as in VerifyPIN), with the old PIN as proof, so no
            // separate VerifyPIN is needed. On a mismatch retryCount carries the remaining tries
            // into the message. Both PINs are passed as strings, while VerifyPIN gets ASCII bytes.
            nRetCode = SKF_Map.SKF_ChangePIN(phApplication, 1, oldPin, newPin, ref retryCount);
            if (nRetCode != 0)
            {
                throw new HTException("旧密码验证错误，你还有" + retryCount + "次输入机会！");
            }
        }

        /// <summary>
        /// 关闭所有Handler
        /// </summary>
        public void CloseHandler()
        {
            // Closes in reverse order of opening: container, then application, then device. Fields
            // that are zero are skipped, and the fields keep their values after closing.
            if (!phContainer.Equals(IntPtr.Zero))
            {
                SKF_Map.SKF_CloseContainer(phContainer);
            }
            if (!phApplication.Equals(IntPtr.Zero))
            {
                SKF_Map.SKF_CloseApplication(phApplication);
            }
            if (!phDev.Equals(IntPtr.Zero))
            {
                SKF_Map.SKF_DisConnectDev(phDev);
            }
        }

        /// <summary>
        /// 枚举文件
        /// </summary>
        /// <returns></returns>
        public string[] EnumFiles()
        {
            // Lists every file of the enumerated key's application without a PIN and without
            // filtering. Empty entries are kept: a buffer "A\0B\0\0" becomes "A", "B", "", "".
            UInt32 devslen = 0;
            UInt32 nRetCode = SKF_Map.SKF_EnumDev(1, null, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[devslen];
            nRetCode = SKF_Map.SKF_EnumDev(1, devs, ref devslen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_ConnectDev(devs, ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //枚举文件
            UInt32 ulFileSize = 0;
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, null, ref ulFileSize);
            // Buffer sized from the length query just above; EnumFiles fills it with NUL-separated
            // names.
            byte[] szFileName = new byte[ulFileSize];
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, szFileName, ref ulFileSize);
            string str = Encoding.ASCII.GetString(szFileName);
            string[] strs = str.Split('\0');
            return strs;
        }

        /// <summary>
        /// 枚举文件
        /// </summary>
        /// <returns></returns>
        public string[] EnumFiles(string device)
        {
            // Same listing as the parameterless overload, on the named key, with the same empty
            // entries in the result.
            phDev = IntPtr.Zero;
            UInt32 nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            UInt32 ulSize = 0;
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, null, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] szAppName = new byte[ulSize];
            nRetCode = SKF_Map.SKF_EnumApplication(phDev, szAppName, ref ulSize);//枚举应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            nRetCode = SKF_Map.SKF_OpenApplication(phDev, szAppName, ref phApplication);// 打开应用
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            //枚举文件
            UInt32 ulFileSize = 0;
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, null, ref ulFileSize);
            byte[] szFileName = new byte[ulFileSize];
            nRetCode = SKF_Map.SKF_EnumFiles(phApplication, szFileName, ref ulFileSize);
            string str = Encoding.ASCII.GetString(szFileName);
            string[] strs = str.Split('\0');
            return strs;
        }

        /// <summary>
        /// 生成指定长度的随机数
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ulRandomLen">随机数长度</param>
        /// <returns></returns>
        public byte[] SKF_GenRandom(string device,int ulRandomLen)
        {
            // Fills ulRandomLen bytes from the named key's generator. A length of 0 gives an empty
            // array, and a negative one makes the allocation throw OverflowException before the
            // device is asked.
            phDev = IntPtr.Zero;
            var nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            byte[] bytes = new byte[ulRandomLen];
            nRetCode=SKF_Map.SKF_GenRandom(phDev, bytes, ulRandomLen);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            return bytes;
        }

        /// <summary>
        /// 生成n个指定长度的随机数
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ulRandomLen"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        public List<byte[]> SKF_GenRandom(string device,int ulRandomLen,int Count)
        {
            // Makes Count separate device calls, each into a fresh array, so the list holds Count
            // independent values; a Count of 0 or less returns an empty list after connecting.
            phDev = IntPtr.Zero;
            List<byte[]> randoms = new List<byte[]>();
            var nRetCode = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), ref phDev);
            if (nRetCode != 0)
                throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
            for (int i = 0; i < Count; i++)
			{
                byte[] bytes = new byte[ulRandomLen];
                // Each call fills its own new buffer, so entries in the list never share storage.
                nRetCode=SKF_Map.SKF_GenRandom(phDev, bytes, ulRandomLen);
                if (nRetCode != 0)
                    throw new HTException(nRetCode.ToString("x8").ToSKFMessage());
                randoms.Add(bytes);
			}
            return randoms;
        }
    }
}
