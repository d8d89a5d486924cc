using System;
using System.Globalization;

namespace Big
{
    /// <summary>
    /// A number of any size held as numerator × 10^exponent, with the numerator in [1, 10) (or 0).
    /// Money, prices and profits use it. Parse reads what ToString() writes back to the very same
    /// value (saves rely on this).
    /// </summary>
    public struct BigDouble : IComparable<BigDouble>, IEquatable<BigDouble>
    {
        public double numerator;
        public int exponent;

        // Digits a double holds: terms this many decimal places apart don't add up, and values this
        // big have no fraction left to round.
        const int PRECISION_DIGITS = 17;

        public BigDouble(double value) : this(value, 0)
        {
        }

        public BigDouble(double mantissa, int exponent)
        {
            numerator = mantissa;
            this.exponent = exponent;
            if (mantissa == 0)
            {
                numerator = 0;
                this.exponent = 0;
                return;
            }
            if (double.IsNaN(mantissa) || double.IsInfinity(mantissa))
            {
                return;
            }
            int shift = (int)Math.Floor(Math.Log10(Math.Abs(mantissa)));
            if (shift != 0)
            {
                numerator = shift > 0 ? mantissa / Math.Pow(10, shift) : mantissa * Math.Pow(10, -shift);
                this.exponent += shift;
            }
            // The 15 significant digits a double holds exactly: the last bits that sums and
            // differences leave behind are dropped, so whole numbers stay whole.
            numerator = Math.Round(numerator, 14);
            if (Math.Abs(numerator) >= 10)
            {
                numerator /= 10;
                this.exponent++;
            }
            else if (Math.Abs(numerator) < 1)
            {
                numerator *= 10;
                this.exponent--;
            }
        }

        public static BigDouble create(double mantissa, int exponent)
        {
            return new BigDouble(mantissa, exponent);
        }

        public static implicit operator BigDouble(int value) { return new BigDouble(value); }
        public static implicit operator BigDouble(long value) { return new BigDouble(value); }
        public static implicit operator BigDouble(float value) { return new BigDouble(value); }
        public static implicit operator BigDouble(double value) { return new BigDouble(value); }

