/*
 * Holds one show found by search: title, site id and highest season seen.
 */
using System;

namespace mmSubProvider
{
    public class SubSearchResult
    {

        public String Title { get; set; }
        public String Id {get;set;}
        public int SeasonCount { get; set; }
    }
}
