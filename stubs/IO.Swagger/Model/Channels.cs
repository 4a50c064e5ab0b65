// Replaces the store's generated API client: channels and product channel assignments.
namespace IO.Swagger.Model;

public class ChannelWithoutCurrencies
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class ChannelCollectionResponse
{
    public List<ChannelWithoutCurrencies> Data { get; set; } = new();
}

public class ProductChannelAssignment(int? productId, int channelId)
{
    public int? ProductId { get; set; } = productId;
    public int ChannelId { get; set; } = channelId;
}

public class ProductChannelAssignmentCollectionResponse
{
    public List<ProductChannelAssignment> Data { get; set; } = new();
}
