using IxviVex.Services;

namespace IxviVex
{
    /// <summary>
    /// Header values of the Act! Web API calls (UpdateContactAsync).
    /// </summary>
    internal static class Defines
    {
        public const string contentTypeApplicationJson = Constants.CONTENTTYPEJSON;
        public const string authenticationSchemeBearer = "Bearer";
    }
}
