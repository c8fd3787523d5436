namespace IxvaZa.Allocation
{
    /// <summary>
    /// An object ReusableAllocationStore hands out again after it is disposed.
    /// </summary>
    public interface IReusable
    {
        bool IsDisposed { get; set; }
        void ResetForUse();
    }
}
