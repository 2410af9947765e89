/*
 * Reports the running version: the ClickOnce deployment version when the application was
 * network-deployed, otherwise the product version of the executable.
 */
using System.Deployment.Application;
using System.Windows.Forms;

namespace SoundAgent.Logic
{
    public static class AppDeploymentHelper
    {
        public static string GetAppVersion
        {
            get
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                else
                {
                    return Application.ProductVersion;
                }
            }
        }
    }
}
