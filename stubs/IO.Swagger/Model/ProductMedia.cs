// Replaces the store's generated API client: product images, videos and custom fields.
using System.Runtime.Serialization;

namespace IO.Swagger.Model;

public class ProductImageFull(int? id, int? productId, string imageFile, string urlZoom, bool? isThumbnail,
    int? sortOrder, string description, string imageUrl)
{
    public int? Id { get; set; } = id;
    public int? ProductId { get; set; } = productId;
    public string ImageFile { get; set; } = imageFile;
    public string UrlZoom { get; set; } = urlZoom;
    public bool? IsThumbnail { get; set; } = isThumbnail;
    public int? SortOrder { get; set; } = sortOrder;
    public string Description { get; set; } = description;
    public string ImageUrl { get; set; } = imageUrl;
}

public class ProductImageCollectionResponse
{
    public List<ProductImageFull> Data { get; set; } = new();
}

/// <summary>Holds the video type enum.</summary>
public class ProductVideoBase
{
    public enum VideoTypeEnum
    {
        [EnumMember(Value = "youtube")] Youtube,
    }
}

public class ProductVideoFull(int? id = null, int? productId = null, string videoId = null,
    ProductVideoBase.VideoTypeEnum? type = null, int? sortOrder = null) : ProductVideoBase
{
    public int? Id { get; set; } = id;
    public int? ProductId { get; set; } = productId;
    public string VideoId { get; set; } = videoId;
    public VideoTypeEnum? Type { get; set; } = type;
    public int? SortOrder { get; set; } = sortOrder;
}

public class ProductVideoCollectionResponse
{
    public List<ProductVideoFull> Data { get; set; } = new();
}

/// <summary>A custom field sent with a product; without Id it is created.</summary>
public class ProductCustomFieldPut(int? id, string name, string value)
{
    public int? Id { get; set; } = id;
    public string Name { get; set; } = name;
    public string Value { get; set; } = value;
}

/// <summary>A custom field as the store answers it.</summary>
public class CustomField1
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}

/// <summary>The answer of GET catalog/products/{productId}/custom-fields.</summary>
public class InlineResponse2003
{
    public List<CustomField1> Data { get; set; } = new();
}
