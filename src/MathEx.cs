/*
 * Extension methods that round decimal and double values to a signed number of decimal places. The
 * digits argument counts places after the point when positive and places before it when negative.
 * RoundUp moves away from zero, RoundDown moves toward zero, and RoundEx rounds half away from
 * zero. The double overloads convert to decimal, delegate to the decimal versions, and convert
 * back.
 */
using System;

namespace EventSite
{
    public static class MathEx
    {
        public static decimal RoundUp(this decimal value, sbyte digits)
        {
            if (digits == 0)
            {
                return value >= decimal.Zero ? decimal.Ceiling(value) : decimal.Floor(value);
            }
            // Example for 1.231 with digits 2: factor 100, scaled 123.1, ceiling 124, result 1.24.
            // For -1.231, Floor gives -124, so the result is -1.24. With digits -1, 123 scales to
            // 12.3 and gives 130.
            decimal factor = Convert.ToDecimal(Math.Pow(10d, digits));
            decimal scaled = value * factor;
            decimal rounded = value >= decimal.Zero ? decimal.Ceiling(scaled) : decimal.Floor(scaled);
            return rounded / factor;
        }

        public static decimal RoundDown(this decimal value, sbyte digits)
        {
            if (digits == 0)
            {
                return value >= decimal.Zero ? decimal.Floor(value) : decimal.Ceiling(value);
            }
            // Example for 1.239 with digits 2: scaled 123.9, floor 123, result 1.23. Negative
            // values use Ceiling, so -1.239 gives -1.23.
            decimal factor = Convert.ToDecimal(Math.Pow(10d, digits));
            decimal scaled = value * factor;
            decimal rounded = value >= decimal.Zero ? decimal.Floor(scaled) : decimal.Ceiling(scaled);
            return rounded / factor;
        }

        public static decimal RoundEx(this decimal value, sbyte digits)
        {
            if (digits >= 0)
            {
                // decimal.Round accepts only 0 to 28 digits, so digits above 28 throw
                // ArgumentOutOfRangeException.
                return decimal.Round(value, digits, MidpointRounding.AwayFromZero);
            }
            // Example for 1250 with digits -2: factor 100, 12.5 rounds to 13, result 1300.
            decimal factor = Convert.ToDecimal(Math.Pow(10d, -digits));
            return decimal.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }

        public static double RoundUp(this double value, sbyte digits)
        {
            // Convert.ToDecimal throws OverflowException for NaN, infinities and values outside
            // the decimal range.
            return decimal.ToDouble(Convert.ToDecimal(value).RoundUp(digits));
        }

        public static double RoundDown(this double value, sbyte digits)
        {
            return decimal.ToDouble(Convert.ToDecimal(value).RoundDown(digits));
        }

        public static double RoundEx(this double value, sbyte digits)
        {
            return decimal.ToDouble(Convert.ToDecimal(value).RoundEx(digits));
        }
    }
}
