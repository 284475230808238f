/*
 * Hands a decoded JSON answer (see BestHTTP.JSON.Json.Decode) to whoever sent the request.
 */
namespace Http
{
    public delegate void OnRequestFinishedCallback(object responseBody);
}
