using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// It will be used for validating the server certificate when talking to server.
    /// 
    ///     1.For Default Solution: any ssl error is rejected, and only a server certificate whose subject belongs to the IXVEVO Domain is trusted.
    ///     2.For the Custom Solution: any ssl error is still rejected, but the subject of certificate will not be check.
    /// </summary>
    public class ServerCertificateValidationScope : IDisposable
    {
        /// <summary>
        /// Each field keeps the value from the last call that set it; a later call changes only the
        /// fields on its own path.
        /// </summary>
        private int _ErrorType;
        private int _ChainStatusFlagsError;
        private int _PolicyError;
        private bool _ignoreCertSubjectCheck;
        /// <summary>
        /// set the default connection limit
        /// </summary>
        static ServerCertificateValidationScope()
        {
            // Runs once per process when the type is first used, and applies to every connection
            // created afterwards, not only those under a scope.
            ServicePointManager.DefaultConnectionLimit = 15;
        }

        /// <summary>
        /// Describes the errors that can occur when receive the server certificate, both from self server and arrow/p-arrow.
        /// </summary>
        public int ErrorType
        {
            get
            {
                return _ErrorType;
            }
        }

        /// <summary>
        /// X509ChainStatusFlagsError
        /// </summary>
        public int X509ChainStatusFlagsError
        {
            get
            {
                return  _ChainStatusFlagsError;
            }
        }

        /// <summary>
        /// PolicyError
        /// </summary>
        public int PolicyError
        {
            get
            {
                return _PolicyError;
            }
        }
        /// <summary>
        /// the callback registered for this scope
        /// </summary>
        private readonly RemoteCertificateValidationCallback _callback;

        /// <summary>
        /// Registers no callback, so Dispose removes a null delegate and leaves the process-wide
        /// callback unchanged.
        /// </summary>
        public ServerCertificateValidationScope()
        {
        }

        /// <summary>
        /// Registration happens in the chained constructor first; the callback reads the flag when
        /// it runs, so later handshakes see the value set here.
        /// </summary>
        public ServerCertificateValidationScope(object request, bool ignoreCertSubjectCheck = false) : this(request)
        {
            _ignoreCertSubjectCheck = ignoreCertSubjectCheck;
        }

        public ServerCertificateValidationScope(object request)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ServerCertificateValidationScope: setting up callback", DebugLog.IndentType.None);
            }
            // Captured so connections other than this scope's request keep the earlier validation,
            // or the plain "no policy errors" rule when none was installed.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            _callback = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                // With a non-null request and a different sender, defer to the earlier callback;
                // when the sender is the request, or request is null, run this scope's own check.
                return sender != request 
                        && request != null 
                        ? previous == null ? errors == SslPolicyErrors.None: previous(sender, certificate, chain, errors) 
                        : ValidateSSLCertificate(sender, certificate, chain, errors);
            };
            // Added to the process-wide callback, so it applies to HTTPS connections everywhere
            // until Dispose removes it.
            ServicePointManager.ServerCertificateValidationCallback += _callback;
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("ServerCertificateValidationScope: removing callback", DebugLog.IndentType.None);
                }
                // Removes only this scope's delegate; callbacks registered by other scopes stay in
                // place.
                ServicePointManager.ServerCertificateValidationCallback -= _callback;
            }
        }

        /// <summary>
        /// HttpWebRequest don't know the whole process include sitebypass. so we check certificate at here.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="certificate">the certificate object</param>
        /// <param name="chain">chain info</param>
        /// <param name="sslPolicyErrors">SSLError info</param>
        /// <returns>true or false</returns>
        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Enter into function ValidateSSLCertificate",
                                             DebugLog.IndentType.None);
                }

                // This is for the customer provided solution: only the subject of a certificate without ssl errors is not checked.
                if (_ignoreCertSubjectCheck && sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }

                //check if ssl error, some servers may have certificate with the issued by Untrusted root
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    // Fails on the first chain status that is not NoError and records its flags;
                    // if no entry reports one, or chain data is absent, control falls through to
                    // the subject check.
                    if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    {
                        if (chain != null && chain.ChainStatus != null)
                        {
                            foreach (X509ChainStatus status in chain.ChainStatus)
                            {
                                if (status.Status != X509ChainStatusFlags.NoError)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("There're ssl errors: " + status.StatusInformation,
                                                                 DebugLog.IndentType.None);
                                    }
                                    _ErrorType = (int)CertificateValidationErrorType.X509ChainStatusFlags;
                                    _ChainStatusFlagsError = (int)status.Status;
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the chain-error bit is clear; combined flags that
                        // include chain errors are handled by the branch above alone.
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("There're other ssl policy errors: " + sslPolicyErrors,
                                                     DebugLog.IndentType.None);
                        }

                        _ErrorType = (int)CertificateValidationErrorType.SslPolicyErrors;
                        _PolicyError = (int)sslPolicyErrors;
                        return false;
                    }
                }

                HttpWebRequest request = sender as HttpWebRequest;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("check certificate subject", DebugLog.IndentType.None);
                }

                // Any exception from here on is caught below and recorded as
                // TargetCertificateNotSigned.
                X509Certificate2 cert2 = new X509Certificate2(certificate);
                string certificatesubject = cert2.Subject;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(certificatesubject, DebugLog.IndentType.None);
                }
                
                // A case-insensitive substring test over the whole subject, so a listed value
                // matches anywhere in it, in any attribute.
                if (certificatesubject.ToLowerInvariant().Contains("o=hp inc")
                    ||certificatesubject.ToLowerInvariant().Contains(".corp.example")
                    ||certificatesubject.ToLowerInvariant().Contains(".vendor.example")
                    ||certificatesubject.ToLowerInvariant().Contains(".cloudhost.example")
                    ||certificatesubject.ToLowerInvariant().Contains(".cloudsvc.example"))
                {
                    if(request != null && DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("current certificate is a valid hp certificate, the request is from: " + request.Address, DebugLog.IndentType.None);
                    }

                    _ErrorType = (int)CertificateValidationErrorType.None;
                    return true;
                }
                
                // Reached when the subject matches none of the listed values; the method then
                // returns false.
                _ErrorType = (int)CertificateValidationErrorType.TargetCertificateHashInvalid;

            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in ValidateSSLCertificate: " + e.Message,
                                             DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Stacktrace: " + e.StackTrace,
                                             DebugLog.IndentType.None);
                }

                // Exceptions are turned into a rejection, so a failure inside validation never
                // propagates into the handshake.
                _ErrorType = (int)CertificateValidationErrorType.TargetCertificateNotSigned;
            }
            return false;
        }
    }
}
