/*
 * The SKF status codes of GM/T 0016 and the algorithm identifier that the key calls use, and
 * ToSKFMessage, which turns a status code written as eight hex digits into its message.
 */
using System.Collections.Generic;

namespace BouncyCastle.PRINERA.Sign.UKey
{
    /// <summary>
    /// Static holder of the SKF status constants and the lookup from status text to message. The
    /// constants are numbers, while the table is keyed by text, so a status held as a uint must be
    /// formatted as eight hex digits (for example with ToString("x8")) before it is passed to
    /// ToSKFMessage: 0x0A000024 becomes "0a000024".
    /// </summary>
    public static class SKFErrorMessage
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const uint SAR_OK = 0x00000000;
        /// <summary>
        /// 文件不存在
        /// </summary>
        public const uint SAR_FILE_NOT_EXIST = 0x0A000031;
        /// <summary>
        /// SM3密码杂凑算法
        /// </summary>
        public const uint SGD_SM3 = 0x00000001;

        /// <summary>
        /// Covers every code from 0a000001 through 0a000032 with no gaps, 50 entries. Each value is
        /// the SKF name and the message joined by a colon. Keys are all lower case, which is why
        /// ToSKFMessage lower-cases its input. SAR_OK has no entry, so "00000000" comes back
        /// unchanged. The value for "0a000031" pairs with the SAR_FILE_NOT_EXIST constant above.
        /// </summary>
        private static readonly Dictionary<string, string> Messages = new Dictionary<string, string>()
        {
            { "0a000001", "SAR_FAIL:失败" },
            { "0a000002", "SAR_UNKNOWNERR:异常错误" },
            { "0a000003", "SAR_NOTSUPPORTYETERR:不支持的服务" },
            { "0a000004", "SAR_FILEERR:文件操作错误" },
            { "0a000005", "SAR_INVALIDHANDLEERR:无效的句柄" },
            { "0a000006", "SAR_INVALIDPARAMERR:无效的参数" },
            { "0a000007", "SAR_READFILEERR:读文件错误" },
            { "0a000008", "SAR_WRITEFILEERR:写文件错误" },
            { "0a000009", "SAR_NAMELENERR:名称长度错误" },
            { "0a00000a", "SAR_KEYUSAGEERR:密钥用途错误" },
            { "0a00000b", "SAR_MODULUSLENERR:模的长度错误" },
            { "0a00000c", "SAR_NOTINITIALIZEERR:未初始化" },
            { "0a00000d", "SAR_OBJERR:对象错误" },
            { "0a00000e", "SAR_MEMORYERR:内存错误" },
            { "0a00000f", "SAR_TIMEOUTERR:超时" },
            { "0a000010", "SAR_INDATALENERR:输入数据长度错误" },
            { "0a000011", "SAR_INDATAERR:输入数据错误" },
            { "0a000012", "SAR_GENRANDERR:生成随机数错误" },
            { "0a000013", "SAR_HASHOBJERR:HASH对象错" },
            { "0a000014", "SAR_HASHERR:HASH运算错误" },
            { "0a000015", "SAR_GENRSAKEYERR:产生RSA密钥错" },
            { "0a000016", "SAR_RSAMODULUSLENERR:RSA密钥模长错误" },
            { "0a000017", "SAR_CSPIMPRTPUBKEYERR:CSP服务导入公钥错误" },
            { "0a000018", "SAR_RSAENCERR:RSA加密错误" },
            { "0a000019", "SAR_RSADECERR:RSA解密错误" },
            { "0a00001a", "SAR_HASHNOTEQUALERR:HASH值不相等" },
            { "0a00001b", "SAR_KEYNOTFOUNTERR:密钥未发现" },
            { "0a00001c", "SAR_CERTNOTFOUNTERR:证书未发现" },
            { "0a00001d", "SAR_NOTEXPORTERR:对象未导出" },
            { "0a00001e", "SAR_DECRYPTPADERR:解密时做补丁错误" },
            { "0a00001f", "SAR_MACLENERR:MAC长度错误" },
            { "0a000020", "SAR_BUFFER_TOO_SMALL:缓冲区不足" },
            { "0a000021", "SAR_KEYINFOTYPEERR:密钥类型错误" },
            { "0a000022", "SAR_NOT_EVENTERR:无事件错误" },
            { "0a000023", "SAR_DEVICE_REMOVED:设备已移除" },
            { "0a000024", "SAR_PIN_INCORRECT:PIN不正确" },
            { "0a000025", "SAR_PIN_LOCKED:PIN被锁死" },
            { "0a000026", "SAR_PIN_INVALID:PIN无效" },
            { "0a000027", "SAR_PIN_LEN_RANGE:PIN长度错误" },
            { "0a000028", "SAR_USER_ALREADY_LOGGED_IN:用户已经登录" },
            { "0a000029", "SAR_USER_PIN_NOT_INITIALIZED:没有初始化用户口令" },
            { "0a00002a", "SAR_USER_TYPE_INVALID:PIN类型错误" },
            { "0a00002b", "SAR_APPLICATION_NAME_INVALID:应用名称无效" },
            { "0a00002c", "SAR_APPLICATION_EXISTS:应用已经存在" },
            { "0a00002d", "SAR_USER_NOT_LOGGED_IN:用户没有登录" },
            { "0a00002e", "SAR_APPLICATION_NOT_EXISTS:应用不存在" },
            { "0a00002f", "SAR_FILE_ALREADY_EXIST:文件已经存在" },
            { "0a000030", "SAR_NO_ROOM:空间不足" },
            { "0a000031", "SAR_FILE_NOT_EXIST:文件不存在" },
            { "0a000032", "SAR_REACH_MAX_CONTAINER_COUNT:已达到最大可管理容器数" },
        };

        /// <summary>
        /// "0a000024" gives "SAR_PIN_INCORRECT:PIN不正确"; a code that GM/T 0016 does not name
        /// comes back as it is.
        /// </summary>
        public static string ToSKFMessage(this string code)
        {
            // Calling this on a null string throws NullReferenceException from ToLowerInvariant,
            // since an extension method runs even on a null receiver.
            string message;
            // "0A000024" and "0a000024" both find the same entry. Text in any other shape, such as
            // "0x0a000024" or "a000024" without the leading zero, misses the table and is returned
            // as it was given.
            return Messages.TryGetValue(code.ToLowerInvariant(), out message) ? message : code;
        }
    }
}
