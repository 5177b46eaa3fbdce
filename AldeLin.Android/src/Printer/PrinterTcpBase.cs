/*
 * Abstract printer base that reports PrinterSetting.PrinterType.Tcp as its Type unless a subclass
 * overrides it.
 */
using System;
using System.Net.Sockets;
using AldeLin.Utils;

namespace AldeLin.Printer
{
    public abstract class PrinterTcpBase : PrinterBase
    {
        public override PrinterSetting.PrinterType Type => PrinterSetting.PrinterType.Tcp;
    }
}
