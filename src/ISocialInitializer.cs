/// <summary>
/// Sets up the social (game services) sign-in for App.
/// </summary>
public interface ISocialInitializer
{
}
