using System;

namespace WindowsFormsApp1
{
    /// <summary>
    /// Facts of this machine; the payment windows send them, as JSON, as the order's machine code.
    /// </summary>
    public class MachineInfoUtil
    {
        private static readonly MachineInfoUtil util = new MachineInfoUtil();

        public static MachineInfoUtil I()
        {
            return util;
        }

        public object GetMachineInfo()
        {
            return new { Environment.MachineName, OSVersion = Environment.OSVersion.ToString(), Environment.UserName };
        }
    }
}
