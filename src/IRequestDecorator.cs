using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Adds settings (e.g. certificate checks) to a request before it is sent.
/// </summary>
public interface IRequestDecorator
{
	void Decorate(HTTPRequest request, Dictionary<string, object> parameters);
}
