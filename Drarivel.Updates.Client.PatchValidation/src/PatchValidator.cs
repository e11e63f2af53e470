/*
 * Checks a patch executable before installation. It verifies the file's signature through a native
 * adapter, runs the executable to unpack an MSP into a fresh temp folder, and reads the patch's
 * XML through Msi.dll. It then compares the target product's upgrade code with the expected one,
 * and each stage maps its failure to its own PatchValidationError value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Drarivel.Updates.Client.Domain.PatchInstallation;
using Drarivel.Updates.Client.Internals.Adapter;
using System.Text;
using System.Xml;

namespace Drarivel.Updates.Client.PatchValidation
{
    public class PatchValidator
    {
        public static bool ValidateFileSignature(string patchFile)
        {
            return InternalsAdapter.NativeMethods.ValidateSignature(patchFile);
        }

        /// <summary>
        /// Returns the first failing stage's error, or Success; a failed signature check returns
        /// ExtractionFailed before any folder is created.
        /// </summary>
        public static PatchValidationError ValidatePatchFile(string patchFile, Guid upgradeCode)
        {
            PatchValidationError errorCode;
            if (!ValidateFileSignature(patchFile))
            {
                return PatchValidationError.ExtractionFailed;
            }

            var tempFolder = CreateTempFolder();
            // The name is fixed, so validation depends on the executable writing its MSP under
            // exactly this name in the temp folder.
            var mspPath = Path.Join(tempFolder, "FA_Generic_Patch.msp");
            var extractionSucceeded = ExtractMspFile(patchFile, tempFolder);
            if (extractionSucceeded)
            {
                var xmlInformation = GetPatchXMLInformation(mspPath);
                if (xmlInformation != null)
                {
                    errorCode = ValidateXMLInformation(xmlInformation, upgradeCode);
                }
                else
                {
                    errorCode = PatchValidationError.InvalidMspFile;
                }
            }
            else
            {
                errorCode = PatchValidationError.ExtractionFailed;
            }
            // The recursive delete removes the extracted MSP along with the folder.
            Directory.Delete(tempFolder, true);

            return errorCode;
        }

        private static PatchValidationError ValidateXMLInformation(string xml, Guid upgradeCode)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            // The "B" format renders the GUID in braces with hyphens, the form compared against
            // the XML text; ignoring case lets upper- and lower-case hex digits match.
            var upgradeCodeString = upgradeCode.ToString("B");
            // The null-conditional indexers yield null if any of the three nested elements is
            // missing, which maps to InvalidXmlInformation.
            var upgradeCodeXmlString = xmlDocument["MsiPatch"]?["TargetProduct"]?["UpgradeCode"]?.InnerText;
            if (upgradeCodeXmlString != null)
            {
                if (!upgradeCodeString.Equals(upgradeCodeXmlString, StringComparison.OrdinalIgnoreCase))
                {
                    return PatchValidationError.WrongUpgradeCode;
                }
            }
            else
            {
                return PatchValidationError.InvalidXmlInformation;
            }

            return PatchValidationError.Success;
        }

        private static string CreateTempFolder()
        {
            // A new GUID per call gives each validation its own folder.
            var uniqueName = Guid.NewGuid().ToString("B");
            var tempFolder = Path.Combine(Path.GetTempPath(), uniqueName);
            Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        private static bool ExtractMspFile(string executablePath, string tempFolder)
        {
            // The temp folder is quoted so that a path containing spaces stays one argument.
            var arguments = new List<string> { "/s", "/v\"/qnb\"", $"/b\"{tempFolder}\"", "/Clone_wait" };

            using var process = Process.Start(new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = executablePath,
                Arguments = string.Join(" ", arguments)
            });

            if (process != null)
            {
                // Waits with no timeout; only exit code 0 counts as a successful extraction, and a
                // null process also returns false.
                process.WaitForExit();
                return process.ExitCode == 0;
            }

            return false;
        }

        private static string GetPatchXMLInformation(string mspFilePath)
        {
            var dataLength = 0;
            // The first call passes a null buffer, so Msi.dll only reports the required length in
            // characters.
            if (WinApi.MsiExtractPatchXMLDataA(mspFilePath, 0, null, ref dataLength) == WinApi.ERROR_SUCCESS)
            {
                var resultXml = new StringBuilder();
                // The extra character is for the terminating null, which the length does not
                // include and the buffer size passed in does.
                resultXml.EnsureCapacity(dataLength + 1);
                dataLength++;
                // Example: a reported length of 120 gives capacity 121 and a second call with
                // dataLength 121.
                if (WinApi.MsiExtractPatchXMLDataA(mspFilePath, 0, resultXml, ref dataLength) ==
                    WinApi.ERROR_SUCCESS)
                {
                    return resultXml.ToString();
                }
            }

            return null;
        }
    }
}
