/*
 * Wraps a COM import component. The constructor creates it from a fixed CLSID and sets its silent
 * mode. ImportFile reads one file and turns a false result into an exception that carries the
 * component's last protocol text. Dispose releases the COM object.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.LodasImport
{
    using TORDEREL.InterOp.LsDatenSchnittstelle;
    using System;
    using System.Runtime.InteropServices;

    public class LodasImporter : IDisposable
    {
        private readonly ILsDatenInterface _lodasImport;

        public LodasImporter(short silentMode)
        {
            // Activator.CreateInstance throws a COMException if the class is not registered on the
            // machine. Where the class is built in as a managed type (the stand-in of builds without
            // COM, such as under Mono), that type is taken instead of the COM class.
            _lodasImport = (ILsDatenInterface)Activator.CreateInstance(Type.GetType("TORDEREL.InterOp.LsDatenSchnittstelle.LsDatenInterface")
                ?? Marshal.GetTypeFromCLSID(new Guid("33DA6333-F5DA-11D4-8A3E-0030050777C7")));
            _lodasImport.SetSilentMode(silentMode);
        }

        public void ImportFile(string lodasImportFileFullName)
        {
            if (_lodasImport.DatenEinlesen(lodasImportFileFullName) == false)
            {
                throw new Exception(GetLastProtocolTextFromLodasImport());
            }
        }

        public void Dispose()
        {
            // After this call the wrapper is detached, so any further call on this instance
            // throws.
            if (Marshal.IsComObject(_lodasImport)) Marshal.FinalReleaseComObject(_lodasImport);
        }

        private string GetLastProtocolTextFromLodasImport()
        {
            var lastMessage = string.Empty;
            _lodasImport.GetLastProtocolText(ref lastMessage);
            return lastMessage;
        }
    }
}
