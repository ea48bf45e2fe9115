/*
 * Starts the site once per class through SiteFactory, whose new temporary folder holds no about
 * file, and checks that /about still answers with success and the not-found message.
 */
namespace AlneRa.Tests;

public class SiteTests : IClassFixture<SiteFactory>
{
    private readonly SiteFactory _factory;

    public SiteTests(SiteFactory factory) => _factory = factory;

    [Fact]
    public async Task StartedSiteServesTheAboutPage()
    {
        var response = await _factory.CreateClient().GetAsync("/about");

        response.EnsureSuccessStatusCode();
        Assert.Contains("HTML file not found for about page", await response.Content.ReadAsStringAsync());
    }
}
