namespace SyviNo
{
	/// <summary>
	/// What happens in the shop
	/// </summary>
	public enum TCM_ShopEventTypes
	{
		/// <summary>
		/// TCM_ShopMenu raises these on enable, disable and each purchase.
		/// </summary>
		Open,
		Close,
		Purchase
	}
}
