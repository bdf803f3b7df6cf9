/*
 * Paging state: PageSize is read-only, while page number, page count and record count can be set.
 */
namespace BRIMEBEX.BusinessEntity
{
    public interface IPaging
    {
        int PageNumber { get; set; }
        int NumberOfPages { get; set; }
        int PageSize { get; }
        int NumberOfRecords { get; set; }
    }
}
