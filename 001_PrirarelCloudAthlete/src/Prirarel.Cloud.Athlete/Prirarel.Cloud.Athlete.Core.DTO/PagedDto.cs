/*
 * Carries one page of results of any reference type with paging counters and optional links to the
 * previous and next pages. The four-argument constructor leaves both links null, and the
 * six-argument one chains to it before setting them.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO
{
    public class PagedDto<T>
        where T : class
    {
        public PagedDto()
        {

        }

        /// <summary>
        /// The argument order puts totalPages before totalItems, unlike the property order. Both
        /// are int, so a positional call can swap them without a compile error.
        /// </summary>
        public PagedDto(T[] items, int totalPages, int totalItems, int currentPage)
        {
            this.Items = items;
            this.TotalItems = totalItems;
            this.TotalPages = totalPages;
            this.CurrentPage = currentPage;
            this.PreviousPage = null;
            this.NextPage = null;
        }

        public PagedDto(T[] items, int totalPages, int totalItems, int currentPage, string? previousPage, string? nextPage)
            : this(items, totalPages, totalItems, currentPage)
        {
            this.PreviousPage = previousPage;
            this.NextPage = nextPage;
        }

        public T[] Items { get; set; }

        public int CurrentPage { get; set; }

        public int TotalItems { get; set; }

        public int TotalPages { get; set; }

        public string? PreviousPage { get; set; }

        public string? NextPage { get; set; }
    }
}
