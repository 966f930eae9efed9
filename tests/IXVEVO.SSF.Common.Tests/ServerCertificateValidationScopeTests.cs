using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class ServerCertificateValidationScopeTests
    {
        /// <summary>
        /// Both files are read from Data beside the test assembly, so they must be copied to the
        /// output folder.
        /// </summary>
        private static readonly X509Certificate Trusted = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "trusted.cer"));
        private static readonly X509Certificate Other = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "other.cer"));

        [Fact]
        public void OnlyTrustedSubjectWithoutErrorsIsValid()
        {
            using (var scope = new ServerCertificateValidationScope(null))
            {
                Assert.True(scope.ValidateSSLCertificate(null, Trusted, null, SslPolicyErrors.None));
                Assert.Equal((int)CertificateValidationErrorType.None, scope.ErrorType);

                // With no policy errors, a certificate without the trusted subject is still
                // refused, as TargetCertificateHashInvalid.
                Assert.False(scope.ValidateSSLCertificate(null, Other, null, SslPolicyErrors.None));
                Assert.Equal((int)CertificateValidationErrorType.TargetCertificateHashInvalid, scope.ErrorType);
            }
        }

        [Fact]
        public void SslErrorsAreRefused()
        {
            using (var scope = new ServerCertificateValidationScope(null))
            {
                // Policy errors refuse even the trusted certificate. PolicyError keeps the flag's
                // numeric value.
                Assert.False(scope.ValidateSSLCertificate(null, Trusted, null, SslPolicyErrors.RemoteCertificateNameMismatch));
                Assert.Equal((int)CertificateValidationErrorType.SslPolicyErrors, scope.ErrorType);
                Assert.Equal((int)SslPolicyErrors.RemoteCertificateNameMismatch, scope.PolicyError);

                var chain = new X509Chain();
                chain.Build(new X509Certificate2(Trusted));
                // With chain errors, the chain's status flags are reported. The nonzero check
                // relies on Build leaving a status for this certificate.
                Assert.False(scope.ValidateSSLCertificate(null, Trusted, chain, SslPolicyErrors.RemoteCertificateChainErrors));
                Assert.Equal((int)CertificateValidationErrorType.X509ChainStatusFlags, scope.ErrorType);
                Assert.NotEqual(0, scope.X509ChainStatusFlagsError);

                // A missing certificate is refused as TargetCertificateNotSigned.
                Assert.False(scope.ValidateSSLCertificate(null, null, null, SslPolicyErrors.None));
                Assert.Equal((int)CertificateValidationErrorType.TargetCertificateNotSigned, scope.ErrorType);
            }
        }

        [Fact]
        public void IgnoreFlagSkipsOnlyTheSubjectCheck()
        {
            // The second argument skips only the subject check. Policy errors still refuse.
            using (var scope = new ServerCertificateValidationScope(null, true))
            {
                Assert.True(scope.ValidateSSLCertificate(null, Other, null, SslPolicyErrors.None));

                Assert.False(scope.ValidateSSLCertificate(null, Other, null, SslPolicyErrors.RemoteCertificateNameMismatch));
                Assert.Equal((int)CertificateValidationErrorType.SslPolicyErrors, scope.ErrorType);
            }
        }
    }
}
