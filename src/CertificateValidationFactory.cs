using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

/// <summary>
/// Centraliza construccion de validators
/// </summary>
public class CertificateValidationFactory : MonoBehaviour
{
    /// <summary>
    /// Each asset holds the bytes of one server certificate.
    /// </summary>
    [SerializeField] private List<TextAsset> _serverPublicCertificateAssets;

    /// <summary>
    /// Retorna un nuevo decorator para Http Request
    /// </summary>
    public ValidateCertificatesRequestDecorator CreateDecorator()
    {
	    // Assets are parsed again on every call, so each instance gets its own certificates.
	    // Invalid bytes throw here.
	    return new ValidateCertificatesRequestDecorator(
		    _serverPublicCertificateAssets.Select(asset => new X509Certificate(asset.bytes)).ToList());
    }

    /// <summary>
    /// Retorna un nuevo SslCertificateValidator
    /// </summary>
    public SslCertificateValidator CreateSslValidator()
    {
        return new SslCertificateValidator(_serverPublicCertificateAssets.Select(asset => new X509Certificate(asset.bytes)).ToArray());
    }
}
