using System.Collections.Generic;

namespace WindowsFormsApp1.entity
{
    /// <summary>
    /// The pay channels offered by the payment windows, read from payment.json.
    /// </summary>
    public class PaymentDataModel
    {
        public List<ChannelData> Channels { get; set; }

        public class ChannelData
        {
            public string Name { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// Empty for a channel that only changes the scan hint and creates no order.
            /// </summary>
            public string PayChannel { get; set; }
            public string Currency { get; set; }
        }
    }
}
