/*
 * Holds a result's inclusive range, its unit and the weight BlockValue, which Test.Execute adds to
 * the block sum.
 */
using System.ComponentModel;

namespace Quanorix.API.Test
{
    public class Limit : TestSequenceElement
    {
        public double Maximum { get; set; }
        public double Minimum { get; set; }
        [Category("Block")]
        public int BlockValue { get; set; }

        public override string ToString()
        {
            // The "#.##" format prints zero as an empty string, so Minimum 0 and Maximum 5 give
            // "Min. / Max. 5".
            return "Min. " + Minimum.ToString("#.##") + "/ Max. " + Maximum.ToString("#.##");
        }

        public string Unit { get; set; } = "";
    }

}
