/*
 * Holds a shop offer: ids, title, discount figures and its content as a string-to-int map.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class Offer {
	public ObscuredString offerTitle;
	public ObscuredString offerId;
	public ObscuredString offerProductId;
	public ObscuredInt discountPercent;
	public ObscuredInt priceTier;
	public ObscuredInt discountValue;
	public Dictionary<string, int> content;
	public ObscuredString offerPrice;
	public ObscuredString offerPreviousPrice;

	public Offer (string offerId, string offerProductId, string offerTitle,
		int discountPercent, int priceTier, int discountValue,
		Dictionary<string, int> content) {
			this.offerTitle = offerTitle;
			this.offerId = offerId;
			this.offerProductId = offerProductId;
			this.discountPercent = discountPercent;
			this.priceTier = priceTier;
			this.discountValue = discountValue;
			// The dictionary is stored by reference, not copied; offerPrice and offerPreviousPrice
			// are not set here and stay at their defaults.
			this.content = content;
		}
}
