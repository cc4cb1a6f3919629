/*
 * Declares an empty public class with only a parameterless constructor.
 */
using HATL.TaxStar.ZG.Common.Utils;

namespace ETaxStarTaxGold3Client
{
    public class ReportViewBinder
    {
        public ReportViewBinder()
        {
        }
    }
}
