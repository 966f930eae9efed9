namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// The values that ServerCertificateValidationScope.ErrorType takes.
    /// </summary>
    public enum CertificateValidationErrorType
    {
        None = 0,
        /// <summary>
        /// The chain has an X509ChainStatusFlags error.
        /// </summary>
        X509ChainStatusFlags = 1,
        /// <summary>
        /// Any other SslPolicyErrors.
        /// </summary>
        SslPolicyErrors = 2,
        /// <summary>
        /// The certificate subject is not trusted.
        /// </summary>
        TargetCertificateHashInvalid = 3,
        /// <summary>
        /// The check failed with an exception.
        /// </summary>
        TargetCertificateNotSigned = 4
    }
}
