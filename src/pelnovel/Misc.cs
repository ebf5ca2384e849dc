using Tekla.Structures;

namespace pelnovel
{
    public static class Misc
    {
        /// <summary>
        /// Reads an advanced option of the running Tekla Structures; an option it does not have gives an empty text.
        /// </summary>
        public static bool GetTeklaAdvancedOption(string name, ref string value)
        {
            value = string.Empty;
            return TeklaStructuresSettings.GetAdvancedOption(name, ref value);
        }
    }
}
