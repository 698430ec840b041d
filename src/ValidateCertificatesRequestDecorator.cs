/*
 * Pins HTTPS connections for BestHTTP requests. Decorate attaches a validator to each request. The
 * validator first rejects a server certificate whose subject and issuer common names match. It
 * then accepts the certificate only if its public key is byte-equal to the key of one of the
 * certificates passed to the constructor. The constructor keeps the caller's list itself, so later
 * changes to that list change which keys pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BestHTTP;

public class ValidateCertificatesRequestDecorator : IRequestDecorator
{
	private List<X509Certificate> _serverPublicCertificates;

	public X509Certificate[] CertsList
	{
		get
		{
			// Returns a new array, so callers cannot change the held list through it.
			return _serverPublicCertificates.ToArray();
		}
	}

	public ValidateCertificatesRequestDecorator(List<X509Certificate> serverPublicCertificates)
	{
		_serverPublicCertificates = serverPublicCertificates;
	}

	public void Decorate(HTTPRequest request, Dictionary<string, object> parameters)
	{
		// Uses += so any validators already on the request are kept alongside this one.
		request.CustomCertificationValidator += CustomCertificateValidator;
	}

	private bool CustomCertificateValidator(HTTPRequest serverRequest, X509Certificate serverCertificate, X509Chain chain)
	{
		if (IsCertificateSelfSigned(serverCertificate))
		{
			return false;
		}
		byte[] serverPublicKey = serverCertificate.GetPublicKey();
		// Matches on the raw public-key bytes only, so a renewed certificate that keeps the same
		// key still passes.
		if (_serverPublicCertificates.Any(c => serverPublicKey.SequenceEqual(c.GetPublicKey())))
		{
			return true;
		}
		return false;
	}

	private bool IsCertificateSelfSigned(X509Certificate serverCertificate)
	{
		string subjectCommonName = GetSubjectCommonName(serverCertificate.Subject);
		string issuerCommonName = GetSubjectCommonName(serverCertificate.Issuer);
		return subjectCommonName == issuerCommonName;
	}

	private string GetSubjectCommonName(string subject)
	{
		// Example: "CN=a.example, O=Org" splits into "CN=a.example" and " O=Org". The part
		// containing "CN=" is then split on '=' and its last piece, "a.example", is taken.
		string[] subjectParts = subject.Split(',');
		if (subjectParts.Length > 0)
		{
			// First throws InvalidOperationException when no part contains "CN=".
			return subjectParts.First(s => s.Contains("CN=")).Split('=').LastOrDefault();
		}
		return null;
	}
}
