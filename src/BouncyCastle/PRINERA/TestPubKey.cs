/*
 * Loads a stored seal signature from a fixed local path and takes the SM2 public key from the
 * signer's certificate. It then rebuilds the curve as a generic FpCurve from that key's field
 * prime, coefficients, order and cofactor. A base point is set from fixed hex coordinates, and the
 * resulting domain parameters are used to generate a key pair with a fresh SecureRandom.
 */
using BouncyCastle.PRINERA.GM.SES.V1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using System;
using System.IO;

namespace BouncyCastle.PRINERA
{
    public class TestPubKey
    {
        public void Test()
        {
            var path1 = $"C:\\222221111_20201112114538_sign\\Doc_0\\Signs\\Sign_0\\SignedValue.dat";
            byte[] base64text = File.ReadAllBytes(path1);
            var ss = SES_Signature.GetInstance(base64text);
            byte[] certData = ss.ToSign.Cert.GetOctets();
            var ss2 = new X509CertificateParser().ReadCertificate(certData);
            ECPublicKeyParameters pubParams = ss2.GetPublicKey() as ECPublicKeyParameters;
            var curve = pubParams.Parameters.Curve;
            // The field's characteristic is the curve's prime q, which SM2P256V1Curve keeps
            // internal in the package.
            var q = curve.Field.Characteristic;
            var q_hex = Hex.ToHexString(q.ToByteArray());
            var a = curve.A.ToBigInteger();
            var a_hex = Hex.ToHexString(a.ToByteArray());
            var b = curve.B.ToBigInteger();
            var b_hex = Hex.ToHexString(b.ToByteArray());
            var bn_hex = Hex.ToHexString(curve.Order.ToByteArray());
            var e=curve.Cofactor;
            var x = new BigInteger("421DEBD61B62EAB6746434EBC3CC315E32220B3BADD50BDC4C4E6C147FEDD43D", 16);
            var y = new BigInteger("0680512BCBB42C07D47349D2153B70C4E5D7FDFCBFA36EA1A85841B9E46E09A2", 16);
            // Takes every parameter from the certificate's curve, so the rebuilt curve has the
            // same values but uses the generic Fp implementation instead of the custom SM2 one.
            Org.BouncyCastle.Math.EC.ECCurve curve1 = new Org.BouncyCastle.Math.EC.FpCurve(q, a,b, curve.Order, e);
            Org.BouncyCastle.Math.EC.ECPoint g = curve1.CreatePoint(x,y);
            var dpArams = new Org.BouncyCastle.Crypto.Parameters.ECDomainParameters(curve1, g, curve.Order,e);

            // 密钥对生成器对象
            ECKeyPairGenerator ekpg = new ECKeyPairGenerator();
            // 将椭圆曲线的域参数类型转换为密钥生成参数类型，封装随机数
            ekpg.Init(new ECKeyGenerationParameters(dpArams, new SecureRandom()));
            // 生成密钥对（公钥+私钥）
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair acp = ekpg.GenerateKeyPair();
        }

    }
}
