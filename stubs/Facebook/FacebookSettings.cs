// Stand-in for the Facebook SDK's settings asset (Facebook.Unity.Settings): the app id the project is set up with.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        /// <summary>"0" is the SDK's value for a project without an app id.</summary>
        public static string AppId { get; set; } = "0";
    }
}
