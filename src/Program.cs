/*
 * Hosts the connector. It binds the Renraro and BigCommerce option sections, registers both API
 * clients as singletons and the worker as a scoped concrete type, and runs the worker through
 * GenericBackgroundService.
 */
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.BigCommerce;
using Renraro.ShopifyConnector.Services;

var builder = Host.CreateApplicationBuilder(args);

builder.Services.Configure<RenraroApiOptions>(builder.Configuration.GetSection(RenraroApiOptions.SectionName));
builder.Services.Configure<BigCommerceApiOptions>(builder.Configuration.GetSection(BigCommerceApiOptions.SectionName));
builder.Services.AddSingleton<IRenraroApiClient, RenraroApiClient>();
builder.Services.AddSingleton<IBigCommerceApiClient, BigCommerceApiClient>();
builder.Services.AddScoped<ConnectorWorkerService>();
builder.Services.AddHostedService<GenericBackgroundService<ConnectorWorkerService>>();

builder.Build().Run();
