using System;

namespace AzureServicesForUnity.Shared
{
    /// <summary>
    /// A non generic, callback response for an operation.
    /// </summary>  
    public class CallbackResponse
    {
        /// <summary>
        /// The base class holds status and exception; the generic version adds the result.
        /// </summary>
        public CallbackResponse()
        {
        }

        /// <summary>
        /// Status of the task.
        /// </summary>
        public CallBackResult Status { get; set; }

        /// <summary>
        /// If there was an <see cref="Exception" />, this will be set to the correct value.
        /// </summary>
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// A generic callback response for an operation.
    /// </summary>
    /// <typeparam name="V">The generic type of the Result.</typeparam>
    public class CallbackResponse<V> : CallbackResponse
    {
        /// <summary>
        /// Stays null unless the code filling the response sets it.
        /// </summary>
        public string downloadHeader = null;

        public CallbackResponse()
        {
        }

        /// <summary>
        /// The result of the query.
        /// </summary>
        public V Result { get; set; }

    }
}
