/*
 * Holds one store item's catalogue and price data and converts it to and from string-keyed
 * dictionaries. ReadFrom overlays values from a dictionary onto the current properties and keeps
 * any property whose key is absent. ToDictionary writes every property back under the same keys,
 * so its output can be fed into ReadFrom, and ToJson serialises that dictionary. UpdatePriceInfo
 * replaces the price fields from platform SKU data, and UnlockProduct marks the item bought.
 */
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Store 
{
	public class StoreProduct
	{
		public StoreProduct () {}
		
		public string ProductId { get; private set; }
		public string PlatformId { get; private set; }
		public string Name { get; private set; }
		public string Category { get; private set; }
		public int CategoryOrder { get; private set; }
		public string Description { get; private set; }
		public float PriceValue { get; private set; }
		public string LocalisedPrice { get; private set; }
		public string CurrencyCode { get; private set; }
		public bool New { get; private set; }
		public bool Purchased { get; private set; }
		public bool Consumable { get; private set; }
		public bool DownloadOnly { get; private set; }
		public bool Discontinued { get; private set; }
		
		public void UnlockProduct()
		{
			Purchased = true;
		}
		
		public void ReadFrom(Dictionary<string, object> dict)
		{
			// Each key below falls back to the property's current value when it is missing, so a
			// partial dictionary changes only the keys it contains.
			ProductId = GetValidValue(ProductId, "product_id", dict);
			// PlatformId first takes the product_id value and is then replaced only if
			// googleplay_product_id exists, e.g. {product_id: "a"} alone gives PlatformId "a".
			PlatformId = GetValidValue(ProductId, "product_id", dict);
			PlatformId = GetValidValue(PlatformId, "googleplay_product_id", dict);
			Name = GetValidValue(Name, "name", dict);
			Category = GetValidValue(Category, "category", dict);

			// Numbers pass through their string form: a missing key reuses
			// CategoryOrder.ToString(), and int.Parse throws FormatException when the stored text
			// is not an integer.
			string cat_order_str = GetValidValue(CategoryOrder.ToString(), "category_order", dict);
			CategoryOrder = int.Parse(cat_order_str);
			Description = GetValidValue(Description, "description", dict);
			
			string price_str = GetValidValue(PriceValue.ToString(), "price_value", dict);
			PriceValue = float.Parse(price_str);
			LocalisedPrice = GetValidValue(LocalisedPrice, "localised_price", dict);
			CurrencyCode = GetValidValue(CurrencyCode, "currency_code", dict);
			
			// A bool written by ToDictionary comes back here as "True" or "False", which ToBoolean
			// parses directly.
			New = ToBoolean(GetValidValue(New.ToString(), "is_new", dict));
			Purchased = ToBoolean(GetValidValue(Purchased.ToString(), "is_purchased", dict));
			Consumable = ToBoolean(GetValidValue(Consumable.ToString(), "is_consumable", dict));
			DownloadOnly = ToBoolean(GetValidValue(DownloadOnly.ToString(), "is_download_only", dict));
			Discontinued = ToBoolean(GetValidValue(Discontinued.ToString(), "is_discontinued", dict));
		}
		
		public void UpdatePriceInfo(GoogleSkuInfo skuInfo)
		{
			// The SKU price is in millionths of the currency unit, e.g. 990000 micros times
			// 0.000001 gives 0.99.
			PriceValue = skuInfo.priceAmountMicros * 0.000001f;
			LocalisedPrice = skuInfo.price;
			CurrencyCode = skuInfo.priceCurrencyCode;
		}
		
		/// <summary>
		/// Parses "true" or "false" case-insensitively, and null or empty gives false; any other
		/// text is false only when it is exactly "0", so "1" or "yes" give true.
		/// </summary>
		private bool ToBoolean(string str)
		{
			bool ret_val = false;
			
			if (string.IsNullOrEmpty(str) == false && bool.TryParse(str, out ret_val) == false) {
				// The value might be an int. 0 = false, anything else = true
				ret_val = (str == "0") ? false : true;
			}
			
			return ret_val;
		}

        /// <summary>
        /// Copies the dictionary and turns null values, such as unset string properties, into empty
        /// strings; boxed numbers and booleans are never null and pass through unchanged.
        /// </summary>
        private Dictionary<string, object> ReplaceNullRefsWithEmptyStrings(Dictionary<string, object> dict)
        {
            Dictionary<string, object> sanitized = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> pair in dict)
            {
                if (pair.Value == null)
                {
                    sanitized.Add(pair.Key, string.Empty);
                }
                else
                {
                    sanitized.Add(pair.Key, pair.Value);
                }
            }

            return sanitized;
        }

		public Dictionary<string, object> ToDictionary()
		{
			const string platformKey = "googleplay_product_id";
			
			Dictionary<string, object> ret_val = new Dictionary<string, object>();
			ret_val.Add("product_id", ProductId);
			ret_val.Add(platformKey, PlatformId);
			ret_val.Add("name", Name);
			ret_val.Add("category", Category);
			ret_val.Add("category_order", CategoryOrder);
			ret_val.Add("description", Description);
			ret_val.Add("price_value", PriceValue);
			ret_val.Add("localised_price", LocalisedPrice);
			ret_val.Add("currency_code", CurrencyCode);
			ret_val.Add("is_new", New);
			ret_val.Add("is_purchased", Purchased);
			ret_val.Add("is_consumable", Consumable);
			ret_val.Add("is_download_only", DownloadOnly);
			ret_val.Add("is_discontinued", Discontinued);

            ret_val = ReplaceNullRefsWithEmptyStrings(ret_val);

			return ret_val;
		}
		
		public string ToJson()
		{
			return JSON.Serialise(ToDictionary());
		}
		
		public override string ToString()
		{
			return string.Format(
				"<StoreProduct>\n\tID: {0}\n\tPlatformId: {1}\n\tName: {2}\n\tCategory: {3}\n\tCategoryOrder: {4}\n\tDescription: {5}\n\tPriceValue: {6}\n\tLocalisedPrice: {7}\n\tCurrencyCode: {8}\n\tNew: {9}\n\tPurchased: {10}\n\tConsumable: {11}\n\tDownloadOnly: {12}\n\tDiscountinued: {13}",
				ProductId,
				PlatformId,
				Name,
				Category,
				CategoryOrder,
				Description,
				PriceValue,
				LocalisedPrice,
				CurrencyCode,
				New,
				Purchased,
				Consumable,
				DownloadOnly,
				Discontinued
			);
		}
		
		/// <summary>
		/// Every value, whatever its type, comes back as its ToString() text, so callers convert
		/// numbers and booleans themselves.
		/// </summary>
		private string GetValidValue(string oldValue, string key, Dictionary<string, object> json)
		{
			if(string.IsNullOrEmpty(key) == false && json.ContainsKey(key)) {
				return json[key].ToString();
			}
			
			return oldValue;
		}
	}
}
