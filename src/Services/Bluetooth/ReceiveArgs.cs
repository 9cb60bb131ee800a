/*
 * Event arguments carrying one string of received data, passed in through the constructor.
 */
using System;

namespace GarroVia.Core.Services.Bluetooth
{
    public class ReceiveArgs : EventArgs
    {
        public string Data { get; set; }
        public ReceiveArgs(string Data)
        {
            this.Data = Data;
        }
    }
}
