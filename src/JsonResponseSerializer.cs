/*
 * Parses an HTTP response body as JSON, returning null when the response is missing, the body is
 * empty, or Content-Type lacks application/json.
 */
using BestHTTP;

public class JsonResponseSerializer : IResponseSerializer
{
	public object Serialize(HTTPResponse response)
	{
		if (response == null)
		{
			return null;
		}
		string dataAsText = response.DataAsText;
		if (string.IsNullOrEmpty(dataAsText) || !(response.GetFirstHeaderValue("Content-Type") ?? string.Empty).Contains("application/json"))
		{
			return null;
		}
		return JsonHelper.ObjectFromJson(dataAsText);
	}
}
