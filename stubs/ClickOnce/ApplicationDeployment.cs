// Stand-in for ClickOnce (System.Deployment.Application), which Mono ships empty: the program is
// never a ClickOnce install here, so IsNetworkDeployed is false and CurrentDeployment throws, as
// outside such an install. Compiled into ImportaXML.exe when not building on Windows.
using System;

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment() { }

        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("La aplicación no fue instalada con ClickOnce.");

        public Version CurrentVersion => null;
    }
}
