/*
 * Parses a two-character card string into a rank character and a suit, throwing on any other
 * length or an unknown suit letter.
 */
using System;

namespace CommonLibStandard
{
	public class Card
	{
		public char Rank { get; set; }
		public eSuit Suit { get; set; }

		public Card(string card)
		{
			if (card.Length != 2)
			{
				throw new Exception("Card " + card + " has Length != 2");
			}
			Rank = card[0];
			// The suit letter is lowercased, so "AS" and "As" both give Spade.
			var suit = card.Substring(1).ToLower();
			switch (suit)
			{
				case "s":
					Suit = eSuit.Spade;
					break;
				case "h":
					Suit = eSuit.Heart;
					break;
				case "c":
					Suit = eSuit.Club;
					break;
				case "d":
					Suit = eSuit.Diamond;
					break;
				default:
					throw new Exception("Unrecognized suit " + suit);
			}
		}
	}
}
