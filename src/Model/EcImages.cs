using IO.Swagger.Model;
using Renraro.ShopifyConnector.Utils;
using System.Collections;
using System.Xml.Linq;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Ecommerce product image collection
    /// </summary>
    public class EcImages : IEnumerable<EcImage>
    {
        /// <summary>
        /// Internal list of images.
        /// </summary>
        private List<EcImage> _images = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="EcImages"/> class.
        /// </summary>
        public EcImages()
        {
        }

        /// <summary>
        /// Add a product image to the collection.
        /// </summary>
        /// <param name="bcProductId"></param>
        /// <param name="images"></param>
        public void AddImage(int? bcProductId, IEnumerable<XElement> images)
        {
            if (images is not null && images.Any())
            {
                foreach (XElement image in images)
                {
                    // Only an element whose name attribute equals image_url, ignoring case, is the
                    // thumbnail; a missing attribute counts as not a thumbnail.
                    bool isThumbnail = image.Attribute("name")?.Value?.Equals("image_url", StringComparison.InvariantCultureIgnoreCase) ?? false;
                    var imageUrl = image.Element("Url")?.Value;
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        // The current count becomes the sort order, so images added in sequence
                        // get 0, 1, 2 and elements without a Url leave no gap.
                        _images.Add(new EcImage(bcProductId, isThumbnail, _images.Count, imageUrl));
                    }
                }
            }
        }

        /// <summary>
        /// Add a legacy EC image to the collection.
        /// </summary>
        /// <param name="bcProductId">Associated BC product id.</param>
        /// <param name="image">An EC image element.</param>
        public void AddImageString(int? bcProductId, XElement image)
        {
            string url = EcApiParser.ToString(image);
            if (!string.IsNullOrEmpty(url))
            {
                // Every legacy single image is marked as thumbnail, even when others are already
                // in the collection.
                _images.Add(new EcImage(bcProductId, true, _images.Count(), url));
            }
        }

        /// <summary>
        /// Add multiple legacy EC images to the collection.
        /// </summary>
        /// <param name="bcProductId">Associated BC product id.</param>
        /// <param name="images">EC image elements.</param>
        public void AddImageStrings(int? bcProductId, XElement images)
        {
            List<string> values = EcApiParser.Multi(images, EcApiParser.ToString);
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Only the first image stored overall becomes the thumbnail; an empty value
                    // skipped at the start lets the next one take that role.
                    _images.Add(new EcImage(bcProductId, _images.Count == 0, _images.Count, value));
                }
            }
        }

        /// <summary>
        /// Return the BC images array from images in the collection.
        /// </summary>
        /// <param name="bcImages">Optional existing BC product images response.</param>
        /// <returns>BC ProductImageFull array</returns>
        public List<ProductImageFull> ToBcModel(ProductImageCollectionResponse? bcImages = null)
        {
            List<ProductImageFull> bcList = new();
            if (_images is null)
            {
                return bcList;
            }

            if (_images.Any())
            {
                // The store expects one thumbnail, so when none was flagged the first image is
                // promoted; this changes the stored image itself.
                if (!_images.Any(i => i.IsThumbnail))
                {
                    _images.First().IsThumbnail = true;
                }
            }

            for (int i = 0; i < _images.Count(); i++)
            {
                int? existingImageId = null;
                EcImage image = _images[i];
                // Existing store images are reused by position: with 3 existing and 5 new, the
                // first 3 keep their ids and the last 2 are created with a null id.
                if (bcImages?.Data.Count > i)
                {
                    existingImageId = bcImages.Data[i].Id;
                }
                bcList.Add(new ProductImageFull(existingImageId, image.BigCommerceProductId, null, null, image.IsThumbnail, image.SortOrder, null, image.ImageUrl));
            }
            return bcList;
        }

        /// <summary>
        /// Return any images that should be deleted from BC.
        /// </summary>
        /// <param name="bcImages">Existing BC product images response.</param>
        /// <returns>Array of BC product image ids.</returns>
        public List<int> GetToBeDelete(ProductImageCollectionResponse bcImages)
        {
            List<int> toBeDeletedFromBc = new();
            // When either side is null the comparison is false, so an empty list is returned.
            if (_images?.Count() < bcImages?.Data.Count)
            {
                // Existing images beyond the new count have no counterpart and are collected for
                // deletion; with 5 existing and 2 new, entries 2 to 4 are returned.
                for (int i = _images.Count(); i < bcImages.Data.Count; i++)
                {
                    var image = bcImages.Data[i];
                    if (image is not null)
                    {
                        // Entries without an id cannot be deleted and are skipped.
                        if (image.Id != null)
                        {
                            toBeDeletedFromBc.Add((int)image.Id);
                        }
                    }
                }
            }
            return toBeDeletedFromBc;
        }

        public IEnumerator<EcImage> GetEnumerator()
        {
            return _images.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _images.GetEnumerator();
        }
    }
}
