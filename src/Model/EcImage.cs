/*
 * Holds one product image's URL, sort position and thumbnail flag, plus an optional product id;
 * only IsThumbnail can change after construction.
 */
namespace Renraro.ShopifyConnector.Model;

public class EcImage
{
    public int? BigCommerceProductId { get; }

    public string ImageUrl { get; } = "";

    public bool IsThumbnail { get; set; }

    public int SortOrder { get; }

    public EcImage(int? bcProductId, bool isThumbnail, int sortOrder, string imageUrl)
    {
        BigCommerceProductId = bcProductId;
        IsThumbnail = isThumbnail;
        SortOrder = sortOrder;
        ImageUrl = imageUrl;
    }



}
