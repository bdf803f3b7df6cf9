/*
 * Shared message text for a record changed after it was last read.
 */
namespace BRIMEBEX
{
    public static class ErrorMessages {
        public static readonly string ConcurrencyConflict = @"This record has been updated since you last retrieved it.";
    }
}
