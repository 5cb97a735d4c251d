/*
 * An end point is a writable data stream that can connect and disconnect, and it exposes its
 * network adapter, status, address and name. It also exchanges status XML, accepts state
 * operations and notifies observers. Because it extends IDataWriteStream, delivery code can pass
 * job bytes to WriteAsync and finish with WriteDone.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network.Interfaces;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Models.Streams.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;


namespace IXVEVO.Models.EndPoints.Interfaces
{
    /// <summary>
    /// Unknown is 0, the value of any unset EndPointKind.
    /// </summary>
    public enum EndPointKind
    {
        Unknown,
        TcpIp,
        Ipp,
        Sdk,
        ePrintCloudOauth2,
        ePrintCloudPin,
        PublicPrintLocation,
        EnterprisePublicPrintLocation,
        WirelessDirect,
        JetAdvantage
    }
    
    public interface IEndPoint<T> : IDataWriteStream, IHPObservable<T>, IDisposable, IStateOperation
        where T : IEvent
    {
        INetworkAdapter NetworkAdapter { get; }

        IEndPointStatus Status { get; }

        uint SendBufferSize { get; }

        string Address { get; }

        string Name { get; }

        bool RetryOnWriteFailure { get;  }

        bool DisconnectOnWriteFailure { get; }

        Task<bool> ConnectAsync(ICancelToken cancelToken);

        void Disconnect();

        String GetEndPointStatusXml();

        bool SetEndPointStatusResponseXml(String xml);
    }
}
