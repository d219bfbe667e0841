/*
 * Turns each logger call into at most two written lines, so a command-line run shows what the core
 * would otherwise send to a log window. The overloads that take a metadata item drop it and pass
 * only the text on, and an error's exception detail goes to standard error apart from its message.
 * Every progress and clearing call is accepted and does nothing.
 */
using System;
using SelviTix.Modeler.Core;
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler
{
    /// <summary>
    /// Writes the log to the console: debug lines to standard error, everything else to standard
    /// output with its level in front. Progress is not shown.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void AddCategoryHeader(string message) => Console.WriteLine("== " + message + " ==");
        public void AddDebug(string message) => Console.Error.WriteLine("debug: " + message);
        public void AddMessage(string message) => Console.WriteLine(message);
        /// <summary>
        /// The metadata item is ignored here and in the other generic overloads, so these lines
        /// read the same as those without one.
        /// </summary>
        public void AddMessage<T>(string message, MetadataRep<T> metarep) => AddMessage(message);
        public void AddWarning(string warning) => Console.WriteLine("warning: " + warning);
        public void AddWarning<T>(string warning, MetadataRep<T> metarep) => AddWarning(warning);
        public void AddInstruction(string instruction) => Console.WriteLine("instruction: " + instruction);
        public void AddInstruction<T>(string instruction, MetadataRep<T> metarep) => AddInstruction(instruction);

        public void AddError(string error, Exception ex = null)
        {
            Console.WriteLine("error: " + error);
            // The whole exception, stack trace included, goes to standard error, so standard
            // output holds only the one-line message.
            if (ex != null) Console.Error.WriteLine("debug: " + ex);
        }

        public void AddError<T>(string error, MetadataRep<T> metarep, Exception ex = null) => AddError(error, ex);
        /// <summary>
        /// These empty members keep the interface satisfied; a processor may call them at any time.
        /// </summary>
        public void SetMaximum(int value) { }
        public void SetValue(int value) { }
        public void ClearLog() { }
        public void SetValueToMax() { }
    }
}
