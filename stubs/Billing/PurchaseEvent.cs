// Part of the stand-in of the game's billing layer (IAPManager.cs): the record of a validated purchase that
// GameManager completes and the analytics send on.
[System.Serializable]
public class PurchaseEvent
{
	public string bundleId = string.Empty;
	public int productId;
	public int premiumCurrencyPurchased;
	public int basicCurrencyPurchased;
	public int level;
	public int premiumCurrency;
	public int basicCurrency;
	public double iapPrice;
	public string iapCurrency = string.Empty;
	public byte[] transactionReceiptBytes = new byte[0];
	public int receiptBytesLength;
	public int transactionTime;
	public string location = string.Empty;
}
