namespace CsControlsLib.Data
{
    /// <summary>
    /// State of the connection to the sensor, shown by ConnectButton and EthernetSettings.
    /// Disconnected is the default value.
    /// </summary>
    public enum eConnectionStatus
    {
        /// <summary>
        /// No connection; the connect button offers to connect.
        /// </summary>
        Disconnected,
        /// <summary>
        /// A connection is being opened; the connect button waits.
        /// </summary>
        Connecting,
        /// <summary>
        /// Connected to the sensor; the connect button offers to disconnect.
        /// </summary>
        Connected
    }
}
