using DevExpress.Mvvm;
using Sensor_Service_Software.Model;
using Sensor_Service_Software.Sensor;
using System.Reflection;
using System.Windows;

namespace Sensor_Service_Software.ViewModel
{
    public class AboutVM
    {
        public AboutViewDataModel AboutData { get; set; } = new AboutViewDataModel();

        public AboutVM(Branding branding, Assembly assembly)
        {
            AboutData.Title = "About " + branding.AppHeader;
            AboutData.Name = branding.AppHeader;
            AboutData.Developer = branding.Developer;
            AboutData.Version = "Version " + assembly.GetName().Version.ToString();
            AboutData.Company = branding.Company;
            AboutData.Copyright = getCopyright(assembly);
            // A relative path to the logo in the folder named after the brand.
            AboutData.LogoLocation = "/Branding/" + branding.Name + "/AboutLogo.jpg";
        }

        private string getCopyright(Assembly assembly)
        {
            object[] customAttributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), inherit: false);
            if (customAttributes.Length == 0)
                return "";

            return ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
        }
    }
}
