/*
 * Holds the text shown in an about view as seven string properties, each stored in its own private
 * field. None of the setters raise change notifications, so a bound view only sees values that are
 * already set when it reads them. There is no validation, so any property may be null or empty.
 */
namespace Sensor_Service_Software.Model
{
    /// <summary>
    /// Has no constructor, so all seven properties start as null until a caller assigns them.
    /// </summary>
    public class AboutViewDataModel
    {
        private string _Name;        
        private string _Developer;
        private string _Version;        
        private string _Company;
        private string _Copyright;
        private string _Title;
        private string _LogoLocation;


        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Developer
        {
            get { return _Developer; }
            set { _Developer = value; }
        }

        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        public string Copyright
        {
            get { return _Copyright; }
            set { _Copyright = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string LogoLocation
        {
            get { return _LogoLocation; }
            set { _LogoLocation = value; }
        }
    }
}
