namespace WelteLio.Shared.Grpc
{
    /// <summary>
    /// Common contract for gRPC service clients
    /// </summary>
    public interface IServiceClient
    {
        /// <summary>
        /// The service address (used for service mesh connections)
        /// </summary>
        public string? ServiceAddress { get; set; }
        
        /// <summary>
        /// The discovered service ID (used for service mesh connections)
        /// </summary>
        public string? ServiceId { get; set; }
    }
}
