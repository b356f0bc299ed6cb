// Stand-in for JWT 1.x's static JWT.JsonWebToken.Encode (not served), handed on to JWT 3.0.1's JwtEncoder.
using JWT.Algorithms;
using JWT.Serializers;

namespace JWT
{
    /// <summary>JWT 1.x static encoder.</summary>
    public static class JsonWebToken
    {
        public static string Encode(object payload, string key, JwtHashAlgorithm algorithm)
        {
            var encoder = new JwtEncoder(new HMACSHAAlgorithmFactory().Create(algorithm), new JsonNetSerializer(), new JwtBase64UrlEncoder());
            return encoder.Encode(payload, key);
        }
    }
}
