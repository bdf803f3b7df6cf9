/*
 * Creates exception handlers from a full type name by passing it to GenericFactory.Create and
 * narrowing the result to ExceptionHandlerBase.
 */
using BRIMEBEX;

namespace BRIMEBEX.ExceptionHandling
{
	/// <summary>
	/// Class factory to instantiate the specified exception handler type.
	/// </summary>
	internal class ExceptionHandlerFactory
	{
        /// <summary>
        /// Instantiates the specified exception handler type. 
        /// </summary>
        /// <param name="fullTypeName">A string containing the full type name of the 
        /// exception handler to instantiate.</param>
        /// <returns>An instance of the specified exception handler type.</returns>
        public static ExceptionHandlerBase GetExceptionHandler(string fullTypeName)
		{
			// The as cast gives null instead of throwing when the created object is not an
			// ExceptionHandlerBase, so callers must check the result.
			return BRIMEBEX.GenericFactory.Create(fullTypeName) as ExceptionHandlerBase;
		}
	}
}
