/*
 * Holds the project name and certificate number that IntegrationInvoice requires for relief supply
 * invoices. Both must be non-blank, or DomainValidationException is thrown before either is
 * stored.
 */
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;

namespace BelraBex.ESD.Malawi
{
    public sealed class Vat5Details 
    {
        public string ProjectName { get; }
        public string CertificateNumber { get; }
        
        public Vat5Details(string pProjectName, string pCertificateNumber)
        {
            if (string.IsNullOrWhiteSpace(pProjectName)) throw new DomainValidationException("Project Name is required when the Invoice Type is set to Relief.");
            if (string.IsNullOrWhiteSpace(pCertificateNumber)) throw new DomainValidationException("Certificate Number is required when the Invoice Type is set to Relief.");
            
            ProjectName = pProjectName;
            CertificateNumber = pCertificateNumber;
        }
    }
}
