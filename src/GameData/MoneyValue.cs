/*
 * Holds money as a whole number of pence in a long, with 240 pence to the pound, and lets callers
 * use it like a number through factories, comparisons and arithmetic operators. Every value is
 * built through ForPence, and float or double results are cast to whole pence, dropping fractions
 * toward zero. Only m_valueInPence is written to JSON, because the OptIn setting serializes only
 * members marked JsonProperty.
 */
using Newtonsoft.Json;
using System;
using Game.Player;
using UnityEngine;

namespace GameData {
    // Think of this like a static float, except it counts pennies, and prevents
    // accidentally comparing £ values with m values.

    // Note that even though this is a struct with methods and fields, it breaks a few C# 
    // rules because it's supposed to be used like a primitive number with operator overloads.

    // Don't modify this struct unless you're matching the normal behaviour of numbers. (eg, keep this struct immutable,
    // avoid extra methods).

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct MoneyValue {

        #region Properties

        /// <summary>
        /// 240 pence to the pound, so ForPounds(3) holds 720 pence.
        /// </summary>
        public static byte pencePerPound
        {
			get {	return 240;	}
        }

		#endregion



		// Constructors

		private MoneyValue(long pence)
        {
            m_valueInPence = pence;
        }

        public static MoneyValue zero
        {
			get	{ return ForPence(0);}
        }

		public static MoneyValue ForPounds(long pounds)
		{
			return ForPence (pounds * pencePerPound);
		}

		/// <summary>
		/// Goes through ForPence(float), so fractional pence are truncated: 2.999 pounds is 719.76
		/// pence, stored as 719.
		/// </summary>
		public static MoneyValue ForPounds(float pounds)
		{
			return ForPence (pounds * pencePerPound);
		}

		public static MoneyValue ForPence(long pence)
		{
			return new MoneyValue(pence);
		}

		/// <summary>
		/// Casts through int first, so fractions drop toward zero: 12.9 becomes 12 and -12.9
		/// becomes -12.
		/// </summary>
		public static MoneyValue ForPence(float pence)
		{
			return ForPence ((long)((int)pence));
		}

		/// <summary>
		/// pence is added as given, so (1, 300) gives 540 pence, which reads back as £2/60d.
		/// </summary>
		public static MoneyValue ForPoundsAndPence(long pounds, short pence)
		{
			return ForPence((pounds * pencePerPound) + pence);
		}


		/// <summary>
		/// Integer division truncates toward zero: 510 pence gives 2, and -510 gives -2.
		/// </summary>
		public long pounds
        {
			get { return pence / pencePerPound;}
		}

        public float poundsFloat {
            get { return (float)pence / (float)pencePerPound; }
        }

        public long pence {
            get { return m_valueInPence; }
        }

        /// <summary>
        /// The remainder keeps the sign of pence: 510 gives 30 and -510 gives -30.
        /// </summary>
        public short pencePart
        {
			get { return (short)(pence % pencePerPound); }
        }


		/// <summary>
		/// Example: 510 pence prints as "£2/30d"; the absolute value keeps the sign only on the
		/// pounds part, so -510 prints as "£-2/30d".
		/// </summary>
		public override string ToString ()
		{
			return "£" + pounds + "/" + Mathf.Abs(pencePart) + "d";
		}

		public string ToStringWithCommas()
		{
			// N0 groups thousands with the current culture's separator, so £5000 prints as
			// "£5,000/0d" under a culture that uses commas.
			return "£" + (string.Format("{0:N0}", pounds)).ToString() + "/" + Mathf.Abs(pencePart) + "d";
		}

        /// <summary>
        /// Interpolates in pence; Mathf.Lerp clamps alpha to 0–1. Example: £5 to £20 (1200 to 4800
        /// pence) at 0.5 gives 3000 pence, shown as "£12/120d".
        /// </summary>
        public static MoneyValue Lerp(MoneyValue lhs, MoneyValue rhs, float alpha) {
            float lhsFloat = lhs.pence;
            float rhsFloat = rhs.pence;

            float lerped = Mathf.Lerp(lhsFloat, rhsFloat, alpha);

            return ForPence((long)(int)lerped);
        }

        /// <summary>
        /// On a tie the left operand is returned, as in Max.
        /// </summary>
        public static MoneyValue Min(MoneyValue lhs, MoneyValue rhs) {
            return lhs <= rhs ? lhs : rhs;
        }

        public static MoneyValue Max(MoneyValue lhs, MoneyValue rhs) {
            return lhs >= rhs ? lhs : rhs;
        }

        public MoneyValue RoundToSignificantFigures(int numSignificantFigures) {
            return ForPence(Utils.Maths.RoundToSignificantFigures((int)pence, numSignificantFigures));
        }

        #region Operator overloads

        /// <summary>
        /// Hashes the pence count, matching Equals and ==.
        /// </summary>
        public override int GetHashCode()
        {
			return pence.GetHashCode();
        }


        public static bool operator == (MoneyValue lhs, MoneyValue rhs)
        {
			return lhs.pence == rhs.pence;
        }

        public static bool operator != (MoneyValue lhs, MoneyValue rhs)
        {
			return lhs.pence != rhs.pence;
        }
	

        public override bool Equals(object obj)
        {
			if (obj is MoneyValue)
			{
				return ((MoneyValue) obj) == this;
			}
			else
			{
				return false;
			}
        }

		
        // Comparison
        
        public static bool operator < (MoneyValue lhs, MoneyValue rhs)
        {
            return lhs.pence < rhs.pence;
        }
        
        public static bool operator <= (MoneyValue lhs, MoneyValue rhs)
        {
            return lhs.pence <= rhs.pence;
        }
        
        public static bool operator >= (MoneyValue lhs, MoneyValue rhs)
        {
            return lhs.pence >= rhs.pence;
        }

        public static bool operator > (MoneyValue lhs, MoneyValue rhs)
        {
            return lhs.pence > rhs.pence;
        }


        // Negation

        public static MoneyValue operator - (MoneyValue value)
        {
			return ForPence(-value.pence);
        }


        // Unary add and subtract

        public static MoneyValue operator + (MoneyValue lhs, MoneyValue rhs)
        {
			return ForPence(lhs.pence + rhs.pence);
        }

        public static MoneyValue operator - (MoneyValue lhs, MoneyValue rhs)
        {
			return ForPence(lhs.pence - rhs.pence);
        }


        // Multiply by scalar

        public static MoneyValue operator * (long lhs, MoneyValue rhs)
        {
			return ForPence(lhs * rhs.pence);
        }

        public static MoneyValue operator * (MoneyValue lhs, long rhs)
        {
			return ForPence(lhs.pence * rhs);
        }

        public static MoneyValue operator * (float lhs, MoneyValue rhs)
        {
			return ForPence((long)((float)lhs * (long)rhs.pence));
        }

        /// <summary>
        /// The product is truncated toward zero: 1000 pence × 0.333 gives 333 pence.
        /// </summary>
        public static MoneyValue operator * (MoneyValue lhs, float rhs)
        {
			return ForPence((long)((long)lhs.pence * (float)rhs));
        }

        public static MoneyValue operator * (double lhs, MoneyValue rhs)
        {
			return ForPence((long)((double)lhs * (long)rhs.pence));
        }

        public static MoneyValue operator * (MoneyValue lhs, double rhs)
        {
			return ForPence((long)((long)lhs.pence * (double)rhs));
        }


        // Division by scalar

        public static MoneyValue operator / (MoneyValue lhs, long rhs)
        {
			// Long division truncates toward zero: 1000 pence / 3 gives 333 pence.
			return ForPence(lhs.pence / rhs);
        }

        public static MoneyValue operator / (MoneyValue lhs, float rhs)
        {
			return ForPence((long)(lhs.pence / (float)rhs));
        }

        public static MoneyValue operator / (MoneyValue lhs, double rhs)
        {
			return ForPence((long)(lhs.pence / (double)rhs));
        }

        #endregion



        // Private data
        [JsonProperty]
        long m_valueInPence;
        
    }
}
