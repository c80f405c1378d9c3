namespace MelriLor.Store {
	public class StoreTransactionManager
	{
		public StoreTransactionManager () {}
		
		public void FinishTransaction(Transaction transaction)
		{
			#if UNITY_ANDROID
				// Finish this transaction
				GoogleIAB.consumeProduct(transaction.ProductId);
			#endif
		}
	}
	
} // namespace MelriLor.Store
