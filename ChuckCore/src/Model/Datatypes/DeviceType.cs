/*
 * Mutable holder for a DeviceTypes value. It defaults to UNDEFINED and prints as the enum member
 * name.
 */
namespace ChuckCore.Model.Datatypes
{
    public class DeviceType
    {
        private DeviceTypes _deviceType;

        public DeviceType()
        {
            Device = DeviceTypes.UNDEFINED;
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="type"></param>
        public DeviceType(DeviceTypes type)
        {
            Device = type;
        }

        public static readonly DeviceTypes[] AllDeviceTypes = new DeviceTypes[1];

        public DeviceTypes Device
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Prints the member name, for example UNDEFINED for an instance built with the
        /// parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return Device.ToString();
        }
    }
}
