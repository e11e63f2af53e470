/*
 * Declares the P/Invoke entry for reading a patch's XML from Msi.dll, with ANSI marshalling to
 * match the A entry point, and the success code its results are compared to.
 */
using System;
using System.Runtime.InteropServices;

namespace Drarivel.Updates.Client.PatchValidation
{
    internal static class WinApi
    {
        internal const int ERROR_SUCCESS = 0x0;

        [DllImport("Msi.dll", EntryPoint = "MsiExtractPatchXMLDataA", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern UInt32 MsiExtractPatchXMLDataA(
            string szPatchPath,
            UInt32 dwReserved,
            System.Text.StringBuilder szXMLData,
            ref Int32 pcchXMLData);
    }
}
