namespace IXVEVO.DeliveryAndStatus.Desktop.Models.EndPoints
{
    /// <summary>
    /// The enterprise cloud end point, which the PIN registration prompt tells apart; no delivery
    /// type of this program creates one.
    /// </summary>
    public abstract class EpeDeliveryEndPoint : IXVEVO.Models.EndPoints.EndPoint
    {
    }
}
