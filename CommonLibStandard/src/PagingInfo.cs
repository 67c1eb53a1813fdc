/*
 * TotalPages rounds up, so 51 items at 25 per page gives 3; it is 0 unless ItemsPerPage is
 * positive.
 */
using System;

namespace CommonLibStandard
{    
    public class PagingInfo
    {
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; }
        public int CurrentPage { get; set; }
        public int TotalPages => ItemsPerPage > 0 ? (int)Math.Ceiling((decimal)TotalItems / ItemsPerPage) : 0;
    }
}
