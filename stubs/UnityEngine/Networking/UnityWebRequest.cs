// Stand-in for UnityEngine.Networking.UnityWebRequest (the engine is not rebuilt here): a GET handed to HttpClient
// through StandIns.HostMap, finishing its AsyncOperation on the frame loop (Runner.Post).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using StandIns;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest
	{
		readonly string _url;
		long _responseCode;

		public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => _responseCode >= 400;

		UnityWebRequest(string url)
		{
			_url = url;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var operation = new UnityWebRequestAsyncOperation();
			Task.Run(async () =>
			{
				try
				{
					// Each request is cut off after 60 seconds here, whereas Unity's timeout
					// defaults to 0, which means no limit.
					using (var client = new HttpClient(HostMap.CreateHandler()) { Timeout = TimeSpan.FromSeconds(60) })
					using (var reply = await client.GetAsync(_url))
					{
						var text = await reply.Content.ReadAsStringAsync();
						var code = (long)reply.StatusCode;
						var status = "HTTP/1.1 " + code + " " + reply.ReasonPhrase;
						Runner.Post(() =>
						{
							_responseCode = code;
							downloadHandler.text = text;
							if (isHttpError)
								error = status;
							operation.Finish();
						});
					}
				}
				catch (Exception e)
				{
					var message = e.GetBaseException().Message;
					Runner.Post(() =>
					{
						isNetworkError = true;
						error = message;
						operation.Finish();
					});
				}
			});
			return operation;
		}
	}
}
