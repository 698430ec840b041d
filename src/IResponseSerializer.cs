using BestHTTP;

/// <summary>
/// Turns a response into an object, or null when it cannot.
/// </summary>
public interface IResponseSerializer
{
	object Serialize(HTTPResponse response);
}
