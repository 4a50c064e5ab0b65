using System.Xml.Linq;
using IO.Swagger.Model;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Ecommerce product video collection
    /// </summary>
    public class EcVideos
    {
        private readonly List<EcVideo> _videos = new();

        /// <summary>
        /// Adds a video for each non-empty YouTube video id of the field; the sort order is the
        /// position in the collection.
        /// </summary>
        public void AddVideo(int? bcProductId, XElement videos)
        {
            foreach (var videoId in EcApiParser.Multi(videos, EcApiParser.ToString))
            {
                if (!string.IsNullOrEmpty(videoId))
                    _videos.Add(new EcVideo(bcProductId, videoId, _videos.Count));
            }
        }

        /// <summary>
        /// A video keeps the store id of the store video with the same video id; the others are
        /// created.
        /// </summary>
        public List<ProductVideoFull> ToBcModel(ProductVideoCollectionResponse? bcVideos = null)
        {
            return _videos.Select(video => new ProductVideoFull(
                id: bcVideos?.Data.FirstOrDefault(v => v.VideoId == video.VideoId)?.Id,
                productId: video.BigCommerceProductId,
                videoId: video.VideoId,
                type: video.Type,
                sortOrder: video.SortOrder)).ToList();
        }

        /// <summary>
        /// The ids of the store videos whose video id the collection no longer holds.
        /// </summary>
        public IEnumerable<int?> GetToBeDelete(ProductVideoCollectionResponse? bcVideos)
        {
            return bcVideos?.Data.Where(bc => !_videos.Any(v => v.VideoId == bc.VideoId)).Select(bc => bc.Id).ToList() ?? new List<int?>();
        }
    }
}
