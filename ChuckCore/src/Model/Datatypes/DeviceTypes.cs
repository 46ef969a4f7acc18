using System;

namespace ChuckCore.Model.Datatypes
{
    /// <summary>
    /// Enum of device types.
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// Undefined
        /// </summary>
        UNDEFINED
    }
}
