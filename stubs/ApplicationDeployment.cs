// Stand-in for System.Deployment.Application: Mono's System.Deployment.dll holds no types. There is no
// ClickOnce deployment here, so the program never counts as network deployed.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment => throw new InvalidOperationException("The application is not network deployed.");

        public Version CurrentVersion { get; }
    }
}
