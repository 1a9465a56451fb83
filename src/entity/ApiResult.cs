namespace WindowsFormsApp1.entity
{
    /// <summary>
    /// The server's answer to every call: Success and, when it is true, Data.
    /// </summary>
    public class ApiResult<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
    }

    public class GameUrlData
    {
        public string Url { get; set; }
    }

    public class InstallerData
    {
        public int GoodsId { get; set; }
        public decimal Price { get; set; }
        public decimal SalePrice { get; set; }
        public decimal ExchangePrice { get; set; }
    }

    public class PayV2Data
    {
        public string QrUrl { get; set; }
        public string HashKey { get; set; }
    }

    public class PayInfoData
    {
        /// <summary>
        /// 3 means paid.
        /// </summary>
        public int Status { get; set; }
    }
}
