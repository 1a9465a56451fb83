namespace WindowsFormsApp1.entity
{
    /// <summary>
    /// The order that GetPayV2 asks the server to create.
    /// </summary>
    public class PayInfo2Arg
    {
        public string PayChannel { get; set; }
        public string Currency { get; set; }
        public string MachineCode { get; set; }
        public int GoodsId { get; set; }
        public decimal Price { get; set; }
    }
}
