/*
 * Carries one floating-point buy-in amount, settable after default construction.
 */
namespace CommonLibStandard
{
	public class BuyInAmount
	{
		public float Amount { get; set; }
		public BuyInAmount() { }
	}
}
