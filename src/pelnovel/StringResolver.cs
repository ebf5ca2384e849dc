/*
 * Holds the program's strings in a fixed table keyed by number, and LookupString returns the one
 * for a number; the serial-number dialog takes its title from here.
 */
using System.Collections.Generic;

/// <summary>
/// The program's own strings, looked up by their number.
/// </summary>
internal static class StringResolver
{
    /// <summary>
    /// Built once when the class is first used and never changed afterwards. Numbers are unique
    /// keys, but texts repeat (94729 and 95228 both give "SerialNumber"). The comment over each
    /// group names where its strings are used, and the localisation group pairs short names such as
    /// "lt", "amp" and "quot" with the characters they stand for.
    /// </summary>
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // Lifting clamps: report properties and surface treatment defaults
        { 96975, "COG_X" },
        { 96961, "COG_Y" },
        { 96987, "COG_Z" },
        { 96929, "LIFTING_CLAMP" },
        { 96959, "C50/60" },
        { 4355, " " },
        // Projected shape (GetProjectedShape): why the outline could not be built
        { 84252, "The outline does not close." },
        { 84270, "No next segment for the outline." },
        { 84291, "No segment at the point X = " },
        { 84333, ", Y = " },
        // Licence check (pelnovel.Security): licence file, registry, serial layout and key
        { 94886, "pelnovel.lic" },
        { 94898, @"Software\pelnovel" },
        { 94729, "SerialNumber" },
        { 95228, "SerialNumber" },
        { 94722, "ProgramName" },
        { 94750, "VersionNumber" },
        { 94742, "Note" },
        { 94761, "ShowWarnings" },
        { 94826, "ShowWarning30" },
        { 94777, "ShowWarning14" },
        { 94791, "ShowWarning7" },
        { 94844, "LastWarning" },
        { 94854, "dd.MM.yyyy" },
        { 94867, "pelnovel - Serial number" },
        { 95184, "pelnovel" },
        { 95162, "pelnovel" },
        { 95158, "Security" },
        { 95156, "unlimited" },
        { 95169, "*" },
        { 95206, @"\" },
        { 95204, @":\" },
        { 95225, "X" },
        { 95231, "X" },
        { 84763, "-" },
        { 4427, "!" },
        // Licence messages: localisation key, English text
        { 85661, "albl_Computer_ID" },
        { 85666, "Computer ID:" },
        { 85693, "albl_day" },
        { 85684, "day" },
        { 85704, "albl_days" },
        { 85702, "days" },
        { 85721, "albl_Licence_valid_until" },
        { 85257, "Licence valid until" },
        { 85287, "albl_Invalid_serial_number" },
        { 85315, "Invalid serial number." },
        { 85333, "albl_Licence_renewal_request" },
        { 85415, "Please send me a new serial number for this computer." },
        { 85497, "albl_Licence_expires_in" },
        { 85013, "The licence expires in" },
        { 85070, "albl_Licence_expired" },
        { 85098, "The licence has expired on" },
        { 85107, "albl_Licence_unlimited" },
        { 85157, "Licence valid without time limit." },
        { 85226, "albl_Program_not_licensed" },
        { 94992, "This program is not licensed by the serial number." },
        { 95044, "albl_Licence_renewal_send" },
        { 95112, "Send this text to your supplier by e-mail." },
        // Localisation (CSLocalization): host settings, Tekla paths, control properties, %name% references
        { 4505, "language" },
        { 4496, "none" },
        { 4541, "XSDATADIR" },
        { 4553, "XS_APPLICATIONS_PATH" },
        { 4551, "TeklaStructures.ini" },
        { 4334, "set " },
        { 4587, "messages" },
        { 4125, "messages" },
        { 4538, "Text" },
        { 4295, "ToolTipText" },
        { 4298, "HeaderText" },
        { 4307, "propertyName" },
        { 4241, "0" },
        { 4266, "" },
        { 4405, "s" },
        { 4264, "n" },
        { 4280, "\n" },
        { 4270, "t" },
        { 4286, "\t" },
        { 4268, "lt" },
        { 4284, "<" },
        { 4258, "gt" },
        { 4274, ">" },
        { 4256, "amp" },
        { 4272, "&" },
        { 4262, "quot" },
        { 4278, "\"" },
        { 4260, "apos" },
        { 4353, "'" },
        { 4282, "eq" },
        { 4276, "=" },
    };

    internal static string LookupString(int number)
    {
        // The dictionary indexer throws KeyNotFoundException for a number not in the table, so
        // every number a caller uses needs an entry here; there is no fallback text.
        return strings[number];
    }
}
