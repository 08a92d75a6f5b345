namespace Sensor_Service_Software.Model
{
    /// <summary>
    /// Plain data holder for one named value: two float offsets, each paired with a ushort register
    /// number (0 to 65535), with no validation or change notification of its own.
    /// </summary>
    public class ValueOffsetModel
    {
        public string Name { get; set; }
        public float FactoryOffset { get; set; }
        public float UserOffset { get; set; }
        public ushort UserOffsetRegister { get; set; }
        public ushort FactoryOffsetRegister { get; set; }
    }

    /// <summary>
    /// Wraps a ValueOffsetModel held in the base class's Data, forwarding each property to it and
    /// raising a change notification after each write.
    /// </summary>
    public class ValueOffsetDataViewModel: MvvM_Helpers.ViewModel.DataViewModel<ValueOffsetModel>
    {
        public string Name
        {
            get { return Data.Name; }
            set
            {
                Data.Name = value;
                // The string must match the property name exactly, or bound views miss the update;
                // it is raised even when the value is unchanged.
                RaisePropertyChanged("Name");
            }
        }
        public float FactoryOffset
        {
            get { return Data.FactoryOffset; }
            set
            {
                Data.FactoryOffset = value;
                RaisePropertyChanged("FactoryOffset");
            }
        }
        public float UserOffset
        {
            get { return Data.UserOffset; }
            set
            {
                Data.UserOffset = value;
                RaisePropertyChanged("UserOffset");
            }
        }
        public ushort UserOffsetRegister
        {
            get { return Data.UserOffsetRegister; }
            set
            {
                Data.UserOffsetRegister = value;
                RaisePropertyChanged("UserOffsetRegister");
            }
        }
        /// <summary>
        /// Reads and writes go straight to Data, so this view model and the wrapped model never
        /// hold different values.
        /// </summary>
        public ushort FactoryOffsetRegister
        {
            get { return Data.FactoryOffsetRegister; }
            set
            {
                Data.FactoryOffsetRegister = value;
                RaisePropertyChanged("FactoryOffsetRegister");
            }
        }
    }
}
