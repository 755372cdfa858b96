/*
 * Finds a certificate by serial number in the current user's personal store, opened read-only, and
 * returns the first match or throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Infra.Security
{
    public class CertificadoDigitalService
    {
        public X509Certificate2 RecuperaCertificado(string numeroDeSerie)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // With validOnly false, expired or untrusted certificates are also returned; a
                // null serial is searched as an empty string.
                var certificados = store.Certificates.Find(X509FindType.FindBySerialNumber, numeroDeSerie ?? "", false);
                if (certificados.Count == 0)
                    throw new Exception("Certificado digital de número de série " + numeroDeSerie + " não encontrado no repositório pessoal do usuário!");
                return certificados[0];
            }
        }
    }
}
