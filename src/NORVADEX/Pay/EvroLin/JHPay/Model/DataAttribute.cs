using System;

namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class DataAttribute : Attribute
    {
        public bool Head { get; set; }
        public bool Body { get; set; }
        public NecessaryEnum Necessary { get; set; } = NecessaryEnum.O;
    }
}
