using System;

namespace HATL.TaxStar.ZG.Common.Utils
{
    public static class ValueConverter
    {
        /// <summary>
        /// Gives 0 for null, DBNull, empty or unparsable text.
        /// </summary>
        public static double ConvertToDouble(object value)
        {
            double result;
            if (value == null || value == DBNull.Value || !double.TryParse(value.ToString(), out result))
                return 0;
            return result;
        }
    }
}
