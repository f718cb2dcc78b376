// Stand-in for the static JWT.JsonWebToken of the JWT 1.x/2.x package, the two calls LoginPageModel makes;
// the work is done by the served JWT package's decoder.
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        private static readonly IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();

        /// <summary>Returns the JSON payload of the token; the signature is checked with the key only when verify is true.</summary>
        public static string Decode(string token, byte[] key, bool verify = true)
        {
            var decoder = verify
                ? new JwtDecoder(new JsonNetSerializer(), new JwtValidator(new JsonNetSerializer(), new UtcDateTimeProvider()), urlEncoder, new Algorithms.HMACSHAAlgorithmFactory())
                : new JwtDecoder(new JsonNetSerializer(), urlEncoder);
            return decoder.Decode(token, key, verify);
        }

        public static byte[] Base64UrlDecode(string input)
        {
            return urlEncoder.Decode(input);
        }
    }
}
