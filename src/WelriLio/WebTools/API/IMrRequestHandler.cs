namespace WelriLio.WebTools.API
{
    /// <summary>
    /// Interface for all request handlers
    /// </summary>
    public interface IMrRequestHandler
    {
        string UrlPattern { get; }
        void Handle();
        void Handle(string ActionName);
        string Name { get; }
    }
}
