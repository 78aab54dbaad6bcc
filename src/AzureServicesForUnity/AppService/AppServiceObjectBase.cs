using System;

namespace AzureServicesForUnity.AppService
{
    /// <summary>
    /// Abstract base class to define properties needed for the Users Table.
    /// </summary>
    [System.Serializable]
    public abstract class AppServiceObjectBase
    {
        /// <summary>
        /// The id of the object in the table
        /// </summary>
        public string id;
    }
}
