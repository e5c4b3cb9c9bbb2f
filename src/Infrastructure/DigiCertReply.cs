using System.Net;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>What came back: the status and the answer.</summary>
internal sealed record DigiCertReply(HttpStatusCode Status, string Text);
