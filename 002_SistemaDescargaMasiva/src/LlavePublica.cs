/*
 * Embeds one RSA public key as a constant string in the RSAKeyValue XML format, ready for an RSA
 * provider to import.
 */
namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Clave pública RSA para verificar códigos de activación.
    /// </summary>
    internal static class LlavePublica
    {
        /// <summary>
        /// Only Modulus and Exponent are present, so the key can check signatures but never produce
        /// them.
        /// </summary>
        internal const string Xml = "<RSAKeyValue><Modulus>wkWVYLvJzQdKQd6k4TxGhwQtzyazssUMkAvIk+3ao54It7LgSb5jFYn78rOANM6DRbV2Cffd2IJNiJcUGapzqhsh0wrLpOifFNeKyfZ4uZEMB2/zUUI/RzmMf6ztt6QzmtouK1N1yayOi20w8k0AmD++73Z7eC9IxCbVQbnhoxn3WqGbmeVnsOOOYQ7h9wNsvVCGkkRBWdKd4tmjYIu5jnDNw3TfsQvqeWgxfaNWLF++eDCtbPLf1ghEcg0p5Vuz8Qnb92EfPIigpGUjYGPR0DQk80JA2GbetLiJRq3gjCVhI+oLGMwUdB20fQ7pc55Knzb26nYufqJ3eJxbKa8wcMNJomGA0LegNLrVxwtKAazUHXX4Rd572kCmA7mzFnsTRfLPCrupRtBXpRPrfGkRqbV0V4k5ONgCtX2KNVB1BD15Ug+qzxT06QRzKsgosXd6wjlfhZeT30oBHyqbwuwsZa0DfZIqWaE9axTIpwM2SDuVBoJNli12WzPyggODK1ax</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
