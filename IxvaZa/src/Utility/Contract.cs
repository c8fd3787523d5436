using System;

namespace IxvaZa.Utility
{
    public static class Contract
    {
        /// <summary>
        /// Throws ArgumentException with the message, naming the parameter, when the condition is
        /// false.
        /// </summary>
        public static void Requires(bool condition, string parameterName, string message)
        {
            if (!condition)
                throw new ArgumentException(message, parameterName);
        }
    }
}
