using Zalvedor.Core.Geo.Formatting;
using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Extra utility mathematical functions.
    /// </summary>
    public static class MathX
    {
        /// <summary>Method to square a given value.</summary>
        /// <param name="val">The value to square.</param>
        /// <returns>The squared value.</returns>
        public static double? Sqr(double? val) => val * val;

        /// <summary>Method to square a given value.</summary>
        /// <param name="val">The value to square.</param>
        /// <returns>The squared value.</returns>
        public static double Sqr(double val) => val * val;

        /// <summary>Method to turn radians to degrees.</summary>
        /// <param name="rad">The radians value to convert.</param>
        /// <returns>Degrees equivalent.</returns>
        public static double Deg(double rad) => rad * (180.0 / Math.PI);

        /// <summary>Method to turn radians to degrees.</summary>
        /// <param name="rad">The radians value to convert.</param>
        /// <returns>Degrees equivalent.</returns>
        public static double Deg(double? rad) => Deg(rad ?? Double.NaN);

        /// <summary>Method to turn degrees to radians.</summary>
        /// <param name="deg">The degrees value to convert.</param>
        /// <returns>Radians equivalent.</returns>
        public static double Rad(double deg) => deg * (Math.PI / 180.0);

        /// <summary>Method to turn degrees to radians.</summary>
        /// <param name="deg">The degrees value to convert.</param>
        /// <returns>Radians equivalent.</returns>
        public static double Rad(double? deg) => Rad(deg ?? Double.NaN);

        /// <summary>Method to limit an angle value to the range -pi to pi.</summary>
        /// <param name="val">The angle to limit.</param>
        /// <returns>The angle in the range -pi to pi.</returns>
        public static double Modulo2Pi(double val) => val - Math.Floor(val * (.5 / Math.PI) + .5) * (2 * Math.PI);

        /// <summary>Method to limit an angle value to the range -pi to pi.</summary>
        /// <param name="val">The angle to limit.</param>
        /// <returns>The angle in the range -pi to pi.</returns>
        public static double Modulo2Pi(double? val) => Modulo2Pi(val ?? Double.NaN);

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-1 range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroTo1(double val)
        {
            // The C# remainder keeps the sign of the dividend, so -0.25 % 1 is -0.25 and needs the
            // shift below to become 0.75. NaN and infinities give NaN here, and the checks below
            // leave it as NaN.
            val = val % 1;
            if (val < 0)
            {
                val += 1;
                // A tiny negative remainder such as -1e-17 plus 1 rounds to exactly 1.0, so this
                // brings it back to 0 and keeps the result below 1.
                if (val >= 1)
                {
                    val -= 1;
                }
            }
            return val;
        }

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-1 range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroTo1(double? val) => NormaliseZeroTo1(val ?? Double.NaN);

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-360 range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroTo360(double val)
        {
            // The remainder keeps the sign of val, so 725 gives 5 while -30 gives -30 and is
            // shifted to 330 below. NaN and infinities come out as NaN.
            val = val % 360;
            if (val < 0)
            {
                val += 360;
                // A tiny negative remainder such as -1e-14 plus 360 rounds to exactly 360.0, so
                // subtracting keeps the result in 0 to below 360.
                if (val >= 360)
                {
                    val -= 360;
                }
            }
            return val;
        }

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-360 range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroTo360(double? val) => NormaliseZeroTo360(val ?? Double.NaN);

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-n range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <param name="n">The given n range value.</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroToN(double val, double n)
        {
            // With n of zero the remainder is NaN and is returned unchanged. The result lies in 0
            // to below n only for positive n.
            val = val % n;
            if (val < 0)
            {
                val += n;
                // This is the same rounding guard as in NormaliseZeroTo360, because a tiny
                // negative remainder plus n can round up to exactly n.
                if (val >= n)
                {
                    val -= n;
                }
            }
            return val;
        }

        /// <summary>Method to normalise a given <see cref="double"/> value to a 0-n range.</summary>
        /// <param name="val">The given value to be normalised (wrapped around).</param>
        /// <param name="n">The given n range value.</param>
        /// <returns>The normalised value.</returns>
        public static double NormaliseZeroToN(double? val, double n)
        {
            // A null value becomes NaN and comes back as NaN.
            return NormaliseZeroToN(val ?? Double.NaN, n);
        }

        /// <summary>Method to clamp values between a minimum and a maximum.</summary>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <typeparam name="T">The type of value to work with.</typeparam>
        /// <returns>The clamped value.</returns>
        public static T Limit<T>(this T val, T min, T max) where T : System.IComparable<T>
        {
            // min is tested before max, so when min exceeds max a value below min returns min. For
            // double arguments the non-generic overload below is chosen, so CompareTo's ordering
            // of NaN below every number does not apply there.
            if (val.CompareTo(min) < 0)
            {
                return min;
            }
            else if (val.CompareTo(max) > 0)
            {
                return max;
            }
            else
            {
                return val;
            }
        }

        /// <summary>Method to clamp values between a minimum and a maximum.</summary>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The clamped value.</returns>
        public static double Limit(this double val, double min, double max)
        {
            // max is tested first, and every comparison with NaN is false, so a NaN val is
            // returned unchanged rather than clamped. With min greater than max, a value above max
            // returns max.
            return val > max ? max : ( val < min ? min : val );
        }

        /// <summary>Method to clamp values between a minimum and a maximum.</summary>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The clamped value.</returns>
        public static Int32 Limit(this Int32 val, Int32 min, Int32 max)
        {
            // When min is greater than max the test order decides the result: val at or above max
            // gives max, and anything else gives min.
            return val < max ? ( val > min ? val : min ) : max;
        }

        /// <summary>Method to clamp values between a minimum and a maximum.</summary>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The clamped value.</returns>
        public static Single Limit(this Single val, Single min, Single max)
        {
            // As in the double overload, a NaN val passes through unclamped because both
            // comparisons are false.
            return val > max ? max : ( val < min ? min : val );
        }

        /// <summary>Method to clamp values between a minimum and a maximum.</summary>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The clamped value.</returns>
        public static Int64 Limit(this Int64 val, Int64 min, Int64 max)
        {
            // This uses the same test order as the Int32 overload, so with min greater than max,
            // val at or above max gives max and anything else gives min.
            return val < max ? ( val > min ? val : min ) : max;
        }

        /// <summary>Method to calculate the minimum of more than two <see cref="double"/> values.</summary>
        /// <param name="inputs">Any amount of <see cref="double"/> values.</param>
        /// <returns>The smallest of the provided values.</returns>
        public static double MinMany(params double[] inputs)
        {
            // NaN is returned only for an empty array, and an explicit null array throws at
            // inputs.Length.
            double result = Double.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                // The first element seeds the result, so the NaN start value never reaches
                // Math.Min.
                if (i == 0)
                {
                    result = inputs[i];
                }
                else
                {
                    // Math.Min returns NaN if either argument is NaN, so a single NaN input makes
                    // the whole result NaN.
                    result = Math.Min(result, inputs[i]);
                }
            }

            return result;
        }

        /// <summary>Method to calculate the minimum of more than two <see cref="float"/> values.</summary>
        /// <param name="inputs">Any amount of <see cref="float"/> values.</param>
        /// <returns>The smallest of the provided values.</returns>
        public static Single MinMany(params Single[] inputs)
        {
            // As in the double version, an empty array gives NaN and a NaN element propagates
            // through Math.Min.
            Single result = Single.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    result = inputs[i];
                }
                else
                {
                    result = Math.Min(result, inputs[i]);
                }
            }

            return result;
        }

        /// <summary>Method to calculate the maximum of more than two <see cref="double"/> values.</summary>
        /// <param name="inputs">Any amount of <see cref="double"/> values.</param>
        /// <returns>The largest of the provided values.</returns>
        public static double MaxMany(params double[] inputs)
        {
            // An empty input returns NaN, and once the result is seeded Math.Max carries any NaN
            // element through to it.
            double result = Double.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    result = inputs[i];
                }
                else
                {
                    result = Math.Max(result, inputs[i]);
                }
            }

            return result;
        }

        /// <summary>Method to calculate the maximum of more than two <see cref="float"/> values.</summary>
        /// <param name="inputs">Any amount of <see cref="float"/> values.</param>
        /// <returns>The largest of the provided values.</returns>
        public static Single MaxMany(params Single[] inputs)
        {
            // The rules match the double version: NaN for an empty array, and a NaN element makes
            // the result NaN.
            Single result = Single.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    result = inputs[i];
                }
                else
                {
                    result = Math.Max(result, inputs[i]);
                }
            }

            return result;
        }

        /// <summary>Method to calculate the round value to work well with zero crossings.</summary>
        /// <param name="d">Value to calculate for.</param>
        /// <returns>The nearest whole value, with halves rounded away from zero.</returns>
        public static Int32 RoundToNearest(double d)
        {
            // Casting to Int32 truncates toward zero, so adding 0.5 only rounds halves correctly
            // for non-negative values, and negatives are mirrored to round away from zero too. For
            // example 2.5 gives 3 and -2.5 gives -(int)3.0 = -3, whereas (int)(-2.5 + 0.5) would
            // give -2.
            return d >= 0
                ? (Int32) (d + 0.5)
                : -(Int32) (-d + 0.5);
        }

        /// <summary>
        /// Convert a <see cref="double" /> value to a <see cref="Angle" /> class with the chosen <see cref="AngleUnits"/> type.
        /// </summary>
        /// <param name="val">The value to convert to an angle.</param>
        /// <param name="units">The units of the angle. Defaults to <see cref="AngleUnits.Degs"/>.</param>
        /// <returns>The calculated angle value.</returns>
        public static Angle ToAngle(this double val, AngleUnits units = AngleUnits.Degs)
        {
            return new Angle(val, units);
        }
    }
}
