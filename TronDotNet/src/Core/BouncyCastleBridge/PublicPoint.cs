using Org.BouncyCastle.Asn1.X9;
using static TronDotNet.Core.BouncyCastleBridge.Secp256k1DomainParameters;
using static TronDotNet.Core.BouncyCastleBridge.EcPointCombiner;
using static TronDotNet.Core.Encoding.ByteUtils;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal class PublicPoint
    {
        internal Org.BouncyCastle.Math.EC.ECPoint Point;

        internal PublicPoint(Org.BouncyCastle.Math.EC.ECPoint p) => this.Point = p;

        /// <summary>
        /// ECDSA public key recovery. Bit 0 of recId picks an odd or even y for R, and recId / 2
        /// adds that many N to r for R's x. Null when x reaches the field size or R·N is not
        /// infinity. The result is r⁻¹(sR − eG), with msg read as unsigned e.
        /// </summary>
        internal static PublicPoint RecoverFromSignature(byte[] msg, BigNumber sign_r, BigNumber sign_s, byte recId) { var domain = new Secp256k1DomainParameters(); var n = domain.N; var x = sign_r.Number.Add(BigNumber.ValueOf(recId / 2).Multiply(n)); if (x.CompareTo(domain.Curve.Field.Characteristic) >= 0) return null; var encoded = X9IntegerConverter.IntegerToBytes(x, 1 + X9IntegerConverter.GetByteLength(domain.Curve)); var yOdd = (recId & 1) == 1; encoded[0] = (byte)(yOdd ? 3 : 2); var r = domain.Curve.DecodePoint(encoded); if (!r.Multiply(n).IsInfinity) return null; var e = BigNumber.Zero.Subtract(new BigNumber(msg).Number).Mod(n); var rInverse = sign_r.Number.ModInverse(n); return new PublicPoint(ComputeNormalizedSum(domain.G, rInverse.Multiply(e).Mod(n), r, rInverse.Multiply(sign_s.Number).Mod(n))); }
    }
}
