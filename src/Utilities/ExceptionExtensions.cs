using System;

namespace SelviTix.Modeler.Utilities
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message shown to the user for the exception; see Utils.GetExceptionMessage.
        /// </summary>
        public static string GetExceptionMessage(this Exception ex)
        {
            return SelviTix.Modeler.Core.Utils.GetExceptionMessage(ex);
        }
    }
}
