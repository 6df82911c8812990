/*
 * Holds a dental transaction's date and time as text, not as a parsed DateTime.
 */
namespace ZalraTix.Entity
{
	public class DentalFinancialTransaction
	{
		public string FinancialTransactionDateTime { get; set; }
	}
}
