/*
 * Holds the portal address and whether untrusted TLS certificates are accepted.
 */
using System.Net;

namespace SelvaVex.VsExtension.Cli;

public class ConnectionOptions
{
    // ends with trailing slash ('/')
    private Uri _portalUrl = new($"https://{IPAddress.Loopback}/");
    public Uri PortalUrl
    {
        get => _portalUrl;
        // Appends a missing slash so that relative paths resolve under the base, for example
        // .../app becomes .../app/. Null is stored as given, and the default is https on the
        // loopback address.
        set =>
            // ensure ending slash
            _portalUrl = value == null ? value
                : value.OriginalString.EndsWith('/') ? value
                : new Uri(value.OriginalString + "/");
    }

    public bool AcceptUntrustedCertificates { get; set; }
}
