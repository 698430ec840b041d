using UnityEngine;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

/// <summary>
/// Validates server certificates by comparing their public key with a set of trusted certificates
/// </summary>
public class SslCertificateValidator
{
    /// <summary>
    /// Static, so each new instance replaces the pinned set for all instances.
    /// </summary>
    private static X509Certificate[] _serverCertificates;

    public SslCertificateValidator(X509Certificate[] certificates)
    {
        _serverCertificates = certificates;
    }

    /// <summary>
    /// Accepts a certificate only when its public key byte-matches one of the pinned certificates.
    /// </summary>
    public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (_serverCertificates.Any(c => c.GetPublicKey().SequenceEqual(certificate.GetPublicKey())))     // check the public key against the certificate so that if we trust it, the ssl will be valid
        {
            return true;
        }

        return false;
    }
}
