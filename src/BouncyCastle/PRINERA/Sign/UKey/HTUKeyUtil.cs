/*
 * Drives USB tokens through SKF_Map native calls. Most methods reconnect to a device, either by
 * name or the first one enumerated, then open the first application, verify the user PIN where
 * needed, and open the first container before doing their one job. The three handle fields are
 * overwritten by whichever method ran last, and CloseHandler releases only the handles stored at
 * that moment, so it belongs after each operation. Large blobs are split into 31744-byte files
 * named base, base_1, base_2 and so on, and ExportFile joins them back in suffix order. Signing
 * and verifying let the device compute the SM3 digest from a public key and a fixed 16-byte user
 * ID, while BouncyCastle converts between raw r/s buffers and DER signatures.
 */
using BouncyCastle.PRINERA.Sign;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
namespace BouncyCastle.PRINERA.Sign.UKey
{
    /// <summary>
    /// Keeps one device, one application and one container handle at a time; every method assigns
    /// the same three fields, so two operations running at once on one instance would overwrite
    /// each other's handles.
    /// </summary>
    public class HTUKeyUtil
    {
        /// <summary>
        /// Device handle from the latest SKF_ConnectDev; after GetDevPtrs it holds only the last
        /// device connected.
        /// </summary>
        private IntPtr phDev;
        /// <summary>
        /// Application handle opened under phDev; the PIN is verified against this handle, and the
        /// container and file calls that follow use it.
        /// </summary>
        private IntPtr phApplication;
        /// <summary>
        /// Container handle for the first container of the application; key generation, certificate
        /// import and export, public key export and signing all go through it.
        /// </summary>
        private IntPtr phContainer;
        /// <summary>
        /// Leaves exactly one container in the first application, generates an SM2 key pair in it
        /// on the device, and returns only the public point as a BouncyCastle key on sm2p256v1
        /// tagged with the curve OID.
        /// </summary>
        internal AsymmetricKeyParameter GenECCKeyPair(String device, string pin)
        {
            uint ret = 0;

            // The device name is sent as raw ASCII bytes, so a name returned by GetDevices can be
            // passed in unchanged.
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
            {
                // The return code is formatted as eight lowercase hex digits before ToSKFMessage
                // turns it into text; for example, 0x1A becomes "0000001a". The other methods use
                // the same pattern.
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            uint outLen = 0;
            // The first call passes a null buffer only to learn the byte length of the
            // NUL-separated application list, and the second call fills a buffer of that size. A
            // length of zero means the token has no application.
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out outLen);
            if (outLen == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            byte[] pAppName = new byte[outLen];
            ret = SKF_Map.SKF_EnumApplication(phDev, pAppName, out outLen);

            //--打开应用
            string[] temp = Encoding.ASCII.GetString(pAppName).Split('\0').Where(s => s.Length > 0).ToArray();
            // Splitting on NUL and dropping empty entries turns "APP\0\0" into ["APP"]. A buffer
            // that holds only NULs leaves nothing, and that also counts as an uninitialised key.
            if (temp.Length == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            // Only the first application is opened, using its trimmed name re-encoded to ASCII.
            // Most other methods pass the whole list buffer instead.
            ret = SKF_Map.SKF_OpenApplication(phDev, Encoding.ASCII.GetBytes(temp[0]), out phApplication);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }


            // retryPin receives the number of attempts the device reports as remaining, and that
            // number goes into the exception text when the PIN is rejected.
            uint retryPin = 0;
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("PIN码输入有误，剩余次数：" + retryPin);
            }

            //打开容器
            uint tempLen = 0;
            // Container enumeration uses the same length-then-fill pair of calls. A zero length
            // leads to the branch that creates a container instead of opening one.
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }

            //判断容器列表是否为空
            if (tempLen == 0)
            {
                // A new container is named with a GUID in "N" format, which is 32 hex digits with
                // no dashes, and its handle goes straight into phContainer.
                ret = SKF_Map.SKF_CreateContainer(phApplication, Guid.NewGuid().ToString("N"), out phContainer);
                if (ret != 0)
                {
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                }
            }
            else
            {//不为空则打开第一个

                byte[] containerList = new byte[tempLen];
                ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
                string[] contList = Encoding.ASCII.GetString(containerList).Split('\0').Where(s => s.Length > 0).ToArray();
                // Every container name after the first is passed to SKF_DeleteContainer, so only
                // the first one is kept to receive the new key pair.
                if (contList.Length > 1)
                {
                    for (int i = 1; i < contList.Length; i++)
                    {
                        SKF_Map.SKF_DeleteContainer(phApplication,
                            Encoding.ASCII.GetBytes(contList[i]));
                    }
                }
                // The first container is opened by its trimmed name, and the handle lands in
                // phContainer for the key generation below.
                ret = SKF_Map.SKF_OpenContainer(phApplication, Encoding.ASCII.GetBytes(contList[0]), out phContainer);
                if (ret != 0)
                {
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                }

            }

            // The algorithm value from ECCEnum.SGD_SM2_1 is passed as a uint. The device fills
            // pBlob with the public point as X and Y coordinate buffers.
            ECCPUBLICKEYBLOB pBlob = new ECCPUBLICKEYBLOB();
            ret = SKF_Map.SKF_GenECCKeyPair(phContainer, (uint)ECCEnum.SGD_SM2_1, out pBlob);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }

