using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

namespace DigiCert.Tests;

/// <summary>The pure rules the jobs rest on.</summary>
public sealed class PureRuleTests
{
    [Fact]
    public void ProductTermsAreWholePositiveYearsInMonths()
    {
        Assert.Equal([12, 24], DigiCertProductRules.TermsOf([2, 1, 2, 0, -1]));
        Assert.Equal([2, null, null], new[] { 24, 18, 0 }.Select(DigiCertProductRules.YearsOf));
    }

    [Theory]
    [InlineData(true, true, CertificateCoverage.Wildcard)]
    [InlineData(false, true, CertificateCoverage.Multi)]
    [InlineData(false, false, CertificateCoverage.Single)]
    public void CoverageFollowsTheProductsAllowances(bool wildcards, bool additionalNames, CertificateCoverage coverage) =>
        Assert.Equal(coverage, DigiCertProductRules.CoverageOf(wildcards, additionalNames));

    [Theory]
    [InlineData("ssl_dv_2", true)]
    [InlineData("SSL_DV", false)]
    [InlineData("ssl-dv", false)]
    [InlineData("", false)]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", true)]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", false)]
    public void AProductIdIsLowercaseSnakeCaseOfAtMost64(string id, bool wellFormed) =>
        Assert.Equal(wellFormed, DigiCertProductRules.IsWellFormedId(id));

    [Theory]
    [InlineData("0042", 42L)]
    [InlineData("999999999999999999", 999999999999999999L)]
    [InlineData("1000000000000000000", null)]
    [InlineData("0", null)]
    [InlineData("+7", null)]
    [InlineData(null, null)]
    public void AnOrderIdIsReadWithinItsBounds(string? reference, long? id) =>
        Assert.Equal(id, DigiCertOrderReference.TryParseOrderId(reference));

    [Fact]
    public void TheAlternativeIdIsAStableLowercaseTag()
    {
        var tag = DigiCertOrderReference.AlternativeOrderId("Service-1");

        Assert.Matches("^[0-9a-f]{64}$", tag);
        Assert.Equal(tag, DigiCertOrderReference.AlternativeOrderId("Service-1"));
        Assert.NotEqual(tag, DigiCertOrderReference.AlternativeOrderId("service-1"));
    }

    [Fact]
    public void ABundleNeedsOneLeafAndOnlyCertificates()
    {
        using var root = TestData.Certificate("CN=Test Root");
        using var leaf = TestData.Certificate("CN=a.example", root);
        using var other = TestData.Certificate("CN=b.example", root);
        var (rootPem, leafPem) = (root.ExportCertificatePem() + "\n", leaf.ExportCertificatePem() + "\n");

        Assert.NotNull(DigiCertPemBundle.TryRead(leafPem + rootPem));
        Assert.Null(DigiCertPemBundle.TryRead(rootPem));
        Assert.Null(DigiCertPemBundle.TryRead(leafPem + other.ExportCertificatePem() + "\n" + rootPem));
        Assert.Null(DigiCertPemBundle.TryRead(leafPem + "-----BEGIN PRIVATE KEY-----\nAAAA\n-----END PRIVATE KEY-----"));
        Assert.Null(DigiCertPemBundle.TryRead(leafPem + "-----BEGIN PUBLIC KEY-----\nAAAA\n-----END PUBLIC KEY-----"));
    }
}
