/*
 * SM2 algorithm identifiers of GM/T 0006 that the key calls take.
 */
namespace BouncyCastle.PRINERA.Sign.UKey
{
    public enum ECCEnum : uint
    {
        /// <summary>
        /// SM2椭圆曲线签名算法
        /// </summary>
        SGD_SM2_1 = 0x00020100
    }
}
