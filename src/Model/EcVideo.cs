/*
 * Holds a product video's id, product id and sort order. The type is always YouTube, because
 * neither the constructor nor a setter changes its initial value.
 */
using IO.Swagger.Model;

namespace Renraro.ShopifyConnector.Model
{
    public class EcVideo
    {
        public int? BigCommerceProductId { get; }
        public ProductVideoBase.VideoTypeEnum Type { get; } = ProductVideoBase.VideoTypeEnum.Youtube;
        public string VideoId { get; } = "";
        public int SortOrder { get; }

        public EcVideo(int? bcProductId, string videoId, int sortOrder)
        {
            BigCommerceProductId = bcProductId;
            VideoId = videoId;
            SortOrder = sortOrder;
        }
    }
}
