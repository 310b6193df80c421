/*
 * Contract for an action: its parameters, view URL and whether it posts.
 */
namespace WelriLio.WebTools.Contracts.ModernWeb
{
    public interface IActionContract
    {
        ParametersDefinitions DefinedParams { get; set; }

        string viewURL { get;  }

        bool UsePostMethod { get; }
    }
}
