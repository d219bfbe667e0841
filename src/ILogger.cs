/*
 * Logging and progress contract. It takes category headers, debug output, messages, warnings and
 * instructions, each of the last three optionally tied to a metadata representation, plus errors
 * with an optional exception. Progress is driven through SetMaximum, SetValue and SetValueToMax,
 * and ClearLog empties the log.
 */
using System;
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core
{
    public interface ILogger
    {
        void AddCategoryHeader(string message);
        void AddDebug(string message);
        void AddMessage(string message);
        void AddMessage<T>(string message, MetadataRep<T> metarep);
        void AddWarning(string warning);
        void AddWarning<T>(string warning, MetadataRep<T> metarep);
        void AddInstruction(string instruction);
        void AddInstruction<T>(string instruction, MetadataRep<T> metarep);
        void AddError(string error, Exception ex = null);
        void AddError<T>(string error, MetadataRep<T> metarep, Exception ex = null);
        void SetMaximum(int value);
        void SetValue(int value);
        void ClearLog();
        void SetValueToMax();
    }
}
