/*
 * Declares plain structs whose fields mirror native structures for P/Invoke marshalling. They
 * cover RSA and ECC key blobs, ECC ciphertext and signature blobs, an enveloped-key blob, file
 * attributes, device information and block-cipher parameters. Structs default to sequential
 * layout, and each ByValArray field is marshalled inline at its SizeConst length, so field order
 * and sizes define the native layout. Each array must be allocated at exactly that length before a
 * struct is marshalled to native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace BouncyCastle.PRINERA.Sign.UKey
{
    /// <summary>
    /// Modulus is a fixed 256-byte field, enough for 2048 bits. BitLen carries the key length
    /// separately, and PublicExponent is 4 bytes.
    /// </summary>
    public struct RSAPUBLICKEYBLOB
    {
        public uint AlgID;
        public uint BitLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] Modulus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] PublicExponent;
    }

    public struct RSAPRIVATEKEYBLOB
    {
        public uint AlgID;
        public uint BitLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] Modulus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] PublicExponent;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] PrivateExponent;

        /// <summary>
        /// The prime and related fields are 128 bytes each, half the size of the 256-byte modulus
        /// field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Prime1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Prime2;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Prime1Exponent;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Prime2Exponent;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Coefficient;
    }

    /// <summary>
    /// Each coordinate occupies a fixed 64-byte field, and BitLen is stored separately from the
    /// coordinate size.
    /// </summary>
    public struct ECCPUBLICKEYBLOB
    {
        public uint BitLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] XCoordinate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] YCoordinate;
    }

    public struct ECCPRIVATEKEYBLOB
    {
        public uint BitLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PrivateKey;
    }

    /// <summary>
    /// PubKey and ECCCipherBlob are nested inline, so this struct's native size includes the full
    /// 10240-byte Cipher array.
    /// </summary>
    public struct ENVELOPEDKEYBLOB
    {
        public uint Version;
        public uint ulSymmAlgID;
        public uint ulBits;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] cbEncryptedPriKey;

        public ECCPUBLICKEYBLOB PubKey;

        public ECCCIPHERBLOB ECCCipherBlob;
    }

    public struct ECCCIPHERBLOB
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] XCoordinate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] YCoordinate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] HASH;

        /// <summary>
        /// CipherLen sits beside a fixed 10240-byte Cipher field. The array is always marshalled at
        /// full size, whatever value CipherLen holds.
        /// </summary>
        public uint CipherLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10240)]
        public byte[] Cipher;
    };

    /// <summary>
    /// r and s are each a fixed 64-byte field.
    /// </summary>
    public struct ECCSIGNATUREBLOB
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] r;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] s;
    }

    /// <summary>
    /// The P-prefixed structs repeat the field layouts of ECCPRIVATEKEYBLOB, ECCCIPHERBLOB and
    /// ECCSIGNATUREBLOB exactly.
    /// </summary>
    public struct PECCPRIVATEKEYBLOB
    {
        public uint BitLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PrivateKey;
    }
    public struct PECCCIPHERBLOB
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] XCoordinate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] YCoordinate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] HASH;

        public uint CipherLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10240)]
        public byte[] Cipher;
    }
    public struct PECCSIGNATUREBLOB
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] r;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] s;
    }

    public struct FILEATTRIBUTE
    {
        /// <summary>
        /// FileName is raw bytes in a fixed 32-byte field, not a string, so callers must encode and
        /// decode it themselves.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] FileName;

        public uint FileSize;
        public uint ReadRights;    // 文件读取权限
        public uint WriteRights;   // 文件写权限
    }

    /// <summary>
    /// A version as GM/T 0016 writes it: a major and a minor number, one byte each.
    /// </summary>
    public struct VERSION
    {
        public byte major;
        public byte minor;
    }

    public struct DEVINFO
    {
        public VERSION Version;

        /// <summary>
        /// Text fields such as Manufacturer, Issuer and Label are fixed byte arrays, and the caller
        /// must decode them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Manufacturer;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Issuer;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Label;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SerialNumber;

        public VERSION HWVersion;
        public VERSION FirmwareVersion;
        public uint AlgSymCap;         // 分组密码算法标识, 对称密码算法标识及其他	
        public uint AlgAsymCap;        // 非对称密码算法标识	
        public uint AlgHashCap;        // 密码杂凑算法标识
        public uint DevAuthAlgId;      // 设备公钥认证算法标识	
        public uint TotalSpace;        // 设备总空间大小(字节)
        public uint FreeSpace;         // 设备可用空间大小(字节)
    }

    public struct BLOCKCIPHERPARAM
    {
        /// <summary>
        /// IV is a fixed 64-byte field, and IVLen is stored alongside it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] IV;

        public uint IVLen;
        public uint PaddingType;
        public uint FeedBitLen;
    }
}
