/*
 * Contract for a handler that takes any Exception and deals with it.
 */
using System;

namespace BRIMEBEX.ExceptionHandling
{
    public interface IExceptionHandler
    {
        void HandleException(Exception exceptionToHandle);
    }
}
