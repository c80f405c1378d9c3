/*
 * Value type holding a store purchase's product, receipt and transaction identifiers.
 */
namespace MelriLor.Store {
	public struct Transaction {
		public string ProductId;
		public string Receipt;
		public string TransactionId;
	}
}
