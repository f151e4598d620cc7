/*
 * Computes a·P + b·Q with one combined BouncyCastle multiplication, then normalizes the resulting
 * point to affine coordinates.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
namespace TronDotNet.Core.BouncyCastleBridge
{
    internal class EcPointCombiner : Org.BouncyCastle.Asn1.X9.X9IntegerConverter
    {
        internal static ECPoint ComputeNormalizedSum(ECPoint P, BigInteger a, ECPoint Q, BigInteger b) => ECAlgorithms.SumOfTwoMultiplies(P, a, Q, b).Normalize();
    }
}
