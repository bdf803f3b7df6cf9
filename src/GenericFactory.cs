/*
 * Creates an object of a type given by its full name, optionally assembly-qualified.
 */
using System;

namespace BRIMEBEX
{
    public static class GenericFactory
    {
        /// <summary>
        /// Creates an instance of the named type with its parameterless constructor.
        /// </summary>
        /// <param name="fullTypeName">The full type name, with the assembly name when the type is
        /// not in this library</param>
        public static object Create(string fullTypeName)
        {
            Type type;
            try
            {
                type = Type.GetType(fullTypeName, true);
            }
            catch (Exception e)
            {
                throw new TypeLoadException(string.Format(ExceptionMessages.RES_ExceptionCantLoadAssembly, fullTypeName), e);
            }

            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format(ExceptionMessages.RES_ExceptionCantCreateInstanceUsingActivate, fullTypeName), e);
            }
        }
    }
}
