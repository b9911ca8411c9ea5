/*
 * Counts the decimal places a decimal carries, trailing zeros included, and pads prices with fewer
 * than two places to two.
 */
using System;

namespace RALMETEC.Frame.Utils {
    public  class MathEx {
        /// <summary>
        /// 计算小数的个数
        /// </summary>
        /// <param name="dec"></param>
        /// <returns></returns>
        public  static int decimalCount( decimal dec) {
            string str = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (str.IndexOf('.') >= 0) {
                // decimal keeps its scale in the string, so 1.50m gives 2 and 3m gives 0.
                return str.Length - str.IndexOf('.') - 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// 价格格式化 
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public static string PriceFormat(decimal price) {
            if (decimalCount(price) < 2) {
                // N2 turns 3.5 into 3.50 with culture group separators; prices with two or more
                // places keep full precision, e.g. 1.234.
                return price.ToString("N2");
            }
            return price.ToString();
        }
    }
}