            // Each coordinate buffer is hex-encoded and parsed as a base-16 number, so leading
            // zero bytes drop out. A buffer holding 32 zero bytes and then a 32-byte value yields
            // just that value.
            BigInteger x = new BigInteger(Hex.ToHexString(pBlob.XCoordinate), 16);
            BigInteger y = new BigInteger(Hex.ToHexString(pBlob.YCoordinate), 16);
            // The curve is looked up by the sm2p256v1 OID, so the point is built on the SM2 curve
            // parameters rather than on any other named curve.
            Org.BouncyCastle.Asn1.X9.X9ECParameters ecNamedCurveSpec =
                Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByOid(Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm2p256v1);
            ECDomainParameters ecNamedCurveSpec2 = new ECDomainParameters(
                ecNamedCurveSpec.Curve, ecNamedCurveSpec.G, ecNamedCurveSpec.N, ecNamedCurveSpec.H,
                ecNamedCurveSpec.GetSeed());
            Org.BouncyCastle.Math.EC.ECCurve ecCurve = ecNamedCurveSpec2.Curve;
            // CreatePoint builds the affine point from X and Y. The key records the sm2p256v1 OID
            // so that later encoders can identify the curve by name.
            Org.BouncyCastle.Math.EC.ECPoint ecp = ecCurve.CreatePoint(x, y);
            ECPublicKeyParameters pubKey = new ECPublicKeyParameters(
                "EC", ecp, Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm2p256v1);
            return pubKey;
        }

        /// <summary>
        /// Imports a signing certificate into the first container, then stores the seal bytes. A
        /// seal up to 31744 bytes goes into one file named SignetInfo. A larger seal goes into
        /// SignetInfo, SignetInfo_1, SignetInfo_2 and so on, which ExportFile with that name reads
        /// back in order. Unlike GenECCKeyPair, this method needs an existing container and throws
        /// when none is listed.
        /// </summary>
        internal void GenSeal(string device, string pin, byte[] seal, byte[] cert)
        {
            uint ret = 0;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint appLen = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out appLen);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            if (appLen == 0)
            {
                throw new HTException("该key尚未初始化");
            }
            byte[] appNames = new byte[appLen];
            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out appLen);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //--打开应用
            phApplication = IntPtr.Zero;
            // The whole NUL-separated list buffer is passed as the name. The native side reads it
            // only up to its first NUL, so the first application is the one opened.
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            uint retryPin = 0;
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != SKFErrorMessage.SAR_OK)
            {
                throw new HTException("PIN码错误，剩余次数：" + retryPin);
            }

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //判断容器列表是否为空
            if (tempLen == 0)
            {
                throw new HTException("未找到容器");
            }

            //不为空则打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            // As with the application, passing the full container list opens the first container
            // named in it.
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //签名证书
            ret = SKF_Map.SKF_ImportCertificate(phContainer, true, cert, (uint)cert.Length);
            // The certificate is imported as the signing certificate (true). A failure here throws
            // before any seal file is created.
            if (ret != SKFErrorMessage.SAR_OK)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            // frame counts the chunks; chunk i starts at byte offset i*31744 of the seal.
            int frame = 0;
            int datalen = seal.Length;
            // sealBytes refers to the same array as seal; no copy is made.
            var sealBytes = seal;

            //印章存放在设备内部文件中的文件名，分片时后接序号
            var sealName = "SignetInfo";
            // Seals of 31744 bytes or fewer go into a single file sized to the data; only larger
            // seals enter the chunk loop.
            if (datalen > 31744)
            {
                for (; ; frame++)
                {
                    // The first chunk keeps the plain base name, so the base file always exists
                    // and is always read first.
                    if (frame == 0)
                    {
                        byte[] unit = new byte[31744];
                        Array.Copy(sealBytes, frame * 31744, unit, 0, 31744);
                        ret = SKF_Map.SKF_CreateFile(phApplication, sealName, 31744, 0xff, 0xff);
                        if (ret != SKFErrorMessage.SAR_OK)
                            throw new HTException(ret.ToString("x8").ToSKFMessage());
                        ret = SKF_Map.SKF_WriteFile(phApplication, sealName, 0, unit, 31744);
                        if (ret != SKFErrorMessage.SAR_OK)
                            throw new HTException(ret.ToString("x8").ToSKFMessage());
                    }
                    else
                    {
                        // A chunk is the last one when the next boundary would run past the end.
                        // For 70000 bytes, chunk 0 covers 0..31743, and chunk 1 is full because
                        // 2*31744=63488 does not exceed 70000. Chunk 2 then holds 70000-63488=6512
                        // bytes as SignetInfo_2, and the loop breaks.
                        if ((frame + 1) * 31744 > datalen)
                        {
                            byte[] unit = new byte[datalen - frame * 31744];
                            Array.Copy(sealBytes, frame * 31744, unit, 0, unit.Length);
                            // Each file is created with exactly the chunk length, so the size that
                            // SKF_GetFileInfo later reports equals the number of bytes to append.
                            ret = SKF_Map.SKF_CreateFile(phApplication, sealName + "_" + frame, (uint)unit.Length, 0xff, 0xff);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                            ret = SKF_Map.SKF_WriteFile(phApplication, sealName + "_" + frame, 0, unit, (uint)unit.Length);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                            break;
                        }
                        else
                        {
                            // A middle chunk is a full 31744 bytes stored under the name with the
                            // frame suffix.
                            byte[] unit = new byte[31744];
                            Array.Copy(sealBytes, frame * 31744, unit, 0, 31744);
                            ret = SKF_Map.SKF_CreateFile(phApplication, sealName + "_" + frame, (uint)unit.Length, 0xff, 0xff);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                            ret = SKF_Map.SKF_WriteFile(phApplication, sealName + "_" + frame, 0, unit, (uint)unit.Length);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                        }
                    }
                }
            }
            else
            {
                // For a small seal, one file is created with the seal's own length and written
                // from offset 0.
                ret = SKF_Map.SKF_CreateFile(phApplication, sealName, (uint)datalen, 0xff, 0xff);
                if (ret != SKFErrorMessage.SAR_OK)
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                ret = SKF_Map.SKF_WriteFile(phApplication, sealName, 0, sealBytes, (uint)datalen);
                if (ret != SKFErrorMessage.SAR_OK)
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
        }

        /// <summary>
        /// Connects to the named device and returns its serial number, read from the device
        /// information structure. No PIN is needed.
        /// </summary>
        internal string GetSerialNumber(string device)
        {
            uint ret = 0;

            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            DEVINFO deviceInfo = new DEVINFO();
            ret = SKF_Map.SKF_GetDevInfo(phDev, out deviceInfo);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }

            // The whole SerialNumber byte array is decoded without trimming, so any NUL padding in
            // the field stays in the returned string.
            return Encoding.ASCII.GetString(deviceInfo.SerialNumber);
        }

        /// <summary>
        /// Returns the names of the connected devices. When the length call reports zero, an empty
        /// array comes back without a second call.
        /// </summary>
        internal string[] GetDevices()
        {
            uint ret = 0;

            uint size = 0;
            ret = SKF_Map.SKF_EnumDev(1, null, out size);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            if (size == 0)
            {
                return new string[0];
            }
            byte[] devList = new byte[size];
            ret = SKF_Map.SKF_EnumDev(1, devList, out size);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            // The list is NUL-separated and ends with an extra NUL, so empty entries are dropped:
            // "K1\0K2\0\0" gives ["K1","K2"].
            return Encoding.ASCII.GetString(devList).Split('\0').Where(s => s.Length > 0).ToArray();
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool DeleteFile(string filename)
        {
            // Works on the first enumerated device: the whole device list buffer is passed to
            // SKF_ConnectDev, which reads the name up to its first NUL. Every file in the first
            // application whose name starts with filename is then deleted, with no PIN check.
            uint ret = 0;

            uint cbDev = 0;

            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());



            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint fileCb = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out fileCb);
            byte[] fileList = new byte[fileCb];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileList, out fileCb);
            String s = Encoding.ASCII.GetString(fileList);
            // This is a prefix match. For example, "Seal" selects "Seal", "Seal_1" and "Seal_2",
            // which removes a chunked file written by WriteFile2 or GenSeal, and it would also
            // select "SealX".
            String[] temp = s.Split('\0').Where(s1 => s1.StartsWith(filename)).ToArray();

            foreach (String n in temp)
            {
                ret = SKF_Map.SKF_DeleteFile(phApplication, n);
            }


            // The result comes from the last call made: the last delete, or the file listing when
            // no name matched.
            return ret == 0 ? true : false;
        }

        /// <summary>
        /// Deletes by the same prefix rule as the overload above, but on a device chosen by name
        /// instead of the first one.
        /// </summary>
        public bool DeleteFile(string device, string filename)
        {
            uint ret = 0;


            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());



            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint fileCb = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out fileCb);
            byte[] fileList = new byte[fileCb];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileList, out fileCb);
            String s = Encoding.ASCII.GetString(fileList);
            String[] temp = s.Split('\0').Where(s1 => s1.StartsWith(filename)).ToArray();

            foreach (String n in temp)
            {
                ret = SKF_Map.SKF_DeleteFile(phApplication, n);
            }


            return ret == 0 ? true : false;
        }
        /// <summary>
        /// Writes filebyte as one file in the first application of the first enumerated device,
        /// with no PIN check and no chunking, whatever the array size.
        /// </summary>
        public bool WriteFile(string filename, Byte[] filebyte)
        {
            uint ret = 0;

            uint cbDev = 0;
            Byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());



            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            // The file is created with its final size before the write; the size is the full array
            // length.
            ret = SKF_Map.SKF_CreateFile(phApplication, filename, (uint)filebyte.Length, 0xff, 0xff);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            ret = SKF_Map.SKF_WriteFile(phApplication, filename, 0, filebyte, (uint)filebyte.Length);

            // Only the write decides the return value; a failure to create the file has already
            // thrown.
            return ret == 0 ? true : false;
        }
        /// <summary>
        /// Uses the same chunked layout as GenSeal, but on a named device, with no PIN check, and
        /// with the caller giving length. length must not exceed filebyte.Length or Array.Copy
        /// throws, and bytes past length are not stored.
        /// </summary>
        public bool WriteFile2(string device, string filename, Byte[] filebyte, int length)
        {
            uint ret = 0;


            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());



            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            // An empty application list throws here before any attempt to open an application.
            if (cbAppName == 0)
            {
                throw new HTException("未找到应用");
            }
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != SKFErrorMessage.SAR_OK)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            int frame = 0;
            // Chunks use the same 31744-byte limit and the same _n naming as GenSeal, so
            // ExportFile can join them. For length 31745, the base file gets 31744 bytes and
            // filename_1 gets the remaining 1 byte.
            if (length > 31744)
            {
                for (; ; frame++)
                {
                    if (frame == 0)
                    {
                        byte[] unit = new byte[31744];
                        Array.Copy(filebyte, frame * 31744, unit, 0, 31744);
                        ret = SKF_Map.SKF_CreateFile(phApplication, filename, 31744, 0xff, 0xff);
                        if (ret != SKFErrorMessage.SAR_OK)
                            throw new HTException(ret.ToString("x8").ToSKFMessage());
                        ret = SKF_Map.SKF_WriteFile(phApplication, filename, 0, unit, 31744);
                        if (ret != SKFErrorMessage.SAR_OK)
                            return false;
                    }
                    else
                    {
                        if ((frame + 1) * 31744 > length)
                        {
                            byte[] unit = new byte[length - frame * 31744];
                            Array.Copy(filebyte, frame * 31744, unit, 0, unit.Length);
                            ret = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + frame, (uint)unit.Length, 0xff, 0xff);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                            ret = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + frame, 0, unit, (uint)unit.Length);
                            break;
                        }
                        else
                        {
                            byte[] unit = new byte[31744];
                            Array.Copy(filebyte, frame * 31744, unit, 0, 31744);
                            ret = SKF_Map.SKF_CreateFile(phApplication, filename + "_" + frame, (uint)unit.Length, 0xff, 0xff);
                            if (ret != SKFErrorMessage.SAR_OK)
                                throw new HTException(ret.ToString("x8").ToSKFMessage());
                            ret = SKF_Map.SKF_WriteFile(phApplication, filename + "_" + frame, 0, unit, (uint)unit.Length);
                            if (ret != SKFErrorMessage.SAR_OK)
                                return false;
                        }
                    }
                }
            }
            else
            {
                // At or under the limit, one file of exactly length bytes is created, and only the
                // first length bytes of filebyte are written.
                ret = SKF_Map.SKF_CreateFile(phApplication, filename, (uint)length, 0xff, 0xff);
                if (ret != SKFErrorMessage.SAR_OK)
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                ret = SKF_Map.SKF_WriteFile(phApplication, filename, 0, filebyte, (uint)length);
            }


            // A failed chunk write returns false at once; any failure to create a file has
            // already thrown.
            return ret == 0 ? true : false;
        }

        /// <summary>
        /// Connects to every listed device and returns all the handles. phDev keeps only the last
        /// one, so CloseHandler disconnects that device and the caller owns the rest.
        /// </summary>
        public List<IntPtr> GetDevPtrs()
        {
            uint ret = 0;
            uint cbDev = 0;
            Byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            // Empty names from the trailing NULs are filtered out, so no connect is attempted with
            // an empty name.
            List<string> deviceNames = Encoding.ASCII.GetString(devs).Split('\0').Where(s => s.Length > 0).ToList();
            List<IntPtr> ptrs = new List<IntPtr>();
            // If any device fails to connect, the handles already in ptrs are disconnected and the
            // method throws.
            foreach (string dev in deviceNames)
            {
                phDev = IntPtr.Zero;
                ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(dev), out phDev);
                if (ret != 0)
                {
                    ptrs.ForEach(p => SKF_Map.SKF_DisConnectDev(p));
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                }
                ptrs.Add(phDev);
            }
            return ptrs;
        }


        /// <summary>
        /// 导出文件
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="filename"></param>
        /// <param name="retryPin"></param>
        /// <returns></returns>
        public byte[] ExportFile(string pin, string filename, ref uint retryPin)
        {
            // Reads a file and its chunks from the first application of the first device after a
            // PIN check, and joins them. The base file comes first, then filename_1 up to the
            // highest suffix found.
            uint ret = 0;


            uint cbDev = 0;
            Byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            // retryPin is a ref parameter, so the caller sees the remaining attempts even when a
            // rejected PIN makes this method throw.
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }

            //获取文件列表
            uint cbfile = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out cbfile);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            byte[] fileNames = new byte[cbfile];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileNames, out cbfile);
            string fileNameS = Encoding.ASCII.GetString(fileNames);
            // Candidates are all names that start with filename; an empty filename matches every
            // entry.
            string[] fileList = fileNameS.Split('\0').Where(s => s.StartsWith(filename)).ToArray();


            //获取文件数量
            int frames = 0;
            // frames becomes the highest number found after '_' in names that split into exactly
            // two parts. For SignetInfo, SignetInfo_1 and SignetInfo_2 it is 2. A base name that
            // already contains '_' splits into more parts, so its chunks are not counted. A suffix
            // that is not a number makes int.Parse throw.
            for (int i = 0; i < fileList.Length; i++)
            {
                string fn = fileList[i];
                if (fn.Split('_').Length == 2)
                {
                    if (frames < int.Parse(fn.Split('_')[1]))
                    {
                        frames = int.Parse(fn.Split('_')[1]);
                    }
                }
            }


            //获取文件大小
            FILEATTRIBUTE fileAttr = new FILEATTRIBUTE();
            // The size of the base file sets the length of the first read; if the base file is
            // missing, the method throws even when chunks exist.
            ret = SKF_Map.SKF_GetFileInfo(phApplication, filename, out fileAttr);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            // A List<byte> collects the parts, so the total size need not be known before reading.
            List<byte> readBts = new List<byte>();
            byte[] cache = new byte[fileAttr.FileSize];
            uint len = fileAttr.FileSize;
            ret = SKF_Map.SKF_ReadFile(phApplication, filename, 0, len, cache, out len);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            readBts.AddRange(cache);
            // Chunks are read in suffix order 1..frames. This rebuilds the original byte order
            // because the writer cut chunk i from offset i*31744.
            for (int i = 1; i <= frames; i++)
            {
                fileAttr = new FILEATTRIBUTE();
                ret = SKF_Map.SKF_GetFileInfo(phApplication, filename + "_" + i, out fileAttr);
                cache = new byte[fileAttr.FileSize];
                len = fileAttr.FileSize;
                ret = SKF_Map.SKF_ReadFile(phApplication, filename + "_" + i, 0, len, cache, out len);
                if (ret != 0)
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                readBts.AddRange(cache);
            }
            return readBts.ToArray();
        }


        /// <summary>
        /// Runs a device SM3 digest session over inData with the first container's public key and
        /// the 16-byte user ID. The value returned, however, is a 32-byte SM3 digest that
        /// BouncyCastle computes over inData alone.
        /// </summary>
        public byte[] SM3Hash(string pin, byte[] inData)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            uint cbDev = 0;
            Byte[] devs;
            // Always uses the first enumerated device, and its handle replaces phDev.
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];
            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //验证PIN
            uint retryPin = 0;
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }
            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //导出公钥
            ECCPUBLICKEYBLOB eccpublickeyblob = new ECCPUBLICKEYBLOB();
            uint outlen = 0;
            // The first export, with a null buffer, learns the blob length; the second call fills
            // a structured ECCPUBLICKEYBLOB.
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, out eccpublickeyblob, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //摘要
            uint Algo_Id = SKFErrorMessage.SGD_SM3;
            IntPtr hHash = IntPtr.Zero;
            // This 16-byte ASCII ID is fed into the device digest together with the public key.
            // The signing and both verifying paths use the same ID, so a signature verifies only
            // when the IDs match.
            byte[] userID = Encoding.ASCII.GetBytes("1234567812345678");
            // SKF_DigestInit takes the device handle and the public key blob and returns a
            // separate hash handle. Update and Final then run on that handle.
            ret = SKF_Map.SKF_DigestInit(phDev, Algo_Id, ref eccpublickeyblob, userID, userID.Length, out hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_DigestUpdate(hHash, inData, inData.Length);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint encodedLen = 0;
            // Final is called twice: first with null to get the digest length, then to fill a
            // buffer of that length.
            ret = SKF_Map.SKF_DigestFinal(hHash, null, out encodedLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] encoded = new byte[encodedLen];
            ret = SKF_Map.SKF_DigestFinal(hHash, encoded, out encodedLen);
            SKF_Map.SKF_CloseHandle(hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            // This result is BouncyCastle's SM3Digest over inData: always 32 bytes, with no key or
            // ID mixed in.
            byte[] hashValue = new byte[32];
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(inData, 0, inData.Length);
            digest.DoFinal(hashValue, 0);
            return hashValue;
        }

        /// <summary>
        /// ECC验证签名
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        /// <param name="inData"></param>
        /// <param name="sigData"></param>
        /// <returns></returns>
        public bool ECCSignatureVerify(string device, string pin, Byte[] inData, byte[] sigData)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            // Checks a DER signature over inData against the first container's public key on the
            // named device. The device hashes inData with that key and the user ID, and the
            // signature is decoded using the curve order taken from the container's certificate.
            // SKF_ECCVerify decides the result.
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());


            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //验证PIN
            uint retryPin = 0;
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //导出公钥
            ECCPUBLICKEYBLOB eccpublickeyblob = new ECCPUBLICKEYBLOB();
            // outlen starts at 132, which is 4+64+64, the size of a blob with a 4-byte bit length
            // and two 64-byte coordinates.
            uint outlen = 132;
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, out eccpublickeyblob, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //摘要
            uint Algo_Id = SKFErrorMessage.SGD_SM3;
            IntPtr hHash = IntPtr.Zero;
            byte[] userID = Encoding.ASCII.GetBytes("1234567812345678");
            ret = SKF_Map.SKF_DigestInit(phDev, Algo_Id, ref eccpublickeyblob, userID, userID.Length, out hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_DigestUpdate(hHash, inData, inData.Length);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint encodedLen = 0;
            ret = SKF_Map.SKF_DigestFinal(hHash, null, out encodedLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] encoded = new byte[encodedLen];
            ret = SKF_Map.SKF_DigestFinal(hHash, encoded, out encodedLen);
            SKF_Map.SKF_CloseHandle(hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //导出证书
            uint certLen = 0;
            // The certificate is exported only to read the order N from its public key for
            // decoding. The verify call below uses the container's public key blob, not the key in
            // the certificate.
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, null, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] cert = new byte[certLen];
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, cert, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate certKey = parser.ReadCertificate(cert);

            //验签
            IDsaEncoding asn1Dsa = new StandardDsaEncoding();
            ECPublicKeyParameters certPubKey = (ECPublicKeyParameters)certKey.GetPublicKey();
            // Decode splits the DER SEQUENCE into r and s and checks them against N; malformed
            // input throws instead of returning false.
            BigInteger[] decode = asn1Dsa.Decode(certPubKey.Parameters.N, sigData);

            ECCSIGNATUREBLOB eccsignatureblob = new ECCSIGNATUREBLOB();
            // Each value is right-aligned in a zeroed 64-byte buffer to match the blob layout. A
            // 32-byte r lands at offsets 32..63, and a 31-byte r at 33..63 with a leading zero.
            byte[] tempr = new byte[64];
            byte[] temps = new byte[64];

            byte[] rBytes = decode[0].ToByteArrayUnsigned();
            Array.Copy(rBytes, 0, tempr, 64 - rBytes.Length, rBytes.Length);
            byte[] sBytes = decode[1].ToByteArrayUnsigned();
            Array.Copy(sBytes, 0, temps, 64 - sBytes.Length, sBytes.Length);

            eccsignatureblob.r = tempr;
            eccsignatureblob.s = temps;
            // Only the verify call decides the returned value; every earlier failure has thrown.
            ret = SKF_Map.SKF_ECCVerify(phDev, ref eccpublickeyblob, encoded, encodedLen, ref eccsignatureblob);

            return ret == 0 ? true : false;
        }

        /// <summary>
        /// ECC数字签名             
        /// </summary>
        /// <param name="device">U盾索引</param>
        /// <param name="pin">U盾PIN</param>
        /// <param name="inData">待签明文</param>
        /// <returns>DER编码的签名值</returns>
        public byte[] ECCSignature(string device, string pin, Byte[] inData)
        {
            // Signs inData with the first container's key on the named device and returns a DER
            // SEQUENCE of r and s. The digest is made on the device from the container's public
            // key, the user ID and inData, and the device then signs that digest.
            uint ret = 0;
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames,
                out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());


            //验证PIN
            uint retryPin = 0;
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            // A rejected PIN throws with the remaining attempts in the message; other failures
            // carry the SKF code.
            if(ret!= 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + retryPin);
            }

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication,
                containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //导出公钥
            ECCPUBLICKEYBLOB eccpublickeyblob = new ECCPUBLICKEYBLOB();
            uint outlen = 0;
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, out eccpublickeyblob, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //摘要
            uint Algo_Id = SKFErrorMessage.SGD_SM3;
            IntPtr hHash = IntPtr.Zero;
            byte[] userID = Encoding.ASCII.GetBytes("1234567812345678");
            ret = SKF_Map.SKF_DigestInit(phDev, Algo_Id, ref eccpublickeyblob, userID, userID.Length, out hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_DigestUpdate(hHash, inData, inData.Length);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint encodedLen = 0;
            ret = SKF_Map.SKF_DigestFinal(hHash, null, out encodedLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] encoded = new byte[encodedLen];
            ret = SKF_Map.SKF_DigestFinal(hHash, encoded, out encodedLen);
            SKF_Map.SKF_CloseHandle(hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //签名
            ECCSIGNATUREBLOB eccsignatureblob;
            eccsignatureblob = new ECCSIGNATUREBLOB();
            // The device signs the digest buffer and returns r and s as fixed-size byte buffers.
            ret = SKF_Map.SKF_ECCSignData(phContainer, encoded, encodedLen, out eccsignatureblob);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            IDsaEncoding asn1Dsa = new StandardDsaEncoding();
            // The buffers are read through hex as unsigned big-endian numbers, so any leading zero
            // padding is ignored.
            BigInteger rr = new BigInteger(Hex.ToHexString(eccsignatureblob.r), 16);
            BigInteger ss = new BigInteger(Hex.ToHexString(eccsignatureblob.s), 16);
            // Only the curve order N is needed here. Encode checks that r and s are non-negative
            // and below N, and writes them as DER integers.
            Org.BouncyCastle.Asn1.X9.X9ECParameters ecNamedCurveSpec =
               Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByName("sm2p256v1");
            ECDomainParameters ecNamedCurveSpec2 = new ECDomainParameters(
          ecNamedCurveSpec.Curve, ecNamedCurveSpec.G, ecNamedCurveSpec.N, ecNamedCurveSpec.H,
          ecNamedCurveSpec.GetSeed());
            return asn1Dsa.Encode(ecNamedCurveSpec2.N, rr, ss);
        }

        /// <summary>
        /// ECC数字签名             
        /// </summary>
        /// <param name="pin">U盾PIN</param>
        /// <param name="inData">待签明文</param>
        /// <param name="retryPin">剩余重试次数</param>
        /// <returns>DER编码的签名值</returns>
        public byte[] ECCSignature(string pin, Byte[] inData, ref uint retryPin)
        {
            // Follows the same signing flow as the device-name overload, but on the first
            // enumerated device, and returns the remaining PIN attempts through the ref parameter.
            // That value is set even when the PIN is rejected and the method throws.
            uint ret = 0;
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint cbDev = 0;
            Byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames,
                out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());


            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + retryPin);
            }

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication,
                containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //导出公钥
            ECCPUBLICKEYBLOB eccpublickeyblob = new ECCPUBLICKEYBLOB();
            uint outlen = 0;
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, out eccpublickeyblob, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //摘要
            uint Algo_Id = SKFErrorMessage.SGD_SM3;
            IntPtr hHash = IntPtr.Zero;
            byte[] userID = Encoding.ASCII.GetBytes("1234567812345678");
            ret = SKF_Map.SKF_DigestInit(phDev, Algo_Id, ref eccpublickeyblob, userID, userID.Length, out hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_DigestUpdate(hHash, inData, inData.Length);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint encodedLen = 0;
            ret = SKF_Map.SKF_DigestFinal(hHash, null, out encodedLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] encoded = new byte[encodedLen];
            ret = SKF_Map.SKF_DigestFinal(hHash, encoded, out encodedLen);
            SKF_Map.SKF_CloseHandle(hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //签名
            ECCSIGNATUREBLOB eccsignatureblob;
            eccsignatureblob = new ECCSIGNATUREBLOB();
            ret = SKF_Map.SKF_ECCSignData(phContainer, encoded, encodedLen, out eccsignatureblob);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            IDsaEncoding asn1Dsa = new StandardDsaEncoding();
            BigInteger rr = new BigInteger(Hex.ToHexString(eccsignatureblob.r), 16);
            BigInteger ss = new BigInteger(Hex.ToHexString(eccsignatureblob.s), 16);
            Org.BouncyCastle.Asn1.X9.X9ECParameters ecNamedCurveSpec =
               Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByName("sm2p256v1");
            ECDomainParameters ecNamedCurveSpec2 = new ECDomainParameters(
          ecNamedCurveSpec.Curve, ecNamedCurveSpec.G, ecNamedCurveSpec.N, ecNamedCurveSpec.H,
          ecNamedCurveSpec.GetSeed());
            return asn1Dsa.Encode(ecNamedCurveSpec2.N, rr, ss);
        }

        /// <summary>
        /// 导出公钥证书
        /// </summary>
        /// <returns></returns>
        public X509Certificate ExportCertificate(string device, string pin)
        {
            // Opens the first container after a PIN check and returns its signing certificate,
            // which BouncyCastle parses from the bytes the device exports.
            uint ret = 0;
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames
                , out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames,
                out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());


            //验证PIN
            uint retryPin = 0;
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + retryPin);
            }

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList
                , out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication,
                containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint certLen = 0;
            // The signing certificate (true) is exported first with null to learn its length, then
            // a second call fills a buffer of that size.
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, null, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] cert = new byte[certLen];
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, cert, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate certKey = parser.ReadCertificate(cert);
            return certKey;
        }
        /// <summary>
        /// Exports the same signing certificate from the first enumerated device without any PIN
        /// check.
        /// </summary>
        public X509Certificate ExportCertificate()
        {
            uint ret = 0;
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint cbDev = 0;
            Byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;

            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);//第一位key
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开应用
            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint certLen = 0;
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, null, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] cert = new byte[certLen];
            ret = SKF_Map.SKF_ExportCertificate(phContainer, true, cert, out certLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate certKey = parser.ReadCertificate(cert);
            return certKey;
        }

        /// <summary>
        /// Releases handles in the reverse order of opening (container, then application, then
        /// device) and skips any that are still zero. Only the handles currently stored in the
        /// fields are released.
        /// </summary>
        public void CloseHandler()
        {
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
        /// 修改UKey口令
        /// </summary>
        /// <param name="device">UKey</param>
        /// <param name="oldPin">旧口令</param>
        /// <param name="newPin">新口令</param>
        internal void ChangePassword(string device, string oldPin, string newPin)
        {
            // Changes the user PIN, which is PIN type 1 as in every verify call here, on the first
            // application of the named device. The device checks oldPin itself, so no separate
            // verify call is made.
            uint ret = 0;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            uint outLen = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out outLen);

            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            if (outLen == 0)
            {
                throw new HTException("该Key未初始化");
            }
            byte[] pAppName = new byte[outLen];
            ret = SKF_Map.SKF_EnumApplication(phDev, pAppName, out outLen);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            //--打开应用
            string[] temp = Encoding.ASCII.GetString(pAppName).Split('\0').Where(s => s.Length > 0).ToArray();
            // temp[0] is the first non-empty application name; a list that holds only NULs would
            // make this index throw.
            ret = SKF_Map.SKF_OpenApplication(phDev, Encoding.ASCII.GetBytes(temp[0]), out phApplication);


            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }


            uint retryPin = 0;
            // retryPin reports the attempts left after a wrong old PIN, and that count goes into
            // the message on failure.
            ret = SKF_Map.SKF_ChangePIN(phApplication, 1, oldPin, newPin, out retryPin);
            if (ret != 0)
            {
                throw new HTException("旧密码验证错误，你还有" + retryPin + "次输入机会！");
            }
        }

        /// <summary>
        /// 初始化USB_KEY，设置标签
        /// </summary>
        /// <param name="label">标签</param>
        internal void SetLabel(string device, string label)
        {
            // Connects to the named device and writes the label as UTF-8 bytes, so a non-ASCII
            // label is stored as multi-byte sequences.
            uint ret = 0;
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            ret = SKF_Map.SKF_SetLabel(phDev, Encoding.UTF8.GetBytes(label));
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }

            DEVINFO devInfo = new DEVINFO();
            ret = SKF_Map.SKF_GetDevInfo(phDev, out devInfo);
            string label2 = Encoding.UTF8.GetString(devInfo.Label);
        }

        /// <summary>
        /// Lists every file name in the first application of the first enumerated device, with no
        /// PIN check.
        /// </summary>
        public string[] EnumFiles()
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            uint cbDev = 0;
            byte[] devs;
            ret = SKF_Map.SKF_EnumDev(1, null, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            devs = new byte[cbDev];
            ret = SKF_Map.SKF_EnumDev(1, devs, out cbDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(devs, out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];
            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint fileCb = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out fileCb);
            byte[] fileList = new byte[fileCb];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileList, out fileCb);
            String filenames = Encoding.ASCII.GetString(fileList);
            // The split keeps empty entries: "A\0B\0\0" yields "A", "B", "", "", so callers
            // receive trailing empty strings.
            string[] temp = filenames.Split('\0');
            return temp;
        }

        /// <summary>
        /// Produces the same unfiltered listing for a device chosen by name.
        /// </summary>
        public string[] EnumFiles(string device)
        {
            phDev = IntPtr.Zero;
            uint ret = 0;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];
            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint fileCb = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out fileCb);
            byte[] fileList = new byte[fileCb];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileList, out fileCb);
            String filenames = Encoding.ASCII.GetString(fileList);
            string[] temp = filenames.Split('\0');

            return temp;
        }


        /// <summary>
        /// U盾导出文件中存储数据
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="pin">PIN</param>
        /// <param name="filename">文件名</param>
        /// <param name="retryPin">重试次数</param>
        /// <returns>返回数据</returns>
        public byte[] ExportFile(string device, string pin, string filename, ref uint retryPin)
        {
            // This is the named-device form of ExportFile. After a PIN check, whose remaining
            // attempts come back through retryPin, it uses the same prefix search, suffix count
            // and base-then-chunks join.
            uint ret = 0;


            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out retryPin);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }

            //获取文件列表
            uint cbfile = 0;
            ret = SKF_Map.SKF_EnumFiles(phApplication, null, out cbfile);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            byte[] fileNames = new byte[cbfile];
            ret = SKF_Map.SKF_EnumFiles(phApplication, fileNames, out cbfile);
            string fileNameS = Encoding.ASCII.GetString(fileNames);
            // For filename "SignetInfo" with files SignetInfo, SignetInfo_1 and SignetInfo_2
            // present, this leads to three reads appended in that order.
            string[] fileList = fileNameS.Split('\0').Where(s => s.StartsWith(filename)).ToArray();


            //获取文件数量
            int frames = 0;
            for (int i = 0; i < fileList.Length; i++)
            {
                string fn = fileList[i];
                if (fn.Split('_').Length == 2)
                {
                    if (frames < int.Parse(fn.Split('_')[1]))
                    {
                        frames = int.Parse(fn.Split('_')[1]);
                    }
                }
            }


            //获取文件大小
            FILEATTRIBUTE fileAttr = new FILEATTRIBUTE();
            ret = SKF_Map.SKF_GetFileInfo(phApplication, filename, out fileAttr);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            List<byte> readBts = new List<byte>();
            byte[] cache = new byte[fileAttr.FileSize];
            uint len = fileAttr.FileSize;
            ret = SKF_Map.SKF_ReadFile(phApplication, filename, 0, len, cache, out len);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            readBts.AddRange(cache);
            for (int i = 1; i <= frames; i++)
            {
                fileAttr = new FILEATTRIBUTE();
                ret = SKF_Map.SKF_GetFileInfo(phApplication, filename + "_" + i, out fileAttr);
                cache = new byte[fileAttr.FileSize];
                len = fileAttr.FileSize;
                ret = SKF_Map.SKF_ReadFile(phApplication, filename + "_" + i, 0, len, cache, out len);
                if (ret != 0)
                    throw new HTException(ret.ToString("x8").ToSKFMessage());
                readBts.AddRange(cache);
            }
            return readBts.ToArray();
        }

        /// <summary>
        /// UmKey的ECC加密
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="pin">PIN</param>
        /// <param name="publicKey">公钥</param>
        /// <param name="pbPlainText">明文</param>
        /// <returns>密文</returns>
        public ECCCIPHERBLOB ExtECCEncrypt(string device, string pin,
            ECPublicKeyParameters publicKey, byte[] pbPlainText)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            // After a PIN check, encrypts pbPlainText on the named device with an external SM2
            // public key, and returns the device's cipher blob unchanged.
            uint tryTime;
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out tryTime);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }
            int len = pbPlainText.Length;
            ECCCIPHERBLOB eccCipherBlob = new ECCCIPHERBLOB();
            //公钥坐标不足64字节时在前面补0
            byte[] tmpBytes1 = new byte[64];
            // GetEncoded on an sm2p256v1 coordinate gives 32 bytes, which fill bytes 32..63 of the
            // zeroed 64-byte buffer; a shorter encoding would start later, behind extra zeros.
            byte[] xBytes = publicKey.Q.XCoord.GetEncoded();
            Array.Copy(xBytes, 0, tmpBytes1, 64 - xBytes.Length, xBytes.Length);
            byte[] tmpBytes2 = new byte[64];
            byte[] yBytes = publicKey.Q.YCoord.GetEncoded();
            Array.Copy(yBytes, 0, tmpBytes2, 64 - yBytes.Length, yBytes.Length);
            // BitLen is set to 256, and the coordinates follow the same right-aligned 64-byte
            // layout that ExportPublicKey reads back from offset 32.
            ECCPUBLICKEYBLOB eCCPublicKeyBlob = new ECCPUBLICKEYBLOB()
            {
                BitLen = 256,
                XCoordinate = tmpBytes1,
                YCoordinate = tmpBytes2
            };
            ret = SKF_Map.SKF_ExtECCEncrypt(phDev, ref eCCPublicKeyBlob, pbPlainText, len, out eccCipherBlob);
            if (ret != 0)
            {
                throw new HTException("SKF_ExtECCEncrypt-->" + ret.ToString("x8").ToSKFMessage());
            }
            return eccCipherBlob;
        }
        /// <summary>
        /// Returns a BouncyCastle fixed-point comb multiplier, which works on multiples of a single
        /// base point.
        /// </summary>
        protected static Org.BouncyCastle.Math.EC.Multiplier.ECMultiplier CreateBasePointMultiplier()
        {
            return new Org.BouncyCastle.Math.EC.Multiplier.FixedPointCombMultiplier();
        }
        /// <summary>
        /// Draws a random k with 1 &lt;= k &lt; N by rejection: a value with the bit length of N is
        /// drawn again while it is zero or not below N. ParametersWithRandom without an explicit
        /// source creates a new SecureRandom on each pass.
        /// </summary>
        private static Org.BouncyCastle.Math.BigInteger NextK(ECPublicKeyParameters publicKey)
        {
            int qBitLength = publicKey.Parameters.N.BitLength;

            Org.BouncyCastle.Math.BigInteger k;
            do
            {
                k = new Org.BouncyCastle.Math.BigInteger(qBitLength, new ParametersWithRandom(publicKey).Random);
            }
            while (k.SignValue == 0 || k.CompareTo(publicKey.Parameters.N) >= 0);
            return k;
        }
        /// <summary>
        /// UmKey的ECC解密
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="pin">PIN</param>
        /// <param name="pECCPriKeyBlob">ECC私钥结构</param>
        /// <param name="pCipherText">SKF_ECCCIPHERBLOB</param>
        /// <returns>解密后的明文</returns>
        public byte[] ExtECCDecrypt(string device, string pin,
            PECCPRIVATEKEYBLOB pECCPriKeyBlob, ECCCIPHERBLOB pCipherText)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            // After a PIN check, decrypts a cipher blob on the named device with a private key
            // blob supplied by the caller. A first call with a null buffer reports the plaintext
            // length, and a second call fills an array of that size.
            uint tryTime;
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out tryTime);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }

            uint len = 0;
            ret = SKF_Map.SKF_ExtECCDecrypt(phDev, ref pECCPriKeyBlob, ref pCipherText, null, out len);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] plaint = new byte[len];
            ret = SKF_Map.SKF_ExtECCDecrypt(phDev, ref pECCPriKeyBlob, ref pCipherText, plaint, out len);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            return plaint;
        }
        /// <summary>
        /// 导入ECC密钥对
        /// </summary> 
        public uint ImportECCKeyPair(string device, string pin,
            ENVELOPEDKEYBLOB eNVELOPEDKEYBLOB)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint tryTime;
            // After a PIN check, imports an enveloped key pair blob into the first container of
            // the named device. Whenever it returns, the value is 0, because every other code
            // throws.
            uint ret = 0;
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];
            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out tryTime);
            if (ret != 0)
            {
                throw new HTException("SKF_VerifyPIN-->" + ret.ToString("x8").ToSKFMessage());
            }
            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            ret = SKF_Map.SKF_ImportECCKeyPair(phContainer, ref eNVELOPEDKEYBLOB);
            if (ret != 0)
            {
                throw new HTException("SKF_ImportECCKeyPair-->" + ret.ToString("x8").ToSKFMessage());
            }
            return ret;
        }

        /// <summary>
        /// 使用外部公钥验证ECC签名
        /// </summary>
        /// <param name="publicKey">公钥</param>
        /// <param name="data">原文</param>
        /// <param name="sign">输入签名</param>
        /// <returns></returns>
        public bool ExtECCVerify(string device, string pin,
            ECPublicKeyParameters publicKey, byte[] data, byte[] sign)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            // Verifies a DER signature over data with a public key supplied by the caller. The key
            // is laid out as a blob with 64-byte coordinates, r and s are decoded with the key's
            // own order and right-aligned, and the device hashes data with that key and the
            // 16-byte ID before verifying. Any non-zero result throws, so a value that is returned
            // is always true.
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] tempBytes1 = new byte[64];
            byte[] xBytes = publicKey.Q.XCoord.GetEncoded();
            Array.Copy(xBytes, 0, tempBytes1, 64 - xBytes.Length, xBytes.Length);
            byte[] tempBytes2 = new byte[64];
            byte[] yBytes = publicKey.Q.YCoord.GetEncoded();
            Array.Copy(yBytes, 0, tempBytes2, 64 - yBytes.Length, yBytes.Length);
            ECCPUBLICKEYBLOB eCCPublicKeyBlob = new ECCPUBLICKEYBLOB()
            {
                BitLen = 256,
                XCoordinate = tempBytes1,
                YCoordinate = tempBytes2
            };
            // default(PECCSIGNATUREBLOB) starts with null arrays, and both are replaced by 64-byte
            // buffers before use.
            PECCSIGNATUREBLOB eCCSignatureBlob= default(PECCSIGNATUREBLOB);
            IDsaEncoding asn1Dsa = new StandardDsaEncoding();
            var decode = asn1Dsa.Decode(publicKey.Parameters.N, sign);
            eCCSignatureBlob.r = new byte[64];
            byte[] rBytes = decode[0].ToByteArrayUnsigned();
            Array.Copy(rBytes, 0, eCCSignatureBlob.r, 64 - rBytes.Length, rBytes.Length);
            eCCSignatureBlob.s = new byte[64];
            byte[] sBytes = decode[1].ToByteArrayUnsigned();
            Array.Copy(sBytes, 0, eCCSignatureBlob.s, 64 - sBytes.Length, sBytes.Length);
            uint Algo_Id = SKFErrorMessage.SGD_SM3;
            IntPtr hHash = IntPtr.Zero;
            byte[] userID = Encoding.ASCII.GetBytes("1234567812345678");
            ret = SKF_Map.SKF_DigestInit(phDev, Algo_Id, ref eCCPublicKeyBlob, userID, userID.Length, out hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_DigestUpdate(hHash, data, data.Length);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            uint encodedLen = 0;
            ret = SKF_Map.SKF_DigestFinal(hHash, null, out encodedLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] encoded = new byte[encodedLen];
            ret = SKF_Map.SKF_DigestFinal(hHash, encoded, out encodedLen);
            SKF_Map.SKF_CloseHandle(hHash);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_ExtECCVerify(phDev, ref eCCPublicKeyBlob, encoded, encodedLen, ref eCCSignatureBlob);
            if (ret != 0)
            {
                throw new HTException("SKF_ExtECCEncrypt-->" + ret.ToString("x8").ToSKFMessage());
            }
            return ret == 0;
        }

        /// <summary>
        /// 导出应用公钥
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pin"></param>
        /// <returns></returns> 
        public ECPublicKeyParameters ExportPublicKey(string device, string pin)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint tryTime;
            // After a PIN check, returns the first container's public key from the named device as
            // a BouncyCastle key on the SM2 curve.
            uint ret = 0;
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0) throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0) throw new HTException(ret.ToString("x8").ToSKFMessage());
            //验证PIN
            ret = SKF_Map.SKF_VerifyPIN(phApplication, 1, Encoding.ASCII.GetBytes(pin), out tryTime);
            if (ret != 0)
            {
                throw new HTException("PIN码错误，剩余次数：" + tryTime);
            }
            //打开容器

            uint tempLen = 0;
            ret = SKF_Map.SKF_EnumContainer(phApplication, null, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            //打开第一个
            byte[] containerList = new byte[tempLen];
            ret = SKF_Map.SKF_EnumContainer(phApplication, containerList, out tempLen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phContainer = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenContainer(phApplication, containerList, out phContainer);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            // Exporting the public key uses the same length-then-fill pair of calls as the signing
            // methods.
            ECCPUBLICKEYBLOB eccpublickeyblob = new ECCPUBLICKEYBLOB();
            uint outlen = 0;
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, null, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_ExportPublicKey(phContainer, true, out eccpublickeyblob, out outlen);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            // 返回公钥信息
            byte[] xy = new byte[65];
            // An uncompressed point is 0x04 followed by a 32-byte X and a 32-byte Y, 65 bytes in
            // all. Each 256-bit value sits in the last 32 bytes of its 64-byte blob coordinate,
            // which is why the copy starts at offset 32.
            xy[0] = 0x04;

            Array.Copy(eccpublickeyblob.XCoordinate, 32, xy, 1, 32);
            Array.Copy(eccpublickeyblob.YCoordinate, 32, xy, 33, 32);
            Org.BouncyCastle.Asn1.X9.X9ECParameters ecNamedCurveSpec =
                               Org.BouncyCastle.Asn1.GM.GMNamedCurves.GetByName("SM2P256V1");
            // DecodePoint builds the point from the 65-byte encoding. Unlike the key GenECCKeyPair
            // returns, these domain parameters carry the curve, base point and order but no curve
            // OID.
            var param = new ECPublicKeyParameters(
                ecNamedCurveSpec.Curve.DecodePoint(xy),
                new ECDomainParameters(ecNamedCurveSpec.Curve, ecNamedCurveSpec.G, ecNamedCurveSpec.N));
            return param;
        }
        /// <summary>
        /// 解锁PIN
        /// </summary>
        /// <param name="AdminPIN"></param>
        /// <param name="NewUserPIN"></param>
        /// <returns></returns>
        public bool UnblockPIN(string device, string AdminPIN, string NewUserPIN)
        {
            // Uses the administrator PIN to unblock the first application of the named device and
            // set NewUserPIN as its user PIN. Any failure throws with the SKF code, so a value
            // that is returned is always true.
            uint ret = 0;
            uint retryPin = 0;
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0) throw new HTException(ret.ToString("x8").ToSKFMessage());

            uint cbAppName = 0;
            ret = SKF_Map.SKF_EnumApplication(phDev, null, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            byte[] appNames = new byte[cbAppName];

            ret = SKF_Map.SKF_EnumApplication(phDev, appNames, out cbAppName);
            if (ret != 0)
                throw new HTException(ret.ToString("x8").ToSKFMessage());

            phApplication = IntPtr.Zero;
            ret = SKF_Map.SKF_OpenApplication(phDev, appNames, out phApplication);

            if (ret != 0) throw new HTException(ret.ToString("x8").ToSKFMessage());
            ret = SKF_Map.SKF_UnblockPIN(phApplication, AdminPIN, NewUserPIN, out retryPin);
            if (ret != 0) throw new HTException(ret.ToString("x8").ToSKFMessage());
            return ret == 0;
        }

        /// <summary>
        /// 产生随机数  
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ulRandomLen"></param> 
        public byte[] SKF_GenRandom(string device, int ulRandomLen)
        {
            //插拔UKey之后再插入时，必须要重新初始化dev，否则API会出异常
            uint ret = 0;
            // Fills a buffer of ulRandomLen bytes from the named device's random generator. A
            // negative length makes the array allocation throw before the random call is made.
            phDev = IntPtr.Zero;
            ret = SKF_Map.SKF_ConnectDev(Encoding.ASCII.GetBytes(device), out phDev);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            byte[] pbRandom = new byte[ulRandomLen];
            ret = SKF_Map.SKF_GenRandom(phDev, pbRandom, ulRandomLen);
            if (ret != 0)
            {
                throw new HTException(ret.ToString("x8").ToSKFMessage());
            }
            return pbRandom;
        }
    }

}
