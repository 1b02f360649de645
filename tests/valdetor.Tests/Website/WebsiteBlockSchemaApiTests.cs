using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using valdetor.BlockViews;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.Website;

/// <summary>
/// The block API's operator schema endpoint, over the services Program.cs registers for it (BlockService,
/// EnrichmentOperatorService, ValdetorViewFactory over the registered view mapper lists).
/// </summary>
[Collection("DatasetPipelineStatics")]
public class WebsiteBlockSchemaApiTests
{
    [Fact]
    public async Task TheSchemaOfAKnownOperatorListsItsParametersAndAnUnknownOneIsNotFound()
    {
        var dir = Directory.CreateTempSubdirectory("w128schema").FullName;
        await using var host = await WebsiteHost.StartAsync(services =>
        {
            services.AddScoped<BlockService>();
            services.AddScoped<EnrichmentOperatorService>();
            services.AddSingleton<IValdetorViewMapperList, valdetor.CalculatorViews.ValdetorViewMapperList>(); // as Program registers it
            services.AddSingleton<ValdetorViewFactory>();
        });
        try
        {
            var (tenant, dataset) = await DatasetPipelineTests.StoreCsvDatasetAsync(host.Db, dir);
            var client = host.AuthorizedFor(tenant.TenantId);
            var response = await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/Block/types/calculatorrate/schema");
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            var schema = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

            Assert.Equal(("CalculatorRate", "Calculator"), (schema.GetProperty("operatorName").GetString(), schema.GetProperty("blockType").GetString()));
            var properties = schema.GetProperty("properties");
            // The aggregate function is an enum parameter with its names; the filter list is not saved ([JsonIgnore]), its text is.
            Assert.Contains("Count", properties.GetProperty("Function").GetProperty("enumValues").EnumerateArray().Select(v => v.GetString()));
            Assert.Equal("string", properties.GetProperty("FilterListSettings").GetProperty("type").GetString());
            Assert.False(properties.TryGetProperty("FilterList", out _));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/Block/types/CalculatorNope/schema")).StatusCode);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
