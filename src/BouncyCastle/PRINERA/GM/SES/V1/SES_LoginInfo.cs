/*
 * A plain holder for two login strings, with no encoding or decoding of its own.
 */
namespace BouncyCastle.PRINERA.GM.SES.V1
{
    /// <summary>
    /// 登录信息
    /// </summary>
    public class SES_LoginInfo
    {
        public string LoginUser { get; set; }
        public string TrueName { get; set; }
        public SES_LoginInfo() {
        }
    }
}
