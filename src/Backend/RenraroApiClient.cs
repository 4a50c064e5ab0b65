/*
 * Talks to the Renraro EC GetData SOAP service by building small XML Execute documents. Each
 * document names a method and carries the configured Channel as a parameter, and is sent as a
 * string query through getData. getData parses the reply into an XDocument and logs any
 * /Response/Error. The public methods then either hand that document to the model parsers
 * (EcSettings, EcCategory, EcProduct) or ignore it for write-backs. The constructor must finish
 * first: it validates options, attaches the bearer header and blocks until the license and version
 * checks pass. Every call shares one SOAP client and channel.
 */
using Renraro.ShopifyConnector.RenraroApi;
using Renraro.ShopifyConnector.Model;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Globalization;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Renraro.ShopifyConnector.Backend;

public class RenraroApiClient : IRenraroApiClient
{

    private readonly string _channel;
    private readonly ILogger<RenraroApiClient> _logger;
    /// <summary>
    /// One SOAP client is reused for every request, and its InnerChannel is the one the bearer
    /// header is bound to in the constructor.
    /// </summary>
    private readonly GetDataSoapClient _renraroApiClient;

    public RenraroApiClient(IOptions<RenraroApiOptions> options, ILogger<RenraroApiClient> logger)
    {
        // Each missing setting is logged and thrown before anything is built, so a misconfigured
        // host fails at construction rather than on its first query.
        if (String.IsNullOrEmpty(options.Value.Channel))
        {
            var message = "The 'Channel' is missing in the config file";
            logger.LogError(message);
            throw new Exception(message);
        }

        if (String.IsNullOrEmpty(options.Value.GetDataUri))
        {
            var message = "The 'GetDataUri' is missing in the config file";
            logger.LogError(message);
            throw new Exception(message);
        }

        if (String.IsNullOrEmpty(options.Value.RenraroToken))
        {
            var message = "The 'RenraroToken' is missing in the config file";
            logger.LogError(message);
            throw new Exception(message);
        }

        _channel = options.Value.Channel;
        _logger = logger;

        _renraroApiClient = new GetDataSoapClient(GetDataSoapClient.EndpointConfiguration.GetDataSoap, options.Value.GetDataUri);

        // The scope is never disposed, so OperationContext.Current stays set in this async flow
        // (the worker's, which makes every later call); the header written below depends on it.
        new OperationContextScope(_renraroApiClient.InnerChannel);
        /* Optionally write out message properties */
        var httpRequestProperty = new HttpRequestMessageProperty();
        // The token travels as an HTTP Authorization header on the outgoing message, not inside
        // the SOAP body.
        httpRequestProperty.Headers[HttpRequestHeader.Authorization] =
            $"Bearer {options.Value.RenraroToken}";
        OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
            httpRequestProperty;

        // Any failure is retried forever with a blocking 10-second sleep, whether the service is
        // unreachable, the license check fails or the version is too old. The constructor does not
        // return until both checks succeed, and the license check always runs before the version
        // check.
        while (true)
        {
            try
            {
                checkLicense();
                checkVersion();
                break;
            }
            catch (Exception e)
            {
                logger.LogError("The BigCommerce Connector license check or Renraro API version check failed, retry in 10 seconds. " + e.Message);
                System.Threading.Thread.Sleep(10000);
                continue;
            }
        }
    }

    /// <summary>
    /// Validate the Renraro API bindings - Currently the minimum version is 5.3.1 (2023 R2 SR1)
    /// </summary>
    /// <exception cref="Exception"></exception>
    public void checkVersion()
    {
        // Result blocks on the async call, so a fault surfaces as an AggregateException, which the
        // constructor's retry loop catches and logs.
        var task = _renraroApiClient.GetVersionAsync();

        var version = task.Result?.Body?.GetVersionResult;

        // An empty or missing version string skips the comparison and is treated as acceptable.
        if (!String.IsNullOrEmpty(version))
        {
            // System.Version compares component by component: "5.2.9" is below 5.3.1 and throws,
            // while "5.3.1" or "5.10.0" pass. A string that is not a dotted version throws
            // FormatException here, which the constructor also retries.
            var apiVersion = new Version(version);
            var minVersion = new Version("5.3.1");
            if (apiVersion < minVersion)
            {
                var message = "The EC API minimum version requirement is 2023 R2 SR1 (5.3.1) in order to support the Big Commerce Conector";
                _logger.LogError(message);
                throw new Exception(message);
            }
        }
    }

