/*
 * Rounds a price: zero comes back unchanged, the pounds are rounded to two significant figures,
 * and fewer pence figures are kept as the pound part grows.
 */
using Maths = Utils.Maths;


namespace GameData
{
	public static class SupportingMaths
	{
		public static MoneyValue RoundToMeaningfulPrice( MoneyValue price )
		{
			if ( price == MoneyValue.zero ) return price;
			int pounds = (int)price.pounds;
			int pennies = price.pencePart;
			pounds = Maths.RoundToSignificantFigures( pounds, 2 );
			// Rounded pounds of 0 keep two pence figures, other values under 10 keep one, and 10
			// or more drop the pence.
			if ( pounds == 0 )
			{
				pennies = Maths.RoundToSignificantFigures( pennies, 2 );
			}
			else if ( pounds < 10 )
			{
				pennies = Maths.RoundToSignificantFigures( pennies, 1 );
			}
			else
			{
				pennies = 0;
			}
			return MoneyValue.ForPoundsAndPence( pounds, (short)pennies );
		}
	}
}
