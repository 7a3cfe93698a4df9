/// <summary>
/// One shared instance of T, made on first use. Safe to reach from worker threads.
/// </summary>
public class SingletonPattern<T> where T : class, new()
{
    private static readonly System.Lazy<T> instance = new System.Lazy<T>(() => new T());

    public static T Instance
    {
        get { return instance.Value; }
    }
}
