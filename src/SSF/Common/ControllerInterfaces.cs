using System.Net;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// This interface represents a single dowloadable component
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Runner able to call the Default action
        /// </summary>
        object DefaultAction();

        /// <summary>
        /// HttpListenerRequest object for all action calls
        /// </summary>
        HttpListenerRequest Request { get; }
    }

    /// <summary>
    /// This interface represents a sub softpaq which will respond to controller calls by PowerShell
    /// </summary>
    public interface ISoftwareController : IController
    {
        /// <summary>
        /// The runner
        /// </summary>
        void Run();
        /// <summary>
        /// Action Key
        /// </summary>
        string Key { get;  }
        /// <summary>
        /// Returns the outcome of the last Run for this controller.
        /// </summary>
        ScanResult Results();
    }

    /// <summary>
    /// Represents the ability to flag some operation to ignore certain changes or update checks
    /// </summary>
    public interface IForceable
    {
        /// <summary>
        /// Should the class force the install
        /// </summary>
        bool Force { set; get; }
    }
}
