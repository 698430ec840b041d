// Stand-in for BestHTTP's request credentials (the SDK is not rebuilt here): what src/ sets on a request.
namespace BestHTTP.Authentication
{
	public enum AuthenticationTypes { Basic }

	public sealed class Credentials
	{
		public AuthenticationTypes Type { get; private set; }
		public string UserName { get; private set; }
		public string Password { get; private set; }

		public Credentials(AuthenticationTypes type, string userName, string password)
		{
			Type = type;
			UserName = userName;
			Password = password;
		}
	}
}
