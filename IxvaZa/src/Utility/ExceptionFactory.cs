namespace IxvaZa.Utility
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Builds argument exceptions whose messages carry more detail than the bare framework
    /// versions.
    /// </summary>
    internal static class ExceptionFactory
    {
        #region 

        /// <summary>
        /// Creates an ArgumentNullException that contains the following additional detail: 
        /// the name of the offending item in the array expression.
        /// </summary>
        /// <param name="index">The index of the null item.</param>
        /// <param name="arrayName">The name of the null item in the array.</param>
        public static ArgumentNullException CreateArgumentItemNullException(int index, string arrayName)
        {
            // This overload takes a parameter name, so the text "name[index]" takes the place of
            // the parameter name; for example arrayName "items" and index 3 give "items[3]".
            return new ArgumentNullException(string.Format(
                "{0}[{1}]",
                arrayName,
                index));
        }

        /// <summary>
        /// Creates an ArgumentOutOfRangeException that contains the following additional detail: the actual value of argument and
        /// a specified error message explaining why the value is out of range.
        /// </summary>
        /// <param name="name">The name of the parameter that causes this exception.</param>
        /// <param name="value">The value of the argument that causes this exception. </param>
        /// <param name="message">The message that describes the error.</param>
        public static ArgumentOutOfRangeException CreateArgumentOutOfRangeException(string name, object value, string message)
        {
            // The value is formatted into the text, so a null value shows as empty quotes; for
            // example "must be positive (actual value is '-2')".
            return new ArgumentOutOfRangeException(name, string.Format(
                "{0} (actual value is '{1}')",
                message,
                value));
        }

        #endregion
    }
}
