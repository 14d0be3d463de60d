namespace Obrotec.Device.Model.Exceptions
{
    using System;

    /// <summary>
    /// Exception for the <see cref="ExclusiveLock" /> class.
    /// </summary>
    public class ExclusiveLockException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="ExclusiveLockException" /> class.</summary>
        /// <param name="message">The message that describes the error.</param>
        public ExclusiveLockException(string message) : base(message)
        {
        }
    }
}
