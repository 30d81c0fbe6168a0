/*
 * Creates and checks SM2 signatures over a value the caller has already hashed, and uses that
 * value directly as e instead of hashing a user ID and message first. Init picks the key and the
 * random source, BlockUpdate stores the hash in msg, and GenerateSignature or
 * VerifySignature then reads msg. Calls must come in that order, and msg keeps its value until the
 * next BlockUpdate. Signatures are (r, s) pairs encoded through the IDsaEncoding given at
 * construction, which is DER by default.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Math.EC.Multiplier;
using Org.BouncyCastle.Math.EC.Custom.GM;
using Org.BouncyCastle.Security;

namespace Org.BouncyCastle.Crypto.Signers
{
    //
    // gmt-0003.pdf
    // SM2 P256V1
    // 消息e直接取自传入的数据（已是摘要值），不再计算SM3-Z
    // 验证：
    // 1. 将signature解码为(r,s)，解码失败则验证不通过
    // 2. 验证r,s都属于[1,$n-1]，否则验证不通过
    //   * $n 表示G点的阶
    // 3. 计算$t=r+s \mod n$
    //   如果$t=0$，验证不通过
    // 4. 计算$P(x,y)=[s]G+[t]PubKey$，其中$G$为基点，$PubKey$为公钥点
    // 5. 计算$R = (e + P.x) \mod n$，如果$R$等于$r$，验证通过，否则不通过
    //
    public class SM2SignerNotWithDigest
        : ISigner
    {
        private readonly IDsaEncoding encoding;

        private ECDomainParameters ecParams;
        private ECPoint pubPoint;
        private ECKeyParameters ecKey;
        public SM2SignerNotWithDigest()
            : this(StandardDsaEncoding.Instance)
        {
        }

        readonly IDsaKCalculator kCalculator = new RandomDsaKCalculator();
        byte[] msg = new byte[32];

        public SM2SignerNotWithDigest(IDsaEncoding encoding)
        {
            this.encoding = encoding;
        }

        public virtual string AlgorithmName
        {
            get { return "SM2Sign"; }
        }

        /// <summary>
        /// The ID inside ParametersWithID is dropped because e is used as given. For signing, a
        /// private key is required, or the cast below throws, and k is drawn from the caller's
        /// random source when ParametersWithRandom is given, else from a new SecureRandom. For
        /// verifying, the public key's Q is used.
        /// </summary>
        public virtual void Init(bool forSigning, ICipherParameters parameters)
        {
            ICipherParameters baseParam; //包含用户密钥的参数对象
                                         //获取基础参数对象
            if (parameters is ParametersWithID)
            {
               baseParam=((ParametersWithID)parameters).Parameters;
            }
            else
            {
                baseParam=parameters;
            }
            if (forSigning)
            {
                if (baseParam is ParametersWithRandom)
                {
                    //使用自定义随机数
                    ParametersWithRandom rParam = (ParametersWithRandom)baseParam;
                    ecKey = (ECKeyParameters)rParam.Parameters;
                    ecParams = ecKey.Parameters;
                    kCalculator.Init(ecParams.N, rParam.Random);
                }
                else//使用系统随机数
                {
                    //私钥
                    ecKey = (ECKeyParameters)baseParam;
                    ecParams = ecKey.Parameters;

                    kCalculator.Init(ecParams.N, new SecureRandom());
                }

                //生成公钥点
                pubPoint = CreateBasePointMultiplier().Multiply(ecParams.G,
                    ((ECPrivateKeyParameters)ecKey).D).Normalize();

            }
            else
            {
                //公钥
                ecKey = (ECKeyParameters) baseParam;
                ecParams = ecKey.Parameters;
                pubPoint = ((ECPublicKeyParameters) ecKey).Q;
                
            }
        }
        public virtual void Update(byte b)
        {

        }

        /// <summary>
        /// Copies the len bytes of buf that start at off into msg, replacing the earlier hash.
        /// </summary>
        public virtual void BlockUpdate(byte[] buf, int off, int len)
        {
            msg = new byte[len];
            Array.Copy(buf, off, msg, 0, len);
        }

        /// <summary>
        /// Any exception from decoding or checking is caught and turned into false, so a bad
        /// signature is reported only through the return value.
        /// </summary>
        public virtual bool VerifySignature(byte[] signature)
        {
            try
            {
                BigInteger[] rs = encoding.Decode(ecParams.N, signature);

                return VerifySignature(rs[0], rs[1]);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public virtual void Reset()
        {
        }

        public virtual byte[] GenerateSignature()
        {
            byte[] e = msg;
            BigInteger n = ecParams.N;
            BigInteger eBI = CalculateE(n, e);
            BigInteger d = ((ECPrivateKeyParameters)ecKey).D;
            
            BigInteger r, s;

            ECMultiplier basePointMultiplier = CreateBasePointMultiplier();

            // Retries with a new k until r is nonzero, r + k is not n, and s is nonzero. For
            // example, with toy numbers n = 11, d = 3, k = 5 and r = 4: (1 + d)^-1 = 4^-1 = 3 mod
            // 11, k - r*d = -7, which Mod turns into 4, and s = 3 * 4 mod 11 = 1.
            do // Generate s
            {
                BigInteger k;
                do // Generate r
                {
                    k = kCalculator.NextK();

                    ECPoint p = basePointMultiplier.Multiply(ecParams.G, k).Normalize();

                    // r = (e + x_1) mod n
                    // check(r != 0 && (r + k) != n)
                    r = eBI.Add(p.AffineXCoord.ToBigInteger()).Mod(n);
                }
                while (r.SignValue == 0 || r.Add(k).Equals(n));

                // s = ((1 + d)^-1 * (k - r * d)) mod n
                BigInteger dPlus1ModN = d.Add(BigInteger.One).ModInverse(n);

                s = k.Subtract(r.Multiply(d)).Mod(n);
                s = dPlus1ModN.Multiply(s).Mod(n);
            }
            while (s.SignValue == 0);

            // Encoding errors are rethrown as CryptoException with the original exception kept as
            // the inner exception.
            try
            {
                return encoding.Encode(ecParams.N, r, s);
            }
            catch (Exception ex)
            {
                throw new CryptoException("unable to encode signature: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Both r and s must lie in [1, n-1], and t = r + s mod n must be nonzero. Continuing the
        /// toy example, t = 5 and s*G + t*Q = G + 5*(3G) = 16G, which is 5G = k*G because G has
        /// order 11, so (e + x) mod n gives back r.
        /// </summary>
        private bool VerifySignature(BigInteger r, BigInteger s)
        {
            BigInteger n = ecParams.N;

            // check(1 <= r <= n-1)
            if (r.CompareTo(BigInteger.One) < 0 || r.CompareTo(n) >= 0)
                return false;
            if (s.CompareTo(BigInteger.One) < 0 || s.CompareTo(n) >= 0)
                return false;

            byte[] e = msg;
            BigInteger c = CalculateE(n, e);

            BigInteger t = r.Add(s).Mod(n);
            if (t.SignValue == 0)
                return false;

            
            ECPoint q = ((ECPublicKeyParameters) ecKey).Q;
            ECPoint x1y1 = ECAlgorithms.SumOfTwoMultiplies(ecParams.G, s, q, t).Normalize();

            // The point at infinity has no affine x-coordinate, so it is rejected before the
            // comparison.
            if (x1y1.IsInfinity)
                return false;

            return r.Equals(c.Add(x1y1.AffineXCoord.ToBigInteger()).Mod(n));
        }
 
        private void AddUserID(IDigest digest, byte[] userID)
        {
            int len = userID.Length * 8;
            digest.Update((byte)(len >> 8));
            digest.Update((byte)len);
            digest.BlockUpdate(userID, 0, userID.Length);
        }

        private void AddFieldElement(IDigest digest, ECFieldElement v)
        {
            byte[] p = v.GetEncoded();
            digest.BlockUpdate(p, 0, p.Length);
        }

        /// <summary>
        /// Reads the message bytes as an unsigned big-endian integer. The value is not reduced
        /// here, but every sum that uses it is taken mod n.
        /// </summary>
        protected virtual BigInteger CalculateE(BigInteger n, byte[] message)
        {
            return new BigInteger(1, message);
        }

        protected virtual ECMultiplier CreateBasePointMultiplier()
        {
            return new FixedPointCombMultiplier();
        }
    }
}
