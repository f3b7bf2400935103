/*
 * Carries a module's code and display name, string lists of ids, records and dates, and a total
 * kept as text.
 */
using System.Collections.Generic;

namespace CustomerPortal.Modules.CustomerPortal.Class
{
    public class RecentActivityData
    {
        public string moduleCode { get; set; }
        public string moduleDisplayName { get; set; }
        public List<string> idList { get; set; }
        public List<string> recordList { get; set; }
        public List<string> dateList { get; set; }
        public string totalRecord { get; set; }
    }

}
