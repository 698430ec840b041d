// Stand-in for the publisher SDK's lazy singleton holder SingleData<T> (the channel SDK is not rebuilt).
public static class SingleData<T> where T : class, new()
{
    private static T instance;

    public static T Instance => instance ?? (instance = new T());
}
