/*
 * Builds the REINSTALLMODE MSI property from a flag set by concatenating the names of the flags
 * that are set, then passes it on as an MSI argument.
 */
namespace Drarivel.Updates.Client.Nodes.InstallPatch;

    [Flags]
    public enum ReinstallOptionCodes
    {
        None = 0,
        p = 1,
        o = 2,
        e = 4,
        d = 8,
        c = 16,
        a = 32,
        u = 64,
        m = 128,
        s = 256,
        v = 512
    }

    public static class InstallshieldReinstallArgument
    {
        public static InstallshieldInstallation AddReinstallModeArgument(this InstallshieldInstallation installation, ReinstallOptionCodes codes)
        {
            string values = string.Empty;

            // GetValues lists members in ascending value order, so e|d gives 4 then 8 and the text
            // "ed". None is skipped because HasFlag(None) is always true, and codes of None alone
            // give "REINSTALLMODE=".
            foreach (ReinstallOptionCodes value in Enum.GetValues(typeof(ReinstallOptionCodes)))
            {
                if (value != ReinstallOptionCodes.None && codes.HasFlag(value))
                {
                    values += Enum.GetName(typeof(ReinstallOptionCodes), value);
                }
            }

            return installation.AddMSIArgument("REINSTALLMODE=" + values);
        }
    }