    public async Task ValidateEc()
    {
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "Validate"),
                new XAttribute("refreshconfiguration", true),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)
                )
            )
        );
        // Error and Warning messages under the channel result are both logged only as warnings, so
        // validation throws nothing beyond what getData throws.
        var responseXml = await getData(xDocument.ToString());
        foreach (var element in responseXml.XPathSelectElements("/Response/Result/Channel/Message[@MessageType=\"Error\"]"))
            _logger.LogWarning(element.Value);
        foreach (var element in responseXml.XPathSelectElements("/Response/Result/Channel/Message[@MessageType=\"Warning\"]"))
            _logger.LogWarning(element.Value);
    }

    public async Task<IEcSettings> GetSettings()
    {
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "GetConfiguration"),
                new XAttribute("refreshconfiguration", true),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)
                )
            )
        );
        var responseXml = await getData(xDocument.ToString());

        // EcSettings reads its values from the whole response document.
        return new EcSettings(responseXml, _logger);
    }

    public async Task<IEnumerable<EcCategory>> GetCategories(IEcSettings ecSettings)
    {
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "GetCategories"),
                new XAttribute("refreshconfiguration", true),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)
                )
            )
        );
        var responseXml = await getData(xDocument.ToString());

        // EcCategory.Parse filters by SyncCollection and parses each category, and it needs the
        // settings returned by GetSettings.
        return EcCategory.Parse(responseXml, _logger, ecSettings);
    }

    public async Task<IEnumerable<EcProduct>> GetProducts(IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories, IEcSettings ecSettings)
    {
        // Only the Channel parameter is sent, with no ModifiedFrom/ModifiedTo window and no
        // refreshconfiguration attribute.
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "GetProducts"),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel))
            )
        );
        var responseXml = await getData(xDocument.ToString());

        return EcProduct.Parse(responseXml, channels, categories, ecSettings, _logger);
    }

    public async Task<IEnumerable<EcProduct>> GetProductsByModifiedInterval(DateTimeOffset modifiedFrom, DateTimeOffset modifiedTo, IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories, IEcSettings ecSettings)
    {
        // The format has no offset, so each bound is written as its own clock time with the offset
        // dropped. For example, 10:00 at +02:00 is sent as 10:00:00, not as 08:00 UTC.
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "GetProducts"),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)),
                new XElement("Parameter",
                    new XAttribute("id", "ModifiedFrom"),
                    new XAttribute("value", modifiedFrom.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture))),
                new XElement("Parameter",
                    new XAttribute("id", "ModifiedTo"),
                    new XAttribute("value", modifiedTo.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)))
            )
        );
        var responseXml = await getData(xDocument.ToString());

        return EcProduct.Parse(responseXml, channels, categories, ecSettings, _logger);
    }

    public async Task UpdateBcCategoryId(EcCategory ecCategory)
    {
        // The category is matched by its Renraro id through the RenraroId feature, and only the
        // SyncID field is overwritten. A null BcCategoryId yields an empty Value element.
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "UpdateCategories"),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)),
                new XElement("Parameter",
                    new XAttribute("id", "Keys"),
                    new XAttribute("featurename", "RenraroId"),
                    new XAttribute("value", ecCategory.Id)),
                new XElement("Parameter",
                    new XAttribute("id", "Update"),
                    new XElement("Value",
                        new XAttribute("fieldname", $"{MappingName.SyncID}"),
                        ecCategory.BcCategoryId)
                )
            )
        );
        await getData(xDocument.ToString());
    }

    /// <summary>
    /// The modification date is converted to UTC before it is written, so the stored SyncDate does
    /// not depend on the caller's offset.
    /// </summary>
    public async Task UpdateBcProductId(EcProduct ecProduct, int bcProductId, DateTimeOffset bcModifiedDate)
    {
        // Keys lists the product id followed by every variant id as separate Value elements, so
        // one call writes the same SyncID and SyncDate to the product and all its variants.
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "UpdateProducts"),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)),
                new XElement("Parameter",
                    new XAttribute("id", "Keys"),
                    new XAttribute("featurename", "RenraroId"),
                    new XElement("Value", ecProduct.Id),
                    ecProduct.Variants.Select(v => new XElement("Value", v.Id))),
                new XElement("Parameter",
                    new XAttribute("id", "Update"),
                    new XElement("Value",
                        new XAttribute("fieldname", $"{MappingName.SyncID}"),
                        bcProductId),
                    new XElement("Value",
                        new XAttribute("fieldname", $"{MappingName.SyncDate}"),
                        bcModifiedDate.UtcDateTime)
                            )
            )
        );
        await getData(xDocument.ToString());
    }

    public async Task UpdateProductErrorMessage(int id, string message)
    {
        // The message is written into SyncMsg of the single record keyed by id in the value
        // attribute; no variant ids are included.
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "UpdateProducts"),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)),
                new XElement("Parameter",
                    new XAttribute("id", "Keys"),
                    new XAttribute("featurename", "RenraroId"),
                    new XAttribute("value", id)),
                new XElement("Parameter",
                    new XAttribute("id", "Update"),
                    new XElement("Value",
                        new XAttribute("fieldname", $"{MappingName.SyncMsg}"),
                        message)
                )
            )
        );
        await getData(xDocument.ToString());
    }


    /// <summary>
    /// Asks GetChannels for this channel filtered to the BigCommerce system. A reply lacking
    /// /Response/Result/Channels counts as a failed check and is thrown for the constructor's retry
    /// loop.
    /// </summary>
    private void checkLicense()
    {
        var xDocument = new XDocument(
            new XElement("Execute",
                new XAttribute("method", "GetChannels"),
                new XAttribute("refreshconfiguration", true),
                new XElement("Parameter",
                    new XAttribute("id", "Channel"),
                    new XAttribute("value", _channel)),
                new XElement("Parameter",
                    new XAttribute("id", "ECommerceSystem"),
                    new XAttribute("value", "BigCommerce"))
            )
        );
        // Result blocks the constructor thread until the query completes, and getData's exceptions
        // arrive wrapped in AggregateException.
        var responseXml = getData(xDocument.ToString()).Result;

        if (responseXml?.XPathSelectElement("/Response/Result/Channels") is null)
        {
            var message = "";
            // As the Renraro API function "GetChannels" filters on the license AND the BigCommerce settings we know what is missing, if we have a license or the E-Commerce BigCommerce settings.
            if (String.IsNullOrEmpty(_channel))
            {
                message = "The Channel is empty, please setup a Channel in the appsettings.json file";
            }
            else
            {
                message = $"The Channel '{_channel}' is not a part of the license or the E-Commerse settings is missing for the Channel";
            }
            _logger.LogError(message);
            throw new Exception(message);
        }
    }

    private async Task<XDocument> getData(string query)
    {
        _logger.LogDebug("Call Renraro API with: " + query);

        // A missing response or body becomes a CommunicationException naming the endpoint, rather
        // than passing null to the parser.
        var responseText = (await _renraroApiClient.ExecuteQueryAsync(query))?.Body?.ExecuteQueryResult ?? throw new CommunicationException($"Connection error, the response is empty. ({_renraroApiClient.Endpoint})");

        // Malformed XML throws XmlException here, before any error inspection.
        var responseXml = XDocument.Parse(responseText);

        // Errors in the reply are only logged and the document is still returned, so a call whose
        // reply holds /Response/Error completes normally.
        responseErrorHandling(responseXml);

        return responseXml;
    }

    /// <summary>
    /// Logs any Error returned in the response
    /// </summary>
    /// <param name="errorXml">The response from Renraro EC</param>
    private void responseErrorHandling(XDocument errorXml)
    {
        var errorNode = errorXml.XPathSelectElement("/Response/Error");
        if (errorNode != null)
        {
            // If the Error node has no Message child, the whole response text is logged instead.
            var errorMessage = errorXml.XPathSelectElement("/Response/Error/Message")?.Value ?? $"{errorXml}";
            _logger.LogError(errorMessage);
        }
    }
}