        /// <summary>
        /// Reads ToString()'s form ("2.3E2") and plain or scientific numbers ("150", "2.10E+07",
        /// "1e12"), culture-invariant. Throws FormatException on other text.
        /// </summary>
        public static BigDouble Parse(string text)
        {
            string s = text.Trim();
            int e = s.IndexOfAny(new[] { 'E', 'e' });
            if (e < 0)
            {
                return new BigDouble(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return new BigDouble(
                double.Parse(s.Substring(0, e), NumberStyles.Float, CultureInfo.InvariantCulture),
                int.Parse(s.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
        }

        public static BigDouble operator -(BigDouble a)
        {
            return new BigDouble(-a.numerator, a.exponent);
        }

        public static BigDouble operator +(BigDouble a, BigDouble b)
        {
            if (a.numerator == 0) return b;
            if (b.numerator == 0) return a;
            if (a.exponent < b.exponent)
            {
                BigDouble t = a;
                a = b;
                b = t;
            }
            int diff = a.exponent - b.exponent;
            if (diff > PRECISION_DIGITS) return a;
            return new BigDouble(a.numerator + b.numerator / Math.Pow(10, diff), a.exponent);
        }

        public static BigDouble operator -(BigDouble a, BigDouble b)
        {
            return a + (-b);
        }

        public static BigDouble operator *(BigDouble a, BigDouble b)
        {
            return new BigDouble(a.numerator * b.numerator, a.exponent + b.exponent);
        }

        public static BigDouble operator /(BigDouble a, BigDouble b)
        {
            return new BigDouble(a.numerator / b.numerator, a.exponent - b.exponent);
        }

        public static BigDouble Pow(BigDouble value, double power)
        {
            if (value.numerator == 0)
            {
                return power == 0 ? 1 : 0;
            }
            double scaled = value.exponent * power;
            double whole = Math.Floor(scaled);
            double mantissa = Math.Pow(value.numerator, power) * Math.Pow(10, scaled - whole);
            if (double.IsInfinity(mantissa))
            {
                // Too big for a double: go through logarithms.
                double log = Math.Log10(value.numerator) * power + scaled;
                whole = Math.Floor(log);
                mantissa = Math.Pow(10, log - whole);
            }
            return new BigDouble(mantissa, (int)whole);
        }

        public static BigDouble Max(BigDouble a, BigDouble b)
        {
            return a.CompareTo(b) >= 0 ? a : b;
        }

        public static BigDouble Min(BigDouble a, BigDouble b)
        {
            return a.CompareTo(b) <= 0 ? a : b;
        }

        public int CompareTo(BigDouble other)
        {
            // Zero or opposite signs: the numerators' signs decide.
            if (numerator == 0 || other.numerator == 0 || (numerator > 0) != (other.numerator > 0))
            {
                return numerator.CompareTo(other.numerator);
            }
            if (exponent != other.exponent)
            {
                return numerator > 0 ? exponent.CompareTo(other.exponent) : other.exponent.CompareTo(exponent);
            }
            return numerator.CompareTo(other.numerator);
        }

        public static bool operator <(BigDouble a, BigDouble b) { return a.CompareTo(b) < 0; }
        public static bool operator >(BigDouble a, BigDouble b) { return a.CompareTo(b) > 0; }
        public static bool operator <=(BigDouble a, BigDouble b) { return a.CompareTo(b) <= 0; }
        public static bool operator >=(BigDouble a, BigDouble b) { return a.CompareTo(b) >= 0; }
        public static bool operator ==(BigDouble a, BigDouble b) { return a.Equals(b); }
        public static bool operator !=(BigDouble a, BigDouble b) { return !a.Equals(b); }

        public bool Equals(BigDouble other)
        {
            return numerator == other.numerator && exponent == other.exponent;
        }

        public override bool Equals(object obj)
        {
            return obj is BigDouble && Equals((BigDouble)obj);
        }

        public override int GetHashCode()
        {
            return numerator.GetHashCode() ^ (exponent * 397);
        }

        /// <summary>
        /// Rounds to whole units while the exponent is below maxExponent; larger values are
        /// returned as they are.
        /// </summary>
        public BigDouble RoundSmall(int maxExponent)
        {
            if (exponent >= maxExponent || exponent >= PRECISION_DIGITS)
            {
                return this;
            }
            return new BigDouble(Math.Round(ToDouble(), MidpointRounding.AwayFromZero));
        }

        public BigDouble RoundSmall()
        {
            return RoundSmall(PRECISION_DIGITS);
        }

        /// <summary>
        /// The value as a double, to the 15 significant digits the numerator carries, so whole
        /// numbers come out whole (2.3E2 gives 230, not 229.99999999999997).
        /// </summary>
        double ToDouble()
        {
            if (exponent < 0)
            {
                return numerator / Math.Pow(10, -exponent);
            }
            double value = numerator * Math.Pow(10, exponent);
            return exponent < 15 ? Math.Round(value, 14 - exponent) : value;
        }

        public int ToInt()
        {
            return (int)ToDouble();
        }

        public long ToLong()
        {
            return (long)ToDouble();
        }

        public float ToFloat()
        {
            return (float)ToDouble();
        }

        /// <summary>
        /// Plain digits ("150", "0.5") where they give back this exact value, else numerator and
        /// exponent ("1.2345E21").
        /// </summary>
        public override string ToString()
        {
            if (exponent > -6 && exponent < 15)
            {
                string plain = ToDouble().ToString("R", CultureInfo.InvariantCulture);
                if (Equals(Parse(plain)))
                {
                    return plain;
                }
            }
            return numerator.ToString("R", CultureInfo.InvariantCulture) + "E" + exponent.ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(int decimals)
        {
            return BigString.ToString(this, decimals);
        }
    }
}
