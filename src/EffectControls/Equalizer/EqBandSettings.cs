/*
 * Holds a sampling rate and a list of equalizer band parameters, and converts them into the
 * CmResoDots band structures that EQCurveControl passes into the curve calculation.
 * ToCmEqBandParams keeps list order, and SortBandParams can reorder the list by band number
 * beforehand.
 */
using System;
using System.Collections.Generic;

namespace ElmeZa.UI.EffectControls.Equalizer
{
    public class EqBandSettings
    {
        public EqBandSettings()
        {
            // The list starts empty rather than null, though the setter can still replace it.
            BandParams = new List<EqBandParam>();
        }

        public int SamplingRate { get; set; }

        public List<EqBandParam> BandParams { get; set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format("  Sampling Rate: {0,6}", SamplingRate));
            sb.AppendLine("  Band Params:");
            foreach (var param in BandParams)
            {
                sb.AppendLine(string.Format("    {0},", param));
            }
            return sb.ToString();
        }

        public void SortBandParams()
        {
            // Orders bands by ascending No in place.
            BandParams.Sort((x, y) => x.No.CompareTo(y.No));
        }

        public Zalrerel.CmResoDots.CmEqBandParam[] ToCmEqBandParams()
        {
            // One output element per band, in the current list order.
            var cmParams = new Zalrerel.CmResoDots.CmEqBandParam[BandParams.Count];

            for (int i = 0; i < BandParams.Count; i++)
            {
                cmParams[i] = BandParams[i].ToCmEqBandParam();
            }

            return cmParams;
        }

        public struct EqBandParam
        {
            public int No { get; set; }
            public int Gain { get; set; }
            public int Frequency { get; set; }
            public int Q { get; set; }
            public int Filter { get; set; }

            public override string ToString()
            {
                return string.Format($"No: {No,2}    Gain: {Gain,3},    Frequency: {Frequency,5},    Q: {Q,3},    Filter: {Filter,1}");
            }

            /// <summary>
            /// Q maps to QualityFactor and Filter to FilterType; the values are copied unchanged as
            /// integers.
            /// </summary>
            public Zalrerel.CmResoDots.CmEqBandParam ToCmEqBandParam()
            {
                // Convert to CmEqBandParam
                return new Zalrerel.CmResoDots.CmEqBandParam
                {
                    Frequency = Frequency,
                    Gain = Gain,
                    QualityFactor = Q,
                    FilterType = Filter
                };
            }
        }
    }
}
