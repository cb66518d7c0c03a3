/*
 * Defines a serializable exception that adds no state of its own; every constructor hands its
 * message, inner exception or serialized data straight to Exception.
 */
using System;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    [Serializable]
    public class CsvImportExceptionWrapper : Exception
    {
        public CsvImportExceptionWrapper()
        {
        }

        public CsvImportExceptionWrapper(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected CsvImportExceptionWrapper(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keeps the caught exception as InnerException so its details and stack trace survive
        /// wrapping.
        /// </summary>
        public CsvImportExceptionWrapper(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
